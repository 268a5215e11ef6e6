/*
 * Holds one tile layer of a level: a width-by-height grid of LevelTile cells, plus the triggers
 * and entities that belong to it. Pixel and world positions are divided by the tileset's tile size
 * and passed to GetTile, which clamps to the grid edge, so collision tests, lookups and drawing
 * all read the same grid. Load and Save move the layer to and from XML, writing tiles in row-major
 * order and then entities. Draw builds a depth mask for the screen rectangle, draws tiles with
 * vertex arrays, compiled display lists or immediate mode according to what the OpenGL driver
 * reported, can overlay solid edges, draws entities in two passes and then clears the mask. The
 * scratch vertex arrays and mQuadCounter are shared state that each vertex-array draw refills from
 * zero.
 */
using System;
using System.Collections.Generic;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using System.Drawing;
using Jalromex.Drawing;
using Jalromex.Entities;
using Tao.OpenGl;
using System.Xml;
using System.Runtime.InteropServices;

namespace Jalromex.World
{
    /// <summary>
    /// SetSize or Load must run before any tile query or draw: until then mGrid is null and mWidth
    /// and mHeight are zero, so GetTile has no cell to return.
    /// </summary>
    public class GridLayer
    {
        private Level mLevel;
        private TileSet mTileSet = new TileSet();
        /// <summary>
        /// The name LoadResources passes to TileSet.Load. Load fills it from the layer's XML, and
        /// the TileSet setter derives it from the assigned tileset.
        /// </summary>
        private string mTileSetName = "";
        /// <summary>
        /// Indexed [x, y], column first, in every method of this class.
        /// </summary>
        private LevelTile[,] mGrid;
        private int mWidth;
        private int mHeight;
        private List<Trigger> mTriggers = new List<Trigger>();
        /// <summary>
        /// Lookups, updates, saving and drawing all walk this list in order, so YSortEntities
        /// changes which entity the GetFirst and GetNext lookups find first and which one draws on
        /// top.
        /// </summary>
        private Jalromex.Core.DeferredList<Entity> mEntities = new Jalromex.Core.DeferredList<Entity>();

        private YSortEntity mYSortEntity = new YSortEntity();

        /// <summary>
        /// Orders entities by Position.Y so that lower entities draw later. Entities at equal Y
        /// compare equal, so their order is unspecified and may change between sorts. Null entries
        /// sort first.
        /// </summary>
        private class YSortEntity : IComparer<Entity>
        {
            public int Compare(Entity x, Entity y)
            {
                if (x == y)
                {
                    return 0;
                }
                if (x == null)
                {
                    return -1;
                }
                if (y == null)
                {
                    return 1;
                }
                Vector other = y.Position;
                return x.Position.Y.CompareTo(other.Y);
            }
        }

        /// <summary>
        /// Reads the driver's extension string, so an OpenGL context must already be current when a
        /// layer is constructed.
        /// </summary>
        public GridLayer(Level level)
        {
            mLevel = level;

            // ListID and ListID2 start at -1 so DrawInit can tell that there is no old display
            // list to delete. Display lists are always assumed to be available.
            mDisplayList.Generated = false;
            mDisplayList.ListID = -1;
            mDisplayList.ListID2 = -1;

            mDisplayList.SupportVertexBufferObjects = false;
            mDisplayList.SupportVertexArrays = false;
            mDisplayList.SupportDisplayLists = true;

            string values = Gl.glGetString(Gl.GL_EXTENSIONS);
            mDisplayList.SupportVertexBufferObjects = values.Contains("GL_ARB_vertex_buffer_object");
            mDisplayList.SupportVertexArrays = values.Contains("GL_EXT_vertex_array");
            if (mDisplayList.SupportVertexBufferObjects)
            {
                // Both buffer names start at zero, and DrawInit takes zero to mean the names have
                // not been generated yet.
                mDisplayList.VBOIDs = new int[2];
            }
        }

        public Level Level { get { return mLevel; } }
        public int Width { get { return mWidth; } }
        public int Height { get { return mHeight; } }
        public List<Entity> Entities { get { return mEntities; } }

        public void AddTrigger(Trigger trigger) { mTriggers.Add(trigger); }
        public void RemoveTrigger(Trigger trigger) { mTriggers.Remove(trigger); }

        /// <summary>
        /// Add and Remove change mEntities straight away. The Deferred pair hands entities to the
        /// list's AddDeferred and RemoveDeferred, and this layer's ProcessDeferred is its only call
        /// on to the list's ProcessDeferred.
        /// </summary>
        public void AddEntity(Entity entity) { mEntities.Add(entity); }
        public void AddEntityDeferred(Entity entity) { mEntities.AddDeferred(entity); }
        public void RemoveEntity(Entity entity) { mEntities.Remove(entity); }
        public void RemoveEntityDeferred(Entity entity) { mEntities.RemoveDeferred(entity); }

        /// <summary>
        /// Holds the render capabilities found in the constructor and the GL names the layer owns.
        /// Generated is false whenever the display lists must be compiled again.
        /// </summary>
        private struct ListGenerationParameters
        {
            public bool SupportDisplayLists;
            public bool SupportVertexArrays;
            public bool SupportVertexBufferObjects;

            public bool Generated;
            public int ListID;
            public int ListID2;
            public int[] VBOIDs;
        }

        public struct vertex
        {
            public float x, y, z;
        }
        /// <summary>
        /// Scratch arrays for the vertex-array path, sized in SetSize. Positions and colours get 12
        /// entries per tile so the collision overlay's four triangles fit. Texture coordinates get
        /// 4 per tile, enough for one quad. For a 10 by 8 layer that is 960 positions and colours
        /// and 320 texture coordinates.
        /// </summary>
        public vertex[] mVerts;

        public struct colour
        {
            public float r, g, b, a;
        }
        public colour[] mColours;

        public struct texcoord
        {
            public float u, v;
        }
        public texcoord[] mTexCoords;

        /// <summary>
        /// Counts vertices, not quads, written into the scratch arrays during the current draw.
        /// Each textured tile adds 4 and each collision tile adds 12. DrawVertexArray and
        /// DrawSolidsVertexArray reset it to zero before and after they use it.
        /// </summary>
        private int mQuadCounter;

        private ListGenerationParameters mDisplayList;

        /// <summary>
        /// Returns the earliest active entity in list order whose Intersects accepts the pixel, or
        /// null when none does.
        /// </summary>
        public Entity GetFirstEntity(int pixX, int pixY)
        {
            foreach (Entity entity in mEntities)
            {
                if (entity.Active)
                {
                    if (entity.Intersects(pixX, pixY))
                    {
                        return entity;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Cycles through the entities under a point. It returns the first intersecting entity
        /// after previousEntity, and wraps to the first intersecting one when previousEntity is the
        /// last, is null, or no longer intersects. With A, B and C all under the point, B gives C
        /// and C gives A.
        /// </summary>
        public Entity GetNextEntity(Entity previousEntity, int pixX, int pixY)
        {
            Entity firstIntersection = null;
            bool previousFound = false;
            foreach (Entity entity in mEntities)
            {
                if (entity.Active)
                {
                    if (entity.Intersects(pixX, pixY))
                    {
                        // The first hit is kept so that the search can wrap around when nothing
                        // follows the previous entity.
                        if (firstIntersection == null) firstIntersection = entity;
                        if (entity == previousEntity)
                        {
                            previousFound = true;
                        }
                        else if (previousFound)
                        {
                            return entity;
                        }
                    }
                }
            }
            return firstIntersection;
        }

        /// <summary>
        /// toIgnore may be null: no entity in the list equals null, so none is skipped.
        /// </summary>
        public Entity GetFirstEntity(Rectangle rect, Entity toIgnore)
        {
            foreach (Entity entity in mEntities)
            {
                if (entity.Active)
                {
                    if (entity != toIgnore)
                    {
                        if (entity.Intersects(rect))
                        {
                            return entity;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every active entity touching rect, skipping toIgnore and also every entity
        /// whose Type equals toIgnore's Type. toIgnore must not be null because its Type is read
        /// for each active entity other than itself.
        /// </summary>
        public List<Entity> FindAllEntities(Rectangle rect, Entity toIgnore)
        {
            List<Entity> entities = new List<Entity>();
            foreach (Entity entity in mEntities)
            {
                if (entity.Active)
                {
                    if (entity != toIgnore)
                    {
                        if (entity.Type != toIgnore.Type)
                        {
                            if (entity.Intersects(rect))
                            {
                                entities.Add(entity);
                            }
                        }
                    }
                }
            }
            return entities;
        }

        /// <summary>
        /// The same wrap-around cycling as the point version, over entities that touch rect other
        /// than toIgnore. For example, with B and C touching rect and A ignored, B gives C and C
        /// gives B.
        /// </summary>
        public Entity GetNextEntity(Entity previousEntity, Rectangle rect, Entity toIgnore)
        {
            Entity firstIntersection = null;
            bool previousFound = false;
            foreach (Entity entity in mEntities)
            {
                if (entity.Active)
                {
                    if (entity != toIgnore)
                    {
                        if (entity.Intersects(rect))
                        {
                            if (firstIntersection == null) firstIntersection = entity;
                            if (entity == previousEntity)
                            {
                                previousFound = true;
                            }
                            else if (previousFound)
                            {
                                return entity;
                            }
                        }
                    }
                }
            }
            return firstIntersection;
        }

        /// <summary>
        /// Afterwards, the lookups above also return the entity with the smallest Y first.
        /// </summary>
        public void YSortEntities()
        {
            mEntities.Sort(mYSortEntity);
        }

        /// <summary>
        /// Makes a fresh grid and copies the overlap of the old one. Resizing 4 by 3 to 2 by 5
        /// keeps columns 0 to 1 of rows 0 to 2 and gives rows 3 to 4 new tiles. A zero width or
        /// height leaves no cell for GetTile to clamp to.
        /// </summary>
        public void SetSize(int width, int height)
        {
            LevelTile[,] newGrid = new LevelTile[width, height];
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    // Each cell gets its own LevelTile instance before any copying, so cells
                    // outside the old size start as new tiles.
                    newGrid[j, i] = new LevelTile();
                }
            }

            if (mGrid != null)
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // mWidth and mHeight still hold the old size at this point, so this test
                        // limits copying to cells that existed before.
                        if (j < mWidth && i < mHeight)
                        {
                            newGrid[j, i].Set(mGrid[j, i]);
                        }
                    }
                }
                mGrid = newGrid;
            }
            else
            {
                mGrid = newGrid;
            }

            mWidth = width;
            mHeight = height;

            // Only the vertex-array path reads these buffers, so they are reallocated to the new
            // size only when it can be used. Their old contents are dropped.
            if (mDisplayList.SupportVertexArrays || mDisplayList.SupportVertexBufferObjects)
            {
                mVerts = new vertex[mWidth * mHeight * 12];
                mTexCoords = new texcoord[mWidth * mHeight * 4];
                mColours = new colour[mWidth * mHeight * 12];
            }
        }

        /// <summary>
        /// Integer division truncates toward zero. With 16-pixel tiles, pixel (35, 17) maps to tile
        /// (2, 1), and pixel -5 maps to tile 0 rather than -1. GetTile then clamps anything off the
        /// grid.
        /// </summary>
        public bool IsSolidWorld(int pixX, int pixY, LevelTile.SolidEdges edgeMask)
        {
            int pixTile_x = pixX / TileSet.TileWidth;
            int pixTile_y = pixY / TileSet.TileHeight;
            return IsSolidTile(pixTile_x, pixTile_y, edgeMask);
        }

        /// <summary>
        /// Returns true if any tile in the rectangle's tile range is solid on every edge in
        /// edgeMask. The loops include tileRect.Right and tileRect.Bottom.
        /// </summary>
        public bool IsSolidWorld(Rectangle collisionRect, LevelTile.SolidEdges edgeMask)
        {
            Rectangle tileRect = WorldToTile(collisionRect);
            for (int j = tileRect.Top; j <= tileRect.Bottom; j++)
            {
                for (int i = tileRect.Left; i <= tileRect.Right; i++)
                {
                    if (IsSolidTile(i, j, edgeMask)) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Uses Rectangle.Right and Bottom, which are X+Width and Y+Height. With 16-pixel tiles, a
        /// rect at (20, 8) of size 12 by 8 gives X 1, Y 0, Width 2-1=1 and Height 1-0=1. The
        /// inclusive loops in IsSolidWorld then test columns 1 to 2 and rows 0 to 1.
        /// </summary>
        public Rectangle WorldToTile(Rectangle WorldRect)
        {
            Rectangle TileRect = new Rectangle();

            TileRect.X = WorldRect.Left / TileSet.TileWidth;
            TileRect.Y = WorldRect.Top / TileSet.TileHeight;

            TileRect.Width = (WorldRect.Right / TileSet.TileWidth) - TileRect.X;
            TileRect.Height = (WorldRect.Bottom / TileSet.TileHeight) - TileRect.Y;

            return TileRect;
        }

        /// <summary>
        /// Every bit in edgeMask must be set on the tile. A mask naming two edges needs both, and a
        /// zero mask always gives true.
        /// </summary>
        public bool IsSolidTile(int x, int y, LevelTile.SolidEdges edgeMask)
        {
            LevelTile tile = GetTile(x, y);
            return ((tile.mSolid & edgeMask) == edgeMask);
        }

        /// <summary>
        /// Walks down one pixel column and returns the first y where IsSolidWorld holds. If none
        /// does it returns yend, so yend comes back both for a hit on the last pixel and for no
        /// hit.
        /// </summary>
        public int TestCollisionLineV(int x, int ystart, int yend, LevelTile.SolidEdges edgeMask)
        {
            for (int i = ystart; i <= yend; i++)
            {
                if (IsSolidWorld(x, i, edgeMask)) return i;
            }
            return yend;
        }

        /// <summary>
        /// The horizontal counterpart: returns the first solid x between xstart and xend inclusive,
        /// or xend when none is solid.
        /// </summary>
        public int TestCollisionLineH(int y, int xstart, int xend, LevelTile.SolidEdges edgeMask)
        {
            for (int i = xstart; i <= xend; i++)
            {
                if (IsSolidWorld(i, y, edgeMask)) return i;
            }
            return xend;
        }

        /// <summary>
        /// The cast truncates toward zero, so a world X of -0.5 falls in tile 0. GetTile then
        /// clamps any out-of-range result.
        /// </summary>
        public LevelTile GetTileAtWorld(float worldX, float worldY)
        {
            int tileX = (int)(worldX / TileSet.TileWidth);
            int tileY = (int)(worldY / TileSet.TileHeight);
            return GetTile(tileX, tileY);
        }

        /// <summary>
        /// Unlike GetTileAtWorld, the result is not clamped and can lie outside the grid.
        /// </summary>
        public Point WorldToTile(float worldX, float worldY)
        {
            int tileX = (int)(worldX / TileSet.TileWidth);
            int tileY = (int)(worldY / TileSet.TileHeight);
            return new Point(tileX, tileY);
        }

        public Point WorldToTile(Vector worldPos)
        {
            return WorldToTile(worldPos.X, worldPos.Y);
        }

        public LevelTile GetTile(Point gridPoint)
        {
            return GetTile(gridPoint.X, gridPoint.Y);
        }

        /// <summary>
        /// Out-of-range coordinates are clamped to the nearest edge cell. On a 10-wide grid, -3
        /// reads column 0 and 12 reads column 9, so edge tiles act as if they extend outward for
        /// collision and lookups.
        /// </summary>
        public LevelTile GetTile(int gridX, int gridY)
        {
            if (gridX < 0) gridX = 0;
            if (gridY < 0) gridY = 0;
            if (gridX >= mWidth) gridX = mWidth - 1;
            if (gridY >= mHeight) gridY = mHeight - 1;
            return mGrid[gridX, gridY];
        }

        /// <summary>
        /// Unlike GetTile, this reports coordinates off the grid instead of clamping them. The
        /// division rounds down, so pixels just left of or above the origin map to tile -1.
        /// </summary>
        public bool IsOutOfBounds(Point point)
        {
            int tileX = (int)Math.Floor((float)point.X / (float)TileSet.TileWidth);
            int tileY = (int)Math.Floor((float)point.Y / (float)TileSet.TileHeight);

            if (tileX < 0) return true;
            if (tileY < 0) return true;
            if (tileX >= mWidth) return true;
            if (tileY >= mHeight) return true;
            return false;
        }

        /// <summary>
        /// Rebuilds the grid turned a quarter turn and swaps Width and Height. Clockwise moves (x,
        /// y) to (Height-1-y, x), and counter-clockwise moves it to (y, Width-1-x). On a 3 by 2
        /// grid, clockwise sends (0, 0) to (1, 0) and (2, 1) to (0, 2).
        /// </summary>
        public void Rotate(bool counterClockwise)
        {
            // The new array is indexed [x, y] with the old Height as its width.
            LevelTile[,] newGrid = new LevelTile[Height, Width];
            int x, y;
            for (x = 0; x < Width; x++)
            {
                for (y = 0; y < Height; y++)
                {
                    if (!counterClockwise)
                    {
                        int x2 = Height - 1;
                        newGrid[x2 - y, x] = new LevelTile();
                        newGrid[x2 - y, x].Set(mGrid[x, y]);
                        // Each tile's own rotation moves the same quarter turn so its picture
                        // turns with the grid. The value is kept in 0 to 3, so 3 plus 1 wraps to
                        // 0.
                        newGrid[x2 - y, x].mRotation++;
                        if (newGrid[x2 - y, x].mRotation > 3) newGrid[x2 - y, x].mRotation -= 4;
                    }
                    else
                    {
                        int y2 = Width - 1;
                        newGrid[y, y2 - x] = new LevelTile();
                        newGrid[y, y2 - x].Set(mGrid[x, y]);
                        // Counter-clockwise steps down one quarter turn, and -1 wraps to 3.
                        newGrid[y, y2 - x].mRotation--;
                        if (newGrid[y, y2 - x].mRotation < 0) newGrid[y, y2 - x].mRotation += 4;
                    }
                }
            }
            // The scratch vertex arrays need no resize because Width times Height is unchanged.
            mGrid = newGrid;
            int tmp = Width;
            mWidth = Height;
            mHeight = tmp;
        }

        /// <summary>
        /// Mirrors the grid left to right in place. Only pairs with x2 &gt;= x are handled, so each
        /// pair is swapped once. On a 5-wide grid, columns 0 and 4 and columns 1 and 3 swap, and
        /// column 2 stays.
        /// </summary>
        public void FlipX()
        {
            LevelTile tmpTile = new LevelTile();
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    int x2 = Width - 1 - x;
                    if (x2 >= x)
                    {
                        // Exchanges the two cells through tmpTile with Set, one spare LevelTile
                        // reused for the whole pass.
                        tmpTile.Set(mGrid[x2, y]);
                        mGrid[x2, y].Set(mGrid[x, y]);
                        mGrid[x, y].Set(tmpTile);
                        // For a tile turned by 90 or 270 degrees, its own Y axis lies along the
                        // screen's horizontal, so a left-right mirror toggles mFlipY instead of
                        // mFlipX.
                        if (mGrid[x2, y].mRotation % 2 == 1)
                        {
                            mGrid[x2, y].mFlipY = !mGrid[x2, y].mFlipY;
                        }
                        else
                        {
                            mGrid[x2, y].mFlipX = !mGrid[x2, y].mFlipX;
                        }

                        // The middle column of an odd-width grid is the same cell on both sides,
                        // so it is toggled only once.
                        if (x2 != x)
                        {
                            if (mGrid[x, y].mRotation % 2 == 1)
                            {
                                mGrid[x, y].mFlipY = !mGrid[x, y].mFlipY;
                            }
                            else
                            {
                                mGrid[x, y].mFlipX = !mGrid[x, y].mFlipX;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the grid top to bottom in place. It works like FlipX with rows in place of
        /// columns: on a 4-high grid, rows 0 and 3 and rows 1 and 2 swap.
        /// </summary>
        public void FlipY()
        {
            LevelTile tmpTile = new LevelTile();
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    int y2 = Height - 1 - y;
                    if (y2 >= y)
                    {
                        tmpTile.Set(mGrid[x, y2]);
                        mGrid[x, y2].Set(mGrid[x, y]);
                        mGrid[x, y].Set(tmpTile);

                        // A tile turned by 90 or 270 degrees has its X axis along the screen's
                        // vertical, so a top-bottom mirror toggles mFlipX.
                        if (mGrid[x, y2].mRotation % 2 == 1)
                        {
                            mGrid[x, y2].mFlipX = !mGrid[x, y2].mFlipX;
                        }
                        else
                        {
                            mGrid[x, y2].mFlipY = !mGrid[x, y2].mFlipY;
                        }

                        // The middle row of an odd-height grid is toggled only once.
                        if (y2 != y)
                        {
                            if (mGrid[x, y].mRotation % 2 == 1)
                            {
                                mGrid[x, y].mFlipX = !mGrid[x, y].mFlipX;
                            }
                            else
                            {
                                mGrid[x, y].mFlipY = !mGrid[x, y].mFlipY;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clearing Generated makes the next Draw on the display-list path rebuild both lists from
        /// the current grid through DrawInit. None of the grid edits in this class clear it
        /// themselves, so callers call this after changing tiles.
        /// </summary>
        public void SetAltered()
        {
            mDisplayList.Generated = false;
        }

        /// <summary>
        /// Replaces mTileSet with a newly loaded one each time this is called.
        /// </summary>
        public void LoadTileset(string filename)
        {
            mTileSetName = filename;

            mTileSet = new TileSet();
            // An empty name loads "default" while mTileSetName stays empty, so Save later writes
            // whatever name the loaded tileset reports.
            if (mTileSetName != "")
            {
                mTileSet.Load(mTileSetName);
            }
            else
            {
                mTileSet.Load("default");
            }
        }

        /// <summary>
        /// Reloads from the stored name, for example after Load has read the tileset attribute,
        /// which Load itself never loads.
        /// </summary>
        public void LoadResources()
        {
            LoadTileset(mTileSetName);
        }

        public TileSet TileSet
        {
            get { return mTileSet; }
            // Setting a tileset also updates mTileSetName, so a later LoadResources reloads the
            // same one.
            set
            {
                mTileSet = value;
                OnTileSetUpdated();
            }
        }

        public void OnTileSetUpdated()
        {
            mTileSetName = TileSet.GetFilenameFromTexturename(true);
        }

        /// <summary>
        /// Tiles are read in row-major order to match Save: x runs across a row and wraps to the
        /// next y. More tile elements than width*height overflow the grid and throw.
        /// GetElementsByTagName searches all descendants, so tile or entity elements nested
        /// anywhere under the layer are counted. Entities are loaded only when parent is given, and
        /// then replace the layer's entities; a null result from CreateEntitySetId is skipped.
        /// </summary>
        public void Load(XmlElement LayerNode, Level parent)
        {
            // Width and height are parsed before any state changes, so a non-numeric value throws
            // from int.Parse and leaves the layer untouched.
            int width = int.Parse(LayerNode.GetAttribute("width"));
            int height = int.Parse(LayerNode.GetAttribute("height"));

            // Only the name is stored here. The tileset is loaded later by LoadResources.
            mTileSetName = LayerNode.GetAttribute("tileset");

            // SetSize sets mWidth and mHeight after copying from the old grid at its old size.
            this.SetSize(width, height);

            int x = 0;
            int y = 0;
            XmlNodeList TileNodes = LayerNode.GetElementsByTagName("tile");
            foreach (XmlElement TileNode in TileNodes)
            {
                // The wrap happens before the write, at the first tile past a full row. With width
                // 3, tiles 1 to 3 fill row 0 and the fourth sees x == 3 and starts row 1 at x 0.
                if (x == mWidth)
                {
                    y++;
                    x = 0;
                }
                mGrid[x, y].Load(TileNode);
                x++;
            }

            if (parent != null)
            {
                string attrib;

                // Existing entities are dropped only on this path, so a load without a parent
                // keeps the current list.
                mEntities.Clear();
                XmlNodeList EntityNodes = LayerNode.GetElementsByTagName("entity");
                foreach (XmlElement EntityNode in EntityNodes)
                {
                    attrib = EntityNode.GetAttribute("id");
                    int id = int.Parse(attrib);

                    attrib = EntityNode.GetAttribute("x");
                    int posx = int.Parse(attrib);

                    attrib = EntityNode.GetAttribute("y");
                    int posy = int.Parse(attrib);

                    attrib = EntityNode.GetAttribute("on");
                    bool on = bool.Parse(attrib);

                    attrib = EntityNode.GetAttribute("type");
                    int entityType = int.Parse(attrib);

                    // The level builds the entity and receives this layer, and a null result is
                    // skipped.
                    Entity entity = parent.CreateEntitySetId(entityType, id, posx, posy, on, this);
                    if (entity != null)
                    {
                        mEntities.Add(entity);
                    }
                }
            }
        }

        /// <summary>
        /// Writes width, height and tileset as attributes, then one child per tile in row-major
        /// order to match Load, then each entity. The finished element is appended to LayersNode
        /// last.
        /// </summary>
        public void Save(XmlDocument xd, XmlElement LayersNode)
        {
            XmlElement layerNode = xd.CreateElement("layer");
            XmlAttribute layerAttrib;

            layerAttrib = xd.CreateAttribute("width");
            layerAttrib.Value = mWidth.ToString();
            layerNode.Attributes.Append(layerAttrib);

            layerAttrib = xd.CreateAttribute("height");
            layerAttrib.Value = mHeight.ToString();
            layerNode.Attributes.Append(layerAttrib);

            layerAttrib = xd.CreateAttribute("tileset");
            // The name comes from the loaded tileset rather than from mTileSetName.
            layerAttrib.Value = mTileSet.GetFilenameFromTexturename(true);
            layerNode.Attributes.Append(layerAttrib);

            for (int y = 0; y < mHeight; y++)
            {
                for (int x = 0; x < mWidth; x++)
                {
                    mGrid[x, y].Save(xd, layerNode);
                }
            }

            foreach (Entity entity in mEntities)
            {
                entity.Save(xd, layerNode);
            }

            LayersNode.AppendChild(layerNode);
        }

        /// <summary>
        /// Draws one tile with the layer's own sprite. A negative mIndex means an empty cell, and
        /// nothing is drawn for it. Both position and size are multiplied by zoom, and the tint
        /// comes from tile.Color.
        /// </summary>
        public void DrawTile(Surface destinationSurface,
                             int screenPixX, int screenPixY,
                             LevelTile tile, TileSet tileSet,
                             float zoom, Color color)
        {
            int index = tile.mIndex;
            if (index < 0) return;

            Rectangle sourceRect = tileSet.GetTileSourceRect(index);

            // At zoom 2 with 16-pixel tiles, a tile at (32, 0) lands at (64, 0) and measures 32 by
            // 32.
            Rectangle targetRect = new Rectangle((int)(screenPixX * zoom), (int)(screenPixY * zoom),
                                                  (int)(tileSet.TileWidth * zoom), (int)(tileSet.TileHeight * zoom));
            mTileSet.Sprite.DrawPrepare(sourceRect, tile.mFlipX, tile.mFlipY, tile.mRotation);
            mTileSet.Sprite.DrawQuad(targetRect, tile.Color);
        }

        /// <summary>
        /// Emits four triangles that fan from the tile's centre to each edge, 12 vertices, and is
        /// meant to run inside glBegin(GL_TRIANGLES) as DrawInit does. The centre is transparent
        /// black. An edge's two outer vertices turn translucent red when that edge is solid, so
        /// colour fades from the solid edge toward the middle.
        /// </summary>
        public void DrawImmediateCollisionTile(Surface destinationSurface,
                                               int screenPixX, int screenPixY,
                                               LevelTile tile, TileSet tileSet,
                                               float zoom, Color color)
        {
            Rectangle screenTileRect = new Rectangle((int)(screenPixX * zoom), (int)(screenPixY * zoom),
                                                     (int)(tileSet.TileWidth * zoom), (int)(tileSet.TileHeight * zoom));

            // This reset also sets the colour of the following edge vertices unless the edge test
            // below changes it.
            Gl.glColor4f(0, 0, 0, 0);
            Gl.glVertex3i(screenTileRect.Left + screenTileRect.Width / 2, screenTileRect.Top + screenTileRect.Height / 2, 0);
            if ((tile.mSolid & LevelTile.SolidEdges.Top) != 0)
            {
                Gl.glColor4f(1.0f, 0, 0, 0.75f);
            }
            Gl.glVertex3i(screenTileRect.Left, screenTileRect.Top, 0);
            Gl.glVertex3i(screenTileRect.Right, screenTileRect.Top, 0);

            Gl.glColor4f(0, 0, 0, 0);
            Gl.glVertex3i(screenTileRect.Left + screenTileRect.Width / 2, screenTileRect.Top + screenTileRect.Height / 2, 0);
            if ((tile.mSolid & LevelTile.SolidEdges.Right) != 0)
            {
                Gl.glColor4f(1.0f, 0, 0, 0.75f);
            }
            Gl.glVertex3i(screenTileRect.Right, screenTileRect.Top, 0);
            Gl.glVertex3i(screenTileRect.Right, screenTileRect.Bottom, 0);

            Gl.glColor4f(0, 0, 0, 0);
            Gl.glVertex3i(screenTileRect.Left + screenTileRect.Width / 2, screenTileRect.Top + screenTileRect.Height / 2, 0);
            if ((tile.mSolid & LevelTile.SolidEdges.Bottom) != 0)
            {
                Gl.glColor4f(1.0f, 0, 0, 0.75f);
            }
            Gl.glVertex3i(screenTileRect.Right, screenTileRect.Bottom, 0);
            Gl.glVertex3i(screenTileRect.Left, screenTileRect.Bottom, 0);

            Gl.glColor4f(0, 0, 0, 0);
            Gl.glVertex3i(screenTileRect.Left + screenTileRect.Width / 2, screenTileRect.Top + screenTileRect.Height / 2, 0);
            if ((tile.mSolid & LevelTile.SolidEdges.Left) != 0)
            {
                Gl.glColor4f(1.0f, 0, 0, 0.75f);
            }
            Gl.glVertex3i(screenTileRect.Left, screenTileRect.Bottom, 0);
            Gl.glVertex3i(screenTileRect.Left, screenTileRect.Top, 0);
        }

        /// <summary>
        /// Appends one tile's quad to the scratch arrays at mQuadCounter instead of drawing it.
        /// Unlike DrawTile, the position is used as given and only the size is scaled, because
        /// DrawVertexArray passes positions that are already in screen pixels.
        /// </summary>
        public void DrawTileVertexArray(Surface destinationSurface,
                                        int screenPixX, int screenPixY,
                                        LevelTile tile, TileSet tileSet,
                                        float zoom, Color color)
        {
            int index = tile.mIndex;
            if (index < 0) return;

            Rectangle sourceRect = tileSet.GetTileSourceRect(index);

            RectangleF targetRect = new RectangleF((float)screenPixX, (float)screenPixY,
                                                    tileSet.TileWidth * zoom, tileSet.TileHeight * zoom);

            mTileSet.Sprite.DrawPrepare(sourceRect, tile.mFlipX, tile.mFlipY, tile.mRotation);

            // DrawPrepare has just placed the source rectangle, flips and rotation in the sprite's
            // four corners, so they are copied in the same order as the four vertex positions
            // below.
            mTexCoords[mQuadCounter].u = mTileSet.Sprite.corners[0].X;
            mTexCoords[mQuadCounter].v = mTileSet.Sprite.corners[0].Y;

            mTexCoords[mQuadCounter + 1].u = mTileSet.Sprite.corners[1].X;
            mTexCoords[mQuadCounter + 1].v = mTileSet.Sprite.corners[1].Y;

            mTexCoords[mQuadCounter + 2].u = mTileSet.Sprite.corners[2].X;
            mTexCoords[mQuadCounter + 2].v = mTileSet.Sprite.corners[2].Y;

            mTexCoords[mQuadCounter + 3].u = mTileSet.Sprite.corners[3].X;
            mTexCoords[mQuadCounter + 3].v = mTileSet.Sprite.corners[3].Y;

            const float z = 0;

            mVerts[mQuadCounter].x = targetRect.Left;
            mVerts[mQuadCounter].y = targetRect.Top;
            mVerts[mQuadCounter].z = z;
            mVerts[mQuadCounter + 1].x = targetRect.Right;
            mVerts[mQuadCounter + 1].y = targetRect.Top;
            mVerts[mQuadCounter + 1].z = z;
            mVerts[mQuadCounter + 2].x = targetRect.Right;
            mVerts[mQuadCounter + 2].y = targetRect.Bottom;
            mVerts[mQuadCounter + 2].z = z;
            mVerts[mQuadCounter + 3].x = targetRect.Left;
            mVerts[mQuadCounter + 3].y = targetRect.Bottom;
            mVerts[mQuadCounter + 3].z = z;

            // All four vertices take tile.Color, scaled from 0-255 bytes to the 0-1 floats that
            // glColorPointer reads. For example, a byte value of 128 becomes about 0.502.
            color = tile.Color;
            mColours[mQuadCounter].r = color.R / 255.0f;
            mColours[mQuadCounter].g = color.G / 255.0f;
            mColours[mQuadCounter].b = color.B / 255.0f;
            mColours[mQuadCounter].a = color.A / 255.0f;
            mColours[mQuadCounter + 1] = mColours[mQuadCounter];
            mColours[mQuadCounter + 2] = mColours[mQuadCounter];
            mColours[mQuadCounter + 3] = mColours[mQuadCounter];

            // mQuadCounter moves forward by four vertices, so it points at the next free slot.
            mQuadCounter += 4;
        }

        /// <summary>
        /// Appends the same centre fan as DrawImmediateCollisionTile to the scratch arrays: for
        /// each edge, the centre, then that edge's two corners, 12 vertices in all. Solid edges
        /// take the passed colour and the others are transparent.
        /// </summary>
        public void DrawTileCollisionVertexArray(Surface destinationSurface,
                                                 int screenPixX, int screenPixY,
                                                 TileSet tileSet, LevelTile tile,
                                                 float zoom, Color color)
        {
            RectangleF screenTileRect = new RectangleF((float)screenPixX, (float)screenPixY,
                                                       tileSet.TileWidth * zoom, tileSet.TileHeight * zoom);
            // The centre is truncated to whole pixels. A 16-pixel tile at zoom 1.5 and x 10 is 24
            // wide, so its centre x is 22.
            Point middle = new Point((int)(screenTileRect.Left + screenTileRect.Width / 2.0f),
                                     (int)(screenTileRect.Top + screenTileRect.Height / 2.0f));

            const float z = 0;

            int colIndex = 0;

            float r = color.R / 255.0f;
            float g = color.G / 255.0f;
            float b = color.B / 255.0f;
            float a = color.A / 255.0f;

            LevelTile.SolidEdges flag;

            // Every triangle's first vertex is the centre in transparent black, and the helper
            // colours the two edge vertices that follow.
            flag = LevelTile.SolidEdges.Top;
            mColours[mQuadCounter + colIndex].r = 0;
            mColours[mQuadCounter + colIndex].g = 0;
            mColours[mQuadCounter + colIndex].b = 0;
            mColours[mQuadCounter + colIndex].a = 0;
            mVerts[mQuadCounter + colIndex].x = middle.X;
            mVerts[mQuadCounter + colIndex].y = middle.Y;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;
            CollisionVAColourHelper(tile, colIndex, r, g, b, a, flag);
            mVerts[mQuadCounter + colIndex].x = screenTileRect.Left;
            mVerts[mQuadCounter + colIndex].y = screenTileRect.Top;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;
            CollisionVAColourHelper(tile, colIndex, r, g, b, a, flag);
            mVerts[mQuadCounter + colIndex].x = screenTileRect.Right;
            mVerts[mQuadCounter + colIndex].y = screenTileRect.Top;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;

            flag = LevelTile.SolidEdges.Right;
            mColours[mQuadCounter + colIndex].r = 0;
            mColours[mQuadCounter + colIndex].g = 0;
            mColours[mQuadCounter + colIndex].b = 0;
            mColours[mQuadCounter + colIndex].a = 0;
            mVerts[mQuadCounter + colIndex].x = middle.X;
            mVerts[mQuadCounter + colIndex].y = middle.Y;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;
            CollisionVAColourHelper(tile, colIndex, r, g, b, a, flag);
            mVerts[mQuadCounter + colIndex].x = screenTileRect.Right;
            mVerts[mQuadCounter + colIndex].y = screenTileRect.Top;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;
            CollisionVAColourHelper(tile, colIndex, r, g, b, a, flag);
            mVerts[mQuadCounter + colIndex].x = screenTileRect.Right;
            mVerts[mQuadCounter + colIndex].y = screenTileRect.Bottom;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;

            flag = LevelTile.SolidEdges.Bottom;
            mColours[mQuadCounter + colIndex].r = 0;
            mColours[mQuadCounter + colIndex].g = 0;
            mColours[mQuadCounter + colIndex].b = 0;
            mColours[mQuadCounter + colIndex].a = 0;
            mVerts[mQuadCounter + colIndex].x = middle.X;
            mVerts[mQuadCounter + colIndex].y = middle.Y;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;
            CollisionVAColourHelper(tile, colIndex, r, g, b, a, flag);
            mVerts[mQuadCounter + colIndex].x = screenTileRect.Right;
            mVerts[mQuadCounter + colIndex].y = screenTileRect.Bottom;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;
            CollisionVAColourHelper(tile, colIndex, r, g, b, a, flag);
            mVerts[mQuadCounter + colIndex].x = screenTileRect.Left;
            mVerts[mQuadCounter + colIndex].y = screenTileRect.Bottom;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;

            flag = LevelTile.SolidEdges.Left;
            mColours[mQuadCounter + colIndex].r = 0;
            mColours[mQuadCounter + colIndex].g = 0;
            mColours[mQuadCounter + colIndex].b = 0;
            mColours[mQuadCounter + colIndex].a = 0;
            mVerts[mQuadCounter + colIndex].x = middle.X;
            mVerts[mQuadCounter + colIndex].y = middle.Y;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;
            CollisionVAColourHelper(tile, colIndex, r, g, b, a, flag);
            mVerts[mQuadCounter + colIndex].x = screenTileRect.Left;
            mVerts[mQuadCounter + colIndex].y = screenTileRect.Bottom;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;
            CollisionVAColourHelper(tile, colIndex, r, g, b, a, flag);
            mVerts[mQuadCounter + colIndex].x = screenTileRect.Left;
            mVerts[mQuadCounter + colIndex].y = screenTileRect.Top;
            mVerts[mQuadCounter + colIndex].z = z;
            colIndex++;

            // colIndex ends at 12, one triangle of three vertices for each of the four edges.
            mQuadCounter += colIndex;
        }

        /// <summary>
        /// Colours the slot i vertices past mQuadCounter. It uses the given colour when the tile
        /// has the flag's edge and transparent black otherwise.
        /// </summary>
        private void CollisionVAColourHelper(LevelTile tile, int i, float r, float g, float b, float a, LevelTile.SolidEdges flag)
        {
            if ((tile.mSolid & flag) != 0)
            {
                mColours[mQuadCounter + i].r = r;
                mColours[mQuadCounter + i].g = g;
                mColours[mQuadCounter + i].b = b;
                mColours[mQuadCounter + i].a = a;
            }
            else
            {
                mColours[mQuadCounter + i].r = 0;
                mColours[mQuadCounter + i].g = 0;
                mColours[mQuadCounter + i].b = 0;
                mColours[mQuadCounter + i].a = 0;
            }
        }

        /// <summary>
        /// Updates active entities in list order. Deferred list changes are not applied here, so
        /// the caller chooses when ProcessDeferred runs relative to updates.
        /// </summary>
        public void Update(float TimeInterval)
        {
            foreach (Entity entity in mEntities)
            {
                if (entity.Active)
                {
                    entity.Update(TimeInterval);
                }
            }
        }

        /// <summary>
        /// Each active entity gets this layer so it can run its own tile and entity collision
        /// queries against it.
        /// </summary>
        public void UpdateCollision(float TimeInterval)
        {
            foreach (Entity entity in mEntities)
            {
                if (entity.Active)
                {
                    entity.UpdateCollision(this, TimeInterval);
                }
            }
        }

        public void ProcessDeferred()
        {
            mEntities.ProcessDeferred();
        }


        /// <summary>
        /// Same as the full Draw with no destination surface. Rendering goes through OpenGL either
        /// way.
        /// </summary>
        public void Draw(Rectangle screenRect, Point worldOriginInScreenSpace, float zoom, Color color, bool DrawSolids)
        {
            Draw(null, screenRect, worldOriginInScreenSpace, zoom, color, DrawSolids);
        }

        /// <summary>
        /// Draw the whole grid.
        /// </summary>
        /// <param name="destinationSurface">Surface to draw to</param>
        /// <param name="screenRect">Rectangle in screen coordinates which represents the drawing area</param>
        /// <param name="worldOriginInScreenSpace">Top left corner of the world in local screen coordinates</param>
        /// <param name="zoom">The level of zoom</param>
        /// <param name="color">The base color to draw with. (Used for tinting etc.)</param>
        /// <param name="DrawSolids">Draw over solid tiles in red to mark them as red?</param>
        public void Draw(Surface destinationSurface, Rectangle screenRect, Point worldOriginInScreenSpace, float zoom, Color color, bool DrawSolids)
        {
            // A missing or uninitialised tileset returns before the mask is started, so no depth
            // test is left on without CloseMask.
            if (mTileSet == null) return;
            if (!mTileSet.Initialised) return;
            // Every path below runs inside this mask, and CloseMask at the end turns the depth
            // test off again.
            this.StartMask(screenRect);

            mTileSet.Sprite.Check();
            // Only the display-list path uses the compiled lists, so the vertex-array path never
            // compiles them. DrawInit runs again after each SetAltered.
            if (!mDisplayList.Generated && !mDisplayList.SupportVertexArrays)
            {
                DrawInit(destinationSurface, color);
            }

            // Vertex arrays rebuild the visible tiles every frame. Display lists replay the whole
            // grid compiled once. Immediate mode sends the visible tiles each frame as a last
            // resort.
            if (mDisplayList.SupportVertexArrays)
            {
                this.DrawVertexArray(destinationSurface, screenRect, worldOriginInScreenSpace, zoom, color);
            }
            else if (mDisplayList.SupportDisplayLists)
            {
                DrawDisplayList(screenRect, worldOriginInScreenSpace, zoom);
            }
            else
            {
                Gl.glPushMatrix();
                Gl.glTranslatef(worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0);
                Gl.glScalef(zoom, zoom, 1);
                DrawImmediate(destinationSurface, screenRect, worldOriginInScreenSpace, zoom, color, true, mTileSet.Sprite.textureId, false);
                Gl.glPopMatrix();
            }

            // The overlay uses the same kind of path chosen for the tiles.
            if (DrawSolids)
            {
                if (mDisplayList.SupportVertexArrays)
                {
                    this.DrawSolidsVertexArray(destinationSurface, screenRect, worldOriginInScreenSpace, zoom, color);
                }
                else if (mDisplayList.SupportDisplayLists)
                {
                    this.DrawSolidsDisplayList(screenRect, worldOriginInScreenSpace, zoom);
                }
                else
                {
                    Gl.glPushMatrix();
                    Gl.glTranslatef(worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0);
                    Gl.glScalef(zoom, zoom, 1);
                    // Texture 0 and solidsOnly limit this pass to tiles with any solid edge, drawn
                    // untextured.
                    DrawImmediate(destinationSurface, screenRect, worldOriginInScreenSpace, zoom, Color.FromArgb(192, 255, 0, 0), true, 0, true);
                    Gl.glPopMatrix();
                }
            }

            // Entities draw after the tiles and overlay, inside the same mask.
            DrawEntities(screenRect, worldOriginInScreenSpace, zoom, color);

            CloseMask();
        }

        private void DrawVBO(float zoom)
        {
        }

        /// <summary>
        /// The list holds the whole grid in unzoomed world pixels at the origin. Translating and
        /// then scaling maps world x to origin plus x times zoom, so world x 32 at zoom 2 with
        /// origin 100 lands at 164. Scrolling and zooming therefore never require compiling again.
        /// </summary>
        private void DrawDisplayList(Rectangle screenRect, Point worldOriginInScreenSpace, float zoom)
        {
            Gl.glPushMatrix();
            Gl.glTranslatef(worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0);
            Gl.glScalef(zoom, zoom, 1);

            Gl.glCallList(mDisplayList.ListID);

            Gl.glPopMatrix();
        }

        /// <summary>
        /// Replays the solid-edge list with the same transform as the tile list.
        /// </summary>
        private void DrawSolidsDisplayList(Rectangle screenRect, Point worldOriginInScreenSpace, float zoom)
        {
            Gl.glPushMatrix();
            Gl.glTranslatef(worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0);
            Gl.glScalef(zoom, zoom, 1);

            Gl.glCallList(mDisplayList.ListID2);

            Gl.glPopMatrix();
        }

        /// <summary>
        /// Fills the scratch arrays with the visible tiles, then draws them in one glDrawArrays
        /// call. The arrays are filled and drawn again on every call.
        /// </summary>
        private void DrawVertexArray(Surface destinationSurface, Rectangle screenRect, Point worldOriginInScreenSpace, float zoom, Color color)
        {
            mQuadCounter = 0;

            int x, y;
            // Tile steps are truncated to whole pixels. At zoom 1.3 a 16-pixel tile steps 20
            // pixels while DrawTileVertexArray sizes its quad at 20.8.
            int tileWidth = (int)(TileSet.TileWidth * zoom);
            int tileHeight = (int)(TileSet.TileHeight * zoom);

            mTileSet.Sprite.Check();

            for (int row = 0; row < this.Height; row++)
            {
                // With that 20-pixel step and origin y 10, row 3 starts at y 70.
                y = row * tileHeight + worldOriginInScreenSpace.Y;
                // Rows and columns entirely outside screenRect are skipped, so the arrays hold
                // only tiles that may be visible.
                if (y + tileHeight < screenRect.Top) continue;
                if (y > screenRect.Bottom) continue;
                for (int col = 0; col < this.Width; col++)
                {
                    x = worldOriginInScreenSpace.X + col * tileWidth;
                    if (x + tileWidth < screenRect.Left) continue;
                    if (x > screenRect.Right) continue;

                    DrawTileVertexArray(destinationSurface, x, y,
                                        GetTile(col, row), this.TileSet, zoom, color);
                }
            }

            // The three client arrays are turned on here and turned off again after drawing, so
            // later drawing does not read these pointers.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, mTileSet.Sprite.TextureId);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);

            // The arrays stay pinned until the draw has read them.
            GCHandle verts = GCHandle.Alloc(mVerts, GCHandleType.Pinned);
            GCHandle texCoords = GCHandle.Alloc(mTexCoords, GCHandleType.Pinned);
            GCHandle colours = GCHandle.Alloc(mColours, GCHandleType.Pinned);
            Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, verts.AddrOfPinnedObject());
            Gl.glTexCoordPointer(2, Gl.GL_FLOAT, 0, texCoords.AddrOfPinnedObject());
            Gl.glColorPointer(4, Gl.GL_FLOAT, 0, colours.AddrOfPinnedObject());

            // mQuadCounter is a vertex count, so only the part of the arrays written this frame is
            // drawn and older data past it is ignored.
            Gl.glDrawArrays(Gl.GL_QUADS, 0, mQuadCounter);
            verts.Free();
            texCoords.Free();
            colours.Free();

            mQuadCounter = 0;

            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
        }

        /// <summary>
        /// Builds and draws the solid-edge overlay for visible tiles that have at least one solid
        /// edge, 12 vertices each, in the scratch arrays shared with DrawVertexArray.
        /// </summary>
        private void DrawSolidsVertexArray(Surface destinationSurface, Rectangle screenRect, Point worldOriginInScreenSpace, float zoom, Color color)
        {
            mQuadCounter = 0;

            int x, y;
            int tileWidth = (int)(TileSet.TileWidth * zoom);
            int tileHeight = (int)(TileSet.TileHeight * zoom);

            mTileSet.Sprite.Check();

            for (int row = 0; row < this.Height; row++)
            {
                y = row * tileHeight + worldOriginInScreenSpace.Y;
                if (y + tileHeight < screenRect.Top) continue;
                if (y > screenRect.Bottom) continue;
                for (int col = 0; col < this.Width; col++)
                {
                    x = worldOriginInScreenSpace.X + col * tileWidth;
                    if (x + tileWidth < screenRect.Left) continue;
                    if (x > screenRect.Right) continue;
                    if ((GetTile(col, row).mSolid & LevelTile.SolidEdges.All) != 0)
                    {
                        this.DrawTileCollisionVertexArray(destinationSurface, x, y,
                                            TileSet, GetTile(col, row), zoom, Color.FromArgb(192, 255, 9, 9));
                    }
                }
            }

            // The overlay is untextured, so texture 0 is bound and the texture coordinate array is
            // turned off.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);
            Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);

            GCHandle verts = GCHandle.Alloc(mVerts, GCHandleType.Pinned);
            GCHandle colours = GCHandle.Alloc(mColours, GCHandleType.Pinned);
            Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, verts.AddrOfPinnedObject());
            Gl.glColorPointer(4, Gl.GL_FLOAT, 0, colours.AddrOfPinnedObject());

            // Drawn as triangles, four per overlaid tile.
            Gl.glDrawArrays(Gl.GL_TRIANGLES, 0, mQuadCounter);
            verts.Free();
            colours.Free();

            mQuadCounter = 0;

            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
        }

        /// <summary>
        /// Marks the lists as generated before building them. When VBOs are supported, buffer
        /// names are created once; the display lists that DrawDisplayList calls are compiled
        /// either way.
        /// </summary>
        private void DrawInit(Surface destinationSurface, Color color)
        {
            mDisplayList.Generated = true;
            if (mDisplayList.SupportVertexBufferObjects && mDisplayList.VBOIDs[0] == 0)
            {
                Gl.glGenBuffersARB(2, mDisplayList.VBOIDs);
            }
            if (mDisplayList.SupportDisplayLists)
            {
                // The old list is deleted before a new name is taken, so rebuilding after
                // SetAltered does not keep stale lists.
                if (mDisplayList.ListID != -1)
                {
                    Gl.glDeleteLists(mDisplayList.ListID, 1);
                }
                mDisplayList.ListID = Gl.glGenLists(1);
                mTileSet.Sprite.Check();
                Gl.glNewList(mDisplayList.ListID, Gl.GL_COMPILE);

                // Records the whole grid at zoom 1 with no clipping, and DrawDisplayList supplies
                // the zoom and offset at draw time.
                DrawImmediate(null, new Rectangle(), new Point(), 1, color, false, mTileSet.Sprite.textureId, false);

                Gl.glEndList();

                if (mDisplayList.ListID2 != -1)
                {
                    Gl.glDeleteLists(mDisplayList.ListID2, 1);
                }
                mDisplayList.ListID2 = Gl.glGenLists(1);

                Gl.glNewList(mDisplayList.ListID2, Gl.GL_COMPILE);

                // The second list is untextured and gathers every tile's collision triangles into
                // one GL_TRIANGLES batch.
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                Gl.glBegin(Gl.GL_TRIANGLES);

                Gl.glColor4f(1.0f, 0, 0, 0.75f);

                int sx, sy;
                for (int y = 0; y < Height; y++)
                {
                    // Positions are in unzoomed world pixels, like the first list.
                    sy = y * TileSet.TileHeight;
                    for (int x = 0; x < Width; x++)
                    {
                        sx = x * TileSet.TileWidth;
                        if ((GetTile(x, y).mSolid & LevelTile.SolidEdges.All) != 0)
                        {
                            DrawImmediateCollisionTile(destinationSurface, sx, sy,
                                                       GetTile(x, y), TileSet, 1, Color.FromArgb(192, 255, 9, 9));
                        }
                    }
                }

                Gl.glEnd();
                Gl.glEndList();
            }
        }

        /// <summary>
        /// Sends tiles as one GL_QUADS batch. When clip is set, rows and columns outside screenRect
        /// at the given zoom and origin are skipped. Tiles themselves are placed at unzoomed world
        /// positions, so the caller's matrix has to supply zoom and offset, as Draw and
        /// DrawDisplayList do.
        /// </summary>
        private void DrawImmediate(Surface destinationSurface, Rectangle screenRect, Point worldOriginInScreenSpace, float zoom, Color color, bool clip, int texture, bool solidsOnly)
        {
            int x, y, sx, sy;
            int tileWidth = (int)(TileSet.TileWidth * zoom);
            int tileHeight = (int)(TileSet.TileHeight * zoom);

            Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture);
            // DrawTile is called between this glBegin and glEnd, so what it sends goes into this
            // one batch.
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
            for (int row = 0; row < Height; row++)
            {
                if (clip)
                {
                    y = row * tileHeight + worldOriginInScreenSpace.Y;
                    if (y + tileHeight < screenRect.Top) continue;
                    if (y > screenRect.Bottom) continue;
                }
                // sy and sx are world pixels and are never scaled. The clip test alone uses the
                // zoomed screen position.
                sy = row * TileSet.TileHeight;
                for (int col = 0; col < Width; col++)
                {
                    if (clip)
                    {
                        x = worldOriginInScreenSpace.X + col * tileWidth;
                        if (x + tileWidth < screenRect.Left) continue;
                        if (x > screenRect.Right) continue;
                    }
                    sx = col * TileSet.TileWidth;

                    // With solidsOnly, tiles with no solid edge are skipped.
                    if (!solidsOnly || (GetTile(col, row).mSolid & LevelTile.SolidEdges.All) != 0)
                    {
                        this.DrawTile(destinationSurface, sx, sy, GetTile(col, row), TileSet, 1.0f, color);
                    }
                }
            }
            Gl.glEnd();
        }

        /// <summary>
        /// Uses the depth buffer as a stencil. With colour writes off and GL_ALWAYS, the
        /// full-screen quad and then the screenRect quad write depth only, and the second replaces
        /// the first inside screenRect. Depth writes are then switched off and GL_LESS is set, so
        /// later drawing is tested against this mask without changing it.
        /// </summary>
        private void StartMask(Rectangle screenRect)
        {
            // Start Masking
            Gl.glColorMask(false, false, false, false);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthFunc(Gl.GL_ALWAYS);

            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glDepthMask(true);
            Gl.glBegin(Gl.GL_QUADS);
            // Draw over whole screen
            Gl.glColor4f(1, 1, 1, 1);
            // The full-screen quad goes at z -100 and the screenRect quad at z 100, which gives
            // the inside and outside of screenRect different stored depths.
            Gl.glVertex3f(0, 0, -100);
            Gl.glVertex3f(Video.Screen.Width, 0, -100);
            Gl.glVertex3f(Video.Screen.Width, Video.Screen.Height, -100);
            Gl.glVertex3f(0, Video.Screen.Height, -100);

            // Draw screen rect
            Gl.glColor4f(0, 0, 0, 1);
            // These coordinates clip the screen off on all sides
            Gl.glVertex3f(screenRect.Left, screenRect.Top, 100);
            Gl.glVertex3f(screenRect.Right, screenRect.Top, 100);
            Gl.glVertex3f(screenRect.Right, screenRect.Bottom, 100);
            Gl.glVertex3f(screenRect.Left, screenRect.Bottom, 100);
            Gl.glEnd();
            Gl.glColor4f(1, 1, 1, 1);

            // Colour writes come back on before the tiles are drawn, while depth writes stay off
            // so the mask survives the whole Draw.
            Gl.glColorMask(true, true, true, true);
            Gl.glDepthMask(false);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthFunc(Gl.GL_LESS);
        }

        /// <summary>
        /// Must follow every StartMask. The depth test it turns off is left enabled otherwise.
        /// </summary>
        private static void CloseMask()
        {
            Gl.glDisable(Gl.GL_DEPTH_TEST); // Reset this to allow normal background drawing
        }

        /// <summary>
        /// Runs two passes. The first sets OnScreen and calls PreDraw for each active entity whose
        /// zoomed box meets screenRect, and the second calls Draw only for those entities. Every
        /// PreDraw therefore runs before any Draw, and inactive entities end with OnScreen false.
        /// </summary>
        private void DrawEntities(Rectangle screenRect, Point worldOriginInScreenSpace, float zoom, Color color)
        {
            foreach (Entity entity in mEntities)
            {
                if (entity == null) continue;
                entity.OnScreen = false;
                if (entity.Active)
                {
                    Vector pos = entity.Position;
                    // The world position is truncated, scaled and then offset. Position (10.7, 20)
                    // at zoom 2 with origin (100, 50) gives screen (120, 90).
                    Point screenPos = new Point((int)pos.X, (int)entity.Position.Y);
                    screenPos.X = (int)(screenPos.X * zoom);
                    screenPos.Y = (int)(screenPos.Y * zoom);
                    screenPos.X += worldOriginInScreenSpace.X;
                    screenPos.Y += worldOriginInScreenSpace.Y;

                    // The box is moved to screen space the same way, so the visibility test uses
                    // the box rather than the entity's position.
                    Rectangle test = entity.Box();
                    test.X = (int)(test.X * zoom);
                    test.Y = (int)(test.Y * zoom);
                    test.X += worldOriginInScreenSpace.X;
                    test.Y += worldOriginInScreenSpace.Y;
                    test.Width = (int)(test.Width * zoom);
                    test.Height = (int)(test.Height * zoom);
                    if (test.IntersectsWith(screenRect))
                    {
                        entity.OnScreen = true;
                        entity.PreDraw(screenPos.X, screenPos.Y, zoom, color);
                    }
                }
            }

            // Draw order is list order, so YSortEntities decides which entities appear in front.
            foreach (Entity entity in mEntities)
            {
                if (entity == null) continue;
                if (!entity.Active) continue;
                if (!entity.OnScreen) continue;

                Vector pos = entity.Position;
                Point screenPos = new Point((int)pos.X, (int)entity.Position.Y);
                screenPos.X = (int)(screenPos.X * zoom);
                screenPos.Y = (int)(screenPos.Y * zoom);
                screenPos.X += worldOriginInScreenSpace.X;
                screenPos.Y += worldOriginInScreenSpace.Y;

                entity.Draw(screenPos.X, screenPos.Y, zoom, color);
            }

            // Important - draw all entities in 1 batch before moving on
            Jalromex.Drawing.Batcher.Instance.Flush();
        }

        /// <summary>
        /// MemberwiseClone is shallow. The copy shares the grid array, entity list, trigger list,
        /// tileset, scratch arrays and VBO name array with this layer, so edits to shared tiles or
        /// entities show in both. Methods that assign a new array, such as SetSize and Rotate,
        /// change only the layer they are called on.
        /// </summary>
        public GridLayer Duplicate()
        {
            return (GridLayer)this.MemberwiseClone();
        }
    }
}
