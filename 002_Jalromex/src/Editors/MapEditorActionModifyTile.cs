/*
 * Keeps one tile edit undoable. The constructor copies the tile at the given grid cell and layer.
 * Do and Redo write the new tile there, Undo writes the copy back, and each marks that layer
 * altered.
 */
namespace Jalromex.Editors
{
    class MapEditorActionModifyTile : MapEditorAction
    {
        int mGridX;
        int mGridY;
        int mLayer;
        World.LevelTile mPreviousTile;
        World.LevelTile mNewTile;

        public MapEditorActionModifyTile(World.Level level, int gridX, int gridY, int layer, World.LevelTile newTile)
            : base("Modify tile", level)
        {
            // The old values go into a separate LevelTile through Set. Do overwrites the grid tile
            // in place, so keeping a reference to it would lose the values that Undo needs.
            mPreviousTile = new Jalromex.World.LevelTile();
            mPreviousTile.Set(level.Grid.GetTile(gridX, gridY, layer));
            mNewTile = newTile;
            mGridX = gridX;
            mGridY = gridY;
            mLayer = layer;
        }

        public override void Do()
        {
            Level.Grid.GetTile(mGridX, mGridY, mLayer).Set(mNewTile);
            Level.Grid.Layer(mLayer).SetAltered();
        }

        public override void Undo()
        {
            Level.Grid.GetTile(mGridX, mGridY, mLayer).Set(mPreviousTile);
            Level.Grid.Layer(mLayer).SetAltered();
        }

        public override void Redo()
        {
            Do();
        }
    }
}
