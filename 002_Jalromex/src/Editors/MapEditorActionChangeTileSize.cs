										/***********************************/
										/*  Map editor change tile size    */
										/* Inherits from MapEditorAction   */
/***********************************/
using Jalromex.World;


namespace Jalromex.Editors
{
	internal class MapEditorActionChangeTileSize : MapEditorAction
	{
		// Store the layer's current tile width\height and the new ones to apply
		public MapEditorActionChangeTileSize(Level level, int layerIndex, int newWidth, int newHeight) : base("Change tile size", level)
		{
			mLayerIndex = layerIndex;
			// Old size is captured when the action is built, so Undo restores the size the layer
			// had then, even if it changed before Do ran.
			mOldWidth = Level.Grid.Layer(mLayerIndex).TileSet.TileWidth;
			mOldHeight = Level.Grid.Layer(mLayerIndex).TileSet.TileHeight;
			mNewWidth = newWidth;
			mNewHeight = newHeight;
		}


		public override void Do()
		{
			// Set new tile width and height
			Level.Grid.Layer(mLayerIndex).TileSet.SetTileSize(mNewWidth, mNewHeight);
		}


		// Apply 'undo' action
		public override void Undo()
		{
			// Set saved tile width and height
			Level.Grid.Layer(mLayerIndex).TileSet.SetTileSize(mOldWidth, mOldHeight);
		}


		/// <summary>
		/// Redo reapplies the same new size, so undo and redo always alternate between exactly two
		/// sizes.
		/// </summary>
		public override void Redo()
		{
			// Reset tile width and height
			Do();
		}


		// The index of the grid layer whose width and height are to be changed
		private int mLayerIndex;
		// The old tile width for this layer
		private int mOldWidth;
		// The old tile height for this layer
		private int mOldHeight;
		// The new tile width for this layer
		private int mNewWidth;
		// The new tile height for this layer
		private int mNewHeight;
	}
}
