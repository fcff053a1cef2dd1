/*
 * Runs a teleport as a three-phase, tick-driven animation. The monster plays an outgoing animation
 * in place, stays hidden for a set number of ticks, then moves to the target tile and plays an
 * arrival animation before returning to idle. start must run first: it clears one-action condition
 * sprites, records the origin and target tiles, and picks the facing from the offset between them.
 * update then advances a single counter each tick and compares it against cumulative thresholds.
 * Two flags make each one-shot step fire only once, even though the counter keeps growing past its
 * threshold.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Monster_Commander
{
    public class AnimationTeleport : Animation
    {
        private int timer1;
        private SpriteData anim1;
        private SpriteData anim2;
        private int invisible_duration;
        private Tile tile;
        private Tile start_tile;
        private bool disappeared;
        private bool reappeared;
        private bool draw_flip;
        
        public AnimationTeleport(Attack _attack, SpriteData _anim1, SpriteData _anim2, int _invisible_duration)
            : base(_attack)
        {
            anim1 = _anim1;
            anim2 = _anim2;
            invisible_duration = _invisible_duration;
        }

        public override void start(Tile _tile)
        {
            //remove all one_action conditions
            for (int i = 0; i < monster.status.ConditionSprites.Count; i++)
            {
                ConditionSprite cs = monster.status.ConditionSprites[i];
            
                if (cs.EndAct)
                {
                    monster.RemoveConditionSprite(cs);

                    // Steps back so that the entry moving into slot i after a removal is still
                    // checked.
                    i--;
                }
            }

            base.start(_tile);
            tile = _tile;
            start_tile = monster.status.tile;

            timer1 = 0;
            disappeared = false;
            reappeared = false;

            // Facing comes from the grid offset. For example, dx=3, dy=1 gives false; dx=1, dy=3
            // gives true; dx=-3, dy=1 gives true; dx=0, dy=-2 gives false. Equal offsets,
            // including dx=dy=0, keep the monster's default flip.
            int dx = tile.x - start_tile.x;
            int dy = tile.y - start_tile.y;
            monster.SetAnimation(anim1);
            if (dx >= 0 && dx == dy) //reverse facing SW and NE
            {
                draw_flip = monster.default_draw_flip;
            }
            else if (dx < 0 && dx == dy)
            {
                draw_flip = monster.default_draw_flip;
            }
            else if (dx > 0 && dx >= Math.Abs(dy)) //still use General NE and SE on the two no-flip sides
            {
                draw_flip = false;
            }
            else if (dy > 0 && dy >= Math.Abs(dx))
            {
                draw_flip = true;
            }
            else if (dx < 0 && -dx >= Math.Abs(dy))
            {
                draw_flip = true;
            }
            else //dy < 0 && -dy > abs(dx)
            {
                draw_flip = false;
            }
            monster.Draw_Flip = draw_flip;
        }

        public override void update()
        {
            timer1++;
            if (timer1 >= anim1.Length && !disappeared)
            {
                disappeared = true;
                monster.Visible = false;
            }

            // Example: anim1.Length 20 and invisible_duration 10 hide the monster at tick 20 and
            // move it at tick 30. With anim2.Length 15, it finishes at tick 45.
            if (timer1 >= anim1.Length + invisible_duration && !reappeared)
            {
                monster.SetPositionToGrid(tile.x, tile.y);
                monster.SetAnimation(anim2);
                reappeared = true;
            }

            if (timer1 >= anim1.Length + invisible_duration + anim2.Length)
            {
                back_to_idle();
                finish();
            }
        }
    }
}
