using System;
using System.Collections.Concurrent;
using System.Diagnostics;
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
                    // A background thread does not keep the test process alive.
                    thread.IsBackground = true;
                    thread.Start();
                    // The lock is held through this wait, so any other caller of Get blocks until
                    // LoadContent has run and never sees a half-built game.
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
                // Queued work runs before Frames++ and the game's Update, so it sees the state the
                // previous frame left.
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
                // The game thread's exception is kept as the inner one.
                throw new Exception("on the game thread", error);
            }
            return result;
        }

        public void Do(Action f)
        {
            Do(() => { f(); return 0; });
        }

        // A real click on the game's window (xdotool under the test's X display), in game coordinates
        public void Click(int game_x, int game_y, int button = 1)
        {
            int scale = Do(() => Scale);
            // Maps a game pixel to one screen pixel inside its scaled block, e.g. game (10,5) at
            // scale 3 becomes (31,16).
            Xdo("mousemove " + (game_x * scale + 1) + " " + (game_y * scale + 1));
            Xdo("mousedown " + button);
            Xdo("mouseup " + button);
        }

        public void ClickTile(Tile tile, int button = 1)
        {
            var coords = GridToGameCoords(tile.x, tile.y);
            Click(coords.Item1 + 16, coords.Item2 + 8, button);
        }

        public void ClickButton(Button button)
        {
            Click(Do(() => button.Draw_X) + button.data.Width / 2, Do(() => button.Draw_Y) + button.data.Height / 2);
        }

        private void Xdo(string args)
        {
            Process.Start("xdotool", args).WaitForExit();
            int frame = Do(() => Frames);
            // Waits two frames after xdotool returns so the game's Update has had a chance to see
            // the input before the next step.
            WaitFor(() => Frames >= frame + 2);
        }

        // Lets the game loop run until the condition holds (checked on the game thread)
        public void WaitFor(Func<bool> condition, int max_frames = 20000)
        {
            int start = Do(() => Frames);
            while (!Do(condition))
            {
                // The limit counts frames, not time.
                Assert.True(Do(() => Frames) - start < max_frames, "gave up waiting after " + max_frames + " frames");
                Thread.Sleep(1);
            }
        }
    }
}
