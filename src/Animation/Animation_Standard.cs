/*
 * Plays one attack from wind-up to cleanup. The attacker faces the target and may charge, fly or
 * shift in place. At the key frame, or once movement ends, it fires any projectiles. Whenever an
 * impact countdown reaches zero it applies effect sprites, condition sprites, cures and hurt
 * animations to monsters in range. Impacts can spread outward ring by ring, by Manhattan distance
 * from the target, up to the attack's area. update drives every phase through counters reset in
 * start, so start must run before the first update. The animation finishes only after the attacker
 * is idle and the end countdown has run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monster_Commander
{
    public class AnimationStandard : Animation
    {
        /// <summary>
        /// Frames between the last impact and finish(). This value is copied into end_duration once
        /// every ring and projectile has landed.
        /// </summary>
        int cooldown_time = 36;
        bool fired;
        bool idle;

        bool draw_back;
        bool draw_flip;

        string move_type = "none";

        /// <summary>
        /// End countdown: -1 means not started and a positive value counts down once per update. A
        /// value of 0 together with idle ends the animation.
        /// </summary>
        int end_duration;
        bool no_cooldown;

        /// <summary>
        /// Animation frame at which a stationary attack fires, or at which a moving attack begins
        /// its movement.
        /// </summary>
        int key_frame;

        SpriteData anim1;
        SpriteData anim2;

        Tile tile;
        Tile start_tile;
        /// <summary>
        /// Tiles from FindAreas with its last argument false; only monsters on these tiles receive
        /// hits.
        /// </summary>
        List<Tile> areas;
        /// <summary>
        /// Tiles from FindAreas with its last argument true; every impact pass walks these to place
        /// effect sprites.
        /// </summary>
        List<Tile> effect_areas;

        SpriteData effect_main;
        SpriteData effect;
        /// <summary>
        /// Frames between rings of a spreading effect; 0 applies every effect tile in one pass.
        /// </summary>
        int effect_spread;
        bool effect_only_on_hit;

        /// <summary>
        /// Ring currently being applied, followed by the two impact countdowns. Each countdown
        /// triggers an impact pass in the update where it equals zero and keeps falling afterwards.
        /// The second countdown belongs to a second projectile.
        /// </summary>
        int current_effect_radius;
        int next_radius_growth;
        int next_radius_growth2;

        bool first_hit;

        SpriteData projectile;
        SpriteData projectile_back;
        int projectile_duration;
        double projectile_accel;
        bool projectile2;
        int projectile2_duration;
        /// <summary>
        /// When set, projectiles fly from the player's controlled soul wells to the attacker,
        /// instead of from the attacker to the target.
        /// </summary>
        bool accumulate;

        int explode_screenshake;
        int explode_screenshake_duration;
        int hit_screenshake;
        int hit_screenshake_duration;

        SpriteData condition_sprite;
        SpriteData condition_sprite_back;
        bool condition_sprite_halt;
        bool condition_sprite_reverse;
        bool condition_sprite_end_slow;
        bool condition_sprite_end_bolster;
        bool condition_sprite_end_breach;
        bool condition_sprite_end_shield;
        bool condition_sprite_end_act;

        SpriteData move_anim;
        SpriteData move_anim2;
        SpriteData move_end_anim;
        SpriteData move_end_anim2;
        /// <summary>
        /// Vertical offset added to the drawn position on each update of a free move.
        /// </summary>
        int move_y;
        double fly_accel;
        int move_time;
        bool moved;
        int move_timer;
        bool move_finished;
        Tile last_tile;
        Tile next_tile;
        int tile_index;
        List<Tile> tile_path;
        int shiftx;
        int shifty;
        /// <summary>
        /// Frames spent on the current charge step; a step lasts 8 frames.
        /// </summary>
        int movement_timer;

        /// <summary>
        /// Fly motion in screen space. true_x and true_y hold unrounded positions, x_speed and
        /// y_speed the straight-line velocity, and vspeed the vertical arc speed added on top.
        /// </summary>
        double x_speed;
        double y_speed;
        double vspeed;
        double true_x;
        double true_y;

        /// <summary>
        /// Ground-level y for the detached selection circle, so it slides along the board while the
        /// monster arcs above it.
        /// </summary>
        double circle_true_y;
        Sprite selection_circle { get; set; }

        /// <summary>
        /// Every option except the attack, the two facing animations and the key frame defaults to
        /// off, zero, null or "none". An attack therefore enables only the features it passes.
        /// </summary>
        public AnimationStandard(Attack _attack, SpriteData _anim1, SpriteData _anim2, int _key_frame,
            SpriteData _effect=null, SpriteData _effect_main=null, int _effect_spread=0, bool _effect_only_on_hit=false,
            int _explode_screenshake=0, int _explode_screenshake_duration=0, int _hit_screenshake=0, int _hit_screenshake_duration=0,
            SpriteData _condition_sprite=null, SpriteData _condition_sprite_back=null,
            bool _condition_sprite_halt=false, bool _condition_sprite_reverse=false, bool _condition_sprite_end_slow=false,
            bool _condition_sprite_end_bolster=false, bool _condition_sprite_end_breach=false, bool _condition_sprite_end_shield=false,
            bool _condition_sprite_end_act=false, 
            SpriteData _projectile=null, SpriteData _projectile_back=null, int _projectile_duration=0, double _projectile_accel=0,
            bool _projectile2=false, int _projectile2_duration=0, bool _no_cooldown=false, string _move_type="none",
            SpriteData _move_anim=null, SpriteData _move_anim2=null, int _move_y=0, int _move_time=0, double _fly_accel=0,
            SpriteData _move_end_anim=null, SpriteData _move_end_anim2=null, bool _accumulate=false)
            : base(_attack)
        {
            anim1 = _anim1;
            anim2 = _anim2;
            key_frame = _key_frame;
            effect = _effect;
            effect_main = _effect_main;
            effect_spread = _effect_spread;
            effect_only_on_hit = _effect_only_on_hit;
            explode_screenshake = _explode_screenshake;
            explode_screenshake_duration = _explode_screenshake_duration;
            hit_screenshake = _hit_screenshake;
            hit_screenshake_duration = _hit_screenshake_duration;
            condition_sprite = _condition_sprite;
            condition_sprite_back = _condition_sprite_back;
            condition_sprite_halt = _condition_sprite_halt;
            condition_sprite_reverse = _condition_sprite_reverse;
            condition_sprite_end_slow = _condition_sprite_end_slow;
            condition_sprite_end_bolster = _condition_sprite_end_bolster;
            condition_sprite_end_breach = _condition_sprite_end_breach;
            condition_sprite_end_shield = _condition_sprite_end_shield;
            condition_sprite_end_act = _condition_sprite_end_act;
            projectile = _projectile;
            projectile_back = _projectile_back;
            projectile_duration = _projectile_duration;
            projectile_accel = _projectile_accel;
            projectile2 = _projectile2;
            projectile2_duration = _projectile2_duration;
            accumulate = _accumulate;
            no_cooldown = _no_cooldown;
            move_type = _move_type;
            move_anim = _move_anim;
            move_anim2 = _move_anim2;
            move_end_anim = _move_end_anim;
            move_end_anim2 = _move_end_anim2;
            move_y = _move_y;
            move_time = _move_time;
            fly_accel = _fly_accel;
        }

        public override void start(Tile _tile)
        {
            base.start(_tile);
            tile = _tile;
            start_tile = monster.status.tile;
            areas = attack.FindAreas(tile, null, false);
            effect_areas = attack.FindAreas(tile, null, true);
            fired = false;

            moved = false;
            move_timer = 0;
            move_finished = false;

            idle = false;

            // Impact countdowns start at -1, so no impact pass can run before the attack fires.
            current_effect_radius = 0;
            next_radius_growth = -1;
            next_radius_growth2 = -1;
            first_hit = false;

            end_duration = -1;

            // Facing follows the grid offset to the target: anim1 faces larger x or y, and anim2
            // (draw_back) faces smaller ones. Exact diagonals keep the monster's default flip. For
            // example, target (5,3) from (2,2) gives x_diff 3 and y_diff 1, so anim1 unflipped is
            // chosen. A tie such as (2,-2) also lands in the x branch, because that branch is
            // tested before the y branches.
            int x_diff = tile.x - start_tile.x;
            int y_diff = tile.y - start_tile.y;
            draw_back = false;
            if (x_diff >= 0 && x_diff == y_diff)
            {
                monster.SetAnimation(anim1);
                draw_flip = monster.default_draw_flip;
            }
            else if (x_diff < 0 && x_diff == y_diff)
            {
                monster.SetAnimation(anim2);
                draw_flip = monster.default_draw_flip;
                draw_back = true;
            }
            else if (x_diff > 0 && x_diff >= Math.Abs(y_diff))
            {
                monster.SetAnimation(anim1);
                draw_flip = false;
            }
            else if (y_diff > 0 && y_diff >= Math.Abs(x_diff))
            {
                monster.SetAnimation(anim1);
                draw_flip = true;
            }
            else if (x_diff < 0 && (-x_diff) >= Math.Abs(y_diff))
            {
                monster.SetAnimation(anim2);
                draw_flip = true;
                draw_back = true;
            }
            else
            {
                monster.SetAnimation(anim2);
                draw_flip = false;
                draw_back = true;
            }
            monster.Draw_Flip = draw_flip;
        }

        public override void update()
        {
            // Movement setup happens once, when the wind-up reaches key_frame or the animation has
            // looped, whichever is seen first.
            if (move_type != "none" && !moved)
            {
                if (monster.frame == key_frame || monster.looped)
                {
                    moved = true;
                    if (move_type=="charge")
                    {
                        // The charge path is a straight line of tiles from the tile next to the
                        // start up to, but not including, the target. For start (5,2) and target
                        // (2,2), the first loop adds (4,2) and (3,2), leaving the attacker beside
                        // the target. When start and target share a row or column, only one loop
                        // adds tiles.
                        last_tile = start_tile;
                        tile_index = 0;
                        tile_path = new List<Tile>();
                        for (int i = 1; tile.x < start_tile.x - i; i++)
                        {
                            Tile new_tile = attack.monster.stage.board[start_tile.x - i, start_tile.y];
                            tile_path.Add(new_tile);
                        }
                        for (int i = 1; tile.x > start_tile.x + i; i++)
                        {
                            Tile new_tile = attack.monster.stage.board[start_tile.x + i, start_tile.y];
                            tile_path.Add(new_tile);
                        }
                        for (int i = 1; tile.y < start_tile.y - i; i++)
                        {
                            Tile new_tile = attack.monster.stage.board[start_tile.x, start_tile.y - i];
                            tile_path.Add(new_tile);
                        }
                        for (int i = 1; tile.y > start_tile.y + i; i++)
                        {
                            Tile new_tile = attack.monster.stage.board[start_tile.x, start_tile.y + i];
                            tile_path.Add(new_tile);
                        }

                        System.Console.WriteLine("Tile Path:");
                        foreach (Tile t in tile_path)
                        {
                            System.Console.WriteLine(t.x + "," + t.y);
                        }
                        // An adjacent target yields an empty path, so the charge counts as
                        // finished at once and the attack fires in this same update.
                        if (tile_path.Count() > 0)
                        {
                            next_tile = tile_path[tile_index];
                            next_move_step();
                        }
                        else
                        {
                            move_finished = true;
                        }
                    }
                    if (move_type == "fly")
                    {
                        // x_speed and y_speed turn the grid offset into screen velocity spread
                        // over move_time frames: x follows x - y and y follows x + y. vspeed
                        // starts upward at half of fly_accel times move_time and gains fly_accel
                        // each frame, so the arc turns downward at mid-flight.
                        move_timer = move_time;
                        int x_dist = tile.x - start_tile.x;
                        int y_dist_opp = tile.y - start_tile.y;
                        if (draw_back)
                        {
                            monster.SetAnimation(move_anim2);
                        }
                        else
                        {
                            monster.SetAnimation(move_anim);
                        }
                        x_speed = (double)(x_dist - y_dist_opp) * Game1.x_scale / move_time;
                        y_speed = (double)(x_dist + y_dist_opp) * Game1.y_scale / move_time;
                        vspeed = -(fly_accel * move_time) / 2;
                        true_x = monster.Draw_X;
                        true_y = monster.Draw_Y;
                        // The grid position is set to the target only when it has the larger x +
                        // y. SetPosition then puts the drawn position back at the start, so the
                        // visible flight begins where the monster stands.
                        if (tile.x + tile.y > start_tile.x + start_tile.y)
                        {
                            monster.SetPositionToGrid(tile.x, tile.y);
                        }
                        monster.SetPosition((int)Math.Round(true_x), (int)Math.Round(true_y));
                        // The selection circle is detached so it can be moved on its own along the
                        // ground; it is re-added when the attack fires.
                        selection_circle = monster.selection_circle;
                        monster.RemoveDependentSprite(selection_circle);
                        circle_true_y = true_y;
                    }
                    if (move_type == "free")
                    {
                        // A free move plays move_anim for move_time frames, shifting the monster
                        // by move_y each frame while its selection circle stays where it is.
                        move_timer = move_time;
                        monster.SetAnimation(move_anim);
                        selection_circle = monster.selection_circle;
                        monster.RemoveDependentSprite(selection_circle);
                    }
                    // Once movement starts, the attacker's own act-ending condition sprites are
                    // removed, stepping the index back after each removal.
                    for (int i = 0; i < monster.status.ConditionSprites.Count; i++)
                    {
                        ConditionSprite c = monster.status.ConditionSprites[i];
                        if (c.EndAct)
                        {
                            monster.RemoveConditionSprite(c);
                            i--;
                        }
                    }
                }
            }
            // Each fly frame, the monster follows the arc while the circle uses only y_speed,
            // keeping it on the straight ground line beneath.
            if (moved && move_timer > 0 && move_type == "fly")
            {
                true_x += x_speed;
                true_y += y_speed+vspeed;
                circle_true_y += y_speed;
                monster.SetPosition((int)Math.Round(true_x), (int)Math.Round(true_y));
                selection_circle.SetPosition((int)Math.Round(true_x), (int)Math.Round(circle_true_y));
                vspeed += fly_accel;
            }
            if (moved && move_timer > 0 && move_type == "free")
            {
                monster.SetPosition(monster.Draw_X, monster.Draw_Y + move_y);
            }
            // move_timer is decremented at the end of each update. Free and fly moves therefore
            // finish move_time updates after they start, or in the same update when move_time is
            // 0.
            if (moved && move_timer == 0)
            {
                if (move_type == "free" || move_type == "fly")
                {
                    move_finished = true;
                }
            }
            // Each charge frame shifts by twice shiftx horizontally and by shifty vertically, with
            // 8 frames per tile. A tile thus covers the same 16 by 8 distance as a walk step in
            // half the frames.
            if (moved && move_type == "charge" && !move_finished)
            {
                monster.SetPositionRelative(shiftx * 2, shifty);
                movement_timer++;
                if (movement_timer >= 8)
                {
                    movement_timer = 0;
                    if (tile_index == tile_path.Count - 1)
                    {
                        move_finished = true;
                    }
                    else
                    {
                        last_tile = next_tile;
                        tile_index++;
                        next_tile = tile_path[tile_index];
                        next_move_step();
                    }
                }
            }

            // Firing happens once: at key_frame for stationary attacks, or when movement has
            // finished for moving ones.
            if (!fired)
            {
                if ( (monster.frame == key_frame && move_type == "none") || (move_type!="none" && move_finished) )
                {
                    // Attacks flagged movement leave the attacker placed on the target tile.
                    if (attack.movement)
                    {
                        monster.SetPositionToGrid(tile.x, tile.y);
                    }
                    if (move_type != "none")
                    {
                        if (move_type == "charge")
                        {
                            if (draw_back)
                            {
                                monster.SetAnimation(move_end_anim2);
                            }
                            else
                            {
                                monster.SetAnimation(move_end_anim);
                            }
                        }
                        // Free and fly moves return the circle and go idle here. With no_cooldown,
                        // end_duration is already 0, so the idle check later in this update ends
                        // the animation. Only an impact whose countdown is also zero runs first.
                        if (move_type == "free" || move_type == "fly")
                        {
                            monster.AddDependentSprite(selection_circle);
                            this.back_to_idle();
                            if (no_cooldown)
                            {
                                idle = true;
                                end_duration = 0;
                            }
                        }

                    }
                    // A projectile delays the impact by its duration. With two, the first
                    // projectile's duration moves to next_radius_growth2 and the second's to
                    // next_radius_growth. Each arrival triggers its own impact pass.
                    if (projectile != null && !accumulate)
                    {
                        SpriteData selected_projectile = projectile;
                        if (draw_back)
                        {
                            selected_projectile = projectile_back;
                        }
                        Projectile new_projectile = new Projectile(selected_projectile, this.draw_flip, start_tile, this.tile, this.projectile_duration, this.projectile_accel);
                        next_radius_growth = new_projectile.duration;
                        if (projectile2)
                        {
                            Projectile new_projectile2 = new Projectile(selected_projectile, this.draw_flip, start_tile, this.tile, this.projectile2_duration, this.projectile_accel);
                            next_radius_growth2 = next_radius_growth;
                            next_radius_growth = new_projectile2.duration;
                        }
                    }
                    else
                    {
                        // Without a projectile the countdown is 0, so the impact pass below runs
                        // in this same update.
                        next_radius_growth = 0;
                    }

                    // Accumulate sends one projectile from every soul-well tile the attacker's
                    // player controls to the start tile, with a small frost effect on each well.
                    // The impact waits for the last projectile created. With no such wells the
                    // countdown stays 0 and the impact is immediate.
                    if (accumulate)
                    {
                        for (int i = 0;i<Game1.Instance.stage.width;i++)
                        {
                            for(int j=0;j<Game1.Instance.stage.height;j++)
                            {
                                Tile t = Game1.Instance.stage.board[i, j];
                                if(t.terrain.soul_well && t.controller != null && t.controller.Equals(attack.monster.player))
                                {
                                    Projectile new_projectile = new Projectile(projectile, this.draw_flip, t, start_tile, this.projectile_duration, this.projectile_accel);
                                    Sprite new_effect = new Sprite(Game1.Instance.Sprite_Data["effect_frost_small"], 0, 0, false, 0.5f, true, false, 0.5f, true, false, false);
                                    new_effect.SetPositionToGrid(t.x, t.y);
                                    next_radius_growth = new_projectile.duration;
                                }
                            }
                        }
                    }

                    fired = true;
                }
            }

            // An impact pass runs in the update where either countdown equals exactly zero.
            if (next_radius_growth == 0 || next_radius_growth2 == 0)
            {
                foreach (Tile effect_areas_tile in effect_areas)
                {
                    // internal_radius is the Manhattan distance from the target. With
                    // effect_spread 0, every effect tile is handled at once. Otherwise only the
                    // ring at current_effect_radius is handled; with effect_spread 3, for
                    // instance, rings 0, 1 and 2 land three updates apart.
                    int internal_radius = Math.Abs(effect_areas_tile.x - tile.x) + Math.Abs(effect_areas_tile.y - tile.y);
                    if (effect_spread == 0 || current_effect_radius == internal_radius)
                    {
                        // A monster counts as hit when its displayed status has no Immune value,
                        // or when it is the attacker itself.
                        bool effect_on_monster = false;
                        if(effect_areas_tile.draw_monster != null)
                        {
                            if(effect_areas_tile.draw_monster.displayStatus.Immune == null || effect_areas_tile.draw_monster.Equals(monster))
                            {
                                effect_on_monster = true;
                            }
                        }
                        // The per-tile effect is drawn on every effect tile, or only on hit tiles
                        // in areas when effect_only_on_hit is set. effect_main marks the target
                        // tile itself. Their slightly different depths keep their layering fixed.
                        if ((effect_on_monster && areas.Contains(effect_areas_tile)) || !effect_only_on_hit)
                        {
                            Sprite new_effect = new Sprite(this.effect, 0, 0, this.draw_flip, 0.5f, true, false, 0.5509993f, true, false, false);
                            new_effect.SetPositionToGrid(effect_areas_tile.x, effect_areas_tile.y);
                        }
                        if (effect_areas_tile == tile && !effect_only_on_hit)
                        {
                            Sprite new_effect = new Sprite(this.effect_main, 0, 0, this.draw_flip, 0.5f, true, false, 0.5509992f, true, false, false);
                            new_effect.SetPositionToGrid(effect_areas_tile.x, effect_areas_tile.y);
                        }
                        // Only monsters on tiles in areas receive the attack's results.
                        if (effect_on_monster && areas.Contains(effect_areas_tile))
                        {
                            // Dispel strips every condition sprite; Cure strips only those flagged
                            // EndSlow or EndBreach.
                            if (this.attack.Cure || this.attack.Dispel)
                            {
                                for (int j = 0; j < effect_areas_tile.draw_monster.status.ConditionSprites.Count; j++)
                                {
                                    ConditionSprite c = effect_areas_tile.draw_monster.status.ConditionSprites[j];
                                    if (this.attack.Dispel || c.EndSlow || c.EndBreach)
                                    {
                                        effect_areas_tile.draw_monster.RemoveConditionSprite(c);
                                        j--;
                                    }
                                }
                            }
                            if(this.attack.aggressive)
                            {
                                effect_areas_tile.draw_monster.enter_hurt_animation();
                            }
                            // displayStatus is rebuilt from the real status at impact, so the
                            // shown stats match status from the moment the hit lands.
                            effect_areas_tile.draw_monster.displayStatus = new MonsterStatus(effect_areas_tile.draw_monster.status);
                            effect_areas_tile.draw_monster.dequeue_attack_text();
                            if (this.hit_screenshake > 0)
                            {
                                Game1.Instance.set_screenshake(this.hit_screenshake, this.hit_screenshake_duration);
                            }
                            // Front and back condition sprites use different depths. On an ally of
                            // the attacker they are marked JustSlow, and each records the
                            // attacker's player as BreachSource.
                            if (this.condition_sprite != null)
                            {
                                ConditionSprite new_condition_sprite = new ConditionSprite(this.condition_sprite, false, false, 0.5509994f, !this.condition_sprite_halt, this.condition_sprite_reverse, this.condition_sprite_end_slow, this.condition_sprite_end_bolster, this.condition_sprite_end_breach, this.condition_sprite_end_shield, this.condition_sprite_end_act);
                                effect_areas_tile.draw_monster.AddConditionSprite(new_condition_sprite);
                                if (effect_areas_tile.draw_monster.player == monster.player)
                                {
                                    new_condition_sprite.JustSlow = true;
                                }
                                new_condition_sprite.BreachSource = monster.player;
                            }
                            if (this.condition_sprite_back != null)
                            {
                                ConditionSprite new_condition_sprite = new ConditionSprite(this.condition_sprite_back, false, false, 0.5509996f, !this.condition_sprite_halt, this.condition_sprite_reverse, this.condition_sprite_end_slow, this.condition_sprite_end_bolster, this.condition_sprite_end_breach, this.condition_sprite_end_shield, this.condition_sprite_end_act);
                                effect_areas_tile.draw_monster.AddConditionSprite(new_condition_sprite);
                                if (effect_areas_tile.draw_monster.player == monster.player)
                                {
                                    new_condition_sprite.JustSlow = true;
                                }
                                new_condition_sprite.BreachSource = monster.player;
                            }
                        }
                    }                    
                }
                // The explosion screenshake plays only on the first impact pass, whereas the hit
                // shake above repeats for each monster hit.
                if (!first_hit)
                {
                    if (explode_screenshake > 0)
                    {
                        Game1.Instance.set_screenshake(explode_screenshake, explode_screenshake_duration);
                    }
                    first_hit = true;
                }
                // After the last ring, or after the single pass of a non-spreading effect, the end
                // countdown starts once no projectile countdown is still positive. Otherwise the
                // ring grows and the next pass is scheduled effect_spread updates later.
                if (current_effect_radius >= attack.area || effect_spread == 0)
                {
                    if (end_duration == -1 && next_radius_growth <= 0 && next_radius_growth2 <= 0)
                    {
                        end_duration = cooldown_time;
                    }
                }
                else if (current_effect_radius < attack.area)
                {
                    current_effect_radius++;
                    next_radius_growth = effect_spread;
                }
            }

            // Countdowns keep falling below zero after their pass, so each one triggers only once.
            next_radius_growth--;
            next_radius_growth2--;

            if (move_timer > 0)
            {
                move_timer--;
            }
            // The attacker returns to idle only after firing and after its current animation has
            // looped.
            if(!idle && fired && monster.looped)
            {
                this.back_to_idle();
                idle = true;
            }
            // Finishing needs both idle and an expired end countdown. Monsters standing on hit
            // tiles leave their hurt animations before finish runs.
            if(idle && end_duration==0)
            {
                foreach(Tile t in areas)
                {
                    if(t.monster!=null)
                    {
                        t.monster.exit_hurt_animation();
                    }
                }
                finish();
                return;
            }
            if(end_duration>0)
            {
                end_duration--;
            }

        }

        /// <summary>
        /// Uses the same axis-to-facing mapping as the walk step. Larger x (unflipped) and larger y
        /// (flipped) use move_anim. Smaller x (flipped) and smaller y (unflipped) use the
        /// back-facing move_anim2. The charge loop doubles the horizontal shift.
        /// </summary>
        public void next_move_step()
        {
            System.Console.WriteLine(next_tile.x + "," + next_tile.y + " " + last_tile.x + "," + last_tile.y);
            if (next_tile.x > last_tile.x)
            {
                monster.SetAnimationSameFrame(move_anim);
                monster.Draw_Flip = false;
                shiftx = 1;
                shifty = 1;
            }
            else if(next_tile.y > last_tile.y)
            {
                monster.SetAnimationSameFrame(move_anim);
                monster.Draw_Flip = true;
                shiftx = -1;
                shifty = 1;
            }
            else if(next_tile.x < last_tile.x)
            {
                monster.SetAnimationSameFrame(move_anim2);
                monster.Draw_Flip = true;
                shiftx = -1;
                shifty = -1;
            }
            else if(next_tile.y < last_tile.y)
            {
                monster.SetAnimationSameFrame(move_anim2);
                monster.Draw_Flip = false;
                shiftx = 1;
                shifty = -1;
            }
        }

    }
}
