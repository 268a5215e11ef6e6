/*
 * A base for entity factories: CreateEntity takes the next sequential ID and passes it, with the
 * other arguments, to the subclass's CreateEntitySetId, which builds the entity.
 */
using Jalromex.Drawing;
using Jalromex.Entities;
using Jalromex.World;

namespace Jalromex.Entities
{
    public abstract class EntityFactory
    {
        private int mNextID = 0;
        /// <summary>
        /// Each read advances the counter, so the first ID is 1; calling CreateEntitySetId directly
        /// with an explicit id does not advance it.
        /// </summary>
        protected int NextID
        {
            get
            {
                mNextID++;
                return mNextID;
            }
        }

        protected DynamicCollision mDynamicCollision;

        public EntityFactory(DynamicCollision dc)
        {
            mDynamicCollision = dc;
        }

        public Entity CreateEntity(int type, int x, int y, bool active, GridLayer layer)
        {
            return CreateEntitySetId(type, NextID, x, y, active, layer);
        }

        public abstract Entity CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer);

        public abstract int[] GetEntitySet();
    }
}
