using System;
using System.Drawing;
using System.IO;
using Jalromex.Editors;
using Jalromex.World;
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
                    WorkDir.WriteBmp("tiles.bmp", 48, 32);
                    TileSet tiles = new TileSet();
                    tiles.CreateFromTexture("tiles.bmp", 16, 16);
                    tiles.Save();

                    Level level = new Level(null);
                    level.Grid.SetDefaultGridSize(3, 2);
                    level.Grid.AddNewLayer();
                    level.Grid.SetDefaultGridSize(2, 4);
                    level.Grid.AddNewLayer();
                    level.Grid.Layer(0).TileSet = tiles;
                    level.Grid.Layer(1).TileSet = tiles;
                    level.Grid.GetTile(2, 1, 0).Set(4, true, false, 3, LevelTile.SolidEdges.Top | LevelTile.SolidEdges.Left);
                    level.Grid.GetTile(1, 3, 1).Set(5, false, true, 1, LevelTile.SolidEdges.All);
                    level.Save("level");

                    Level loaded = new Level(null);
                    loaded.Load("level");
                    loaded.LoadResources();

                    Assert.Equal(2, loaded.Grid.NumLayers);
                    for (int l = 0; l < 2; l++)
                    {
                        GridLayer saved = level.Grid.Layer(l);
                        GridLayer read = loaded.Grid.Layer(l);
                        Assert.Equal(saved.Width, read.Width);
                        Assert.Equal(saved.Height, read.Height);
                        Assert.Equal("tiles.bmp", read.TileSet.TextureName);
                        for (int y = 0; y < saved.Height; y++)
                            for (int x = 0; x < saved.Width; x++)
                                Assert.True(saved.GetTile(x, y).IsEqualTo(read.GetTile(x, y)), string.Format("layer {0} tile {1},{2}", l, x, y));
                    }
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

                    Assert.Equal(3, tiles.Width);
                    Assert.Equal(2, tiles.Height);
                    Assert.Equal(6, tiles.NumTiles);
                    Assert.Equal(new Rectangle(16, 8, 16, 8), tiles.GetTileSourceRect(4));
                    Assert.Equal(7, tiles.GetTileData(2).mHealth);
                    Assert.Equal(LevelTile.SolidEdges.Bottom | LevelTile.SolidEdges.Left, tiles.GetTileData(2).mSolid);
                    // Tiles the file does not name keep the defaults: tile 1 solid, the others not.
                    Assert.Equal(LevelTile.SolidEdges.All, tiles.GetTileData(1).mSolid);
                    Assert.Equal(LevelTile.SolidEdges.None, tiles.GetTileData(3).mSolid);
                    Assert.Equal(3, tiles.GetTileData(3).mHealth);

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
                LevelTile tile = level.Grid.GetTile(1, 1, 0);
                ActionManager actions = new ActionManager();

                actions.AddAction(new MapEditorActionModifyTile(level, 1, 1, 0, painted));
                Assert.True(tile.IsEqualTo(painted));

                actions.Undo();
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
                Assert.Equal(2, level.Grid.Layer(0).Width);
            });
        }
    }
}
