using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Monster_Commander.Tests
{
    // The one real Game1 of a test run, run by its own game loop on its own thread
    // (MonoGame loads and draws on the thread that made the game). Tests hand it work
    // that runs at the start of a frame, before the game's own Update.
    public class TestGame : Game1
    {
        private static TestGame game;
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private static readonly ManualResetEventSlim loaded = new ManualResetEventSlim();
        public int Frames { get; private set; }

        public static TestGame Get()
        {
            lock (loaded)
            {
                if (game == null)
                {
                    var thread = new Thread(() =>
                    {
                        game = new TestGame();
                        game.IsFixedTimeStep = false;
                        game.Run();
                    });
                    thread.IsBackground = true;
                    thread.Start();
                    Assert.True(loaded.Wait(TimeSpan.FromSeconds(60)), "the game did not load");
                }
            }
            return game;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            loaded.Set();
        }

        protected override void Update(GameTime gameTime)
        {
            while (work.TryTake(out Action action))
            {
                action();
            }
            Frames++;
            base.Update(gameTime);
        }

        // Runs f on the game thread between frames and returns its result
        public T Do<T>(Func<T> f)
        {
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try { result = f(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the game loop is stuck");
            if (error != null)
            {
                throw new Exception("on the game thread", error);
            }
            return result;
        }

        public void Do(Action f)
        {
            Do(() => { f(); return 0; });
        }

        // Lets the game loop run until the condition holds (checked on the game thread)
        public void WaitFor(Func<bool> condition, int max_frames = 20000)
        {
            int start = Do(() => Frames);
            while (!Do(condition))
            {
                Assert.True(Do(() => Frames) - start < max_frames, "gave up waiting after " + max_frames + " frames");
                Thread.Sleep(1);
            }
        }
    }
}
