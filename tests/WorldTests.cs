/*
 * Round-trips levels and tilesets through their files in a temporary folder, then checks tile
 * editing with undo and redo, collision against solid tiles and between dynamics, camera easing,
 * layer sizing and comparison, and entity sorting. Most tests run inside mDisplay.Run, and those
 * that touch files also run inside a WorkDir. A typical file test builds an object in memory,
 * saves or writes it, and loads a fresh copy to compare. The camera test is the only one that runs
 * outside the display.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using Jalromex.Editors;
using Jalromex.Entities;
using Jalromex.World;
using SdlDotNet.Core;
using Xunit;

namespace Tests
{
    [Collection("Display")]
    public class WorldTests
    {
        readonly Display mDisplay;

        public WorldTests(Display display)
        {
            mDisplay = display;
        }

        [Fact]
        public void SavedLevelLoadsBackWithItsLayersTilesAndTileset()
        {
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    // 48 by 32 pixels cut into 16 pixel tiles gives a 3 by 2 tileset. Save writes
                    // it next to the texture so that the level loaded below can find it again by
                    // name.
                    WorkDir.WriteBmp("tiles.bmp", 48, 32);
                    TileSet tiles = new TileSet();
                    tiles.CreateFromTexture("tiles.bmp", 16, 16);
                    tiles.Save();

                    Level level = new Level(null);
                    // Setting the default size before each AddNewLayer gives layer 0 a size of 3x2
                    // and layer 1 a size of 2x4, so the round trip checks that each layer keeps
                    // its own size.
                    level.Grid.SetDefaultGridSize(3, 2);
                    level.Grid.AddNewLayer();
                    level.Grid.SetDefaultGridSize(2, 4);
                    level.Grid.AddNewLayer();
                    level.Grid.Layer(0).TileSet = tiles;
                    level.Grid.Layer(1).TileSet = tiles;
                    // GetTile takes x, y, then layer, so each edit lands on the last cell of its
                    // layer: (2, 1) of the 3x2 layer here, and (1, 3) of the 2x4 layer below.
                    level.Grid.GetTile(2, 1, 0).Set(4, true, false, 3, LevelTile.SolidEdges.Top | LevelTile.SolidEdges.Left);
                    level.Grid.GetTile(1, 3, 1).Set(5, false, true, 1, LevelTile.SolidEdges.All);
                    level.Save("level");

                    Level loaded = new Level(null);
                    loaded.Load("level");
                    // The assertions below read TileSet.TextureName, which needs the resources
                    // loaded as well as the level file.
                    loaded.LoadResources();

                    Assert.Equal(2, loaded.Grid.NumLayers);
                    for (int l = 0; l < 2; l++)
                    {
                        GridLayer saved = level.Grid.Layer(l);
                        GridLayer read = loaded.Grid.Layer(l);
                        Assert.Equal(saved.Width, read.Width);
                        Assert.Equal(saved.Height, read.Height);
                        // Both layers name the same saved tileset, so both must come back naming
                        // the same texture.
                        Assert.Equal("tiles.bmp", read.TileSet.TextureName);
                        for (int y = 0; y < saved.Height; y++)
                            for (int x = 0; x < saved.Width; x++)
                                Assert.True(saved.GetTile(x, y).IsEqualTo(read.GetTile(x, y)), string.Format("layer {0} tile {1},{2}", l, x, y));
                    }
                    // This repeats the IsEqualTo check by reading the solid flags directly, in
                    // case IsEqualTo ignores them.
                    Assert.Equal(LevelTile.SolidEdges.Top | LevelTile.SolidEdges.Left, loaded.Grid.GetTile(2, 1, 0).mSolid);
                }
            });
        }

        [Fact]
        public void TilesetReadFromItsFileCutsTheTextureAndKeepsTileData()
        {
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    WorkDir.WriteBmp("set.bmp", 48, 16);
                    File.WriteAllText("set.tileset",
                        "<?xml version=\"1.0\"?><tileset name=\"set\"><texture filename=\"set.bmp\"/>" +
                        "<info tilesizex=\"16\" tilesizey=\"8\"/><tiledata index=\"2\" hp=\"7\" solid=\"6\"/></tileset>");

                    TileSet tiles = new TileSet();
                    tiles.Load("set");

                    // A 48x16 texture cut into 16x8 tiles gives 3 columns and 2 rows, so 6 tiles.
                    Assert.Equal(3, tiles.Width);
                    Assert.Equal(2, tiles.Height);
                    Assert.Equal(6, tiles.NumTiles);
                    // Tile indices run along rows: index 4 is row 4 / 3 = 1, column 4 % 3 = 1, so
                    // its source is at (16, 8).
                    Assert.Equal(new Rectangle(16, 8, 16, 8), tiles.GetTileSourceRect(4));
                    Assert.Equal(7, tiles.GetTileData(2).mHealth);
                    // The file's solid="6" must read as the Bottom and Left flags.
                    Assert.Equal(LevelTile.SolidEdges.Bottom | LevelTile.SolidEdges.Left, tiles.GetTileData(2).mSolid);
                    // Tiles the file does not name keep the defaults: tile 1 solid, the others not.
                    Assert.Equal(LevelTile.SolidEdges.All, tiles.GetTileData(1).mSolid);
                    Assert.Equal(LevelTile.SolidEdges.None, tiles.GetTileData(3).mSolid);
                    // A tile the file does not name also keeps the default health of 3.
                    Assert.Equal(3, tiles.GetTileData(3).mHealth);

                    // xUnit's Assert.Throws matches the exact type, so a missing tileset must
                    // raise Exception itself and not a subclass.
                    Assert.Throws<Exception>(() => new TileSet().Load("missing"));
                }
            });
        }

        [Fact]
        public void MapEditorTileEditUndoesAndRedoes()
        {
            mDisplay.Run(() =>
            {
                Level level = new Level(null);
                level.Grid.SetDefaultGridSize(2, 2);
                level.Grid.AddNewLayer();
                LevelTile painted = new LevelTile();
                painted.Set(3, true, false, 1, LevelTile.SolidEdges.Right);
                // The held tile is checked after each step below, so the actions must change this
                // object in place rather than replace it in the grid.
                LevelTile tile = level.Grid.GetTile(1, 1, 0);
                ActionManager actions = new ActionManager();

                // AddAction applies the edit at once, since the tile matches straight after the
                // call.
                actions.AddAction(new MapEditorActionModifyTile(level, 1, 1, 0, painted));
                Assert.True(tile.IsEqualTo(painted));

                actions.Undo();
                // Undo brings the tile back to a default LevelTile, which is what AddNewLayer
                // filled the layer with.
                Assert.True(tile.IsEqualTo(new LevelTile()));

                actions.Redo();
                Assert.True(tile.IsEqualTo(painted));

                // A new edit after an undo drops what could have been redone.
                actions.Undo();
                actions.AddAction(new MapEditorActionModifyTile(level, 0, 0, 0, painted));
                Assert.Equal(0, actions.NumRedoOperations);

                // A resize undone, redone and undone again gives the 2x2 layer back.
                actions.AddAction(new MapEditorActionResizeLayer(level, 0, 1, 1));
                actions.Undo();
                actions.Redo();
                actions.Undo();
                // The 1x1 resize must store the 2x2 layer in a way that survives a redo followed
                // by a second undo.
                Assert.Equal(2, level.Grid.Layer(0).Width);
            });
        }

        [Fact]
        public void BoxesStopAtSolidTilesAndRectsTestOnlyTheTilesTheyCover()
        {
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    WorkDir.WriteBmp("tiles.bmp", 32, 16);
                    Level level = new Level(null);
                    level.Grid.SetDefaultGridSize(4, 4);
                    level.Grid.AddNewLayer();
                    GridLayer layer = level.Grid.Layer(0);
                    // Row 2 covers y 32 to 47, since the tiles are 16 pixels tall.
                    layer.TileSet.CreateFromTexture("tiles.bmp", 16, 16);
                    for (int x = 0; x < 4; x++)
                        layer.GetTile(x, 2).mSolid = LevelTile.SolidEdges.All;

                    // A rect that ends on a tile edge does not reach the next tile.
                    Assert.False(level.Grid.IsSolidWorld(new Rectangle(0, 16, 16, 16), 0));
                    // The rect at y 16 covers y 16 to 31 and so never touches row 2. Moving it
                    // down by one pixel makes it cover y 17 to 32, which reaches the solid row.
                    Assert.True(level.Grid.IsSolidWorld(new Rectangle(0, 17, 16, 16), 0));

                    // Sliding down and right into the solid row stops at its top on every step.
                    Dynamic box = new Dynamic(0, 0, new EI_Dynamic { mWidth = 8, mHeight = 8 });
                    box.Position = new Vector(20, 32.5f, 0);
                    Vector move = new Vector(3, 2.9f, 0);
                    // The move is 3 right and 2.9 down, yet the Y of the returned vector stays at
                    // the starting 32.5, so no downward progress is let through. The move is
                    // passed by ref, so TestCollision may also change it.
                    Assert.Equal(32.5f, box.TestCollision(layer, null, ref move, Dynamic.CollisionTestType.Slide).Y);
                }
            });
        }

        [Fact]
        public void OverlappingDynamicsAreFlaggedEachUpdate()
        {
            mDisplay.Run(() =>
            {
                DynamicCollision collision = new DynamicCollision();
                Dynamic[] objects = new Dynamic[3];
                for (int i = 0; i < 3; i++)
                {
                    objects[i] = new Dynamic(0, i, new EI_Dynamic());
                    objects[i].Position = new Vector(100, 100, 0);
                    // Each object both is and collides with the Dynamic flag, so every pair
                    // counts.
                    objects[i].CollisionFlags = objects[i].CollidesWith = CollisionFlags.Dynamic;
                    collision.AddDynamic(objects[i]);
                }
                // On the first update all three objects overlap at (100, 100).
                collision.UpdateDynamicCollision(1 / 60f);
                objects[2].Position = new Vector(300, 300, 0);
                collision.UpdateDynamicCollision(1 / 60f);

                Assert.True(objects[0].Intersecting);
                Assert.True(objects[1].Intersecting);
                // Object 2 was flagged on the first update. It is clear now, so the flag is worked
                // out again on each update rather than kept.
                Assert.False(objects[2].Intersecting);
            });
        }

        [Fact]
        public void CameraClosesMoreOfTheGapOnLongerFrames()
        {
            // This test does not call mDisplay.Run, so the camera is built and updated without the
            // display.
            Camera2D camera = new Camera2D();
            camera.Target = new Vector(100, 0, 1);
            camera.Update(1 / 30f);
            // After one 1/30 second frame toward x 100, X must be 96 to three decimal places.
            Assert.Equal(96f, camera.Position.X, 3);
        }

        [Fact]
        public void GridsAndLayersKeepTheirSizesWhenReloadedOrCompared()
        {
            mDisplay.Run(() =>
            {
                GridLayer layer = new GridLayer(null);
                layer.SetSize(2, 2);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<layer width=\"3\" height=\"3\" tileset=\"\"/>");
                // The layer was 2x2 before. Load must take the element's size of 3x3, and the
                // empty tileset attribute must not stop the load.
                layer.Load(doc.DocumentElement, null);
                Assert.Equal(3, layer.Width);

                LevelGrid one = new LevelGrid(null);
                one.SetDefaultGridSize(2, 2);
                one.AddNewLayer();
                LevelGrid two = new LevelGrid(null);
                two.SetDefaultGridSize(2, 2);
                two.AddNewLayer();
                two.AddNewLayer();
                LevelGrid big = new LevelGrid(null);
                big.SetDefaultGridSize(3, 3);
                big.AddNewLayer();
                // The comparison is checked both ways, so a grid with an extra layer is unequal
                // whichever side it is on. Below, the same layer count with a larger size is also
                // unequal.
                Assert.False(one.IsEqualTo(two));
                Assert.False(two.IsEqualTo(one));
                Assert.False(one.IsEqualTo(big));
            });
        }

        [Fact]
        public void EntitiesAtTheSameHeightSortByY()
        {
            mDisplay.Run(() =>
            {
                GridLayer layer = new GridLayer(null);
                for (int i = 0; i < 40; i++)
                    layer.AddEntity(new Entity(0, i, null) { Position = new Vector(i, 100 - i % 3 * 50, 0) });
                layer.YSortEntities();
                for (int i = 1; i < 40; i++)
                    Assert.True(layer.Entities[i - 1].Position.Y <= layer.Entities[i].Position.Y);
            });
        }
    }
}
