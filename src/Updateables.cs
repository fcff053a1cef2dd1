/*
 * Runs frame-driven effects. Each Updateable adds itself to the game's update list when it is
 * constructed and removes itself on Delete. The selection, death and turn-transition effects do
 * nothing until start is called. Each then counts Update calls to a fixed frame number and in
 * finish hands control back to the stage, through attack_cleanup or start_turn. AiDnaMonster is a
 * plain record of AI ratings that AiDna builds.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monster_Commander
{
    public class Updateable
    {
        /// <summary>
        /// Registration happens in the base constructor, so every subclass receives Update calls
        /// from the moment it exists, even before start.
        /// </summary>
        public Updateable()
        {
            Game1.Instance.AddUpdate(this);
        }

        public virtual void Update()
        {
        }

        public virtual void Delete()
        {
            Game1.Instance.RemoveUpdate(this);
        }
    }

    public class AnimationSelect : Updateable
    {
        private bool active;
        private int timer;
        private Sprite circle;

        public Monster monster { get; set; }

        public AnimationSelect(Monster _monster)
        {
            this.monster = _monster;
        }

        public void start()
        {
            this.active = true;
            this.circle = new Sprite(Game1.Instance.Sprite_Data["monster_circle"], 0, 0, false, 0.5f, false, false, 0.5509994f, true, false, false);
            this.circle.SetPositionToGrid(this.monster.status.tile.x, this.monster.status.tile.y);
        }

        public override void Update()
        {
            if (!this.active)
                return;
            ++this.timer;
            // The circle rises 8 pixels each frame, 240 pixels in all over its 30 frames.
            this.circle.SetPosition(this.circle.Draw_X, this.circle.Draw_Y - 8);
            if (this.timer != 30)
                return;
            this.finish();
        }

        public void finish()
        {
            // Resetting the timer lets the same object be started again.
            this.timer = 0;
            this.active = false;
            this.circle.Delete();
            Game1.Instance.stage.attack_cleanup();
        }
    }

    public class DeathAnimation : Updateable
    {
        private bool active;
        private int timer;
        private bool visible;

        private List<Monster> dead_monsters { get; set; }

        public DeathAnimation()
        {
        }

        public void start(List<Monster> monsters)
        {
            this.active = true;
            this.visible = false;
            this.dead_monsters = monsters;
            foreach (Monster monster in this.dead_monsters)
                monster.enter_death_animation();
        }

        public override void Update()
        {
            if (!this.active)
                return;
            ++this.timer;
            // Visibility flips every 10 frames, starting hidden. After 100 frames there have been
            // 10 flips, so the dead monsters end hidden before clearDeadMonsters runs.
            if (this.timer % 10 == 0)
            {
                this.visible = !this.visible;
                foreach (Monster monster in this.dead_monsters)
                    monster.Visible = this.visible;
                Game1.Instance.HideDeadMonsterButtons(this.dead_monsters, this.visible);
            }
            if (this.timer != 100)
                return;
            this.finish();
        }

        public void finish()
        {
            this.timer = 0;
            this.active = false;
            Game1.Instance.stage.clearDeadMonsters();
            Game1.Instance.stage.attack_cleanup();
        }
    }

    public class TurnTransition : Updateable
    {
        private bool active;
        private bool slow;
        private int timer;
        private Sprite background;
        private Sprite portrait;
        private TextSprite player_text;
        private TextSprite turn_text;

        public Player player { get; set; }

        public TurnTransition(Player _player)
        {
            this.player = _player;
        }

        public void start()
        {
            this.active = true;
            this.background = new Sprite(Game1.Instance.Sprite_Data["turn_transition"], Game1.Instance.display_width, 0, false, 0.0005f, false, false, 0.5f, true, false, false);
            this.background.Draw_Color = this.player.color;
            this.portrait = new Sprite(this.player.commander.portrait, 880, 50, false, 0.00045f, false, false, 0.5f, true, false, false);
            this.portrait.Draw_Scale = 2;
            // Only team 1's portrait keeps its default facing.
            if (this.player.team != 1)
                this.portrait.Draw_Flip = true;
            this.player_text = new TextSprite("Player " + this.player.number, Game1.WHITE, 880, 120, 2, 0.00045f);
            this.turn_text = new TextSprite("Turn", Game1.WHITE, 880 + Game1.TEXTWIDTH * 4, 140, 2, 0.00045f);
        }

        public override void Update()
        {
            if (!this.active)
                return;
            ++this.timer;
            // Movement is fast for frames 1 to 20, slow for frames 21 to 80 and fast again for
            // frames 81 to 100. The background travels 20*15 + 60*1 + 20*15 = 660 pixels, and the
            // portrait and text travel 1320 pixels.
            if (this.slow)
            {
                this.background.SetPosition(this.background.Draw_X - 1, this.background.Draw_Y);
                this.portrait.SetPosition(this.portrait.Draw_X - 2, this.portrait.Draw_Y);
                this.player_text.SetPosition(this.player_text.Draw_X - 2, this.player_text.Draw_Y);
                this.turn_text.SetPosition(this.turn_text.Draw_X - 2, this.turn_text.Draw_Y);
            }
            else
            {
                this.background.SetPosition(this.background.Draw_X - 15, this.background.Draw_Y);
                this.portrait.SetPosition(this.portrait.Draw_X - 30, this.portrait.Draw_Y);
                this.player_text.SetPosition(this.player_text.Draw_X - 30, this.player_text.Draw_Y);
                this.turn_text.SetPosition(this.turn_text.Draw_X - 30, this.turn_text.Draw_Y);
            }
            if (this.timer == 20)
                this.slow = true;
            if (this.timer == 80)
                this.slow = false;
            if (this.timer != 100)
                return;
            this.finish();
        }

        public void finish()
        {
            this.timer = 0;
            this.active = false;
            this.background.Delete();
            this.portrait.Delete();
            this.player_text.Delete();
            this.turn_text.Delete();
            // Sprites are deleted before start_turn so the new turn begins without the banner.
            Game1.Instance.stage.start_turn();
        }
    }

    public class AiDnaMonster
    {
        public double Auto { get; set; }

        public double Mobile { get; set; }

        public double Slow { get; set; }

        public double Root { get; set; }

        public double BaseDmg { get; set; }

        public double Dmg { get; set; }

        public bool EndAttack { get; set; }

        public double AIMult { get; set; }

        /// <summary>
        /// Ranges are multiplied by 0.1, so max_range 10 is stored as 1.0. Auto and both damage
        /// ratings are stored unscaled. AiDna always passes 1.0 for the last argument.
        /// </summary>
        public AiDnaMonster(double _auto, double _mobile, double _slow, double _root, double _baseDmg, double _dmg, bool _end_attack, double _ally = 1.0)
        {
            this.Auto = _auto;
            this.Mobile = _mobile * 0.1;
            this.Slow = _slow * 0.1;
            this.Root = _root * 0.1;
            this.BaseDmg = _baseDmg;
            this.Dmg = _dmg;
            this.EndAttack = _end_attack;
            this.AIMult = _ally;
        }
    }
}
