/*
 * Floating text that, once activated, is centred on a point, rises one pixel every six ticks and
 * deletes itself after 96 ticks. Before Activate it stays hidden, so Update does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Monster_Commander
{
    public class AttackText : Sprite
    {
        private Color color; //of the text
        public string Text { get; set; } //text to be displayed

        private int timer; //used to determine movement of text

        public AttackText(string _text, Color _color)
            : base(null, 0, 0, false, 0.5f, false, false, .5f, true, false, false)
        {
            Text = _text;
            color = _color;

            Default_Draw_Depth = 0.4009995f; //just above the "don't lose hp" text, otherwise they overlap oddly
            // -1 marks an inactive text. The null animation passed to the base leaves the sprite
            // hidden, so the countdown only begins once Activate sets Visible.
            timer = -1;
        }

        public void Activate(int x, int y)
        {
            SetPositionDepth(x - Text.Length * Game1.TEXTWIDTH/2 + Game1.x_scale - 1, y - 1);
            Visible = true;
            timer = 96;
        }

        public override void Update()
        {
            if (Visible)
            {
                timer--;
                if (timer == 0)
                {
                    Delete();
                }
                else if (timer % 6 == 0)
                {
                    SetPositionDepth(Draw_X, Draw_Y - 1);
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (Visible)
            {
                Game1.Instance.DrawText(Text, Draw_X, Draw_Y, color, Game1.Instance.FontOutlines, Draw_Depth, 1);
            }
        }
    }
}
