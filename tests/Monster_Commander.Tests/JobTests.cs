/*
 * Drives the running game through its menu and stage buttons the way a player would, then checks
 * the stage's state after each click. Every read of game objects goes through game.Do. Each test
 * first reaches a known point: Play quits any open stage and clicks a stage's play button, and
 * WaitForHuman blocks until the given player holds the turn. Pick and Besiege choose a
 * first-player monster and attack from the live stage, so the tests follow whatever monsters the
 * demo data provides rather than fixed ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Monster_Commander.Tests
{
    // The player's jobs, played by real clicks through the game's own loop
    public class JobTests
    {
        private readonly TestGame game = TestGame.Get();

        /// <summary>
        /// Reads a named field of the game, public or not, through MenuTests.Field, inside game.Do
        /// like every other read of game state here.
        /// </summary>
        private T Field<T>(string name)
        {
            return game.Do(() => MenuTests.Field<T>(game, name));
        }

        // Back on the menu, clicks the play button of a stage and waits for the first human turn
        private Stage Play(string level_id)
        {
            // Quitting first puts the menu back, so the play buttons searched for below exist even
            // when an earlier test left a stage open.
            game.Do(() => { if (game.stage != null) game.QuitStage(); });
            // Single throws unless exactly one play button carries this level_id, so a mistyped or
            // duplicated id fails here rather than starting the wrong stage.
            var button = game.Do(() => MenuTests.PlayButtons(game).Single(b => MenuTests.Field<string>(b, "level_id") == level_id));
            game.ClickButton(button);
            var stage = game.Do(() => game.stage);
            Assert.NotNull(stage);
            return stage;
        }

        private void WaitForHuman(Stage stage, Player player)
        {
            // All four conditions must hold before a click can land: the player holds the turn, no
            // attack is still animating, selection is allowed, and no popup is open to swallow the
            // click.
            game.WaitFor(() => stage.current_player == player && stage.idle && game.Can_Select && MenuTests.Field<List<Popup>>(game, "popups").Count == 0);
        }

        private AttackButton CircleButton(Attack attack)
        {
            // The attack's circle button must be both visible and active; Single fails the test if
            // the attack has no such button or more than one.
            return Field<AttackButton[]>("circle_buttons").Single(b => b.Visible && b.Active && b.attack == attack);
        }

        private List<Tile> Targets(Stage stage)
        {
            // Tiles the stage has marked as potential targets, which after an attack button is
            // chosen are the tiles a click may act on.
            return game.Do(() => stage.board.Cast<Tile>().Where(t => t.potential_target).ToList());
        }

        [Fact]
        public void The_introductory_stage_starts_against_the_computer_or_a_second_player()
        {
            var stage = Play("single_demo");
            // Slot 0 is the environment and slots 1 and 2 are the two sides; only the second
            // side's type differs between the single and multi stages.
            Assert.Equal(new[] { "environment", "human", "ai" }, game.Do(() => stage.players.Select(p => p.player_type).ToArray()));
            // Substring(0, 13) keeps exactly the 13 characters of "demo_overseer", so this is a
            // prefix check on the commander's id.
            Assert.Equal("demo_overseer", game.Do(() => stage.players[1].commander.mon_id.Substring(0, 13)));
            WaitForHuman(stage, game.Do(() => stage.players[1]));

            stage = Play("multi_demo");
            Assert.Equal(new[] { "environment", "human", "human" }, game.Do(() => stage.players.Select(p => p.player_type).ToArray()));
            Assert.NotNull(game.Do(() => stage.players[2].commander));
        }
        // A human monster of the first player, with an attack that matches
        private Tuple<Monster, Attack> Pick(Stage stage, Func<Monster, Attack, bool> match)
        {
            // Pairs each of the first player's monsters with each of its attacks, in order, and
            // takes the first pair whose attack is usable and matches; First throws if there is
            // none.
            return game.Do(() => stage.players[1].monsters.SelectMany(m => m.attacks.Select(a => Tuple.Create(m, a)))
                                                          .First(t => t.Item2.is_usable() && match(t.Item1, t.Item2)));
        }

        // Puts a first player's monster with a damaging melee attack beside the enemy (the test's set-up)
        private Tuple<Monster, Attack> Besiege(Stage stage, Monster enemy)
        {
            // A standard-range attack of range 1 and area 0 hits one adjacent tile, and the
            // CalculateDamage check keeps only attacks that damage this enemy.
            var pick = Pick(stage, (m, a) => a.RangeType == "standard" && a.Range == 1 && a.area == 0 && a.CalculateDamage(enemy) > 0);
            // The attacker is put on the tile one column left of the enemy, so the enemy is at
            // range 1; this needs the enemy away from column 0.
            game.Do(() => RuleTests.Put(pick.Item1, stage.board[enemy.status.tile.x - 1, enemy.status.tile.y]));
            return pick;
        }

        private Stage PlayFirstTurn()
        {
            var stage = Play("single_demo");
            WaitForHuman(stage, game.Do(() => stage.players[1]));
            return stage;
        }

        [Fact]
        public void A_monster_is_selected_on_the_board_or_the_side_bar_and_shows_its_attacks()
        {
            var stage = PlayFirstTurn();
            // Any non-commander monster of the first player that has a usable attack.
            var mon = Pick(stage, (m, a) => !m.commander).Item1;

            game.ClickTile(game.Do(() => mon.status.tile));
            Assert.Same(mon, game.Do(() => stage.selected_monster));
            var usable = game.Do(() => mon.attacks.Where(a => a.is_usable()).ToList());
            // The visible circle buttons must list exactly the usable attacks, in the monster's
            // own order.
            Assert.Equal(usable, game.Do(() => MenuTests.Field<AttackButton[]>(game, "circle_buttons").Where(b => b.Visible).Select(b => b.attack).ToList()));
            // The side bar's active buttons begin with every attack, usable or not; Take trims any
            // further active buttons before the comparison.
            Assert.Equal(game.Do(() => mon.attacks.ToList()), game.Do(() => MenuTests.Field<AttackButton[]>(game, "hud_buttons").Where(b => b.Active).Select(b => b.attack).Take(mon.attacks.Count).ToList()));

            // Clicking the selected monster's tile again, with 3 as the extra argument, must leave
            // nothing selected.
            game.ClickTile(game.Do(() => mon.status.tile), 3);
            Assert.Null(game.Do(() => stage.selected_monster));

            // The first player's side bar has exactly one button for this monster, and clicking it
            // selects the monster again.
            var side_button = Field<MonsterButton[]>("p1MonsterButtons").Single(b => b.monster == mon);
            game.ClickButton(side_button);
            Assert.Same(mon, game.Do(() => stage.selected_monster));
        }

        [Fact]
        public void A_monster_moves_to_a_highlighted_tile_and_the_move_is_undone()
        {
            var stage = PlayFirstTurn();
            var pick = Pick(stage, (m, a) => a.movement && a.action_type == "move");
            var mon = pick.Item1;
            var start = game.Do(() => mon.status.tile);

            game.ClickTile(start);
            game.ClickButton(CircleButton(pick.Item2));
            // The first highlighted tile that is neither the start nor occupied, so the move has a
            // free tile to land on.
            var target = Targets(stage).First(t => t != start && t.monster == null);
            game.ClickTile(target);
            // Waiting for the human's turn again lets the move animation finish before its result
            // is read.
            WaitForHuman(stage, mon.player);
            Assert.Same(target, game.Do(() => mon.status.tile));
            Assert.Same(mon, game.Do(() => target.monster));
            // Moving spends the action, so the same attack is no longer usable this turn.
            Assert.False(game.Do(() => pick.Item2.is_usable()));

            // Undo must put back the tile, empty the target and restore the spent action.
            game.ClickButton(Field<UndoButton>("undoButton"));
            Assert.Same(start, game.Do(() => mon.status.tile));
            Assert.Null(game.Do(() => target.monster));
            Assert.True(game.Do(() => pick.Item2.is_usable()));
        }

        [Fact]
        public void An_attack_hurts_its_target_and_a_personal_attack_fires_on_its_button()
        {
            var stage = PlayFirstTurn();
            var enemy = game.Do(() => stage.players[2].commander);
            var pick = Besiege(stage, enemy);
            int heart = game.Do(() => enemy.status.Heart);

            game.ClickTile(game.Do(() => pick.Item1.status.tile));
            game.ClickButton(CircleButton(pick.Item2));
            game.ClickTile(game.Do(() => enemy.status.tile));
            WaitForHuman(stage, pick.Item1.player);
            Assert.True(game.Do(() => enemy.status.Heart) < heart);

            // Any usable attack marked personal or nova; the test fires it with the circle button
            // alone, with no tile click after it.
            var personal = Pick(stage, (m, a) => a.personal || a.nova);
            // The undo list length before the personal attack; it must grow by exactly one.
            int undos = game.Do(() => stage.UndoList.Count);
            game.Click(240, 130, 3);
            game.ClickTile(game.Do(() => personal.Item1.status.tile));
            game.ClickButton(CircleButton(personal.Item2));
            WaitForHuman(stage, personal.Item1.player);
            Assert.Equal(undos + 1, game.Do(() => stage.UndoList.Count));
        }

        [Fact]
        public void The_status_boxes_toggle()
        {
            var stage = PlayFirstTurn();
            var button = Field<ToggleStatsButton>("statsButton");
            game.ClickButton(button);
            Assert.False(game.Do(() => game.DisplayStats));
            game.ClickButton(button);
            Assert.True(game.Do(() => game.DisplayStats));
        }

        [Fact]
        public void Ending_the_turn_lets_the_computer_play_and_hands_back()
        {
            var stage = PlayFirstTurn();
            var human = game.Do(() => stage.players[1]);
            var computer = game.Do(() => stage.players[2]);
            // Snapshot of the tile under each computer monster; the monsters are the keys, so
            // their later tiles can be compared.
            var before = game.Do(() => computer.monsters.ToDictionary(m => m, m => m.status.tile));

            game.ClickButton(Field<EndTurnButton>("end_button"));
            // The turn must first pass to the computer and only then come back, so the wait for
            // the human cannot pass while the turn never changed.
            game.WaitFor(() => stage.current_player == computer);
            WaitForHuman(stage, human);
            Assert.False(game.Do(() => computer.first_turn));
            // At least one computer monster now stands on a different tile, showing the computer
            // acted.
            Assert.True(game.Do(() => before.Any(b => b.Key.status.tile != b.Value)));
            // The turn banners' texts leave with their banners
            game.WaitFor(() => !MenuTests.Field<List<Sprite>>(game, "drawn_sprites").OfType<TextSprite>().Any(t => t.Text == "Turn"), 10);
        }

        [Fact]
        public void Surrender_asks_first_and_returns_to_the_menu()
        {
            var stage = PlayFirstTurn();
            var quit = Field<QuitButton>("quit_button");
            game.ClickButton(quit);
            // The first click on the quit button only opens one confirmation popup.
            Assert.Single(Field<List<Popup>>("popups"));
            // Clicking the popup's point with 3 as the extra argument dismisses it and keeps the
            // same stage open.
            game.Click(200, 100, 3);
            Assert.Empty(Field<List<Popup>>("popups"));
            Assert.Same(stage, game.Do(() => game.stage));

            game.ClickButton(quit);
            // The same point clicked without the extra argument confirms, which closes the stage
            // and restores the eight play buttons.
            game.Click(200, 100);
            Assert.Null(game.Do(() => game.stage));
            Assert.Equal(8, game.Do(() => MenuTests.PlayButtons(game).Count));
        }

        [Fact]
        public void Leaving_a_stage_while_the_turn_banner_runs_stays_on_the_menu()
        {
            var stage = Play("multi_demo");
            WaitForHuman(stage, game.Do(() => stage.players[1]));
            game.ClickButton(Field<EndTurnButton>("end_button"));
            game.WaitFor(() => stage.current_player == stage.players[2]);
            // The stage is quit while the second player's turn banner is still running.
            game.Do(() => game.QuitStage());
            int frame = game.Do(() => game.Frames);
            // After 120 more frames, any leftover banner work has had time to run, and the game
            // must still be on the menu.
            game.WaitFor(() => game.Frames > frame + 120);
            Assert.Null(game.Do(() => game.stage));
        }

        [Fact]
        public void The_random_stage_gives_each_overseer_four_basic_spells_and_the_computer_can_play_itself()
        {
            // Each level is started in turn and Play quits the previous one, so the last,
            // spectator_random, is the stage still open after the loop.
            foreach (var level_id in new[] { "single_random", "multi_random", "spectator_random" })
            {
                var stage = Play(level_id);
                AssertSpells(stage, "random_overseer", 4);
            }
            var spectated = game.Do(() => game.stage);
            Assert.Equal(new[] { "environment", "ai", "ai" }, game.Do(() => spectated.players.Select(p => p.player_type).ToArray()));
            var before = game.Do(() => spectated.players[1].monsters.ToDictionary(m => m, m => m.status.tile));
            // With no click, the turn reaches the second side and some first-side monster has
            // moved, so the computer played the first side's turn itself.
            game.WaitFor(() => spectated.current_player == spectated.players[2] && before.Any(b => b.Key.status.tile != b.Value));
        }

        [Fact]
        public void The_expert_stage_gives_each_overseer_six_spells()
        {
            foreach (var level_id in new[] { "single_advanced", "multi_advanced", "spectator_advanced" })
            {
                var stage = Play(level_id);
                AssertSpells(stage, "overseer", 6);
                // Before the next Play quits this stage, it waits until the stage is idle, the
                // computer is not thinking and ai_finished is false.
                game.WaitFor(() => stage.idle && game.ai_finished == false && !game.ai_thinking);
            }
        }

        private void AssertSpells(Stage stage, string mon_id, int count)
        {
            // Skip(1) leaves out the environment slot, so each side's commander is checked.
            foreach (var player in game.Do(() => stage.players.Skip(1).ToList()))
            {
                var commander = game.Do(() => player.commander);
                Assert.Equal(mon_id, commander.mon_id);
                // Counts the non-empty Attack1 to Attack8 entries in the monster's data; those
                // attacks come first in the commander's list, and everything after them is taken
                // as granted spells. Example: three non-empty entries mean the spells start at
                // index 3.
                int own = game.Do(() => Enumerable.Range(1, 8).Count(i => game.Monster_Data[mon_id]["Attack" + i] != ""));
                var spells = game.Do(() => commander.attacks.Skip(own).Select(a => a.id).ToList());
                // Once duplicates are removed there must be exactly count spells, and each id must
                // begin with spell_.
                Assert.Equal(count, spells.Distinct().Count());
                Assert.All(spells, id => Assert.StartsWith("spell_", id));
            }
        }

        [Fact]
        public void Killing_the_enemy_commander_ends_the_game_with_a_dialog()
        {
            var stage = PlayFirstTurn();
            var enemy = game.Do(() => stage.players[2].commander);
            var pick = Besiege(stage, enemy);
            // Heart 1 makes sure the single damaging hit kills the commander.
            game.Do(() => enemy.status.Heart = 1);

            game.ClickTile(game.Do(() => pick.Item1.status.tile));
            game.ClickButton(CircleButton(pick.Item2));
            game.ClickTile(game.Do(() => enemy.status.tile));
            game.WaitFor(() => MenuTests.Field<List<Popup>>(game, "popups").OfType<EndGameDialog>().Any());
            // The text is read from popups[0], so the end game dialog must be the first popup.
            Assert.Equal("You have defeated me!", game.Do(() => MenuTests.Field<string>(MenuTests.Field<List<Popup>>(game, "popups")[0], "text")));

            // Clicking the dialog's point leaves the stage and returns to the menu with its eight
            // play buttons.
            game.Click(200, 100);
            Assert.Null(game.Do(() => game.stage));
            Assert.Equal(8, game.Do(() => MenuTests.PlayButtons(game).Count));
        }
    }
}
