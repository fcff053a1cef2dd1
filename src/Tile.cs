using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Monster_Commander
{
    /// <summary>
    /// Represents a tile on the board.
    /// </summary>
    public class Tile : Sprite
    {
        private Stage stage;			// the game board
        public bool blank { get; set; }	// whether the tile has no function
        public int x { get; set; }		// x position on the tile grid
        public int y { get; set; }		// y position on the tile grid
        public Terrain terrain { get; set; }	// terrain type
        public Monster monster { get; set; }	// the monster on the tile
        public Monster draw_monster{ get; set;}	// the monster to be drawn on the tile
        public Player controller { get; set; }	// for soul well, who controls it
        public bool potential_target { get; set; }	// whether this tile is highlighted as a potential target
        public bool illegal_target { get; set; }	// whether this tile is highlighted as an illegal target
        public List<Tile> path { get; set; }		// current selected monster's movement path to this tile
        public Sprite tile_target { get; set; }		// targeting indicator sprite object
        public Sprite tile_highlight { get; set; }	// tile highlight sprite object
        public Sprite soul_well_light {get; set;}	// soul well light beneath the monster in the well

        /// <summary>
        /// Tile constructor. Takes board, tile x, and tile y to know tile's position,
        /// with _terrain determining what terrain properties the tile has.
        /// </summary>
        /// <param name="board">Board that the tile is part of</param>
        /// <param name="_x">Tile's x position on the grid</param>
        /// <param name="_y">Tile's y position on the grid</param>
        /// <param name="_terrain">Tile's terrain</param>
        public Tile(Stage board, int _x, int _y, string _terrain) : base(Game1.Instance.Sprite_Data["tile_grass"], 0, 0, false, 0.5f, false, false, .5f)
        {
            stage = board;
            blank = false;
            x = _x;
            y = _y;
            // Terrain is set before the other sprites are created, so a soul-well light is added
            // to dependent_sprites ahead of the target and highlight.
            SetTerrain(_terrain);
            potential_target = false;
            illegal_target = false;
            // The depths of the tile (.5809995), soul well light (.5809994), target (.5759995) and
            // highlight (.5759994) differ by as little as 0.0000001, which fixes their drawing
            // order. Keep that relative order when changing any of them.
            Default_Draw_Depth = .5809995f;
            tile_target = new Sprite(Game1.Instance.Sprite_Data["tile"], Draw_X, Draw_Y, Draw_Flip, 0.5f, false, false, .5f);
            tile_target.Default_Draw_Depth = .5759995f;
            tile_target.Visible = false;
            dependent_sprites.Add(tile_target);
            tile_highlight = new Sprite(Game1.Instance.Sprite_Data["tile"], Draw_X, Draw_Y, Draw_Flip, 0.5f, false, false, .5f);
            tile_highlight.Default_Draw_Depth = .5759994f;
            tile_highlight.Visible = false;
            tile_highlight.Draw_Color = Game1.YELLOW;
            dependent_sprites.Add(tile_highlight);
            // Every dependent sprite above was created at the tile's current Draw_X/Draw_Y, before
            // the grid position is set here.
            SetPositionToGrid(x, y);
        }
        /// <summary>
        /// A new soul-well light is created and added on every call whose terrain is a soul well.
        /// </summary>
        public void SetTerrain(string new_terrain){
            terrain = Game1.Instance.Terrain_Data[new_terrain];

            // Both branches assign Visible, so switching a hole back to other terrain shows the
            // tile again.
            if (terrain.hole)
            {
                Visible = false;
            }else{
                Visible = true;
            }
            if (terrain.soul_well)
            {
                soul_well_light = new Sprite(Game1.Instance.Sprite_Data["tile_soul_well_light"], Draw_X, Draw_Y, Draw_Flip, 0.5f, false, false, .5f);
                soul_well_light.Default_Draw_Depth = .5809994f;
                // The light starts hidden even on a soul well.
                soul_well_light.Visible = false;
                soul_well_light.Draw_Color = Game1.WHITE;
                dependent_sprites.Add(soul_well_light);
            }
        }

        /// <summary>
        /// Gets the string representation of the tile, which is the grid coordinate.
        /// </summary>
        /// <returns>The tile's coordinate, e.g. (0,0)</returns>
        public override string ToString()
        {
            // For example, x = 3 and y = 5 give "(3,5)".
            return "(" + x + "," + y + ")";
        }


    }

    /// <summary>
    /// Terrain class contains data about what terrain a tile has on it.
    /// </summary>
    public class Terrain
    {
        public string name { get; set; }	// name of the terrain
        public bool hole { get; set; }		// whether the terrain is an impassable hole
        public bool soul_well { get; set; }	// whether the terrain is a soul well

        /// <summary>
        /// Constructor for Terrain.
        /// </summary>
        /// <param name="_name">Terrain name</param>
        /// <param name="_hole">Whether the terrain is a hole</param>
        /// <param name="_soul_well">Whether the terrain is a soul well</param>
        public Terrain(string _name, bool _hole = false, bool _soul_well = false)
        {
            name = _name;
            hole = _hole;
            soul_well = _soul_well;
        }


    }
}
