/*
 * An undoable editor action that replaces a whole tileset's contents. The constructor snapshots
 * the current and the new tileset into private copies. Do and Redo copy the new snapshot into the
 * live tileset, and Undo copies the old one back.
 */
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorActionModifyEntireTileset : MapEditorAction
    {
        private TileSet mPreviousTileset;
        private TileSet mNewTileset;
        private TileSet mTileSet;

        public MapEditorActionModifyEntireTileset(TileSet tilesetToModify, TileSet newTileset, Level level) : base("Modify tileset", level)
        {
            mTileSet = tilesetToModify;

            mPreviousTileset = new TileSet();
            mPreviousTileset.CopyFrom(tilesetToModify);

            mNewTileset = new TileSet();
            mNewTileset.CopyFrom(newTileset);
        }

        public override void Do()
        {
            mTileSet.CopyFrom( mNewTileset);
        }


        public override void Undo()
        {
            mTileSet.CopyFrom(mPreviousTileset);
        }

        public override void Redo()
        {
            Do();
        }
    }
}
