/*
 * Speeds up collision queries by splitting the world into a uniform grid of buckets and filing
 * each dynamic entity in every bucket its box overlaps. Point and rectangle queries then scan only
 * the buckets under the query instead of every entity. Bucket indices are clamped to the grid, so
 * anything outside the world is filed in, and looked up from, the edge buckets. AddDynamic and
 * RemoveDynamic keep the grid in step with the base list. UpdateBuckets rebuilds the grid from
 * scratch and must be called after entities move, since UpdateDynamicCollision does nothing.
 */
using System.Collections.Generic;
using System.Drawing;
using SdlDotNet.Core;

namespace DoomCottage
{
    class DynamicCollisionBucketSort : Jalromex.Entities.DynamicCollision
    {
        int mNumBucketsX;
        int mNumBucketsY;
        float mWorldWidth;
        float mWorldHeight;
        float mBucketWidth;
        float mBucketHeight;
        List<Jalromex.Entities.Dynamic>[,] mBuckets;
        Rectangle[,] mBucketRects;
        List<Jalromex.Entities.Dynamic> mRemovalList = new List<Jalromex.Entities.Dynamic>();

        /// <summary>
        /// Bucket size is world size over bucket count: a 640 by 480 world with 4 by 3 buckets
        /// gives 160 by 160 cells, and bucket (1,2) covers x 160 to 320 and y 320 to 480. The
        /// rectangles are truncated to whole units, while lookups divide by the float sizes.
        /// </summary>
        public DynamicCollisionBucketSort(int xBuckets, int yBuckets, float xWorldSize, float yWorldSize)
        {
            mNumBucketsX = xBuckets;
            mNumBucketsY = yBuckets;
            mWorldWidth = xWorldSize;
            mWorldHeight = yWorldSize;
            mBucketWidth = mWorldWidth / mNumBucketsX;
            mBucketHeight = mWorldHeight / mNumBucketsY;
            mBuckets = new List<Jalromex.Entities.Dynamic>[xBuckets, yBuckets];
            mBucketRects = new Rectangle[xBuckets, yBuckets];
            for (int x = 0; x < mNumBucketsX; ++x)
            {
                for (int y = 0; y < mNumBucketsY; ++y)
                {
                    mBuckets[x, y] = new List<Jalromex.Entities.Dynamic>();
                    mBucketRects[x, y] = new Rectangle();
                    mBucketRects[x, y].X = (int)(x * mBucketWidth);
                    mBucketRects[x, y].Y = (int)(y * mBucketHeight);
                    mBucketRects[x, y].Width = (int)mBucketWidth;
                    mBucketRects[x, y].Height = (int)mBucketHeight;
                }
            }
        }

        /// <summary>
        /// Refiles every entity in the base list by its current box; clearing first means an entity
        /// that moved no longer appears in its old buckets.
        /// </summary>
        public void UpdateBuckets()
        {
            // put objects in buckets

            // first clear all buckets.
            for (int x = 0; x < mNumBucketsX; ++x)
            {
                for (int y = 0; y < mNumBucketsY; ++y)
                {
                    mBuckets[x, y].Clear();
                }
            }

            // add objects back in
            foreach (var d in mObjects)
            {
                Rectangle box = d.Box();

                int l, r, t, b;

                l = (int)(box.X / mBucketWidth);
                if ( l < 0 ) l = 0;
                if (l >= mNumBucketsX) l = mNumBucketsX - 1;
                // Right and Bottom are exclusive edges. With 160-wide buckets, a box at X 150 with
                // width 20 spans columns 0 and 1, and one at X 140 with width 20 ends exactly at
                // 160 yet is still filed in column 1.
                r = (int)(box.Right / mBucketWidth);
                if (r < 0) r = 0;
                if (r >= mNumBucketsX) r = mNumBucketsX - 1;
                t = (int)(box.Y / mBucketHeight);
                if (t < 0) t = 0;
                if (t >= mNumBucketsY) t = mNumBucketsY - 1;
                b = (int)(box.Bottom / mBucketHeight);
                if (b < 0) b = 0;
                if (b >= mNumBucketsY) b = mNumBucketsY - 1;

                for (int x = l; x <= r; ++x)
                {
                    for (int y = t; y <= b; ++y)
                    {
                        mBuckets[x, y].Add(d);
                    }
                }
            }

            
        }

        /// <summary>
        /// Returns the first entity, in bucket insertion order, that is active, shares a bit with
        /// colType, is not objectToIgnore and contains the point. A point outside the world is
        /// clamped to an edge bucket and still has to pass Intersects.
        /// </summary>
        public override Jalromex.Entities.Dynamic GetAtPoint(Vector position, Jalromex.Entities.Dynamic objectToIgnore, Jalromex.Entities.CollisionFlags colType)
        {
            int x = (int)(position.X / mBucketWidth);
            if (x < 0) x = 0;
            if (x >= mNumBucketsX) x = mNumBucketsX - 1;
            int y = (int)(position.Y / mBucketHeight);
            if (y < 0) y = 0;
            if (y >= mNumBucketsY) y = mNumBucketsY - 1;
            
            foreach( Jalromex.Entities.Dynamic d in mBuckets[x,y] )
            {
                if ( d.Active &&
                     ((d.CollisionFlags & colType) != 0) &&
                     d != objectToIgnore &&
                     d.Intersects(position))
                {
                    return d;
                }
	        }
            return null;
        }

        public override bool IsSolidPoint(Vector position, Jalromex.Entities.Dynamic objectToIgnore, Jalromex.Entities.CollisionFlags colType)
        {
            return GetAtPoint(position, objectToIgnore, colType) != null;
        }

        /// <summary>
        /// Returns the first matching entity rather than a flag. An entity spanning several buckets
        /// may be tested more than once, which only repeats the check; null means no active entity
        /// with a shared flag bit overlaps the box.
        /// </summary>
        public override Jalromex.Entities.Dynamic IsSolidRect(Rectangle box, Jalromex.Entities.Dynamic objectToIgnore, Jalromex.Entities.CollisionFlags colType)
        {
            int left, right, top, bot;

            left = (int)(box.X / mBucketWidth);
            if (left < 0) left = 0;
            if (left >= mNumBucketsX) left = mNumBucketsX - 1;
            right = (int)(box.Right / mBucketWidth);
            if (right < 0) right = 0;
            if (right >= mNumBucketsX) right = mNumBucketsX - 1;
            top = (int)(box.Y / mBucketHeight);
            if (top < 0) top = 0;
            if (top >= mNumBucketsY) top = mNumBucketsY - 1;
            bot = (int)(box.Bottom / mBucketHeight);
            if (bot < 0) bot = 0;
            if (bot >= mNumBucketsY) bot = mNumBucketsY - 1;


            for (int x = left; x <= right; ++x)
            {
                for (int y = top; y <= bot; ++y)
                {
                    foreach (Jalromex.Entities.Dynamic d in mBuckets[x, y])
                    {
                        if (d.Active &&
                             ((d.CollisionFlags & colType) != 0) &&
                             d != objectToIgnore &&
                             d.Intersects(box))
                        {
                            return d;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Empties the grid as well as the base list, so no bucket keeps a reference to a removed
        /// entity.
        /// </summary>
        public override void Clear()
        {
            for (int x = 0; x < mNumBucketsX; ++x)
            {
                for (int y = 0; y < mNumBucketsY; ++y)
                {
                    mBuckets[x, y].Clear();
                }
            }
            base.Clear();
        }

        /// <summary>
        /// Filed by the box at the moment of adding; if the entity later moves, its buckets are
        /// only corrected by UpdateBuckets.
        /// </summary>
        public override void AddDynamic(Jalromex.Entities.Dynamic entity)
        {
            Rectangle box = entity.Box();

            int l, r, t, b;
            l = (int)(box.X / mBucketWidth);
            if (l < 0) l = 0;
            if (l >= mNumBucketsX) l = mNumBucketsX - 1;
            r = (int)(box.Right / mBucketWidth);
            if (r < 0) r = 0;
            if (r >= mNumBucketsX) r = mNumBucketsX - 1;
            t = (int)(box.Y / mBucketHeight);
            if (t < 0) t = 0;
            if (t >= mNumBucketsY) t = mNumBucketsY - 1;
            b = (int)(box.Bottom / mBucketHeight);
            if (b < 0) b = 0;
            if (b >= mNumBucketsY) b = mNumBucketsY - 1;

            for (int x = l; x <= r; ++x)
            {
                for (int y = t; y <= b; ++y)
                {
                    mBuckets[x, y].Add(entity);
                }
            }

            base.AddDynamic(entity);
        }

        /// <summary>
        /// Searches only the buckets under the entity's current box, so it must be called while
        /// that box still matches where the entity was filed, or be followed by UpdateBuckets.
        /// </summary>
        public override void RemoveDynamic(Jalromex.Entities.Dynamic entity)
        {
            Rectangle box = entity.Box();
            int l, r, t, b;

            l = (int)(box.X / mBucketWidth);
            if (l < 0) l = 0;
            if (l >= mNumBucketsX) l = mNumBucketsX - 1;
            r = (int)(box.Right / mBucketWidth);
            if (r < 0) r = 0;
            if (r >= mNumBucketsX) r = mNumBucketsX - 1;
            t = (int)(box.Y / mBucketHeight);
            if (t < 0) t = 0;
            if (t >= mNumBucketsY) t = mNumBucketsY - 1;
            b = (int)(box.Bottom / mBucketHeight);
            if (b < 0) b = 0;
            if (b >= mNumBucketsY) b = mNumBucketsY - 1;

            for (int x = l; x <= r; ++x)
            {
                for (int y = t; y <= b; ++y)
                {
                    mBuckets[x, y].Remove(entity);
                }
            }

            base.RemoveDynamic(entity);
        }

        public override void UpdateDynamicCollision(float TimeInterval)
        {
        }
    }
}
