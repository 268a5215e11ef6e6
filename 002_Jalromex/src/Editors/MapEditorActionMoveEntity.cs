/*
 * Records an entity's move as an undoable editor action: the constructor keeps the entity's
 * current X and Y for Undo and the requested coordinates for Do and Redo.
 */
using Jalromex.Entities;
using Jalromex.World;

namespace Jalromex.Editors
{
    /// <summary>
    /// Editor action that moves an entity, with undo/redo.
    /// </summary>
    internal class MapEditorActionMoveEntity : MapEditorAction
    {
        Entity mEntity;

        int mPreviousX;
        int mPreviousY;

        int mNewX;
        int mNewY;

        /// <summary>
        /// Build the action before the entity is moved, because the previous coordinates are read
        /// from the entity here, not passed in.
        /// </summary>
        public MapEditorActionMoveEntity(Entity entity, int newX, int newY, Level level) : 
            base("Move Entity", level)
        {
            mPreviousX = entity.X;
            mPreviousY = entity.Y;

            mNewX = newX;
            mNewY = newY;

            mEntity = entity;
        }

        public override void Do()
        {
            // The Z component is always set to 0.
            mEntity.Position = new SdlDotNet.Core.Vector(mNewX, mNewY, 0);
        }

        public override void Undo()
        {
            mEntity.Position = new SdlDotNet.Core.Vector(mPreviousX, mPreviousY, 0);
        }

        public override void Redo()
        {
            Do();
        }
    }   
}
