/*
 * Button whose click flips the game-wide DisplayStats flag, so each press switches the stats
 * display on or off and the next press reverses it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Monster_Commander
{
    class ToggleStatsButton : Button
    {
        public ToggleStatsButton(SpriteData animation, int draw_x = 0, int draw_y = 0, bool draw_flip = false, float draw_depth = 0.0002f)
            : base(animation, draw_x, draw_y, draw_flip, draw_depth, "button_box_main")
        { }

        public override void Click()
        {
            Game1.Instance.DisplayStats = !Game1.Instance.DisplayStats;
        }
    }
}
