/*
 * Defines a monster's ability, read from one row of string-valued attack data, that can be carried
 * out on the board or scored for the AI planner. The data constructor parses the row into numeric
 * and flag fields, derives an AI priority and classification flags, builds the animation and
 * writes three lines of tooltip text. find_targets lists the tiles a user may pick from the
 * attacker's position, FindAreas expands a picked tile into the affected tiles, and Execute runs
 * ExecuteArea on each of them, then moves the attacker and settles Soul and the spent action.
 * ExecuteArea works in two modes: live, which changes the target's status and HP, and scoring,
 * which works on copied statuses and returns a value for the planner; both use CalculateDamage.
 * The shared state is the owning monster, its stage board, and the tile.path lists written during
 * searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Monster_Commander
{
    /// <summary>
    /// Holds every parsed column as a mutable property; the data constructor fills them once, and
    /// the board methods read them together with the owner's live status.
    /// </summary>
    public class Attack
    {
        /// <summary>
        /// Owner of the attack. Its stage supplies the board for every search, its player and team
        /// decide friend or foe, and its status holds the Soul and per-turn action flags that
        /// is_usable reads and Execute sets.
        /// </summary>
        public Monster monster { get; set; }
        /// <summary>
        /// Key into Game1.Instance.Attack_Data; only the data constructor sets it.
        /// </summary>
        public string id { get; set; }
        public string name { get; set; }
        
        public SpriteData icon { get; set; }

        public string action_type { get; set; } //main/move/minor/free/start/end

        /// <summary>
        /// Minimum Soul the owner must hold for is_usable to pass; it defaults to soul_cost when
        /// the SoulRequired column is empty.
        /// </summary>
        public int soul_required { get; set; }
        /// <summary>
        /// Exact Soul total the owner must hold, or -1 when there is no exact requirement.
        /// </summary>
        public int soul_exactly_required { get; set; }
        /// <summary>
        /// Soul spent by Execute; the spend is capped at the owner's current Soul, so it does not
        /// drive Soul below zero.
        /// </summary>
        public int soul_cost { get; set; }
        /// <summary>
        /// Flat Soul added by Execute and counted by get_inherent_cost.
        /// </summary>
        public int soul_gain { get; set; }
        /// <summary>
        /// Soul added once for each soul-well tile whose controller is the owner's player.
        /// </summary>
        public int soul_well_gain { get; set; }

        public string RangeType { get; set; } //standard, all, line, straight, movement, charge
        /// <summary>
        /// Reach in board steps. With UseMoveStat it holds only the monster.Move value taken at
        /// construction, and GetRange supplies the live value instead.
        /// </summary>
        public int Range { get; set; }
        public bool UseMoveStat { get; set; }

        public string target_type { get; set; } //any, monster, empty, ally(including self), enemy, notme, notme_monster, notme_ally
        public string AreaType { get; set; } //standard, all

        /// <summary>
        /// Size of the affected zone: the Manhattan radius around the picked tile for standard
        /// areas, the number of tiles for line attacks, and 0 for the picked tile alone.
        /// </summary>
        public int area { get; set; }
        public string affected_type { get; set; } //any, monster, empty, ally(including self), enemy, notme, notme_monster,  notme_ally

        /// <summary>
        /// Number of times CalculateDamage repeats the per-hit damage, healing included.
        /// </summary>
        public int Multihit { get; set; }
        public int StrikeDamage { get; set; }
        public int FireDamage { get; set; }
        public int IceDamage { get; set; }
        /// <summary>
        /// Deals damage equal to the HP the target has already lost; it has no numeric value, so it
        /// does not count as damage when the priority is chosen.
        /// </summary>
        public bool DeathKnell { get; set; }
        public int LightningDamage { get; set; }
        public int AcidDamage { get; set; }
        public int Healing { get; set; }
        public double drain { get; set; }

        /// <summary>
        /// When set, Execute moves the owner onto the picked tile after the effects resolve.
        /// </summary>
        public bool movement { get; set; }
        public bool teleport { get; set; }
        /// <summary>
        /// Marks attacks that leave the owner on a new tile, set by the Move column or a charge
        /// range.
        /// </summary>
        public bool newpos { get; set; }

        public bool Cure { get; set; }
        public bool Dispel { get; set; }

        public bool Poison { get; set; }
        public bool Root { get; set; }
        public bool PermRoot { get; set; }
        public bool Slow { get; set; }
        public bool PermSlow { get; set; }
        public bool Stun { get; set; }
        public bool PermStun { get; set; }
        public bool Weak { get; set; }
        public bool PermWeak { get; set; }
        public bool Challenge { get; set; }
        public bool Grab { get; set; }

        public bool Shield { get; set; }
        public bool PermShield { get; set; }
        public bool Drench { get; set; }
        public bool Immune { get; set; }
        public bool Reflect { get; set; }
        public bool LightningHeal { get; set; }
        public bool Strong { get; set; }
        public bool PermStrong { get; set; }
        public bool Breach { get; set; }
        public bool PermBreach { get; set; }
        public bool Scorch { get; set; }
        public bool PermScorch { get; set; }

        public bool ShieldAnimation { get; set; }

        /// <summary>
        /// AI ordering value between 2 and 6, derived near the end of the data constructor.
        /// </summary>
        public int priority { get; set; }
        /// <summary>
        /// True when any damage column, DeathKnell, Dispel or a hostile condition column is filled;
        /// healing, Cure and the beneficial conditions leave it false.
        /// </summary>
        public bool aggressive { get; set; }
        /// <summary>
        /// Affects only the owner's own tile: zero range, zero area, and neither range nor area is
        /// global.
        /// </summary>
        public bool personal { get; set; }
        /// <summary>
        /// Burst centred on the owner: zero standard range with a nonzero or global area.
        /// </summary>
        public bool nova { get; set; }
        /// <summary>
        /// StartAttack and EndAttack come from the constructor's _attack_type argument; while
        /// attacks are being rated, ExecuteArea uses them to skip targets that can easily move.
        /// </summary>
        public bool StartAttack { get; set; }
        public bool EndAttack { get; set; }

        /// <summary>
        /// Custom Soul text from the SoulDescription column; when it is not null, Execute shows it
        /// instead of the signed Soul change.
        /// </summary>
        public string soul_description { get; set; }
        /// <summary>
        /// Three tooltip lines: [0] holds the name, action kind and Soul terms, [1] reach and
        /// target limits, and [2] the effects.
        /// </summary>
        public string[] description { get; set; }

        public Animation animation { get; set; }

        /// <summary>
        /// Set for owners that are not commanders when the attack grants Immune without also
        /// stunning.
        /// </summary>
        public bool immunizer { get; set; }

        /// <summary>
        /// Attack named "end turn" with no owner and no data row; every other field keeps its
        /// default, and methods that read monster need an owner, which this one lacks.
        /// </summary>
        public Attack()
        {
            name = "end turn";
        }

        /// <summary>
        /// Named attack without a data row: only name and owner are set, so numbers are 0 (Multihit
        /// included) and strings are null.
        /// </summary>
        public Attack(Monster _monster, string type)
        {
            name = type;
            monster = _monster;
        }

        /// <summary>
        /// Builds the attack from row _id of Game1.Instance.Attack_Data. Each column is a string,
        /// and an empty string means the default applies; the Dictionary indexer throws
        /// KeyNotFoundException for a missing column, and int.Parse throws on text that is not a
        /// number. _attack_type "start" or "end" makes the attack run automatically at that point
        /// of the turn. Order matters: the owner is set before Range reads monster.Move, and
        /// TargetType is read before RangeType so that a charge can override it.
        /// </summary>
        public Attack(Stage _stage, Monster _monster, string _id, string _attack_type = "normal")
        {
            Dictionary<string, string> attack_stats = Game1.Instance.Attack_Data[_id];
            id = _id;
            name = attack_stats["Name"];
            
            monster = _monster;
            // The Icon column has to name an entry in Sprite_Data.
            icon = Game1.Instance.Sprite_Data[attack_stats["Icon"]];

            aggressive = false;
            personal = false;
            nova = false;

            soul_cost = 0;
            if (attack_stats["SoulCost"] != "")
            {
                soul_cost = int.Parse(attack_stats["SoulCost"]);
            }

            // The requirement defaults to the cost, so the attack cannot be used without enough
            // Soul to pay for it; for example, SoulCost 3 with an empty SoulRequired gives
            // soul_required 3.
            soul_required = soul_cost;
            if (attack_stats["SoulRequired"] != "")
            {
                soul_required = int.Parse(attack_stats["SoulRequired"]);
            }

            // -1 stands for no exact requirement, and is_usable skips the check when it sees it.
            soul_exactly_required = -1;
            if (attack_stats["ExactSoulRequired"] != "")
            {
                soul_exactly_required = int.Parse(attack_stats["ExactSoulRequired"]);
            }

            soul_gain = 0;
            if (attack_stats["SoulGain"] != "")
            {
                soul_gain = int.Parse(attack_stats["SoulGain"]);
            }

            soul_well_gain = 0;
            if (attack_stats["SoulWellGain"] != "")
            {
                soul_well_gain = int.Parse(attack_stats["SoulWellGain"]);
            }

            soul_description = null;

            // An empty Action column means a main action.
            action_type = "main";
            if (attack_stats["Action"] != "")
            {
                action_type = attack_stats["Action"];
            }

            UseMoveStat = false;
            newpos = false;
            // The literal range "move" ties reach to the owner's movement: UseMoveStat makes
            // GetRange ask monster.FindMove() each time, while Range keeps the Move stat from
            // construction time.
            if (attack_stats["Range"] == "move")
            {
                UseMoveStat = true;
                Range = monster.Move;
            }
            else if (attack_stats["Range"] != "")
            {
                Range = int.Parse(attack_stats["Range"]);
            }
            else
            {
                Range = 0;
            }

            target_type = "any";
            if (attack_stats["TargetType"] != "")
            {
                target_type = attack_stats["TargetType"];
            }

            RangeType = "standard";
            if (attack_stats["RangeType"] != "")
            {
                RangeType = attack_stats["RangeType"];
                // Charge overrides any TargetType column with enemy and marks a change of
                // position, so this block has to stay after the TargetType read.
                if (RangeType == "charge")
                {
                    target_type = "enemy";
                    newpos = true;
                }
            }

            AreaType = "standard";
            if (attack_stats["AreaType"] != "")
            {
                AreaType = attack_stats["AreaType"];
            }

            area = 0;
            if (attack_stats["Area"] != "")
            {
                area = int.Parse(attack_stats["Area"]);
            }

            // affected_type filters the tiles of the area, while target_type filters the tile that
            // is picked.
            affected_type = "any";
            if (attack_stats["AffectedType"] != "")
            {
                affected_type = attack_stats["AffectedType"];
            }

            // Multihit defaults to 1, so CalculateDamage runs its per-hit loop once.
            Multihit = 1;
            if (attack_stats["Multi"] != "")
            {
                Multihit = int.Parse(attack_stats["Multi"]);
            }

            // Each filled damage column also marks the attack aggressive; a filled value of 0
            // still sets the flag.
            StrikeDamage = 0;
            if (attack_stats["Strike"] != "")
            {
                StrikeDamage = int.Parse(attack_stats["Strike"]);
                aggressive = true;
            }

            FireDamage = 0;
            if (attack_stats["Fire"] != "")
            {
                FireDamage = int.Parse(attack_stats["Fire"]);
                aggressive = true;
            }

            IceDamage = 0;
            if (attack_stats["Ice"] != "")
            {
                IceDamage = int.Parse(attack_stats["Ice"]);
                aggressive = true;
            }

            DeathKnell = false;
            if (attack_stats["DeathKnell"] != "")
            {
                DeathKnell = true;
                aggressive = true;
            }

            LightningDamage = 0;
            if (attack_stats["Lightning"] != "")
            {
                LightningDamage = int.Parse(attack_stats["Lightning"]);
                aggressive = true;
            }

            AcidDamage = 0;
            if (attack_stats["Acid"] != "")
            {
                AcidDamage = int.Parse(attack_stats["Acid"]);
                aggressive = true;
            }

            // Healing and Drain leave aggressive unchanged.
            Healing = 0;
            if (attack_stats["Healing"] != "")
            {
                Healing = int.Parse(attack_stats["Healing"]);
            }

            drain = 0;
            if (attack_stats["Drain"] != "")
            {
                // InvariantCulture makes a decimal point parse the same way under every system
                // locale.
                drain = double.Parse(attack_stats["Drain"], System.Globalization.CultureInfo.InvariantCulture);
            }

            // Cure leaves aggressive unchanged, while Dispel below sets it; in ExecuteArea, Dispel
            // also strips beneficial statuses.
            Cure = false;
            if (attack_stats["Cure"] != "")
            {
                Cure = true;
            }

            Dispel = false;
            if (attack_stats["Dispel"] != "")
            {
                Dispel = true;
                aggressive = true;
            }

            Poison = false;
            if (attack_stats["Poison"] != "")
            {
                Poison = true;
                aggressive = true;
            }

            Root = false;
            if (attack_stats["Root"] != "")
            {
                Root = true;
                aggressive = true;
            }

            PermRoot = false;
            if (attack_stats["PermRoot"] != "")
            {
                PermRoot = true;
                aggressive = true;
            }

            Slow = false;
            if (attack_stats["Slow"] != "")
            {
                Slow = true;
                aggressive = true;
            }

            PermSlow = false;
            if (attack_stats["PermSlow"] != "")
            {
                PermSlow = true;
                aggressive = true;
            }

            Stun = false;
            if (attack_stats["Stun"] != "")
            {
                Stun = true;
                aggressive = true;
            }

            PermStun = false;
            if (attack_stats["PermStun"] != "")
            {
                PermStun = true;
                aggressive = true;
            }

            Weak = false;
            if (attack_stats["Weak"] != "")
            {
                Weak = true;
                aggressive = true;
            }

            PermWeak = false;
            if (attack_stats["PermWeak"] != "")
            {
                PermWeak = true;
                aggressive = true;
            }

            Challenge = false;
            if (attack_stats["Challenge"] != "")
            {
                Challenge = true;
                aggressive = true;
            }

            Grab = false;
            // Shield, PermShield, Drench, Immune, Reflect, LightningHeal, Strong and PermStrong
            // are beneficial and leave aggressive unchanged; Breach and Scorch further down set
            // it.
            Shield = false;
            if (attack_stats["Shield"] != "")
            {
                Shield = true;
            }

            PermShield = false;
            if (attack_stats["PermShield"] != "")
            {
                PermShield = true;
            }

            Drench = false;
            if (attack_stats["Drench"] != "")
            {
                Drench = true;
            }

            Immune = false;
            if (attack_stats["Immune"] != "")
            {
                Immune = true;
            }

            Reflect = false;
            if (attack_stats["Reflect"] != "")
            {
                Reflect = true;
            }

            LightningHeal = false;
            if (attack_stats["LightningHeal"] != "")
            {
                LightningHeal = true;
            }

            Strong = false;
            if (attack_stats["Strong"] != "")
            {
                Strong = true;
            }

            PermStrong = false;
            if (attack_stats["PermStrong"] != "")
            {
                PermStrong = true;
            }

            Breach = false;
            if (attack_stats["Breach"] != "")
            {
                Breach = true;
                aggressive = true;
            }

            PermBreach = false;
            if (attack_stats["PermBreach"] != "")
            {
                PermBreach = true;
                aggressive = true;
            }

            Scorch = false;
            if (attack_stats["Scorch"] != "")
            {
                Scorch = true;
                aggressive = true;
            }

            PermScorch = false;
            if (attack_stats["PermScorch"] != "")
            {
                PermScorch = true;
                aggressive = true;
            }

            ShieldAnimation = false;
            if (attack_stats["ShieldAnimation"] != "")
            {
                ShieldAnimation = true;
            }

            // The Move column makes Execute move the owner onto the picked tile and marks a change
            // of position.
            movement = false;
            if (attack_stats["Move"] != "")
            {
                movement = true;
                newpos = true;
            }

            teleport = false;
            if (attack_stats["Teleport"] != "")
            {
                teleport = true;
            }

            // Priority groups the effects into damage, buff, cleanse, defence debuff and action
            // debuff, then chooses. Traced cases, with the owner's end attack holding no debuffs:
            // Strike 6 with Breach gives 5; Strike 6 with Shield gives 2; Strike 6 with Root gives
            // 3; Strike 6 alone gives 4; Scorch alone gives 6; a pure heal gives 2. A cleanse
            // (Cure, Dispel, Strong or PermStrong) then forces 6, and DeathKnell last forces 2, so
            // DeathKnell with Dispel ends at 2.
            priority = 2;
            bool damage = false;
            // Only positive values count here; a negative damage value, or DeathKnell alone, does
            // not set damage.
            if (StrikeDamage > 0 || FireDamage > 0 || IceDamage > 0 || LightningDamage > 0 || AcidDamage > 0)
            {
                damage = true;
            }

            bool buff = false;
            if (Shield || PermShield || Drench || Immune || Reflect || LightningHeal)
            {
                buff = true;
            }

            bool cleanse = false;
            if (Cure || Dispel || Strong || PermStrong)
            {
                cleanse = true;
            }

            bool defense_debuff = false;
            if (Breach || PermBreach || Scorch || PermScorch)
            {
                defense_debuff = true;
            }

            bool action_debuff = false;
            if (Root || PermRoot || Slow || PermSlow || Stun || PermStun || Weak || PermWeak || Challenge || Grab)
            {
                action_debuff = true;
            }

            // Debuffs from the owner's own end-of-turn attack also count as an action debuff for
            // this attack. When monster.EndAttack is null, only this attack's flags count.
            if (monster.EndAttack != null)
            {
                if (monster.EndAttack.Root || monster.EndAttack.PermRoot || monster.EndAttack.Slow || monster.EndAttack.PermSlow || monster.EndAttack.Stun || monster.EndAttack.PermStun || monster.EndAttack.Weak || monster.EndAttack.PermWeak || monster.EndAttack.Challenge || monster.EndAttack.Grab)
                {
                    action_debuff = true;
                }
            }

            // Among damaging attacks, a defence debuff outranks a buff, which outranks an action
            // debuff.
            if (damage)
            {
                if (defense_debuff)
                {
                    priority = 5;
                }
                else if (buff)
                {
                    priority = 2;
                }
                else if (action_debuff)
                {
                    priority = 3;
                }
                else
                {
                    priority = 4;
                }
            }
            else if (defense_debuff)
            {
                priority = 6;
            }
            else
            {
                priority = 2;
            }

            // These overrides run after the tiered choice, so they win over it; DeathKnell runs
            // last and also wins over cleanse.
            if (cleanse)
            {
                priority = 6;
            }

            if (DeathKnell)
            {
                priority = 2;
            }

            immunizer = false;
            // Stun here is this attack's own Stun flag, not the owner's status.
            if (Immune && !monster.commander && !Stun)
            {
                immunizer = true;
            }

            // AnimationType chooses the animation class; any value other than Move, Fly, Teleport,
            // Standard or empty leaves animation null.
            if (attack_stats["AnimationType"] == "Move")
            {
                animation = new AnimationMove(this);
            }
            else if (attack_stats["AnimationType"] == "Fly")
            {
                animation = new AnimationFly(this);
            }
            else if (attack_stats["AnimationType"] == "Teleport")
            {
                // A teleport needs the Animation and AnimationBack sprites and a numeric Duration
                // column.
                SpriteData tele = Game1.Instance.Sprite_Data[attack_stats["Animation"]];
                SpriteData teleBack = Game1.Instance.Sprite_Data[attack_stats["AnimationBack"]];
                int teleDuration = int.Parse(attack_stats["Duration"]);

                animation = new AnimationTeleport(this, tele, teleBack, teleDuration);
            }
            else if (attack_stats["AnimationType"] == "Standard" || attack_stats["AnimationType"] == "")
            {
                // For a standard animation, the optional effect, screenshake, condition,
                // projectile and movement columns are gathered with null or zero defaults, then
                // passed in one constructor call.
                SpriteData effect = null;
                SpriteData effectMain = null;
                int effectSpread = 0;
                bool effectOnlyOnHit = false;
                if (attack_stats["Effect"] != "")
                {
                    effect = Game1.Instance.Sprite_Data[attack_stats["Effect"]];
                }
                // Without EffectMain, the main effect reuses the general effect sprite, which may
                // itself be null.
                if (attack_stats["EffectMain"] != "")
                {
                    effectMain = Game1.Instance.Sprite_Data[attack_stats["EffectMain"]];
                }
                else
                {
                    effectMain = effect;
                }
                if (attack_stats["EffectSpread"] != "")
                {
                    effectSpread = int.Parse(attack_stats["EffectSpread"]);
                }
                if (attack_stats["EffectOnlyOnHit"] != "")
                {
                    effectOnlyOnHit = true;
                }

                int explodeScreenshake = 0;
                int explodeScreenshakeLength = 0;
                if (attack_stats["ExplodeScreenshake"] != "")
                {
                    explodeScreenshake = int.Parse(attack_stats["ExplodeScreenshake"]);
                }
                if (attack_stats["ExplodeScreenshakeLength"] != "")
                {
                    explodeScreenshakeLength = int.Parse(attack_stats["ExplodeScreenshakeLength"]);
                }

                int hitScreenshake = 0;
                int hitScreenshakeLength = 0;
                if (attack_stats["HitScreenshake"] != "")
                {
                    hitScreenshake = int.Parse(attack_stats["HitScreenshake"]);
                }
                if (attack_stats["HitScreenshakeLength"] != "")
                {
                    hitScreenshakeLength = int.Parse(attack_stats["HitScreenshakeLength"]);
                }

                SpriteData conditionSprite = null;
                SpriteData conditionSpriteBack = null;
                bool conditionSpriteHalt = false;
                bool conditionSpriteReverse = false;
                bool conditionSpriteEndSlow = false;
                bool conditionSpriteEndBolster = false;
                bool conditionSpriteEndBreach = false;
                bool conditionSpriteEndShield = false;
                bool conditionSpriteEndAct = false;
                if (attack_stats["ConditionSprite"] != "")
                {
                    conditionSprite = Game1.Instance.Sprite_Data[attack_stats["ConditionSprite"]];
                }
                if (attack_stats["ConditionSpriteBack"] != "")
                {
                    conditionSpriteBack = Game1.Instance.Sprite_Data[attack_stats["ConditionSpriteBack"]];
                }
                if (attack_stats["ConditionSpriteHalt"] != "")
                {
                    conditionSpriteHalt = true;
                }
                if (attack_stats["ConditionSpriteReverse"] != "")
                {
                    conditionSpriteReverse = true;
                }
                if (attack_stats["ConditionSpriteEndSlow"] != "")
                {
                    conditionSpriteEndSlow = true;
                }
                if (attack_stats["ConditionSpriteEndBolster"] != "")
                {
                    conditionSpriteEndBolster = true;
                }
                if (attack_stats["ConditionSpriteEndBreach"] != "")
                {
                    conditionSpriteEndBreach = true;
                }
                if (attack_stats["ConditionSpriteEndShield"] != "")
                {
                    conditionSpriteEndShield = true;
                }
                if (attack_stats["ConditionSpriteEndAct"] != "")
                {
                    conditionSpriteEndAct = true;
                }

                SpriteData projectile = null;
                SpriteData projectileBack = null;
                int projectileDuration = 0;
                double projectileAccel = 0;
                bool projectile2 = false;
                int projectile2Duration = 0;
                // A projectile requires ProjectileDuration and ProjectileAccel to be filled;
                // ProjectileBack falls back to the front sprite, and a filled Projectile2Duration
                // turns on a second projectile phase.
                if (attack_stats["Projectile"] != "")
                {
                    projectile = Game1.Instance.Sprite_Data[attack_stats["Projectile"]];
                    projectileBack = projectile;
                    if (attack_stats["ProjectileBack"] != "")
                    {
                        projectileBack = Game1.Instance.Sprite_Data[attack_stats["ProjectileBack"]];
                    }
                    projectileDuration = int.Parse(attack_stats["ProjectileDuration"]);
                    projectileAccel = double.Parse(attack_stats["ProjectileAccel"], System.Globalization.CultureInfo.InvariantCulture);
                    if (attack_stats["Projectile2Duration"] != "")
                    {
                        projectile2 = true;
                        projectile2Duration = int.Parse(attack_stats["Projectile2Duration"]);
                    }
                }

                bool noCooldown = false;
                if (attack_stats["NoCooldown"] != "")
                {
                    noCooldown = true;
                }

                string moveType = "none";
                SpriteData moveAnimation = null;
                SpriteData moveAnimation2 = null;
                int moveY = 0;
                int moveTime = 0;
                double flyAccel = 0;
                SpriteData moveEndAnimation = null;
                SpriteData moveEndAnimation2 = null;
                // A MoveType requires a MoveAnimation sprite; the other move columns are optional.
                if (attack_stats["MoveType"] != "")
                {
                    moveType = attack_stats["MoveType"];
                    moveAnimation = Game1.Instance.Sprite_Data[attack_stats["MoveAnimation"]];
                    if (attack_stats["MoveAnimation2"] != "")
                    {
                        moveAnimation2 = Game1.Instance.Sprite_Data[attack_stats["MoveAnimation2"]];
                    }
                    if (attack_stats["MoveY"] != "")
                    {
                        moveY = int.Parse(attack_stats["MoveY"]);
                    }
                    if (attack_stats["MoveTime"] != "")
                    {
                        moveTime = int.Parse(attack_stats["MoveTime"]);
                    }
                    if (attack_stats["FlyAccel"] != "")
                    {
                        // Parsed as float, then widened into the double flyAccel.
                        flyAccel = float.Parse(attack_stats["FlyAccel"], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (attack_stats["MoveEndAnimation"] != "")
                    {
                        moveEndAnimation = Game1.Instance.Sprite_Data[attack_stats["MoveEndAnimation"]];
                    }
                    if (attack_stats["MoveEndAnimation2"] != "")
                    {
                        moveEndAnimation2 = Game1.Instance.Sprite_Data[attack_stats["MoveEndAnimation2"]];
                    }
                }

                bool accumulate = false;
                if (attack_stats["Accumulate"] != "")
                {
                    accumulate = true;
                }

                // Animation, AnimationBack and KeyFrame are required here, while the other columns
                // are optional.
                animation = new AnimationStandard(this, Game1.Instance.Sprite_Data[attack_stats["Animation"]], Game1.Instance.Sprite_Data[attack_stats["AnimationBack"]], int.Parse(attack_stats["KeyFrame"]), effect, effectMain, effectSpread, effectOnlyOnHit, explodeScreenshake, explodeScreenshakeLength, hitScreenshake, hitScreenshakeLength, conditionSprite, conditionSpriteBack, conditionSpriteHalt, conditionSpriteReverse, conditionSpriteEndSlow, conditionSpriteEndBolster, conditionSpriteEndBreach, conditionSpriteEndShield, conditionSpriteEndAct, projectile, projectileBack, projectileDuration, projectileAccel, projectile2, projectile2Duration, noCooldown, moveType, moveAnimation, moveAnimation2, moveY, moveTime, flyAccel, moveEndAnimation, moveEndAnimation2, accumulate);
            }

            // Example: Range 0, Area 0 with standard range and area gives personal true; Range 0
            // with Area 2 is not personal but, with standard range, becomes a nova centred on the
            // owner.
            if (Range == 0 && area == 0 && RangeType != "all" && AreaType != "all")
            {
                personal = true;
            }

            if (Range == 0 && RangeType == "standard")
            {
                if (area > 0 || AreaType == "all")
                {
                    nova = true;
                }
            }

            // start and end overwrite the Action column, so the main, move and minor slot flags
            // never block these attacks, and Execute sets none of those flags for them.
            StartAttack = false;
            EndAttack = false;
            if (_attack_type == "start")
            {
                StartAttack = true;
                action_type = "start";
            }

            if (_attack_type == "end")
            {
                EndAttack = true;
                action_type = "end";
            }

            description = new string[3];
            string description_string = "";

            if (_attack_type == "start")
            {
                description_string += "Automatic at start of turn";
            }
            // For a start attack action_type is "start", so none of the branches below add a label
            // after the start text.
            if (_attack_type == "end")
            {
                description_string += "Automatic at end of turn";
            }
            else if (action_type == "move")
            {
                description_string += "Move Action";
            }
            else if (action_type == "minor")
            {
                description_string += "Fast Action";
            }
            else if (action_type == "free")
            {
                description_string += "No Action";
            }

            // Only one Soul phrase is shown, chosen in this order: custom text, cost, requirement,
            // exact requirement. A cost of 2 therefore hides a SoulRequired of 5.
            if (attack_stats["SoulCostDescription"] != "")
            {
                description_string = add_comma(description_string);
                description_string += attack_stats["SoulCostDescription"];
            }
            else if (soul_cost > 0)
            {
                description_string = add_comma(description_string);
                description_string += "Costs " + soul_cost + " Soul";
            }
            else if (soul_required > 0)
            {
                description_string = add_comma(description_string);
                description_string += "Requires " + soul_required + " Soul";
            }
            else if (soul_exactly_required != -1)
            {
                description_string = add_comma(description_string);
                description_string += "Requires exactly " + soul_exactly_required + " Soul";
            }

            description_string = name + ": " + description_string;

            description[0] = description_string;

            description_string = "";

            // Targeting line: a global area shows only "Targets All"; otherwise the range shape
            // decides the text, and in the general case reach and area are joined by add_comma, so
            // Range 3 with Area 1 gives "Range 3, Area 1".
            if (AreaType == "all")
            {
                description_string += "Targets All";
            }
            else if (RangeType == "line")
            {
                description_string += "Line " + area;
            }
            else if (RangeType == "straight")
            {
                description_string += "Range " + Range + ", Straight";
            }
            else if (RangeType == "charge")
            {
                description_string += "Charge " + Range;
            }
            else if (personal)
            {
                description_string += "Personal";
            }
            else
            {
                if (RangeType == "all")
                {
                    description_string += "Unlimited Range";
                }
                else if (UseMoveStat)
                {
                    description_string += "Range " + monster.Move;
                }
                else if (Range > 0)
                {
                    description_string += "Range " + Range;
                }
                if (area > 0)
                {
                    description_string = add_comma(description_string);
                    description_string += "Area " + area;
                }
            }

            // These suffixes are appended with a literal ", " instead of going through add_comma.
            if (affected_type == "enemy" || target_type == "enemy")
            {
                description_string += ", Enemies Only";
            }
            else if (affected_type == "ally" || affected_type == "notme_ally" || target_type == "ally" || target_type == "notme_ally")
            {
                description_string += ", Allies Only";
            }
            if (affected_type == "notme" || affected_type == "notme_monster" || affected_type == "notme_ally" || target_type == "notme" || target_type == "notme_monster" || target_type == "notme_ally")
            {
                description_string += ", Can't Target Self";
            }

            // For example, Multihit 3 adds ", 3 Attacks".
            if (Multihit > 1)
            {
                description_string += ", " + Multihit + " Attacks";
            }

            description[1] = description_string;

            description_string = "";

            // Effects line: each active effect is appended in a fixed order through add_comma, so
            // Move plus Strike 4 plus Root gives "Move, 4 Strike Damage, Root". Teleport replaces
            // Move when both are set.
            if (teleport)
            {
                description_string = add_comma(description_string);
                description_string += "Teleport";
            }
            else if (movement)
            {
                description_string = add_comma(description_string);
                description_string += "Move";
            }

            if (StrikeDamage != 0)
            {
                description_string = add_comma(description_string);
                description_string += StrikeDamage + " Strike Damage";
            }
            if (FireDamage != 0)
            {
                description_string = add_comma(description_string);
                description_string += FireDamage + " Fire Damage";
            }
            if (IceDamage != 0)
            {
                description_string = add_comma(description_string);
                description_string += IceDamage + " Ice Damage";
            }
            if (DeathKnell)
            {
                description_string = add_comma(description_string);
                description_string += "Deals Ice Damage equal to the hp the target has already lost";
            }
            if (LightningDamage != 0)
            {
                description_string = add_comma(description_string);
                description_string += LightningDamage + " Lightning Damage";
            }
            if (AcidDamage != 0)
            {
                description_string = add_comma(description_string);
                description_string += AcidDamage + " Acid Damage";
            }
            if (Healing != 0)
            {
                description_string = add_comma(description_string);
                description_string += "Heal " + Healing;
            }
            if (Poison)
            {
                description_string = add_comma(description_string);
                description_string += "Poison";
            }
            if (Root)
            {
                description_string = add_comma(description_string);
                description_string += "Root";
            }
            if (PermRoot)
            {
                description_string = add_comma(description_string);
                description_string += "Permanently Root";
            }
            if (Slow)
            {
                description_string = add_comma(description_string);
                description_string += "Slow";
            }
            if (PermSlow)
            {
                description_string = add_comma(description_string);
                description_string += "Permanently Slow";
            }
            if (Stun)
            {
                description_string = add_comma(description_string);
                description_string += "Stun";
            }
            if (PermStun)
            {
                description_string = add_comma(description_string);
                description_string += "Permanently Stun";
            }
            if (Weak)
            {
                description_string = add_comma(description_string);
                description_string += "Weaken";
            }
            if (PermWeak)
            {
                description_string = add_comma(description_string);
                description_string += "Permanently Weaken";
            }
            if (Challenge)
            {
                description_string = add_comma(description_string);
                description_string += "Challenge";
            }

            if (Shield)
            {
                description_string = add_comma(description_string);
                description_string += "Shield";
            }
            if (PermShield)
            {
                description_string = add_comma(description_string);
                description_string += "Permanently Shield";
            }
            if (Drench)
            {
                description_string = add_comma(description_string);
                description_string += "Drench";
            }
            if (Immune)
            {
                description_string = add_comma(description_string);
                description_string += "Grant Immunity";
            }
            if (Reflect)
            {
                description_string = add_comma(description_string);
                description_string += "Grant Reflection";
            }
            if (LightningHeal)
            {
                description_string = add_comma(description_string);
                description_string += "Grant Lightning Heal";
            }
            if (Strong)
            {
                description_string = add_comma(description_string);
                description_string += "Strengthen";
            }
            if (PermStrong)
            {
                description_string = add_comma(description_string);
                description_string += "Permanently Strengthen";
            }
            if (Breach)
            {
                description_string = add_comma(description_string);
                description_string += "Breach";
            }
            if (PermBreach)
            {
                description_string = add_comma(description_string);
                description_string += "Permanently Breach";
            }
            if (Scorch)
            {
                description_string = add_comma(description_string);
                description_string += "Scorch";
            }
            if (PermScorch)
            {
                description_string = add_comma(description_string);
                description_string += "Permanently Scorch";
            }

            if (Cure)
            {
                description_string = add_comma(description_string);
                description_string += "Cure temporary negative conditions";
            }
            if (Dispel)
            {
                description_string = add_comma(description_string);
                description_string += "Dispel conditions";
            }

            // A custom SoulDescription replaces both generated gain phrases and is also stored for
            // the floating text in Execute.
            if (attack_stats["SoulDescription"] != "")
            {
                description_string = add_comma(description_string);
                description_string += attack_stats["SoulDescription"];
                soul_description = attack_stats["SoulDescription"];
            }
            else
            {
                if (soul_gain > 0)
                {
                    description_string = add_comma(description_string);
                    description_string += "Gain " + soul_gain + " Soul";
                }
                if (soul_well_gain > 0)
                {
                    description_string = add_comma(description_string);
                    description_string += "Gain " + soul_well_gain + " Soul per controlled Soul Well";
                }
            }

            description[2] = description_string;
        }

        /// <summary>
        /// Appends ", " only when desc already holds text, so the first item on a line has no
        /// leading separator: "" stays "" and "Move" becomes "Move, ".
        /// </summary>
        private string add_comma(string desc)
        {
            if (desc.Length > 0)
            {
                return desc + ", ";
            }
            return desc;
        }

        /// <summary>
        /// Reports whether the owner may use the attack now. It fails when the main, move or minor
        /// slot it needs is spent, when the owner is slowed and has taken any of those actions,
        /// when the owner is dead, when Soul is below soul_required, or when an exact requirement
        /// is set and not met. Example: a slowed monster that has already moved cannot use a minor
        /// attack. Start, end and free attacks are checked only against slowness, death and Soul.
        /// </summary>
        public bool is_usable()
        {
            if ((action_type == "main" && monster.status.did_main) || (action_type == "move" && monster.status.did_move) || (action_type == "minor" && monster.status.did_minor) || (monster.FindSlow() && (monster.status.did_main || monster.status.did_move || monster.status.did_minor)) || monster.status.dead || monster.status.Soul < soul_required || (soul_exactly_required != -1 && monster.status.Soul != soul_exactly_required))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Live reach: the owner's current FindMove() for move-range attacks, otherwise the fixed
        /// Range.
        /// </summary>
        public int GetRange()
        {
            if (UseMoveStat)
            {
                return monster.FindMove();
            }
            return Range;
        }

        /// <summary>
        /// Rough check of whether the attack can reach an enemy. Personal attacks never do. With a
        /// single-tile area, a target_type of empty, ally or notme_ally rules enemies out; an
        /// affected_type of empty, ally or notme_ally rules them out whatever the area. Example:
        /// target_type ally with area 2 and affected_type any still counts, because the area may
        /// spill onto enemies.
        /// </summary>
        public bool TargetsEnemies()
        {
            bool enemies = true;

            if (personal)
            {
                enemies = false;
            }
            else
            {
                if (area == 0 && AreaType != "all")
                {
                    if (target_type == "empty" || target_type == "ally" || target_type == "notme_ally")
                    {
                        enemies = false;
                    }
                }

                if (affected_type == "empty" || affected_type == "ally" || affected_type == "notme_ally")
                {
                    enemies = false;
                }
            }

            return enemies;
        }

        /// <summary>
        /// Mirror of TargetsEnemies for allies, but without the personal check, so a personal
        /// attack with the default types counts as reaching allies.
        /// </summary>
        public bool TargetsAllies()
        {
            bool allies = true;

            if (area == 0 && AreaType != "all")
            {
                if (target_type == "empty" || target_type == "enemy")
                {
                    allies = false;
                }
            }

            if (affected_type == "empty" || affected_type == "enemy")
            {
                allies = false;
            }

            return allies;
        }

        /// <summary>
        /// Lists the tiles that may be picked as the target from from_tile, which defaults to the
        /// owner's tile. RangeType decides the raw candidates, then target_type filters them unless
        /// ignore_target_limits is set. ignore_enemies lets movement and rays pass enemies that can
        /// move, ignore_list treats the listed monsters as absent, and start_move_animation records
        /// tile paths during a movement search. An unknown RangeType yields no candidates.
        /// </summary>
        public List<Tile> find_targets(Tile from_tile = null, bool ignore_enemies = false, bool ignore_target_limits = false, bool start_move_animation = false, List<Monster> ignore_list = null)
        {
            if (from_tile == null)
            {
                from_tile = monster.status.tile;
            }

            if (ignore_list == null)
            {
                ignore_list = new List<Monster>();
            }

            List<Tile> targets = new List<Tile>();

            if (RangeType == "all")
            {
                // Global range: every valid board tile.
                for (int x = 0; x < monster.stage.width; x++)
                {
                    for (int y = 0; y < monster.stage.height; y++)
                    {
                        if (monster.stage.is_valid(x, y))
                        {
                            targets.Add(monster.stage.board[x, y]);
                        }
                    }
                }
            }

            // Line attacks pick one of the four orthogonal neighbours; FindAreas later extends the
            // line in that direction.
            if (RangeType == "line")
            {
                if(monster.stage.is_valid(from_tile.x - 1, from_tile.y))
                {
                    targets.Add(monster.stage.board[from_tile.x - 1, from_tile.y]);
                }
                if (monster.stage.is_valid(from_tile.x + 1, from_tile.y))
                {
                    targets.Add(monster.stage.board[from_tile.x + 1, from_tile.y]);
                }
                if (monster.stage.is_valid(from_tile.x, from_tile.y - 1))
                {
                    targets.Add(monster.stage.board[from_tile.x, from_tile.y - 1]);
                }
                if (monster.stage.is_valid(from_tile.x, from_tile.y + 1))
                {
                    targets.Add(monster.stage.board[from_tile.x, from_tile.y + 1]);
                }
            }

            // Standard range is a Manhattan diamond: with reach 2 from (3,3), the tiles (5,3) and
            // (4,4) qualify at distance 2, but (5,4) does not at distance 3. The owner's tile is
            // included at distance 0.
            if (RangeType == "standard")
            {
                int attack_range = GetRange();

                for (int x = 0; x < monster.stage.width; x++)
                {
                    for (int y = 0; y < monster.stage.height; y++)
                    {
                        if(monster.stage.is_valid(x, y) && (Math.Abs(x - from_tile.x) + Math.Abs(y - from_tile.y) <= attack_range))
                        {
                            targets.Add(monster.stage.board[x, y]);
                        }
                    }
                }
            }

            // Movement is a layered breadth-first search: each pass extends the previous layer by
            // one orthogonal step, for GetRange() passes. The start tile is included and gets an
            // empty path for add_target to copy. Tiles already in targets are not expanded again,
            // so each tile is reached by the earliest layer, along a shortest route.
            if (RangeType == "movement")
            {
                targets.Add(from_tile);

                // Only the start tile's path is reset here; other tiles keep the path from an
                // earlier search unless start_move_animation rewrites it.
                from_tile.path = new List<Tile>();

                List<Tile> current_search = new List<Tile>();
                current_search.Add(from_tile);

                for (int i = GetRange(); i > 0; i--)
                {
                    List<Tile> new_search = new List<Tile>();

                    foreach (Tile check in current_search)
                    {
                        int x = check.x;
                        int y = check.y;

                        add_target(targets, new_search, ignore_enemies, start_move_animation, x - 1, y, check, ignore_list);
                        add_target(targets, new_search, ignore_enemies, start_move_animation, x + 1, y, check, ignore_list);
                        add_target(targets, new_search, ignore_enemies, start_move_animation, x, y - 1, check, ignore_list);
                        add_target(targets, new_search, ignore_enemies, start_move_animation, x, y + 1, check, ignore_list);
                    }

                    // Only the tiles newly reached in this pass feed the next one.
                    current_search = new_search;
                }
            }

            // Charge casts four rays from the start: j 0 is +x, 1 is -x, 2 is +y and 3 is -y. A
            // ray closes at the board edge, or at the first enemy unless ignore_enemies is set and
            // that enemy can move. An enemy tile is added only if the tile just before it is empty
            // or holds the owner. Example from (2,2) with reach 3, an enemy at (4,2) and (3,2)
            // empty: step 1 adds nothing, and step 2 adds (4,2) and closes ray 0.
            if (RangeType == "charge")
            {
                from_tile.path = new List<Tile>();

                List<Tile> previous_layer = new List<Tile>();
                previous_layer.Add(from_tile);

                bool[] closed = {false,false,false,false};
                int start_x = from_tile.x;
                int start_y = from_tile.y;
                for (int i = 1; i <= GetRange(); i++)
                {
                    for (int j = 0; j < closed.Count(); j++)
                    {
                        if (!closed[j])
                        {
                            int previous_x = start_x;
                            int previous_y = start_y;
                            int next_x = start_x;
                            int next_y = start_y;
                            if (j == 0)
                            {
                                previous_x = start_x + i - 1;
                                next_x = start_x + i;
                            }
                            if (j == 1)
                            {
                                previous_x = start_x - i + 1;
                                next_x = start_x - i;
                            }
                            if (j == 2)
                            {
                                previous_y = start_y + i - 1;
                                next_y = start_y + i;
                            }
                            if (j == 3)
                            {
                                previous_y = start_y - i + 1;
                                next_y = start_y - i;
                            }
                            if (monster.stage.is_valid(next_x, next_y))
                            {
                                Tile next = monster.stage.board[next_x, next_y];
                                // At step 1 the previous tile is the start tile itself.
                                Tile previous = monster.stage.board[previous_x, previous_y];

                                // With ignore_target_limits, every tile along an open ray is added
                                // whatever its occupant.
                                if ((next.monster != null && next.monster.player.team != monster.player.team) || ignore_target_limits)
                                {
                                    if (previous.monster == null || previous.monster == monster || ignore_target_limits)
                                    {
                                        targets.Add(next);
                                    }
                                    if (next.monster != null && next.monster.player.team != monster.player.team && (!ignore_enemies || !next.monster.can_move()))
                                    {
                                        closed[j] = true;
                                    }
                                }
                            }
                            else
                            {
                                closed[j] = true;
                            }
                        }
                    }
                }
            }

            // Straight casts the same four rays but adds the first tile holding any other monster,
            // friend or foe, then closes that ray; empty tiles are skipped unless
            // ignore_target_limits is set. Example from (0,0) with reach 4 and a monster at (0,3):
            // ray +y adds (0,3) only.
            if (RangeType == "straight")
            {
                from_tile.path = new List<Tile>();

                List<Tile> previous_layer = new List<Tile>();
                previous_layer.Add(from_tile);

                bool[] closed = { false, false, false, false };
                int start_x = from_tile.x;
                int start_y = from_tile.y;
                for (int i = 1; i <= GetRange(); i++)
                {
                    for (int j = 0; j < closed.Count(); j++)
                    {
                        if (!closed[j])
                        {
                            int x = start_x;
                            int y = start_y;
                            if (j == 0)
                            {
                                x = start_x + i;
                            }
                            if (j == 1)
                            {
                                x = start_x - i;
                            }
                            if (j == 2)
                            {
                                y = start_y + i;
                            }
                            if (j == 3)
                            {
                                y = start_y - i;
                            }
                            if (monster.stage.is_valid(x, y))
                            {
                                Tile next = monster.stage.board[x, y];

                                if ((next.monster != null && next.monster != monster) || ignore_target_limits)
                                {
                                    targets.Add(next);
                                    // With ignore_enemies, a monster that can move does not close
                                    // the ray, so the tiles behind it stay reachable.
                                    if (next.monster != null && next.monster != monster && (!ignore_enemies || !next.monster.can_move()))
                                    {
                                        closed[j] = true;
                                    }
                                }
                            }
                            else
                            {
                                closed[j] = true;
                            }
                        }
                    }
                }                
            }

            // Filters by target_type. Each if is independent, but target_type holds one value, so
            // at most one test matches a tile; an unrecognised value matches none and returns an
            // empty list. Monsters in ignore_list count as absent: they fail the monster tests and
            // pass the empty tests.
            List<Tile> final_targets = new List<Tile>();
            if (ignore_target_limits)
            {
                final_targets = targets;
            }
            else
            {
                foreach (Tile target in targets)
                {
                    if (target_type == "any")
                    {
                        final_targets.Add(target);
                    }
                    if (target_type == "monster" && target.monster != null && !ignore_list.Contains(target.monster))
                    {
                        final_targets.Add(target);
                    }
                    // For the empty type with ignore_enemies set, a tile holding any monster that
                    // can move also counts as empty.
                    if (target_type == "empty" && (target.monster == null || ignore_list.Contains(target.monster) || (ignore_enemies && target.monster.can_move())))
                    {
                        final_targets.Add(target);
                    }
                    if (target_type == "ally" && (target.monster != null && !ignore_list.Contains(target.monster) && target.monster.player.team == monster.player.team))
                    {
                        final_targets.Add(target);
                    }
                    // enemy excludes monsters whose player type is environment, even though they
                    // are on another team.
                    if (target_type == "enemy" && (target.monster != null && !ignore_list.Contains(target.monster) && target.monster.player.team != monster.player.team && target.monster.player.player_type != "environment"))
                    {
                        final_targets.Add(target);
                    }
                    // notme passes empty tiles and every occupied tile except the owner's.
                    if (target_type == "notme")
                    {
                        if (target.monster == null || ignore_list.Contains(target.monster))
                        {
                            final_targets.Add(target);
                        }
                        else
                        {
                            if (target.monster != monster)
                            {
                                final_targets.Add(target);
                            }
                        }
                    }
                    if (target_type == "notme_monster" && (target.monster != null && !ignore_list.Contains(target.monster)) && target.monster != monster)
                    {
                        final_targets.Add(target);
                    }
                    if (target_type == "notme_ally" && (target.monster != null && !ignore_list.Contains(target.monster)) && target.monster != monster && target.monster.player.team == monster.player.team)
                    {
                        final_targets.Add(target);
                    }
                }
            }

            return final_targets;
        }

        /// <summary>
        /// One step of the movement search. Tile (x, y) is added to both targets and the next layer
        /// when it is on the board, not already found and passable: empty, a team-mate, in
        /// ignore_list, or an enemy that can move while ignore_enemies is set. With
        /// start_move_animation, the new tile's path becomes a copy of the parent tile's path plus
        /// the tile itself, so each found tile holds its own route from the start; tile must then
        /// be non-null and carry a path.
        /// </summary>
        public void add_target(List<Tile> targets, List<Tile> new_search, bool ignore_enemies, bool start_move_animation, int x, int y, Tile tile = null, List<Monster> ignore_list = null)
        {
            if (ignore_list == null)
            {
                ignore_list = new List<Monster>();
            }

            if (monster.stage.is_valid(x, y))
            {
                Tile check = monster.stage.board[x, y];
                // The Contains check stops revisits, which prevents loops and keeps the first,
                // shortest path.
                if (!targets.Contains(check))
                {
                    if (check.monster == null || check.monster.player.team == monster.player.team || ignore_list.Contains(check.monster) || (ignore_enemies && check.monster.can_move()))
                    {
                        targets.Add(check);
                        new_search.Add(check);
                        if (start_move_animation)
                        {
                            check.path = new List<Tile>(tile.path);
                            check.path.Add(check);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands a picked target tile into the tiles the attack affects, then filters them by
        /// affected_type unless ignore_target_limits is set. attackerTile defaults to the owner's
        /// tile and only matters for line attacks. Outside a line attack, an AreaType other than
        /// all or standard gives no tiles.
        /// </summary>
        public List<Tile> FindAreas(Tile target_tile, Tile attackerTile = null, bool ignore_target_limits = false)
        {
            if (attackerTile == null)
            {
                attackerTile = monster.status.tile;
            }

            List<Tile> areas = new List<Tile>();
            if (AreaType == "all")
            {
                for (int x = 0; x < monster.stage.width; x++)
                {
                    for (int y = 0; y < monster.stage.height; y++)
                    {
                        if (monster.stage.is_valid(x, y))
                        {
                            areas.Add(monster.stage.board[x, y]);
                        }
                    }
                }
            }
            else
            {
                if (RangeType == "line")
                {
                    // Line: the step from attacker to target, a unit step when the target is a
                    // neighbour from find_targets, is repeated area times. Example: attacker
                    // (2,2), target (3,2) and area 3 give (3,2), (4,2) and (5,2), skipping any
                    // that fall off the board.
                    int dist_x = target_tile.x - attackerTile.x;
                    int dist_y = target_tile.y - attackerTile.y;

                    for (int i = 1; i <= area; i++)
                    {
                        if (monster.stage.is_valid(attackerTile.x + i * dist_x, attackerTile.y + i * dist_y))
                        {
                            areas.Add(monster.stage.board[attackerTile.x + i * dist_x, attackerTile.y + i * dist_y]);
                        }
                    }
                }
                else if (AreaType == "standard")
                {
                    // Area 0 means the picked tile alone; otherwise it is a Manhattan diamond of
                    // radius area around that tile, like the standard range search.
                    if (area == 0)
                    {
                        areas.Add(target_tile);
                    }
                    else
                    {
                        for (int x = 0; x < monster.stage.width; x++)
                        {
                            for (int y = 0; y < monster.stage.height; y++)
                            {
                                if (monster.stage.is_valid(x, y) && (Math.Abs(x - target_tile.x) + Math.Abs(y - target_tile.y) <= area))
                                {
                                    areas.Add(monster.stage.board[x, y]);
                                }
                            }
                        }
                    }
                }
            }

            List<Tile> targets = new List<Tile>();
            if (ignore_target_limits)
            {
                targets = areas;
            }
            else
            {
                // Same filtering as in find_targets but without ignore_list, so every monster on a
                // tile counts.
                foreach (Tile check in areas)
                {
                    if (affected_type == "any")
                    {
                        targets.Add(check);
                    }
                    if (affected_type == "monster" && check.monster != null)
                    {
                        targets.Add(check);
                    }
                    if (affected_type == "empty" && check.monster == null)
                    {
                        targets.Add(check);
                    }
                    if (affected_type == "ally" && check.monster != null && check.monster.player.team == monster.player.team)
                    {
                        targets.Add(check);
                    }
                    if (affected_type == "enemy" && check.monster != null && check.monster.player.team != monster.player.team && check.monster.player.player_type != "environment")
                    {
                        targets.Add(check);
                    }
                    if (affected_type == "notme")
                    {
                        if (check.monster == null)
                        {
                            targets.Add(check);
                        }
                        else
                        {
                            if (check.monster != monster)
                            {
                                targets.Add(check);
                            }
                        }
                    }
                    if (affected_type == "notme_monster" && (check.monster != null) && check.monster != monster)
                    {
                        targets.Add(check);
                    }
                    if (affected_type == "notme_ally" && (check.monster != null) && check.monster != monster && check.monster.player.team == monster.player.team)
                    {
                        targets.Add(check);
                    }
                }
            }

            return targets;
        }

        /// <summary>
        /// Carries out the attack live on tile. It resolves every affected tile through ExecuteArea
        /// before any movement, so the area is measured from the owner's position before the move.
        /// force_weak comes from ChallengedFromOutside over those tiles and halves damage the same
        /// way Weak does. Afterwards a charge moves the owner next to the target and a Move attack
        /// moves it onto the picked tile; then Soul is settled and the action slot is marked as
        /// spent.
        /// </summary>
        public void Execute(Tile tile, Tile from_tile)
        {
            List<Tile> targets = FindAreas(tile);
            bool force_weak = monster.ChallengedFromOutside(targets);
            foreach (Tile target in targets)
            {
                // Positional arguments: live mode (scoring false), the owner may hit itself, not
                // long-term, not an enemy-move evaluation, no planner, not rating, and no forced
                // shield or drench.
                ExecuteArea(target, from_tile, false, true, false, false, null, false, false, false, force_weak);
            }

            if (RangeType == "charge")
            {
                monster.move_to(find_charge_target(tile, from_tile));
            }
            else if (movement)
            {
                monster.move_to(tile);
            }

            //soulresource
            int soul_value = -soul_cost + soul_gain;
            // Net Soul change: gain minus cost, plus soul_well_gain for each soul well whose
            // controller is the owner's player. Example: cost 3 and well gain 1 with two
            // controlled wells gives -3 + 2 = -1.
            if (soul_well_gain != 0)
            {
                for (int x = 0; x < monster.stage.width; x++)
                {
                    for (int y = 0; y < monster.stage.height; y++)
                    {
                        Tile soul_tile = monster.stage.board[x, y];
                        if (soul_tile.terrain.soul_well && soul_tile.controller == monster.player)
                        {
                            soul_value += soul_well_gain;
                        }
                    }
                }
            }
            // A net loss is capped at the current Soul: with Soul 1 and a net -3, the change
            // becomes -1.
            if (-soul_value > monster.status.Soul)
            {
                soul_value = -monster.status.Soul;
            }
            
            monster.change_sp(soul_value);
            // Floating text: custom Soul text wins, otherwise the signed change is shown; a net
            // change of 0 shows nothing.
            if (soul_description != null)
            {
                monster.add_attack_text(soul_description, Game1.CYAN);
            }
            else if (soul_value < 0)
            {
                monster.add_attack_text("-" + (-soul_value), Game1.CYAN);
            }
            else if (soul_value > 0)
            {
                monster.add_attack_text("+" + soul_value, Game1.CYAN);
            }

            // Marks the spent slot that is_usable checks; free, start and end attacks mark none.
            if (action_type == "main")
            {
                monster.status.did_main = true;
            }
            if (action_type == "move")
            {
                monster.status.did_move = true;
            }
            if (action_type == "minor")
            {
                monster.status.did_minor = true;
            }
        }

        /// <summary>
        /// Returns the tile one step short of tile along the charge line, where the charging owner
        /// stops. From (2,2) toward (5,2), x becomes 4 and y stays 2, giving (4,2). Each axis is
        /// handled on its own, so for a target on one of the rays from find_targets only one axis
        /// changes.
        /// </summary>
        public Tile find_charge_target(Tile tile, Tile from_tile)
        {
            int x = from_tile.x;
            int y = from_tile.y;

            if (tile.x < from_tile.x)
            {
                x = tile.x + 1;
            }

            if (tile.x > from_tile.x)
            {
                x = tile.x - 1;
            }

            if (tile.y < from_tile.y)
            {
                y = tile.y + 1;
            }

            if (tile.y > from_tile.y)
            {
                y = tile.y - 1;
            }

            return monster.stage.board[x, y];
        }

        /// <summary>
        /// AI value of the attack's Soul effect alone: the same net change as in Execute, weighted
        /// by ai_dna.soul_values for the owner. Long-term evaluation skips both the cap at current
        /// Soul and the commander cap. For a commander, Soul above ai_dna.commander_max_soul is
        /// worth nothing: with a cap of 5, Soul 4 and a net +3, old 4 and new 7 clamp to 4 and 5,
        /// so only 1 counts.
        /// </summary>
        public double get_inherent_cost(Player ai_planner, bool long_term = false)
        {
            AiDna ai_dna = ai_planner.ai_dna;

            int soul_value = -soul_cost + soul_gain;
            if (soul_well_gain != 0)
            {
                for (int x = 0; x < monster.stage.width; x++)
                {
                    for (int y = 0; y < monster.stage.height; y++)
                    {
                        Tile soul_tile = monster.stage.board[x, y];
                        if (soul_tile.terrain.soul_well && soul_tile.controller == monster.player)
                        {
                            soul_value += soul_well_gain;
                        }
                    }
                }
            }
            if (-soul_value > monster.status.Soul && !long_term)
            {
                soul_value = -monster.status.Soul;
            }

            if (monster.commander && !long_term)
            {
                int oldSoul = monster.status.Soul;
                int newSoul = monster.status.Soul + soul_value;
                if (oldSoul > ai_dna.commander_max_soul)
                {
                    oldSoul = ai_dna.commander_max_soul;
                }
                if (newSoul > ai_dna.commander_max_soul)
                {
                    newSoul = ai_dna.commander_max_soul;
                }
                soul_value = newSoul - oldSoul;
            }

            return soul_value * ai_dna.soul_values[monster];
        }

        /// <summary>
        /// Applies or scores the attack on the single tile area. With scoring false it changes the
        /// occupant's live status, HP and floating text and returns 0. With scoring true it leaves
        /// the monster itself untouched, models the outcome on copied statuses and returns a
        /// planner value that is positive when good for the owner's side; ai_planner must then be
        /// non-null. long_term ignores turn-based immunity, shield, drench and weakness, and
        /// enemy_move and rate_attacks add planner-specific skips. An empty tile returns 0.
        /// </summary>
        public double ExecuteArea(Tile area, Tile from_tile, bool scoring = false, bool target_self = true, bool long_term = false, bool enemy_move = false, Player ai_planner = null, bool rate_attacks = false, bool force_shield = false, bool force_drench = false, bool force_weak = false)
        {
            double totalValue = 0;
            // In live mode ai_dna keeps this standard profile; every read of it below sits inside
            // a scoring branch.
            AiDna ai_dna = new AiDna("standard");
            if (scoring)
            {
                ai_dna = ai_planner.ai_dna; 
            }

            Monster mon = area.monster;
            if (mon != null)
            {
                // A target is skipped by any of these tests: immune on this player's turn (unless
                // it is the owner or the evaluation is long-term), self when target_self is false,
                // an enemy that can easily move during enemy-move evaluation of an attack that is
                // not global, a monster already counted as killed while rating, or a side that
                // does not match affected_type.
                bool valid_target = true;

                if (mon.FindImmuneOnTurn(monster.player) && !mon.Equals(monster) && !long_term)
                {
                    valid_target = false;
                }

                if (!target_self && mon.Equals(monster))
                {
                    valid_target = false;
                }

                if (enemy_move && mon.can_easily_move() && mon.player.team != monster.player.team && RangeType != "all" && AreaType != "all")
                {
                    valid_target = false;
                }

                if (rate_attacks && ai_planner.killed_monsters.Contains(mon))
                {
                    valid_target = false;
                }

                if (mon.Equals(monster))
                {
                    if (affected_type == "enemy" || affected_type == "notme" || affected_type == "notme_monster" || affected_type == "notme_ally")
                    {
                        valid_target = false;
                    }
                }

                if ((mon.player.team == monster.player.team) && affected_type == "enemy")
                {
                    valid_target = false;
                }

                if (mon.player.team != monster.player.team)
                {
                    if (affected_type == "ally" || affected_type == "notme_ally")
                    {
                        valid_target = false;
                    }
                }

                // While rating, start attacks skip monsters that can easily move, and end attacks
                // skip the owner player's monsters that can easily move.
                if (rate_attacks && StartAttack && mon.can_easily_move())
                {
                    valid_target = false;
                }

                if (rate_attacks && EndAttack && mon.player.Equals(monster.player) && mon.can_easily_move())
                {
                    valid_target = false;
                }

                if (valid_target)
                {
                    // old_status is a copy brought to the relevant moment, by AdvanceTurns for
                    // this player's turn or, long-term, with conditions ended. new_status starts
                    // as a copy of it and receives the modelled effects, so the two can be
                    // compared.
                    MonsterStatus old_status = new MonsterStatus(mon.status);

                    if (long_term)
                    {
                        old_status.EndConditions();
                    }
                    else
                    {
                        old_status.AdvanceTurns(monster.player);
                    }

                    MonsterStatus new_status = new MonsterStatus(old_status);

                    // Shield and drench belong to the target, but weakness is the owner's own,
                    // because CalculateDamage uses it to halve the attack's output. The forced
                    // flags switch these on, and long-term evaluation clears all three.
                    bool mon_shield = mon.FindShieldedOnTurn(monster.player);
                    bool mon_drench = mon.FindDrenchedOnTurn(monster.player);
                    bool mon_weak = monster.FindWeak();
                    if (force_shield)
                    {
                        mon_shield = true;
                    }
                    if (force_drench)
                    {
                        mon_drench = true;
                    }
                    if (force_weak)
                    {
                        mon_weak = true;
                    }
                    if (long_term)
                    {
                        mon_shield = false;
                        mon_drench = false;
                        mon_weak = false;
                    }

                    // A negative damage_taken is net healing.
                    int damage_taken = CalculateDamage(mon, long_term, mon_shield, mon_drench, mon_weak);

                    double hpValue = 0;
                    double effectiveDamage = damage_taken;
                    if (!scoring)
                    {
                        // Live mode changes HP here, before any condition is applied.
                        mon.damage(damage_taken);
                    }
                    else
                    {
                        // Scoring: a hit at or above the modelled HP marks the copy dead and,
                        // while rating, records the kill so that later attacks skip this monster.
                        if (damage_taken >= old_status.Heart)
                        {
                            if (rate_attacks)
                            {
                                ai_planner.killed_monsters.Add(mon);
                            }
                            new_status.dead = true;
                        }
                    }

                    bool textAdded = false;
                    //cures
                    if (Cure || Dispel)
                    {
                        // Cure and Dispel both clear the temporary negative conditions, and
                        // check_actions runs after Slow or Stun is lifted. The Cure label appears
                        // only for Cure; a Dispel attack shows its own label after the next block,
                        // counting changes from both blocks.
                        if (!scoring)
                        {
                            if (mon.status.Rooted)
                            {
                                mon.status.Rooted = false;
                                mon.status.JustRooted = false;
                                textAdded = true;
                            }
                            if (mon.status.Slow)
                            {
                                mon.status.Slow = false;
                                mon.status.JustSlow = false;
                                mon.check_actions();
                                textAdded = true;
                            }
                            if (mon.status.Stunned)
                            {
                                mon.status.Stunned = false;
                                mon.status.JustStunned = false;
                                mon.check_actions();
                                textAdded = true;
                            }
                            if (mon.status.Weak)
                            {
                                mon.status.Weak = false;
                                mon.status.JustWeak = false;
                                textAdded = true;
                            }
                            if (mon.status.Challenged != null)
                            {
                                mon.status.Challenged = null;
                                mon.status.JustChallenged = false;
                                textAdded = true;
                            }
                            if (mon.status.Breached != null)
                            {
                                mon.status.Breached = null;
                                textAdded = true;
                            }
                            if (mon.status.Scorched != null)
                            {
                                mon.status.Scorched = null;
                                textAdded = true;
                            }
                            if (Cure)
                            {
                                if (textAdded)
                                {
                                    mon.add_attack_text("Cure", Game1.YELLOW);
                                }
                            }
                        }
                        else
                        {
                            // Scoring models the same clearing on new_status unless the target was
                            // modelled as dead.
                            if (!new_status.dead)
                            {
                                if (new_status.Rooted)
                                {
                                    new_status.Rooted = false;
                                    new_status.JustRooted = false;
                                }
                                if (new_status.Slow)
                                {
                                    new_status.Slow = false;
                                    new_status.JustSlow = false;
                                }
                                if (new_status.Stunned)
                                {
                                    new_status.Stunned = false;
                                    new_status.JustStunned = false;
                                }
                                if (new_status.Weak)
                                {
                                    new_status.Weak = false;
                                    new_status.JustWeak = false;
                                }
                                if (new_status.Challenged != null)
                                {
                                    new_status.Challenged = null;
                                    new_status.JustChallenged = false;
                                }
                                if (new_status.Breached != null)
                                {
                                    new_status.Breached = null;
                                }
                                if (new_status.Scorched != null)
                                {
                                    new_status.Scorched = null;
                                }
                            }
                        }
                    }
                    // Second part of Dispel: poison, the permanent conditions and the buffs.
                    // ShieldedAnimation is cleared without counting as a visible change.
                    if (Dispel)
                    {
                        if (!scoring)
                        {
                            if (mon.status.Poisoned)
                            {
                                mon.status.Poisoned = false;
                                textAdded = true;
                            }
                            if (mon.status.PermRooted)
                            {
                                mon.status.PermRooted = false;
                                textAdded = true;
                            }
                            if (mon.status.PermSlow)
                            {
                                mon.status.PermSlow = false;
                                mon.check_actions();
                                textAdded = true;
                            }
                            if (mon.status.PermStunned)
                            {
                                mon.status.PermStunned = false;
                                mon.check_actions();
                                textAdded = true;
                            }
                            if (mon.status.PermWeak)
                            {
                                mon.status.PermWeak = false;
                                textAdded = true;
                            }
                            if (mon.status.Shielded != null)
                            {
                                mon.status.Shielded = null;
                                mon.status.JustShielded = false;
                                textAdded = true;
                            }
                            if (mon.status.PermShielded)
                            {
                                mon.status.PermShielded = false;
                                textAdded = true;
                            }
                            if (mon.status.Drenched != null)
                            {
                                mon.status.Drenched = null;
                                mon.status.JustDrenched = false;
                                textAdded = true;
                            }
                            if (mon.status.Immune != null)
                            {
                                mon.status.Immune = null;
                                mon.status.JustImmune = false;
                                textAdded = true;
                            }
                            if (mon.status.Reflect != null)
                            {
                                mon.status.Reflect = null;
                                mon.status.JustReflect = false;
                                textAdded = true;
                            }
                            if (mon.status.LightningHeal != null)
                            {
                                mon.status.LightningHeal = null;
                                mon.status.JustLightningHeal = false;
                                textAdded = true;
                            }
                            if (mon.status.ShieldedAnimation != null)
                            {
                                mon.status.ShieldedAnimation = null;
                                mon.status.JustShieldedAnimation = false;
                            }
                            if (mon.status.Strong)
                            {
                                mon.status.Strong = false;
                                textAdded = true;
                            }
                            if (mon.status.PermStrong)
                            {
                                mon.status.PermStrong = false;
                                textAdded = true;
                            }
                            if (mon.status.PermBreached)
                            {
                                mon.status.PermBreached = false;
                                textAdded = true;
                            }
                            if (mon.status.PermScorched)
                            {
                                mon.status.PermScorched = false;
                                textAdded = true;
                            }
                            if (textAdded)
                            {
                                mon.add_attack_text("Dispel", Game1.YELLOW);
                            }
                        }
                        else
                        {
                            if (!new_status.dead)
                            {
                                if (new_status.Poisoned)
                                {
                                    new_status.Poisoned = false;
                                }
                                if (new_status.PermRooted)
                                {
                                    new_status.PermRooted = false;
                                }
                                if (new_status.PermSlow)
                                {
                                    new_status.PermSlow = false;
                                }
                                if (new_status.PermStunned)
                                {
                                    new_status.PermStunned = false;
                                }
                                if (new_status.PermWeak)
                                {
                                    new_status.PermWeak = false;
                                }
                                if (new_status.Shielded != null)
                                {
                                    // A Shield on another player's monster, or one applied just
                                    // now, is removed in the model; if no permanent shield
                                    // remains, its loss adds min(12 - strike defence, 6) times
                                    // breach_value to effectiveDamage. Example: strike defence 8
                                    // gives min(4, 6) = 4. A Shield on the owner player's own
                                    // monster that was not just applied stays in the model.
                                    if (mon.player != monster.player || mon.status.JustShielded)
                                    {
                                        if (!mon.status.PermShielded)
                                        {
                                            int baseValue = Math.Min(12 - mon.FindStrikeDefense(), 6);
                                            effectiveDamage += baseValue * ai_dna.breach_value;
                                        }
                                        new_status.Shielded = null;
                                        new_status.JustShielded = false;
                                    }
                                }
                                if (new_status.PermShielded)
                                {
                                    new_status.PermShielded = false;
                                }
                                if (new_status.Drenched != null)
                                {
                                    // Same rule for Drench, scored with fire defence and
                                    // scorch_value; 6 is the same bonus that CalculateDamage adds
                                    // for drench.
                                    if (mon.player != monster.player || mon.status.JustDrenched)
                                    {
                                        int baseValue = Math.Min(12 - mon.FindFireDefense(), 6);
                                        effectiveDamage += baseValue * ai_dna.scorch_value;
                                        new_status.Drenched = null;
                                        new_status.JustDrenched = false;
                                    }
                                }
                                if (new_status.Immune != null)
                                {
                                    // Stripping Immune adds immune_value to effectiveDamage and a
                                    // separate amount to totalValue: raw_immune_value plus
                                    // immune_lowhp_value for each HP below immune_threshold,
                                    // scaled by environment_value or by NextTurnValue and negated
                                    // for the owner's team. Example: threshold 10 and Heart 6 add
                                    // 4 times immune_lowhp_value.
                                    if (mon.player != monster.player || mon.status.JustImmune)
                                    {
                                        effectiveDamage += ai_dna.immune_value;
                                        double immuneHpValue = ai_dna.raw_immune_value;
                                        if (mon.status.Heart < ai_dna.immune_threshold)
                                        {
                                            int baseValue = ai_dna.immune_threshold - mon.status.Heart;
                                            immuneHpValue += baseValue * ai_dna.immune_lowhp_value;
                                        }
                                        if (mon.player.player_type == "environment")
                                        {
                                            immuneHpValue *= ai_dna.environment_value;
                                        }
                                        else if (mon.player.team == monster.player.team)
                                        {
                                            immuneHpValue *= -1 * ai_planner.NextTurnValue(mon, mon.status, false);
                                        }
                                        else
                                        {
                                            immuneHpValue *= ai_planner.NextTurnValue(mon, mon.status, false);
                                        }
                                        totalValue += immuneHpValue;
                                        new_status.Immune = null;
                                        new_status.JustImmune = false;
                                    }
                                }
                                if (new_status.Reflect != null)
                                {
                                    new_status.Reflect = null;
                                    new_status.JustReflect = false;
                                }
                                if (new_status.LightningHeal != null)
                                {
                                    new_status.LightningHeal = null;
                                    new_status.JustLightningHeal = false;
                                }
                                if (new_status.Strong)
                                {
                                    new_status.Strong = false;
                                }
                                if (new_status.PermStrong)
                                {
                                    new_status.PermStrong = false;
                                }
                                if (new_status.PermBreached)
                                {
                                    new_status.PermBreached = false;
                                }
                                if (new_status.PermScorched)
                                {
                                    new_status.PermScorched = false;
                                }
                            }
                        }
                    }

                    //conditions
                    if (Poison && !scoring)
                    {
                        mon.status.Poisoned = true;
                        mon.add_attack_text("Poison", Game1.PURPLE);
                    }
                    // Each live condition sets its flag, clears the matching Fake marker so the
                    // condition is real, and sets the Just marker when the target belongs to the
                    // owner's player. Poison, Root, Stun, the permanent conditions and most buffs
                    // change nothing in scoring; only Slow, Weak, Challenge, Shield, Drench and
                    // Immune affect the score.
                    if (Root && !scoring)
                    {
                        mon.status.Rooted = true;
                        mon.status.FakeRooted = false;
                        if (mon.player == monster.player)
                        {
                            mon.status.JustRooted = true;
                        }
                        mon.add_attack_text("Root", Game1.PURPLE);
                    }
                    if (PermRoot && !scoring)
                    {
                        mon.status.PermRooted = true;
                        mon.add_attack_text("Permanent Root", Game1.PURPLE);
                    }
                    if (Slow)
                    {
                        if (!scoring)
                        {
                            mon.status.Slow = true;
                            mon.status.FakeSlow = false;
                            if (mon.player == monster.player)
                            {
                                mon.status.JustSlow = true;
                            }
                            mon.add_attack_text("Slow", Game1.PURPLE);
                            // Re-evaluates the target's remaining actions now that it is slowed.
                            mon.check_actions();
                        }
                        else
                        {
                            new_status.Slow = true;
                            if (mon.player == monster.player)
                            {
                                new_status.JustSlow = true;
                            }
                            // While rating, only monsters not already slowed in the modelled
                            // status are recorded as newly slowed.
                            if (rate_attacks && !old_status.Slow && !old_status.PermSlow)
                            {
                                ai_planner.slowed_monsters.Add(mon);
                            }
                        }
                    }
                    if (PermSlow && !scoring)
                    {
                        mon.status.PermSlow = true;
                        mon.add_attack_text("Permanent Slow", Game1.PURPLE);
                    }
                    if (Stun && !scoring)
                    {
                        mon.status.Stunned = true;
                        mon.status.FakeStunned = false;
                        if (mon.player == monster.player)
                        {
                            mon.status.JustStunned = true;
                        }
                        mon.add_attack_text("Stun", Game1.PURPLE);
                    }
                    if (PermStun && !scoring)
                    {
                        mon.status.PermStunned = true;
                        mon.add_attack_text("Permanent Stunned", Game1.PURPLE);
                    }
                    if (Weak)
                    {
                        if (!scoring)
                        {
                            mon.status.Weak = true;
                            mon.status.FakeWeak = false;
                            if (mon.player == monster.player)
                            {
                                mon.status.JustWeak = true;
                            }
                            mon.add_attack_text("Weak", Game1.PURPLE);
                        }
                        else
                        {
                            new_status.Weak = true;
                            if (mon.player == monster.player)
                            {
                                new_status.JustWeak = true;
                            }
                            if (rate_attacks && !old_status.Weak && !old_status.PermWeak)
                            {
                                ai_planner.weakened_monsters.Add(mon);
                            }
                        }
                    }
                    if (PermWeak && !scoring)
                    {
                        mon.status.PermWeak = true;
                        mon.add_attack_text("Permanent Weak", Game1.PURPLE);
                    }
                    if (Challenge)
                    {
                        if (!scoring)
                        {
                            // Challenged stores the owner monster, not a true flag.
                            mon.status.Challenged = this.monster;
                            mon.status.FakeChallenged = false;
                            if (mon.player == monster.player)
                            {
                                mon.status.JustChallenged = true;
                            }
                            mon.add_attack_text("Challenge", Game1.PURPLE);
                        }
                        else
                        {
                            new_status.Challenged = this.monster;
                            if (mon.player == monster.player)
                            {
                                new_status.JustChallenged = true;
                            }
                        }
                    }
                    if (ShieldAnimation && !scoring)
                    {
                        // Statuses granted by buffs store the owner's player rather than true.
                        mon.status.ShieldedAnimation = this.monster.player;
                        mon.status.JustShieldedAnimation = true;
                    }
                    if (Shield)
                    {
                        if (!scoring)
                        {
                            mon.status.Shielded = this.monster.player;
                            mon.status.JustShielded = true;
                            mon.add_attack_text("Shield", Game1.PURPLE);
                        }
                        else if (!mon.status.JustImmune)
                        {
                            if (!mon.status.JustShielded)
                            {
                                if (!mon.status.PermShielded)
                                {
                                    if (!new_status.dead)
                                    {
                                        double midrange_value = 1;
                                        if (!enemy_move)
                                        {
                                            if (mon.player.team == monster.player.team)
                                            {
                                                if (ai_planner.midrange_strike_monsters.Contains(mon))
                                                {
                                                    midrange_value = ai_dna.midrange_protect;
                                                }
                                                else if (ai_planner.distant_strike_monsters.Contains(mon))
                                                {
                                                    midrange_value = 0;
                                                }
                                            }
                                        }
                                        int baseValue = Math.Min(12 - mon.FindStrikeDefense(), 6);
                                        effectiveDamage -= (midrange_value * baseValue) * ai_dna.shield_value;
                                        if (mon == this.monster)
                                        {
                                            // Records in the planner that the owner shielded
                                            // itself.
                                            ai_planner.shielded_self = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (PermShield && !scoring)
                    {
                        mon.status.PermShielded = true;
                        mon.add_attack_text("Permanent Shield", Game1.PURPLE);
                    }
                    // Drench is scored like Shield, using the fire lists, fire defence and
                    // drench_value.
                    if (Drench)
                    {
                        if (!scoring)
                        {
                            mon.status.Drenched = this.monster.player;
                            mon.status.JustDrenched = true;
                            mon.add_attack_text("Drench", Game1.PURPLE);
                        }
                        else if (!mon.status.JustImmune)
                        {
                            if (!mon.status.JustDrenched)
                            {
                                if (!new_status.dead)
                                {
                                    double midrange_value = 1;
                                    if (!enemy_move)
                                    {
                                        if (mon.player.team == monster.player.team)
                                        {
                                            if (ai_planner.midrange_fire_monsters.Contains(mon))
                                            {
                                                midrange_value = ai_dna.midrange_protect;
                                            }
                                            else if (ai_planner.distant_fire_monsters.Contains(mon))
                                            {
                                                midrange_value = 0;
                                            }
                                        }
                                    }
                                    int baseValue = Math.Min(12 - mon.FindFireDefense(), 6);
                                    effectiveDamage -= (midrange_value * baseValue) * ai_dna.drench_value;
                                    if (mon == this.monster)
                                    {
                                        ai_planner.drenched_self = true;
                                    }
                                }
                            }
                        }
                    }
                    // Immune is scored as the reverse of stripping it: effectiveDamage drops by
                    // midrange_value times immune_value, and totalValue gets the negated raw and
                    // low-HP amounts, scaled by side. Only JustImmune and modelled death stop it.
                    if (Immune)
                    {
                        if (!scoring)
                        {
                            mon.status.Immune = this.monster.player;
                            mon.status.JustImmune = true;
                            mon.add_attack_text("Immune", Game1.PURPLE);
                        }
                        else if (!mon.status.JustImmune)
                        {
                            if (!new_status.dead)
                            {
                                double midrange_value = 1;
                                if (!enemy_move)
                                {
                                    if (mon.player.team == monster.player.team)
                                    {
                                        if (ai_planner.midrange_monsters.Contains(mon))
                                        {
                                            midrange_value = ai_dna.midrange_protect;
                                        }
                                        else if (ai_planner.distant_monsters.Contains(mon))
                                        {
                                            midrange_value = 0;
                                        }
                                    }
                                }
                                effectiveDamage -= midrange_value * ai_dna.immune_value;
                                double immuneHpValue = -1 * midrange_value * ai_dna.raw_immune_value;
                                if (mon.status.Heart < ai_dna.immune_threshold)
                                {
                                    int baseValue = ai_dna.immune_threshold - mon.status.Heart;
                                    immuneHpValue -= baseValue * midrange_value * ai_dna.immune_lowhp_value;
                                }
                                if (mon.player.player_type == "environment")
                                {
                                    immuneHpValue *= ai_dna.environment_value;
                                }
                                else if (mon.player.team == monster.player.team)
                                {
                                    immuneHpValue *= -1 * ai_planner.NextTurnValue(mon, mon.status, false);
                                }
                                else
                                {
                                    immuneHpValue *= ai_planner.NextTurnValue(mon, mon.status, false);
                                }
                                totalValue += immuneHpValue;
                                if (mon == this.monster)
                                {
                                    ai_planner.immunized_self = true;
                                }
                            }
                        }
                    }
                    if (Reflect && !scoring)
                    {
                        mon.status.Reflect = this.monster.player;
                        mon.status.JustReflect = true;
                        mon.add_attack_text("Reflect", Game1.PURPLE);
                    }
                    if (LightningHeal && !scoring)
                    {
                        mon.status.LightningHeal = this.monster.player;
                        mon.status.JustLightningHeal = true;
                        mon.add_attack_text("Lightning Heal", Game1.PURPLE);
                    }
                    if (Strong && !scoring)
                    {
                        mon.status.Strong = true;
                        mon.add_attack_text("Strong", Game1.PURPLE);
                    }
                    if (PermStrong && !scoring)
                    {
                        mon.status.PermStrong = true;
                        mon.add_attack_text("Permanent Strong", Game1.PURPLE);
                    }
                    if (Breach && !scoring)
                    {
                        mon.status.Breached = this.monster.player;
                        mon.add_attack_text("Breach", Game1.PURPLE);
                    }
                    if (PermBreach && !scoring)
                    {
                        mon.status.PermBreached = true;
                        mon.add_attack_text("Permanent Breach", Game1.PURPLE);
                    }
                    if (Scorch && !scoring)
                    {
                        mon.status.Scorched = this.monster.player;
                        mon.add_attack_text("Scorch", Game1.PURPLE);
                    }
                    if (PermScorch && !scoring)
                    {
                        mon.status.PermScorched = true;
                        mon.add_attack_text("Permanent Scorch", Game1.PURPLE);
                    }
                    // Scoring total: the condition value compares NextTurnValue for the modelled
                    // statuses before and after, signed so that hurting enemies and helping the
                    // owner's team are positive; environment monsters use the enemy sign scaled by
                    // environment_value. For a monster of the same player that has not yet acted,
                    // rating also adds the change in ThisTurnValue. The sum is weighted by
                    // ai_dna.condition.
                    if (scoring)
                    {
                        double condition_value = 0;
                        if (mon.player.player_type == "environment")
                        {
                            condition_value = ai_planner.NextTurnValue(mon, old_status, true) - ai_planner.NextTurnValue(mon, new_status, true);
                            condition_value *= ai_dna.environment_value;
                        }
                        else if (mon.player.team == monster.player.team)
                        {
                            condition_value = -(ai_planner.NextTurnValue(mon, old_status, true)) + ai_planner.NextTurnValue(mon, new_status, true);
                            if (mon != this.monster && mon.player == monster.player && !mon.status.acted)
                            {
                                if (rate_attacks)
                                {
                                    condition_value += (-(ai_planner.ThisTurnValue(mon, old_status)) + ai_planner.ThisTurnValue(mon, new_status));
                                }
                            }
                        }
                        else
                        {
                            condition_value = ai_planner.NextTurnValue(mon, old_status, true) - ai_planner.NextTurnValue(mon, new_status, true);
                        }

                        condition_value *= ai_dna.condition;
                        totalValue += condition_value;

                        // Damage is valued relative to HP: positive damage is divided by current
                        // Heart, so 5 damage on 10 HP gives 0.5 times hp_value. Net healing is
                        // divided by Heart after healing, so 4 healing on 6 HP divides -4 by 10,
                        // and it is scaled by ai_dna.heal. A raw per-point term is added in both
                        // cases.
                        if (effectiveDamage < 0)
                        {
                            hpValue = effectiveDamage * ai_dna.hp_value * ai_dna.heal / (float)(mon.status.Heart - effectiveDamage);
                            hpValue += effectiveDamage * ai_dna.rawDamage * ai_dna.heal;
                        }
                        else
                        {
                            hpValue = (effectiveDamage * ai_dna.hp_value / (float)mon.status.Heart);
                            hpValue += effectiveDamage * ai_dna.rawDamage;
                        }

                        // The HP value is signed by side through LongTermValue; allies negate it,
                        // so damage to them lowers the total.
                        if (mon.player.player_type == "environment")
                        {
                            hpValue *= ai_dna.environment_value;
                        }
                        else if (mon.player.team == monster.player.team)
                        {
                            hpValue *= -1 * ai_planner.LongTermValue(mon, false);
                        }
                        else
                        {
                            hpValue *= ai_planner.LongTermValue(mon, false);
                        }
                        totalValue += hpValue;

                        // When an enemy's move is being modelled, a net loss to a team-mate that
                        // can move, from an attack that is not global, is set to 0.
                        if (enemy_move && mon.player.team == monster.player.team && totalValue < 0 && RangeType != "all" && AreaType != "all" && mon.can_move())
                        {
                            totalValue = 0;
                        }
                    }
                }
            }

            return totalValue;
        }

        /// <summary>
        /// Marks an enemy occupant of area with Root, Slow, Stun, Weak or Challenge flagged as
        /// Fake, with no text, damage or action recheck. A condition already present is left alone,
        /// so a real condition is never relabelled Fake. Monsters on the owner's team, immune
        /// monsters and ally-only attack types are skipped.
        /// </summary>
        public void ExecuteFakeArea(Tile area, Tile from_tile)
        {
            Monster mon = area.monster;
            if (mon != null)
            {
                bool valid_target = true;
                
                if (mon.FindImmuneOnTurn(monster.player) && !mon.Equals(monster))
                {
                    valid_target = false;
                }

                // Same-team occupants are skipped here, so the affected_type test below only adds
                // a check for enemies.
                if (mon.player.team == monster.player.team)
                {
                    valid_target = false;
                }

                if (mon.player.team != monster.player.team)
                {
                    if (affected_type == "ally" || affected_type == "notme_ally")
                    {
                        valid_target = false;
                    }
                }

                if (valid_target)
                {
                    if (Root && !mon.status.Rooted)
                    {
                        mon.status.Rooted = true;
                        mon.status.FakeRooted = true;
                    }

                    if (Slow && !mon.status.Slow)
                    {
                        mon.status.Slow = true;
                        mon.status.FakeSlow = true;
                    }

                    if (Stun && !mon.status.Stunned)
                    {
                        mon.status.Stunned = true;
                        mon.status.FakeStunned = true;
                    }

                    if (Weak && !mon.status.Weak)
                    {
                        mon.status.Weak = true;
                        mon.status.FakeWeak = true;
                    }

                    if (Challenge && mon.status.Challenged == null)
                    {
                        mon.status.Challenged = this.monster;
                        mon.status.FakeChallenged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Net HP loss for mon, summed per hit over Multihit hits. weak halves each damage value
        /// before defence, truncating the result; shielded adds 6 to strike defence and drenched
        /// adds 6 to fire defence. Acid and lightning ignore defence, lightning heals instead when
        /// the target has LightningHeal, and Healing subtracts at full value. Example: Strike 10
        /// with Multihit 2 and strike defence 3 gives (10 - 3) twice = 14; with weak it becomes (5
        /// - 3) twice = 4.
        /// </summary>
        public int CalculateDamage(Monster mon, bool long_term = false, bool shielded = false, bool drenched = false, bool weak = false)
        {
            int damage_taken = 0;
            double multiplier = 1;
            if (weak)
            {
                multiplier = 0.5;
            }

            for (int i = 0; i < Multihit; i++)
            {
                if (AcidDamage != 0)
                {
                    damage_taken += (int)(AcidDamage * multiplier);
                }
                if (StrikeDamage != 0)
                {
                    int defense = mon.FindStrikeDefense();
                    if (shielded)
                    {
                        defense += 6;
                    }
                    damage_taken += Math.Max(0, (int)(StrikeDamage * multiplier) - defense);
                }
                if (FireDamage != 0)
                {
                    int defense = mon.FindFireDefense();
                    if (drenched)
                    {
                        defense += 6;
                    }
                    damage_taken += Math.Max(0, (int)(FireDamage * multiplier) - defense);
                }
                if (IceDamage != 0)
                {
                    damage_taken += Math.Max(0, (int)(IceDamage * multiplier) - mon.FindIceDefense());
                }
                if (DeathKnell)
                {
                    // DeathKnell uses the HP already lost: MaxHeart 20, Heart 12 and ice defence 2
                    // give 8 - 2 = 6 per hit. It reads the live Heart, not a modelled one.
                    int damage = mon.MaxHeart - mon.status.Heart;
                    damage_taken += Math.Max(0, (int)(damage * multiplier) - mon.FindIceDefense());
                }
                if (LightningDamage != 0)
                {
                    if (mon.FindLightningHeal())
                    {
                        damage_taken -= (int)(LightningDamage * multiplier);
                    }
                    else
                    {
                        damage_taken += (int)(LightningDamage * multiplier);
                    }
                }
                if (Healing != 0)
                {
                    damage_taken -= Healing;
                }
            }

            // Clamps the result between overkill and overheal: damage cannot exceed current HP,
            // and healing cannot exceed missing HP. Example: Heart 7, MaxHeart 10 and a net -5
            // become max(-5, -3) = -3; Heart 4 with a net 9 becomes 4.
            damage_taken = Math.Min(damage_taken, mon.status.Heart);
            damage_taken = Math.Max(damage_taken, mon.status.Heart - mon.MaxHeart);
            return damage_taken;
        }
    }
}
