namespace Jalromex.Editors
{
    /// <summary>
    /// Resizes a layer, and to allow undo it keeps a duplicate of the layer taken when the action
    /// was created.
    /// </summary>
    class MapEditorActionResizeLayer : MapEditorAction
    {
        int mLayerIndex;
        int mNewWidth;
        int mNewHeight;
        World.GridLayer mCopyOfOldLayer;

        public MapEditorActionResizeLayer(World.Level level, int layerIndex, int newWidth, int newHeight)
            : base("Delete Layer", level)
        {
            mNewWidth = newWidth;
            mNewHeight = newHeight;
            mLayerIndex = layerIndex;
            // The copy is taken now, before Do runs, so it holds the layer as it was before the
            // resize.
            mCopyOfOldLayer = Level.Grid.Layer(mLayerIndex).Duplicate();
        }

        public override void Do()
        {
            Level.Grid.Layer(mLayerIndex).SetSize(mNewWidth, mNewHeight);
        }

        public override void Undo()
        {
            // Undo puts a new copy of the saved duplicate in place, so a redo cannot resize the
            // saved one.
            Level.Grid.SetLayer(mLayerIndex, mCopyOfOldLayer.Duplicate());
        }

        public override void Redo()
        {
            Do();
        }
    }
}
