/*
 * Builds one game unit from a string-keyed stat record in Game1.Instance.Monster_Data and keeps it
 * in step with its owning player, the stage and its tile. The constructor registers the unit with
 * its player and loads its sprites. It then turns the record's Attack fields into Attack objects,
 * derives the movement and AI fields from those attacks, places the unit on its tile, creates its
 * MonsterStatus and finally registers it with every AI player's DNA. The query methods read flags
 * and references from status, and three of them also decide whether a condition still holds on a
 * given player's turn. Damage, death and moves change status, the tile and the player and stage
 * lists. Update plays the hurt shake and shows queued floating numbers one at a time once
 * dequeue_attack_text starts playback. Condition sprites are kept in both dependent_sprites and
 * status.ConditionSprites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monster_Commander
{
    public class Monster : Sprite
    {

        /// <summary>
        /// Stage this unit acts on; the code reads its players, current_player, selected_monster,
        /// dead_monsters and spritesToDelete.
        /// </summary>
        public Stage stage { get; set; }

        /// <summary>
        /// Owning player; the constructor adds this unit to player.monsters and die removes it, and
        /// its team picks the facing and its player_type controls floating text.
        /// </summary>
        public Player player { get; set; }

        //Current status of monster, contains all temporary conditions
        public MonsterStatus status { get; set; }

        //Only for 3D view mode, status of monster at time of snapshot
        public MonsterStatus displayStatus { get; set; }

        /// <summary>
        /// Key into Game1.Instance.Monster_Data; the ids "random_overseer" and "overseer" also get
        /// randomly drawn spells in the constructor.
        /// </summary>
        public String mon_id { get; set; }
        public String name { get; set; }

        //Difficulty value, only used for campaign mode and extra challenges
        public int level { get; set; }

        //Base Stats ============================================

        //Starting Heart amount
        public int MaxHeart { get; set; }

        //How many tiles a monster can move, Reduced by Slow, Rooted and Stunned Status
        public int Move { get; set; }

        //The strike damage/healing will be subtracted from the base strike power
        public int StrikeDefense { get; set; }

        //The Fire damage/healing will be subtracted from the base Fire power
        public int FireDefense { get; set; }

        //The Ice damage/healing will be subtracted from the base Ice power
        public int IceDefense { get; set; }

        /// <summary>
        /// Set when the record's Commander field is non-empty, which also makes this unit the
        /// player's commander; if several such units are built for one player, the last one built
        /// wins.
        /// </summary>
        public bool commander { get; set; }

        //Whether or not this monster uses a terrain template
        public bool permanent_terrain { get; set; }

        //Whether or not this monster should always be rooted
        public bool permanent_rooted { get; set; }

        //Whether or not this monster should always be floating
        public bool permanent_floating { get; set; }

        //Whether or not this monster should never react to poison
        public bool permanent_resist_poison { get; set; }

        //If this monster has innate lightning heal
        public bool InherentLightningHeal { get; set; }

        //If this monster has innate rooted status
        public bool InherentRooted { get; set; }

        //When the monster is added to the field, this attack's effects are enacted on the monster.
        public Attack StartAttack { get; set; }

        //At the beginning of the monster's turn, this attack's effects are enacted on the monster.
        public Attack EndAttack { get; set; }

        //List of abilities this monster may use
        public List<Attack> attacks { get; set; }

        /// <summary>
        /// Either "standard" or "slow": the constructor sets "slow" when move_rate stays 0, and
        /// getAiType also reports "slow" while the unit is slowed.
        /// </summary>
        public string ai_type { get; set; }
        /// <summary>
        /// Largest GetRange among attacks with action_type "move" that have movement set, e.g. move
        /// attacks of range 2 and 4 give 4; stays 0 if there are none.
        /// </summary>
        public int move_rate { get; set; }
        /// <summary>
        /// Same maximum as move_rate, but taken over movement attacks whose action_type is "main".
        /// </summary>
        public int action_move_rate { get; set; }
        /// <summary>
        /// True when any movement attack has a RangeType other than "movement".
        /// </summary>
        public bool flier { get; set; }

        /// <summary>
        /// True when any attack has newpos set and a range above 1; can_move applies the same test
        /// but also needs the attack to be usable.
        /// </summary>
        public bool Movable { get; set; }
        ////////////////////////////////////////////////

        //Less used Properties ... Mostly visual stuff

        public bool default_draw_flip { get; set; }

        //True when the monster is taking damage
        public bool in_hurt_animation { get; set; }

        //Used to display the vibration effect when a monster is taking damage
        public int hurt_frame { get; set; }

        //True when the monster is dying
        public bool in_death_animation { get; set; }

        //If true, the monster does not display its Spirit Bar
        public bool hide_soul { get; set; }

        /// <summary>
        /// Hidden ring created by the constructor and added to dependent_sprites.
        /// </summary>
        public Sprite selection_circle { get; set; }

        /// <summary>
        /// Pending floating numbers; Update shows them one by one, paced by attackTextTimer.
        /// </summary>
        public Queue<AttackText> attack_text_queue { get; set; }

        public SpriteData idle_anim { get; set; }
        public SpriteData idle_shield_anim { get; set; }
        public SpriteData hurt_anim { get; set; }
        public SpriteData walk_anim { get; set; }
        public SpriteData walk_anim2 { get; set; }

        //3x3 picture of monster
        public SpriteData portrait { get; set; }
        //Square picture of monster
        public SpriteData smallPortrait { get; set; }


        //True if the monster has alternative sprites when its spirit is not fully depleted
        public bool alt_sprites_with_soul { get; set; }
        /// <summary>
        /// The four alternate sprites are looked up only when alt_sprites_with_soul is set and stay
        /// null otherwise; every use is guarded by that flag together with Soul &gt; 0.
        /// </summary>
        public SpriteData idle_anim_alt { get; set; }
        public SpriteData hurt_anim_alt { get; set; }
        public SpriteData walk_anim_alt { get; set; }
        public SpriteData walk_anim2_alt { get; set; }

        //Makes the selection circle and status icons elevate up and down while monster is selected
        AnimationSelect select_anim { get; set; }
        /// <summary>
        /// Optional extra animation; Update advances it each frame whenever it is not null.
        /// </summary>
        public Animation animation { get; set; }

        //If true, this monster must be close to another monster in order for its attacks to affect a tile
        public bool notarget { get; set; }

        /// <summary>
        /// Every stat key read below must exist in the record: a missing key makes the dictionary
        /// indexer throw KeyNotFoundException, and a non-numeric Level, Life, Move or defense value
        /// makes int.Parse throw. Flag fields count as set when they are any non-empty string.
        /// </summary>
        public Monster(Stage _stage, String _mon_id, Player _player, Tile _tile) : base(null, 0, 0, false, 0.5f, false, false, 0.5f, true, false, false)
        {
            this.stage = _stage;
            // An id missing from Monster_Data throws here, before any field is set.
            Dictionary<string, string> monster_stats = Game1.Instance.Monster_Data[_mon_id];
            this.mon_id = _mon_id;
            this.player = _player;
            // Registration with the player comes first, so the unit is in player.monsters before
            // the rest of construction runs.
            this.player.monsters.Add(this);
            Draw_Flip = false;
            default_draw_flip = false;
            if (this.player.team == 2) // Team 2 has commanders facing the other way
            {
                Draw_Flip = true;
                default_draw_flip = true;
            }

            this.select_anim = new AnimationSelect(this);

            this.name = monster_stats["Name"];
            this.level = int.Parse(monster_stats["Level"]);

            this.commander = false;
            if (monster_stats["Commander"] != "")
            {
                this.commander = true;
                this.player.commander = this;
            }

            // MaxHeart, Move and the three defenses are parsed as plain integers; no range is
            // enforced here.
            this.MaxHeart = int.Parse(monster_stats["Life"]);
            this.Move = int.Parse(monster_stats["Move"]);
            this.StrikeDefense = int.Parse(monster_stats["StrikeDefense"]);
            this.FireDefense = int.Parse(monster_stats["FireDefense"]);
            this.IceDefense = int.Parse(monster_stats["IceDefense"]);
            this.permanent_terrain = false;
            if (monster_stats["Terrain"] != "")
            {
                this.permanent_terrain = true;
            }
            this.permanent_rooted = false;
            if (monster_stats["Rooted"] != "")
            {
                this.permanent_rooted = true;
            }
            this.permanent_floating = false;
            if (monster_stats["Float"] != "")
            {
                this.permanent_floating = true;
            }
            this.permanent_resist_poison = false;
            this.InherentLightningHeal = false;
            if (monster_stats["LightningHeal"] != "")
            {
                this.InherentLightningHeal = true;
            }

            // The sprite group is loaded before the Sprite_Data lookups that follow.
            Game1.Instance.LoadSprites("Monsters/" + monster_stats["SpriteGroup"]);
            idle_anim = Game1.Instance.Sprite_Data[monster_stats["IdleSprite"]];
            // Falls back to the plain idle sprite so idle_shield_anim is never left unset when the
            // record has no shield sprite.
            idle_shield_anim = idle_anim;
            if (monster_stats["IdleShieldSprite"] != "")
            {
                idle_shield_anim = Game1.Instance.Sprite_Data[monster_stats["IdleShieldSprite"]];
            }
            hurt_anim = Game1.Instance.Sprite_Data[monster_stats["HurtSprite"]];
            walk_anim = Game1.Instance.Sprite_Data[monster_stats["WalkSprite"]];
            walk_anim2 = Game1.Instance.Sprite_Data[monster_stats["WalkBackSprite"]];

            portrait = Game1.Instance.Sprite_Data[monster_stats["PortraitSprite"]];
            smallPortrait = Game1.Instance.Sprite_Data[monster_stats["SmallPortraitSprite"]];

            // Starts in the plain idle pose even when alternate sprites exist;
            // enter_idle_animation picks the alternate pose later on.
            this.SetAnimation(idle_anim, false);

            alt_sprites_with_soul = false;
            if (monster_stats["AltSpritesWithSoul"] != "")
            {
                this.alt_sprites_with_soul = true;
            }
            if (alt_sprites_with_soul)
            {
                idle_anim_alt = Game1.Instance.Sprite_Data[monster_stats["IdleSpriteAlt"]];
                hurt_anim_alt = Game1.Instance.Sprite_Data[monster_stats["HurtSpriteAlt"]];
                walk_anim_alt = Game1.Instance.Sprite_Data[monster_stats["WalkSpriteAlt"]];
                walk_anim2_alt = Game1.Instance.Sprite_Data[monster_stats["WalkBackSpriteAlt"]];


            }

            hide_soul = false;
            if (monster_stats["HideSoul"] != "")
            {
                this.hide_soul = true;
            }

            in_hurt_animation = false;
            hurt_frame = 0;
            in_death_animation = false;
            Default_Draw_Depth = 0.5509995f;

            // The circle starts at the unit's current draw position and facing, and is added to
            // dependent_sprites.
            this.selection_circle = new Sprite(Game1.Instance.Sprite_Data["monster_circle"], Draw_X, Draw_Y, Draw_Flip, 0.5f, false, false, 0.5f, true, false, false);
            this.selection_circle.Default_Draw_Depth = 0.5749995f;
            this.selection_circle.Visible = false;
            this.dependent_sprites.Add(this.selection_circle);

            // StartAttack and EndAttack stay null when their fields are empty; they are built with
            // the kinds "start" and "end" instead of "normal".
            if (monster_stats["StartAttack"] != "")
            {
                StartAttack = new Attack(stage, this, monster_stats["StartAttack"], "start");
            }
            if (monster_stats["EndAttack"] != "")
            {
                EndAttack = new Attack(stage, this, monster_stats["EndAttack"], "end");
            }

            // Slots Attack1 to Attack8 are added in slot order, and empty slots are skipped, so
            // list positions do not match slot numbers: if only Attack1 and Attack3 are filled,
            // attacks[1] is Attack3.
            attacks = new List<Attack>();
            if (monster_stats["Attack1"] != "")
            {
                this.attacks.Add(new Attack(stage, this, monster_stats["Attack1"], "normal"));
            }
            if (monster_stats["Attack2"] != "")
            {
                this.attacks.Add(new Attack(stage, this, monster_stats["Attack2"], "normal"));
            }
            if (monster_stats["Attack3"] != "")
            {
                this.attacks.Add(new Attack(stage, this, monster_stats["Attack3"], "normal"));
            }
            if (monster_stats["Attack4"] != "")
            {
                this.attacks.Add(new Attack(stage, this, monster_stats["Attack4"], "normal"));
            }
            if (monster_stats["Attack5"] != "")
            {
                this.attacks.Add(new Attack(stage, this, monster_stats["Attack5"], "normal"));
            }
            if (monster_stats["Attack6"] != "")
            {
                this.attacks.Add(new Attack(stage, this, monster_stats["Attack6"], "normal"));
            }
            if (monster_stats["Attack7"] != "")
            {
                this.attacks.Add(new Attack(stage, this, monster_stats["Attack7"], "normal"));
            }
            if (monster_stats["Attack8"] != "")
            {
                this.attacks.Add(new Attack(stage, this, monster_stats["Attack8"], "normal"));
            }

            // Adds 4 distinct spells, drawn from the 17-name basic list, after any fixed attacks.
            // A name already drawn is redrawn until it is new, which always ends because 4 is less
            // than 17.
            if (mon_id == "random_overseer")
            {
                List<string> randomSpellsNames = new List<string>();
                for (int i = 0; i < 4; i++)
                {
                    String randomSpellName = randomBasicSpell();
                    while (randomSpellsNames.Contains(randomSpellName))
                    {
                        randomSpellName = randomBasicSpell();
                    }
                    randomSpellsNames.Add(randomSpellName);
                    Console.WriteLine(randomSpellName);
                    attacks.Add(new Attack(stage, this, randomSpellName, "normal"));
                }

            }
            // Same scheme as above, but with 6 distinct spells drawn from the 29-name list of
            // randomSpell.
            if (mon_id == "overseer")
            {
                List<string> randomSpellsNames = new List<string>();
                for (int i = 0; i < 6; i++)
                {
                    String randomSpellName = randomSpell();
                    while (randomSpellsNames.Contains(randomSpellName))
                    {
                        randomSpellName = randomSpell();
                    }
                    randomSpellsNames.Add(randomSpellName);
                    Console.WriteLine(randomSpellName);
                    attacks.Add(new Attack(stage, this, randomSpellName, "normal"));
                }

            }

            // These derived fields must be set after all attacks, random ones included, are in the
            // list, because each of them is computed from that list.
            this.ai_type = "standard";
            this.move_rate = 0;
            this.action_move_rate = 0;
            this.flier = false;
            // One pass feeds three results: move_rate from "move" attacks, action_move_rate from
            // "main" attacks, and flier from any movement attack whose range type is not plain
            // movement.
            foreach (Attack check in this.attacks)
            {
                if (check.action_type == "move")
                {
                    if (check.movement)
                    {
                        if (check.GetRange() > this.move_rate)
                        {
                            this.move_rate = check.GetRange();
                        }
                    }
                }
                if (check.action_type == "main")
                {
                    if (check.movement)
                    {
                        if (check.GetRange() > this.action_move_rate)
                        {
                            this.action_move_rate = check.GetRange();
                        }
                    }
                }
                if (check.movement)
                {
                    if (check.RangeType != "movement")
                    {
                        this.flier = true;
                    }
                }
            }
            // A unit with no movement attack of the "move" kind is treated by the AI as slow.
            if (this.move_rate == 0)
            {
                this.ai_type = "slow";
            }

            // notarget becomes true as soon as any attack is an immunizer; it is never cleared
            // once set.
            notarget = false;
            foreach (Attack a in attacks)
            {
                if (a.immunizer)
                {
                    notarget = true;
                }
            }

            Movable = false;
            foreach (Attack a in attacks)
            {
                if (a.newpos && a.GetRange() > 1)
                {
                    Movable = true;
                }
            }


            // A timer of -1 means no text is playing; dequeue_attack_text starts playback from
            // there.
            attack_text_queue = new Queue<AttackText>();
            attackTextTimer = -1;

            // Only draw_monster is set on the tile here; move_to and die work through
            // status.tile.monster instead.
            _tile.draw_monster = this;

            this.SetPositionToGrid(_tile.x, _tile.y);
            this.status = new MonsterStatus(this, _tile, this.MaxHeart, 0);
            displayStatus = new MonsterStatus(this.status);
            // Every AI-controlled player gets DNA for this unit, whichever team it is on, and this
            // happens only after status exists.
            foreach (Player p in stage.players)
            {
                if (p.player_type == "ai")
                {
                    p.ai_dna.AddMonsterDNA(this);
                }
            }
        }

        /// <summary>
        /// Picks uniformly from 17 names using the shared Game1.Instance.random, so repeats are
        /// possible; callers that need distinct names redraw on their own.
        /// </summary>
        public String randomBasicSpell()
        {
            String[] randomSpellNames = { "spell_blast", "spell_fireball", "spell_frostball", "spell_ice_spike", "spell_heal", "spell_healing_winds",
                                          "spell_heat_wave", "spell_inferno", "spell_lightning_bolt", "spell_doom", "spell_healing_circle", "spell_cold_snap",
                                          "spell_cleansing_rain", "spell_immolation", "spell_lightning_storm", "spell_smite", "spell_miracle"};
            int randomNumber = Game1.Instance.random.Next(randomSpellNames.Length);
            return randomSpellNames[randomNumber];
        }

        /// <summary>
        /// Picks uniformly from 29 names; this list contains all 17 basic names plus 12 more.
        /// </summary>
        public String randomSpell()
        {
            String[] randomSpellNames = { "spell_meditation", "spell_blast", "spell_force_shield", "spell_fireball", "spell_frostball",
                                            "spell_blinding_flash", "spell_ice_spike", "spell_dispel_field", "spell_heavy_rain", "spell_heal",
                                            "spell_heavy_fog", "spell_healing_winds", "spell_heat_wave", "spell_stoneskin", "spell_inferno",
                                            "spell_lightning_bolt", "spell_doom", "spell_firestorm", "spell_healing_circle", "spell_ash_storm",
                                            "spell_nullify", "spell_cold_snap", "spell_cleansing_rain", "spell_absolute_immunity", "spell_full_restoration",
                                            "spell_immolation", "spell_lightning_storm", "spell_smite", "spell_miracle"};
            int randomNumber = Game1.Instance.random.Next(randomSpellNames.Length);
            return randomSpellNames[randomNumber];
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////

        //Get the amount of tiles the monster can travel onto this turn.
        public int FindMove()
        {
            return this.Move;
        }

        //Get the amount of damage the monster takes from strike damage
        public int FindStrikeDefense()
        {
            return this.StrikeDefense;
        }

        //Get the amount of damage the monster takes from fire damage
        public int FindFireDefense()
        {
            return this.FireDefense;
        }

        //Get the amount of damage the monster takes from ice damage
        public int FindIceDefense()
        {
            return this.IceDefense;
        }

        //Get the monster's ai type. Slow or standard.
        public String getAiType()
        {
            // A slowed unit always reports "slow", whatever ai_type the constructor set.
            String ai = this.ai_type;
            if (FindSlow())
            {
                ai = "slow";
            }
            return ai;
        }


        //Check if the monster has been inflicted with Lightning Heal
        public Boolean FindLightningHeal()
        {
            // True for an innate heal or for a LightningHeal reference held in status.
            Boolean check = false;
            if (InherentLightningHeal)
            {
                check = true;
            }
            if (status.LightningHeal != null)
            {
                check = true;
            }
            return check;
        }

        //Check if the monster has been inflicted with Slow
        public Boolean FindSlow()
        {
            Boolean check = false;
            // Temporary and permanent Slow count alike.
            if (status.Slow || status.PermSlow)
            {
                check = true;
            }
            return check;
        }

        //Check if the monster has been inflicted with Weak
        public Boolean FindWeak()
        {
            Boolean check = false;
            // Temporary and permanent Weak count alike.
            if (status.Weak || status.PermWeak)
            {
                check = true;
            }
            return check;
        }

        //Returns the monster challenged, null if there is none
        public Monster FindChallenged()
        {
            // Returns whatever status.Challenged refers to, or null.
            return status.Challenged;
        }

        //Checks if the monster is challenged by a monster outside the given tiles
        public Boolean ChallengedFromOutside(List<Tile> areas)
        {
            // True only when a challenger exists and no tile in areas holds it. With an empty
            // list, any challenger counts as outside; with no challenger the result is false.
            Boolean check = false;
            if (FindChallenged() != null)
            {
                check = true;
                foreach (Tile tile in areas)
                {
                    if (tile.monster == FindChallenged())
                    {
                        check = false;
                    }
                }
            }
            return check;
        }

        //Check if the monster has been inflicted with Immune
        public Boolean FindImmune()
        {
            // Unlike FindShielded, this has no permanent form to check.
            Boolean check = false;
            if (status.Immune != null)
            {
                check = true;
            }
            return check;
        }

        //Check if the monster has been inflicted with Immune that still lasts this turn
        public Boolean FindImmuneOnTurn(Player player)
        {
            // While JustImmune is set, the status always counts. Otherwise it lapses when the
            // number stored with Immune lies in the cyclic player range from the current player up
            // to, but not including, the asked player. For example, with current 1, asked 3 and
            // stored 2, the status lapses; with current 2, asked 0 and stored 3, it lapses through
            // the wrap-around branch; with stored 1, it holds. If the asked player is the current
            // one, neither branch runs and the status holds.
            Boolean check = false;
            if (status.Immune != null)
            {
                check = true;
                if (!status.JustImmune)
                {
                    int turnNumber = stage.current_player.number;
                    int playerNumber = status.Immune.number;
                    int turnCheck = player.number;
                    if (turnCheck > turnNumber)
                    {
                        if (playerNumber >= turnNumber &&
                            playerNumber < turnCheck)
                        {
                            check = false;
                        }
                    }
                    else if (turnCheck < turnNumber)
                    {
                        if (playerNumber >= turnNumber ||
                            playerNumber < turnCheck)
                        {
                            check = false;
                        }
                    }
                }
            }
            return check;
        }

        //Check if the monster has been inflicted with Shielded
        public Boolean FindShielded()
        {
            Boolean check = false;
            // A permanent shield counts even when no Shielded reference is set.
            if (status.Shielded != null || status.PermShielded)
            {
                check = true;
            }
            return check;
        }

        //Check if the monster has been inflicted with Shielded that still lasts this turn
        public Boolean FindShieldedOnTurn(Player player)
        {
            // Uses the same cyclic turn window as FindImmuneOnTurn, but a permanent shield then
            // forces the result back to true.
            Boolean check = false;
            if (status.Shielded != null)
            {
                check = true;
                if (!status.JustShielded)
                {
                    int turnNumber = stage.current_player.number;
                    int playerNumber = status.Shielded.number;
                    int turnCheck = player.number;
                    if (turnCheck > turnNumber)
                    {
                        if (playerNumber >= turnNumber &&
                            playerNumber < turnCheck)
                        {
                            check = false;
                        }
                    }
                    else if (turnCheck < turnNumber)
                    {
                        if (playerNumber >= turnNumber ||
                            playerNumber < turnCheck)
                        {
                            check = false;
                        }
                    }
                }
            }
            if (status.PermShielded)
            {
                check = true;
            }
            return check;
        }

        //Check if the monster has been inflicted with Drenched
        public Boolean FindDrenched()
        {
            Boolean check = false;
            if (status.Drenched != null)
            {
                check = true;
            }
            return check;
        }
        //Check if the monster has been inflicted with Drenched that still lasts this turn
        public Boolean FindDrenchedOnTurn(Player player)
        {
            // Uses the same cyclic turn window as FindImmuneOnTurn, with JustDrenched and the
            // number stored with Drenched.
            Boolean check = false;
            if (status.Drenched != null)
            {
                check = true;
                if (!status.JustDrenched)
                {
                    int turnNumber = stage.current_player.number;
                    int playerNumber = status.Drenched.number;
                    int turnCheck = player.number;
                    if (turnCheck > turnNumber)
                    {
                        if (playerNumber >= turnNumber &&
                            playerNumber < turnCheck)
                        {
                            check = false;
                        }
                    }
                    else if (turnCheck < turnNumber)
                    {
                        if (playerNumber >= turnNumber ||
                            playerNumber < turnCheck)
                        {
                            check = false;
                        }
                    }
                }
            }
            return check;
        }
        //Move to a new tile
        public void move_to(Tile new_tile)
        {
            // The old tile is cleared before the new one is assigned, so moving onto the same tile
            // still leaves this unit recorded on it.
            status.tile.monster = null;
            this.status.tile = new_tile;
            status.tile.monster = this;
        }

        //Take damage
        public void damage(int amount)
        {
            // A negative amount heals. die runs whenever Heart ends at or below 0, even for zero
            // or negative amounts. Then a red number is queued for damage and a green one for
            // healing, e.g. amount -3 shows "+3"; an amount of 0 queues no text.
            status.Heart -= amount;
            if (status.Heart <= 0)
            {
                die();
            }
            if (amount > 0)
            {
                this.add_attack_text("" + amount, Game1.RED);
            }
            else if (amount < 0)
            {
                this.add_attack_text("+" + (-amount), Game1.GREEN);
            }
        }
        //Gain spirit or convert spirit to life
        public void change_sp(int amount)
        {
            // Spirit is floored at 0 but has no upper limit, e.g. Soul 2 with amount -5 becomes 0.
            status.Soul += amount;
            if (status.Soul < 0)
            {
                status.Soul = 0;
            }
        }
        public void die()
        {
            // Marks the unit dead, frees its tile, drops it from its player and queues it in
            // stage.dead_monsters; the death animation is started separately through
            // enter_death_animation.
            this.status.dead = true;
            this.status.tile.monster = null;
            this.player.monsters.Remove(this);
            this.stage.dead_monsters.Add(this);
        }

        //Done with turn
        public void use_actions()
        {
            // All three action kinds are marked spent before acted is recomputed, so any attack
            // that reports itself usable after this still clears acted.
            status.did_main = true;
            status.did_move = true;
            status.did_minor = true;
            check_actions();
        }
        //Check if any actions are still available
        public void check_actions()
        {
            // acted stays true only when no attack is usable, so a unit with no attacks always
            // counts as acted.
            status.acted = true;
            foreach (Attack item in attacks)
            {
                if (item.is_usable())
                {
                    status.acted = false;
                }
            }
        }
        //Check if a move action is usable (does not check for adjacent allies)
        public Boolean can_move()
        {
            // Returns true at the first usable attack that repositions the unit by more than one
            // tile; the caller still has to check for adjacent allies.
            foreach (Attack item in attacks)
            {
                if (item.newpos)
                {
                    if (item.is_usable())
                    {
                        if (item.GetRange() > 1)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        //Check if the move action does not need an enemy for it to occur
        public Boolean can_easily_move()
        {
            // A slowed unit never qualifies. Otherwise this needs a usable movement attack that is
            // not a "main" action and has a range above 1.
            foreach (Attack item in attacks)
            {
                if (FindSlow() == false && item.movement)
                {
                    if (item.is_usable())
                    {
                        if (item.action_type != "main")
                        {
                            if (item.GetRange() > 1)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        //Update animation if there is one playing
        public override void Update()
        {
            // hurt_frame counts updates, and every 4th update flips Shake_X_Offset between 1 and
            // -1, starting from 1 when the offset is 0 or below, which gives the vibration.
            if (in_hurt_animation)
            {
                hurt_frame += 1;
                while (this.hurt_frame >= 4)
                {
                    this.hurt_frame -= 4;
                    if (this.Shake_X_Offset <= 0)
                    {
                        this.Shake_X_Offset = 1;
                    }
                    else
                    {
                        this.Shake_X_Offset = -1;
                    }
                }
            }
            // When the timer reaches 0, the next text appears at the unit's draw position; if more
            // remain, the timer is set to 48 so the next one appears 48 updates later. Since the
            // timer keeps dropping after the last text, it goes negative and playback stops.
            if (attackTextTimer == 0)
            {
                AttackText nextText = attack_text_queue.Dequeue();
                nextText.Activate(this.Draw_X, this.Draw_Y);
                if (attack_text_queue.Count > 0)
                {
                    attackTextTimer = 48;
                }
            }
            attackTextTimer--;
            base.Update();
            if (animation != null)
            {
                animation.update();
            }
        }

        //Start vibrating because monster was damaged
        public void enter_hurt_animation()
        {
            // No hurt pose is shown while this unit is the selected one; otherwise the alternate
            // hurt sprite is used while spirit remains.
            if (!stage.selected_monster.Equals(this))
            {
                if (alt_sprites_with_soul && status.Soul > 0)
                {
                    this.SetAnimation(hurt_anim_alt, false);
                }
                else
                {
                    this.SetAnimation(hurt_anim, false);
                }
                this.in_hurt_animation = true;
            }
        }

        //Stop vibrating because monster is no longer taking damage
        public void exit_hurt_animation()
        {
            // The idle pose is set first, then the shake offset is zeroed so the sprite comes back
            // to rest in place.
            this.enter_idle_animation();
            this.in_hurt_animation = false;
            this.Shake_X_Offset = 0;
        }

        //Play death animation because monster was killed
        public void enter_death_animation()
        {
            // Clears the hurt state and shake before switching to the hurt sprite as the death
            // pose, then hides the unit.
            this.exit_hurt_animation();
            if (alt_sprites_with_soul && status.Soul > 0)
            {
                this.SetAnimation(hurt_anim_alt, false);
            }
            else
            {
                this.SetAnimation(hurt_anim, false);
            }
            this.in_death_animation = true;
            this.Visible = false;
        }


        //Enter the idle pose of the monster
        public void enter_idle_animation()
        {
            // Pose priority: the alternate idle sprite while spirit remains, then the shield idle
            // sprite if ShieldedAnimation is set, then the plain idle sprite.
            if (alt_sprites_with_soul && status.Soul > 0)
            {
                this.SetAnimation(idle_anim_alt, false);
            }
            else if (status.ShieldedAnimation != null)
            {
                this.SetAnimation(idle_shield_anim, false);
            }
            else
            {
                this.SetAnimation(idle_anim, false);
            }
            if (FindSlow())
            {
                // This method sets Slowed while the unit is slowed; it does not clear it here.
                this.Slowed = true;
            }
            // Facing is reset by team, undoing any flip set while walking.
            if (this.player.team == 2)
            {
                this.Draw_Flip = true;
            }
            else
            {
                this.Draw_Flip = false;
            }
        }

        public void add_attack_text(String text, Color color)
        {
            // Units owned by the "environment" player never queue floating text.
            if (player.player_type != "environment")
            {
                attack_text_queue.Enqueue(new AttackText(text, color));
            }
        }

        /// <summary>
        /// Playback timer for attack_text_queue: -1 or below means idle, 0 means show the next text
        /// now, and positive values count down to it.
        /// </summary>
        int attackTextTimer;
        public void dequeue_attack_text()
        {
            // With numbers turned on, this only starts playback when it is idle and text is
            // waiting. With them turned off, it deletes every queued text and leaves the timer
            // idle.
            if (Game1.Instance.DisplayNumbers)
            {
                if (attackTextTimer < 0 && attack_text_queue.Count > 0)
                {
                    attackTextTimer = 0;
                }
            }
            else
            {
                while (attack_text_queue.Count > 0)
                {
                    AttackText nextText = attack_text_queue.Dequeue();
                    nextText.Delete();
                }
                attackTextTimer = -1;
            }
        }


        public void RemoveConditionSprite(ConditionSprite dependent)
        {
            // For a ReverseOut sprite, a separate Sprite with the same data, position, facing and
            // depth is created before the original is removed.
            if (dependent.ReverseOut)
            {
                new Sprite(dependent.data, dependent.Draw_X, dependent.Draw_Y, dependent.Draw_Flip, dependent.Draw_Depth,
                    true, false, 0.5f, true, true, false);
            }
            // The sprite is detached from both lists, moved far off-screen and handed to
            // stage.spritesToDelete, so it is removed in two steps.
            this.dependent_sprites.Remove(dependent);
            status.ConditionSprites.Remove(dependent);
            dependent.SetPosition(-1000, -1000);
            stage.spritesToDelete.Add(dependent);
        }
        public void AddConditionSprite(ConditionSprite dependent)
        {
            // The sprite goes into both lists so ResetConditionSprites sees them as matching, and
            // it is placed on the unit's current tile.
            this.dependent_sprites.Add(dependent);
            status.ConditionSprites.Add(dependent);
            dependent.SetPositionToGrid(status.tile.x, status.tile.y);
        }

        public void ResetConditionSprites()
        {
            // First pass: drops condition sprites no longer in status. The i-- is needed because
            // removal shifts later items down; e.g. with [A, B] and A removed, B moves to index 0
            // and would otherwise be skipped.
            for (int i = 0; i < dependent_sprites.Count; i++)
            {
                Sprite check = dependent_sprites[i];
                if (check is ConditionSprite && !status.ConditionSprites.Contains(check))
                {
                    RemoveConditionSprite((ConditionSprite)check);
                    i--;
                }
            }
            // Second pass: attaches any status sprite missing from dependent_sprites and places it
            // on the current tile.
            foreach (ConditionSprite condition in status.ConditionSprites)
            {
                if (!dependent_sprites.Contains(condition))
                {
                    dependent_sprites.Add(condition);
                    condition.SetPositionToGrid(status.tile.x, status.tile.y);
                }
            }
        }
        /// <summary>
        /// Builds display labels for any status passed in, such as status or displayStatus.
        /// inherent adds the innate traits first, and stronger conditions hide weaker ones: Immune
        /// hides Reflect, Lightning Heal, Shielded, Breached, Scorched and Drenched.
        /// </summary>
        public List<String> listConditions(Boolean inherent, MonsterStatus stat)
        {
            List<String> result = new List<string>();
            if (inherent)
            {
                if (commander)
                {
                    result.Add("Commander");
                }
                if (InherentLightningHeal)
                {
                    result.Add("Permanent Lightning Heal");
                }
                if (InherentRooted)
                {
                    result.Add("Permanently Rooted");
                }
            }
            // Breached outranks Shielded, so a unit that is both permanently shielded and
            // permanently breached lists only "Permanently Breached".
            if (stat.PermShielded && !stat.PermBreached)
            {
                result.Add("Permanently Shielded");
            }
            if (stat.PermBreached)
            {
                result.Add("Permanently Breached");
            }
            if (stat.PermScorched)
            {
                result.Add("Permanently Scorched");
            }
            if (stat.PermStunned)
            {
                result.Add("Permanently Stunned");
            }
            if (stat.PermRooted && !InherentRooted)
            {
                result.Add("Permanently Rooted");
            }
            if (stat.PermSlow && !stat.PermStunned)
            {
                result.Add("Permanently Slow");
            }
            // Permanent Weak and Strong cancel each other out, so when both are set neither label
            // appears.
            if (stat.PermWeak && !stat.PermStrong)
            {
                result.Add("Permanently Weak");
            }
            if (stat.PermStrong && !stat.PermWeak)
            {
                result.Add("Permanently Strong");
            }
            if (stat.Poisoned)
            {
                result.Add("Poisoned");
            }
            if (stat.Immune != null)
            {
                result.Add("Immune");
            }
            if (stat.Reflect != null && stat.Immune == null)
            {
                result.Add("Reflect");
            }
            if (stat.LightningHeal != null && !InherentLightningHeal && stat.Immune == null)
            {
                result.Add("Lightning Heal");
            }
            if (stat.Shielded != null && !stat.PermShielded && stat.Immune == null && stat.Breached == null)
            {
                result.Add("Shielded");
            }
            if (stat.Breached != null && !stat.PermBreached && stat.Immune == null)
            {
                result.Add("Breached");
            }
            if (stat.Scorched != null && !stat.PermScorched && stat.Immune == null)
            {
                result.Add("Scorched");
            }
            if (stat.Drenched != null && stat.Immune == null)
            {
                result.Add("Drenched");
            }
            // Fake flags hide the temporary Stunned, Rooted, Slow and Weak labels.
            if (stat.Stunned && !stat.PermStunned && !stat.FakeStunned)
            {
                result.Add("Stunned");
            }
            if (stat.Rooted && !InherentRooted && !stat.PermRooted && !stat.FakeRooted)
            {
                result.Add("Rooted");
            }
            // Slow is hidden under a real Stun, but it still shows when the Stun is fake, e.g.
            // Slow with a fake Stun lists "Slow".
            if (stat.Slow && !stat.PermStunned && !stat.PermSlow && (!stat.Stunned || stat.FakeStunned) && !stat.FakeSlow)
            {
                result.Add("Slow");
            }
            if (stat.Weak && !stat.PermWeak && !stat.Strong && !stat.FakeWeak)
            {
                result.Add("Weak");
            }
            if (stat.Strong && !stat.PermStrong && (!stat.Weak || stat.FakeWeak))
            {
                result.Add("Strong");
            }
            // Challenged is hidden while any real Weak applies, temporary or permanent.
            if (stat.Challenged != null && !stat.PermWeak && (!stat.Weak || stat.FakeWeak) && !stat.FakeChallenged)
            {
                result.Add("Challenged");
            }
            return result;
        }

        public void AnimateSelection()
        {
            // Starts the bobbing of the selection circle and status icons.
            select_anim.start();
        }


    }
}
