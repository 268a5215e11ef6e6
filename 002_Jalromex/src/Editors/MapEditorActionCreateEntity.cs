/*
 * Undoable map-editor step that places one entity on a grid layer. Do builds the entity through
 * Level.CreateEntity only the first time it runs and then adds it to the layer. Undo removes it,
 * and Redo runs Do again, re-adding that same stored instance rather than creating another.
 */
using Jalromex.Entities;
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorActionCreateEntity : MapEditorAction
    {
        Entity mCreatedEntity;

        int mType;
        int mX;
        int mY;
        bool mActive;
        int mLayer;

        public MapEditorActionCreateEntity(int type, int id, int x, int y, bool active, int layer, Level level)
            : base("Create Entity", level)
        {
            mType = type;
            mX = x;
            mY = y;
            mActive = active;
            mLayer = layer;
        }
        public override void Do()
        {
            if (mCreatedEntity == null)
            {
                // Stored on first use, so each later Do adds the same entity object.
                mCreatedEntity = Level.CreateEntity(mType, mX, mY, mActive, Level.Grid.Layer(mLayer));
            }

            Level.Grid.Layer(mLayer).AddEntity(mCreatedEntity);
        }
        public override void Undo()
        {
            Level.Grid.Layer(mLayer).RemoveEntity(mCreatedEntity);
        }
        public override void Redo()
        {
            Do();
        }

    }
}
