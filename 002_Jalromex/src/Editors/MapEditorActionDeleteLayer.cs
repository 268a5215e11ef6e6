using Jalromex.World;

namespace Jalromex.Editors
{
    /// <summary>
    /// Removes one grid layer by index and undoes this by reinserting the same GridLayer object,
    /// with its tiles, at the stored index.
    /// </summary>
    class MapEditorActionDeleteLayer : MapEditorAction
    {
        private GridLayer mLayer;
        private int mLayerIndex;

        public MapEditorActionDeleteLayer(Level level, GridLayer toDelete, int layerIndex)
            : base("Delete Layer", level)
        {
            mLayer = toDelete;
            mLayerIndex = layerIndex;
        }

        public override void Do()
        {
            Level.Grid.DeleteLayer(mLayerIndex);
        }

        public override void Undo()
        {
            // This restores the original position only if the layers ahead of mLayerIndex are
            // unchanged since Do ran.
            Level.Grid.InsertExistingLayer(mLayerIndex, mLayer);
        }

        public override void Redo()
        {
            // Redo deletes by index again, so it depends on the same list state as Do.
            Do();
        }
    }
}
