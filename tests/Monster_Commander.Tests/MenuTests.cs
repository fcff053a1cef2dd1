/*
 * Gives the other tests reflective access to fields of game objects, and checks the start menu's
 * stages and the window size.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace Monster_Commander.Tests
{
    public class MenuTests
    {
        public static T Field<T>(object owner, string name)
        {
            var type = owner.GetType();
            FieldInfo field = null;
            // GetField with Instance flags does not return private fields declared on a base
            // class, so the loop climbs the BaseType chain until one declares the name; if none
            // does, field stays null and GetValue throws.
            while (field == null && type != null)
            {
                field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                type = type.BaseType;
            }
            return (T)field.GetValue(owner);
        }

        internal static List<PlayButton> PlayButtons(TestGame game)
        {
            // Only the PlayButton entries of the game's button list, in list order.
            return Field<List<Button>>(game, "buttons").OfType<PlayButton>().ToList();
        }

        [Fact]
        public void The_menu_offers_the_eight_stages()
        {
            var game = TestGame.Get();
            game.Do(() => { if (game.stage != null) game.QuitStage(); });
            var ids = game.Do(() => PlayButtons(game).Select(b => Field<string>(b, "level_id")).ToList());

            Assert.Equal(new[] { "single_demo", "multi_demo", "single_random", "multi_random", "spectator_random",
                                 "single_advanced", "multi_advanced", "spectator_advanced" }, ids);
            Assert.Equal(2, game.Scale);
            // The game starts in a window of its own doubled size
            Assert.Equal(new Point(960, 540), game.Do(() => game.Window.ClientBounds.Size));
        }
    }
}
