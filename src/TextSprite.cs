using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Monster_Commander
{
    /*For those drawing text*/
    public class TextSprite : Sprite
    {
        //our text
        public string Text { get; set; }
        private Color color; //assume it's in the game's font, no sprites per character
        
        /// <summary>
        /// No sprite data is passed, because text is drawn through the game font. The color is
        /// fixed at construction.
        /// </summary>
        public TextSprite(string _text, Color _color, int _draw_x, int _draw_y, int _draw_scale, float _draw_depth)
            : base(null, 0, 0, false, .5f, false, false, .5f, true, false, false)
        {
            Text = _text;
            color = _color;
            Draw_Depth = _draw_depth;
            Visible = true;
            Draw_X = _draw_x;
            Draw_Y = _draw_y;
            Draw_Scale = _draw_scale;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (Visible)
            {
                //substantially different than popup since we're drawing from 3 separate sources and don't want a box, not really efficient
                //wel'd have to draw 3x the sprites/sprite sheets/calls to make this better, I think its fine
                Game1.Instance.DrawText(Text, Draw_X, Draw_Y, color, Game1.Instance.FontOutlines, Draw_Depth, Draw_Scale); //use text draw depth etc.
            }
        }
    }
}
