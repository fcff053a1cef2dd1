/*
 * Sets up a 17x17 match board and runs its turns through one FIFO queue of (attack, tile) pairs.
 * The constructor fills the board and calls end_turn. From then on, end_turn, start_turn and
 * finished attacks all call attack_cleanup. It hands the next queued entry to start_attack, or,
 * once the queue is empty, either calls change_turns (when endActions is set) or gives control
 * back to a human, the AI planner or the environment. change_turns moves current_player to the
 * next player in the list and starts that turn. Before each ordinary attack of a human turn,
 * start_attack pushes a snapshot of every monster's status onto UndoList, and undo restores the
 * board from that stack. Monsters killed in an attack go through clearDeadMonsters, and
 * change_turns deletes them.
 */
using System;
using System.Collections.Generic;


namespace Monster_Commander
{
	/// <summary>
	/// Owns the board, the players and the turn state. The fields below are shared by every turn
	/// method, so the order in which those methods are called matters.
	/// </summary>
	public class Stage
	{
		/// <summary>
		/// Set in start_turn when any monster queues a StartAttack. While it is set, start_attack
		/// takes no undo snapshot and start_turn does not reset UndoList. attack_cleanup clears it
		/// after those attacks have run.
		/// </summary>
		private bool start_actions;		// whether the last actions were start actions (skips making MonsterStatus for undo)
		/// <summary>
		/// Set by end_turn before it queues end-of-turn attacks. When attack_cleanup finds the
		/// queue empty with this flag set, it clears the flag and calls change_turns.
		/// </summary>
		private bool endActions;		// whether the last actions were end turn actions
		/// <summary>
		/// Filled by clearDeadMonsters and emptied in change_turns. Deleting later rather than at
		/// death lets undo take a monster back out of this list and revive it.
		/// </summary>
		private List<Monster> monstersToDelete;		// monsters to delete at the end of turn
		private DeathAnimation death_animation;	// death animation object

		public bool idle { get; set; }	// whether stage is currently not animating
		public int width { get; set; }	// board width
		public int height { get; set; }	// board height
		public List<Player> players { get; set; }		// list of players
		public Tile[,] board { get; set; }		// the board
		public Player current_player { get; set; }		// the player in the current turn
		public Monster selected_monster { get; set; }	// the monster currently being selected
		public Attack selected_attack { get; set; }		// the attack currently being selected
		public Queue<Tuple<Attack, Tile>> attack_queue { get; set; }	// queue of attacks to be performed
		public List<Monster> dead_monsters { get; set; }	// list of monsters killed in last attack
		public List<Sprite> spritesToDelete { get; set; }	// list of sprites to delete at the next render
		/// <summary>
		/// Each entry holds copies of the status of every monster on the board just before one
		/// attack. The top entry is the most recent one.
		/// </summary>
		public Stack<List<MonsterStatus>> UndoList { get; set; } // stack of board states used for undo
		/// <summary>
		/// In this class it is only ever set to false, in the constructor.
		/// </summary>
		public bool made_move { get; set; }		// whether a monster has moved at all in this level

		/// <summary>
		/// Starts at -1. The first change_turns, reached through the constructor's end_turn, raises
		/// it to 0, which matches players[0] set as current_player in the constructor.
		/// </summary>
		private int current_player_index = -1;	// player list index of the player in the current turn

		/// <summary>
		/// Board constructor. Creates tiles and monsters for the level.
		/// </summary>
		/// <param name="level_id">Which level setup to use</param>
		public Stage(string level_id="")
		{
			// initialize game settings
			Game1.Instance.stage = this;
			idle = true;
			made_move = false;
			width = 17;
			height = 17;
			players = new List<Player>();
			board = new Tile[width, height];
			attack_queue = new Queue<Tuple<Attack, Tile>>();
			dead_monsters = new List<Monster>();
			monstersToDelete = new List<Monster>();
			spritesToDelete = new List<Sprite>();

			// The list order is fixed from here on: index 0 is the environment, which owns the
			// rocks, index 1 is blue and index 2 is orange. The constructor relies on these
			// indexes when it places monsters.
			players.Add(new Player(this, 0, 0, Game1.WHITE, "environment"));
			// In the spectator levels player 1 is also AI, so both sides play without input. In
			// multi levels player 2 is human instead.
			if (level_id == "spectator_demo" || level_id == "spectator_random" || level_id == "spectator_advanced")
			{
				players.Add(new Player(this, 1, 1, Game1.BLUE, "ai"));
			}
			else
			{
				players.Add(new Player(this, 1, 1, Game1.BLUE, "human"));
			}
			if (level_id == "multi_demo" || level_id == "multi_random" || level_id == "multi_advanced")
			{
				players.Add(new Player(this, 2, 2, Game1.ORANGE, "human"));
			}
			else {
				players.Add(new Player(this, 2, 2, Game1.ORANGE, "ai"));
			}

			current_player = players[0];

			// Drawn once for the whole board, so every tile in the demo layout uses the same
			// choice of which side gets which roster.
			double ai_left = Game1.Instance.random.NextDouble();

			for (int col_ind = 0; col_ind < width; col_ind++)
			{
				for (int row_ind = 0; row_ind < height; row_ind++)
				{
					Tile new_tile;
					// Cuts the square into a diamond of holes. For example, (0,0) has sum 0 < 5
					// and is a hole, (16,16) has sum 32 > 27 and is a hole, (0,12) has row - col =
					// 12 > 11 and is a hole, and (8,8) is grass.
					if (col_ind + row_ind < 5 || col_ind + row_ind > 27 || col_ind - row_ind > 11 || row_ind - col_ind > 11)
					{
						new_tile = new Tile(this, col_ind, row_ind, "Hole");
					}
					else if ((col_ind == 5 && row_ind == 8) || (col_ind == 8 && row_ind == 5) ||
					         (col_ind == 11 && row_ind == 8) || (col_ind == 8 && row_ind == 11) ||
					         (col_ind == 1 && row_ind == 6) || (col_ind == 6 && row_ind == 1) ||
					         (col_ind == 15 && row_ind == 10) || (col_ind == 10 && row_ind == 15) ||
					         (col_ind == 4 && row_ind == 4) || (col_ind == 12 && row_ind == 12))
					{
						new_tile = new Tile(this, col_ind, row_ind, "Soul Well");
						new_tile.SetAnimation(Game1.Instance.Sprite_Data["tile_soul_well"], false);
					}
					else if (col_ind == 13 && row_ind == 3 && level_id != "single_demo")
					{
						new_tile = new Tile(this, col_ind, row_ind, "Soul Well");
						new_tile.SetAnimation(Game1.Instance.Sprite_Data["tile_soul_well"], false);
						new_tile.controller = players[2];
						new_tile.soul_well_light.Visible = true;
						new_tile.soul_well_light.Draw_Color = players[2].color;
					}
					else {
						new_tile = new Tile(this, col_ind, row_ind, "Grass");
					}

					// Rocks owned by the environment player. Any later monster placement for the
					// same tile in this iteration replaces the rock.
					if ((col_ind == 8 && row_ind == 8) || (col_ind == 8 && row_ind == 7) ||
					    (col_ind == 8 && row_ind == 9) || (col_ind == 7 && row_ind == 8) ||
					    (col_ind == 9 && row_ind == 8) || (col_ind == 5 && row_ind == 5) ||
					    (col_ind == 4 && row_ind == 5) || (col_ind == 3 && row_ind == 5) ||
					    (col_ind == 5 && row_ind == 4) || (col_ind == 5 && row_ind == 3) ||
					    (col_ind == 11 && row_ind == 11) || (col_ind == 12 && row_ind == 11) ||
					    (col_ind == 13 && row_ind == 11) || (col_ind == 11 && row_ind == 12) ||
					    (col_ind == 11 && row_ind == 13) || (col_ind == 14 && row_ind == 8) ||
					    (col_ind == 13 && row_ind == 8) || (col_ind == 13 && row_ind == 7) ||
					    (col_ind == 14 && row_ind == 7) || (col_ind == 3 && row_ind == 9) ||
					    (col_ind == 2 && row_ind == 9) || (col_ind == 2 && row_ind == 8) ||
					    (col_ind == 3 && row_ind == 8) || (col_ind == 9 && row_ind == 3) ||
					    (col_ind == 8 && row_ind == 3) || (col_ind == 8 && row_ind == 2) ||
					    (col_ind == 9 && row_ind == 2) || (col_ind == 8 && row_ind == 14) ||
					    (col_ind == 7 && row_ind == 14) || (col_ind == 7 && row_ind == 13) ||
					    (col_ind == 8 && row_ind == 13))
					{
						new_tile.monster = new Monster(this, "rock", players[0], new_tile);
					}

					// Demo layout. Both sides get the same two hand-picked rosters, mirrored
					// across the board: (3,13), (1,11), (5,15) and so on for player 1, and (13,3),
					// (11,1), (15,5) for player 2. ai_left decides which side gets the overseer2
					// roster.
					if (level_id == "spectator_demo" || level_id == "single_demo" || level_id == "multi_demo")
					{
						if (ai_left < 0.5)
						{
							if (row_ind == 13 && col_ind == 3)
							{
								new_tile.monster = new Monster(this, "demo_overseer2", players[1], new_tile);
							}
							if (row_ind == 11 && col_ind == 1)
							{
								new_tile.monster = new Monster(this, "demo_boltrush", players[1], new_tile);
							}
							if (row_ind == 15 && col_ind == 5)
							{
								new_tile.monster = new Monster(this, "demo_pora", players[1], new_tile);
							}
							if (row_ind == 12 && col_ind == 2)
							{
								new_tile.monster = new Monster(this, "test", players[1], new_tile);
							}
							if (row_ind == 3 && col_ind == 13)
							{
								new_tile.monster = new Monster(this, "demo_overseer1", players[2], new_tile);
							}
							if (row_ind == 4 && col_ind == 14)
							{
								new_tile.monster = new Monster(this, "demo_valorge", players[2], new_tile);
							}
							if (row_ind == 5 && col_ind == 15)
							{
								new_tile.monster = new Monster(this, "demo_majini", players[2], new_tile);
							}
							if (row_ind == 1 && col_ind == 11)
							{
								new_tile.monster = new Monster(this, "trolox2", players[2], new_tile);
							}
						}
						else {
							if (row_ind == 3 && col_ind == 13)
							{
								new_tile.monster = new Monster(this, "demo_overseer2", players[2], new_tile);
							}
							if (row_ind == 1 && col_ind == 11)
							{
								new_tile.monster = new Monster(this, "demo_boltrush", players[2], new_tile);
							}
							if (row_ind == 5 && col_ind == 15)
							{
								new_tile.monster = new Monster(this, "demo_pora", players[2], new_tile);
							}
							if (row_ind == 2 && col_ind == 12)
							{
								new_tile.monster = new Monster(this, "test", players[2], new_tile);
							}
							if (row_ind == 13 && col_ind == 3)
							{
								new_tile.monster = new Monster(this, "demo_overseer1", players[1], new_tile);
							}
							if (row_ind == 14 && col_ind == 4)
							{
								new_tile.monster = new Monster(this, "demo_valorge", players[1], new_tile);
							}
							if (row_ind == 15 && col_ind == 5)
							{
								new_tile.monster = new Monster(this, "demo_majini", players[1], new_tile);
							}
							if (row_ind == 11 && col_ind == 1)
							{
								new_tile.monster = new Monster(this, "trolox2", players[1], new_tile);
							}
						}
					}
					else if (level_id == "spectator_random" || level_id == "single_random" || level_id == "multi_random")
					{
						// Random layout. The overseer sits at (3,13). Basic monsters go on the
						// diagonal row - col == 10 apart from columns 2 and 4, which gives (0,10),
						// (1,11), (5,15) and (6,16). Player 2 gets the mirrored cells.
						if (col_ind == 3 && row_ind == 13)
						{
							new_tile.monster = new Monster(this, "random_overseer", players[1], new_tile);
						}
						else if (row_ind - col_ind == 10 && row_ind <= 16 && col_ind != 2 && col_ind != 4)
						{
							new_tile.monster = new Monster(this, random_basic_monster(), players[1], new_tile);
						}
						if (col_ind == 13 && row_ind == 3)
						{
							new_tile.monster = new Monster(this, "random_overseer", players[2], new_tile);
						}
						else if (col_ind - row_ind == 10 && col_ind <= 16 && row_ind != 2 && row_ind !=4)
						{
							new_tile.monster = new Monster(this, random_basic_monster(), players[2], new_tile);
						}
					}
					else if (level_id == "spectator_advanced" || level_id == "single_advanced" || level_id == "multi_advanced")
					{
						// Advanced layout. The overseer sits at (3,13) and a random full monster
						// fills each other cell of the diagonal row - col == 10, six cells from
						// (0,10) to (6,16). Player 2 is mirrored.
						if (col_ind == 3 && row_ind == 13)
						{
							new_tile.monster = new Monster(this, "overseer", players[1], new_tile);
						}
						else if (row_ind - col_ind == 10 && row_ind <= 16)
						{
							new_tile.monster = new Monster(this, random_monster(), players[1], new_tile);
						}
						if (col_ind == 13 && row_ind == 3)
						{
							new_tile.monster = new Monster(this, "overseer", players[2], new_tile);
						}
						else if (col_ind - row_ind == 10 && col_ind <= 16)
						{
							new_tile.monster = new Monster(this, random_monster(), players[2], new_tile);
						}
					}

					// The tile is stored only after its terrain and monster are settled.
					board[col_ind, row_ind] = new_tile;
				}
			}

			// add death animation sprite
			death_animation = new DeathAnimation();

			// remove level select buttons
			Game1.Instance.DeleteButtons();
			// Clears the level-select UI before adding the stage buttons. The constructor's
			// end_turn call then runs the environment's turn and hands control to the next player.
			Game1.Instance.DeleteSprites();
			// add stage buttons
			Game1.Instance.create_stage_buttons();

			// make sure players are set up to control their tiles, therefore end turn
			end_turn();

		}

		/// <summary>
		/// Picks uniformly from the low-tier pool. Random.Next(n) returns 0..n-1, so the index is
		/// always in range.
		/// </summary>
		public string random_basic_monster()
		{
			string[] lowtierpool = {"demo_yamodo", "demo_ramport", "demo_boltrush", "demo_skillery", "demo_valorge", "demo_pora", "trolox2", "test", "demo_majini"};
			int index = Game1.Instance.random.Next(lowtierpool.Length);
			return lowtierpool[index];
		}

		/// <summary>
		/// Same uniform pick as random_basic_monster, from the larger pool used by the advanced
		/// levels.
		/// </summary>
		public string random_monster()
		{
			string[] monsterpool = {"yamodo2", "ramport3", "brakalope3", "boltrush3", "skillery3", "valorge3", "glumnal3", "pora3", "trolox2", "test", "majini3"};
			int index = Game1.Instance.random.Next(monsterpool.Length);
			return monsterpool[index];
		}

		/// <summary>
		/// The bounds are checked first, so board is never indexed out of range. In-bounds hole
		/// tiles also count as invalid. For example, (-1,3) and (0,0) are false and (8,8) is true.
		/// </summary>
		public bool is_valid(int x, int y)
		{
			if (x<0 || x>=width || y<0 || y>=height)
			{
				return false;
			}
			return !board[x, y].terrain.hole;
		}

		/// <summary>
		/// Select the given monster and highlight available attacks.
		/// </summary>
		/// <param name="monster">Monster to select</param>
		public void select(Monster monster)
		{
			selected_monster = monster;
			// Circle buttons appear only when a human selects one of their own monsters. Any
			// monster can still be recorded as selected.
			if (monster.player == current_player && current_player.player_type == "human")
			{
				Game1.Instance.activate_circle_buttons(monster);
			}
		}

		public void deselect()
		{
			selected_monster = null;
			// Buttons only exist for human turns, so for other players only the selection
			// reference is cleared.
			if (current_player.player_type == "human")
			{
				Game1.Instance.deactivate_circle_buttons();
			}
		}

		public void select_attack(Attack attack)
		{
			// Clears the highlights of any previous attack first, so flags from two attacks never
			// mix.
			deselect_attack();
			// select the given attack
			selected_attack = attack;
			// For AI and environment turns only the selection is recorded, and no tiles are
			// highlighted.
			if (current_player.player_type != "human")
			{
				return;
			}
			// find targets
			if (attack.monster.player == Game1.Instance.stage.current_player)
			{
				// monsters attacking
				List<Tile> targets = attack.find_targets(null, false, true, false);
				// add meta-targets for certain attack types
				if (attack.nova)
				{
					// The nova area is built around the first returned target, and every tile in
					// it is marked as a potential target.
					List<Tile> nova_tiles = attack.FindAreas(targets[0], null, true);
					foreach (Tile nova_tile in nova_tiles)
					{
						nova_tile.potential_target = true;
					}
				}
				else if (attack.RangeType == "line")
				{
					// for line attacks display Area locations as potential targets
					foreach (Tile target in targets)
					{
						// For line attacks the whole area reached through each target is
						// highlighted, not just the target tile.
						List<Tile> TheAreas = attack.FindAreas(target, null, true);
						foreach (Tile aoe_tile in TheAreas)
						{
							aoe_tile.potential_target = true;
						}
					}
				}
				else {
					// lot of tiles with a bunch of illegal targets in between,
					// first make them all illegal and then get legal tiles beyond the illegal ones
					foreach (Tile target in targets)
					{
						// Every tile from the first query is marked red. The second query then
						// turns its own tiles from red to potential, so red stays only on tiles
						// the first query found and the second did not.
						target.illegal_target = true;
					}
					targets = attack.find_targets(null, false, false, false);
					foreach (Tile target in targets)
					{
						target.potential_target = true;
						target.illegal_target = false;
					}
				}
				// deactivate button graphics, it's time to click tiles
				Game1.Instance.deactivate_circle_buttons();
			}
			else {
				// monster being attacked
				if (!attack.personal)
				{
					// find illegal (red) tiles attack might reach
					List<Tile> moves = new List<Tile>();
					// Previews an enemy's reach. The enemy's move destinations are added only if
					// this attack is not itself a move and the monster is not slow. When several
					// move attacks match, the last one's targets replace the earlier ones.
					if (attack.action_type != "move" && !attack.monster.FindSlow())
					{
						foreach (Attack monster_attack in attack.monster.attacks)
						{
							if (monster_attack.action_type == "move" && monster_attack.movement)
							{
								moves = monster_attack.find_targets(null, false, false, false);
							}
						}
					}
					// The current tile is always included, so a monster that cannot move still
					// shows what it reaches from where it stands.
					moves.Add(attack.monster.status.tile);
					List<Tile> all_hit_tiles = new List<Tile>();
					List<Tile> illegal_tiles = new List<Tile>();
					foreach (Tile move in moves)
					{
						List<Tile> hit_tiles = attack.find_targets(move, false, true, false);
						foreach (Tile hit_tile in hit_tiles)
						{
							// Repeated hit tiles are skipped, except for line attacks, whose area
							// also depends on the move origin passed to FindAreas.
							if (!all_hit_tiles.Contains(hit_tile) || attack.RangeType == "line")
							{
								List<Tile> AreaTiles = attack.FindAreas(hit_tile, move, true);
								foreach (Tile AreaTile in AreaTiles)
								{
									if (!illegal_tiles.Contains(AreaTile))
									{
										illegal_tiles.Add(AreaTile);
									}
								}
								all_hit_tiles.Add(hit_tile);
							}
						}
					}
					foreach (Tile illegal_tile in illegal_tiles)
					{
						illegal_tile.illegal_target = true;
					}
				}
			}
		}

		public void deselect_attack()
		{
			//deselect the attack
			selected_attack = null;
			if (current_player.player_type == "human")
			{
				// Clears both highlight flags on all 289 tiles, whatever the attack marked.
				for (int col_ind = 0; col_ind < width; col_ind++)
				{
					for (int row_ind = 0; row_ind < height; row_ind++)
					{
						Tile tile = board[col_ind, row_ind];
						tile.potential_target = false;
						tile.illegal_target = false;
					}
				}

				// Brings the circle buttons back for the human's own selected monster after an
				// attack is cancelled or finished.
				if (selected_monster != null && selected_monster.player == current_player)
				{
					Game1.Instance.activate_circle_buttons(selected_monster);
				}
			}

		}

		public void end_turn()
		{
			// Current player ends their turn
			current_player.first_turn = false;

			// turn off selection animations
			deselect();

			// Beginning status effects for next turn
			foreach (Monster mon in current_player.monsters)
			{

				// A monster standing on a soul well when its owner's turn ends takes control of
				// that well and lights it in the owner's colour.
				if (mon.status.tile.terrain.soul_well)
				{
					mon.status.tile.controller = current_player;
					mon.status.tile.soul_well_light.Visible = true;
					mon.status.tile.soul_well_light.Draw_Color = current_player.color;
				}
					

				// reset actions
				mon.status.did_main = false;
				mon.status.did_move = false;
				mon.status.did_minor = false;
			}

			// Must be set before the attacks are queued and attack_cleanup runs. Otherwise an
			// empty queue would hand control back instead of changing turns.
			endActions = true;
			// queue end turn attacks
			foreach (Monster mon in current_player.monsters)
			{
				if (mon.EndAttack != null)
				{
					queue_attack(mon.EndAttack, mon.status.tile);
				}
			}

			// With no end attacks queued, this goes straight to change_turns. Otherwise the queued
			// attacks run first.
			attack_cleanup();
		}

		/// <summary>
		/// Runs while current_player is still the outgoing player. Conditions on that player's
		/// monsters expire with a one-change grace period: the first pass clears the Just flag and
		/// the next pass removes the condition. For example, Rooted set with JustRooted survives
		/// one change and is cleared on the next.
		/// </summary>
		public void change_turns()
		{
			// remove conditions last three turns
			foreach (Player other_player in players)
			{
				foreach (Monster mon in other_player.monsters)
				{
					// removal of personal conditions before next turn
					if (other_player == current_player)
					{
						// Rooted
						if (mon.status.Rooted)
						{
							if (mon.status.JustRooted)
							{
								mon.status.JustRooted = false;
							}
							else {
								mon.status.Rooted = false;
								mon.add_attack_text("Rooted", Game1.YELLOW);
							}
						}
						// Slow
						if (mon.status.Slow)
						{
							if (mon.status.JustSlow)
							{
								mon.status.JustSlow = false;
							}
							else {
								mon.status.Slow = false;
								mon.add_attack_text("Slow", Game1.YELLOW);
								mon.enter_idle_animation();
							}
						}
						// Stunned
						if (mon.status.Stunned)
						{
							if (mon.status.JustStunned)
							{
								mon.status.JustStunned = false;
							}
							else {
								mon.status.Stunned = false;
								mon.add_attack_text("Stunned", Game1.YELLOW);
							}
						}
						// Weak
						if (mon.status.Weak)
						{
							if (mon.status.JustWeak)
							{
								mon.status.JustWeak = false;
							}
							else {
								mon.status.Weak = false;
								mon.add_attack_text("Weak", Game1.YELLOW);
							}
						}
						// Challenged
						if (mon.status.Challenged != null)
						{
							if (mon.status.JustChallenged)
							{
								mon.status.JustChallenged = false;
							}
							else {
								mon.status.Challenged = null;
								mon.add_attack_text("Challenged", Game1.YELLOW);
							}
						}
						// Strong
						if (mon.status.Strong)
						{
							// Strong has no grace flag and is removed at the first change for its
							// owner.
							mon.status.Strong = false;
							mon.add_attack_text("Strong", Game1.YELLOW);
						}

						// Condition sprite related conditions
						for (int sprite_ind = 0; sprite_ind < mon.status.ConditionSprites.Count; sprite_ind++)
						{
							ConditionSprite cs = mon.status.ConditionSprites[sprite_ind];
							if (cs.EndSlow)
							{
								if (cs.JustSlow)
								{
									cs.JustSlow = false;
								}
								else {
									mon.RemoveConditionSprite(cs);
									// Steps the index back after a removal, so the sprite that
									// moves into this slot is not skipped.
									sprite_ind--;
								}
							}
							if (cs.EndBolster)
							{
								mon.RemoveConditionSprite(cs);
								sprite_ind--;
							}
						}
					}
					// fake status effects
					if (mon.status.FakeRooted)
					{
						mon.status.Rooted = false;
						mon.status.FakeRooted = false;
					}
					if (mon.status.FakeSlow)
					{
						mon.status.Slow = false;
						mon.status.FakeSlow = false;
					}
					if (mon.status.FakeStunned)
					{
						mon.status.Stunned = false;
						mon.status.FakeStunned = false;
					}
					if (mon.status.FakeWeak)
					{
						mon.status.Weak = false;
						mon.status.FakeWeak = false;
					}
					if (mon.status.FakeChallenged)
					{
						mon.status.Challenged = null;
						mon.status.FakeChallenged = false;
					}
					// Shielded
					if (mon.status.Shielded == current_player)
					{
						if (mon.status.JustShielded)
						{
							mon.status.JustShielded = false;
						}
						else {
							mon.status.Shielded = null;
							mon.add_attack_text ("Shielded", Game1.YELLOW);
						}
					}
					// Drenched
					if (mon.status.Drenched == current_player)
					{
						if (mon.status.JustDrenched)
						{
							mon.status.JustDrenched = false;
						}
						else {
							mon.status.Drenched = null;
							mon.add_attack_text ("Drenched", Game1.YELLOW);
						}
					}
					// Immune
					if (mon.status.Immune == current_player)
					{
						if (mon.status.JustImmune)
						{
							mon.status.JustImmune = false;
						}
						else {
							mon.status.Immune = null;
							mon.add_attack_text ("Immune", Game1.YELLOW);
						}
					}
					// Reflect
					if (mon.status.Reflect == current_player)
					{
						if (mon.status.JustReflect)
						{
							mon.status.JustReflect = false;
						}
						else {
							mon.status.Reflect = null;
							mon.add_attack_text ("Reflect", Game1.YELLOW);
						}
					}
					// Lightning Heal
					if (mon.status.LightningHeal == current_player)
					{
						if (mon.status.JustLightningHeal)
						{
							mon.status.JustLightningHeal = false;
						}
						else {
							mon.status.LightningHeal = null;
							mon.add_attack_text ("Lightning Heal", Game1.YELLOW);
						}
					}
					// ShieldedAnimation
					if (mon.status.ShieldedAnimation == current_player)
					{
						if (mon.status.JustShieldedAnimation)
						{
							mon.status.JustShieldedAnimation = false;
						}
						else {
							mon.status.ShieldedAnimation = null;
							mon.enter_idle_animation();
						}
					}
					// Condition sprite related conditions
					for (int sprite_ind = 0; sprite_ind < mon.status.ConditionSprites.Count; sprite_ind++)
					{
						ConditionSprite cs = mon.status.ConditionSprites[sprite_ind];
						if (cs.EndShield && cs.BreachSource == current_player)
						{
							if (cs.JustShield)
							{
								cs.JustShield = false;
							}
							else {
								mon.RemoveConditionSprite(cs);
								sprite_ind--;
							}
						}
					}
					// update displayed status
					mon.displayStatus = new MonsterStatus(mon.status);
					mon.dequeue_attack_text();
				}
			}
			// Remove Monsters killed last turn
			for (int mon_ind = 0; mon_ind < monstersToDelete.Count; mon_ind++)
			{
				// Monsters that died during the previous turn are only deleted now. Up to this
				// point undo could still bring them back.
				monstersToDelete [mon_ind].Delete ();
			}
			monstersToDelete = new List<Monster> ();

			// Remove Sprites animated data from last round
			for (int sprite_ind = 0; sprite_ind < spritesToDelete.Count; sprite_ind++)
			{
				spritesToDelete [sprite_ind].Delete ();
			}
			spritesToDelete = new List<Sprite> ();

			// Change turn
			current_player_index++;
			if (current_player_index >= players.Count)
			{
				current_player_index = 0;
			}
			current_player = players[current_player_index];

			// Human and AI turns begin with the turn transition. The environment skips it and
			// starts at once.
			if (current_player.player_type != "environment")
			{
				current_player.turnTransition.start();
			}else{
				start_turn();
			}
		}

		/// <summary>
		/// Begins the current player's turn.
		/// </summary>
		public void start_turn()
		{
			// Execute beginning actions
			foreach (Player other_player in players)
			{
				foreach (Monster mon in other_player.monsters)
				{
					// Breached
					if (mon.status.Breached == current_player)
					{
						mon.status.Breached = null;
						mon.add_attack_text("Breached", Game1.YELLOW);
					}
					// Scorched
					if (mon.status.Scorched == current_player)
					{
						mon.status.Scorched = null;
						mon.add_attack_text("Scorched", Game1.YELLOW);
					}

					// Condition sprite related conditions
					for (int sprite_ind = 0; sprite_ind < mon.status.ConditionSprites.Count; sprite_ind++)
					{
						ConditionSprite cs = mon.status.ConditionSprites[sprite_ind];
						if (cs.EndBreach && cs.BreachSource == current_player)
						{
							mon.RemoveConditionSprite(cs);
							sprite_ind--;
						}
					}
					// update displayed status
					mon.displayStatus = new MonsterStatus(mon.status);
					mon.dequeue_attack_text();
				}
			}

			// Board input is enabled only on human turns.
			if (current_player.player_type == "human")
			{
				Game1.Instance.Can_Select = true;
			}else{
				Game1.Instance.Can_Select = false;
			}

			// beginning actions set
			start_actions = false;
			// queued attacks for the beginning of the current player's turn
			foreach (Monster mon in current_player.monsters)
			{
				// Each monster of the new player gets check_actions before its StartAttack, if
				// any, is queued.
				mon.check_actions();
				if (mon.StartAttack != null)
				{
					queue_attack(mon.StartAttack, mon.status.tile);
					start_actions = true;
				}
			}
			if (current_player.player_type == "human" && !start_actions)
			{
				// The undo history resets at the start of every human turn, so undo cannot reach
				// into an earlier turn. When start actions exist, attack_cleanup does this reset
				// after they finish.
				UndoList = new Stack<List<MonsterStatus>>();
			}
			if (current_player.player_type == "ai")
			{
				// Makes plan_next_ai_attack call start_ai before it uses choose_next_attack.
				current_player.ai_started = false;
			}

			attack_cleanup();
		}

		/// <summary>
		/// Attacks are queued to resolve at their proper time.
		/// </summary>
		/// <param name="attack">Attack to queue.</param>
		/// <param name="tile">Target tile for the attack.</param>
		public void queue_attack(Attack attack, Tile tile)
		{
			// Attacks run in the order they are queued.
			attack_queue.Enqueue(Tuple.Create<Attack, Tile>(attack, tile));
		}

		public void start_attack()
		{
			if (attack_queue.Count != 0)
			{
				Tuple<Attack, Tile> attack_info = attack_queue.Dequeue();

				// Entries named "end turn", "start turn", "act" and "select" are control steps.
				// Any other name is treated as a real attack.
				if (attack_info.Item1.name == "end turn")
				{
					end_turn();
				}else if (attack_info.Item1.name == "start turn") {
					start_turn();
				}	else if (attack_info.Item1.name == "act") {
					Console.WriteLine("Execute " + attack_info.Item1.name);
					attack_info.Item1.monster.use_actions();
					// For an AI monster with an end attack, the attack's area is shown through
					// ExecuteFakeArea and then FinishAttack is called directly. Otherwise the
					// chain continues through attack_cleanup.
					if (current_player.player_type == "ai" && attack_info.Item1.monster.EndAttack != null)
					{
						Attack attack = attack_info.Item1.monster.EndAttack;
						Tile target_tile = attack.monster.status.tile;
						selected_monster = attack.monster;
						select_attack (attack);
						attack.find_targets (null, false, false, false);
						List<Tile> area_tiles = attack.FindAreas (target_tile, null, false);
						foreach (Tile tile in area_tiles)
						{
							attack.ExecuteFakeArea (tile, selected_monster.status.tile);
						}
						FinishAttack ();
					}
					else {
						attack_cleanup ();
					}
				}	else if (attack_info.Item1.name == "select") {
					// Only records the selection and plays its animation.
					selected_monster = attack_info.Item1.monster;
					attack_info.Item1.monster.AnimateSelection();
				}
				else
				{
					// Snapshot for undo, taken before the attack changes anything: a status copy
					// of each monster on the board, walked column by column. No snapshot is taken
					// for AI turns or during start actions.
					if (current_player.player_type == "human" && !start_actions)
					{
						List<MonsterStatus> undos = new List<MonsterStatus>();
						for (int col_ind = 0; col_ind < width; col_ind++)
						{
							for (int row_ind = 0; row_ind < height; row_ind++)
							{
								Tile tile = board[col_ind, row_ind];
								if (tile.monster != null)
								{
									undos.Add(new MonsterStatus(tile.monster.status));
								}
							}
						}
						UndoList.Push(undos);
					}
					Attack attack = attack_info.Item1;
					// An attack that is no longer usable is dropped, and attack_cleanup moves on
					// to the next entry.
					if (attack.is_usable())
					{
						Tile target_tile = attack_info.Item2;
						// Start actions always target the attacker's own tile, whatever tile was
						// queued.
						if (attack.action_type == "start")
						{
							target_tile = attack.monster.status.tile;
						}
						// Input is locked and idle is false while the attack is carried out.
						Game1.Instance.Can_Select = false;
						idle = false;
						// select attack
						this.selected_monster = attack.monster;
						select_attack(attack);
						// find its targets
						attack.find_targets(null, false, false, true);
						selected_monster.animation = attack.animation;
						selected_monster.animation.start(target_tile);
						// apply the attack on the map
						attack.Execute(target_tile, selected_monster.status.tile);
						// check for leftover actions like fury charge
						attack.monster.check_actions();
					}
					else {
						attack_cleanup();
					}
				}
			}
		}

		public void FinishAttack()
		{
			// reposition monsters and update their displayed status
			for (int col_ind = 0; col_ind < width; col_ind++)
			{
				for (int row_ind = 0; row_ind < height; row_ind++)
				{
					Tile tile = board[col_ind, row_ind];
					// Brings draw_monster back in line with monster on every tile and snaps each
					// monster to its grid position.
					tile.draw_monster = tile.monster;
					if (tile.monster != null)
					{
						tile.monster.SetPositionToGrid(tile.x, tile.y);
						tile.monster.displayStatus = new MonsterStatus(tile.monster.status);
						tile.monster.dequeue_attack_text();
					}
				}
			}
			// If any killed monster is a commander, the first defeated player in list order gets
			// the end dialog. Player number 1 gets the retreat line and any other player gets the
			// defeat line. In that case neither the death animation nor attack_cleanup runs.
			if (dead_monsters.Count > 0)
			{
				// if Overseer died, let's call it a game and announce winner
				List<Player> defeated_players = new List<Player>();
				foreach (Monster dead in dead_monsters)
				{
					if (dead.commander)
					{
						defeated_players.Add(dead.player);
					}
				}
				foreach (Player player in players)
				{
					if (defeated_players.Contains(player))
					{
						if (player.number == 1)
						{
							new EndGameDialog(Game1.Instance.Sprite_Data["dialog_plain"], player.commander, "We need to retreat!");
						}else{
							new EndGameDialog(Game1.Instance.Sprite_Data["dialog_plain"], player.commander, "You have defeated me!");
						}
						break;
					}
				}
				// With no commander dead, the death animation plays for all of this attack's
				// victims.
				if (defeated_players.Count == 0)
				{
					// do death animation and to remove dead monsters
					death_animation.start(dead_monsters);
				}
			}
			else {
				// done with this chain of attacks, get back in control
				attack_cleanup();
			}
		}

		/// <summary>
		/// Moves the dead out of view and defers their deletion to change_turns, so undo can still
		/// restore them.
		/// </summary>
		public void clearDeadMonsters()
		{
			//clear animation now
			for (int ind = 0; ind < dead_monsters.Count; ind++)
			{
				dead_monsters[ind].SetPosition(-1000,-1000);
				monstersToDelete.Add(dead_monsters[ind]);
			}
			dead_monsters = new List<Monster>();
		}

		public void attack_cleanup()
		{
			// Called after every step of an attack chain, so the monster buttons are refreshed
			// each time.
			Game1.Instance.UpdateMonsterButtons();
			// An empty queue ends the chain. Otherwise start_attack takes the next entry, and that
			// path leads back here again.
			if (attack_queue.Count == 0)
			{
				deselect_attack();
				idle = true;
				if (endActions)
				{
					deselect();
					endActions = false;
					change_turns();
				}else{
					if (current_player.player_type == "human")
					{
						Game1.Instance.Can_Select = true;
						// Start attacks cannot be undone, so their snapshot history is dropped and
						// the selection cleared.
						if (start_actions)
						{
							// can't undo those
							start_actions = false;
							UndoList = new Stack<List<MonsterStatus>>();
							// deselect monster too
							deselect();
						}
					}
					// Deselects on non-human turns, or when the selected monster has already
					// acted. For non-human players it also clears start_actions.
					if (current_player.player_type != "human" || (selected_monster != null && selected_monster.status.acted) || start_actions)
					{
						deselect();
						start_actions = false;
					}
					if (current_player.player_type == "ai")
					{

						plan_next_ai_attack();
					}
					if (current_player.player_type == "environment")
					{
						// The environment's turn has no decisions, so its turn ends as soon as its
						// queue is empty.
						end_turn();
					}
				}
			}else{
				start_attack();
			}
		}

		/// <summary>
		/// Plans only when no attack is pending and the AI is not already thinking. The first call
		/// of a turn goes to start_ai and later calls go to choose_next_attack.
		/// </summary>
		public void plan_next_ai_attack()
		{
			if (attack_queue.Count == 0 && current_player.player_type == "ai" && !Game1.Instance.ai_thinking)
			{
				if (!current_player.ai_started)
				{
					current_player.start_ai();
				}else{
					current_player.choose_next_attack();
				}
				
			}
		}
	

		public void undo()
		{
			deselect_attack();
			deselect();

			// With an empty stack, undo only clears the selection.
			if (UndoList.Count > 0)
			{
				List<MonsterStatus> states = UndoList.Pop();
				
				// Clears every tile first, so a monster not in the snapshot stays off the board.
				for (int col_ind = 0; col_ind < width; col_ind++)
				{
					for (int row_ind = 0; row_ind < height; row_ind++)
					{
						Tile tile = board[col_ind, row_ind];
						tile.monster = null;
						tile.draw_monster = null;
					}
				}

				bool wasDead = false;
				foreach (MonsterStatus state in states)
				{
					// Reset for each entry. It checks the monster's current status before the
					// snapshot replaces it.
					wasDead = false;
					if (state.mon.status.dead)
					{
						wasDead = true;
					}
					// The popped copy becomes the live status, and displayStatus gets a separate
					// copy.
					state.mon.status = state;
					state.mon.displayStatus = new MonsterStatus(state);

					// update tile data
					state.tile.monster = state.mon;
					state.tile.draw_monster = state.mon;

					state.mon.SetPositionToGrid(state.tile.x, state.tile.y);
					// A monster that is dead now but alive in the snapshot is added back to its
					// player's list and removed from pending deletion.
					if (wasDead)
					{
						state.mon.player.monsters.Add(state.mon);
						state.mon.exit_hurt_animation();
						monstersToDelete.Remove(state.mon);
					}
					state.mon.ResetConditionSprites();
					state.mon.enter_idle_animation();
				}
				Game1.Instance.UpdateMonsterButtons();
			}
		}
	}
}
