/*
 * Base drawable for the game. Each instance registers itself with Game1 on construction, steps
 * through the frames of its SpriteData strip in Update, and draws the current frame in Draw;
 * Delete unregisters it. Frame timing adds Game1.GAMESPEED each tick and compares it against
 * per-frame speeds. EndAnimation then decides whether to wrap, hold the last frame, or delete.
 * Dependent sprites are owned children that share the parent's position, get their depth
 * recomputed with it, and are deleted with it. Depth is derived from screen y, so sprites lower on
 * screen get a smaller depth value.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Monster_Commander
{
    public class Sprite
    {
        public SpriteData data { get; set; }
        public int frame { get; set; }

        protected int frame_timer;

        public bool looped { get; set; }
        public bool Visible { get; set; }
        
        public bool Persistant { get; set; }
        public int Draw_X { get; set; }
        public int Draw_Y { get; set; }
        public bool Draw_Flip { get; set; }
        public float Draw_Depth { get; set; }
        public Color Draw_Color { get; set; }
        public int Draw_Scale { get; set; }
        public int Shake_X_Offset { get; set; }
        public bool Destroy_At_End { get; set; }
        public bool Loop { get; set; }
        public bool Reverse { get; set; }
        private bool stopped;
        public bool Slowed { get; set; }

        protected List<Sprite> dependent_sprites;

        /// <summary>
        /// Toggled on every Update call. A slowed sprite advances only on calls where this is true,
        /// so it runs at half rate.
        /// </summary>
        private bool flicker;

        public float Default_Draw_Depth { get; set; } //the depth at which SetGridDepth positions it, assuming y0

        public Sprite(SpriteData animation = null, int draw_x = 0, int draw_y = 0,
                                        bool draw_flip = false, float draw_depth = .5f,
                                        bool destroy_at_end = false, bool persistant = false,
                                        float default_draw_depth = .5f, bool loop = true, bool reverse = false,
                                        bool reverse_out = false)
        {
            Persistant = persistant;
            Draw_X = draw_x;
            Draw_Y = draw_y;
            Draw_Scale = 1;
            Draw_Flip = draw_flip;
            Draw_Depth = draw_depth;
            Draw_Color = Color.White;
            Default_Draw_Depth = default_draw_depth;
            Destroy_At_End = destroy_at_end;
            Loop = loop;
            Reverse = reverse;
            Slowed = false;
            Shake_X_Offset = 0;

            // Reverse is assigned above before SetAnimation, so a reversed sprite starts on its
            // last frame.
            if (animation != null)
            {
                SetAnimation(animation);
                Visible = true;
            }
            else
            {
                SetAnimation(Game1.Instance.Sprite_Data["pixel"]);
                // Must follow SetAnimation, which always sets Visible to true. A sprite built
                // without an animation gets the pixel sprite data and stays hidden.
                Visible = false;
            }

            dependent_sprites = new List<Sprite>();

            Game1.Instance.AddSprite(this);
        }

        public void SetPosition(int new_x, int new_y)
        {
            Draw_X = new_x;
            Draw_Y = new_y;
            
            // Dependents get exactly the parent's coordinates; no offset between parent and
            // dependent is kept here.
            foreach (Sprite dependent in dependent_sprites)
            {
                dependent.Draw_X = Draw_X;
                dependent.Draw_Y = Draw_Y;
            }
        }
        
        public void SetPosition(Tuple<int, int> tuple)
        {
            SetPosition(tuple.Item1, tuple.Item2);
        }

        public void SetPositionDepth(int new_x, int new_y)
        {
            SetPosition(new_x, new_y);
            SetGridDepth();
        }

        public void SetPositionRelative(int dx, int dy)
        {
            SetPositionDepth(Draw_X + dx, Draw_Y + dy);
        }

        public virtual void SetPositionToGrid(int grid_x, int grid_y)
        {
            Tuple<int, int> draw_coords = Game1.Instance.GridToGameCoords(grid_x, grid_y);
            // The drawn position is lifted two y_scale units above the tile's game coordinates.
            SetPosition(draw_coords.Item1, draw_coords.Item2 - Game1.y_scale*2);
            SetGridDepth();
        }

        public void SetGridDepth()
        {
            Draw_Depth = Default_Draw_Depth; //first ensure that it's at the default depth
            // Example: Default_Draw_Depth .5 and Draw_Y 100 give 0.4999, and Draw_Y 200 gives
            // 0.4998, so lower sprites get smaller depths. Each dependent uses its own default and
            // y.
            Draw_Depth -= .000001f * Draw_Y; //then adjust based on y
            foreach (Sprite s in dependent_sprites) //and set via dependent sprites
            {
                s.SetGridDepth();
            }
        }

        public void SetAnimation(SpriteData animation, bool slow = false)
        {
            data = animation;
            frame = 0;
            looped = false;
            frame_timer = 0;
            Visible = true;
            stopped = false;

            if (Reverse)
            {
                frame = data.Frame_Count - 1;
            }

            Slowed = slow;
        }

        public void SetAnimationSameFrame(SpriteData animation, bool slow = false)
        {
            data = animation;
            Visible = true;
            stopped = false;

            // Keeps the current frame and timer, unless the frame index is past the new data's
            // end; then it restarts at 0.
            if (frame >= data.Frame_Count)
            {
                frame = 0;
                frame_timer = 0;
            }
            Slowed = slow;
        }

        public void EndAnimation()
        {
            // Delete runs first, yet the code below still updates frame on this instance.
            if (Destroy_At_End)
            {
                Delete();
            }
			
            looped = true;
            // A non-looping sprite steps back onto its last valid frame and stops: Frame_Count - 1
            // going forward, or 0 in reverse. looped is set in both the looping and non-looping
            // cases.
            if (!Loop)
            {
                stopped = true;
                if (Reverse)
                {
                    frame = frame + 1;
                }
                else
                {
                    frame = frame - 1;
                }
                return;
            }

            if (Reverse)
            {
                frame = data.Frame_Count - 1;
            }
            else
            {
                frame = 0;
            }
        }

        public virtual void Update()
        {
            flicker = !flicker;
            if (Visible)
            {
                if (!stopped)
                {
                    if (flicker || !Slowed)
                    {
                        // A Speed of -1 holds that frame: time stops accumulating and the while
                        // loop will not leave it.
                        if (data.Speed[frame] != -1)
                        {
                            frame_timer += Game1.GAMESPEED;
                            // The loop can pass several frames in one tick. For example, with
                            // Speed 4 on consecutive frames and frame_timer reaching 9, two frames
                            // are stepped and 1 carries over.
                            while (data.Speed[frame] != -1 && frame_timer >= data.Speed[frame])
                            {
                                frame_timer -= data.Speed[frame];
                                if (Reverse)
                                {
                                    frame = frame - 1;
                                    if (frame < 0)
                                    {
                                        EndAnimation();
                                    }
                                }
                                else
                                {
                                    frame = frame + 1;
                                    if (frame >= data.Frame_Count)
                                    {
                                        EndAnimation();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            if (Visible)
            {
                // Frames lie side by side in one row, so frame n is the Width-wide column starting
                // at n * Width.
                Rectangle draw_rectangle = new Rectangle(frame * data.Width, 0, data.Width, data.Height);
                int sprite_x = Draw_X;
                int sprite_y = Draw_Y;
                SpriteEffects effect = SpriteEffects.None;
                if (Draw_Flip)
                {
                    effect = SpriteEffects.FlipHorizontally;
                    // Flipped drawing uses X_Offset_Reverse instead of X_Offset; the shake offset
                    // is added either way.
                    sprite_x += data.X_Offset_Reverse;
                }
                else
                {
                    sprite_x += data.X_Offset;
                }
                sprite_x += Shake_X_Offset;
                sprite_y += data.Y_Offset;

                // Game coordinates are converted to screen space. The final scale is the game's
                // Scale times this sprite's Draw_Scale.
                spriteBatch.Draw(data.Texture, Game1.Instance.GameToScreenCoords(sprite_x, sprite_y), draw_rectangle,
                                 Draw_Color, 0, new Vector2(0, 0), Game1.Instance.Scale * Draw_Scale, effect, Draw_Depth);
            }
        }

        public virtual void Delete()
        {
            // Children are deleted before this sprite is removed from the game.
            foreach (Sprite s in dependent_sprites)
            {
                s.Delete();
            }
            Game1.Instance.RemoveSprite(this);
        }

        public void RemoveDependentSprite(Sprite dependent)
        {
            dependent_sprites.Remove(dependent);
        }

        public void AddDependentSprite(Sprite dependent)
        {
            dependent_sprites.Add(dependent);
        }
    }
}
