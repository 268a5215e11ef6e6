/*
 * Holds a list of dynamic objects and answers collision questions about them. A per-frame pass
 * marks which active pairs overlap. The queries return the first active object, in list order,
 * whose flags match a mask and that contains a point or meets a rectangle. Adding an object gives
 * it a reference back to this collection, and removing it clears that reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using SdlDotNet.Core;

namespace Jalromex.Entities
{
    public class DynamicCollision
    {
        protected List<Dynamic> mObjects = new List<Dynamic>();

        public virtual void Clear()
        {
            mObjects.Clear();
        }

        public virtual void AddDynamic(Dynamic obj)
        {
            // Duplicates are not checked: adding the same object twice lists it twice, and
            // RemoveDynamic drops only one entry.
            obj.ObjectCollision = this;
            mObjects.Add(obj);
        }

        public virtual void RemoveDynamic(Dynamic obj)
        {
            obj.ObjectCollision = null;
            mObjects.Remove(obj);
        }

        public void RemoveAllDeactivatedOfType( int type )
        {
            // Iterates a copy because RemoveDynamic changes mObjects, and enumerating a List while
            // it changes throws.
            foreach( Dynamic obj in mObjects.ToArray() )
            {
                if ( obj.Type == type )
                {
                    if ( !obj.Active )
                    {
                        RemoveDynamic( obj );
                    }
                }
            }
        }

        public virtual void UpdateDynamicCollision(float TimeInterval)
        {
            // Tests each pair once. Two objects count only if each one's flags match the other's
            // CollidesWith. Every flag is cleared before the pairs are tested.
            foreach (Dynamic obj in mObjects)
            {
                obj.Intersecting = false;
            }
            // Stops one short of the end because the last object has no later partner; with fewer
            // than two objects no pair is tested and every flag stays false.
            for (int c1 = 0; c1 < mObjects.Count - 1; c1++)
            {
                Dynamic a = mObjects[c1];
                if (a.Active)
                {
                    for (int c2 = c1 + 1; c2 < mObjects.Count; c2++)
                    {
                        Dynamic b = mObjects[c2];
                        if (b.Active)
                        {
                            // Both directions must match. If a has flags 1 and CollidesWith 0, and
                            // b has flags 2 and CollidesWith 1, the first test passes (1 & 1) but
                            // the second fails (2 & 0), so they never pair.
                            if ((a.CollisionFlags & b.CollidesWith) !=0  && (b.CollisionFlags & a.CollidesWith) != 0)
                            {
                                if (a.Intersects(b))
                                {
                                    a.Intersecting = true;
                                    b.Intersecting = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the pair pass, only the other object's flags are tested against colType; the
        /// first hit in list order is returned, or null if there is none.
        /// </summary>
        public virtual Dynamic IsSolidRect(Rectangle rect, Dynamic objectToIgnore, CollisionFlags colType)
        {
            foreach (Dynamic obj in mObjects)
            {
                if (obj.Active && obj != objectToIgnore && (obj.CollisionFlags & colType) != 0 && obj.Intersects(rect))
                    return obj;
            }

            return null;
        }

        public virtual bool IsSolidPoint(Vector position, Dynamic objectToIgnore, CollisionFlags colType)
        {
            foreach (Dynamic obj in mObjects)
            {
                if (obj.Active && (obj.CollisionFlags & colType) != 0 && obj != objectToIgnore && obj.Intersects(position))
                    return true;
            }

            return false;
        }

        public bool IsSolidPoint(int x, int y, Dynamic objectToIgnore, CollisionFlags colType)
        {
            // Pixel coordinates become a vector with zero depth for the vector overload.
            Vector p = new Vector(x, y, 0);
            return IsSolidPoint(p, objectToIgnore, colType);
        }

        public Dynamic GetAtPoint(int x, int y, Dynamic objectToIgnore, CollisionFlags colType)
        {
            Vector p = new Vector(x, y, 0);
            return GetAtPoint(p, objectToIgnore, colType);
        }

        public virtual Dynamic GetAtPoint(Vector position, Dynamic objectToIgnore, CollisionFlags colType)
        {
            foreach (Dynamic obj in mObjects)
            {
                if (obj.Active && (obj.CollisionFlags & colType) != 0 && obj != objectToIgnore && obj.Intersects(position))
                    return obj;
            }

            return null;
        }

        /// <summary>
        /// Tests each pixel from ystart to yend inclusive and returns the first solid y, or yend if
        /// none is solid, so a result of yend can mean either. Example: ystart 10, yend 20, solid
        /// at 14 returns 14. If ystart exceeds yend, no pixel is tested.
        /// </summary>
        public int TestCollisionLineV(int x, int ystart, int yend, Dynamic objectToIgnore, CollisionFlags colType)
        {
            for (int i = ystart; i <= yend; i++)
            {
                if (IsSolidPoint(x, i, objectToIgnore, colType))
                    return i;
            }

            return yend;
        }

        /// <summary>
        /// Same scan along a row, from xstart to xend inclusive.
        /// </summary>
        public int TestCollisionLineH(int y, int xstart, int xend, Dynamic objectToIgnore, CollisionFlags colType)
        {
            for (int i = xstart; i <= xend; i++)
            {
                if (IsSolidPoint(i, y, objectToIgnore, colType))
                    return i;
            }

            return xend;
        }

        private void ForceDynamicsApart(Dynamic obj1, Dynamic obj2)
        {
            float area1 = obj1.Area;
            float area2 = obj1.Area;
            float area3 = obj2.Area;
            float area4 = obj2.Area;

            float pushAmount = 0.5f;
            Vector dir1 = obj1.Position - obj2.Position;
            // Positions closer than 0.01 give no usable direction, so nothing is pushed.
            if (dir1.Length > 0.01f)
            {
                dir1.Normalize();
                Vector push1 = dir1 * pushAmount;
                Vector push2 = dir1 * pushAmount;

                // Only one of the two objects receives a push, chosen by comparing Y.
                if (obj1.Y < obj2.Y)
                {
                    obj1.SetPush(push1);
                }
                else
                {
                    obj2.SetPush(push2);
                }
            }
        }
    }
}
