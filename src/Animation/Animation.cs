/*
 * Drives per-frame attack animations. The base Animation marks the attacking monster as busy by
 * storing itself in monster.animation; on finish it clears that and tells the stage the attack is
 * done. AnimationFly moves the monster along an arc from its tile to a target tile over 60 update
 * calls, then returns it to idle and finishes. start must run before update, because update reads
 * the speeds, positions and sprite that start sets.
 */
using System;

namespace Monster_Commander
{
    public class Animation
    {
        protected Attack attack;
        protected Monster monster;

        public Animation(Attack _attack)
        {
            this.attack = _attack;
            this.monster = this.attack.monster;
        }

        public virtual void start(Tile _tile)
        {
            this.monster.animation = this;
        }

        public virtual void update()
        {
        }

        /// <summary>
        /// Subclasses should restore the monster's visual state before calling this, as
        /// AnimationFly does with back_to_idle, because FinishAttack hands control back to the
        /// stage.
        /// </summary>
        public virtual void finish()
        {
            this.monster.animation = null;
            Game1.Instance.stage.FinishAttack();
        }

        public void back_to_idle()
        {
            this.monster.enter_idle_animation();
        }
    }

    public class AnimationFly : Animation
    {
        private int timer1;
        private Tile tile;
        private Tile start_tile;
        private bool draw_flip;
        private bool draw_back;
        private double circle_true_y;

        public int duration { get; set; }

        public double vert_accel { get; set; }

        public double x_speed { get; set; }

        public double y_speed { get; set; }

        public double vspeed { get; set; }

        public double true_x { get; set; }

        public double true_y { get; set; }

        private Sprite selection_circle { get; set; }

        public AnimationFly(Attack _attack)
            : base(_attack)
        {
        }

        public override void start(Tile _tile)
        {
            // The index is stepped back after each removal so that, if the removal shrinks this
            // list, the following sprite is not skipped.
            for (int index = 0; index < this.monster.status.ConditionSprites.Count; ++index)
            {
                ConditionSprite conditionSprite = this.monster.status.ConditionSprites[index];
                if (conditionSprite.EndAct)
                {
                    this.monster.RemoveConditionSprite(conditionSprite);
                    --index;
                }
            }
            base.start(_tile);
            this.tile = _tile;
            this.start_tile = this.monster.status.tile;
            this.timer1 = 0;
            // The facing is chosen from the tile offset, and exact diagonals are tested first. For
            // dx = 2 and dy = -1, the third branch applies: walk_anim with no flip.
            int dx = this.tile.x - this.start_tile.x;
            int dy = this.tile.y - this.start_tile.y;
            this.draw_back = false;
            if (dx >= 0 && dx == dy)
            {
                this.monster.SetAnimation(this.monster.walk_anim, false);
                this.draw_flip = this.monster.default_draw_flip;
            }
            else if (dx < 0 && dx == dy)
            {
                this.monster.SetAnimation(this.monster.walk_anim2, false);
                this.draw_flip = this.monster.default_draw_flip;
                this.draw_back = true;
            }
            else if (dx > 0 && dx >= Math.Abs(dy))
            {
                this.monster.SetAnimation(this.monster.walk_anim, false);
                this.draw_flip = false;
            }
            else if (dy > 0 && dy >= Math.Abs(dx))
            {
                this.monster.SetAnimation(this.monster.walk_anim, false);
                this.draw_flip = true;
            }
            else if (dx < 0 && -dx >= Math.Abs(dy))
            {
                this.monster.SetAnimation(this.monster.walk_anim2, false);
                this.draw_flip = true;
                this.draw_back = true;
            }
            else
            {
                this.monster.SetAnimation(this.monster.walk_anim2, false);
                this.draw_flip = false;
                this.draw_back = true;
            }
            this.monster.Draw_Flip = this.draw_flip;
            this.duration = 60;
            this.vert_accel = 0.075;
            // Grid offsets are projected isometrically, with screen x from dx - dy and screen y
            // from dx + dy, then spread over the duration. For dx = 1 and dy = 0, each frame moves
            // x_scale/60 across and y_scale/60 down.
            this.x_speed = (double)(this.tile.x - this.start_tile.x - this.tile.y + this.start_tile.y) * (double)Game1.x_scale / (double)this.duration;
            this.y_speed = (double)(this.tile.x - this.start_tile.x + this.tile.y - this.start_tile.y) * (double)Game1.y_scale / (double)this.duration;
            // vspeed starts at -0.075*60/2 = -2.25 and rises by 0.075 each frame. Over 60 frames
            // the hop offsets sum to -2.25 pixels, so the arc lands almost level with the straight
            // path.
            this.vspeed = -(this.vert_accel * (double)this.duration) / 2.0;
            this.true_x = (double)this.monster.Draw_X;
            this.true_y = (double)this.monster.Draw_Y;
            // When the target lies further forward (a larger x + y), the grid position moves at
            // the start. The next line then puts the drawn position back at the saved start
            // coordinates.
            if (this.tile.x + this.tile.y > this.start_tile.x + this.start_tile.y)
                this.monster.SetPositionToGrid(this.tile.x, this.tile.y);
            this.monster.SetPosition((int)Math.Round(this.true_x), (int)Math.Round(this.true_y));
            // The selection circle is detached so it follows the ground path without the hop;
            // update reattaches it after the last frame.
            this.selection_circle = this.monster.selection_circle;
            this.monster.RemoveDependentSprite(this.selection_circle);
            this.circle_true_y = this.true_y;
        }

        public override void update()
        {
            this.true_x += this.x_speed;
            this.true_y += this.y_speed + this.vspeed;
            this.circle_true_y += this.y_speed;
            this.monster.SetPosition((int)Math.Round(this.true_x), (int)Math.Round(this.true_y));
            this.selection_circle.SetPosition((int)Math.Round(this.true_x), (int)Math.Round(this.circle_true_y));
            this.vspeed += this.vert_accel;
            ++this.timer1;
            // Ends after exactly duration calls. Reattaching the circle and going idle happen
            // before finish passes control to the stage.
            if (this.timer1 < this.duration)
                return;
            this.monster.AddDependentSprite(this.selection_circle);
            this.back_to_idle();
            this.finish();
        }
    }
}
