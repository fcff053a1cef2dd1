/*
 * Walks a monster along a precomputed list of tiles, taking 16 update calls for each tile. start
 * clears the monster's act-ending condition sprites, reads the path stored on the target tile and
 * calls next_step. next_step picks the walking animation, facing and per-frame shift toward the
 * next tile. update applies that shift every frame and, after 16 frames, either moves on to the
 * following tile or returns the monster to idle and finishes.
 */
namespace Monster_Commander
{
    public class AnimationMove : Animation
    {
        int timer1;

        Tile tile;
        Tile last_tile;
        Tile next_tile;
        int tile_index;
        int shiftx;
        int shifty;

        public AnimationMove(Attack _attack)
            : base(_attack)
        {

        }

        public override void start(Tile _tile)
        {
            // Condition sprites flagged EndAct are dropped as soon as the move begins. Stepping i
            // back after a removal keeps the entry that slides into slot i from being skipped when
            // the list shrinks.
            for(int i=0;i<monster.status.ConditionSprites.Count;i++)
            {
                ConditionSprite c = monster.status.ConditionSprites[i];
                if(c.EndAct)
                {
                    monster.RemoveConditionSprite(c);
                    i--;
                }
            }

            base.start(_tile);
            tile = _tile;
            last_tile = monster.status.tile;
            tile_index = 0;
            // The route is the target tile's path list, read from its first entry. An empty path
            // would make this index fail, so the target must carry at least one step.
            next_tile = tile.path[tile_index];
            timer1 = 0;
            next_step();
        }


        public override void update()
        {
            // The horizontal shift applies every frame but the vertical one only on even timer
            // values. Over one 16-frame step the monster therefore moves 16 units sideways and 8
            // vertically, the 2:1 slope of a board diagonal.
            int shift_y = 0;
            if (timer1 % 2 == 0)
            {
                shift_y = shifty;
            }
            monster.SetPositionRelative(shiftx, shift_y);
            timer1++;
            if (timer1 >= 16)
            {
                timer1 = 0;
                // Reaching the last index means the monster stands on the target, so it goes idle
                // and the animation ends. Otherwise the tile just reached becomes the origin of
                // the next step.
                if (tile_index == tile.path.Count - 1)
                {
                    this.back_to_idle();
                    finish();
                    return;
                }
                else
                {
                    last_tile = next_tile;
                    tile_index++;
                    next_tile = tile.path[tile_index];
                    next_step();
                }
            }
        }
        public void next_step()
        {
            // The first matching test wins. Larger x walks right and down unflipped, and larger y
            // left and down flipped. Smaller x uses the back-facing walk flipped, and smaller y
            // the back-facing walk unflipped. The alt walks are used while the monster has soul
            // and is set to use soul sprites. If neither coordinate changes, the previous shifts
            // stay in force.
            if (next_tile.x > last_tile.x)
            {
                if (monster.alt_sprites_with_soul && monster.status.Soul>0)
                {
                    monster.SetAnimationSameFrame(monster.walk_anim_alt);
                }
                else
                {
                    monster.SetAnimationSameFrame(monster.walk_anim);
                }
                monster.Draw_Flip = false;
                shiftx = 1;
                shifty = 1;
            }
            else if (next_tile.y > last_tile.y)
            {
                if (monster.alt_sprites_with_soul && monster.status.Soul > 0)
                {
                    monster.SetAnimationSameFrame(monster.walk_anim_alt);
                }
                else
                {
                    monster.SetAnimationSameFrame(monster.walk_anim);
                }
                monster.Draw_Flip = true;
                shiftx = -1;
                shifty = 1;
            }
            else if (next_tile.x < last_tile.x)
            {
                if (monster.alt_sprites_with_soul && monster.status.Soul > 0)
                {
                    monster.SetAnimationSameFrame(monster.walk_anim2_alt);
                }
                else
                {
                    monster.SetAnimationSameFrame(monster.walk_anim2);
                }
                monster.Draw_Flip = true;
                shiftx = -1;
                shifty = -1;
            }
            else if (next_tile.y < last_tile.y)
            {
                if (monster.alt_sprites_with_soul && monster.status.Soul > 0)
                {
                    monster.SetAnimationSameFrame(monster.walk_anim2_alt);
                }
                else
                {
                    monster.SetAnimationSameFrame(monster.walk_anim2);
                }
                monster.Draw_Flip = false;
                shiftx = 1;
                shifty = -1;
            }
        }        
    }
}
