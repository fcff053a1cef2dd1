/*
 * Button holding one attack. A click selects the attack on the stage or, for personal and nova
 * attacks, queues it straight onto the attacker's own tile. The button starts hidden and inactive
 * and becomes visible once SetAttack assigns an attack and its icon. Click expects attack to have
 * been set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Monster_Commander
{
    class AttackButton : Button
    {
        public Attack attack { get; set; }

        public AttackButton(SpriteData animation, int draw_x = 0, int draw_y = 0, bool draw_flip = false, float draw_depth = 0.0002f)
            : base(animation, draw_x, draw_y, draw_flip, draw_depth, "button_box_main")
        {
            Active = false;
            Visible = false;
        }

        public override void Click()
        {
            // Only the current human player can use an attack. A click on another player's
            // monster, or during a non-human turn, still selects it for viewing, without the
            // usability checks.
            if(attack.monster.player == Game1.Instance.stage.current_player && Game1.Instance.stage.current_player.player_type=="human")
            {
                // The click is ignored while the attack is unusable or already starting or ending.
                // Clicking the selected attack again deselects it.
                if (attack.is_usable() && !attack.EndAttack && !attack.StartAttack)
                {
                    if (attack == Game1.Instance.stage.selected_attack)
                    {
                        Game1.Instance.stage.deselect_attack();
                    }
                    else
                    {
                        Game1.Instance.stage.deselect_attack();
                        Game1.Instance.stage.select_attack(attack);
                        // Personal and nova attacks are queued on the attacker's own tile right
                        // away, skipping target selection, and start immediately if the stage is
                        // idle.
                        if (attack.personal || attack.nova)
                        {
                            Game1.Instance.stage.queue_attack(attack, attack.monster.status.tile);
                            Game1.Instance.stage.made_move = true;
                            if (Game1.Instance.stage.idle)
                            {
                                Game1.Instance.stage.start_attack();
                            }
                        }
                    }
                }
            }
            else
            {
                Game1.Instance.stage.deselect_attack();
                Game1.Instance.stage.select_attack(attack);
            }
        }

        public void SetAttack(Attack new_attack)
        {
            attack = new_attack;
            Visible = true;
            SetAnimation(new_attack.icon, false);
        }

    }
}
