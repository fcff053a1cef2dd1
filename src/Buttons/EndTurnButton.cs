/*
 * Button that ends the current turn after first clearing any selected attack and any selected
 * monster on the stage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Monster_Commander
{
    class EndTurnButton : Button
    {
        public EndTurnButton(SpriteData animation, int draw_x = 62, int draw_y = 80, bool draw_flip = false, float draw_depth = 0.0002f)
            : base(animation, draw_x, draw_y, draw_flip, draw_depth, "button_box_main")
        { }

        public override void Click()
        {
            Game1.Instance.stage.deselect_attack();
            Game1.Instance.stage.deselect();
            Game1.Instance.stage.end_turn();
        }
    }
}
