using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Monster_Commander
{
    public class Game1 : Game
    {
        public static int GAMESPEED = 1;
        public static bool DEBUG = true;
        public static bool PAUSE_AFTER_ENEMY_TURN = false;

        // Colors
        public static Color TRANSPARENT = new Color(255, 255, 255, 0);
        public static Color WHITE = new Color(255, 255, 255);
        public static Color GRAY = new Color(128, 128, 128);
        public static Color TRANSPARENT_BLACK = new Color(0, 0, 0, 128);
        public static Color BLACK = new Color(0, 0, 0);
        public static Color RED = new Color(196, 39, 39);
        public static Color LIGHT_RED = new Color(224, 39, 39);
        public static Color TRANSPARENT_RED = new Color(255, 0, 0, 128);
        public static Color ORANGE = new Color(255, 190, 0);
        public static Color YELLOW = new Color(242, 237, 97);
        public static Color GREEN = new Color(127, 214, 64);
        public static Color LIGHT_CYAN = new Color(224, 244, 255);
        public static Color CYAN = new Color(121, 208, 255);
        public static Color DARK_CYAN = new Color(29, 150, 191);
        public static Color BLUE = new Color(0, 160, 255);
        public static Color PURPLE = new Color(214, 103, 129);

        public static int TEXTWIDTH = 4;
        public static int TEXTHEIGHT = 8;

        // "Draw" coordinates are the coordinates given to drawing functions like DrawText(), DrawSprite(), etc. These
        // are the coordinates of the actual game box. You can pretend this is where the top left corner of the game
        // window is located.
        // "Screen" coordinates are the coordinates of the entire monitor. They differ from "Draw" coordinates based
        // on the window size and monitor resolution. For instance, if the game is drawn scaled 3x, the Draw coordinates
        // will have to be multiplied by 3 and then offset by the position of the game box to find the correct Screen
        // coordinates.
        // "Grid" coordinates are used to associate a board tile with the onscreen position of a sprite (most often one
        // of the monsters). The grid system is 2D, so it is not used for any drawing to the screen.

        private static Game1 instance;
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        private KeyboardState oldKeyState;
        private KeyboardState newKeyState;
        private MouseState oldMouseState;
        private MouseState newMouseState;
        private int screen_width;
        private int screen_height;
        // The minimum X/Y for placing the game in the exact center of the screen
        private int x_min;
        private int y_min;
        private int screenshake_x;
        private int screenshake_y;
        private int screenshake;
        private int screenshake_duration;
        private bool updated_tooltip;

        private Sprite cursor;
        private Texture2D pixel;
        private SpriteFont font;

        private int timer;   // Updates on every frame, used in comparisons to make monsters flicker, etc.

        private AttackButton[] hud_buttons;
        private AttackButton[] circle_buttons;
        private EndTurnButton end_button;
        private UndoButton undoButton;
        private ToggleStatsButton statsButton;
        private QuitButton quit_button;
        private MonsterButton[] p1MonsterButtons;
        private MonsterButton[] p2MonsterButtons;
        private MonsterButton[] p1SmallMonsterButtons;
        private MonsterButton[] p2SmallMonsterButtons;
        private int monsterButtonCount = 6;
        private int smallMonsterButtonCount = 12;
        // Switches between your monster buttons and your enemies' if you have too many monsters
        private bool drawP1SmallButtons;
        private bool drawP2SmallButtons;

        private Monster previousStepSelected;

        // Menu screen buttons
        private PlayButton singleplayer_button;
        private PlayButton multiplayer_button;
        private PlayButton spectator_button;
        private PlayButton random_button;
        private PlayButton random_multiplayer_button;
        private PlayButton random_spectator_button;
        private PlayButton advanced_button;
        private PlayButton advanced_multiplayer_button;
        private PlayButton advanced_spectator_button;

        // An outline for monster stat numbers
        public SpriteFont FontOutlines { get; set; }
        // The current stage that's loaded (might become its own object). Monsters, attacks, terrain, decals, time-
        // based events, etc.
        public Stage stage { get; set; }

        // We use getters/setters for things that can be accessed outside of this class to avoid accidental changes.
        // A private variable whose value is obtained through a getter/setter where both getter and setter are public
        // is still public, but we "protect" it against accidental changes by using the setter as needed.
        public bool Can_Select { get; set; }
        public int Mouse_X { get; set; }
        public int Mouse_Y { get; set; }
        public int Grid_X { get; set; }
        public int Grid_Y { get; set; }
        public bool DisplayStats { get; set; }
        public bool DisplayNumbers { get; set; }
        // "scale" is the scale factor of game coordinates to screen coordinates. For instance, if scale
        // is set to 3, that means that one square of the game window is represented by 3 squares of your
        // monitor. It's essentially the pixel size.
        public int Scale { get; set; }
        public string ToolTipText { get; set; }
        public int ToolTipTimer { get; set; }
        public Dictionary<string, SpriteData> Sprite_Data { get; set; }
        public Dictionary<string, Terrain> Terrain_Data { get; set; }

        // The below are all read in from their respective csv files
        public Dictionary<string, Dictionary<string, string>> Monster_Data { get; set; }
        public Dictionary<string, Dictionary<string, string>> Attack_Data { get; set; }
        public Dictionary<string, Dictionary<string, string>> Condition_Data { get; set; }

        // Status of the computer's AI
        public bool ai_thinking { get; set; }
        public bool ai_finished { get; set; }

        public static Game1 Instance
        {
            get { return instance; }
        }

        // "Game units" representing the size of the play area, i.e. what the player sees in the game window.
        public int display_width = 480;
        public int display_height = 270;

        // Delay before mouseover tooltip appears
        private int tooltipDelay = 24;

        // The Draw X/Y position of the center of the board. The Draw coords represent where they would be without
        // scaling. Conversions from Grid_X/Y to Draw_X/Y are offset by the offset amounts below.
        private int x_offset = 224;
        private int y_offset = -26;
        private int button_offset = 32;

        // List of loaded animations, to prevent loading them more than once
        private List<string> loaded_animations = new List<string>();

        //Listof all sprites drawn
        private List<Sprite> drawn_sprites = new List<Sprite>();

        // List of all buttons in the game
        private List<Button> buttons = new List<Button>();

        // List of Popup windows
        private List<Popup> popups = new List<Popup>();

        // List variables to buffer Adding/Removing Sprites, Buttons, and Updateables during while loops.
        private List<Sprite> sprites_to_add = new List<Sprite>();
        private List<Sprite> sprites_to_remove = new List<Sprite>();
        private List<Updateable> updates = new List<Updateable>();
        private List<Updateable> updates_to_add = new List<Updateable>();
        private List<Updateable> updates_to_remove = new List<Updateable>();

        public Random random = new Random();

        public Game1()
        {
            // Set first so anything built in Initialize or LoadContent can reach Game1.Instance.
            instance = this;

            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            // 60 updates per second; frame-counted timings such as the hint blink and screenshake
            // duration assume this rate.
            this.TargetElapsedTime = TimeSpan.FromSeconds(1.0f / 60.0f);

            // Read in sprite data, i.e. the names and files of all the sprites with their width/height
            Sprite_Data = new Dictionary<string, SpriteData>();

            // Displays selection overlays on monsters, and attack ranges
            Can_Select = true;

            // Whether to display small boxes below monsters with their conditions/attributes and health
            DisplayStats = true;

            // Whether to display a small number representing the monster's current health and defenses
            DisplayNumbers = true;

            // Variables for computer's Take_Turn().
            ai_thinking = false;
            ai_finished = false;

            // The text displayed when hovering your cursor over stuff like command buttons, monsters, etc.
            ToolTipText = "";
            // How long the cursor has been hovering over the above
            ToolTipTimer = 0;

            // Get screen dimensions
            var mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            screen_width = mode.Width;
            screen_height = mode.Height;

            // Default window and scale
            ToggleFullscreen(false);

            // Create dictionary of Terrain objects, which have a type that applies some effects and a tile that
            // displays a picture of the terrain. These stay loaded in the dictionary when the game closes,
            // but all Sprites are deleted when the game is closed, so the references point to an object that doesn't exist.
            // So, we declare them here so they can be reinitialized.

            Terrain_Data = new Dictionary<string, Terrain>();

            Terrain_Data["Grass"] = new Terrain("Grass", false, false);
            Terrain_Data["Hole"] = new Terrain("Hole", true, false);
            Terrain_Data["Soul Well"] = new Terrain("Soul Well", false, true);

            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            LoadSprites("Common");
            LoadSprites("UI");

            // The in-game cursor overlay
            cursor = new Sprite(Sprite_Data["cursor"], 0, 0, false, 0.00005f, false, true, 0.5f, true);

            // A 1x1 white pixel used in shapes, like showing the potential range of an attack
            pixel = Sprite_Data["pixel"].Texture;

            // A font that's just a series of letters, numbers, and symbols. Used for drawing text.
            font = Content.Load<SpriteFont>("font");
            // LineSpacing 8 matches TEXTHEIGHT; the layout math also takes every character as
            // TEXTWIDTH (4) wide.
            font.LineSpacing = 8;

            // A font with letters, numbers, and symbols with black outline. Used for the monster stat numbers, since they are small 
            // and displayed against a busy background, meaning the little text would often be impossibly hard to see.
            FontOutlines = Content.Load<SpriteFont>("font_outlines");
            // Negative spacing pulls the outlined glyphs 2 closer together.
            FontOutlines.Spacing = -2;
            FontOutlines.LineSpacing = 8;

            // Read in monster data
            String[] lines = File.ReadAllLines("Data/monsters.csv");
            Boolean first = true;
            String[] columns = new String[0];

            Monster_Data = new Dictionary<string, Dictionary<string, string>>();

            // The first row names the columns, and each later row is keyed by its first field, so
            // a duplicate name replaces the earlier row. Fields split on bare commas. A row
            // shorter than the header, including a blank line, throws; extra fields are ignored.
            foreach (String line in lines)
            {
                if (first)
                {
                    columns = line.Split(new char[] { ',' });
                    first = false;
                }
                else
                {
                    String[] values = line.Split(new char[] { ',' });
                    String name = values[0];

                    Monster_Data[name] = new Dictionary<string, string>();
                    for (int i = 1; i < columns.Length; i++)
                    {
                        Monster_Data[name][columns[i]] = values[i];
                    }
                }
            }

            // Read in attack data
            lines = File.ReadAllLines("Data/attacks.csv");
            // first is reset so each file's header is read into columns afresh.
            first = true;

            Attack_Data = new Dictionary<string, Dictionary<string, string>>();

            foreach (String line in lines)
            {
                if (first)
                {
                    columns = line.Split(new char[] { ',' });
                    first = false;
                }
                else
                {
                    String[] values = line.Split(new char[] { ',' });
                    String name = values[0];

                    Attack_Data[name] = new Dictionary<string, string>();
                    for (int i = 1; i < columns.Length; i++)
                    {
                        Attack_Data[name][columns[i]] = values[i];
                    }
                }
            }

            // Read in condition data
            lines = File.ReadAllLines("Data/conditions.csv");
            first = true;

            Condition_Data = new Dictionary<string, Dictionary<string, string>>();

            foreach (String line in lines)
            {
                if (first)
                {
                    columns = line.Split(new char[] { ',' });
                    first = false;
                }
                else
                {
                    String[] values = line.Split(new char[] { ',' });
                    String name = values[0];

                    Condition_Data[name] = new Dictionary<string, string>();
                    for (int i = 1; i < columns.Length; i++)
                    {
                        Condition_Data[name][columns[i]] = values[i];
                    }
                }
            }

            // Menu screen; onscreen buttons to load stages
            new TextSprite("Introductory Stage", WHITE, 20, 20, 1, 0.1f);
            singleplayer_button = new PlayButton(Sprite_Data["icon_singleplayer"], 30, 40, false, 0.0002f, "single_demo");
            multiplayer_button = new PlayButton(Sprite_Data["icon_multiplayer"], 70, 40, false, 0.0002f, "multi_demo");

            new TextSprite("Random Stage", WHITE, 20, 90, 1, 0.1f);
            random_button = new PlayButton(Sprite_Data["icon_singleplayer"], 30, 110, false, 0.0002f, "single_random");
            random_multiplayer_button = new PlayButton(Sprite_Data["icon_multiplayer"], 70, 110, false, 0.0002f, "multi_random");
            random_spectator_button = new PlayButton(Sprite_Data["icon_spectator"], 110, 110, false, 0.0002f, "spectator_random");

            new TextSprite("Expert Stage", WHITE, 20, 160, 1, 0.1f);
            advanced_button = new PlayButton(Sprite_Data["icon_singleplayer"], 30, 180, false, 0.0002f, "single_advanced");
            advanced_multiplayer_button = new PlayButton(Sprite_Data["icon_multiplayer"], 70, 180, false, 0.0002f, "multi_advanced");
            advanced_spectator_button = new PlayButton(Sprite_Data["icon_spectator"], 110, 180, false, 0.0002f, "spectator_advanced");
        }

        protected override void UnloadContent()
        {
        }

        // The Update method is called according to the fixed time step, currently set to once per frame.
        // gameTime has a bunch of information about how much time has elapsed over the course of the game.
        protected override void Update(GameTime gameTime)
        {
            timer++;

            // The AI's attack starts only once the stage is idle; until then the flag stays set
            // and is checked again next frame.
            if (ai_finished)
            {
                if (stage.idle)
                {
                    ai_finished = false;
                    stage.start_attack();
                }
            }

            // Get current state of keyboard and mouse
            newKeyState = Keyboard.GetState();
            newMouseState = Mouse.GetState();

            // Get mouse coordinates in the game window
            var mouseCoords = ScreenToGameCoords(newMouseState.X, newMouseState.Y);
            Mouse_X = mouseCoords.Item1;
            Mouse_Y = mouseCoords.Item2;

            // Get mouse coordinates on the board.
            var mouseGridCoords = GameToGridCoords(Mouse_X, Mouse_Y);
            Grid_X = mouseGridCoords.Item1;
            Grid_Y = mouseGridCoords.Item2;

            // And now for checking key, mouse, and button presses

            // Exit the game by pressing escape
            if (newKeyState.IsKeyDown(Keys.Escape) && oldKeyState.IsKeyUp(Keys.Escape))
            {
                this.Exit();
            }

            if (PAUSE_AFTER_ENEMY_TURN)
            {
                // Continue game speed by pressing space
                if (newKeyState.IsKeyDown(Keys.Space) && oldKeyState.IsKeyUp(Keys.Space) && stage != null)
                {
                    stage.end_turn();
                }
            }

            // An open popup takes every left click. Each popup in the list gets LeftClick, and
            // buttons and the board ignore this click.
            if (newMouseState.LeftButton == ButtonState.Pressed && oldMouseState.LeftButton == ButtonState.Released)
            {
                // First, check if a popup is shown, in which case that gets clicked (or nothing happens)
                bool popup_click = false;
                for (int i = 0; i < popups.Count; i++)
                {
                    Popup popup = popups[i];
                    popup.LeftClick();

                    popup_click = true;
                }

                if (Can_Select)
                {
                    // Check if you are clicking a GUI element instead of the game board

                    if (!popup_click)
                    {
                        for (int i = 0; i < buttons.Count; i++)
                        {
                            Button button = buttons[i];
                            if (button.IsMouseHovering() && button.Active)
                            {
                                // Only the first active hovered button in list order is clicked.
                                // Setting popup_click also keeps the board from reacting to the
                                // same click.
                                button.Click();

                                popup_click = true;

                                // Only one button is clicked at a time
                                i = buttons.Count;
                            }
                        }
                    }

                    // Otherwise, you clicked the game board
                    if (!popup_click && stage != null && Can_Select)
                    {
                        if (stage.is_valid(Grid_X, Grid_Y))
                        {
                            Tile clicked_tile = stage.board[Grid_X, Grid_Y];
                            if (clicked_tile.potential_target)
                            {
                                // A nova always queues the attacker's own tile, whichever
                                // potential target was clicked.
                                if (stage.selected_attack.nova)
                                {
                                    stage.queue_attack(stage.selected_attack, stage.selected_monster.status.tile);
                                    stage.made_move = true;
                                }
                                else if (stage.selected_attack.RangeType == "line")
                                {
                                    // Find the four cardinal directions from the monster and choose the one matching the specified attack range
                                    int xDirection = Math.Min(Math.Max(-1, clicked_tile.x - stage.selected_monster.status.tile.x), 1);
                                    int yDirection = Math.Min(Math.Max(-1, clicked_tile.y - stage.selected_monster.status.tile.y), 1);
                                    // Each delta is clamped to -1..1, so a click anywhere along
                                    // the line queues the tile next to the monster in that
                                    // direction. A monster at (3,3) clicked at (3,6) gives (0,1)
                                    // and queues (3,4). That neighbor lies between two valid
                                    // tiles, so the index stays on the board.
                                    stage.queue_attack(stage.selected_attack, stage.board[stage.selected_monster.status.tile.x + xDirection, stage.selected_monster.status.tile.y + yDirection]);
                                    stage.made_move = true;
                                }
                                else
                                {
                                    stage.queue_attack(stage.selected_attack, clicked_tile);
                                    stage.made_move = true;
                                }
                                // start_attack is only called on an idle stage.
                                if (stage.idle)
                                {
                                    stage.start_attack();
                                }
                            }
                            else if (clicked_tile.monster != null)
                            {
                                // A monster can be picked only while no attack is chosen, or while
                                // the chosen attack belongs to someone other than the current
                                // player. Clicking the selected monster again deselects it.
                                if (stage.selected_attack == null || stage.selected_attack.monster.player != stage.current_player)
                                {
                                    if (clicked_tile.monster.Equals(stage.selected_monster))
                                    {
                                        stage.deselect_attack();
                                        stage.deselect();
                                    }
                                    else
                                    {
                                        stage.deselect_attack();
                                        stage.deselect();

                                        stage.select(clicked_tile.monster);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Right click to deselect monster or attack
            if (newMouseState.RightButton == ButtonState.Pressed && oldMouseState.RightButton == ButtonState.Released)
            {
                // First, check if a popup is shown, in which case that gets clicked (or nothing happens)
                bool popup_right_click = false;

                for (int i = 0; i < popups.Count; i++)
                {
                    Popup popup = popups[i];
                    popup.RightClick();

                    popup_right_click = true;
                }

                if (Can_Select)
                {
                    if (!popup_right_click && stage != null && Can_Select)
                    {
                        // Right click steps back one level: the attack first, then the monster on
                        // a second right click.
                        if (stage.selected_attack != null)
                        {
                            stage.deselect_attack();
                        }
                        else if (stage.selected_monster != null)
                        {
                            stage.deselect();
                        }
                    }
                }
            }
            // Saved after all input checks so each press is an edge: a held key or button counts
            // only on the frame it went from up to down.
            oldKeyState = newKeyState;
            oldMouseState = newMouseState;

            //Update every sprite
            foreach (Sprite sprite in drawn_sprites)
            {
                sprite.Update();
            }

            // AddSprite and RemoveSprite only queue, because changing drawn_sprites inside the
            // foreach above would throw. Adds are applied before removes, so a sprite added and
            // removed in the same frame ends up absent.
            foreach (Sprite add in sprites_to_add)
            {
                drawn_sprites.Add(add);
            }

            foreach (Sprite remove in sprites_to_remove)
            {
                drawn_sprites.Remove(remove);
            }
            // The queues are emptied here; anything queued after this point waits for the next
            // frame's pass.
            sprites_to_add = new List<Sprite>();
            sprites_to_remove = new List<Sprite>();

            foreach (Updateable update in updates)
            {
                update.Update();
            }

            // Same buffering for Updateables: an Update() that adds or removes one takes effect
            // only after every current Updateable has run this frame.
            foreach (Updateable add in updates_to_add)
            {
                updates.Add(add);
            }

            foreach (Updateable remove in updates_to_remove)
            {
                updates.Remove(remove);
            }
            updates_to_add = new List<Updateable>();
            updates_to_remove = new List<Updateable>();

            // The check runs before the countdown, so set_screenshake(shake, 2) shakes through two
            // updates and clears on the third; the duration then keeps going below zero. The
            // offsets are zeroed as well, since Draw only rerolls them while screenshake is above
            // 0 and the last roll would otherwise stick.
            if (screenshake_duration <= 0)
            {
                screenshake = 0;
                screenshake_x = 0;
                screenshake_y = 0;
            }
            screenshake_duration -= 1;

            base.Update(gameTime);
        }

        // This too gets a gameTime object, which has to do with frame timing.
        protected override void Draw(GameTime gameTime)
        {
            if (screenshake > 0)
            {
                // random.Next(2n) - n gives -n..n-1, so a shake of 3 moves between -3 and 2 game
                // units, rerolled every drawn frame.
                screenshake_x = random.Next(screenshake * 2) - screenshake;
                screenshake_y = random.Next(screenshake * 2) - screenshake;
            }

            GraphicsDevice.Clear(Color.Black);

            // Begin()..End() is a batch of SpriteBatch's Draw() commands. The draw commands are executed at the
            // End() call, and the sortModes and such affect how they're drawn. Could change when sprites are drawn
            // or how they behave (transparent, appear in layers, etc.).
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null);

            // Draw the cursor
            var cursorCoords = ScreenToGameCoords(newMouseState.X, newMouseState.Y);
            int cursorX = cursorCoords.Item1;
            int cursorY = cursorCoords.Item2;
            cursor.SetPosition(cursorX, cursorY);
            // Shows the normal pointer
            if (Can_Select || popups.Count > 0)
            {
                cursor.SetAnimation(Sprite_Data["cursor"]);
            }
            // Shows an hourglass
            else
            {
                cursor.SetAnimation(Sprite_Data["cursor_hourglass"]);
            }

            // Display tooltips
            int tooltipX;
            int tooltipY;

            // Text is drawn only after the same tooltip was requested tooltipDelay (24) Draw calls
            // in a row. This draws the text found by the previous Draw, since this frame's hover
            // checks run further down.
            if (ToolTipTimer >= tooltipDelay)
            {
                tooltipX = cursorX + 9;
                tooltipY = cursorY + 3;
                // Constrain the tooltip to not run off-screen
                if (tooltipY + TEXTHEIGHT - 1 > display_height)
                {
                    tooltipY = display_height - TEXTHEIGHT + 1;
                }
                if (tooltipX + ToolTipText.Length * TEXTWIDTH + 1 > display_width)
                {
                    tooltipX = display_width - ToolTipText.Length * TEXTWIDTH - 1;
                }
                DrawRectangle(tooltipX, tooltipY, ToolTipText.Length * TEXTWIDTH + 1, TEXTHEIGHT - 1, BLACK, 0.00002f);
                DrawText(ToolTipText, tooltipX + 1, tooltipY + 1, WHITE, null, 0f);
            }
            // Reset before this frame's hover checks; if none of them sets it, the tooltip is
            // cleared below.
            updated_tooltip = false;

            Attack attack = null;

            // Reset buttons box information for everything matching the first case. Used later for showing button tooltips
            foreach (Button button in buttons)
            {
                button.HideBox();
            }

            // Draw monster info and stats for each monster in the game
            bool mouse_over_button = false;

            // The below are only relevant if attacking a game board space
            if (popups.Count == 0)
            {
                // With a popup open, every button box stays hidden and mouse_over_button stays
                // false.
                foreach (Button button in buttons)
                {
                    if (button.Visible)
                    {
                        if (button is AttackButton)
                        {
                            AttackButton attack_button = (AttackButton)button;
                            // Grayed when the button is inactive or its attack is not usable right
                            // now.
                            if (!attack_button.attack.is_usable() || !attack_button.Active)
                            {
                                attack_button.Draw_Color = GRAY;
                            }
                            else
                            {
                                attack_button.Draw_Color = WHITE;
                            }

                            // A hovered attack's description fills the GUI later, unless an attack
                            // is selected, which overrides it.
                            if (attack_button.Visible && attack_button.IsMouseHovering())
                            {
                                attack = attack_button.attack;
                            }
                        }

                        // The box shows for hovered active buttons and for the selected attack's
                        // button. A hovered attack that is not usable gets no box and does not set
                        // mouse_over_button.
                        bool show_button = false;

                        if (button is AttackButton)
                        {
                            AttackButton attack_button = (AttackButton)button;
                            if (button.IsMouseHovering() && button.Active && attack_button.attack.is_usable())
                            {
                                show_button = true;
                                mouse_over_button = true;
                            }
                            else if (button.Active && attack_button.attack == stage.selected_attack)
                            {
                                show_button = true;
                            }
                        }
                        else if (button.IsMouseHovering() && button.Active)
                        {
                            show_button = true;
                            mouse_over_button = true;
                        }

                        if (show_button)
                        {
                            button.ShowBox();
                        }
                    }
                }
            }

            if (stage != null)
            {
                // Draw selection circles and stats for every monster
                foreach (Player player in stage.players)
                {
                    foreach (Monster monster in player.monsters)
                    {
                        DrawMonsterDetails(monster, mouse_over_button);
                    }
                }
                foreach (Monster dead_monster in stage.dead_monsters)
                {
                    DrawMonsterDetails(dead_monster, mouse_over_button);
                }
                if (Can_Select)
                {
                    // Blink hints over the commanders until the first move is made
                    if (!stage.made_move && timer % 40 < 20)
                    {
                        // The hints blink 20 updates on and 20 off until the first move. Each text
                        // is centered on Draw_X + x_scale: "Protect" is 7 characters (28 wide) and
                        // starts 14 to the left, and "Attack" is 6 (24 wide) and starts 12 to the
                        // left. players[1] and players[2] are taken by position.
                        if (stage.players.Count > 1 && stage.players[1].commander != null)
                        {
                            DrawText("Protect", stage.players[1].commander.Draw_X - (int)(TEXTWIDTH * 3.5) + x_scale,
                                     stage.players[1].commander.Draw_Y + y_scale * 2, FontOutlines, 0.00025f);
                        }
                        if (stage.players.Count > 2 && stage.players[2].commander != null)
                        {
                            DrawText("Attack", stage.players[2].commander.Draw_X - TEXTWIDTH * 3 + x_scale,
                                     stage.players[2].commander.Draw_Y + y_scale * 2, FontOutlines, 0.00025f);
                        }
                    }

                    // Highlight the potential targets of the selected attack
                    for (int x = 0; x < stage.width; x++)
                    {
                        for (int y = 0; y < stage.height; y++)
                        {
                            // Tiles that are neither potential nor illegal targets are hidden, and
                            // every highlight is cleared before the area pass below lights the
                            // hovered area.
                            Tile tile = stage.board[x, y];
                            if (tile.potential_target)
                            {
                                tile.tile_target.SetAnimation(Sprite_Data["tile"]);
                                tile.tile_target.Draw_Color = TRANSPARENT_RED;
                            }
                            else if (tile.illegal_target)
                            {
                                tile.tile_target.SetAnimation(Sprite_Data["tile"]);
                                tile.tile_target.Draw_Color = TRANSPARENT_BLACK;
                            }
                            else
                            {
                                tile.tile_target.Visible = false;
                            }
                            tile.tile_highlight.Visible = false;
                        }
                    }

                    // Highlight potential AoE attack range
                    if (stage.selected_attack != null && popups.Count == 0 && stage.is_valid(Grid_X, Grid_Y))
                    {
                        Tile mouseOverTile = stage.board[Grid_X, Grid_Y];
                        if (mouseOverTile.potential_target)
                        {
                            // This works fine for lines or squares
                            List<Tile> areaOfEffect;
                            // Same targeting rule as the click handler, so the highlighted area
                            // matches what a click on this tile would queue.
                            if (stage.selected_attack.nova)
                            {
                                areaOfEffect = stage.selected_attack.FindAreas(stage.selected_monster.status.tile, null, true);
                            }
                            else if (stage.selected_attack.RangeType == "line")
                            {
                                // Instead of having asymmetrical highlighting, the highlighted squares have the AoE of the adjacent tile in that direction
                                int xDirection = Math.Min(Math.Max(-1, mouseOverTile.x - stage.selected_monster.status.tile.x), 1);
                                int yDirection = Math.Min(Math.Max(-1, mouseOverTile.y - stage.selected_monster.status.tile.y), 1);
                                areaOfEffect = stage.selected_attack.FindAreas(stage.board[stage.selected_monster.status.tile.x + xDirection, 
                                                                                            stage.selected_monster.status.tile.y + yDirection], null, true);
                            }
                            else
                            {
                                areaOfEffect = stage.selected_attack.FindAreas(mouseOverTile, null, true);
                            }
                            
                            foreach (Tile tile in areaOfEffect)
                            {
                                tile.tile_highlight.Visible = true;
                            }
                        }
                    }
                }
                else
                {
                    // With input locked, all target and highlight overlays are hidden.
                    for (int x = 0; x < stage.width; x++)
                    {
                        for (int y = 0; y < stage.height; y++)
                        {
                            Tile tile = stage.board[x, y];
                            tile.tile_target.Visible = false;
                            tile.tile_highlight.Visible = false;
                        }
                    }
                }

                // Draw status bar at bottom of the map showing current monster information

                // Draw GUI at bottom of the screen showing selected monster
                int gui_x = 0;
                int gui_y = display_height - 63;
                // The selection shows only on a human player's turn; otherwise gui_monster starts
                // null.
                Monster gui_monster = null;

                // Don't show attack information if it is the AI's turn
                if (stage.current_player.player_type == "human")
                {
                    // If something is selected, display that instead of hovering
                    gui_monster = stage.selected_monster;
                }

                // Display current hover if we haven't selected anything
                if (popups.Count == 0 && Can_Select)
                {
                    // A monster under the cursor, or under a hovered monster button, takes the
                    // place of the selection. Board hover is skipped while over an active button.
                    // The monster buttons are checked in that case and whenever the pointer is off
                    // the board.
                    if (!mouse_over_button && stage.is_valid(Grid_X, Grid_Y))
                    {
                        Tile hover_tile = stage.board[Grid_X, Grid_Y];
                        if (hover_tile.monster != null)
                        {
                            gui_monster = hover_tile.monster;
                        }
                    }
                    else
                    {
                        // Only the set drawn for each side, large or small, is tested.
                        for (int i = 0; i < monsterButtonCount; i++)
                        {
                            if (!drawP1SmallButtons && p1MonsterButtons[i].IsMouseHovering())
                            {
                                gui_monster = p1MonsterButtons[i].monster;
                            }
                            if (!drawP2SmallButtons && p2MonsterButtons[i].IsMouseHovering())
                            {
                                gui_monster = p2MonsterButtons[i].monster;
                            }
                        }
                        for (int i = 0; i < smallMonsterButtonCount; i++)
                        {
                            if (drawP1SmallButtons && p1SmallMonsterButtons[i].IsMouseHovering())
                            {
                                gui_monster = p1SmallMonsterButtons[i].monster;
                            }
                            if (drawP2SmallButtons && p2SmallMonsterButtons[i].IsMouseHovering())
                            {
                                gui_monster = p2SmallMonsterButtons[i].monster;
                            }
                        }
                    }
                }

                if (gui_monster == null)
                {
                    DrawSprite(Sprite_Data["plain_statbar"], gui_x, gui_y, 0.0004f);
                }
                else
                {
                    DrawSprite(Sprite_Data["statbar"], gui_x, gui_y, 0.0004f);
                }

                // Draw right/left sidebars; contain the action buttons, the stats monster buttons, etc.
                DrawSprite(Sprite_Data["sidebar"], 0, 0, 0.0004f);
                DrawSprite(Sprite_Data["sidebar"], display_width - 46, 0, 0.0004f);

                if (!drawP1SmallButtons)
                {
                    for (int i = 0; i < monsterButtonCount; i++)
                    {
                        DrawMonsterButtonDetails(p1MonsterButtons[i], true, false);
                    }
                }
                else
                {
                    for (int i = 0; i < smallMonsterButtonCount; i++)
                    {
                        DrawMonsterButtonDetails(p1SmallMonsterButtons[i], true, true);
                    }
                }

                if (!drawP2SmallButtons)
                {
                    for (int i = 0; i < monsterButtonCount; i++)
                    {
                        DrawMonsterButtonDetails(p2MonsterButtons[i], false, false);
                    }
                }
                else
                {
                    for (int i = 0; i < smallMonsterButtonCount; i++)
                    {
                        DrawMonsterButtonDetails(p2SmallMonsterButtons[i], false, true);
                    }
                }

                // Draw monster information and stats in the GUI area at bottom center of the screen
                if (gui_monster != null)
                {
                    // Testing out dynamic buttons
                    if (gui_monster != previousStepSelected)
                    {
                        // Attack buttons are rebuilt only when the shown monster changes, not
                        // every frame. Deactivating first clears slots left from a monster with
                        // more attacks.
                        deactivate_attack_buttons();
                        activate_attack_buttons(gui_monster);
                    }

                    // Team 1 portraits are drawn as stored and others mirrored, as in DialogPopup.
                    bool portraitFlip = gui_monster.player.team != 1;
                    DrawSprite(gui_monster.portrait, gui_x + 4, gui_y + 4, 0.0003f, portraitFlip);

                    DrawText(gui_monster.name, gui_x + 42, gui_y + 4);
                    DrawText("Lv " + gui_monster.level, gui_x + 42, gui_y + 12);
                    DrawText("P" + gui_monster.player.number, gui_x + 106, gui_y + 12, gui_monster.player.color,
                             font, 0.00025f, 1);

                    // One-digit values move 2 right, half of TEXTWIDTH, so they sit centered where
                    // two digits would.
                    int strikeTextOffset = 2;
                    if (gui_monster.StrikeDefense >= 10)
                        strikeTextOffset = 0;
                    DrawText(gui_monster.StrikeDefense + "", gui_x + 120 + strikeTextOffset, gui_y + 9, BLACK, 
                             font, 0.00025f, 1);
                    int fireTextOffset = 2;
                    if (gui_monster.FireDefense >= 10)
                        fireTextOffset = 0;
                    DrawText(gui_monster.FireDefense + "", gui_x + 136 + fireTextOffset, gui_y + 9, BLACK,
                             font, 0.00025f, 1);
                    int iceTextOffset = 2;
                    if (gui_monster.IceDefense >= 10)
                        iceTextOffset = 0;
                    DrawText(gui_monster.IceDefense + "", gui_x + 152 + iceTextOffset, gui_y + 9, BLACK, 
                             font, 0.00025f, 1);

                    int moveTextOffset = 2;
                    if (gui_monster.Move >= 10)
                        moveTextOffset = 0;
                    DrawText(gui_monster.Move + "", gui_x + 152 + moveTextOffset, gui_y + 26, BLACK, font, 0.00025f, 1);

                    // The bar is up to 89 wide, rounded up so any remaining heart shows: 10 of 30
                    // gives ceil(29.67) = 30.
                    DrawRectangle(gui_x + 41, gui_y + 22, (int)Math.Ceiling(89.0 * gui_monster.displayStatus.Heart / gui_monster.MaxHeart),
                                  14, RED, 0.0003f);
                    DrawText(gui_monster.displayStatus.Heart + " / " + gui_monster.MaxHeart, gui_x + 44, gui_y + 26);

                    // hide_soul shows 0 in place of the real value.
                    int displaySoul = 0;
                    if (!gui_monster.hide_soul)
                    {
                        displaySoul = gui_monster.displayStatus.Soul;
                    }

                    // Draw the vertical soul bar by horizontal segment. The bar gets brighter as segments get filled.
                    // Every 7 points of soul, the bar starts filling again in a brighter shade.
                    if (displaySoul <= 7)
                    {
                        // Each soul point is 2 units of the 14-high bar, which grows up from gui_y
                        // + 36. With 10 soul the bar is full dark cyan with a cyan layer 6 high (3
                        // points) on top; above 21 it is full light cyan. Past 7 the number turns
                        // black over the brighter fills.
                        DrawRectangle(gui_x + 134, gui_y + 36 - displaySoul * 2, 12, displaySoul * 2, DARK_CYAN, 0.0003f);
                        DrawText(displaySoul + "", gui_x + 137, gui_y + 26);
                    }
                    else if (displaySoul <= 14)
                    {
                        DrawRectangle(gui_x + 134, gui_y + 22, 12, 14, DARK_CYAN, 0.00026f);
                        DrawRectangle(gui_x + 134, gui_y + 36 - (displaySoul - 7) * 2, 12, (displaySoul - 7) * 2, CYAN, 0.0003f);
                        DrawText(displaySoul + "", gui_x + 137, gui_y + 26, BLACK, font, 0.00025f, 1);
                    }
                    else if (displaySoul <= 21)
                    {
                        DrawRectangle(gui_x + 134, gui_y + 22, 12, 14, CYAN, 0.00026f);
                        DrawRectangle(gui_x + 134, gui_y + 36 - (displaySoul - 14) * 2, 12, (displaySoul - 14) * 2, LIGHT_CYAN, 0.0003f);
                        DrawText(displaySoul + "", gui_x + 137, gui_y + 26, BLACK, font, 0.00025f, 1);
                    }
                    else
                    {
                        DrawRectangle(gui_x + 134, gui_y + 22, 12, 14, LIGHT_CYAN, 0.0003f);
                        DrawText(displaySoul + "", gui_x + 137, gui_y + 26, BLACK, font, 0.00025f, 1);
                    }

                    // Draw conditions
                    List<string> conditions = gui_monster.listConditions(true, gui_monster.displayStatus);
                    // Large condition icons go 15 apart left to right, each with a 16x16 hover
                    // area; CheckCursorCollision includes both edges.
                    int conOffsetX = 4;
                    int conOffsetY = 43;
                    foreach (string condition in conditions)
                    {
                        DrawSprite(Sprite_Data[Condition_Data[condition]["Large Icon"]], gui_x + conOffsetX, gui_y + conOffsetY, 0.0003f);
                        if (CheckCursorCollision(gui_x + conOffsetX, gui_y + conOffsetY, gui_x + conOffsetX + 15, gui_y + conOffsetY + 15))
                        {
                            UpdateToolTip(Condition_Data[condition]["Description"]);
                            updated_tooltip = true;
                        }
                        conOffsetX += 15;
                    }

                    // Display stats tooltips
                    if (CheckCursorCollision(gui_x + 117, gui_y + 4, gui_x + 129, gui_y + 19))
                    {
                        UpdateToolTip("Armor: Reduces strike damage");
                        updated_tooltip = true;
                    }
                    else if (CheckCursorCollision(gui_x + 133, gui_y + 4, gui_x + 145, gui_y + 19))
                    {
                        UpdateToolTip("Fire Armor: Reduces fire damage");
                        updated_tooltip = true;
                    }
                    else if (CheckCursorCollision(gui_x + 149, gui_y + 4, gui_x + 161, gui_y + 19))
                    {
                        UpdateToolTip("Ice Armor: Reduces ice damage");
                        updated_tooltip = true;
                    }
                    else if (CheckCursorCollision(gui_x + 149, gui_y + 22, gui_x + 162, gui_y + 34))
                    {
                        UpdateToolTip("Speed: The number of spaces the monster can move");
                        updated_tooltip = true;
                    }
                    else if (CheckCursorCollision(gui_x + 40, gui_y + 21, gui_x + 130, gui_y + 36))
                    {
                        UpdateToolTip("Heart: Reduced by damage. If it reaches 0, the monster disappears");
                        updated_tooltip = true;
                    }
                    else if (CheckCursorCollision(gui_x + 133, gui_y + 21, gui_x + 146, gui_y + 36))
                    {
                        UpdateToolTip("Soul: Used by some monsters to power their attacks");
                        updated_tooltip = true;
                    }
                }
                else if (gui_monster != previousStepSelected)
                {
                    deactivate_attack_buttons();
                }

                // Draw currently selected attack's description below gui_monster into GUI box
                if (stage.selected_attack != null)
                {
                    // A selected attack's description wins over a hovered one.
                    attack = stage.selected_attack;
                }

                if (gui_monster != null && attack != null)
                {
                    for (int i = 0; i < attack.description.Length; i++)
                    {
                        // Each description entry is one line, drawn TEXTHEIGHT (8) apart.
                        DrawText(attack.description[i], gui_x + 172, gui_y + (i * TEXTHEIGHT) + 36);
                    }
                }

                // Check for displaying bottom GUI tooltips
                if (CheckCursorCollision(gui_x + 417, gui_y + 2, gui_x + 446, gui_y + 31))
                {
                    // These boxes cover the stats, end-turn and undo buttons placed in
                    // create_stage_buttons (x 417 and 448, 30 square); moving a button means
                    // moving its box here.
                    UpdateToolTip("Toggle status displays below the monsters");
                    updated_tooltip = true;
                }
                else if (CheckCursorCollision(gui_x + 448, gui_y + 2, gui_x + 477, gui_y + 31))
                {
                    UpdateToolTip("End your turn");
                    updated_tooltip = true;
                }
                else if (CheckCursorCollision(gui_x + 417, gui_y + 33, gui_x + 446, gui_y + 62))
                {
                    UpdateToolTip("Undo your last action");
                    updated_tooltip = true;
                }

                // Save this for the next iteration
                previousStepSelected = gui_monster;
            }

            // Clear the tooltip if we are not hovering over any element
            if (!updated_tooltip)
            {
                // Clearing the text also restarts the count, so moving onto a new element always
                // waits the full delay.
                ToolTipText = "";
                ToolTipTimer = 0;
            }

            // Draw all monster sprites; all remaining sprites (those previously drawn inside the above for loop)
            foreach (Sprite sprite in drawn_sprites)
            {
                // Depth, not list order, decides what ends up in front, since the batch sorts
                // BackToFront.
                if (sprite.Visible)
                {
                    sprite.Draw(spriteBatch);
                }
            }

            // Draw blank bars around the border of the screen
            spriteBatch.Draw(pixel, new Rectangle(0, 0,
                                                  screen_width, y_min),
                             null, Color.Black, 0f, new Vector2(0, 0), SpriteEffects.None, 0.0001f);
            // The bars cover the letterbox margins so shaken or overhanging sprites don't show
            // outside the game box. At depth 0.0001 only the tooltip, cursor and lower-depth items
            // draw over them. In a window x_min and y_min are 0 and the bars have no area.
            spriteBatch.Draw(pixel, new Rectangle(0, y_min + Scale * display_height,
                                                  screen_width, y_min),
                             null, Color.Black, 0f, new Vector2(0, 0), SpriteEffects.None, 0.0001f);
            spriteBatch.Draw(pixel, new Rectangle(0, 0,
                                                  x_min, screen_height),
                             null, Color.Black, 0f, new Vector2(0, 0), SpriteEffects.None, 0.0001f);
            spriteBatch.Draw(pixel, new Rectangle(x_min + Scale * display_width, 0,
                                                  x_min, screen_height),
                             null, Color.Black, 0f, new Vector2(0, 0), SpriteEffects.None, 0.0001f);
            // End the draw stuff
            // Could add Draw routines immediately after this
            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Coordinates are game units. scale multiplies the global Scale, so scale 2 at Scale 3
        /// draws text 6 times its size. A null font means the default font.
        /// </summary>
        public void DrawText(String text, int draw_x, int draw_y, Color draw_color, 
                             SpriteFont chosen_font = null, float draw_depth = 0.00025f,
                             int scale = 1)
        {
            if (chosen_font == null)
            {
                chosen_font = font;
            }

            var screenCoords = GameToScreenCoords(draw_x, draw_y);
            spriteBatch.DrawString(chosen_font, text, screenCoords, draw_color, 0f,
                                       new Vector2(0f, 0), Scale * scale, SpriteEffects.None,
                                       draw_depth);
        }

        public void DrawText(String text, int draw_x, int draw_y, SpriteFont chosen_font = null, 
                             float draw_depth = 0.00025f)
        {
            DrawText(text, draw_x, draw_y, WHITE, chosen_font, draw_depth, 1);
        }

        /// <summary>
        /// Draws the whole texture (no source rectangle), untinted and at Scale; draw_flip mirrors
        /// it horizontally.
        /// </summary>
        public void DrawSprite(SpriteData sprite, int draw_x, int draw_y, float draw_depth = 0.0003f, 
                               bool draw_flip = false)
        {
            var flip = SpriteEffects.None;
            if (draw_flip)
                flip = SpriteEffects.FlipHorizontally;

            var screenCoords = GameToScreenCoords(draw_x, draw_y);
            spriteBatch.Draw(sprite.Texture, screenCoords, null, Color.White, 0f, 
                             new Vector2(0f, 0), Scale, flip, draw_depth);
        }

        // x and y are the top left corner
        public void DrawRectangle(int x, int y, int width, int height, Color draw_color, 
                                  float draw_depth = 0.0003f)
        {
            // Width and height are game units: the 1x1 pixel is stretched, so 10x14 at Scale 3
            // covers 30x42 screen pixels.
            var screenCoords = GameToScreenCoords(x, y);
            spriteBatch.Draw(pixel,
                             new Rectangle((int)screenCoords.X, (int)screenCoords.Y, 
                                           width * Scale, height * Scale),
                             null, draw_color, 0f, new Vector2(0f, 0), SpriteEffects.None, 
                             draw_depth);
        }

        public void DrawMonsterDetails(Monster monster, bool mouse_over_button)
        {
            if (monster.Visible)
            {
                // The circle is white for the selected monster, or for the hovered one when a
                // click would select it. That needs open input, no popup, no attack of the current
                // player selected, and no button under the pointer. Otherwise the current player's
                // monsters get their player color, gray once acted, and other monsters have no
                // circle.
                if (monster.Equals(stage.selected_monster) ||
                    (Can_Select && popups.Count == 0 &&
                     Grid_X == monster.status.tile.x &&
                     Grid_Y == monster.status.tile.y &&
                     ((stage.selected_attack == null || stage.selected_attack.monster.player != stage.current_player)) && // If you aren't rendering the next step of an attack
                     !mouse_over_button)) // If you aren't mousing over a stage button
                {
                    monster.selection_circle.Visible = true;
                    monster.selection_circle.Draw_Color = WHITE;
                }
                else if (monster.player.Equals(stage.current_player))
                {
                    monster.selection_circle.Visible = true;
                    if (monster.status.acted)
                    {
                        monster.selection_circle.Draw_Color = GRAY;
                    }
                    else
                    {
                        monster.selection_circle.Draw_Color = monster.player.color;
                    }
                }
                else
                {
                    monster.selection_circle.Visible = false;
                }

                // Monster stats
                if (DisplayStats && monster.player.player_type != "environment")
                {
                    int stats_x = monster.Draw_X + 2;
                    int stats_y = monster.Draw_Y + 24;

                    // Heart shows only when below max, and soul only above 0. Each box is 4 per
                    // character plus 2, so heart 12 takes 10 units and the next box starts right
                    // after it.
                    if (monster.displayStatus.Heart != monster.MaxHeart)
                    {
                        string text = monster.displayStatus.Heart + "";

                        // The box at 0.45060 sits behind its text at 0.45055.
                        DrawRectangle(stats_x, stats_y, TEXTWIDTH * text.Length + 2, TEXTHEIGHT,
                                      Game1.BLACK, 0.45060f);
                        DrawText(text, stats_x + 1, stats_y + 1, Game1.RED,
                                 null, 0.45055f, 1);

                        stats_x += TEXTWIDTH * text.Length + 2;
                    }

                    if (monster.displayStatus.Soul > 0 && !monster.hide_soul)
                    {
                        string text = monster.displayStatus.Soul + "";
                        DrawRectangle(stats_x, stats_y, TEXTWIDTH * text.Length + 2, TEXTHEIGHT,
                                      Game1.BLACK, 0.45060f);
                        DrawText(text, stats_x + 1, stats_y + 1, Game1.CYAN,
                                 null, 0.45055f, 1);

                        stats_x += TEXTWIDTH * text.Length + 2;
                    }

                    List<string> conditions = monster.listConditions(false, monster.displayStatus);

                    foreach (string condition in conditions)
                    {
                        DrawSprite(Sprite_Data[Condition_Data[condition]["Small Icon"]], stats_x, stats_y, 0.45055f);

                        stats_x += 8;
                    }
                }
            }
        }

        /// <summary>
        /// Draws heart, soul and condition icons beside a sidebar button. drawOnRight places them
        /// right of the button (player 1's column) and false places them left. Large buttons stack
        /// entries 8 apart downward. Small buttons put heart and soul side by side 10 apart, with
        /// icons on a row 7 lower stepping 8 outward.
        /// </summary>
        public void DrawMonsterButtonDetails(MonsterButton button, bool drawOnRight, bool smallButton)
        {
            if (button.Visible)
            {
                int stats_x = button.Draw_X;
                int stats_y = button.Draw_Y+1;

                if(!smallButton)
                {
                    if (drawOnRight)
                    {
                        stats_x = button.Draw_X + 34;
                    }
                    else
                    {
                        stats_x = button.Draw_X - 9;
                    }
                }
                else
                {
                    if (drawOnRight)
                    {
                        stats_x = button.Draw_X + 17;
                    }
                    else
                    {
                        stats_x = button.Draw_X - 8;
                    }
                }
                

                Monster monster = button.monster;
                string text = monster.displayStatus.Heart + "";

                DrawText(text, stats_x, stats_y, Game1.RED, null, 0.00025f, 1);
                // The hover box is 9 by 8 around the number, room for two digits.
                if (CheckCursorCollision(stats_x - 1, stats_y - 1, stats_x + 7, stats_y + 6))
                {
                    UpdateToolTip("Heart: Reduced by damage. If it reaches 0, the monster disappears");
                    updated_tooltip = true;
                }

                if(!smallButton)
                {
                    stats_y += 8;
                }
                else
                {
                    if (drawOnRight)
                    {
                        stats_x += 10;
                    }
                    else
                    {
                        stats_x -= 10;
                    }
                }

                if (monster.displayStatus.Soul > 0 && !monster.hide_soul)
                {
                    text = monster.displayStatus.Soul + "";
                    DrawText(text, stats_x, stats_y, Game1.CYAN, null, 0.00025f, 1);
                    if (CheckCursorCollision(stats_x - 1, stats_y - 1, stats_x + 7, stats_y + 6))
                    {
                        UpdateToolTip("Soul: Used by some monsters to power their attacks");
                        updated_tooltip = true;
                    }

                    if(!smallButton)
                    {
                        stats_y += 8;
                    }
                }

                List<string> conditions = monster.listConditions(false, monster.displayStatus);

                if(smallButton)
                {
                    if (drawOnRight)
                    {
                        stats_x = button.Draw_X + 16;
                    }
                    else
                    {
                        stats_x = button.Draw_X - 7;
                    }
                    stats_y += 7;
                }
                else
                {
                    stats_x -= 1;
                    stats_y -= 1; 
                }
                
                foreach (string condition in conditions)
                {
                    DrawSprite(Sprite_Data[Condition_Data[condition]["Small Icon"]], stats_x, stats_y, 0.0003f);
                    if (CheckCursorCollision(stats_x, stats_y,
                        stats_x + 7, stats_y + 7))
                    {
                        UpdateToolTip(Condition_Data[condition]["Description"]);
                        updated_tooltip = true;
                    }

                    if(!smallButton)
                    {
                        stats_y += 8;
                    }
                    else
                    {

                        if (drawOnRight)
                        {
                            stats_x += 8;
                        }
                        else
                        {
                            stats_x -= 8;
                        }
                    }
                }
                   
            }
        }

        public void AddSprite(Sprite sprite)
        {
            // Queued; drawn_sprites changes only after the current update pass.
            sprites_to_add.Add(sprite);
        }

        public void RemoveSprite(Sprite sprite)
        {
            sprites_to_remove.Add(sprite);
        }

        public void AddUpdate(Updateable update)
        {
            // Queued the same way as sprites.
            updates_to_add.Add(update);
        }

        public void RemoveUpdate(Updateable update)
        {
            updates_to_remove.Add(update);
        }

        public void AddButton(Button button)
        {
            // Unlike sprites and updates, buttons and popups are added and removed at once.
            buttons.Add(button);
        }

        public void RemoveButton(Button button)
        {
            buttons.Remove(button);
        }

        public void DeleteButtons()
        {
            // Relies on each button's Delete removing it from buttons; otherwise buttons[0] never
            // changes and the loop never ends.
            while (buttons.Count > 0)
            {
                buttons[0].Delete();
            }
        }

        public void DeleteSprites()
        {
            for (int i = 0; i < drawn_sprites.Count; i++)
            {
                if (!drawn_sprites[i].Persistant)
                {
                    drawn_sprites[i].Delete();
                }
            }
        }

        public void AddPopup(Popup popup)
        {
            // Any popup here takes all clicks in Update and keeps the normal cursor.
            popups.Add(popup);
        }

        public void RemovePopup(Popup popup)
        {
            popups.Remove(popup);
        }

        /// <summary>
        /// Each location's CSV is read once. Columns are name, width, height, frames, interval,
        /// loop and frame times, with a header row first. Empty frames, interval or loop become 0.
        /// </summary>
        public void LoadSprites(String location)
        {
            // Create SpriteData objects from each item in Sprites.csv file, which can be used
            // as part of a Sprite object to designate sprite images.

            if (!loaded_animations.Contains(location))
            {
                loaded_animations.Add(location);

                String[] lines = File.ReadAllLines("Data/Sprites/" + location + ".csv");
                Boolean first = true;

                foreach (String line in lines)
                {
                    if (first)
                    {
                        first = false;
                        continue;
                    }

                    String[] values = line.Split(new char[] { ',' });

                    String name = values[0];
                    int width = Int32.Parse(values[1]);
                    int height = Int32.Parse(values[2]);

                    int frames = 0;
                    if (values[3] != "")
                    {
                        frames = Int32.Parse(values[3]);
                    }

                    int interval = 0;
                    if (values[4] != "")
                    {
                        interval = Int32.Parse(values[4]);
                    }

                    int loop = 0;
                    if (values[5] != "")
                    {
                        loop = Int32.Parse(values[5]);
                    }

                    // Frame times are '/'-separated: "4/4/8" gives [4, 4, 8], while a single value
                    // or an empty field leaves { -1 }.
                    int[] frame_times = { -1 };
                    String[] fts = values[6].Split(new char[] { '/' });
                    if (fts.Length > 1)
                    {
                        frame_times = new int[fts.Length];
                        for (int i = 0; i < fts.Length; i++)
                        {
                            frame_times[i] = Int32.Parse(fts[i]);
                        }
                    }

                    Console.WriteLine("Loading Sprites/" + location + "/" + name);
                    // The texture comes from Sprites/<location>/<name>; a later row with the same
                    // name replaces the earlier SpriteData.
                    var texture = Content.Load<Texture2D>("Sprites/" + location + "/" + name);
                    Sprite_Data[name] = new SpriteData(texture, width, height, 
                                                       frames, interval, loop, frame_times);
                }
            }
        }

        public Vector2 GameToScreenCoords(int game_x, int game_y)
        {
            // Shake offsets are in game units and scale with everything else, so a shake of 2 at
            // Scale 3 moves the picture 6 monitor pixels. x_min and y_min center the game box in
            // fullscreen and are 0 in a window.
            int screen_x = game_x * Scale + x_min + screenshake_x * Scale;
            int screen_y = game_y * Scale + y_min + screenshake_y * Scale;
            return new Vector2(screen_x, screen_y);
        }

        public Tuple<int, int> ScreenToGameCoords(int screen_x, int screen_y)
        {
            // Integer division maps a Scale-by-Scale block of monitor pixels onto one game unit.
            // At Scale 3 with x_min 0, screen x 100 gives game x 33. Screenshake is not
            // subtracted, so during a shake the pointer keeps reading the unshaken positions.
            // Scale must be above 0 here.
            var draw_x = (screen_x - x_min) / Scale;
            var draw_y = (screen_y - y_min) / Scale;
            return Tuple.Create(draw_x, draw_y);
        }
        // Conversion methods for going back and forth between grid coordinates (the 2D x/y's used
        // on the board) and game screen coordinates (the positions shown in-game). Grid_X/Y and
        // Draw_X/Y would obviously be the most frequent combos. For instance, when moving a monster
        // sprite to a new grid position, you would call:
        // var coords = GridToGameCoords(tile.x, tile.y);
        // monster.SetPosition(coords.Item1, coords.Item2);

        public Tuple<int, int> GridToGameCoords(int grid_x, int grid_y)
        {
            // Isometric projection. One step in grid x moves 16 right and 8 down, and one step in
            // grid y moves 16 left and 8 down. With offsets 224 and -26, tile (2,1) lands at (224
            // + 32 - 16, -26 + 16 + 8) = (240, -2). Tiles with equal grid_x + grid_y share a
            // screen row.
            var game_x = x_offset + grid_x * x_scale - grid_y * x_scale;
            var game_y = y_offset + grid_x * y_scale + grid_y * y_scale;

            return Tuple.Create(game_x, game_y);
        }

        public Tuple<int, int> GameToGridCoords(int game_x, int game_y)
        {
            // Inverts GridToGameCoords with a half-tile shift. The -.5 makes a point at the center
            // of a tile's sprite, 16 right and 8 below its draw position, resolve to that tile.
            // Tile (2,1) is drawn at (240,-2), and its center (256,6) gives 1 + 2 - 0.5 = 2.5 for
            // x and 32/8 - 2.5 = 1.5 for y, which truncate to (2,1).
            var double_grid_x = (game_x - x_offset) / (2.0f * x_scale) 
                              + (game_y - y_offset) / (2.0f * y_scale) - .5;
            // The casts truncate toward zero, so a value between -1 and 0 becomes 0. A point just
            // past the board's low edges still reads as row or column 0, so callers check the
            // result with stage.is_valid before indexing the board.
            var grid_y = (int)((game_y - y_offset) / 1.0 / y_scale - double_grid_x);
            var grid_x = (int)(double_grid_x);

            return Tuple.Create(grid_x, grid_y);
        }

        public void UpdateToolTip(String tooltip)
        {
            if (ToolTipText == tooltip)
            {
                ToolTipTimer += 1;
            }
            else
            {
                ToolTipText = tooltip;
                ToolTipTimer = 0;
            }
        }

        public bool CheckCursorCollision(int x1, int y1, int x2, int y2)
        {
            if (cursor.Draw_X >= x1 && cursor.Draw_X <= x2)
            {
                if (cursor.Draw_Y >= y1 && cursor.Draw_Y <= y2)
                {
                    return true;
                }
            }
            return false;
        }

        /**************************************** 
         * 
         *            Stage objects
         * 
         *****************************************/

        public void QuitStage()
        {
            // Requires a stage and its stage buttons. stage.players is read before stage is
            // cleared, and the buttons are deleted while their arrays are still set.
            DeleteStageButtons();
            // A turn banner still running must not start a turn of the stage that was left
            foreach (Player player in stage.players)
            {
                // These are removed from updates directly, not through RemoveUpdate. QuitStage
                // must therefore not run while Update is iterating updates; EndGameDialog's click
                // reaches it from the click handling, before that loop.
                updates.Remove(player.turnTransition);
            }
            stage = null;
            // Sprites marked Persistant survive; the menu below is rebuilt as in LoadContent.
            for (int i = 0; i < drawn_sprites.Count; i++)
            {
                if (!drawn_sprites[i].Persistant)
                {
                    drawn_sprites[i].Delete();
                }
            }

            new TextSprite("Introductory Stage", WHITE, 20, 20, 1, 0.1f);
            singleplayer_button = new PlayButton(Sprite_Data["icon_singleplayer"], 30, 40, false, 0.0002f, "single_demo");
            multiplayer_button = new PlayButton(Sprite_Data["icon_multiplayer"], 70, 40, false, 0.0002f, "multi_demo");

            new TextSprite("Random Stage", WHITE, 20, 90, 1, 0.1f);
            random_button = new PlayButton(Sprite_Data["icon_singleplayer"], 30, 110, false, 0.0002f, "single_random");
            random_multiplayer_button = new PlayButton(Sprite_Data["icon_multiplayer"], 70, 110, false, 0.0002f, "multi_random");
            random_spectator_button = new PlayButton(Sprite_Data["icon_spectator"], 110, 110, false, 0.0002f, "spectator_random");

            new TextSprite("Advanced Stage", WHITE, 20, 160, 1, 0.1f);
            advanced_button = new PlayButton(Sprite_Data["icon_singleplayer"], 30, 180, false, 0.0002f, "single_advanced");
            advanced_multiplayer_button = new PlayButton(Sprite_Data["icon_multiplayer"], 70, 180, false, 0.0002f, "multi_advanced");
            advanced_spectator_button = new PlayButton(Sprite_Data["icon_spectator"], 110, 180, false, 0.0002f, "spectator_advanced");

            // Input reopens for the menu whatever state the stage left it in.
            Can_Select = true;
        }

        /**************************************** 
         * 
         *          Window/Display stuff
         * 
         *****************************************/

        protected void ToggleFullscreen(bool fullscreen)
        {
            var mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            int width = mode.Width;
            int height = mode.Height;
            if (!fullscreen)
            {
                width -= 20;
                height -= 20;
            }

            // Only whole-number scales are used, so every game pixel is the same square size.
            // Windowed mode first takes 20 off each dimension. At 1920x1080 a window gets
            // min(1900/480, 1060/270) = 3, a 1440x810 window, and fullscreen gets 4 with no
            // margin. At 2560x1440 fullscreen gets 5, with x_min 80 and y_min 45. A display under
            // 500x290 gives Scale 0 in windowed mode.
            Scale = Math.Min(width / display_width, height / display_height);
            // Compute needed black to fill the screen in each dimension
            int scaled_window_width = display_width * Scale;
            int scaled_window_height = display_height * Scale;

            if (fullscreen)
            {
                Window.IsBorderless = true;
                Window.Position = Point.Zero;

                graphics.IsFullScreen = true;
                graphics.PreferredBackBufferWidth = mode.Width;
                graphics.PreferredBackBufferHeight = mode.Height;

                // These margins are exactly what the black bars in Draw cover.
                x_min = (mode.Width - scaled_window_width) / 2;
                y_min = (mode.Height - scaled_window_height) / 2;
            }
            else
            {
                Window.IsBorderless = false;
                Window.Position = Point.Zero;

                graphics.IsFullScreen = false;
                graphics.PreferredBackBufferWidth = scaled_window_width;
                graphics.PreferredBackBufferHeight = scaled_window_height;

                // The back buffer is exactly the scaled game box, so there is no margin to center
                // in.
                x_min = 0;
                y_min = 0;
            }
            graphics.ApplyChanges();
        }

        /// <summary>
        /// shake is the largest offset in game units; dur counts updates.
        /// </summary>
        public void set_screenshake(int shake, int dur)
        {
            screenshake = shake;
            screenshake_duration = dur;
        }

        /**************************************** 
         * 
         *        Stage buttons and monsters
         * 
         *****************************************/

        public static int x_scale = 16;
        public static int y_scale = 8;

        /// <summary>
        /// Builds the stage UI. There are 8 HUD attack slots 31 apart from x 169, and 8 circle
        /// slots placed by activate_circle_buttons. The sidebars get 6 large monster buttons 34
        /// apart or 12 small ones 17 apart, both spanning 204. This must run before the methods
        /// that index these arrays.
        /// </summary>
        public void create_stage_buttons()
        {
            int gui_x = 0;
            int gui_y = display_height - 63;

            // Initialize stage buttons
            end_button = new EndTurnButton(Sprite_Data["icon_end_turn"], gui_x + 448, gui_y + 2, false, 0.0002f);
            statsButton = new ToggleStatsButton(Sprite_Data["icon_toggle_stats"], gui_x + 417, gui_y + 2, false, 0.0002f);
            undoButton = new UndoButton(Sprite_Data["icon_undo"], gui_x + 417, gui_y + 33, false, 0.0002f);
            quit_button = new QuitButton(Sprite_Data["icon_quit"], gui_x + 448, gui_y + 33, false, 0.0002f);

            hud_buttons = new AttackButton[8];
            circle_buttons = new AttackButton[8];
            for (int i = 0; i < 8; i++)
            {
                hud_buttons[i] = new AttackButton(Sprite_Data["icon_move"],
                                                  gui_x + 169 + i * 31, gui_y + 2,
                                                  false, 0.0002f);
                circle_buttons[i] = new AttackButton(Sprite_Data["icon_move"],
                                                     0, 0,
                                                     false, 0.0002f);
            }

            p1MonsterButtons = new MonsterButton[monsterButtonCount];
            p2MonsterButtons = new MonsterButton[monsterButtonCount];
            for (int i = 0; i < monsterButtonCount; i++)
            {
                p1MonsterButtons[i] = new MonsterButton(Sprite_Data["default_portrait"],
                                                        2, 3 + i * 34,
                                                        false, 0.0002f,
                                                        "button_box_portrait");
                // Player 2's column starts at 480 - 36 + 2 = 446 and is mirrored.
                p2MonsterButtons[i] = new MonsterButton(Sprite_Data["default_portrait"],
                                                        display_width - 36 + 2, 3 + i * 34,
                                                        true, 0.0002f,
                                                        "button_box_portrait");
            }

            // These fields are MonsterButton[], but the arrays are created as
            // SmallMonsterButton[], so storing a plain MonsterButton in them would throw
            // ArrayTypeMismatchException.
            p1SmallMonsterButtons = new SmallMonsterButton[smallMonsterButtonCount];
            p2SmallMonsterButtons = new SmallMonsterButton[smallMonsterButtonCount];
            for (int i = 0; i < smallMonsterButtonCount; i++)
            {
                p1SmallMonsterButtons[i] = new SmallMonsterButton(Sprite_Data["default_small_portrait"],
                                                        1, 2 + i * 17,
                                                        false, 0.0002f,
                                                        "button_box_small");
                p2SmallMonsterButtons[i] = new SmallMonsterButton(Sprite_Data["default_small_portrait"],
                                                        display_width - 20 + 3, 2 + i * 17,
                                                        true, 0.0002f,
                                                        "button_box_small");
            }

            // Will fill the missing portraits
            UpdateMonsterButtons();
        }

        public void DeleteStageButtons()
        {
            end_button.Delete();
            statsButton.Delete();
            undoButton.Delete();
            quit_button.Delete();

            for (int i = 0; i < 8; i++)
            {
                hud_buttons[i].Delete();
                circle_buttons[i].Delete();
            }

            for (int i = 0; i < monsterButtonCount; i++)
            {
                p1MonsterButtons[i].Delete();
                p2MonsterButtons[i].Delete();
            }

            for (int i = 0; i < smallMonsterButtonCount; i++)
            {
                p1SmallMonsterButtons[i].Delete();
                p2SmallMonsterButtons[i].Delete();
            }
        }

        // Updates the clickable monster buttons to have the belong to the players in the stage. 
        // Sets them to inactive by default, so the calling function will need to figure out which one(s) should
        // be active and visible.
        public void UpdateMonsterButtons()
        {
            for (int i = 0; i < monsterButtonCount; i++)
            {
                p1MonsterButtons[i].Visible = false;
                p1MonsterButtons[i].Active = false;
                p1MonsterButtons[i].monster = null;

                p2MonsterButtons[i].Visible = false;
                p2MonsterButtons[i].Active = false;
                p2MonsterButtons[i].monster = null;
            }

            for (int i = 0; i < smallMonsterButtonCount; i++)
            {
                p1SmallMonsterButtons[i].Visible = false;
                p1SmallMonsterButtons[i].Active = false;
                p1SmallMonsterButtons[i].monster = null;

                p2SmallMonsterButtons[i].Visible = false;
                p2SmallMonsterButtons[i].Active = false;
                p2SmallMonsterButtons[i].monster = null;
            }

            // Only players numbered 1 and 2 get sidebar buttons. Up to 6 monsters use the large
            // buttons, and 7 or more switch that side to the small set. Monsters past the 12th get
            // no button. pos is always 0, so the index is the monster's place in the list.
            foreach (Player player in stage.players)
            {
                if (player.number == 1 || player.number == 2)
                {

                    int pos = 0;
                    int index = 0;

                    //Fix if monsters is larger then buttons; toggle between player1 and player2
                    if (player.monsters.Count <= monsterButtonCount)
                    {
                        if (player.number == 1)
                        {
                            drawP1SmallButtons = false;
                        }
                        if (player.number == 2)
                        {
                            drawP2SmallButtons = false;
                        }

                        foreach (Monster monster in player.monsters)
                        {
                            if (pos + index >= 0 && pos + index < monsterButtonCount)
                            {
                                if (player.number == 1)
                                    p1MonsterButtons[pos + index].SetMonster(monster);
                                if (player.number == 2)
                                    p2MonsterButtons[pos + index].SetMonster(monster);
                            }
                            index += 1;
                        }
                    }

                    //Use Small Monster Buttons
                    else
                    {
                        if (player.number == 1)
                        {
                            drawP1SmallButtons = true;
                        }
                        if (player.number == 2)
                        {
                            drawP2SmallButtons = true;
                        }

                        foreach (Monster monster in player.monsters)
                        {
                            if (pos + index >= 0 && pos + index < smallMonsterButtonCount)
                            {
                                if (player.number == 1)
                                    p1SmallMonsterButtons[pos + index].SetMonster(monster);
                                if (player.number == 2)
                                    p2SmallMonsterButtons[pos + index].SetMonster(monster);
                            }
                            index += 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills HUD slots in attack order; more than 8 attacks would index past hud_buttons. Slots
        /// past the attack count keep the inactive state set by deactivate_attack_buttons.
        /// </summary>
        public void activate_attack_buttons(Monster monster)
        {
            int count = 0;

            foreach (Attack attack in monster.attacks)
            {
                AttackButton button = hud_buttons[count];
                button.Active = true;
                button.SetAttack(attack);

                count += 1;
            }

            // StartAttack and EndAttack go in the last slot, 7, only when the regular attacks
            // number fewer than 8.
            if(monster.StartAttack != null && (monster.attacks.Count < 8))
            {
                AttackButton startBtn = hud_buttons[7];
                startBtn.Active = true;
                startBtn.SetAttack(monster.StartAttack);
            }

            if(monster.EndAttack != null && (monster.attacks.Count < 8))
            {
                AttackButton endBtn = hud_buttons[7];
                endBtn.Active = true;
                endBtn.SetAttack(monster.EndAttack);
            }
        }

        /// <summary>
        /// Places buttons in a ring 32 (button_offset) around the monster: 0 left, 1 right, 2
        /// above, 3 below, 4 to 7 the diagonals. count advances for unusable attacks too, so each
        /// attack keeps its slot and position, and an unusable one leaves a gap. More than 8
        /// attacks would index past circle_buttons.
        /// </summary>
        public void activate_circle_buttons(Monster monster)
        {
            int count = 0;

            //Find the circle button position based off of the coords
            var monsterCoords = GridToGameCoords(monster.status.tile.x, monster.status.tile.y);
            // The center is clamped so the ring of buttons stays clear of the 46-wide sidebars and
            // the 63-high bottom GUI: x within 78..372 and y within 32..145. A monster at game
            // (400,150) centers the ring at (372,134).
            int x = Math.Min(Math.Max(monsterCoords.Item1, button_offset + 46), display_width - 46 - button_offset-30);
            int y = Math.Min(Math.Max(monsterCoords.Item2-16, button_offset), display_height-63 - button_offset - 30);
            foreach (Attack attack in monster.attacks)
            {
                if (attack.is_usable())
                {
                    AttackButton button = circle_buttons[count];
                    button.Active = true;
                    button.SetAttack(attack);

                    if(count == 0)
                        button.SetPosition(x - button_offset, y);
                    if(count == 1)
                        button.SetPosition(x + button_offset, y);
                    if (count == 2)
                        button.SetPosition(x, y - button_offset);
                    if(count == 3)
                        button.SetPosition(x, y + button_offset);
                    if (count == 4)
                        button.SetPosition(x - button_offset, y - button_offset);
                    if (count == 5)
                        button.SetPosition(x + button_offset, y - button_offset);
                    if (count == 6)
                        button.SetPosition(x - button_offset, y + button_offset);
                    if (count == 7)
                        button.SetPosition(x + button_offset, y + button_offset);
                }
                count += 1;
            }
        }

        public void deactivate_attack_buttons()
        {
            for (int i = 0; i < 8; i++)
            {
                AttackButton button = hud_buttons[i];
                button.Active = false;
                button.Visible = false;
            }
        }
        public void deactivate_circle_buttons()
        {
            foreach (AttackButton button in circle_buttons)
            {
                button.Active = false;
                button.Visible = false;
            }
        }

        /// <summary>
        /// Shows/Hides DeadMonsters from monster buttons
        /// </summary>
        /// <param name="dead_monsters"></param>
        /// <param name="visible"></param>
        public void HideDeadMonsterButtons(List<Monster> dead_monsters, bool visible)
        {
            // Only the set drawn for each side is touched. A button with no monster holds null,
            // which Contains matches only if dead_monsters holds null.
            if (!drawP1SmallButtons)
            {
                foreach (MonsterButton button in p1MonsterButtons)
                {
                    if (dead_monsters.Contains(button.monster))
                        button.Visible = visible;
                }
            }

            else
            {
                foreach (MonsterButton button in p1SmallMonsterButtons)
                {
                    if (dead_monsters.Contains(button.monster))
                        button.Visible = visible;
                }
            }

            if (!drawP2SmallButtons)
            {
                foreach (MonsterButton button in p2MonsterButtons)
                {
                    if (dead_monsters.Contains(button.monster))
                        button.Visible = visible;
                }
            }
            
            else
            {
                foreach (MonsterButton button in p2SmallMonsterButtons)
                {
                    if (dead_monsters.Contains(button.monster))
                        button.Visible = visible;
                }
            }
        }
    }
}
