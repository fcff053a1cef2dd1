/*
 * Speech-bubble popup tied to a monster, with the monster's portrait drawn inside the bubble. The
 * monster's team decides the bubble shape, and its screen position decides placement. The bubble
 * sits above the monster when there is room and below it otherwise. The tail sprite is chosen by
 * that vertical placement and by which half of the screen the monster is in. EndGameDialog makes
 * either click quit the stage before the popup deletes itself.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace Monster_Commander
{
    public class DialogPopup : Popup
    {
        private Monster monster; //that's doin the talkin
        private SpriteData tail; //left or right
        private int tail_xoffset; //x that will be given to draw
        private int tail_yoffset; //y that will be given to draw

        public DialogPopup(SpriteData animation, Monster _monster, string _text)
            : base(animation, 62, 0, false, 0.00019f, _text, false, 310)
        {
            monster = _monster;
            if (monster.player.team == 1)
            {
                SetAnimation(Game1.Instance.Sprite_Data["dialog_left"]);
                x_offset = 41; //tell the popup to draw its text a little to the right
            }
            else
            {
                SetAnimation(Game1.Instance.Sprite_Data["dialog_right"]);
            }

            // 48 pixels is three 16-pixel rows. A monster at Draw_Y 100 gets the bubble at 52 with
            // its tail at 91, while one at Draw_Y 20 gets the bubble at 60 and the tail at 49.
            if (monster.Draw_Y >= 3 * 16)
            {
                Draw_Y = monster.Draw_Y - 3 * 16;
                // Monsters at or left of the screen middle get a tail 15 pixels right of their x;
                // others get 11.
                if (monster.Draw_X <= Game1.Instance.display_width / 2)
                {
                    tail = Game1.Instance.Sprite_Data["dialog_tail_ll"];
                    tail_xoffset = monster.Draw_X + 15;
                    tail_yoffset = Draw_Y + 39;
                }
                else
                {
                    tail = Game1.Instance.Sprite_Data["dialog_tail_lr"];
                    tail_xoffset = monster.Draw_X + 11;
                    tail_yoffset = Draw_Y + 39;
                }
            }
            else
            {
                Draw_Y = monster.Draw_Y + 2 * 16 + 8;
                if (monster.Draw_X <= Game1.Instance.display_width / 2)
                {
                    tail = Game1.Instance.Sprite_Data["dialog_tail_ul"];
                    tail_xoffset = monster.Draw_X + 15;
                    tail_yoffset = Draw_Y - 11;
                }
                else
                {
                    tail = Game1.Instance.Sprite_Data["dialog_tail_ur"];
                    tail_xoffset = monster.Draw_X + 11;
                    tail_yoffset = Draw_Y - 11;
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            if (Visible)
            {
                if (monster.player.team == 1)
                {
                    Game1.Instance.DrawSprite(monster.portrait, Draw_X + 8 / 2, Draw_Y + 8 / 2, 0.0001f);
                }
                else
                {
                    // Team 1 portraits sit at the bubble's left edge; others sit at x + 320 and
                    // are flipped.
                    Game1.Instance.DrawSprite(monster.portrait, Draw_X + 320, Draw_Y + 8 / 2, 0.0001f, true);
                }

                Game1.Instance.DrawSprite(tail, tail_xoffset, tail_yoffset, 0.0001f);
            }
        }
    }

    public class EndGameDialog : DialogPopup
    {
        public EndGameDialog(SpriteData animation, Monster _monster, string _text)
            : base(animation, _monster, _text)
        {

        }

        public override void LeftClick()
        {
            Game1.Instance.QuitStage();
            base.LeftClick();
        }

        public override void RightClick()
        {
            Game1.Instance.QuitStage();
            base.RightClick();
        }
    }
}
