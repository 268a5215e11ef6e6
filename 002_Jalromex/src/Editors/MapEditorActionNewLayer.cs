/*
 * An undoable editor action that appends a layer to the level grid. Do records the new layer's
 * index, the last one, so Undo deletes exactly that layer.
 */
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorActionNewLayer : MapEditorAction
    {
        private int mLayerIndex;

        public MapEditorActionNewLayer(Level level): base("New Layer", level)
        {
            
        }

        public override void Do()
        {
            Level.Grid.AddNewLayer();
            mLayerIndex = Level.Grid.NumLayers -1;
        }


        public override void Undo()
        {
            Level.Grid.DeleteLayer(mLayerIndex);
        }

        public override void Redo()
        {
            Do();
        }


    }
}
