/*
 * Runs one side of the game and, for computer players, picks its moves on a background thread.
 * start_ai_thread seeds random noise for each tile, monster and attack, computes the win ratings,
 * and maps which tiles enemies can reach or hit. It then gives each own monster a long-term goal:
 * a soul well tile, a monster to attack with a given attack, or none. choose_next_attack_thread
 * then scores moves and attack sequences for every monster that has not acted, and queues the
 * winner on the stage. The rating dictionaries are shared instance state read by key, so
 * start_ai_thread must run before any later choose pass.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;

namespace Monster_Commander
{
    /// <summary>
    /// Holds a player's number, team, colour, monsters and commander, plus the AI's working tables.
    /// The AI methods rebuild most of these tables from scratch rather than updating them entry by
    /// entry.
    /// </summary>
    public class Player
    {
        public Int32 number { get; set; }
        /// <summary>
        /// Compared with other players' team to tell allies from enemies. A well counts as this
        /// player's own only when its controller is exactly this player.
        /// </summary>
        public Int32 team { get; set; }
        public Color color { get; set; }
        /// <summary>
        /// Compared against the literal values "environment" and "human". Environment players are
        /// never treated as enemies and add nothing to the win rating. Monsters of any non-human
        /// player have their values scaled by AIMult.
        /// </summary>
        public String player_type { get; set; }

        public List<Monster> monsters { get; set; }
        /// <summary>
        /// GetWinRating reads this for every non-environment player and divides its Heart by
        /// MaxHeart, so each such player needs one set before the AI runs.
        /// </summary>
        public Monster commander { get; set; }
        public TurnTransition turnTransition { get; set; }

        /// <summary>
        /// Source of the tile, monster and attack noise, and of the small jitter that breaks ties
        /// between ratings.
        /// </summary>
        private Random random;

        private Stage stage;

        /// <summary>
        /// Best sequence found so far across all monsters in one choose pass. best_priority is
        /// compared before best_rating, so a higher-priority sequence wins even with a lower
        /// rating.
        /// </summary>
        public double best_rating { get; set; }
        public List<Tuple<Attack, Tile>> best_attack { get; set; }
        public Int32 best_priority { get; set; }

        /// <summary>
        /// Best sequence for the monster currently being scored. choose_next_attack_thread resets
        /// it for each monster, and rate_attack raises it whenever a candidate beats
        /// best_mon_rating.
        /// </summary>
        public double best_mon_rating { get; set; }
        public List<Tuple<Attack, Tile>> best_mon_attack { get; set; }
        public Int32 best_mon_priority { get; set; }

        /// <summary>
        /// Each monster's long-term goal, written by assign_new_target. target_type is "tile",
        /// "monster" or "none", and only the matching entry (target_tiles, or target_monsters with
        /// target_attacks) is set for that monster.
        /// </summary>
        public Dictionary<Monster, Tile> target_tiles { get; set; }
        public Dictionary<Monster, String> target_type { get; set; }
        public Dictionary<Monster, Monster> target_monsters { get; set; }
        public Dictionary<Monster, Attack> target_attacks { get; set; }
        /// <summary>
        /// The rating each goal had when it was chosen, 0 for "none"; the debug output reads it.
        /// </summary>
        private Dictionary<Monster, Double> target_ratings { get; set; }
        /// <summary>
        /// Candidate soul wells: for each well not controlled by this player, one (monster, rating)
        /// pair per own monster. A well is removed once assigned, so no two monsters claim it until
        /// assign_targets rebuilds the table.
        /// </summary>
        private Dictionary<Tile, List<Tuple<Monster, Double>>> soulwell_target_ratings { get; set; }
        /// <summary>
        /// For each targetable monster, one (attacker, rating, attack) entry per own monster other
        /// than the target. The attack is null when no positive rating was found.
        /// </summary>
        private Dictionary<Monster, List<Tuple<Monster, Double, Attack>>> monster_target_ratings { get; set; }
        /// <summary>
        /// How many own monsters currently have this monster as their goal; assign_new_target
        /// compares it with gangup_max.
        /// </summary>
        private Dictionary<Monster, Int32> monster_target_counts { get; set; }

        /// <summary>
        /// Tiles counted as reachable for each enemy: its current tile plus what its first attack
        /// can target. The special lists add tiles from the FindSlow case and the landing tiles of
        /// movement attacks that rate_attack records.
        /// </summary>
        public Dictionary<Monster, List<Tile>> enemy_moves { get; set; }
        public List<Tile> all_enemy_moves { get; set; }
        public Dictionary<Monster, List<Tile>> enemy_special_moves { get; set; }
        public List<Tile> all_enemy_special_moves { get; set; }
        /// <summary>
        /// Tiles that some aggressive enemy attack can hit. The strike and fire subsets keep only
        /// tiles hit by attacks with positive StrikeDamage or FireDamage.
        /// </summary>
        public List<Tile> all_enemy_targets { get; set; }
        public List<Tile> all_enemy_strike_targets { get; set; }
        public List<Tile> all_enemy_fire_targets { get; set; }
        /// <summary>
        /// Own monsters sorted by their reachable tiles against all_enemy_targets and its strike
        /// and fire subsets. A monster is midrange when some of its tiles are threatened and some
        /// are not, distant when none are, and in neither list when all are.
        /// </summary>
        public List<Monster> midrange_monsters { get; set; }
        public List<Monster> distant_monsters { get; set; }
        public List<Monster> midrange_strike_monsters { get; set; }
        public List<Monster> distant_strike_monsters { get; set; }
        public List<Monster> midrange_fire_monsters { get; set; }
        public List<Monster> distant_fire_monsters { get; set; }
        /// <summary>
        /// Best rating each enemy reaches with any main attack, or with its end attack, starting at
        /// min_enemy_attack_rating. rate_mon_location counts only the gain over this value when
        /// judging a tile.
        /// </summary>
        public Dictionary<Monster, Double> enemy_attack_ratings { get; set; }
        /// <summary>
        /// For each tile, the best rating of each aggressive enemy attack that can hit it. A flag
        /// records whether that best came from the attacker's current tile; flagged entries still
        /// count when the attacker is slowed.
        /// </summary>
        public Dictionary<Tile, Dictionary<Attack, Tuple<Double, Boolean>>> tile_enemy_attack_ratings { get; set; }
        public Dictionary<Monster, Double> enemy_endattack_ratings { get; set; }
        /// <summary>
        /// Same as above, but for end attacks and without the flag.
        /// </summary>
        public Dictionary<Tile, Dictionary<Attack, Double>> tile_enemy_endattack_ratings { get; set; }
        /// <summary>
        /// Attacks that will hit a tile without anyone choosing them. These are the start attacks
        /// of other players' monsters and of own monsters that can no longer move, plus the end
        /// attacks of own monsters that can no longer move.
        /// </summary>
        public Dictionary<Tile, List<Attack>> tile_auto_attack_ratings { get; set; }
        /// <summary>
        /// Per-tile bonus in [0, tile_variance), added to every location score to vary which tiles
        /// get chosen.
        /// </summary>
        public Dictionary<Tile, Double> random_tile_ratings { get; set; }
        /// <summary>
        /// Multipliers in [1 - r, 1 + r), drawn for every monster and attack of every player, where
        /// r is monster_randomness or attack_randomness. For example, r = 0.1 gives factors between
        /// 0.9 and 1.1.
        /// </summary>
        public Dictionary<Monster, Double> random_monster_ratings { get; set; }
        public Dictionary<Attack, Double> random_attack_ratings { get; set; }

        /// <summary>
        /// Scratch results for the candidate being scored. rate_attack and
        /// choose_next_attack_thread clear them before each candidate, and rate_mon_location and
        /// the kill-priority check read them. No method of this class adds to them.
        /// </summary>
        public List<Monster> killed_monsters { get; set; }
        public List<Monster> slowed_monsters { get; set; }
        public List<Monster> weakened_monsters { get; set; }
        public Boolean shielded_self { get; set; }
        public Boolean drenched_self { get; set; }
        public Boolean immunized_self { get; set; }

        /// <summary>
        /// Own strength divided by enemy strength, from GetWinRating; a value above 1 means this
        /// team is ahead. commander_win_rating is the same ratio taken over commander HP fractions.
        /// </summary>
        public Double win_rating { get; set; }
        public Double commander_win_rating { get; set; }

        /// <summary>
        /// Set once start_ai_thread has finished its setup, just before the first choose pass.
        /// </summary>
        public Boolean ai_started { get; set; }
        public AiDna ai_dna { get; set; }

        /// <summary>
        /// Starts true. While it is true, assign_targets multiplies monster-goal ratings by
        /// turn1_monster_goal_multiplier; this class never clears it.
        /// </summary>
        public Boolean first_turn { get; set; }
        /// <summary>
        /// Lets the first choose pass after start_ai_thread skip find_enemy_attacks, whose results
        /// are still current.
        /// </summary>
        Boolean first_loop;

        /// <summary>
        /// Creates empty goal and enemy-analysis tables and uses the "standard" DNA when none is
        /// passed. target_ratings, the goal candidate tables, enemy_attack_ratings and the per-tile
        /// rating tables stay null until assign_targets and find_enemy_attacks build them.
        /// </summary>
        public Player(Stage _stage, Int32 _number, Int32 _team, Color _color, String _player_type, AiDna _dna = null)
        {
            stage = _stage;
            number = _number;
            team = _team;
            color = _color;
            player_type = _player_type;

            monsters = new List<Monster>();
            target_tiles = new Dictionary<Monster, Tile>();
            target_type = new Dictionary<Monster, String>();
            target_monsters = new Dictionary<Monster, Monster>();
            target_attacks = new Dictionary<Monster, Attack>();

            enemy_moves = new Dictionary<Monster, List<Tile>>();
            all_enemy_moves = new List<Tile>();
            enemy_special_moves = new Dictionary<Monster, List<Tile>>();
            all_enemy_special_moves = new List<Tile>();
            all_enemy_targets = new List<Tile>();
            all_enemy_strike_targets = new List<Tile>();
            all_enemy_fire_targets = new List<Tile>();

            midrange_monsters = new List<Monster>();
            distant_monsters = new List<Monster>();
            midrange_strike_monsters = new List<Monster>();
            distant_strike_monsters = new List<Monster>();
            midrange_fire_monsters = new List<Monster>();
            distant_fire_monsters = new List<Monster>();

            random_tile_ratings = new Dictionary<Tile, Double>();
            random_monster_ratings = new Dictionary<Monster, Double>();
            random_attack_ratings = new Dictionary<Attack, Double>();

            ai_started = false;
            random = new Random();
            if (_dna == null)
            {
                ai_dna = new AiDna("standard");
            }
            else
            {
                ai_dna = _dna;
            }

            turnTransition = new TurnTransition(this);
            first_turn = true;
        }

        /// <summary>
        /// Marks the AI as busy and runs the whole setup and the first move choice on a new thread.
        /// choose_next_attack_thread clears ai_thinking and sets ai_finished once its result is
        /// queued.
        /// </summary>
        public void start_ai()
        {
            Game1.Instance.ai_thinking = true;
            Game1.Instance.ai_finished = false;
            Thread ai_thread = new Thread(start_ai_thread);
            ai_thread.Start();
        }

        public void start_ai_thread()
        {
            // Set before the setup so that the choose pass started at the end skips repeating
            // find_enemy_attacks.
            first_loop = true;
            for (Int32 x = 0; x < stage.width; x++)
            {
                for (Int32 y = 0; y < stage.height; y++)
                {
                    Tile tile = stage.board[x, y];
                    // NextDouble returns a value in [0, 1), so each tile gets a bonus from 0 up
                    // to, but not including, tile_variance.
                    random_tile_ratings[tile] = random.NextDouble() * ai_dna.tile_variance;
                }
            }

            foreach (Player player in stage.players)
            {
                foreach (Monster monster in player.monsters)
                {
                    // 1 - r + 2r·u maps u in [0, 1) onto [1 - r, 1 + r). With r = 0.25 and u =
                    // 0.5, the factor is exactly 1.
                    random_monster_ratings[monster] = 1 - ai_dna.monster_randomness + (ai_dna.monster_randomness * 2 * random.NextDouble());
                    foreach (Attack attack in monster.attacks)
                    {
                        random_attack_ratings[attack] = 1 - ai_dna.attack_randomness + (ai_dna.attack_randomness * 2 * random.NextDouble());
                    }
                    // Start and end attacks sit outside the attacks list, but every rating call
                    // looks them up in random_attack_ratings, so they need their own factor.
                    if (monster.StartAttack != null)
                    {
                        random_attack_ratings[monster.StartAttack] = 1 - ai_dna.attack_randomness + (ai_dna.attack_randomness * 2 * random.NextDouble());
                    }
                    if (monster.EndAttack != null)
                    {
                        random_attack_ratings[monster.EndAttack] = 1 - ai_dna.attack_randomness + (ai_dna.attack_randomness * 2 * random.NextDouble());
                    }
                }
            }

            // Order matters here. The win ratings feed LongTermValue through
            // adjustValueForWinRating, and the enemy reach lists from find_enemy_attacks feed the
            // soul-well danger multipliers in assign_targets.
            GetWinRating();
            find_enemy_attacks();
            assign_targets();

            ai_started = true;

            // Runs on this same thread, so the first move is chosen without starting another
            // thread.
            choose_next_attack_thread();
        }

        /*Choose Targets ********************************************************/
        public void assign_targets()
        {
            target_type = new Dictionary<Monster, string>();
            target_tiles = new Dictionary<Monster, Tile>();
            target_monsters = new Dictionary<Monster, Monster>();
            target_attacks = new Dictionary<Monster, Attack>();
            target_ratings = new Dictionary<Monster, double>();

            /*Tile rating*/
            soulwell_target_ratings = new Dictionary<Tile, List<Tuple<Monster, Double>>>();

            for (Int32 x = 0; x < stage.width; x++)
            {
                for (Int32 y = 0; y < stage.height; y++)
                {
                    Tile tile = stage.board[x, y];
                    if (tile.terrain.soul_well)
                    {
                        // Wells held by this exact player are skipped. A well held by a teammate
                        // stays a candidate, but its goal_value stays 0.
                        if (tile.controller == null || !tile.controller.Equals(this))
                        {
                            List<Tuple<Monster, Double>> tuples = new List<Tuple<Monster, Double>>();
                            foreach (Monster mon in monsters)
                            {
                                Double goal_value = 0;
                                if (tile.controller == null)
                                {
                                    goal_value = ai_dna.neutral_soul_well;
                                }
                                else if (tile.controller.team != team)
                                {
                                    goal_value = ai_dna.enemy_soul_well;
                                }
                                // The map holds the number of turns needed to reach the well. A
                                // monster whose tile is missing from the map, such as one cut off
                                // by environment monsters, rates the well 0.
                                Dictionary<Tile, Double> current_map = add_tile_map(mon, "tile", tile);
                                Double res = 0;
                                if (current_map.ContainsKey(mon.status.tile))
                                {
                                    Double turns_away = current_map[mon.status.tile];
                                    // Wells within about one turn rate 0 here, so they never
                                    // become a long-term goal. Example: goal_value 10, soul_goal
                                    // 1, decay 0.5 and 2 turns give 10 × 1 × 0.25 = 2.5, plus up
                                    // to 0.01 of tie-breaking noise.
                                    if (turns_away > 1.01)
                                    {
                                        res = goal_value * ai_dna.soul_goal * Math.Pow(ai_dna.soul_goal_rating_decay, turns_away) + random.NextDouble() * 0.01;
                                    }
                                }
                                // Danger scaling: the ordinary multiplier applies when an enemy
                                // can reach the well, and the secondary one when only a special
                                // move reaches it.
                                if (all_enemy_moves.Contains(tile))
                                {
                                    res *= ai_dna.endangered_soul_goal;
                                }
                                else if (all_enemy_special_moves.Contains(tile))
                                {
                                    res *= ai_dna.secondary_endangered_soul_goal;
                                }
                                tuples.Add(Tuple.Create<Monster, Double>(mon, res));
                            }
                            soulwell_target_ratings.Add(tile, tuples);
                        }
                    }
                }
            }

            /*Monster rating*/
            monster_target_ratings = new Dictionary<Monster, List<Tuple<Monster, Double, Attack>>>();
            monster_target_counts = new Dictionary<Monster, Int32>();
            foreach (Player player in stage.players)
            {
                foreach (Monster target_mon in player.monsters)
                {
                    // Reset for every monster, including untargetable ones, so assign_new_target
                    // can increment any key it picks.
                    monster_target_counts[target_mon] = 0;
                    // Every player's monsters are candidates, including own and allied ones; the
                    // ExecuteArea score decides whether hitting them is worth anything. Monsters
                    // worth 0 long-term, such as dead ones, and notarget monsters get no entry.
                    if (LongTermValue(target_mon) != 0 && !target_mon.notarget)
                    {
                        List<Tuple<Monster, Double, Attack>> tuples = new List<Tuple<Monster, Double, Attack>>();
                        foreach (Monster mon in monsters)
                        {
                            if (!target_mon.Equals(mon))
                            {
                                List<Attack> attacks = new List<Attack>(mon.attacks);
                                if (mon.StartAttack != null)
                                {
                                    // The start attack is considered only against same-team
                                    // targets or targets that cannot be moved.
                                    if (target_mon.player.team == mon.player.team || !target_mon.Movable)
                                    {
                                        attacks.Add(mon.StartAttack);
                                    }
                                }

                                if (mon.EndAttack != null)
                                {
                                    attacks.Add(mon.EndAttack);
                                }

                                Double attacker_highest = 0;
                                Attack attacker_highest_attack = null;
                                foreach (Attack attack in attacks)
                                {
                                    // Personal attacks, and those with range or area "all", are
                                    // left out of goal picking.
                                    if (!attack.personal && attack.RangeType != "all" && attack.AreaType != "all")
                                    {
                                        // Scores the attack as if fired at the target's current
                                        // tile, then adds its inherent cost and applies the
                                        // attack's random factor. Only a positive result can
                                        // become a goal.
                                        Double res = attack.ExecuteArea(target_mon.status.tile, null, true, true, true, false, this);
                                        res += attack.get_inherent_cost(this, true);
                                        res *= random_attack_ratings[attack];

                                        if (res > 0)
                                        {
                                            Dictionary<Tile, Double> current_map = add_tile_map(mon, "monster", null, target_mon, attack);
                                            Double target_rating = 0;
                                            if (current_map.ContainsKey(mon.status.tile))
                                            {
                                                Double turns_away = current_map[mon.status.tile];
                                                // Example: res 6, monster_goal 1, decay 0.8 and 2
                                                // turns give 6 × 0.64 = 3.84. The attacker keeps
                                                // only its single best attack for this target.
                                                target_rating = res * ai_dna.monster_goal * Math.Pow(ai_dna.monster_goal_rating_decay, turns_away);
                                            }
                                            if (target_rating > attacker_highest)
                                            {
                                                attacker_highest = target_rating;
                                                attacker_highest_attack = attack;
                                            }
                                        }
                                    }
                                }

                                if (first_turn)
                                {
                                    attacker_highest *= ai_dna.turn1_monster_goal_multiplier;
                                }

                                // Added even when no attack scored, with rating 0 and a null
                                // attack. assign_new_target ignores such entries because it needs
                                // a rating above its running best, which starts at 0.
                                tuples.Add(Tuple.Create<Monster, Double, Attack>(mon, attacker_highest, attacker_highest_attack));
                            }
                        }
                        monster_target_ratings.Add(target_mon, tuples);
                    }
                }
            }

            /*Assign targets*/
            List<Monster> remaining_monsters = new List<Monster>();
            foreach (Monster mon in monsters)
            {
                remaining_monsters.Add(mon);
            }
            // remaining_monsters is a copy, since assign_new_target empties the list it is given.
            assign_new_target(remaining_monsters);
        }
        /// <summary>
        /// Greedy assignment. Each pass finds the highest rating for any unassigned monster across
        /// both candidate tables, gives that goal to that monster, and removes the monster, so the
        /// loop runs exactly one pass per monster. choose_next_attack_thread also calls this to
        /// reassign monsters with invalid goals, using whatever entries remain in the tables.
        /// </summary>
        public void assign_new_target(List<Monster> unassigned_monsters)
        {
            while (unassigned_monsters.Count > 0)
            {
                Monster i_monster = null;
                Double highest_rating = 0;
                Boolean highest_is_tile = false;

                Tile tile_move = null;

                Monster monster_target = null;
                Attack monster_attack = null;

                foreach (KeyValuePair<Tile, List<Tuple<Monster, Double>>> pair in soulwell_target_ratings)
                {
                    foreach (Tuple<Monster, Double> tuple in pair.Value)
                    {
                        // The comparison is strict, so on equal ratings the first entry seen wins.
                        // Wells are scanned before monsters, so a well beats an equally rated
                        // monster.
                        if (tuple.Item2 > highest_rating && unassigned_monsters.Contains(tuple.Item1))
                        {
                            // A well occupied by another player's monster is passed over; an empty
                            // well or one under an own monster is allowed.
                            if (pair.Key.monster == null || pair.Key.monster.player.Equals(this))
                            {
                                i_monster = tuple.Item1;

                                tile_move = pair.Key;

                                highest_rating = tuple.Item2;
                                highest_is_tile = true;
                            }
                        }
                    }
                }
                foreach (KeyValuePair<Monster, List<Tuple<Monster, Double, Attack>>> pair in monster_target_ratings)
                {
                    foreach (Tuple<Monster, Double, Attack> tuple in pair.Value)
                    {
                        // Targets that died since the tables were built are skipped.
                        if (tuple.Item2 > highest_rating && unassigned_monsters.Contains(tuple.Item1) && !pair.Key.status.dead)
                        {
                            i_monster = tuple.Item1;

                            monster_target = pair.Key;
                            monster_attack = tuple.Item3;

                            highest_rating = tuple.Item2;
                            highest_is_tile = false;
                        }
                    }
                }

                if (highest_rating > 0)
                {
                    if (highest_is_tile)
                    {
                        target_type[i_monster] = "tile";
                        target_tiles[i_monster] = tile_move;

                        target_ratings[i_monster] = highest_rating;
                        // The well leaves the table, so no other monster can claim it until
                        // assign_targets rebuilds the tables.
                        soulwell_target_ratings.Remove(tile_move);
                        unassigned_monsters.Remove(i_monster);
                    }
                    else
                    {
                        target_type[i_monster] = "monster";
                        target_monsters[i_monster] = monster_target;
                        target_attacks[i_monster] = monster_attack;

                        target_ratings[i_monster] = highest_rating;
                        monster_target_counts[monster_target]++;

                        // Once gangup_max monsters pick the same non-commander target, it leaves
                        // the table; a commander stays open to any number of attackers. Example:
                        // with gangup_max 2, the second monster to choose a target removes it.
                        if (monster_target_counts[monster_target] >= ai_dna.gangup_max && !monster_target.commander)
                        {
                            monster_target_ratings.Remove(monster_target);
                        }
                        unassigned_monsters.Remove(i_monster);
                    }
                }
                else
                {
                    // No positive candidate is left, so the first unassigned monster gets "none".
                    // The later passes find nothing either, so the rest get "none" one by one.
                    i_monster = unassigned_monsters[0];
                    target_type[i_monster] = "none";
                    target_ratings[i_monster] = 0;
                    unassigned_monsters.Remove(i_monster);
                }
            }

            if (Game1.DEBUG)
            {
                foreach (Monster monster in monsters)
                {
                    if (target_type[monster] == "tile")
                    {
                        Console.WriteLine(monster.name + "'s Final Target: " + target_ratings[monster] + " " + target_tiles[monster].ToString());
                    }
                    else if (target_type[monster] == "monster")
                    {
                        Console.WriteLine(monster.name + "'s Final Target: " + target_ratings[monster] + " " + target_monsters[monster].name + " " + target_attacks[monster].name);
                    }
                    else if (target_type[monster] == "none")
                    {
                        Console.WriteLine(monster.name + "'s Final Target: " + target_ratings[monster] + " None");
                    }
                }
            }
        }

        /*Find Enemy Moves *****************************************************/
        public void find_enemy_attacks()
        {
            enemy_moves = new Dictionary<Monster, List<Tile>>();
            all_enemy_moves = new List<Tile>();

            enemy_special_moves = new Dictionary<Monster, List<Tile>>();
            all_enemy_special_moves = new List<Tile>();

            all_enemy_targets = new List<Tile>();
            all_enemy_strike_targets = new List<Tile>();
            all_enemy_fire_targets = new List<Tile>();
            midrange_monsters = new List<Monster>();
            midrange_strike_monsters = new List<Monster>();
            midrange_fire_monsters = new List<Monster>();
            distant_monsters = new List<Monster>();
            distant_strike_monsters = new List<Monster>();
            distant_fire_monsters = new List<Monster>();

            enemy_attack_ratings = new Dictionary<Monster, Double>();
            enemy_endattack_ratings = new Dictionary<Monster, Double>();

            tile_enemy_attack_ratings = new Dictionary<Tile, Dictionary<Attack, Tuple<Double, Boolean>>>();
            tile_enemy_endattack_ratings = new Dictionary<Tile, Dictionary<Attack, Double>>();
            tile_auto_attack_ratings = new Dictionary<Tile, List<Attack>>();

            for (Int32 x = 0; x < stage.width; x++)
            {
                for (Int32 y = 0; y < stage.height; y++)
                {
                    Tile tile = stage.board[x, y];
                    tile_enemy_attack_ratings[tile] = new Dictionary<Attack, Tuple<Double, Boolean>>();
                    tile_enemy_endattack_ratings[tile] = new Dictionary<Attack, Double>();
                    tile_auto_attack_ratings[tile] = new List<Attack>();
                }
            }

            foreach (Player player in stage.players)
            {
                foreach (Monster monster in player.monsters)
                {
                    // Start attacks are recorded for every other player's monsters and for own
                    // monsters that can no longer move, on each tile their area covers.
                    if (!player.Equals(this) || !monster.can_move())
                    {
                        /*Friendly Auto Targets*/
                        if (monster.StartAttack != null)
                        {
                            List<Tile> areas = monster.StartAttack.FindAreas(monster.status.tile);
                            foreach (Tile tile in areas)
                            {
                                tile_auto_attack_ratings[tile].Add(monster.StartAttack);
                            }
                        }
                    }
                    // An own monster that can no longer move has its end attack recorded on the
                    // tiles around where it stands.
                    if (player.Equals(this) && !monster.can_move())
                    {
                        /*My Monster already acted. EndAttack will trigger */
                        if (monster.EndAttack != null)
                        {
                            List<Tile> areas = monster.EndAttack.FindAreas(monster.status.tile);
                            foreach (Tile tile in areas)
                            {
                                tile_auto_attack_ratings[tile].Add(monster.EndAttack);
                            }
                        }
                    }

                    // Enemy analysis covers only monsters of non-environment players on another
                    // team. Each enemy starts with its own tile as its only reachable tile, and
                    // with min_enemy_attack_rating as its best rating, which rate_attack then
                    // raises.
                    if (player.player_type != "environment" && player.team != team)
                    {
                        enemy_moves[monster] = new List<Tile>();
                        enemy_moves[monster].Add(monster.status.tile);

                        enemy_special_moves[monster] = new List<Tile>();
                        enemy_special_moves[monster].Add(monster.status.tile);

                        enemy_attack_ratings[monster] = ai_dna.min_enemy_attack_rating;
                        enemy_endattack_ratings[monster] = ai_dna.min_enemy_attack_rating;

                        // For "standard" monsters, every tile the first attack can target joins
                        // both reach lists, without duplicates.
                        if (monster.getAiType() == "standard")
                        {
                            Attack attack = monster.attacks[0];
                            if (attack.is_usable())
                            {
                                List<Tile> target_tiles = attack.find_targets(null, true, false, false);
                                foreach (Tile tile in target_tiles)
                                {
                                    if (!enemy_moves[monster].Contains(tile))
                                    {
                                        enemy_moves[monster].Add(tile);
                                    }
                                    if (!enemy_special_moves[monster].Contains(tile))
                                    {
                                        enemy_special_moves[monster].Add(tile);
                                    }
                                }
                            }
                        }

                        foreach (Attack attack in monster.attacks)
                        {
                            if (attack.is_usable() && attack.action_type == "main")
                            {
                                List<Tile> starting_tiles = enemy_moves[monster];
                                // Personal attacks and those with range or area "all" are rated
                                // only from the current tile; all others are rated from every tile
                                // in the reach list.
                                if (attack.RangeType == "all" || attack.AreaType == "all" || attack.personal)
                                {
                                    starting_tiles = new List<Tile>();
                                    starting_tiles.Add(monster.status.tile);
                                }

                                // In enemy mode, rate_attack records its ratings into
                                // enemy_attack_ratings and the per-tile tables instead of choosing
                                // a move.
                                rate_attack(monster, attack, null, 0, true, monster.status.tile, false, false, starting_tiles);
                            }
                        }

                        // When FindSlow holds, the first attack's targets are added to the special
                        // list only, so they count toward secondary danger.
                        if (monster.ai_type == "standard" && monster.FindSlow())
                        {
                            Attack attack = monster.attacks[0];
                            if (attack.is_usable())
                            {
                                List<Tile> target_tiles = attack.find_targets(null, true, false, false);
                                foreach (Tile tile in target_tiles)
                                {
                                    if (!enemy_special_moves[monster].Contains(tile))
                                    {
                                        enemy_special_moves[monster].Add(tile);
                                    }
                                }
                            }
                        }

                        if (monster.EndAttack != null)
                        {
                            // End attacks are rated from the special reach list, which by now also
                            // holds the landing tiles of movement attacks added by rate_attack.
                            List<Tile> starting_tiles = enemy_special_moves[monster];
                            if (monster.EndAttack.RangeType == "all" || monster.EndAttack.AreaType == "all" || monster.EndAttack.personal)
                            {
                                starting_tiles = new List<Tile>();
                                starting_tiles.Add(monster.status.tile);
                            }

                            rate_attack(monster, monster.EndAttack, null, 0, true, monster.status.tile, false, false, starting_tiles);
                        }
                    }
                }
            }
            // Merges the per-monster reach into deduplicated board-wide lists, which the soul-well
            // checks use.
            foreach (KeyValuePair<Monster, List<Tile>> pair in enemy_moves)
            {
                List<Tile> tiles = pair.Value;
                foreach (Tile tile in tiles)
                {
                    if (!all_enemy_moves.Contains(tile))
                    {
                        all_enemy_moves.Add(tile);
                    }
                }
            }
            foreach (KeyValuePair<Monster, List<Tile>> pair in enemy_special_moves)
            {
                List<Tile> tiles = pair.Value;
                foreach (Tile tile in tiles)
                {
                    if (!all_enemy_special_moves.Contains(tile))
                    {
                        all_enemy_special_moves.Add(tile);
                    }
                }
            }

            // For each own monster, collects the tiles it could end up on. These are its own tile
            // and the first attack's targets, plus, for each usable main attack with newpos, a
            // second first-attack step from each of those tiles.
            foreach (Monster monster in monsters)
            {
                List<Tile> targets = new List<Tile>();
                targets.Add(monster.status.tile);
                if (monster.getAiType() == "standard")
                {
                    Attack auto_attack = monster.attacks[0];
                    List<Tile> new_starting_tiles = new List<Tile>();
                    new_starting_tiles.Add(monster.status.tile);

                    if (auto_attack.is_usable())
                    {
                        List<Tile> target_tiles = auto_attack.find_targets(null, true, false, false);
                        foreach (Tile target in target_tiles)
                        {
                            if (!targets.Contains(target))
                            {
                                targets.Add(target);
                            }
                            if (!new_starting_tiles.Contains(target))
                            {
                                new_starting_tiles.Add(target);
                            }
                        }
                    }

                    foreach (Attack attack in monster.attacks)
                    {
                        if (attack.is_usable() && attack.action_type == "main" && attack.newpos)
                        {
                            foreach (Tile tile in new_starting_tiles)
                            {
                                // This calls auto_attack.find_targets from each start tile, not
                                // the outer attack, so reach is extended by another step of the
                                // first attack.
                                List<Tile> attack_targets = auto_attack.find_targets(tile, true, false, false);
                                foreach (Tile attack_target in attack_targets)
                                {
                                    if (!targets.Contains(attack_target))
                                    {
                                        targets.Add(attack_target);
                                    }
                                }
                            }
                        }
                    }
                }


                Boolean far_away = false;
                Boolean far_away_strike = false;
                Boolean far_away_fire = false;
                Boolean close = false;
                Boolean close_strike = false;
                Boolean close_fire = false;

                // Each candidate tile sets close when it is in the matching enemy target list and
                // far_away otherwise. Example: with tiles A, B and C and only B threatened, both
                // flags are set, so the monster is midrange.
                foreach (Tile target in targets)
                {
                    if (all_enemy_targets.Contains(target))
                    {
                        close = true;
                    }
                    else
                    {
                        far_away = true;
                    }

                    if (all_enemy_strike_targets.Contains(target))
                    {
                        close_strike = true;
                    }
                    else
                    {
                        far_away_strike = true;
                    }

                    if (all_enemy_fire_targets.Contains(target))
                    {
                        close_fire = true;
                    }
                    else
                    {
                        far_away_fire = true;
                    }

                }

                // A monster whose every tile is threatened sets only close, so it joins no list.
                if (far_away && close == true)
                {
                    midrange_monsters.Add(monster);
                }
                else if (far_away && close == false)
                {
                    distant_monsters.Add(monster);
                }

                if (far_away_strike && close_strike == true)
                {
                    midrange_strike_monsters.Add(monster);
                }
                else if (far_away_strike && close_strike == false)
                {
                    distant_strike_monsters.Add(monster);
                }

                if (far_away_fire && close_fire == true)
                {
                    midrange_fire_monsters.Add(monster);
                }
                else if (far_away_fire && close_fire == false)
                {
                    distant_fire_monsters.Add(monster);
                }
            }
        }
        /***********************************************************************/
        public void choose_next_attack()
        {
            Game1.Instance.ai_thinking = true;
            Game1.Instance.ai_finished = false;
            Thread t = new Thread(choose_next_attack_thread);
            t.Start();
        }
        /// <summary>
        /// Picks and queues one monster's next action. When some own monster has not acted, it
        /// refreshes the ratings, repairs invalid goals and scores each waiting monster into
        /// best_mon_*. It keeps the monster whose best has the highest priority, then the highest
        /// rating. It queues select, the chosen steps and act for that monster; if nothing scored
        /// above 0 it queues a default Attack, unless PAUSE_AFTER_ENEMY_TURN is set.
        /// </summary>
        public void choose_next_attack_thread()
        {
            best_attack = new List<Tuple<Attack, Tile>>();
            best_rating = 0;
            best_priority = 0;

            bool any_monster_can_act = false;
            foreach (Monster monster in monsters)
            {
                if (!monster.status.acted)
                {
                    any_monster_can_act = true;
                }
            }

            if (any_monster_can_act)
            {
                GetWinRating();
                // The first pass after start_ai_thread reuses its enemy analysis; later passes
                // rebuild it from the current board.
                if (!first_loop)
                {
                    find_enemy_attacks();
                }
                else
                {
                    first_loop = false;
                }


                List<Monster> invalid_targets = new List<Monster>();
                foreach (Monster monster in monsters)
                {
                    if (!monster.status.acted)
                    {
                        // A goal is invalid when its well now holds this player's monster or its
                        // monster is dead. Only those monsters are reassigned, from what is left
                        // of the candidate tables.
                        if ((target_type[monster] == "tile" && target_tiles[monster].monster != null && target_tiles[monster].monster.player.Equals(this)) ||
                            (target_type[monster] == "monster" && target_monsters[monster].status.dead))
                        {
                            invalid_targets.Add(monster);
                        }
                    }
                }
                if (invalid_targets.Count() > 0)
                {
                    assign_new_target(invalid_targets);
                }

                foreach (Monster mon in monsters)
                {
                    if (!mon.status.acted)
                    {
                        best_mon_attack = new List<Tuple<Attack, Tile>>();
                        best_mon_rating = 0;
                        best_mon_priority = 0;

                        Double target_rating = 0;
                        Dictionary<Tile, Double> tile_map = new Dictionary<Tile, Double>();
                        if (target_type[mon] == "monster")
                        {
                            // With count_tiles true, the map holds distances in tiles rather than
                            // turns, matching the per-tile decay that rate_mon_location applies.
                            tile_map = add_tile_map(mon, "monster", null, target_monsters[mon], target_attacks[mon], true);
                            // Recomputes the goal's current value the same way assign_targets
                            // does, but without the distance decay.
                            target_rating = target_attacks[mon].ExecuteArea(target_monsters[mon].status.tile, null, true, true, true, false, this);
                            target_rating += target_attacks[mon].get_inherent_cost(this, true);
                            target_rating *= random_attack_ratings[target_attacks[mon]];
                        }
                        else if (target_type[mon] == "tile")
                        {
                            Tile target_tile = target_tiles[mon];
                            tile_map = add_tile_map(mon, "tile", target_tile, null, null, true);
                            // A well now controlled by this team keeps target_rating at 0, so it
                            // no longer pulls the monster.
                            if (target_tile.controller == null)
                            {
                                target_rating = ai_dna.neutral_soul_well;
                            }
                            else if (target_tile.controller.team != team)
                            {
                                target_rating = ai_dna.enemy_soul_well;
                            }
                        }

                        if (mon.getAiType() == "standard")
                        {
                            // Plain move: the candidates are the first attack's targets, and the
                            // best one is the tile that most improves the location score over
                            // staying put. Starting min_rating at 0 means only a real improvement
                            // counts.
                            List<Tile> starting_tiles = new List<Tile>();
                            Attack auto_attack = mon.attacks[0];
                            if (auto_attack.is_usable())
                            {
                                starting_tiles = auto_attack.find_targets(null);
                            }

                            Tile main_move = null;
                            Double min_rating = 0;
                            killed_monsters = new List<Monster>();
                            slowed_monsters = new List<Monster>();
                            weakened_monsters = new List<Monster>();
                            shielded_self = false;
                            drenched_self = false;
                            immunized_self = false;

                            foreach (Tile tile in starting_tiles)
                            {
                                Double res = rate_mon_location(mon, tile, tile_map, target_rating) - rate_mon_location(mon, mon.status.tile, tile_map, target_rating);
                                if (res > min_rating)
                                {
                                    min_rating = res;
                                    main_move = tile;
                                }
                            }

                            // A plain move is stored as the first attack with that attack's
                            // priority. It becomes best_mon_attack only when its gain beats what
                            // is already there.
                            if (min_rating > best_mon_rating)
                            {
                                best_mon_rating = min_rating;
                                best_mon_attack = new List<Tuple<Attack, Tile>>();
                                best_mon_attack.Add(Tuple.Create<Attack, Tile>(mon.attacks[0], main_move));
                                best_mon_priority = mon.attacks[0].priority;
                                if (Game1.DEBUG)
                                {
                                    Console.WriteLine("Best (" + best_mon_rating + "): " + mon.name);
                                    foreach (var attack_tuple in best_mon_attack)
                                    {
                                        Console.WriteLine(" - " + attack_tuple.Item1.name + " " + attack_tuple.Item2);
                                    }
                                }
                            }

                            foreach (Attack attack in mon.attacks)
                            {
                                if (attack.is_usable() && attack.action_type == "main")
                                {
                                    // Each usable main attack is tried in two orders. First,
                                    // attack from here and move afterwards, with the move targets
                                    // as final tiles. Second, unless the attack is personal or
                                    // covers everything, move to a target first and attack from
                                    // there.
                                    rate_attack(mon, attack, tile_map, target_rating, false, null, true, false, null, starting_tiles);
                                    if (attack.RangeType != "all" && attack.AreaType != "all" && !attack.personal)
                                    {
                                        rate_attack(mon, attack, tile_map, target_rating, false, null, false, true, starting_tiles, null);
                                    }
                                }
                            }
                        }

                        // Slow monsters rate every usable attack from their current tile only. A
                        // Cure or Dispel main attack is also tried on the monster itself when it
                        // has not moved, is slowed only temporarily and has ai_type "standard". In
                        // that case include_self keeps only its own tile as the target, and the
                        // first attack's targets serve as final moves.
                        if (mon.getAiType() == "slow")
                        {
                            foreach (Attack attack in mon.attacks)
                            {
                                {
                                    if (attack.is_usable())
                                    {
                                        rate_attack(mon, attack, tile_map, target_rating);
                                        if (!mon.status.did_move && attack.action_type == "main")
                                        {
                                            if (attack.Cure || attack.Dispel)
                                            {
                                                if (mon.status.Slow && !mon.status.PermSlow && !mon.status.PermRooted)
                                                {
                                                    if (mon.ai_type == "standard")
                                                    {
                                                        Attack auto_attack = mon.attacks[0];

                                                        List<Tile> starting_tiles = auto_attack.find_targets(null);



                                                        Double min_rating = 0;
                                                        killed_monsters = new List<Monster>();
                                                        slowed_monsters = new List<Monster>();
                                                        weakened_monsters = new List<Monster>();
                                                        immunized_self = false;
                                                        shielded_self = false;
                                                        drenched_self = false;

                                                        foreach (Tile tile in starting_tiles)
                                                        {
                                                            Double res = rate_mon_location(mon, tile, tile_map, target_rating) - rate_mon_location(mon, mon.status.tile, tile_map, target_rating);
                                                            if (res > min_rating)
                                                            {
                                                                min_rating = res;
                                                            }
                                                        }

                                                        rate_attack(mon, attack, tile_map, target_rating, false, null, true, false, null, starting_tiles, true);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                        if (best_mon_rating > 0)
                        {
                            // Priority comes first and rating second. Example: a kill at priority
                            // 10 rated 3 beats a priority 0 plan rated 50.
                            if (best_mon_priority > best_priority || (best_mon_priority == best_priority && best_mon_rating > best_rating))
                            {
                                best_attack = best_mon_attack;
                                best_rating = best_mon_rating;
                                best_priority = best_mon_priority;
                            }
                        }
                    }
                }
            }


            if (best_rating > 0)
            {
                Monster mon = null;
                // The sequence is wrapped in a "select" action before its steps and an "act"
                // action after them. mon ends up as the monster of the last step, and every step
                // belongs to that same monster.
                stage.queue_attack(new Attack(best_attack[0].Item1.monster, "select"), null);
                foreach (Tuple<Attack, Tile> attack_tuple in best_attack)
                {
                    stage.queue_attack(attack_tuple.Item1, attack_tuple.Item2);
                    mon = attack_tuple.Item1.monster;
                }
                stage.queue_attack(new Attack(mon, "act"), null);

            }
            else if (!Game1.PAUSE_AFTER_ENEMY_TURN)
            {
                stage.queue_attack(new Attack(), null);
            }
            if (Game1.DEBUG)
            {
                Console.WriteLine("");
            }

            // These flags change only after everything is queued, so a reader that sees
            // ai_finished finds the result already on the stage.
            Game1.Instance.ai_thinking = false;
            Game1.Instance.ai_finished = true;
        }

        /// <summary>
        /// Scores one attack for one monster. For each possible position, it finds the targets from
        /// there, sums ExecuteArea over each target's area, adds the inherent cost and scales the
        /// total by the attack's random factor. In enemy mode the result updates the enemy tables.
        /// Otherwise, location gains are added and the candidate replaces best_mon_attack when it
        /// beats best_mon_rating. move_first treats possible_moves as tiles stepped to before
        /// attacking, and move_last adds the best final move afterwards.
        /// </summary>
        public void rate_attack(Monster monster, Attack attack, Dictionary<Tile, Double> tile_map = null, Double target_rating = 0,
            Boolean enemy_move = false, Tile start_tile = null, Boolean move_last = false, Boolean move_first = false, List<Tile> possible_moves = null, List<Tile> last_moves = null, Boolean include_self = false)
        {
            Double move_first_rating = 0;
            if (move_first)
            {
                // With move_first, this separate score for the monster's current tile is added
                // later, but only when the attack area from the new tile covers the tile moved to.
                move_first_rating = attack.ExecuteArea(monster.status.tile, null, true, true, false, false, this, true);
            }

            // Without a list, the attack is made from the monster's current tile only.
            if (possible_moves == null)
            {
                possible_moves = new List<Tile>();
                possible_moves.Add(monster.status.tile);
            }

            // Computed once before the loop, since it takes no tile.
            Double attack_inherent_cost = attack.get_inherent_cost(this, false);
            foreach (Tile move in possible_moves)
            {
                List<Tile> starting_tiles = new List<Tile>();
                if (enemy_move)
                {
                    starting_tiles = attack.find_targets(move, true, true);
                }
                else
                {
                    starting_tiles = attack.find_targets(move);
                }
                // With include_self, only the monster's own tile is kept when the attack can
                // target it; otherwise this position is skipped entirely.
                if (include_self)
                {
                    if (starting_tiles.Contains(monster.status.tile))
                    {
                        starting_tiles = new List<Tile>();
                        starting_tiles.Add(monster.status.tile);
                    }
                    else
                    {
                        starting_tiles = new List<Tile>();
                    }
                }

                foreach (Tile start in starting_tiles)
                {
                    // The scratch lists are cleared for each target, so they describe only this
                    // candidate when rate_mon_location reads them.
                    killed_monsters = new List<Monster>();
                    slowed_monsters = new List<Monster>();
                    weakened_monsters = new List<Monster>();
                    immunized_self = false;
                    shielded_self = false;
                    drenched_self = false;

                    List<Tile> target_tiles = new List<Tile>();
                    if (enemy_move)
                    {
                        target_tiles = attack.FindAreas(start, move, true);
                    }
                    else
                    {
                        target_tiles = attack.FindAreas(start, move);
                    }
                    // force_weak is whether the monster is challenged from outside the hit tiles;
                    // it is passed to every ExecuteArea call for this target.
                    Boolean force_weak = monster.ChallengedFromOutside(target_tiles);

                    Double final_result = 0;
                    foreach (Tile tile in target_tiles)
                    {
                        final_result += attack.ExecuteArea(tile, move, true, !move_first, false, enemy_move, this, !enemy_move, false, false, force_weak);
                    }

                    if (!enemy_move)
                    {
                        // Up to 0.01 is subtracted from own candidates to break ties; enemy
                        // ratings stay exact.
                        final_result -= (random.NextDouble() * .01);
                    }

                    if (move_first && target_tiles.Contains(move))
                    {
                        final_result += move_first_rating;
                    }
                    final_result += attack_inherent_cost;
                    final_result *= random_attack_ratings[attack];

                    // Enemy mode keeps the maximum rating per attacker, with normal attacks and
                    // end attacks tracked separately.
                    if (enemy_move)
                    {
                        if (!attack.EndAttack)
                        {
                            if (final_result > enemy_attack_ratings[monster])
                            {
                                enemy_attack_ratings[monster] = final_result;
                            }
                        }
                        else
                        {
                            if (final_result > enemy_endattack_ratings[monster])
                            {
                                enemy_endattack_ratings[monster] = final_result;
                            }
                        }

                        // Tiles a movement attack can land on become special reach tiles for that
                        // enemy.
                        if (attack.movement)
                        {
                            if (!enemy_special_moves[monster].Contains(start))
                            {
                                enemy_special_moves[monster].Add(start);
                            }
                        }

                        // Only aggressive attacks mark tiles as threatened, and each tile keeps
                        // the best rating per attack.
                        if (attack.aggressive)
                        {
                            foreach (Tile tile in target_tiles)
                            {
                                if (attack.EndAttack)
                                {
                                    if (!tile_enemy_endattack_ratings[tile].ContainsKey(attack) || final_result > tile_enemy_endattack_ratings[tile][attack])
                                    {
                                        tile_enemy_endattack_ratings[tile][attack] = final_result;
                                    }
                                    if (!all_enemy_targets.Contains(tile))
                                    {
                                        all_enemy_targets.Add(tile);
                                    }
                                    if (attack.StrikeDamage > 0 && !all_enemy_strike_targets.Contains(tile))
                                    {
                                        all_enemy_strike_targets.Add(tile);
                                    }
                                    if (attack.FireDamage > 0 && !all_enemy_fire_targets.Contains(tile))
                                    {
                                        all_enemy_fire_targets.Add(tile);
                                    }
                                }
                                else
                                {
                                    if (!tile_enemy_attack_ratings[tile].ContainsKey(attack) || final_result > tile_enemy_attack_ratings[tile][attack].Item1)
                                    {
                                        Boolean is_current_tile = false;
                                        // start_tile is the attacker's current tile, so the flag
                                        // records that this best rating came without moving.
                                        if (move == start_tile)
                                        {
                                            is_current_tile = true;
                                        }
                                        tile_enemy_attack_ratings[tile][attack] = Tuple.Create<Double, Boolean>(final_result, is_current_tile);
                                    }
                                    if (!all_enemy_targets.Contains(tile))
                                    {
                                        all_enemy_targets.Add(tile);
                                    }
                                    if (attack.StrikeDamage > 0 && !all_enemy_strike_targets.Contains(tile))
                                    {
                                        all_enemy_strike_targets.Add(tile);
                                    }
                                    if (attack.FireDamage > 0 && !all_enemy_fire_targets.Contains(tile))
                                    {
                                        all_enemy_fire_targets.Add(tile);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Double move_bonus = 0;
                        Tile end_move_tile = null;
                        Double post_move_bonus = 0;
                        // With move_last, the score adds the value of where the monster ends up
                        // after attacking, plus an optional final move with its first attack.
                        if (move_last)
                        {
                            if (attack.newpos)
                            {
                                // The landing tile after the attack is the tile it attacked from,
                                // the target tile for movement attacks, or the tile
                                // find_charge_target returns for charges.
                                Tile moved_tile = move;
                                if (attack.movement)
                                {
                                    moved_tile = start;
                                }

                                if (attack.RangeType == "charge")
                                {
                                    moved_tile = attack.find_charge_target(start, move);
                                }
                                move_bonus = rate_mon_location(monster, moved_tile, tile_map, target_rating) - rate_mon_location(monster, monster.status.tile, tile_map, target_rating);


                                List<Tile> post_attack_targets = new List<Tile>();
                                Attack post_attack = monster.attacks[0];
                                if (post_attack.is_usable())
                                {
                                    post_attack_targets = post_attack.find_targets(moved_tile, false, false, false, killed_monsters);
                                }
                                // Starting from move_bonus makes staying on the landing tile the
                                // default. A final move is added only if some tile scores strictly
                                // better; otherwise end_move_tile stays null.
                                post_move_bonus = move_bonus;
                                foreach (Tile tile in post_attack_targets)
                                {
                                    Double rating = rate_mon_location(monster, tile, tile_map, target_rating) - rate_mon_location(monster, monster.status.tile, tile_map, target_rating);
                                    if (rating > post_move_bonus)
                                    {
                                        post_move_bonus = rating;
                                        end_move_tile = tile;
                                    }
                                }
                                final_result += post_move_bonus;
                            }
                            else
                            {
                                // Attacks without newpos are scored as if the monster stays where
                                // it is. Final moves come from last_moves, or, when the candidate
                                // killed something, are recomputed from the current tile with
                                // killed_monsters passed along. With post_move_bonus at 0, a final
                                // move is kept only if it improves on staying.
                                post_move_bonus = 0;
                                List<Tile> temp_starting_tiles = new List<Tile>(last_moves);
                                if (killed_monsters.Count > 0)
                                {
                                    Attack new_attack = monster.attacks[0];
                                    if (new_attack.is_usable())
                                    {
                                        temp_starting_tiles = new_attack.find_targets(null, false, false, false, killed_monsters);
                                    }
                                }
                                foreach (Tile tile in temp_starting_tiles)
                                {
                                    Double rating = rate_mon_location(monster, tile, tile_map, target_rating) - rate_mon_location(monster, monster.status.tile, tile_map, target_rating);
                                    if (rating > post_move_bonus)
                                    {
                                        post_move_bonus = rating;
                                        end_move_tile = tile;
                                    }
                                }
                                final_result += post_move_bonus;
                            }
                        }
                        else
                        {
                            // Without move_last, a movement attack is credited with the gain of
                            // its landing tile, and a move-first plan with the gain of the tile
                            // moved to.
                            if (attack.movement)
                            {
                                Tile moved_tile = start;

                                if (attack.RangeType == "charge")
                                {
                                    moved_tile = attack.find_charge_target(start, move);
                                }
                                final_result += rate_mon_location(monster, moved_tile, tile_map, target_rating) - rate_mon_location(monster, monster.status.tile, tile_map, target_rating);
                            }
                            else if (move_first)
                            {
                                final_result += rate_mon_location(monster, move, tile_map, target_rating) - rate_mon_location(monster, monster.status.tile, tile_map, target_rating);
                            }
                        }

                        // The comparison is strict, so the first of equal candidates is kept.
                        // best_mon_rating starts at 0 for each monster, so only positive results
                        // are kept.
                        if (final_result > best_mon_rating)
                        {
                            best_mon_rating = final_result;

                            Boolean kills_enemy = false;
                            foreach (Monster killed in killed_monsters)
                            {
                                // Killing any non-environment enemy sets priority 10, which
                                // outranks every ordinary attack priority below 10.
                                if (killed.player.team != team && killed.player.player_type != "environment")
                                {
                                    kills_enemy = true;
                                }
                            }

                            if (kills_enemy)
                            {
                                best_mon_priority = 10;
                            }
                            else
                            {
                                best_mon_priority = attack.priority;
                            }

                            if (move_first)
                            {
                                // Move first: step with the first attack to move, then attack at
                                // start. Otherwise: attack at start, then an optional final step
                                // to end_move_tile.
                                best_mon_attack = new List<Tuple<Attack, Tile>>();
                                best_mon_attack.Add(Tuple.Create<Attack, Tile>(monster.attacks[0], move));
                                best_mon_attack.Add(Tuple.Create<Attack, Tile>(attack, start));
                            }
                            else
                            {
                                best_mon_attack = new List<Tuple<Attack, Tile>>();
                                best_mon_attack.Add(Tuple.Create<Attack, Tile>(attack, start));
                                if (move_last && end_move_tile != null)
                                {
                                    best_mon_attack.Add(Tuple.Create<Attack, Tile>(monster.attacks[0], end_move_tile));
                                }
                            }
                            if (Game1.DEBUG)
                            {
                                Console.WriteLine("Best (" + best_mon_rating + "): " + monster.name);
                                foreach (var attack_tuple in best_mon_attack)
                                {
                                    Console.WriteLine(" - " + attack_tuple.Item1.name + " " + attack_tuple.Item2);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scores standing on tile for monster from this player's view. It adds what the monster's
        /// start and end attacks would do there, closeness to its goal and soul-well capture and
        /// defence value. It subtracts expected damage from automatic and enemy attacks, then adds
        /// the tile's random bonus. Callers compare the result with the score of the monster's
        /// current tile.
        /// </summary>
        public Double rate_mon_location(Monster monster, Tile tile, Dictionary<Tile, Double> tile_map, Double target_rating)
        {
            Double total = 0;
            if (monster.StartAttack != null)
            {
                Double rating = 0;
                List<Tile> target_tiles = monster.StartAttack.FindAreas(tile, tile, true);
                Boolean force_weak = monster.ChallengedFromOutside(target_tiles);
                foreach (Tile target_tile in target_tiles)
                {
                    rating += monster.StartAttack.ExecuteArea(target_tile, tile, true, false, false, false, this, true, false, false, force_weak);
                }
                rating *= random_attack_ratings[monster.StartAttack];

                total += rating;
            }

            if (monster.EndAttack != null)
            {
                Double rating = 0;
                List<Tile> target_tiles = monster.EndAttack.FindAreas(tile, tile, true);
                Boolean force_weak = monster.ChallengedFromOutside(target_tiles);
                foreach (Tile target_tile in target_tiles)
                {
                    rating += monster.EndAttack.ExecuteArea(target_tile, tile, true, false, false, false, this, true, false, false, force_weak);
                }
                rating *= random_attack_ratings[monster.EndAttack];

                total += rating;
            }

            // The goal pull falls off linearly with distance in tiles and never goes below 0.
            // Example: target_rating 5, monster_goal 1, decay 0.1 and 3 tiles give 5 × (1 − 0.3) =
            // 3.5; at 10 or more tiles it is 0. There is no pull once the goal monster is in
            // killed_monsters.
            if (target_type[monster] == "monster" && !killed_monsters.Contains(target_monsters[monster]))
            {
                if (tile_map.ContainsKey(tile))
                {
                    Double tiles_away = tile_map[tile];
                    total += Math.Max(0, target_rating * (ai_dna.monster_goal - ai_dna.monster_goal_decay * tiles_away));
                }
            }
            else if (target_type[monster] == "tile")
            {
                if (tile_map.ContainsKey(tile))
                {
                    Double tiles_away = tile_map[tile];
                    total += Math.Max(0, target_rating * (ai_dna.soul_goal - ai_dna.soul_goal_decay * tiles_away));
                }
            }

            // Standing on a neutral, environment-held or enemy well adds its capture value.
            if (tile.terrain.soul_well)
            {
                if (tile.controller == null)
                {
                    total += ai_dna.neutral_soul_well;
                }
                else if (tile.controller.player_type == "environment")
                {
                    total += ai_dna.neutral_soul_well;
                }
                else if (tile.controller.team != team)
                {
                    total += ai_dna.enemy_soul_well;
                }

                // Adds a defence bonus when enemies could reach this well: the full bonus if an
                // ordinary move reaches it, scaled by soul_defend_secondary if only a special move
                // does. This applies to neutral wells and to wells held by this team.
                if (tile.controller == null)
                {
                    if (all_enemy_moves.Contains(tile))
                    {
                        total += ai_dna.soul_defend_neutral;
                    }
                    else if (all_enemy_special_moves.Contains(tile))
                    {
                        total += ai_dna.soul_defend_neutral * ai_dna.soul_defend_secondary;
                    }
                }
                else if (tile.controller.team == team)
                {
                    if (all_enemy_moves.Contains(tile))
                    {
                        total += ai_dna.soul_defend;
                    }
                    else if (all_enemy_special_moves.Contains(tile))
                    {
                        total += ai_dna.soul_defend * ai_dna.soul_defend_secondary;
                    }
                }
            }


            // The whole threat calculation is skipped when the candidate immunizes the monster.
            if (!immunized_self)
            {
                List<Attack> friendly_auto_ratings = tile_auto_attack_ratings[tile];
                Double friendly_auto_rating = 0;
                foreach (Attack auto_attack in friendly_auto_ratings)
                {
                    Monster attacker = auto_attack.monster;
                    if (!killed_monsters.Contains(attacker))
                    {
                        Boolean valid_friendly_target = false;
                        if (weakened_monsters.Contains(attacker) || attacker.FindChallenged() != monster)
                        {
                            valid_friendly_target = true;
                        }

                        // Each automatic attack is scored against the monster's current tile, with
                        // the candidate's shield and drench effects applied. Ratings from allied
                        // attackers are negated, and attackers killed by the candidate are
                        // ignored.
                        Double auto_target_rating = auto_attack.ExecuteArea(monster.status.tile, null, true, true, false, false, this, false, shielded_self, drenched_self, valid_friendly_target);
                        if (attacker.player.team == team)
                        {
                            auto_target_rating *= -1;
                        }
                        auto_target_rating *= random_attack_ratings[auto_attack];

                        friendly_auto_rating += auto_target_rating;
                    }
                }
                // Capped at the monster's long-term value times hp_value, so the loss can't exceed
                // what the monster is worth.
                friendly_auto_rating = Math.Min(friendly_auto_rating, LongTermValue(monster) * ai_dna.hp_value);
                total -= friendly_auto_rating * ai_dna.avoid_auto_attacks;

                Double total_enemy_damage = 0;
                Dictionary<Attack, Tuple<Double, Boolean>> enemy_ratings = tile_enemy_attack_ratings[tile];
                Dictionary<Monster, Double> enemy_damage = new Dictionary<Monster, Double>();
                foreach (KeyValuePair<Attack, Tuple<Double, Boolean>> rating in enemy_ratings)
                {
                    Attack attack = rating.Key;
                    Double attack_rating = rating.Value.Item1;
                    Monster attacker = attack.monster;
                    if (!killed_monsters.Contains(attacker))
                    {
                        // A slowed attacker still counts for attacks it can make from its current
                        // tile.
                        if (!slowed_monsters.Contains(attacker) || rating.Value.Item2)
                        {
                            Boolean force_weak = false;
                            // force_weak is set when the candidate weakened the attacker, or when
                            // the attacker's FindChallenged result is not this monster.
                            if (weakened_monsters.Contains(attacker) || attacker.FindChallenged() != monster)
                            {
                                force_weak = true;
                            }

                            Double attack_target_rating = attack.ExecuteArea(monster.status.tile, null, true, true, false, false, this, false, shielded_self, drenched_self, force_weak);
                            attack_target_rating *= random_attack_ratings[attack];

                            Double current = enemy_attack_ratings[attacker];

                            // Only the gain over the attacker's best rating elsewhere counts, and
                            // only the largest gain per attacker is summed. Example: a best
                            // elsewhere of 4, a stored rating here of 3 and a value of 2 for
                            // hitting this monster give a gain of 1.
                            Double diff = Math.Max(0, attack_rating + attack_target_rating - current);
                            if (diff > 0)
                            {
                                if (!enemy_damage.ContainsKey(attacker) || diff > enemy_damage[attacker])
                                {
                                    enemy_damage[attacker] = diff;
                                }
                            }
                        }
                    }
                }
                foreach (KeyValuePair<Monster, Double> pair in enemy_damage)
                {
                    total_enemy_damage += pair.Value;
                }

                Dictionary<Attack, Double> endenemy_ratings = tile_enemy_endattack_ratings[tile];
                enemy_damage = new Dictionary<Monster, Double>();
                foreach (KeyValuePair<Attack, Double> rating in endenemy_ratings)
                {
                    Attack attack = rating.Key;
                    Double attack_rating = rating.Value;
                    Monster attacker = attack.monster;
                    if (!killed_monsters.Contains(attacker))
                    {
                        Boolean force_weak = false;
                        if (weakened_monsters.Contains(attacker) || attacker.FindChallenged() != monster)
                        {
                            force_weak = true;
                        }

                        Double attack_target_rating = attack.ExecuteArea(monster.status.tile, null, true, true, false, false, this, false, shielded_self, drenched_self, force_weak);
                        attack_target_rating *= random_attack_ratings[attack];

                        Double current = enemy_endattack_ratings[attacker];

                        Double diff = Math.Max(0, attack_rating + attack_target_rating - current);
                        if (diff > 0)
                        {
                            if (!enemy_damage.ContainsKey(attacker) || diff > enemy_damage[attacker])
                            {
                                enemy_damage[attacker] = diff;
                            }
                        }
                    }
                }
                foreach (KeyValuePair<Monster, Double> pair in enemy_damage)
                {
                    total_enemy_damage += pair.Value;
                }

                // The combined cap is the monster's value times hp_value, minus the
                // automatic-attack loss already counted.
                total_enemy_damage = Math.Min(total_enemy_damage, LongTermValue(monster) * ai_dna.hp_value - friendly_auto_rating);
                total -= total_enemy_damage * ai_dna.avoid_attacks;
            }



            // The random bonus comes last; it stays the same for this tile until start_ai_thread
            // runs again.
            total += random_tile_ratings[tile];

            return total;
        }

        /// <summary>
        /// Builds a distance map toward a goal by breadth-first search over the four neighbours.
        /// For a monster goal, the search starts at minus the attack's reach (9001 for "all") plus
        /// the target's move_rate, so tiles within reach record 0. Environment monsters block
        /// walkers but not fliers. The map holds raw tile counts when count_tiles is set, otherwise
        /// turns: ceil(distance / (move_rate + action_move_rate)). Example: 7 tiles at 2 + 1 per
        /// turn gives 3 turns.
        /// </summary>
        public Dictionary<Tile, Double> add_tile_map(Monster monster, String target_type, Tile target_tile = null, Monster target_monster = null, Attack target_attack = null, Boolean count_tiles = false)
        {
            Dictionary<Tile, Int32> tile_maps = new Dictionary<Tile, Int32>();
            Int32 distance = 0;
            if (target_type == "monster")
            {
                target_tile = target_monster.status.tile;
                Int32 dist = 0;
                if (target_attack.RangeType == "all")
                {
                    dist = 9001;
                }
                else if (target_attack.RangeType == "standard" || target_attack.RangeType == "movement" || target_attack.RangeType == "straight" || target_attack.RangeType == "charge")
                {
                    if (target_attack.UseMoveStat)
                    {
                        dist = target_attack.monster.Move;
                    }
                    else
                    {
                        dist = target_attack.Range;
                    }
                }

                if (target_attack.AreaType == "all")
                {
                    dist = 9001;
                }
                else if (target_attack.AreaType == "standard" || target_attack.RangeType == "line")
                {
                    dist += target_attack.area;
                }

                // Example: Range 3, area 1 and target move_rate 2 start the search at −4 + 2 = −2.
                // The target and the first two rings get 0, and the third ring gets 1.
                distance -= dist;
                distance += target_monster.move_rate;
            }

            List<Tile> old_search = new List<Tile>();
            old_search.Add(target_tile);
            tile_maps[target_tile] = Math.Max(0, distance);
            // Each ring gets the next distance. A tile is added only once, so the first ring that
            // touches it fixes its value.
            while (old_search.Count > 0)
            {
                distance += 1;
                List<Tile> new_search = new List<Tile>();
                foreach (Tile current_tile in old_search)
                {
                    Int32 x = current_tile.x;
                    Int32 y = current_tile.y;
                    add_target_to_tilemap(tile_maps, new_search, distance, monster.flier, x - 1, y);
                    add_target_to_tilemap(tile_maps, new_search, distance, monster.flier, x + 1, y);

                    add_target_to_tilemap(tile_maps, new_search, distance, monster.flier, x, y - 1);
                    add_target_to_tilemap(tile_maps, new_search, distance, monster.flier, x, y + 1);
                }
                old_search = new_search;
            }

            Dictionary<Tile, Double> new_tile_maps = new Dictionary<Tile, Double>();
            foreach (Tile tile in tile_maps.Keys)
            {
                Double tile_distance = tile_maps[tile];
                if (target_type == "monster")
                {
                    // For monster goals, the monster's own move_rate is also taken off, except for
                    // "slow" monsters without PermSlow; the result never goes below 0.
                    if (monster.ai_type != "slow" || monster.status.PermSlow)
                    {
                        tile_distance = Math.Max(0, tile_distance - monster.move_rate);
                    }
                }
                if (count_tiles)
                {
                    new_tile_maps[tile] = tile_distance;
                }
                else
                {
                    Double turns = Math.Ceiling(tile_distance / (monster.move_rate + monster.action_move_rate));
                    new_tile_maps[tile] = turns;
                }

            }

            return new_tile_maps;
        }

        /// <summary>
        /// Adds the neighbour at (x, y) to the map and the next ring if it is on the board and not
        /// yet mapped. While the distance is still negative, the tile is stored as 0 and entered
        /// even if an environment monster stands on it. From distance 0 on, such tiles are entered
        /// only by fliers.
        /// </summary>
        public void add_target_to_tilemap(Dictionary<Tile, Int32> tile_maps, List<Tile> new_search, Int32 distance, Boolean flier, Int32 x, Int32 y)
        {
            if (stage.is_valid(x, y))
            {
                Tile current_tile = stage.board[x, y];
                if (!tile_maps.ContainsKey(current_tile))
                {
                    if (distance < 0)
                    {
                        tile_maps[current_tile] = 0;
                        new_search.Add(current_tile);
                        return;
                    }

                    if (flier || current_tile.monster == null || current_tile.monster.player.player_type != "environment")
                    {
                        tile_maps[current_tile] = distance;
                        new_search.Add(current_tile);
                    }
                }
            }
        }

        /// <summary>
        /// A monster's worth at full health with no statuses. Each DNA element gives Auto + Mobile
        /// × (BaseDmg + Dmg), scaled by AIMult for non-human owners. End-attack elements are
        /// summed, and only the best other element counts. Example: elements worth 7 and 5 plus an
        /// end-attack element worth 2 give 7 + 2 = 9. ai_dna.mons must hold the monster.
        /// </summary>
        public Double OriginalValue(Monster mon)
        {
            List<AiDnaMonster> elements = ai_dna.mons[mon];
            Double highest = 0;
            Double total_end_damage = 0;
            foreach (AiDnaMonster element in elements)
            {
                Double calc_move = element.Mobile;
                Double calc_dmg = element.BaseDmg + element.Dmg;
                Double initial_value = element.Auto + calc_move * calc_dmg;

                if (mon.player.player_type != "human")
                {
                    initial_value *= element.AIMult;
                }

                if (element.EndAttack)
                {
                    total_end_damage += initial_value;
                }
                else if (initial_value > highest)
                {
                    highest = initial_value;
                }
            }
            return highest + total_end_damage;
        }

        /// <summary>
        /// Same formula with lasting statuses applied. PermStunned sets mobility and damage to 0,
        /// leaving only Auto. PermRooted uses Root, and PermSlow lowers mobility to Slow.
        /// PermStrong and PermWeak add and subtract 0.5 on the damage multiplier. Dead monsters are
        /// worth 0. Unless getting_win_rating is set, the value is then adjusted by the win rating
        /// and the monster's random factor.
        /// </summary>
        public Double LongTermValue(Monster mon, Boolean getting_win_rating = false)
        {
            List<AiDnaMonster> elements = ai_dna.mons[mon];
            Double highest = 0;
            Double total_end_damage = 0;
            foreach (AiDnaMonster element in elements)
            {
                Double calc_move = element.Mobile;
                Double calc_dmg = 0;
                if (mon.status.PermStunned)
                {
                    calc_move = 0;
                }
                else
                {
                    if (mon.status.PermRooted)
                    {
                        calc_move = element.Root;
                    }
                    if (mon.status.PermSlow && element.Slow < calc_move)
                    {
                        calc_move = element.Slow;
                    }
                    Double dmg_mult = 1;
                    if (mon.status.PermStrong)
                    {
                        dmg_mult += 0.5;
                    }
                    if (mon.status.PermWeak)
                    {
                        dmg_mult -= 0.5;
                    }
                    calc_dmg = element.BaseDmg + dmg_mult * element.Dmg;
                }

                Double initial_value = element.Auto + calc_move * calc_dmg;

                if (mon.status.dead)
                {
                    initial_value = 0;
                }

                if (mon.player.player_type != "human")
                {
                    initial_value *= element.AIMult;
                }

                // GetWinRating passes true because it is in the middle of computing win_rating,
                // which adjustValueForWinRating reads.
                if (!getting_win_rating)
                {
                    initial_value = adjustValueForWinRating(mon, initial_value);
                    initial_value *= random_monster_ratings[mon];
                }

                if (element.EndAttack)
                {
                    total_end_damage += initial_value;
                }
                else if (initial_value > highest)
                {
                    highest = initial_value;
                }
            }
            return highest + total_end_damage;
        }

        /// <summary>
        /// The monster's value on its next turn, given status. A temporary effect counts when it
        /// was just applied, or when the monster belongs to a player other than
        /// stage.current_player; Strong counts only in the second case. The challenge penalty
        /// applies only when the monster is not weak. include_auto_rating false drops the Auto
        /// term.
        /// </summary>
        public Double NextTurnValue(Monster mon, MonsterStatus status, Boolean include_auto_rating = true)
        {
            List<AiDnaMonster> elements = ai_dna.mons[mon];
            Double highest = 0;
            Double total_end_damage = 0;
            foreach (AiDnaMonster element in elements)
            {
                Double calc_move = element.Mobile;
                Double calc_dmg = 0;
                if (status.PermStunned || (status.Stunned && (status.JustStunned || mon.player != stage.current_player)))
                {
                    calc_move = 0;
                }
                else
                {
                    if (status.PermRooted || (status.Rooted && (status.JustRooted || mon.player != stage.current_player)))
                    {
                        calc_move = element.Root;
                    }
                    if (element.Slow < calc_move)
                    {
                        if (status.PermSlow || (status.Slow && (status.JustSlow || mon.player != stage.current_player)))
                        {
                            calc_move = element.Slow;
                        }
                    }
                    Double dmg_mult = 1;
                    if (status.PermStrong || (status.Strong && mon.player != stage.current_player))
                    {
                        dmg_mult += 0.5;
                    }
                    if (status.PermWeak || (status.Weak && (status.JustWeak || mon.player != stage.current_player)))
                    {
                        dmg_mult -= 0.5;
                    }
                    else if (status.Challenged != null)
                    {
                        if (status.JustChallenged || mon.player != stage.current_player)
                        {
                            dmg_mult -= ai_dna.challenge_penalty;
                        }
                    }
                    calc_dmg = element.BaseDmg + dmg_mult * element.Dmg;
                }
                Double initial_value;
                if (include_auto_rating)
                {
                    initial_value = element.Auto + calc_move * calc_dmg;
                }
                else
                {
                    initial_value = calc_move * calc_dmg;
                }
                if (status.dead)
                {
                    initial_value = 0;
                }

                if (mon.player.player_type != "human")
                {
                    initial_value *= element.AIMult;
                }

                initial_value = adjustValueForWinRating(mon, initial_value);
                initial_value *= random_monster_ratings[mon];

                if (element.EndAttack)
                {
                    total_end_damage += initial_value;
                }
                else if (initial_value > highest)
                {
                    highest = initial_value;
                }
            }
            return highest + total_end_damage;
        }

        /// <summary>
        /// Like NextTurnValue, but every active temporary effect counts, whoever's turn it is.
        /// </summary>
        public Double ThisTurnValue(Monster mon, MonsterStatus status)
        {
            List<AiDnaMonster> elements = ai_dna.mons[mon];
            Double highest = 0;
            Double total_end_damage = 0;
            foreach (AiDnaMonster element in elements)
            {
                Double calc_move = element.Mobile;
                Double calc_dmg = 0;
                if (status.PermStunned || status.Stunned)
                {
                    calc_move = 0;
                }
                else
                {
                    if (status.PermRooted || status.Rooted)
                    {
                        calc_move = element.Root;
                    }
                    if (element.Slow < calc_move)
                    {
                        if (status.PermSlow || status.Slow)
                        {
                            calc_move = element.Slow;
                        }
                    }
                    Double dmg_mult = 1;
                    if (status.PermStrong || status.Strong)
                    {
                        dmg_mult += 0.5;
                    }
                    if (status.PermWeak || status.Weak)
                    {
                        dmg_mult -= 0.5;
                    }
                    else if (status.Challenged != null)
                    {
                        dmg_mult -= ai_dna.challenge_penalty;
                    }
                    calc_dmg = element.BaseDmg + dmg_mult * element.Dmg;
                }
                Double initial_value = element.Auto + calc_move * calc_dmg;

                if (status.dead)
                {
                    initial_value = 0;
                }

                if (mon.player.player_type != "human")
                {
                    initial_value *= element.AIMult;
                }

                initial_value = adjustValueForWinRating(mon, initial_value);
                initial_value *= random_monster_ratings[mon];

                if (element.EndAttack)
                {
                    total_end_damage += initial_value;
                }
                else if (initial_value > highest)
                {
                    highest = initial_value;
                }
            }
            return highest + total_end_damage;
        }


        /// <summary>
        /// Own-team values are divided by the rating and enemy values multiplied by it, so when
        /// behind, own monsters weigh more and enemies less. For a commander, commander_win_rating
        /// replaces the rating whenever that makes the commander worth more. Example: with
        /// win_rating 2 and commander_win_rating 0.5, an own commander is divided by 0.5 (×2)
        /// instead of by 2.
        /// </summary>
        public Double adjustValueForWinRating(Monster mon, Double val)
        {
            Double rating = win_rating;
            if (mon.commander)
            {
                if (mon.player.team == team && commander_win_rating < win_rating)
                {
                    rating = commander_win_rating;
                }
                else if (mon.player.team != team && commander_win_rating > win_rating)
                {
                    rating = commander_win_rating;
                }
            }
            if (mon.player.team == team)
            {
                val /= rating;
            }
            else
            {
                val *= rating;
            }
            return val;
        }

        public void GetWinRating()
        {
            // Both sums start at 0.01, so the ratio is defined even when a side has no monsters.
            Double my_rating = 0.01;
            Double their_rating = 0.01;
            foreach (Player player in stage.players)
            {
                if (player.player_type != "environment")
                {
                    foreach (Monster mon in player.monsters)
                    {
                        Double mon_rating = 1;
                        if (mon.commander)
                        {
                            mon_rating = ai_dna.commander_value;
                        }
                        // Each monster counts 1, or commander_value for a commander. That is
                        // scaled by its lasting-status value over its original value, and by an HP
                        // factor. Example: half HP with near_death_value 0.2 gives 0.5 × 0.8 + 0.2
                        // = 0.6.
                        mon_rating *= LongTermValue(mon, true) / OriginalValue(mon);

                        mon_rating *= ((Double)mon.status.Heart / (Double)mon.MaxHeart) * (1 - ai_dna.near_death_value) + ai_dna.near_death_value;
                        if (team == player.team)
                        {
                            my_rating += mon_rating;
                        }
                        else
                        {
                            their_rating += mon_rating;
                        }
                    }
                }
            }
            // Example: an own total of 3.01 against 1.51 gives about 1.99.
            win_rating = my_rating / their_rating;


            // Commander ratio: the sum of commander HP fractions per side. Unlike the strength
            // sums, these start at 0.
            Double my_commander_hp = 0;
            Double their_commander_hp = 0;
            foreach (Player player in stage.players)
            {
                if (player.player_type != "environment")
                {
                    Monster com = player.commander;
                    if (team == player.team)
                    {
                        my_commander_hp += (Double)com.status.Heart / (Double)com.MaxHeart;
                    }
                    else
                    {
                        their_commander_hp += (Double)com.status.Heart / (Double)com.MaxHeart;
                    }
                }
            }
            commander_win_rating = my_commander_hp / their_commander_hp;
        }
    }
}
