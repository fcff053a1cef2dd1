/*
 * Checks the stage rules directly rather than through clicks. Each test builds a fresh stage with
 * Fresh, places monsters from the game's data on chosen tiles with Place, and then calls the
 * stage's targeting, attack, turn and undo methods itself. Every change to game objects runs
 * inside game.Do, and WaitFor covers results that depend on animations or turn banners finishing.
 * Lost applies one attack to one target and reports the heart lost, so damage can be compared as
 * numbers without animation. Act and EndTurn go through the stage's queue and turn order as a
 * player would.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Monster_Commander.Tests
{
    // The rules behind the jobs, on real stages with monsters and attacks from src/Data
    public class RuleTests
    {
        private readonly TestGame game = TestGame.Get();

        // A new stage (by default two human players, so no computer thread), waited to its first player's turn
        private Stage Fresh(string level_id = "multi_demo")
        {
            // The stage is built straight from its level id, not through the menu's play button,
            // after quitting any stage still open.
            var stage = game.Do(() =>
            {
                if (game.stage != null)
                {
                    game.QuitStage();
                }
                return new Stage(level_id);
            });
            // Waits for the first player's turn to begin fully before a test places monsters or
            // acts.
            game.WaitFor(() => TurnBegun(stage, stage.players[1]));
            return stage;
        }

        // The player's turn banner has passed, its start attacks are done and it may select
        private bool TurnBegun(Stage stage, Player player)
        {
            // The turn transition's private active flag must be false, so the banner and its
            // start-of-turn work are over; the stage must also be idle and allow selection.
            return stage.current_player == player && !MenuTests.Field<bool>(player.turnTransition, "active") && stage.idle && game.Can_Select;
        }

        // Ends the turn as the end turn button does and waits for the other human player's turn
        private void EndTurn(Stage stage)
        {
            // players[0] is the environment, so 3 minus the current number swaps the sides: 1
            // gives 2 and 2 gives 1.
            var next = game.Do(() => stage.players[3 - stage.current_player.number]);
            game.Do(() =>
            {
                stage.deselect_attack();
                stage.deselect();
                stage.end_turn();
            });
            game.WaitFor(() => TurnBegun(stage, next));
        }

        // Queues the attack at the tile and starts it as a click does, then lets it play out
        private void Act(Stage stage, Attack attack, Tile tile)
        {
            game.Do(() =>
            {
                stage.queue_attack(attack, tile);
                stage.start_attack();
            });
            // The wait ends only when the queue is empty and the stage is idle, so nothing queued
            // is still pending or animating.
            game.WaitFor(() => stage.idle && stage.attack_queue.Count == 0);
        }

        // Sets the target's heart, applies the attack to it as start_attack does (without its animation), returns the heart lost
        private int Lost(Attack attack, Monster target, int heart)
        {
            return game.Do(() =>
            {
                target.status.Heart = heart;
                // Nova and personal attacks are executed on the attacker's own tile and every
                // other attack on the target's tile; the second argument is always the attacker's
                // tile.
                var tile = attack.nova || attack.personal ? attack.monster.status.tile : target.status.tile;
                attack.Execute(tile, attack.monster.status.tile);
                // Positive for damage and negative for healing. Example: a heart set to 20 that
                // ends at 14 gives 6; one that ends at 23 gives -3.
                return heart - target.status.Heart;
            });
        }

        // On the game thread: a new monster from the data, standing on the tile for the player
        private static Monster Place(Stage stage, string mon_id, Player player, int x, int y)
        {
            var tile = stage.board[x, y];
            // The monster is given the tile in its constructor and is also written into the tile's
            // monster field here.
            var mon = new Monster(stage, mon_id, player, tile);
            tile.monster = mon;
            return mon;
        }

        // On the game thread: moves a monster to the tile
        internal static void Put(Monster mon, Tile tile)
        {
            // The old tile stops drawing the monster, move_to changes its tile, the new tile draws
            // it, and its sprite is snapped to the new grid position.
            mon.status.tile.draw_monster = null;
            mon.move_to(tile);
            tile.draw_monster = mon;
            mon.SetPositionToGrid(tile.x, tile.y);
        }

        private static Attack Of(Monster mon, Func<Attack, bool> match)
        {
            // First throws if the monster has no matching attack, so a test fails at once when the
            // data lacks the attack it needs.
            return mon.attacks.First(match);
        }

        // The names given for the conditions that hold (the others are null)
        private static string Held(params string[] names)
        {
            // Null entries are dropped, so a monster holding no condition gives the empty string
            // the tests compare against.
            return string.Join(", ", names.Where(n => n != null));
        }

        private static string[] Names(IEnumerable<Tile> tiles)
        {
            // Tiles print as "(x,y)" and are sorted ordinally, so comparisons do not depend on the
            // order the targeting code returns them.
            return tiles.Select(t => t.ToString()).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void Standard_range_reaches_by_distance_and_the_target_type_picks_the_tiles()
        {
            var stage = Fresh();
            var p1 = stage.players[1];
            var majini = game.Do(() => Place(stage, "majini3", p1, 10, 8));      // a rock stands at (9,8)
            var dummy = game.Do(() => Place(stage, "test", p1, 10, 7));
            var trolox = game.Do(() => Place(stage, "trolox2", stage.players[2], 11, 8));

            // The enemy-only attack finds just the trolox; the ally attack finds the majini itself
            // and the dummy.
            var enemy = Of(majini, a => a.target_type == "enemy");
            Assert.Equal(new[] { "(11,8)" }, game.Do(() => Names(enemy.find_targets())));
            var ally = Of(majini, a => a.target_type == "ally");
            Assert.Equal(new[] { "(10,7)", "(10,8)" }, game.Do(() => Names(ally.find_targets())));
            var monster = Of(dummy, a => a.target_type == "monster");
            Assert.Equal(new[] { "(10,7)", "(10,8)" }, game.Do(() => Names(monster.find_targets())));
            // notme_monster leaves out the trolox's own tile, so only the majini remains.
            var not_me = Of(trolox, a => a.target_type == "notme_monster");
            Assert.Equal(new[] { "(10,8)" }, game.Do(() => Names(not_me.find_targets())));

            // any tile within the range's diamond, rocks and empty tiles too; never a hole
            var any = Of(majini, a => a.target_type == "any" && a.Range > 0);
            var tiles = game.Do(() => any.find_targets());
            // A diamond of range R holds 2R(R+1)+1 tiles: for R = 2, 1 + 4 + 8 = 13. The count
            // must match exactly, so no tile of the diamond around (10,8) may be missing.
            Assert.Equal(2 * any.Range * (any.Range + 1) + 1, tiles.Count);
            Assert.All(tiles, t => Assert.True(Math.Abs(t.x - 10) + Math.Abs(t.y - 8) <= any.Range));
            // find_targets can be asked from another tile; from the corner tile (0,6) some targets
            // must remain, and none may be a hole.
            var corner = game.Do(() => any.find_targets(stage.board[0, 6]));
            Assert.NotEmpty(corner);
            Assert.DoesNotContain(corner, t => t.terrain.hole);
        }

        [Fact]
        public void A_walk_passes_allies_but_not_enemies_and_ends_on_an_empty_tile()
        {
            var stage = Fresh();
            var p1 = stage.players[1];
            var p2 = stage.players[2];
            // an ally on one side of the walker, enemies on the other three
            var walker = game.Do(() => Place(stage, "test", p1, 10, 6));
            game.Do(() => Place(stage, "test", p1, 10, 7));
            game.Do(() => Place(stage, "test", p2, 9, 6));
            game.Do(() => Place(stage, "test", p2, 11, 6));
            game.Do(() => Place(stage, "test", p2, 10, 5));
            var walk = Of(walker, a => a.RangeType == "movement");
            // With a range of 3 and every side but one blocked, the only way out goes through the
            // ally at (10,7). That reaches (10,8), (9,7) and (11,7), while tiles past the three
            // enemies would need more than 3 steps around them.
            Assert.Equal(3, walk.GetRange());

            var tiles = game.Do(() => walk.find_targets());
            // A walk may pass the ally, but every tile it ends on must be empty.
            Assert.All(tiles, t => Assert.Null(t.monster));
            var names = Names(tiles);
            Assert.Contains("(10,8)", names);
            Assert.Contains("(9,7)", names);
            Assert.Contains("(11,7)", names);
            foreach (var behind_enemies in new[] { "(10,4)", "(9,5)", "(11,5)", "(8,6)", "(12,6)" })
            {
                Assert.DoesNotContain(behind_enemies, names);
            }

            // Moved to the corner at (0,6), the walk still has targets and offers no hole.
            game.Do(() => Put(walker, stage.board[0, 6]));
            var corner = game.Do(() => walk.find_targets());
            Assert.NotEmpty(corner);
            Assert.DoesNotContain(corner, t => t.terrain.hole);
        }

        [Fact]
        public void Straight_and_charge_attacks_stop_at_the_first_monster_and_line_attacks_start_beside_the_attacker()
        {
            var stage = Fresh();
            var p1 = stage.players[1];
            var p2 = stage.players[2];
            var yamodo = game.Do(() => Place(stage, "demo_yamodo", p1, 10, 6));
            var straight = Of(yamodo, a => a.RangeType == "straight");
            // east: enemies 2 and 3 tiles off; west: one just out of range; north: an ally, an enemy behind it
            var near = game.Do(() => Place(stage, "test", p2, 12, 6));
            game.Do(() => Place(stage, "test", p2, 13, 6));
            // One column beyond the straight attack's range, west of the yamodo: with range 3 it
            // stands at x = 6, four tiles away, so it is not a target.
            game.Do(() => Place(stage, "test", p2, 10 - straight.Range - 1, 6));
            game.Do(() => Place(stage, "test", p1, 10, 4));
            game.Do(() => Place(stage, "test", p2, 10, 3));
            // The ally at (10,4) is a target because it is the first monster to the north; the
            // enemy behind it at (10,3) and the second eastern enemy at (13,6) are not.
            Assert.Equal(new[] { "(10,4)", "(12,6)" }, game.Do(() => Names(straight.find_targets())));

            // a charge needs an enemy with a free tile before it, and lands on that tile
            game.Do(() => Put(yamodo, stage.board[10, 12]));
            var boltrush = game.Do(() => Place(stage, "demo_boltrush", p1, 10, 6));
            var charge = Of(boltrush, a => a.RangeType == "charge");
            // Only the near enemy at (12,6) has a free tile, (11,6), between it and the charger.
            Assert.Equal(new[] { "(12,6)" }, game.Do(() => Names(charge.find_targets())));
            Act(stage, charge, stage.board[12, 6]);
            // The charger ends on the tile before its target, and the target loses heart.
            Assert.Equal("(11,6)", game.Do(() => boltrush.status.tile.ToString()));
            Assert.True(game.Do(() => near.status.Heart) < near.MaxHeart);

            // a line starts on a tile beside the attacker and runs on for its area, over the board only
            var ramport = game.Do(() => Place(stage, "demo_ramport", p1, 0, 6));
            var line = Of(ramport, a => a.RangeType == "line");
            // From (0,6) a line may start on the three neighbours that lie on the board; there is
            // no tile at x = -1.
            Assert.Equal(new[] { "(0,5)", "(0,7)", "(1,6)" }, game.Do(() => Names(line.find_targets())));
            // A line started at (1,6) runs east along row 6 for line.area tiles: with area 3 that
            // is (1,6), (2,6) and (3,6).
            var run = Names(Enumerable.Range(1, line.area).Select(i => stage.board[i, 6]));
            Assert.Equal(run, game.Do(() => Names(line.FindAreas(stage.board[1, 6]))));
            // Started north at (0,5), the area is that tile alone.
            Assert.Equal(new[] { "(0,5)" }, game.Do(() => Names(line.FindAreas(stage.board[0, 5]))));
        }

        [Fact]
        public void Whole_board_nova_and_personal_attacks_choose_their_tiles()
        {
            var stage = Fresh();
            var p1 = stage.players[1];
            var p2 = stage.players[2];
            // beside the trolox an ally and an enemy, a second enemy 3 tiles off
            var trolox = game.Do(() => Place(stage, "trolox2", p1, 10, 6));
            var ally = game.Do(() => Place(stage, "test", p1, 10, 7));
            var near = game.Do(() => Place(stage, "test", p2, 11, 6));
            var far = game.Do(() => Place(stage, "test", p2, 10, 9));
            var glumnal = game.Do(() => Place(stage, "glumnal3", p1, 10, 12));
            var boltrush = game.Do(() => Place(stage, "boltrush3", p1, 13, 5));
            var yamodo = game.Do(() => Place(stage, "demo_yamodo", p1, 12, 8));     // a rock stands at (13,8)
            // The tiles of every second-side monster on the stage, sorted for comparison.
            var enemies = game.Do(() => Names(p2.monsters.Select(m => m.status.tile)));

            var all_range = Of(glumnal, a => a.RangeType == "all");
            // An all-range attack targets exactly the enemy monsters' tiles, wherever they stand.
            Assert.Equal(enemies, game.Do(() => Names(all_range.find_targets())));
            var all_area = Of(boltrush, a => a.AreaType == "all");
            Assert.True(all_area.nova);
            // An all-area attack is a nova, and its area covers the same enemy tiles.
            Assert.Equal(enemies, game.Do(() => Names(all_area.FindAreas(boltrush.status.tile))));

            var nova = Of(trolox, a => a.nova && a.Challenge);
            // The challenging nova targets only the trolox's own tile, and its area holds only the
            // adjacent enemy; the adjacent ally and the enemy three tiles off are left out.
            Assert.Equal(new[] { "(10,6)" }, game.Do(() => Names(nova.find_targets())));
            Assert.Equal(new[] { "(11,6)" }, game.Do(() => Names(nova.FindAreas(trolox.status.tile))));
            game.Do(() => nova.Execute(trolox.status.tile, trolox.status.tile));
            // Executing it marks the near enemy, and only that monster, as challenged by the
            // trolox.
            Assert.Same(trolox, game.Do(() => near.status.Challenged));
            Assert.Null(game.Do(() => ally.status.Challenged));
            Assert.Null(game.Do(() => far.status.Challenged));

            var around = Of(yamodo, a => a.affected_type == "notme");
            // The notme area covers the four neighbours of (12,8), the rock tile included, and not
            // the yamodo's own tile.
            Assert.Equal(new[] { "(11,8)", "(12,7)", "(12,9)", "(13,8)" }, game.Do(() => Names(around.FindAreas(yamodo.status.tile))));

            var personal = Of(trolox, a => a.personal);
            // A personal attack is not a nova, yet both its target and its area are the attacker's
            // own tile.
            Assert.False(personal.nova);
            Assert.Equal(new[] { "(10,6)" }, game.Do(() => Names(personal.find_targets())));
            Assert.Equal(new[] { "(10,6)" }, game.Do(() => Names(personal.FindAreas(trolox.status.tile))));
        }

        [Fact]
        public void An_attack_is_usable_with_its_action_unused_enough_soul_and_no_slow_after_acting()
        {
            var stage = Fresh();
            var dummy = game.Do(() => Place(stage, "test", stage.players[1], 10, 6));
            var valorge = game.Do(() => Place(stage, "valorge3", stage.players[1], 10, 8));
            // Each attack is picked from the dummy's data by its action kind and soul needs; the
            // valorge supplies one whose soul_required is higher than its soul_cost.
            var main = Of(dummy, a => a.action_type == "main" && a.soul_required == 0);
            var move = Of(dummy, a => a.action_type == "move");
            var minor = Of(dummy, a => a.action_type == "minor");
            var free = Of(dummy, a => a.action_type == "free" && a.soul_required > 0);
            var exact = Of(dummy, a => a.soul_exactly_required >= 0);
            var required = Of(valorge, a => a.soul_required > a.soul_cost);
            Func<Attack, bool> usable = a => game.Do(() => a.is_usable());

            // One soul below the free attack's requirement: the soulless main attack stays usable
            // and the free one does not.
            game.Do(() => dummy.status.Soul = free.soul_required - 1);
            Assert.True(usable(main));
            Assert.False(usable(free));
            // At exactly the required amount both the exact and the free attack are usable; one
            // soul more makes the exact attack unusable, so that rule asks for equality, not a
            // minimum.
            game.Do(() => dummy.status.Soul = exact.soul_exactly_required);
            Assert.True(usable(exact));
            Assert.True(usable(free));
            game.Do(() => dummy.status.Soul = exact.soul_exactly_required + 1);
            Assert.False(usable(exact));
            // The valorge's attack needs soul_required on hand even though it costs less: one
            // below fails, exactly that amount passes.
            game.Do(() => valorge.status.Soul = required.soul_required - 1);
            Assert.False(usable(required));
            game.Do(() => valorge.status.Soul = required.soul_required);
            Assert.True(usable(required));

            // each action once a turn; a free attack needs none
            game.Do(() => dummy.status.did_main = true);
            Assert.False(usable(main));
            Assert.True(usable(move));
            Assert.True(usable(minor));
            game.Do(() => dummy.status.did_minor = true);
            Assert.False(usable(minor));
            Assert.True(usable(free));

            // slowed, one action is all, free attacks included
            game.Do(() => dummy.status.Slow = true);
            Assert.False(usable(move));
            Assert.False(usable(free));
            // With both spent actions cleared the main attack is usable again while still slowed,
            // and death then blocks it.
            game.Do(() => dummy.status.did_main = dummy.status.did_minor = false);
            Assert.True(usable(main));
            game.Do(() => dummy.status.dead = true);
            Assert.False(usable(main));
        }

        [Fact]
        public void Each_damage_type_meets_its_own_defense_and_healing_stops_at_full_heart()
        {
            var stage = Fresh();
            var p1 = stage.players[1];
            var p2 = stage.players[2];
            var target = game.Do(() => Place(stage, "glumnal3", p2, 10, 6));
            var valorge = game.Do(() => Place(stage, "valorge3", p1, 9, 6));
            var majini = game.Do(() => Place(stage, "majini3", p1, 10, 4));
            var dummy = game.Do(() => Place(stage, "test", p1, 10, 8));
            var brakalope = game.Do(() => Place(stage, "brakalope3", p1, 11, 6));
            var glumnal = game.Do(() => Place(stage, "glumnal3", p1, 12, 6));
            var pora = game.Do(() => Place(stage, "demo_pora", p1, 9, 7));
            // Each Lost call first resets the target's heart, so each result comes from one attack
            // alone.
            int max = target.MaxHeart;

            var strike = Of(valorge, a => a.StrikeDamage > 0);
            Assert.Equal(strike.StrikeDamage - target.StrikeDefense, Lost(strike, target, max));
            var fire = Of(majini, a => a.FireDamage > 0);
            Assert.Equal(fire.FireDamage - target.FireDefense, Lost(fire, target, max));
            var ice = Of(majini, a => a.IceDamage > 0);
            // Ice damage is clamped at zero here, so a defense higher than the damage heals
            // nothing.
            Assert.Equal(Math.Max(0, ice.IceDamage - target.IceDefense), Lost(ice, target, max));
            var acid = Of(dummy, a => a.AcidDamage > 0);
            // Acid and lightning damage ignore the target's defenses.
            Assert.Equal(acid.AcidDamage, Lost(acid, target, max));
            var lightning = Of(dummy, a => a.LightningDamage > 0);
            Assert.Equal(lightning.LightningDamage, Lost(lightning, target, max));
            var multi = Of(brakalope, a => a.Multihit > 1);
            // Each hit of a multihit attack meets strike defense on its own. Example: 3 hits of 5
            // strike against 2 defense lose 3 × 3 = 9.
            Assert.Equal(multi.Multihit * (multi.StrikeDamage - target.StrikeDefense), Lost(multi, target, max));
            var knell = Of(glumnal, a => a.DeathKnell);
            // The death knell is tried from 7 below full heart, and the target loses 7 less its
            // ice defense.
            Assert.Equal(7 - target.IceDefense, Lost(knell, target, max - 7));

            // lightning heals a monster with lightning heal; no healing goes past full heart
            game.Do(() => target.status.LightningHeal = p2);
            // From 8 below full the target regains the whole lightning damage, so the value is
            // negative.
            Assert.Equal(-lightning.LightningDamage, Lost(lightning, target, max - 8));
            // From 2 below full it regains only 2, since healing stops at full heart.
            Assert.Equal(-2, Lost(lightning, target, max - 2));
            var heal = Of(pora, a => a.Healing > 0);
            // The heal is tried on the valorge from 8 below full and restores exactly its Healing
            // value.
            Assert.Equal(-heal.Healing, Lost(heal, valorge, valorge.MaxHeart - 8));
        }

        [Fact]
        public void Shield_drench_weakness_challenge_and_immunity_change_what_an_attack_does()
        {
            var stage = Fresh();
            var p2 = stage.players[2];
            var target = game.Do(() => Place(stage, "glumnal3", p2, 10, 6));
            var elsewhere = game.Do(() => Place(stage, "test", p2, 10, 12));
            var valorge = game.Do(() => Place(stage, "valorge3", stage.players[1], 9, 6));
            var majini = game.Do(() => Place(stage, "majini3", stage.players[1], 10, 4));
            // The valorge's attack with the largest StrikeDamage.
            var strike = valorge.attacks.OrderByDescending(a => a.StrikeDamage).First();
            var fire = Of(majini, a => a.FireDamage > 0);
            int max = target.MaxHeart;
            int full = strike.StrikeDamage - target.StrikeDefense;
            // Halving uses integer division before defense: with 9 strike and 2 defense, full = 7
            // and half = 9 / 2 - 2 = 2.
            int half = strike.StrikeDamage / 2 - target.StrikeDefense;

            // shielded: +6 strike defense; drenched: +6 fire defense
            game.Do(() =>
            {
                target.status.Shielded = p2;
                target.status.JustShielded = true;
            });
            Assert.Equal(Math.Max(0, full - 6), Lost(strike, target, max));
            // The shield raises only strike defense, so fire still deals its usual damage.
            Assert.Equal(fire.FireDamage - target.FireDefense, Lost(fire, target, max));
            game.Do(() =>
            {
                target.status.Shielded = null;
                target.status.Drenched = p2;
                target.status.JustDrenched = true;
            });
            Assert.Equal(Math.Max(0, fire.FireDamage - target.FireDefense - 6), Lost(fire, target, max));
            // With the shield gone and the drench on, the strike is back to full damage.
            Assert.Equal(full, Lost(strike, target, max));

            // a weak attacker deals half, and so does one challenged by a monster its attack leaves out
            game.Do(() => valorge.status.Weak = true);
            Assert.Equal(half, Lost(strike, target, max));
            game.Do(() =>
            {
                valorge.status.Weak = false;
                valorge.status.Challenged = elsewhere;
            });
            Assert.Equal(half, Lost(strike, target, max));
            game.Do(() => valorge.status.Challenged = target);
            // Challenged by the very monster it attacks, the valorge deals full damage again.
            Assert.Equal(full, Lost(strike, target, max));

            // an immune monster takes neither harm nor conditions from the other side
            game.Do(() =>
            {
                target.status.Immune = p2;
                target.status.JustImmune = true;
            });
            Assert.Equal(0, Lost(strike, target, max));
            // The weakening attack is applied, and the immune target must still not be weak.
            Lost(Of(majini, a => a.Weak), target, max);
            Assert.False(game.Do(() => target.status.Weak));
        }

        [Fact]
        public void Cure_lifts_passing_harm_from_allies_and_dispel_lifts_every_condition_from_all()
        {
            var stage = Fresh();
            var p1 = stage.players[1];
            var p2 = stage.players[2];
            var pora = game.Do(() => Place(stage, "demo_pora", p1, 10, 6));
            var ally = game.Do(() => Place(stage, "test", p1, 10, 7));
            var enemy = game.Do(() => Place(stage, "test", p2, 11, 6));
            var majini = game.Do(() => Place(stage, "majini3", p1, 10, 4));
            // Lists the conditions a monster still holds, in a fixed order, so they can be
            // compared as one string.
            Func<Monster, string> held = m => game.Do(() => Held(m.status.Weak ? "weak" : null, m.status.Breached != null ? "breached" : null,
                m.status.Poisoned ? "poisoned" : null, m.status.PermSlow ? "slow for good" : null, m.status.Shielded != null ? "shielded" : null));
            game.Do(() =>
            {
                foreach (var mon in new[] { ally, enemy })
                {
                    // Both monsters get all five conditions; each keeps its own side as the
                    // shielder.
                    mon.status.Weak = mon.status.Poisoned = mon.status.PermSlow = true;
                    mon.status.Breached = p2;
                    mon.status.Shielded = mon.player;
                }
            });

            // Cure on the ally removes only weakness and breach; poison, lasting slow and shield
            // stay, and the enemy keeps all five.
            Lost(Of(pora, a => a.Cure), ally, ally.MaxHeart);
            Assert.Equal("poisoned, slow for good, shielded", held(ally));
            Assert.Equal("weak, breached, poisoned, slow for good, shielded", held(enemy));

            // The dispel, executed against the pora, reaches both monsters and clears all five
            // conditions from each.
            Lost(Of(majini, a => a.Dispel), pora, pora.MaxHeart);
            Assert.Equal("", held(ally));
            Assert.Equal("", held(enemy));
        }

        [Fact]
        public void Conditions_wear_off_at_the_ends_and_starts_of_turns_the_rules_set()
        {
            var stage = Fresh();
            var p1 = stage.players[1];
            var p2 = stage.players[2];
            var yamodo = game.Do(() => Place(stage, "demo_yamodo", p1, 10, 6));
            var ally = game.Do(() => Place(stage, "test", p1, 10, 7));
            var enemy = game.Do(() => Place(stage, "test", p2, 11, 6));
            var ramport = game.Do(() => Place(stage, "demo_ramport", p1, 12, 6));
            var valorge = game.Do(() => Place(stage, "valorge3", p1, 10, 10));
            Func<string> held = () => game.Do(() => Held(ally.status.Stunned ? "ally stunned" : null, enemy.status.Stunned ? "enemy stunned" : null,
                enemy.status.Breached == p1 ? "enemy breached" : null, valorge.status.Shielded == p1 ? "valorge shielded" : null,
                valorge.status.Strong ? "valorge strong" : null));

            game.Do(() =>
            {
                // The stun is executed from the yamodo's own tile and lands on both of its
                // neighbours, ally and enemy alike.
                Of(yamodo, a => a.Stun).Execute(yamodo.status.tile, yamodo.status.tile);
                Of(ramport, a => a.Breach).Execute(enemy.status.tile, ramport.status.tile);
                Of(valorge, a => a.Shield).Execute(valorge.status.tile, valorge.status.tile);
                Of(valorge, a => a.Strong).Execute(valorge.status.tile, valorge.status.tile);
            });
            Assert.Equal("ally stunned, enemy stunned, enemy breached, valorge shielded, valorge strong", held());
            // "just" marks what a side laid on its own monsters, or its lasting buffs, this turn
            Assert.True(game.Do(() => ally.status.JustStunned && !enemy.status.JustStunned && valorge.status.JustShielded));
            // the computer's forecast agrees: the breach holds until the breaching side's turn comes back
            Assert.Same(p1, game.Do(() => { var next = new MonsterStatus(enemy.status); next.AdvanceTurns(p2); return next.Breached; }));

            // After the first side's turn ends, only the strong buff is gone.
            EndTurn(stage);
            Assert.Equal("ally stunned, enemy stunned, enemy breached, valorge shielded", held());
            // After the second side's turn ends, the enemy's stun and breach have worn off.
            EndTurn(stage);
            Assert.Equal("ally stunned, valorge shielded", held());
            // After the first side's next turn ends, the ally's stun and the shield are gone too.
            EndTurn(stage);
            Assert.Equal("", held());
        }

        [Fact]
        public void The_end_of_a_turn_takes_soul_wells_and_runs_end_attacks_and_the_wells_feed_the_next_start()
        {
            var stage = Fresh();
            var p1 = stage.players[1];
            var p2 = stage.players[2];
            game.Do(() => Place(stage, "test", p1, 11, 8));
            game.Do(() => Place(stage, "test", p2, 8, 5));
            var pora = game.Do(() => Place(stage, "demo_pora", p1, 10, 6));
            var enemy = game.Do(() => Place(stage, "test", p2, 11, 6));
            var ally = game.Do(() => Place(stage, "test", p1, 9, 6));
            var commander = p1.commander;
            int soul = game.Do(() => commander.status.Soul);

            EndTurn(stage);
            // Ending the first side's turn gives it control of the tile under its monster; the
            // second side's tile stays uncontrolled until that side's own turn ends.
            Assert.Same(p1, game.Do(() => stage.board[11, 8].controller));
            Assert.Null(game.Do(() => stage.board[8, 5].controller));
            // The pora's end attack hit the adjacent enemy for its acid damage and poisoned it,
            // while the adjacent ally was left untouched.
            Assert.Equal(enemy.MaxHeart - pora.EndAttack.AcidDamage, game.Do(() => enemy.status.Heart));
            Assert.True(game.Do(() => enemy.status.Poisoned));
            Assert.Equal(ally.MaxHeart, game.Do(() => ally.status.Heart));
            Assert.False(game.Do(() => ally.status.Poisoned));

            EndTurn(stage);
            Assert.Same(p2, game.Do(() => stage.board[8, 5].controller));
            int wells = game.Do(() => stage.board.Cast<Tile>().Count(t => t.terrain.soul_well && t.controller == p1));
            // The first side must control exactly one soul well after both turns.
            Assert.Equal(1, wells);
            var start = commander.StartAttack;
            // The commander's soul grows by its start attack's gain plus the per-well gain times
            // the wells held: with a gain of 2, a well gain of 1 and one well, 10 becomes 13.
            Assert.Equal(soul + start.soul_gain + start.soul_well_gain * wells, game.Do(() => commander.status.Soul));
        }

        [Fact]
        public void Undo_brings_back_statuses_positions_and_a_monster_that_died()
        {
            var stage = Fresh();
            var p1 = stage.players[1];
            var p2 = stage.players[2];
            // A fresh stage starts with nothing to undo.
            Assert.Equal(0, game.Do(() => stage.UndoList.Count));
            var skillery = game.Do(() => Place(stage, "demo_skillery", p1, 10, 6));
            var victim = game.Do(() => Place(stage, "test", p2, 12, 4));
            var bystander = game.Do(() => Place(stage, "test", p2, 13, 4));
            // Heart 1 lets the scorch kill the victim, while the bystander beside it is only hurt
            // and scorched.
            game.Do(() => victim.status.Heart = 1);

            Act(stage, Of(skillery, a => a.action_type == "move"), stage.board[10, 4]);
            Act(stage, Of(skillery, a => a.area > 0 && a.Scorch), stage.board[12, 4]);
            // The dead victim has left its tile and its side's monster list.
            Assert.True(game.Do(() => victim.status.dead && stage.board[12, 4].monster == null && !p2.monsters.Contains(victim)));
            Assert.True(game.Do(() => bystander.status.Heart < bystander.MaxHeart && bystander.status.Scorched == p1));

            // The first undo reverses only the scorch: the victim returns with heart 1 to its tile
            // and side, the bystander is whole and unscorched, and the skillery is back to having
            // moved but not attacked.
            game.Do(() => stage.undo());
            Assert.True(game.Do(() => !victim.status.dead && victim.status.Heart == 1 && victim.Visible));
            Assert.True(game.Do(() => stage.board[12, 4].monster == victim && p2.monsters.Contains(victim)));
            Assert.True(game.Do(() => bystander.status.Heart == bystander.MaxHeart && bystander.status.Scorched == null));
            Assert.True(game.Do(() => stage.board[10, 4].monster == skillery && skillery.status.did_move && !skillery.status.did_main));

            // The second undo reverses the move.
            game.Do(() => stage.undo());
            Assert.True(game.Do(() => stage.board[10, 6].monster == skillery && skillery.status.tile == stage.board[10, 6]));
            Assert.True(game.Do(() => stage.board[10, 4].monster == null && !skillery.status.did_move));
        }

        [Fact]
        public void A_dead_monster_leaves_the_board_and_the_side_whose_commander_dies_loses()
        {
            var stage = Fresh();
            var p1 = stage.players[1];
            var p2 = stage.players[2];
            var valorge = game.Do(() => Place(stage, "valorge3", p1, 10, 6));
            var victim = game.Do(() => Place(stage, "test", p2, 11, 6));
            game.Do(() => victim.status.Heart = 1);

            // Read in the same game.Do as start_attack, the dead victim is already off the board
            // and out of its side's list, and is held in dead_monsters.
            Assert.True(game.Do(() =>
            {
                stage.queue_attack(Of(valorge, a => a.StrikeDamage > 0), victim.status.tile);
                stage.start_attack();
                return victim.status.dead && stage.board[11, 6].monster == null && !p2.monsters.Contains(victim) && stage.dead_monsters.Contains(victim);
            }));
            game.WaitFor(() => stage.idle);
            // Once the stage is idle, dead_monsters is empty, and the death of a plain monster
            // opens no popup.
            Assert.Empty(game.Do(() => stage.dead_monsters));
            Assert.Empty(game.Do(() => MenuTests.Field<List<Popup>>(game, "popups")));

            // the first player's own commander falls to its side's stomp
            var commander = p1.commander;
            var tile = game.Do(() => commander.status.tile);
            var yamodo = game.Do(() => Place(stage, "demo_yamodo", p1, tile.x + 1, tile.y));
            game.Do(() => commander.status.Heart = 1);
            game.Do(() =>
            {
                // The yamodo's nova is aimed at its own tile, which lies beside the commander that
                // has 1 heart.
                stage.queue_attack(Of(yamodo, a => a.nova), yamodo.status.tile);
                stage.start_attack();
            });
            game.WaitFor(() => MenuTests.Field<List<Popup>>(game, "popups").OfType<EndGameDialog>().Any());
            var dialog = game.Do(() => MenuTests.Field<List<Popup>>(game, "popups").OfType<EndGameDialog>().Single());
            Assert.Equal("We need to retreat!", game.Do(() => MenuTests.Field<string>(dialog, "text")));
            // Clicking the dialog closes the stage.
            game.Do(() => dialog.LeftClick());
            Assert.Null(game.Do(() => game.stage));
        }

        [Fact]
        public void The_computer_queues_only_usable_attacks_on_legal_targets_and_ends_its_turn()
        {
            var stage = Fresh("single_demo");
            var human = stage.players[1];
            var computer = stage.players[2];
            // Ends the human turn as EndTurn does, but then waits only for the computer's turn to
            // begin.
            game.Do(() =>
            {
                stage.deselect_attack();
                stage.deselect();
                stage.end_turn();
            });
            game.WaitFor(() => stage.current_player == computer);

            // each queued attack is checked when it comes to the head of the queue, just before it runs
            var checked_attacks = new List<string>();
            var wrong = new List<string>();
            // The queue head examined last, so each queued entry is checked once even though the
            // loop polls many times.
            object last = null;
            for (int frame = 0; !game.Do(() =>
            {
                if (!game.ai_thinking && stage.attack_queue.Count > 0 && !ReferenceEquals(stage.attack_queue.Peek(), last))
                {
                    var next = stage.attack_queue.Peek();
                    last = next;
                    var attack = next.Item1;
                    // Entries without an id, and start and end attacks, are skipped; only the
                    // computer's chosen attacks are checked.
                    if (attack.id != null && !attack.StartAttack && !attack.EndAttack)
                    {
                        checked_attacks.Add(attack.id);
                        // Each checked attack must belong to the computer, be usable at that
                        // moment and aim at a tile its own find_targets offers.
                        if (attack.monster.player != computer || !attack.is_usable() || !attack.find_targets().Contains(next.Item2))
                        {
                            wrong.Add(attack.monster.name + " " + attack.id + " at " + next.Item2);
                        }
                    }
                }
                return TurnBegun(stage, human);
            }); frame++)
            {
                // The loop counts polls, not game frames; after 20000 polls without the human's
                // turn returning, the test fails.
                Assert.True(frame < 20000, "the computer's turn did not end");
            }
            Assert.NotEmpty(checked_attacks);
            Assert.Empty(wrong);
        }

        [Fact]
        public void An_animation_holds_on_a_frame_timed_minus_one()
        {
            var sprite = game.Do(() =>
            {
                var texture = new Texture2D(game.GraphicsDevice, 3, 1);
                // The frame timings are 1, -1 and 1, so the sprite reaches index 1 and must stay
                // there.
                return new Sprite(new SpriteData(texture, 1, 1, 0, 0, 0, new[] { 1, -1, 1 }));
            });
            int start = game.Do(() => game.Frames);
            // Waiting at least five frames gives a sprite that kept cycling time to move past
            // frame 1.
            game.WaitFor(() => game.Frames >= start + 5);
            Assert.Equal(1, game.Do(() => sprite.frame));
            game.Do(() => sprite.Delete());
        }

        [Fact]
        public void Projectile_and_fly_accelerations_read_the_same_in_a_comma_decimal_locale()
        {
            var stage = Fresh();
            var attack = game.Do(() =>
            {
                // A copy of an existing attack's data, with acceleration and fly entries written
                // with a decimal point.
                var stats = new Dictionary<string, string>(game.Attack_Data["majini_flame_bolt"]);
                stats["ProjectileAccel"] = "0.5";
                stats["MoveType"] = "fly";
                stats["MoveAnimation"] = "majini_walk";
                stats["FlyAccel"] = "0.25";
                game.Attack_Data["accel_test"] = stats;
                var culture = CultureInfo.CurrentCulture;
                // de-DE uses a comma as its decimal separator, so a culture-sensitive parse would
                // misread "0.5".
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    return new Attack(stage, Place(stage, "majini3", stage.players[1], 10, 8), "accel_test");
                }
                finally
                {
                    // The culture and the attack data are restored in finally, even if
                    // construction throws, so later tests see neither change.
                    CultureInfo.CurrentCulture = culture;
                    game.Attack_Data.Remove("accel_test");
                }
            });
            // Both values must parse to the exact numbers whatever the current culture.
            Assert.Equal(0.5, MenuTests.Field<double>(attack.animation, "projectile_accel"));
            Assert.Equal(0.25, MenuTests.Field<double>(attack.animation, "fly_accel"));
        }
    }
}
