/*
 * Builds the AI's rating data: a table of tunable weights and, per monster, a list of rated attack
 * profiles that the AI can score. The constructor fills every weight with fixed defaults and
 * leaves the two per-monster dictionaries empty. AddMonsterDNA must run for a monster before its
 * entries in mons or soul_values are read. It rebuilds that monster's soul value and profile list.
 * A commander gets two fixed profiles. Any other monster gets one movement profile plus up to
 * three profiles for each main or end attack: an enemy-side one, an ally-side one and a movement
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Monster_Commander
{
    public class AiDna
    {
        public double hp_value { get; set; }

        public double rawDamage { get; set; }

        public double kill { get; set; }

        public double condition { get; set; }

        public double heal { get; set; }

        public double environment_value { get; set; }

        public int commander_max_soul { get; set; }

        /// <summary>
        /// Keyed by mon_id. AddMonsterDNA copies a matching value into soul_values, and a monster
        /// with no key gets 0, which cancels the soul cost and soul gain terms of its attack bonus.
        /// </summary>
        public Dictionary<string, double> monster_soul_values { get; set; }

        public double challenge_penalty { get; set; }

        public double immune_value { get; set; }

        public int immune_threshold { get; set; }

        public double immune_lowhp_value { get; set; }

        public double raw_immune_value { get; set; }

        public double shield_value { get; set; }

        public double drench_value { get; set; }

        public double breach_value { get; set; }

        public double scorch_value { get; set; }

        public double midrange_protect { get; set; }

        public double monster_randomness { get; set; }

        public double attack_randomness { get; set; }

        public double tile_variance { get; set; }

        public double avoid_attacks { get; set; }

        public double avoid_auto_attacks { get; set; }

        public double min_enemy_attack_rating { get; set; }

        public double enemy_soul_well { get; set; }

        public double neutral_soul_well { get; set; }

        public double soul_defend { get; set; }

        public double soul_defend_neutral { get; set; }

        public double soul_defend_secondary { get; set; }

        public double monster_goal { get; set; }

        public double monster_goal_decay { get; set; }

        public double monster_goal_rating_decay { get; set; }

        public double soul_goal { get; set; }

        public double soul_goal_decay { get; set; }

        public double soul_goal_rating_decay { get; set; }

        public double endangered_soul_goal { get; set; }

        public double secondary_endangered_soul_goal { get; set; }

        public int gangup_max { get; set; }

        public double turn1_monster_goal_multiplier { get; set; }

        public double commander_value { get; set; }

        public double near_death_value { get; set; }

        public int max_range { get; set; }

        public double ally_range_multiplier { get; set; }

        public double rate_existance { get; set; }

        public double rate_line { get; set; }

        public double rate_area { get; set; }

        public double rate_all { get; set; }

        public double rate_everyone { get; set; }

        public double rate_movement { get; set; }

        public double average_armor { get; set; }

        public double average_fire_armor { get; set; }

        public double average_ice_armor { get; set; }

        public double rate_soul { get; set; }

        public double rate_damage { get; set; }

        public double rate_healing { get; set; }

        public double rate_deathknell { get; set; }

        public double rate_cure { get; set; }

        public double rate_dispel { get; set; }

        public double rate_slow { get; set; }

        public double rate_weak { get; set; }

        public double rate_challenge { get; set; }

        public double rate_immune { get; set; }

        public double rate_shield { get; set; }

        public double rate_drench { get; set; }

        public double commander_auto_value { get; set; }

        public int commander_range { get; set; }

        public int commander_slow_range { get; set; }

        public double commander_nondamage { get; set; }

        public double commander_damage { get; set; }

        /// <summary>
        /// Each AddMonsterDNA call assigns a fresh list for its monster, so the entries always come
        /// from the latest call.
        /// </summary>
        public Dictionary<Monster, List<AiDnaMonster>> mons { get; set; }

        public Dictionary<Monster, double> soul_values { get; set; }

        /// <summary>
        /// Every weight gets the same fixed number here; nothing later in this class changes the
        /// weights.
        /// </summary>
        public AiDna(string type = "standard")
        {
            this.hp_value = 4.0;
            this.rawDamage = 0.12;
            this.condition = 4.0;
            this.heal = 1.0;
            this.environment_value = 0.0;
            this.commander_max_soul = 16;
            this.monster_soul_values = new Dictionary<string, double>();
            this.monster_soul_values.Add("overseer", 4.8);
            this.monster_soul_values.Add("overseer2", 4.8);
            this.monster_soul_values.Add("demo_overseer1", 4.8);
            this.monster_soul_values.Add("demo_overseer2", 4.8);
            this.monster_soul_values.Add("valorge3", 3.0);
            this.challenge_penalty = 0.25;
            this.immune_value = 6.0;
            this.immune_threshold = 10;
            this.immune_lowhp_value = 1.0;
            this.raw_immune_value = 0.75;
            this.shield_value = 0.5;
            this.drench_value = 0.5;
            this.breach_value = 1.0;
            this.scorch_value = 1.0;
            this.midrange_protect = 0.5;
            this.monster_randomness = 0.3;
            this.attack_randomness = 0.05;
            this.tile_variance = 1.0;
            this.avoid_attacks = 0.45;
            this.avoid_auto_attacks = 1.0;
            this.min_enemy_attack_rating = 8.0;
            this.enemy_soul_well = 17.0;
            this.neutral_soul_well = 9.0;
            this.soul_defend = 6.0;
            this.soul_defend_neutral = 3.0;
            this.soul_defend_secondary = 0.3;
            this.monster_goal = 1.5;
            this.monster_goal_decay = 0.05;
            this.monster_goal_rating_decay = 0.7;
            this.soul_goal = 1.5;
            this.soul_goal_decay = 0.05;
            this.soul_goal_rating_decay = 0.7;
            this.endangered_soul_goal = 0.5;
            this.secondary_endangered_soul_goal = 0.75;
            this.gangup_max = 3;
            this.turn1_monster_goal_multiplier = 0.05;
            this.commander_value = 4.0;
            this.near_death_value = 0.33;
            // Caps every range that AddMonsterDNA computes. Because AiDnaMonster multiplies ranges
            // by 0.1, a capped range of 10 is stored as 1.0.
            this.max_range = 10;
            // Blends an ally range toward max_range: with 0.5 and a cap of 10, an ally reach of 4
            // becomes 0.5*10 + 4*0.5 = 7.
            this.ally_range_multiplier = 0.5;
            this.rate_existance = 0.25;
            this.rate_line = 0.05;
            this.rate_area = 0.25;
            this.rate_all = 2.0;
            this.rate_everyone = 0.0;
            this.rate_movement = 1.0;
            this.average_armor = 2.0;
            this.average_fire_armor = 2.0;
            this.average_ice_armor = 2.0;
            this.rate_soul = 0.1;
            this.rate_damage = 1.0;
            this.rate_healing = 1.0;
            // Added to damage for a death knell attack even when the attack has no ice damage.
            this.rate_deathknell = 24.0;
            this.rate_cure = 4.0;
            this.rate_dispel = 5.0;
            this.rate_slow = 4.0;
            this.rate_weak = 4.0;
            this.rate_challenge = 2.0;
            this.rate_immune = 7.0;
            this.rate_shield = 3.0;
            this.rate_drench = 3.0;
            this.commander_auto_value = 4.0;
            this.commander_range = 9;
            this.commander_slow_range = 8;
            this.commander_nondamage = 11.0;
            this.commander_damage = 12.0;
            this.mons = new Dictionary<Monster, List<AiDnaMonster>>();
            this.soul_values = new Dictionary<Monster, double>();
        }

        /// <summary>
        /// Turns one monster's attacks into AiDnaMonster profiles. Ranges come from movement plus
        /// attack range plus area. Damage and status effects are signed so that a positive value
        /// rates use on enemies and a negative value rates use on allies. Area, multihit and soul
        /// costs then scale or shift those values.
        /// </summary>
        public void AddMonsterDNA(Monster mon)
        {
            // Indexer assignment is used rather than Add, so a second call for the same monster
            // replaces its data instead of throwing on a duplicate key.
            this.mons[mon] = new List<AiDnaMonster>();
            this.soul_values[mon] = 0.0;
            if (this.monster_soul_values.ContainsKey(mon.mon_id))
                this.soul_values[mon] = this.monster_soul_values[mon.mon_id];
            if (mon.commander)
            {
                // Commander profiles ignore the commander's attacks. The first rates non-damage
                // use and the second rates damage. The ranges 9, 8 and 8 are stored as 0.9, 0.8
                // and 0.8.
                this.mons[mon].Add(new AiDnaMonster(this.commander_auto_value, this.commander_range, this.commander_slow_range, this.commander_slow_range, this.commander_nondamage, 0.0, false, 1.0));
                this.mons[mon].Add(new AiDnaMonster(this.commander_auto_value, this.commander_range, this.commander_slow_range, this.commander_slow_range, 0.0, this.commander_damage, false, 1.0));
            }
            else
            {
                // Every non-commander profile starts with this base auto rating, except end
                // attacks, which get 0 below.
                double auto = this.rate_existance;
                double moveRange = 0.0;
                List<Attack> attackList = new List<Attack>();
                foreach (Attack attack in mon.attacks)
                {
                    // The last move attack with movement sets the move range. With no such attack
                    // the move range stays 0, so mobile reach equals slow reach.
                    if (attack.action_type == "move" && attack.movement)
                        moveRange = attack.GetRange();
                    else if (attack.action_type == "main")
                        attackList.Add(attack);
                }
                // The end attack is rated like a main attack; its profiles carry EndAttack = true.
                if (mon.EndAttack != null)
                    attackList.Add(mon.EndAttack);
                // Baseline movement profile: the monster reaches moveRange when mobile or slowed
                // and 0 when rooted.
                this.mons[mon].Add(new AiDnaMonster(auto, moveRange, moveRange, 0.0, this.rate_movement, 0.0, false, 1.0));
                foreach (Attack attack in attackList)
                {
                    // Only mobile reach includes moving first. For example, move 3, range 2 and
                    // area 1 give mobile 6, while slow and root give 3.
                    double mobileRange = moveRange + attack.Range + attack.area;
                    double slowRange = attack.Range + attack.area;
                    double rootRange = attack.Range + attack.area;
                    double allyMobileRange = moveRange + attack.Range + attack.area;
                    double allySlowRange = attack.Range + attack.area;
                    double allyRootRange = attack.Range + attack.area;
                    // The && binds before the ||, so root reach is zeroed for a moving attack that
                    // does not teleport, and for any charge attack.
                    if (attack.movement && !attack.teleport || attack.RangeType == "charge")
                    {
                        rootRange = 0.0;
                        allyRootRange = 0.0;
                    }
                    // A personal attack has no reach at all.
                    if (attack.personal)
                    {
                        mobileRange = 0.0;
                        slowRange = 0.0;
                        rootRange = 0.0;
                        allyMobileRange = 0.0;
                        allySlowRange = 0.0;
                        allyRootRange = 0.0;
                    }
                    // This runs after the personal check, so an attack with "all" range or area
                    // ends with max_range reach even if it is personal.
                    if (attack.RangeType == "all" || attack.AreaType == "all")
                    {
                        mobileRange = this.max_range;
                        slowRange = this.max_range;
                        rootRange = this.max_range;
                        allyMobileRange = this.max_range;
                        allySlowRange = this.max_range;
                        allyRootRange = this.max_range;
                    }
                    double mobile = Math.Min(this.max_range, mobileRange);
                    double slow = Math.Min(this.max_range, slowRange);
                    double root = Math.Min(this.max_range, rootRange);
                    double allyMobileCapped = Math.Min(this.max_range, allyMobileRange);
                    double allySlowCapped = Math.Min(this.max_range, allySlowRange);
                    double allyRootCapped = Math.Min(this.max_range, allyRootRange);
                    // Applies the ally blend to the capped ranges, so ally reach is always at
                    // least ally_range_multiplier * max_range.
                    double allyMobile = this.ally_range_multiplier * this.max_range + allyMobileCapped * (1.0 - this.ally_range_multiplier);
                    double allySlow = this.ally_range_multiplier * this.max_range + allySlowCapped * (1.0 - this.ally_range_multiplier);
                    double allyRoot = this.ally_range_multiplier * this.max_range + allyRootCapped * (1.0 - this.ally_range_multiplier);
                    double damage = 0.0;
                    double effect = 0.0;
                    double dispel = 0.0;
                    double areaMultiplier = 1.0;
                    // Each damage kind present adds its damage and subtracts its average armor.
                    // Strike 5 plus fire 3 give damage 8 and effect -4.
                    if (attack.StrikeDamage > 0)
                    {
                        damage += attack.StrikeDamage;
                        effect -= this.average_armor;
                    }
                    if (attack.FireDamage > 0)
                    {
                        damage += attack.FireDamage;
                        effect -= this.average_fire_armor;
                    }
                    // Ice damage and death knell share one ice-armor deduction: an attack with
                    // both subtracts 2, not 4.
                    if (attack.IceDamage > 0 || attack.DeathKnell)
                    {
                        damage += attack.IceDamage;
                        if (attack.DeathKnell)
                            damage += this.rate_deathknell;
                        effect -= this.average_ice_armor;
                    }
                    // Lightning and acid damage are added with no armor deduction.
                    double damageWithLightning = damage + attack.LightningDamage;
                    double damageWithAcid = damageWithLightning + attack.AcidDamage;
                    double ratedDamage = damageWithAcid * this.rate_damage;
                    // Healing pushes the effect negative, toward the ally side.
                    double effectAfterHealing = effect - attack.Healing * this.rate_healing;
                    // Multihit scales damage and the per-hit effect. The status terms below are
                    // added after this, so they count once regardless of hit count.
                    double totalDamage = ratedDamage * attack.Multihit;
                    double totalEffect = effectAfterHealing * attack.Multihit;
                    // Cure, immune, shield and drench subtract (ally-side value), while slow, weak
                    // and challenge add (enemy-side value). Dispel goes into its own term, which
                    // later joins the bonus on both sides.
                    if (attack.Cure)
                        totalEffect -= this.rate_cure;
                    if (attack.Dispel)
                        dispel += this.rate_dispel;
                    if (attack.Slow)
                        totalEffect += this.rate_slow;
                    if (attack.Weak)
                        totalEffect += this.rate_weak;
                    if (attack.Challenge)
                        totalEffect += this.rate_challenge;
                    if (attack.Immune)
                        totalEffect -= this.rate_immune;
                    if (attack.Shield)
                        totalEffect -= this.rate_shield;
                    if (attack.Drench)
                        totalEffect -= this.rate_drench;
                    // Line attacks are checked first by RangeType and score per tile beyond the
                    // first. Standard areas score per area unit; a standard area of 2 gives 1 +
                    // 2*0.25 = 1.5. An "all" area uses rate_everyone (0) when it hits both sides
                    // and rate_all (2) otherwise.
                    if (attack.RangeType == "line")
                        areaMultiplier += (attack.area - 1) * this.rate_line;
                    else if (attack.AreaType == "standard")
                        areaMultiplier += attack.area * this.rate_area;
                    else if (attack.AreaType == "all")
                    {
                        if (attack.TargetsEnemies() && attack.TargetsAllies())
                            areaMultiplier += this.rate_everyone;
                        else
                            areaMultiplier += this.rate_all;
                    }
                    double areaDamage = totalDamage * areaMultiplier;
                    double areaEffect = totalEffect * areaMultiplier;
                    double areaDispel = dispel * areaMultiplier;
                    // Soul terms use the monster's soul value. For a monster with value 4.8, cost
                    // 2 and no gain or dispel, the bonus is -(2*4.8*0.1) = -0.96. The bonus is
                    // added unsigned to both the enemy-side and ally-side ratings.
                    double bonus = areaDispel - attack.soul_cost * this.soul_values[mon] * this.rate_soul + attack.soul_gain * this.soul_values[mon] * this.rate_soul;
                    double autoRating = auto;
                    // An end attack's profiles get auto 0, but its movement profile below still
                    // uses the base auto value.
                    if (attack.EndAttack)
                        autoRating = 0.0;
                    // An attack that hits everyone gets exactly one profile. The sign of
                    // areaEffect + areaDamage, without the bonus, chooses the enemy side if
                    // positive and otherwise the ally side with negated values and blended ranges.
                    if (attack.AreaType == "all" && attack.TargetsEnemies() && attack.TargetsAllies())
                    {
                        if (areaEffect + areaDamage > 0.0)
                            this.mons[mon].Add(new AiDnaMonster(autoRating, mobile, slow, root, areaEffect + bonus, areaDamage, attack.EndAttack, 1.0));
                        else
                            this.mons[mon].Add(new AiDnaMonster(autoRating, allyMobile, allySlow, allyRoot, -areaEffect + bonus, -areaDamage, attack.EndAttack, 1.0));
                    }
                    else
                    {
                        // Otherwise each side gets a profile only if its net rating is above zero,
                        // so an attack can add two, one or no rating profiles.
                        if (attack.TargetsEnemies() && areaEffect + bonus + areaDamage > 0.0)
                            this.mons[mon].Add(new AiDnaMonster(autoRating, mobile, slow, root, areaEffect + bonus, areaDamage, attack.EndAttack, 1.0));
                        if (attack.TargetsAllies() && -areaEffect + bonus - areaDamage > 0.0)
                            this.mons[mon].Add(new AiDnaMonster(autoRating, allyMobile, allySlow, allyRoot, -areaEffect + bonus, -areaDamage, attack.EndAttack, 1.0));
                    }
                    // Movement attacks also count as movement, with reach reduced by the attack's
                    // area.
                    if (attack.movement)
                        this.mons[mon].Add(new AiDnaMonster(auto, mobile - attack.area, slow - attack.area, root - attack.area, this.rate_movement, 0.0, false, 1.0));
                }
            }
        }
    }
}
