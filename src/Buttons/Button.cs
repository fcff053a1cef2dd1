/*
 * Clickable sprites that register themselves with the game so it can hit-test them and dispatch
 * clicks. Each carries a hidden selection-box sprite, attached as a dependent, that ShowBox and
 * HideBox toggle. Subclasses override Click to start a stage, open surrender or end-turn
 * confirmation popups, undo, or select a monster shown in a portrait slot. Confirmation popups run
 * their action on left click and then fall through to the base popup click, which deletes them.
 * Monster buttons start inactive and hidden until SetMonster fills them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Monster_Commander
{
    public class Button : Sprite
    {
        public bool Active { get; set; }
        private Sprite button_box;

        public Button(SpriteData animation, int draw_x = 0, int draw_y = 0,
                                bool draw_flip = false, float draw_depth = 0.00019f,
                                string selection_sprite = "button_box_main")
            : base(animation, draw_x, draw_y, draw_flip, draw_depth, false, false, .5f, true, false, false)
        {
            Active = true;
            // Registration happens in the constructor, so every button, subclasses included, is
            // known to the game as soon as it exists. Delete undoes this.
            Game1.Instance.AddButton(this);

            //adds a button_box to the button, to be turned on when selected, now instead of having to call the base constructor with it
            button_box = new Sprite(Game1.Instance.Sprite_Data[selection_sprite], Draw_X, Draw_Y, Draw_Flip, 0.00018f);
            button_box.Visible = false;
            // As a dependent, the box follows SetPosition and SetGridDepth calls on the button and
            // is deleted with it.
            dependent_sprites.Add(button_box);
        }

        public bool IsMouseHovering()
        {
            // The hit area is half-open: with Draw_X 62 and a 40-pixel-wide frame, mouse x from 62
            // to 101 counts as hovering. Nothing counts while Can_Select is false.
            if (Game1.Instance.Can_Select && Game1.Instance.Mouse_X >= Draw_X && Game1.Instance.Mouse_X < Draw_X + data.Width && Game1.Instance.Mouse_Y >= Draw_Y && Game1.Instance.Mouse_Y < Draw_Y + data.Height)
            {
                return true;
            }
            return false;
        }

        public void HideBox()
        {
            button_box.Visible = false;
        }

        public void ShowBox()
        {
            button_box.Visible = true;
        }

        public virtual void Click()
        {
            Console.WriteLine("Click!");
        }

        public override void Delete()
        {
            // Unregisters before the base Delete, which then deletes the selection box and removes
            // this sprite.
            Game1.Instance.RemoveButton(this);
            base.Delete();
        }
    }
    class PlayButton : Button
    {
        private string level_id;

        public PlayButton(SpriteData animation, int draw_x = 62, int draw_y = 80, bool draw_flip = false, float draw_depth = 0.0002f, string _level_id = "")
            : base(animation, draw_x , draw_y , draw_flip, draw_depth, "button_box_main")
        {
            level_id = _level_id;
        }

        public override void Click()
        {
            // The new Stage is constructed but not kept in a field here.
            new Stage(level_id);
        }
    }

    public class QuitPopup : Popup
    {
        public QuitPopup(SpriteData animation, int draw_x = 0, int draw_y = 0,
                                bool draw_flip = false, float draw_depth = 0.00019f)
            : base(animation, draw_x, draw_y, draw_flip, draw_depth, "Are you sure you want to surrender?\n\n\nLeft-click to confirm        Right-click to cancel", 
                    true)
        {
        }

        public override void LeftClick()
        {
            Game1.Instance.QuitStage();
            // The stage quit comes before base.LeftClick, which deletes the popup.
            base.LeftClick();
        }
    }
    class QuitButton : Button
    {
        public QuitButton(SpriteData animation, int draw_x = 62, int draw_y = 80, bool draw_flip = false, float draw_depth = 0.0002f)
            : base(animation, draw_x, draw_y, draw_flip, draw_depth, "button_box_main")
        {
        }

        public override void Click()
        {
            // Any selected attack and monster are cleared before the confirmation popup opens.
            Game1.Instance.stage.deselect_attack();
            Game1.Instance.stage.deselect();

            new QuitPopup(Game1.Instance.Sprite_Data["dialog_plain"], 62, 80);
        }
    }

    public class EndTurnPopup : Popup
    {
        public EndTurnPopup(SpriteData animation, int draw_x = 0, int draw_y = 0,
                                bool draw_flip = false, float draw_depth = 0.00019f)
            : base(animation, draw_x, draw_y, draw_flip, draw_depth, "Are you sure you want to end your turn?\n\n\nLeft-click to confirm        Right-click to cancel",
                    true)
        {
        }

        public override void LeftClick()
        {
            // The turn ends before base.LeftClick removes the popup.
            Game1.Instance.stage.end_turn();
            base.LeftClick();
        }
    }

    class UndoButton : Button
    {
        public UndoButton(SpriteData animation, int draw_x = 0, int draw_y = 0, bool draw_flip = false, float draw_depth = 0.0002f)
            : base(animation, draw_x, draw_y, draw_flip, draw_depth, "button_box_main")
        {
        }

        public override void Click()
        {
            Game1.Instance.stage.undo();
        }
    }

    public class MonsterButton : Button
    {
        public Monster monster { get; set; }

        public MonsterButton(SpriteData animation, int draw_x = 0, int draw_y = 0, bool draw_flip = false, float draw_depth = 0.0002f, string selection_sprite = "button_box_portrait")
            : base(animation, draw_x, draw_y, draw_flip, draw_depth, selection_sprite)
        {
            Active = false;
            Visible = false;
        }

        public override void Click()
        {
            // Expects SetMonster to have run first, since monster is only assigned there. A
            // pending attack is cancelled first. Clicking the selected monster's button then
            // deselects it, and clicking another button switches the selection.
            if (Game1.Instance.stage.selected_attack != null)
            {
                Game1.Instance.stage.deselect_attack();
            }

            if (monster.Equals(Game1.Instance.stage.selected_monster))
            {
                Game1.Instance.stage.deselect();
            }
            else //select this monster, new logic, click on monster selects, click on current monster deselects
            {
                Game1.Instance.stage.deselect();
                Game1.Instance.stage.select(monster);
            }
        }

        public virtual void SetMonster(Monster newMonster)
        {
            monster = newMonster;
            Visible = true;
            Active = true;
            SetAnimation(newMonster.portrait);

            // Grays out the portrait only for the current player's monsters that have already
            // acted. Other players' monsters stay white whatever their acted flag.
            if (monster.status.acted && monster.player == Game1.Instance.stage.current_player)
            {
                Draw_Color = Game1.GRAY;
            }
            else
            {
                Draw_Color = Game1.WHITE;
            }
        }
    }

    public class SmallMonsterButton : MonsterButton
    {
        public SmallMonsterButton(SpriteData animation, int draw_x = 0, int draw_y = 0, 
                                    bool draw_flip = false, float draw_depth = 0.0002f, string selection_sprite = "button_box_small")
            : base(animation, draw_x, draw_y, draw_flip, draw_depth, selection_sprite)
        {
            Active = false;
            Visible = false;
        }

        public override void SetMonster(Monster newMonster)
        {
            // The base call sets the large portrait and the visibility flags. The small portrait
            // then replaces it, restarting the animation.
            base.SetMonster(newMonster);
            SetAnimation(newMonster.smallPortrait);
        }
    }
}
