using System.Collections.Generic;
using SdlDotNet.Core;

namespace DoomCottage
{
    /// <summary>
    /// The things the cursor can point at: the level's selectable scenery.
    /// </summary>
    static class SelectionManager
    {
        static List<DoomCottageEntity> mSelectables = new List<DoomCottageEntity>();

        public static List<DoomCottageEntity> Selectables
        {
            get { return mSelectables; }
        }

        public static void Reset()
        {
            mSelectables.Clear();
        }

        /// <summary>
        /// The active selectable whose centre is nearest to position, within radius; null when
        /// none is.
        /// </summary>
        public static DoomCottageEntity GetNearestSelectable(Vector position, int radius)
        {
            DoomCottageEntity nearest = null;
            float nearestDistance = radius;

            foreach (DoomCottageEntity e in mSelectables)
            {
                if (e.Active)
                {
                    float distance = (e.GetCentreV() - position).Length;
                    if (distance <= nearestDistance)
                    {
                        nearest = e;
                        nearestDistance = distance;
                    }
                }
            }

            return nearest;
        }
    }
}
