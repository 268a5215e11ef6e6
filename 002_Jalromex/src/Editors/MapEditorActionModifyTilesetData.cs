/*
 * Edits one tile's data in a tileset in place and keeps a copy of the old data for Undo.
 */
using Jalromex.World;

namespace Jalromex.Editors
{
  class MapEditorActionModifyTilesetData : MapEditorAction
  {
    int mTileIndex;
    LevelTile mPreviousTile;
    LevelTile mNewTile;
    TileSet mTileSet;

    public MapEditorActionModifyTilesetData(TileSet tileset,
       int gridX, int gridY, LevelTile newTile,
       Level level)
      : base("Modify tileset collision", level)
    {
      mTileSet = tileset;
      // Row-major index, e.g. gridX 3 and gridY 2 on an 8-wide tileset give 2*8+3 = 19.
      mTileIndex = gridY * tileset.Width + gridX;
      // Copied field by field, so the snapshot does not share state with the live entry.
      mPreviousTile = new LevelTile();
      mPreviousTile.Set(tileset.GetTileData(mTileIndex));
      mNewTile = newTile;
    }

    public override void Do()
    {
      mTileSet.GetTileData(mTileIndex).Set(mNewTile);
    }

    public override void Undo()
    {
      mTileSet.GetTileData(mTileIndex).Set(mPreviousTile);
    }

    public override void Redo()
    {
      Do();
    }
  }
}
