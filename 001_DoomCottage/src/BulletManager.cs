/*
 * Keeps a fixed pool of 32 bullets, each one unit square, in a static list that every instance
 * shares, so the static Fire can reach them without holding an instance. The constructor builds
 * the bullets to collide with entities in the given object set and appends them to the list. Init
 * then deactivates each bullet and registers it with a layer, and Fire reuses the first inactive
 * one.
 */
using System.Collections.Generic;
using Jalromex.Entities;
using Jalromex.World;
using SdlDotNet.Graphics;
using Jalromex.Drawing;
using Jalromex;
using SdlDotNet.Core;

namespace DoomCottage
{
    class BulletManager
    {
        static List<Bullet> mBullets = new List<Bullet>(32);

        public BulletManager(DynamicCollision Objects)
        {
            // Each construction appends another 32 bullets to the same static list.
            for (int a = 0; a < 32; a++)
            {
                EI_Dynamic info = new EI_Dynamic();
                info.mHeight = 1;
                info.mWidth = 1;

                Bullet b = new Bullet(100, a, info);
                b.CollidesWith = CollisionFlags.Entities;
                b.ObjectCollision = Objects;
                mBullets.Add(b);
            }
        }

        /// <summary>
        /// Scans in list order and activates the first inactive bullet at the given position and
        /// velocity. When every bullet is active, it returns false and fires nothing.
        /// </summary>
        public static bool Fire(Vector position, Vector velocity)
        {
            foreach (Bullet blah in mBullets)
            {
                if (!blah.Active)
                {
                    blah.Active = true;
                    blah.Position = position;
                    blah.Velocity = velocity;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each call adds every pooled bullet to the given layer, so the pool starts hidden until
        /// Fire activates a bullet.
        /// </summary>
        public void Init(GridLayer layer)
        {
            foreach (Bullet blah in mBullets)
            {
                blah.Active = false;
                blah.Layer = layer;
                layer.AddEntity(blah);
            }
        }

        public void Update(float TimeInterval)
        {

        }
    }
}
