/*
 * An undoable map edit that takes one entity out of a grid layer of the level: Do removes it, Undo
 * adds the same instance back to the same layer, and Redo repeats the removal.
 */
using Jalromex.Entities;
using Jalromex.Editors;
using Jalromex.World;

namespace Jalromex.Editors
{
    // saved for implementing possibly the object selection stuff (yikes)
    class MapEditorActionDeleteEntity : MapEditorAction
    {
        /// <summary>
        /// Kept after removal so Undo can restore that exact instance.
        /// </summary>
        private Entity mEntityToDelete;
        private int mLayer;

        public MapEditorActionDeleteEntity(Entity entityToDelete, int layer, Level level) : base("Delete Entity", level)
        {
            mEntityToDelete = entityToDelete;

            mLayer = layer;
        }

        public override void Do()
        {
            Level.Grid.Layer(mLayer).RemoveEntity(mEntityToDelete);
        }

        public override void Undo()
        {
            Level.Grid.Layer(mLayer).AddEntity(mEntityToDelete);
        }

        public override void Redo()
        {
            Do();
        }
    }
}
