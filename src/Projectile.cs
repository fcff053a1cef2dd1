/*
 * Sprite that flies from one tile to another over a set number of updates along an arc, then
 * deletes itself. The constructor turns the grid offset into screen velocities, and Update
 * advances the position each frame.
 */
using System;
using Microsoft.Xna.Framework;

namespace Monster_Commander
{
    class Projectile : Sprite
    {
        public int timer { get; set; }
        public int duration { get; set; }
        public double vert_accel { get; set; }
        public double x_speed { get; set; }
        public double y_speed { get; set; }
        public double vspeed { get; set; }
        public double true_x { get; set; }
        public double true_y { get; set; }
        public Tile tile { get; set; }
        public Tile target_tile { get; set; }
        public Projectile(SpriteData animation, bool draw_flip, Tile _tile, Tile _target_tile, int _duration, double _vert_accel)
            : base(animation, 0, 0, draw_flip, .5f, false, false, .5f, true, false, false)
        {
            tile = _tile;
            target_tile = _target_tile;
            duration = _duration;
            vert_accel = _vert_accel;
            SetPositionToGrid(_tile.x, _tile.y);
            timer = 0;
            // Grid offset to screen: x speed follows dx - dy and y speed follows dx + dy, scaled
            // by Game1.x_scale and y_scale and divided by duration. From (0,0) to (2,0) over 8
            // updates, each axis advances a quarter of its scale per update.
            x_speed = (double)(target_tile.x - tile.x - target_tile.y + tile.y) * Game1.x_scale / this.duration;
            y_speed = (double)(target_tile.x - tile.x + target_tile.y - tile.y) * Game1.y_scale / this.duration;
            // vspeed starts upward at half of vert_accel times duration and rises by vert_accel
            // each update, so the arc turns down midway. A vert_accel of 0 gives a straight line.
            vspeed = -(this.vert_accel * this.duration) / 2;
            true_x = Draw_X;
            true_y = Draw_Y;
        }

        public override void Update()             // Overrides method in Sprite.cs
        {
            base.Update();
            true_x += x_speed;
            true_y += y_speed + vspeed;
            SetPosition((int)Math.Round(true_x), (int)Math.Round(true_y));
            vspeed += vert_accel;
            // Delete runs on the update where timer has reached duration, after that update's
            // move; timer is incremented afterwards.
            if (timer >= duration)
            {
                Delete();
            }
            timer += 1;
        }
    }
}
