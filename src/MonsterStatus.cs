/*
 * Holds one monster's mutable battle state: its tile, Heart and Soul, its condition flags and its
 * per-turn action flags. Timed conditions pair a flag with a Just flag: each expiry pass first
 * clears the Just flag and only a later pass clears the condition, so a condition survives one
 * pass. Player-typed conditions store the player whose turn expiry ends them, and null means the
 * condition is absent. AdvanceTurns walks the turn order from the stage's current player up to a
 * given player, expiring conditions on the way. EndConditions clears all non-permanent state at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Monster_Commander
{
    public class MonsterStatus
    {
        public Monster mon { get; set; }

        public Tile tile { get; set; }

        public int Heart { get; set; }

        public int Soul { get; set; }

        public bool Poisoned { get; set; }

        public bool Rooted { get; set; }

        public bool JustRooted { get; set; }

        public bool PermRooted { get; set; }

        public bool Slow { get; set; }

        public bool JustSlow { get; set; }

        public bool PermSlow { get; set; }

        public bool Stunned { get; set; }

        public bool JustStunned { get; set; }

        public bool PermStunned { get; set; }

        public bool Weak { get; set; }

        public bool JustWeak { get; set; }

        public bool PermWeak { get; set; }

        /// <summary>
        /// Holds the challenging monster rather than a flag; null means not challenged.
        /// </summary>
        public Monster Challenged { get; set; }

        public bool JustChallenged { get; set; }

        public bool FakeRooted { get; set; }

        public bool FakeSlow { get; set; }

        public bool FakeStunned { get; set; }

        public bool FakeWeak { get; set; }

        public bool FakeChallenged { get; set; }

        /// <summary>
        /// The stored player is the one whose turn pass counts down the shield in AdvanceTurns.
        /// </summary>
        public Player Shielded { get; set; }

        public bool JustShielded { get; set; }

        public bool PermShielded { get; set; }

        public Player Drenched { get; set; }

        public bool JustDrenched { get; set; }

        public Player Immune { get; set; }

        public bool JustImmune { get; set; }

        public Player Reflect { get; set; }

        public bool JustReflect { get; set; }

        public Player LightningHeal { get; set; }

        public bool JustLightningHeal { get; set; }

        public bool Strong { get; set; }

        public bool PermStrong { get; set; }

        /// <summary>
        /// Breached and Scorched have no Just flag; AdvanceTurns clears them as soon as the walk
        /// reaches the stored player.
        /// </summary>
        public Player Breached { get; set; }

        public bool PermBreached { get; set; }

        public Player Scorched { get; set; }

        public bool PermScorched { get; set; }

        public bool did_main { get; set; }

        public bool did_move { get; set; }

        public bool did_minor { get; set; }

        public bool acted { get; set; }

        public bool dead { get; set; }

        public Player ShieldedAnimation { get; set; }

        public bool JustShieldedAnimation { get; set; }

        public List<ConditionSprite> ConditionSprites { get; set; }

        /// <summary>
        /// A new status starts with every condition off, no actions taken, not dead and an empty
        /// sprite list.
        /// </summary>
        public MonsterStatus(Monster _mon, Tile _tile, int _heart, int _soul)
        {
            this.mon = _mon;
            this.tile = _tile;
            this.Heart = _heart;
            this.Soul = _soul;
            this.Poisoned = false;
            this.Rooted = false;
            this.JustRooted = false;
            this.PermRooted = false;
            this.Slow = false;
            this.JustSlow = false;
            this.PermSlow = false;
            this.Stunned = false;
            this.JustStunned = false;
            this.PermStunned = false;
            this.Weak = false;
            this.JustWeak = false;
            this.PermWeak = false;
            this.Challenged = null;
            this.JustChallenged = false;
            this.FakeRooted = false;
            this.FakeSlow = false;
            this.FakeStunned = false;
            this.FakeWeak = false;
            this.FakeChallenged = false;
            this.Shielded = null;
            this.JustShielded = false;
            this.PermShielded = false;
            this.Drenched = null;
            this.JustDrenched = false;
            this.Immune = null;
            this.JustImmune = false;
            this.Reflect = null;
            this.JustReflect = false;
            this.LightningHeal = null;
            this.JustLightningHeal = false;
            this.Strong = false;
            this.PermStrong = false;
            this.Breached = null;
            this.PermBreached = false;
            this.Scorched = null;
            this.PermScorched = false;
            this.did_main = false;
            this.did_move = false;
            this.did_minor = false;
            this.acted = false;
            this.dead = false;
            this.ShieldedAnimation = null;
            this.JustShieldedAnimation = false;
            this.ConditionSprites = new List<ConditionSprite>();
        }

        /// <summary>
        /// Monster, tile and player references are shared with the source. ConditionSprites is a
        /// new list holding the same sprite objects, so adding to or removing from the copy's list
        /// leaves the source's list unchanged.
        /// </summary>
        public MonsterStatus(MonsterStatus status)
        {
            this.mon = status.mon;
            this.tile = status.tile;
            this.Heart = status.Heart;
            this.Soul = status.Soul;
            this.Poisoned = status.Poisoned;
            this.Rooted = status.Rooted;
            this.JustRooted = status.JustRooted;
            this.PermRooted = status.PermRooted;
            this.Slow = status.Slow;
            this.JustSlow = status.JustSlow;
            this.PermSlow = status.PermSlow;
            this.Stunned = status.Stunned;
            this.JustStunned = status.JustStunned;
            this.PermStunned = status.PermStunned;
            this.Weak = status.Weak;
            this.JustWeak = status.JustWeak;
            this.PermWeak = status.PermWeak;
            this.Challenged = status.Challenged;
            this.JustChallenged = status.JustChallenged;
            this.FakeRooted = status.FakeRooted;
            this.FakeSlow = status.FakeSlow;
            this.FakeStunned = status.FakeStunned;
            this.FakeWeak = status.FakeWeak;
            this.FakeChallenged = status.FakeChallenged;
            this.Shielded = status.Shielded;
            this.JustShielded = status.JustShielded;
            this.PermShielded = status.PermShielded;
            this.Drenched = status.Drenched;
            this.JustDrenched = status.JustDrenched;
            this.Immune = status.Immune;
            this.JustImmune = status.JustImmune;
            this.Reflect = status.Reflect;
            this.JustReflect = status.JustReflect;
            this.LightningHeal = status.LightningHeal;
            this.JustLightningHeal = status.JustLightningHeal;
            this.Strong = status.Strong;
            this.PermStrong = status.PermStrong;
            this.Breached = status.Breached;
            this.PermBreached = status.PermBreached;
            this.Scorched = status.Scorched;
            this.PermScorched = status.PermScorched;
            this.did_main = status.did_main;
            this.did_move = status.did_move;
            this.did_minor = status.did_minor;
            this.acted = status.acted;
            this.dead = status.dead;
            this.ShieldedAnimation = status.ShieldedAnimation;
            this.JustShieldedAnimation = status.JustShieldedAnimation;
            this.ConditionSprites = new List<ConditionSprite>(status.ConditionSprites);
        }

        /// <summary>
        /// Clears timed conditions and action flags. It leaves Perm flags, Poisoned, Heart, Soul,
        /// dead, tile and ConditionSprites untouched.
        /// </summary>
        public void EndConditions()
        {
            this.Rooted = false;
            this.JustRooted = false;
            this.Slow = false;
            this.JustSlow = false;
            this.Stunned = false;
            this.JustStunned = false;
            this.Weak = false;
            this.JustWeak = false;
            this.Challenged = null;
            this.JustChallenged = false;
            this.Shielded = null;
            this.JustShielded = false;
            this.Drenched = null;
            this.JustDrenched = false;
            this.Immune = null;
            this.JustImmune = false;
            this.Reflect = null;
            this.JustReflect = false;
            this.LightningHeal = null;
            this.JustLightningHeal = false;
            this.Strong = false;
            this.Breached = null;
            this.Scorched = null;
            this.did_main = false;
            this.did_move = false;
            this.did_minor = false;
            this.acted = false;
            this.ShieldedAnimation = null;
            this.JustShieldedAnimation = false;
        }

        /// <summary>
        /// Uses each player's number as an index into the stage's players list. If the given player
        /// is the current one, the loop runs zero times. With two players, current 0 and target 1,
        /// the loop runs once, for index 0.
        /// </summary>
        public void AdvanceTurns(Player player)
        {
            int index = Game1.Instance.stage.current_player.number;
            Player currentPlayer = Game1.Instance.stage.players[index];
            while (index != player.number)
            {
                // These conditions tick only when the turn being passed belongs to this monster's
                // owner. A condition with its Just flag set therefore lasts through one more owner
                // turn.
                if (this.mon.player.number == index)
                {
                    if (this.JustRooted)
                        this.JustRooted = false;
                    else
                        this.Rooted = false;
                    if (this.JustSlow)
                        this.JustSlow = false;
                    else
                        this.Slow = false;
                    if (this.JustStunned)
                        this.JustStunned = false;
                    else
                        this.Stunned = false;
                    if (this.JustWeak)
                        this.JustWeak = false;
                    else
                        this.Weak = false;
                    if (this.JustChallenged)
                        this.JustChallenged = false;
                    else
                        this.Challenged = null;
                    // Strong has no Just flag, so it ends on the owner's first turn pass.
                    this.Strong = false;
                }
                // These player-tagged conditions tick when the turn being passed belongs to their
                // stored player, whoever owns the monster.
                if (this.Shielded == currentPlayer)
                {
                    if (this.JustShielded)
                        this.JustShielded = false;
                    else
                        this.Shielded = null;
                }
                if (this.Drenched == currentPlayer)
                {
                    if (this.JustDrenched)
                        this.JustDrenched = false;
                    else
                        this.Drenched = null;
                }
                if (this.Immune == currentPlayer)
                {
                    if (this.JustImmune)
                        this.JustImmune = false;
                    else
                        this.Immune = null;
                }
                if (this.Reflect == currentPlayer)
                {
                    if (this.JustReflect)
                        this.JustReflect = false;
                    else
                        this.Reflect = null;
                }
                if (this.LightningHeal == currentPlayer)
                {
                    if (this.JustLightningHeal)
                        this.JustLightningHeal = false;
                    else
                        this.LightningHeal = null;
                }
                if (this.ShieldedAnimation == currentPlayer)
                {
                    if (this.JustShieldedAnimation)
                        this.JustShieldedAnimation = false;
                    else
                        this.ShieldedAnimation = null;
                }
                // Wraps to player 0 after the last player so the walk can pass the end of the
                // list.
                ++index;
                if (index >= Game1.Instance.stage.players.Count)
                    index = 0;
                currentPlayer = Game1.Instance.stage.players[index];
                // This check uses the player whose turn comes next. It runs before the loop
                // condition, so a breach tagged with the target player is cleared on the final
                // step.
                if (this.Breached == currentPlayer)
                    this.Breached = null;
                if (this.Scorched == currentPlayer)
                    this.Scorched = null;
            }
        }
    }
}
