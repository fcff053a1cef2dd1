/*
 * Bundles a sprite sheet texture with its frame size, drawing offsets and a speed value per entry,
 * and derives the frame count and total length once at construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Monster_Commander
{
    public class SpriteData
    {
        public Texture2D Texture { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int X_Offset { get; set; }
        public int X_Offset_Reverse { get; set; }
        public int Y_Offset { get; set; }
        public int[] Speed { get; set; }
        public int Frame_Count { get; set; }
        public int Length { get; set; }


        public SpriteData(Texture2D texture, int width, int height, int x_offset, int x_offset_reverse, int y_offset, int[] speed)
        {
            Texture = texture;
            Width = width;
            Height = height;
            X_Offset = x_offset;
            X_Offset_Reverse = x_offset_reverse;
            Y_Offset = y_offset;
            Speed = speed;
            // Integer division, so 256-pixel texture with 64-pixel frames gives 4; leftover
            // columns are dropped and a zero width throws.
            Frame_Count = (texture.Width / width);
            Length = 0;
            // Length sums every Speed entry, so {5, 5, 10} gives 20; a null array throws here.
            foreach (var x in Speed)
            {
                Length += x;
            }
        }
    }
}
