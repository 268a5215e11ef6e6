/*
 * Keeps an ordered list of GridLayer tile layers for a Level and answers tile queries in grid
 * (tile) or pixel (world) coordinates, turning pixels into tiles by integer division by the
 * layer's tile size. Update and Draw visit layers in list order, so index 0 is drawn first. Save
 * writes every layer under one "layers" element, and Load reads that element back as the map
 * node's first child and rebuilds the list. Insert, delete and swap shift layer indices, which
 * index-based undo actions such as MapEditorActionDeleteLayer rely on.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;

using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;

namespace Jalromex.World
{
    public class LevelGrid
    {
        private Level mLevel;
        /// <summary>
        /// Size in tiles for layers created by AddNewLayer and MakeDefaultLevel; SetDefaultGridSize
        /// affects only layers created afterwards.
        /// </summary>
        private int mDefaultGridSizeX = 32;
        private int mDefaultGridSizeY = 32;

        private List<GridLayer> mLayers = new List<GridLayer>();

        public LevelGrid(Level level)
        {
            mLevel = level;
        }

        public void AddNewLayer()
        {
            mLayers.Add(new GridLayer(mLevel));
            // The new layer is last in the list, so Count - 1 addresses it.
            mLayers[mLayers.Count - 1].SetSize(mDefaultGridSizeX, mDefaultGridSizeY);
        }

        public void InsertExistingLayer(int at, GridLayer layer)
        {
            // Later layers shift up by one; at equal to Count appends.
            mLayers.Insert(at, layer);
        }

        public void SetLayer(int at, GridLayer layer)
        {
            // Replaces in place without shifting other indices.
            mLayers[at] = layer;
        }

        public void DeleteLayer(int layer)
        {
            mLayers.RemoveAt(layer);
        }

        public void ClearLayers()
        {
            mLayers.Clear();
        }

        public void SetDefaultGridSize(int x, int y)
        {
            mDefaultGridSizeX = x;
            mDefaultGridSizeY = y;
        }

        private void MakeDefaultLevel()
        {
            // Layer 0 stays empty; layer 1 gets a border of tile index 1, solid on all edges. With
            // 32 by 32, rows 0 and 31 and columns 0 and 31 are set, and corners are written twice.
            mLayers.Add(new GridLayer(mLevel));
            mLayers.Add(new GridLayer(mLevel));

            mLayers[0].SetSize(mDefaultGridSizeX, mDefaultGridSizeY);

            mLayers[1].SetSize(mDefaultGridSizeX, mDefaultGridSizeY);
            for (int x = 0; x < mDefaultGridSizeX; x++)
            {
                mLayers[1].GetTile(x, 0).mIndex = 1;
                mLayers[1].GetTile(x, 0).mSolid = LevelTile.SolidEdges.All;

                mLayers[1].GetTile(x, mDefaultGridSizeY - 1).mIndex = 1;
                mLayers[1].GetTile(x, mDefaultGridSizeY - 1).mSolid =
                    LevelTile.SolidEdges.All;
            }
            for (int y = 0; y < mDefaultGridSizeY; y++)
            {
                mLayers[1].GetTile(0, y).mIndex = 1;
                mLayers[1].GetTile(0, y).mSolid = LevelTile.SolidEdges.All;

                mLayers[1].GetTile(mDefaultGridSizeX - 1, y).mIndex = 1;
                mLayers[1].GetTile(mDefaultGridSizeX - 1, y).mSolid =
                    LevelTile.SolidEdges.All;
            }
        }

        public void Save(XmlDocument xd, XmlElement MapNode)
        {
            // Layers are written in list order so Load restores the same order.
            XmlElement gridNode = xd.CreateElement("layers");
            foreach (GridLayer l in mLayers)
            {
                l.Save(xd, gridNode);
            }
            MapNode.AppendChild(gridNode);
        }

        public void Load(XmlElement MapNode, Level parent)
        {
            // The first child is taken without matching its name; if it is not an element, the
            // cast throws InvalidCastException.
            XmlElement LayersNode =
                (XmlElement)MapNode.FirstChild;

            // Existing layers are discarded before reading, so an exception partway leaves a
            // partial list.
            mLayers.Clear();

            // GetElementsByTagName matches "layer" elements at any depth below LayersNode, not
            // only direct children.
            XmlNodeList layers = LayersNode.GetElementsByTagName("layer");

            foreach (XmlElement layer in layers)
            {
                GridLayer NewLayer = new GridLayer(mLevel);
                NewLayer.Load(layer, parent);
                mLayers.Add(NewLayer);
            }
        }

        public void Update(float TimeInterval)
        {
            foreach (GridLayer l in mLayers)
            {
                // Each layer runs update, collision and deferred processing before the next layer
                // starts.
                l.Update(TimeInterval);
                l.UpdateCollision(TimeInterval);
                l.ProcessDeferred();
            }
        }

        public void Draw(Rectangle screenRect, Point worldOriginInScreenSpace, float zoom)
        {
            Draw(null, screenRect, worldOriginInScreenSpace, zoom);
        }

        public void Draw(Surface destinationSurface, Rectangle screenRect, Point worldOriginInScreenSpace, float zoom)
        {
            foreach (GridLayer l in mLayers)
            {
                // Normal drawing uses a white tint and no solid overlay.
                l.Draw(destinationSurface, screenRect, worldOriginInScreenSpace, zoom, Color.White, false);
            }
        }

        public int NumLayers { get { return mLayers.Count; } }

        public GridLayer Layer(int layer)
        {
            // Indexes at or past the end give null; negative indexes reach the list indexer and
            // throw ArgumentOutOfRangeException.
            if (layer >= mLayers.Count)
                return null;
            return mLayers[layer];
        }

        public bool IsInGridTile(int gridX, int gridY, int layer)
        { //works off of GRID cooridnates

            if ((gridX >= 0) && (gridX < Layer(layer).Width) && (gridY >= 0) && 
                (gridY < Layer(layer).Height))
                return true;

            return false;
        }

        public bool IsInGridWorld(int pixX, int pixY, int layer)
        { //works off of PIXEL cooridnates

            // Bounds are tile count times tile size; 32 tiles of 16 pixels accept 0 to 511.
            if ((pixX >= 0) && (pixX < Layer(layer).Width *
                Layer(layer).TileSet.TileWidth) && (pixY >= 0) &&
                (pixY < Layer(layer).Height * Layer(layer).TileSet.TileHeight))
                return true;

            return false;
        }

        public bool IsInGridWorld(PointF position, int layer)
        { //works off of floating point PIXEL cooridnates

            if (position.X >= 0 && position.X < Layer(layer).Width *
                Layer(layer).TileSet.TileWidth &&
                position.Y >= 0 && position.Y < Layer(layer).Height *
                Layer(layer).TileSet.TileHeight)
                return true;

            return false;
        }

        public LevelTile GetTile(int gridX, int gridY, int layer)
        {
            return mLayers[layer].GetTile(gridX, gridY);
        }

        public LevelTile GetTileAtWorld(int pixelX, int pixelY, int layer)
        {
            if (IsInGridWorld(pixelX, pixelY, layer) == false)
                return null;
      
            // Integer division maps a pixel to its tile; pixel 47 with tile width 16 gives column
            // 2.
            return mLayers[layer].GetTile(pixelX / Layer(layer).TileSet.TileWidth,
                pixelY / Layer(layer).TileSet.TileHeight);
        }

        public int GetTileTypeTile(int gridX, int gridY, int layer)
        {
            if (IsInGridTile(gridX, gridY, layer) == false)
                return -1;

            return mLayers[layer].GetTile(gridX, gridY).mIndex;
        }

        public int GetTileTypeWorld(int pixX, int pixY, int layer)
        {
            if (IsInGridWorld(pixX, pixY, layer) == false)
                return -1;

            return mLayers[layer].GetTile(pixX / Layer(layer).TileSet.TileWidth, 
                pixY / Layer(layer).TileSet.TileHeight).mIndex;
        }

        public int GetTileTypeWorld(PointF position, int layer)
        {
            if (IsInGridWorld(position, layer) == false)
                return -1;

            return mLayers[layer].GetTile(
                (int)(position.X / Layer(layer).TileSet.TileWidth),
                (int)(position.Y / Layer(layer).TileSet.TileHeight)).mIndex;
        }

        public bool IsSolidWorld(int pixX, int pixY, int layer)
        {
            // No bounds check: C# division truncates, so pixel -1 maps to column 0, and
            // out-of-range tiles go straight to GetTile.
            int gridX = pixX / Layer(layer).TileSet.TileWidth;
            int gridY = pixY / Layer(layer).TileSet.TileHeight;
            return IsSolidTile(gridX, gridY, layer);
        }

        /// <summary>
        /// Right and Bottom are one past the last pixel, so the tiles are taken from a rect one
        /// pixel smaller and the loops run inclusive. Example: x 0..32 with width 32 and tile
        /// width 32 checks column 0 only.
        /// </summary>
        public bool IsSolidWorld(Rectangle collisionRect, int layer)
        {
            Rectangle grid = WorldToTile(new Rectangle(collisionRect.X, collisionRect.Y,
                collisionRect.Width - 1, collisionRect.Height - 1), layer);

            // Both loops include their last value because WorldToTile's Right and Bottom are the
            // last tile index. Example: x 10, width 40, tile 32 shrinks to 10..49 and checks
            // columns 0 and 1.
            for (int y = grid.Top; y <= grid.Bottom; y++)
            {
                for (int x = grid.Left; x <= grid.Right; x++)
                {
                    if (IsSolidTile(x, y, layer))
                        return true;
                }
            }

            return false;
        }

        public Rectangle WorldToTile(Rectangle WorldRect, int layer)
        {
            // Left and Top give the first tile; width and height are last tile minus first, so the
            // result's Right is the last tile, not one past it. World 0..64 with tile 32 gives X
            // 0, Width 2.
            Rectangle r = new Rectangle(WorldRect.Left / 
                Layer(layer).TileSet.TileWidth, WorldRect.Top /
                Layer(layer).TileSet.TileHeight, 0, 0);

            r.Width = WorldRect.Right / Layer(layer).TileSet.TileWidth - r.X;
            r.Height = WorldRect.Bottom / Layer(layer).TileSet.TileHeight - r.Y;

            return r;
        }

        public bool IsSolidTile(int x, int y, int layer)
        {
            // True when mSolid shares any bit with SolidEdges.All, so a tile solid on a single
            // edge counts as solid.
            return ((mLayers[layer].GetTile(x, y).mSolid & 
                LevelTile.SolidEdges.All) != 0);
        }

        public void DrawLayer(int layer, Rectangle screenRect, Point offset, 
            float zoom, Color color, bool DrawSolids)
        {
            DrawLayer(layer, null, screenRect, offset, zoom, color, DrawSolids);
        }

        public void DrawLayer(int layer, Surface destinationSurface, Rectangle screenRect, Point offset,
            float zoom, Color color, bool DrawSolids)
        {
            // Unlike Layer, this checks both bounds and skips invalid indexes without drawing.
            if (layer < 0 || layer >= mLayers.Count)
                return;
   
            Layer(layer).Draw(destinationSurface, screenRect, offset, zoom, color, DrawSolids);
        }

        /// <summary>
        /// Grids with a different layer count or layer sizes are not equal.
        /// </summary>
        public bool IsEqualTo(LevelGrid testGrid)
        {
            if (testGrid.NumLayers != mLayers.Count)
                return false;
            for (int layer = 0; layer < mLayers.Count; layer++)
            {
                if (testGrid.Layer(layer).Width != Layer(layer).Width ||
                    testGrid.Layer(layer).Height != Layer(layer).Height)
                    return false;
                for (int y = 0; y < Layer(layer).Height; y++)
                {
                    for (int x = 0; x < Layer(layer).Width; x++)
                    {
                        // Tiles are compared with LevelTile.IsEqualTo, and the first difference
                        // ends the check.
                        if (!testGrid.GetTile(x, y, layer).IsEqualTo(
                            GetTile(x, y, layer)))
                            return false;
                    }
                }
            }

            return true;
        }

        public void SwapLayers(int layer1, int layer2)
        {
            if (layer1 == layer2)
                return;

            bool invalid = false;
            if (layer1 < 0 || layer1 >= mLayers.Count)
                invalid = true;

            bool invalid2 = false;
            if (layer2 < 0 || layer2 >= mLayers.Count)
                invalid2 = true;

            if (invalid || invalid2)
                return;

            GridLayer gl1 = Layer(layer1);
            GridLayer gl2 = Layer(layer2);


            // Remove finds gl1 by reference. Trace [A,B,C] swapping 0 and 2: remove A gives [B,C],
            // insert C at 0 gives [C,B,C], RemoveAt 2 gives [C,B], insert A at 2 gives [C,B,A].
            mLayers.Remove(gl1);
            mLayers.Insert(layer1, gl2);

            mLayers.RemoveAt(layer2);
            mLayers.Insert(layer2, gl1);
        }

        public void LoadResources()
        {
            foreach (GridLayer layer in mLayers)
                layer.LoadResources();
        }

        public void SetTile(int gridX, int gridY, int layer, LevelTile newTile)
        {
            // Updates the tile object already in the layer through Set rather than replacing it,
            // then flags the layer as altered.
            GetTile(gridX, gridY, layer).Set(newTile);
            Layer(layer).SetAltered(); 
        }
    }
}
