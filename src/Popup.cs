using System;
using Microsoft.Xna.Framework.Graphics;

namespace Monster_Commander
{
    /*A regular sprite, but clicking on it removes it and performs some action*/
    public class Popup : Sprite
    {
        protected string text; //text of the popup
        protected bool center; //if true, will align the text in the middle (for text that's two lines or less)
        protected int max_width; //used to decide where text is located when centering
        protected int x_offset; //where the top left of the text box is relative to popup draw x
        protected int y_offset; //where the top left of the text box is relative to popup draw y

        /// <summary>
        /// Registers itself as a popup here and, through the base constructor, as a sprite; Delete
        /// undoes both.
        /// </summary>
        public Popup(SpriteData animation, int draw_x = 0, int draw_y = 0, bool draw_flip = false, float draw_depth = 0.00019f, string _text = "", bool _center = false, int _max_width = 346, int _x_offset = 5, int _y_offset = 5)
            : base(animation, draw_x, draw_y, draw_flip, draw_depth, false, false, .5f, true, false, false)
        {
            Game1.Instance.AddPopup(this);
            text = _text;
            center = _center;
            max_width = _max_width;
            y_offset = _y_offset;
            x_offset = _x_offset;
        }

        /// <summary>
        /// Subclasses override the click handlers to perform the popup's action; by default a click
        /// only dismisses it.
        /// </summary>
        public virtual void LeftClick()
        {
            Delete();
        }

        public virtual void RightClick()
        {
            Delete();
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            if (Visible)
            {
                // "\r\n" is listed first so a Windows line break splits as one break and leaves no
                // stray "\r". Empty text gives one empty line.
                string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                for (int i = 0; i < lines.Length; i++)
                {
                    int center_offset = 0;
                    if (center)
                    {
                        Console.WriteLine(lines[i].Length + " " + lines[i]);
                        // Shifts the line right by half the unused width. A line wider than
                        // max_width gets a negative offset and starts left of x_offset.
                        center_offset = (max_width - (lines[i].Length * Game1.TEXTWIDTH))/2;
                    }

                    Game1.Instance.DrawText(lines[i], Draw_X + this.x_offset + center_offset, 
                                            Draw_Y + y_offset + i*Game1.TEXTHEIGHT, Game1.WHITE);
                }
            }
        }

        public override void Delete()
        {
            Game1.Instance.RemovePopup(this);
            base.Delete();
        }
    }
}
