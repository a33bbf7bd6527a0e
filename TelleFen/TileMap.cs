using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelleFen
{
    /// <summary>
    /// A multi-layered grid of tiles.
    /// </summary>
    public class TileMap
    {
        #region Attributes ==============================================
        protected Scene _Owner; // A map can recreate actors as needed
        /// <summary>
        /// Indexed [x][y]: columns first, then rows.
        /// </summary>
        private DrawableObject[][] _Tiles;
        private List<DrawableObject> _MapLockedObjects;

        private Point _MapDimensions;
        private Rectangle _ScrollOverspill;

        /// <summary>
        /// The current scroll position of the map.
        /// </summary>
        public Vector2 Origin;
        #endregion

        #region Properties ==============================================
        /// <summary>
        /// The Width (X) and Height (Y) of a tile.
        /// </summary>
        public Vector2 TileDimensions { get; set; }

        /// <summary>
        /// The texture all tiles reference to extract their needed frame.
        /// </summary>
        public string TileTextureName { get; set; }
        
        /// <summary>
        /// Which render layer this map is on.
        /// </summary>
        public int RenderLayer { get; set; }

        /// <summary>
        /// The render depth of the map.
        /// </summary>
        public float Depth { get; set; }

        /// <summary>
        /// The grid dimensions of this map.
        /// </summary>
        public Point MapDimensions { get { return _MapDimensions; } }

        /// <summary>
        /// The objects attached to this map.
        /// </summary>
        public List<DrawableObject> MapLockedObjects { get { return _MapLockedObjects; } }
        #endregion

        #region Setup Methods ===========================================
        /// <summary>
        /// Required setup.
        /// </summary>
        /// <param name="Owner">The scene that owns this map.</param>
        public TileMap(Scene Owner)
        {
            // Constructor logic
            _Owner = Owner; // Link reference

            // Variable defaults
            _MapDimensions = Point.Zero;
            // These objects receive the map's Origin whenever SetScrollOrigin runs.
            _MapLockedObjects = new List<DrawableObject>();
            _ScrollOverspill = Rectangle.Empty;
            // -1 matches no layer passed to Draw until a real layer is assigned.
            RenderLayer = -1;
            Origin = Vector2.Zero;
        }

        /// <summary>
        /// Set the off-screen overspill for all side.
        /// </summary>
        /// <param name="BorderWidth">The border width surrounding the map after scrolling concludes.</param>
        public void SetScrollOverspill(int BorderWidth) { SetScrollOverspill(BorderWidth, BorderWidth, BorderWidth, BorderWidth); }

        /// <summary>
        /// Set the off-screen overspill horiziontally, then vertically.
        /// </summary>
        /// <param name="X">The left and right overspill width.</param>
        /// <param name="Y">The top and bottom overspill height.</param>
        public void SetScrollOverspill(int X, int Y) { SetScrollOverspill(X, Y, Y, X); }

        /// <summary>
        /// Set the off-screen overspill for each side.
        /// </summary>
        /// <param name="Left">The scrolling border width at the left of the map.</param>
        /// <param name="Top">The scrolling border width at the top of the map.</param>
        /// <param name="Right">The scrolling border width at the right of the map.</param>
        /// <param name="Bottom">The scrolling border width at the bottom of the map.</param>
        public void SetScrollOverspill(int Left, int Top, int Bottom, int Right)
        {
            // The parameter order is Left, Top, Bottom, Right. Width holds the right border and
            // Height the bottom border, both counted in tiles, not pixels, so this is not a screen
            // rectangle.
            _ScrollOverspill.X = Left;
            _ScrollOverspill.Y = Top;
            _ScrollOverspill.Width = Right;
            _ScrollOverspill.Height = Bottom;
        }
        #endregion

        #region Map Methods =============================================
        /// <summary>
        /// Load a new tile map from a file.
        /// </summary>
        /// <param name="FileNameAndPath">The file to read.</param>
        public void Load(string FileNameAndPath)
        {
            // Load map file
            List<string> MapData = FileHandler.LoadLocalTextFile(FileNameAndPath);

            // Break file content into lines
            if (MapData.Count > 0)
            {
                // Use count from first line to set grid width
                Resize(MapData[0].Split(',').Length, MapData.Count);

                // Start X, Y drawing loop
                for (int X = 0; X < MapDimensions.X; X++)
                    for (int Y = 0; Y < MapData.Count; Y++)
                        InitializeTile(X, Y, System.Convert.ToInt16(MapData[Y].Split(',')[X]));
            }
        }

        /// <summary>
        /// Scroll the map to position the requested location in the centre of the screen.
        /// </summary>
        /// <param name="Location">The location of the preferred screen centre.</param>
        public void SetScrollOrigin(Vector2 Location)
        {
            // Override origin point, clamped to acceptable ranges
            Origin.X = MathHelper.Clamp(Location.X - Constants.ScreenWidth / 2f, // Preferred origin point
                                        -(TileDimensions.X * _ScrollOverspill.X + TileDimensions.X / 2f), // Left-most acceptable scrollling destination
                                        (MapDimensions.X + _ScrollOverspill.Width) * TileDimensions.X - (Constants.ScreenWidth + TileDimensions.X / 2f) // Right-most acceptable scrolling destination
                                       );
            // Both axes are clamped to the map plus its overspill, with half a tile of slack.
            // Example with 32x32 tiles, 40 rows, top and bottom overspill of 1, and a screen
            // height of 480: the minimum is -(32 + 16) = -48 and the maximum is 41*32 - (480 + 16)
            // = 816. A request at Y=100 gives 100 - 240 = -140, which is clamped to -48.
            // Map-locked objects then receive the clamped Origin.
            Origin.Y = MathHelper.Clamp(Location.Y - Constants.ScreenHeight / 2f,  // Preferred origin point
                                        -(TileDimensions.Y * _ScrollOverspill.Y + TileDimensions.Y / 2f), // Top-most acceptable scrolling destination
                                        (MapDimensions.Y + _ScrollOverspill.Height) * TileDimensions.Y - (Constants.ScreenHeight + TileDimensions.Y / 2f) // Bottom-most acceptable scrolling destination
                                       );

            // Update objects attached to this map
            for (int a = 0; a < _MapLockedObjects.Count; a++)
                _MapLockedObjects[a].ScrollOffset = Origin;
        }

        /// <summary>
        /// If the referenced layer is this map's, render map.
        /// </summary>
        /// <param name="LayerIndex">The reference layer index.</param>
        public virtual void Draw(int LayerIndex)
        {
            // Confirm map is on given layer
            if (LayerIndex == RenderLayer)
            {
                // X, Y rendering loop: Draw each tile, in order, provided they have been assigned (ignore empty tiles)
                for (int x = 0; x < MapDimensions.X; x++)
                    for (int y = 0; y < MapDimensions.Y; y++)
                        if (GetTile(x, y) > -1) // Hide those without frames
                        {
                            // Each tile keeps its own scroll offset, and SetScrollOrigin only
                            // updates map-locked objects, so tiles pick up the current Origin
                            // here.
                            _Tiles[x][y].ScrollOffset = Origin; // Recall scroll data
                            _Tiles[x][y].Draw(LayerIndex);
                        }
            }
        }
        #endregion

        #region Tile Methods ============================================
        /// <summary>
        /// Change the size of the tiles grid.
        /// </summary>
        /// <param name="Width">The new grid width.</param>
        /// <param name="Height">The new grid height.</param>
        public void Resize(int Width, int Height)
        {
            // Store settings
            _MapDimensions.X = Width;
            // Dimensions are stored before the grid is rebuilt, because the bounds checks in every
            // tile method read MapDimensions.
            _MapDimensions.Y = Height;

            // Replace any existing tiles
            _Tiles = new DrawableObject[Width][];
            for (int x = 0; x < Width; x++)
            {
                _Tiles[x] = new DrawableObject[Height];
                // Every cell gets an object, so later indexing never finds a null. Any frames set
                // before the resize are lost.
                for (int y = 0; y < Height; y++) _Tiles[x][y] = new DrawableObject(_Owner, "", "");
            }

            // Free some memory after resizing
            GC.Collect();
        }

        /// <summary>
        /// Prepare or reinitialise the map grid.
        /// </summary>
        public void InitializeMap(int MapWidth, int MapHeight, float TileWidth, float TileHeight, int LayerIndex)
        {
            // Size, layer and an empty texture name are set before the tiles are built, because
            // InitializeTile copies them into each tile. SetTileTexture supplies the texture
            // afterwards.
            TileDimensions = new Vector2(TileWidth, TileHeight);
            RenderLayer = LayerIndex;
            TileTextureName = "";
            Resize(MapWidth, MapHeight);

            // Every tile starts on frame 0, which is drawn, not hidden.
            for (int x = 0; x < MapWidth; x++)
                for (int y = 0; y < MapHeight; y++) 
                    InitializeTile(x, y, 0);
        }

        /// <summary>
        /// Initialises a tile in the map.
        /// </summary>
        /// <param name="X">The tile's X grid reference.</param>
        /// <param name="Y">The tile's Y grid reference.</param>
        /// <param name="Frame">The tile's frame reference.</param>
        public void InitializeTile(int X, int Y, int Frame)
        {
            // Coordinates outside the grid are ignored without error.
            if (X > -1 && X < MapDimensions.X && Y > -1 && Y < MapDimensions.Y)
            { // Assign information to chosen tile
                // The tile is rebuilt from the map's current texture name, size, layer and Depth.
                // Changing Depth later does not reach tiles that already exist.
                _Tiles[X][Y] = new DrawableObject(_Owner);
                _Tiles[X][Y].SetTexture(TileTextureName, (int)TileDimensions.X, (int)TileDimensions.Y, RenderLayer);
                // Tiles sit at grid position times tile size, e.g. (3,2) with 32-pixel tiles is at
                // (96,64). TileFromWorldCoordinates adds half a tile before dividing, so with
                // 32-pixel tiles x=47 maps to 1 and x=48 maps to 2. Integer truncation maps
                // anything above -48 to column 0.
                _Tiles[X][Y].Position = new Vector2(X * TileDimensions.X, Y * TileDimensions.Y);
                _Tiles[X][Y].FrameNo = Frame;
                _Tiles[X][Y].Depth = Depth; 
                _Tiles[X][Y].Visible = true;
            }
        }

        /// <summary>
        /// Sets the frame and rotation of the tile at the given grid location.
        /// </summary>
        /// <param name="Location">The tile's X and Y grid reference.</param>
        /// <param name="Frame">The new frame to bind to the tile.</param>
        public void SetTile(Point Location, int Frame) { SetTile(Location.X, Location.Y, Frame, 0f); }
        /// <summary>
        /// Sets the frame and counter-clockwise-positive rotation of the tile at the given grid location.
        /// </summary>
        /// <param name="Location">The tile's X and Y grid reference.</param>
        /// <param name="Frame">The new frame to bind to the tile.</param>
        /// <param name="Rotation">The tile's new rotation.</param>
        public void SetTile(Point Location, int Frame, float Rotation) { SetTile(Location.X, Location.Y, Frame, Rotation); }
        /// <summary>
        /// Sets the frame and rotation of the tile at the given grid location.
        /// </summary>
        /// <param name="X">The tile's X grid reference.</param>
        /// <param name="Y">The tile's Y grid reference.</param>
        /// <param name="Frame">The new frame to bind to the tile.</param>
        public void SetTile(int X, int Y, int Frame) { SetTile(X, Y, Frame, 0); }

        /// <summary>
        /// Sets the frame and counter-clockwise-positive rotation of the tile at the given grid location.
        /// </summary>
        /// <param name="X">The tile's X grid reference.</param>
        /// <param name="Y">The tile's Y grid reference.</param>
        /// <param name="Frame">The new frame to bind to the tile.</param>
        /// <param name="Rotation">The tile's new rotation.</param>
        public void SetTile(int X, int Y, int Frame, float Rotation)
        {
            // Negative frames are refused here, though InitializeTile accepts them. Draw skips any
            // tile whose frame is below 0.
            if (X > -1 && X < MapDimensions.X && Y > -1 && Y < MapDimensions.Y && Frame > -1)
            {
                _Tiles[X][Y].FrameNo = Frame;
                _Tiles[X][Y].Rotation = Rotation;
            }            
        }

        /// <summary>
        /// Sets the frame and counter-clockwise-positive rotation of the tile at the given grid location, and
        /// changes the tile's render colour-tint.
        /// </summary>
        /// <param name="X">The tile's X grid reference.</param>
        /// <param name="Y">The tile's Y grid reference.</param>
        /// <param name="Frame">The new frame to bind to the tile.</param>
        /// <param name="Rotation">The tile's new rotation.</param>
        /// <param name="Tint">The tile's new colour tint.</param>
        public void SetTile(int X, int Y, int Frame, float Rotation, Color Tint)
        {
            // The same check is repeated so the tint is not applied when SetTile would refuse the
            // change.
            if (X > -1 && X < MapDimensions.X && Y > -1 && Y < MapDimensions.Y && Frame > -1)
            {
                SetTile(X, Y, Frame, Rotation);
                _Tiles[X][Y].Fade = Tint;
            }         
        }

        /// <summary>
        /// Retrieve the frame reference at the given tile coordinates.
        /// </summary>
        /// <param name="Location">The tile's X and Y grid reference.</param>
        /// <returns>The tile's assigned frame number; -1 when given invalid coordinates.</returns>
        public int GetTile(Point Location) { return GetTile(Location.X, Location.Y); }
        /// <summary>
        /// Retrieve the frame reference at the given tile coordinates.
        /// </summary>
        /// <param name="X">The tile's X grid reference.</param>
        /// <param name="Y">The tile's Y grid reference.</param>
        /// <returns>The tile's assigned frame number; -1 when given invalid coordinates.</returns>
        public int GetTile(int X, int Y)
        {
            // Bounds check point within grid
            if (X > -1 && X < MapDimensions.X && Y > -1 && Y < MapDimensions.Y)
                return _Tiles[X][Y].FrameNo;
            // Same value Draw treats as a hidden tile.
            return -1;
        }

        /// <summary>
        /// Retrieves the object assigned to the given tile index.
        /// </summary>
        /// <param name="X">The tile's X grid reference.</param>
        /// <param name="Y">The tile's Y grid reference.</param>
        /// <returns>The DrawableObject containing the requested tile; null when given invalid coordinates.</returns>
        public DrawableObject GetTileObject(int X, int Y)
        {
            // Null for coordinates outside the grid, so callers must check before use.
            if (X > -1 && X < MapDimensions.X && Y > -1 && Y < MapDimensions.Y) return _Tiles[X][Y];
            return null;
        }

        /// <summary>
        /// Computes the tile grid reference contained within a given world location.
        /// </summary>
        /// <param name="Location">The world-map location from within the required tile.</param>
        /// <returns>The grid reference of the tile at the given location.</returns>
        public Point TileFromWorldCoordinates(Vector2 Location) { return new Point((int)((Location.X + TileDimensions.X / 2) / TileDimensions.X), (int)((Location.Y + TileDimensions.Y / 2) / TileDimensions.Y)); }

        /// <summary>
        /// Computes the world-map coordinates of the tile found at the given grid reference.
        /// </summary>
        /// <param name="Location">The grid reference of the required tile.</param>
        /// <returns>The origin (top-left corner) of the requested tile.</returns>
        public Vector2 WorldFromTileCoordinates(Point Location) { return new Vector2(Location.X * TileDimensions.X, Location.Y * TileDimensions.Y); }

        /// <summary>
        /// Concurrently alter the texture of all tiles.
        /// </summary>
        /// <param name="TextureName">The name of the new tile texture.</param>
        public void SetTileTexture(string TextureName)
        {
            // Stored first so tiles built later by InitializeTile use the new texture too.
            TileTextureName = TextureName;
            for (int x = 0; x < _MapDimensions.X; x++)
                for (int y = 0; y < _MapDimensions.Y; y++)
                    if (_Tiles[x][y] != null) _Tiles[x][y].SetTexture(TextureName, (int)TileDimensions.X, (int)TileDimensions.Y, RenderLayer);
        }
        #endregion
    }
}
