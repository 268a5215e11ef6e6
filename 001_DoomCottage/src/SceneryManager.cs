/*
 * Keeps the global lists of placed scenery that the entity factory fills, plus a fixed pool of
 * reusable furniture objects. The constructor records the collision object and builds 30 inactive
 * pool pieces. NewFurniture hands out free pieces, and Reset empties the lists and frees the pool.
 * Update fades horizontal scenery near the player a few pieces per call, and the portal methods
 * use the Portals list. All state is static, so every instance shares it.
 */
using System;
using System.Collections.Generic;
using Jalromex;
using Jalromex.Entities;
using Jalromex.Animationery;
using Tao.OpenGl;
using SdlDotNet.Core;



namespace DoomCottage
{
    class SceneryManager
    {
        /// <summary>
        /// Pool pieces are reused by toggling Active rather than being created for each placement.
        /// </summary>
        private static List<Scenery> mFurniturePool = new List<Scenery>();
        /// <summary>
        /// Set by the constructor and read by GetNearestVisiblePortal, so that method needs a
        /// SceneryManager to have been built first.
        /// </summary>
        private static DynamicCollision Objects = null;
        public static List<Scenery> FurniturePool
        {
            get { return SceneryManager.mFurniturePool; }
        }

        private static List<Scenery> mDoors = new List<Scenery>();

        public static List<Scenery> Doors
        {
            get { return SceneryManager.mDoors; }
        }

        private static List<Scenery> mPortals = new List<Scenery>();

        public static List<Scenery> Portals
        {
            get { return SceneryManager.mPortals; }
        }
 
        private static List<Scenery> mScenery = new List<Scenery>();

        public static List<Scenery> Scenery
        {
            get { return SceneryManager.mScenery; }
        }

        private static List<Scenery> mFurniture = new List<Scenery>();

        public static List<Scenery> Furniture
        {
            get { return SceneryManager.mFurniture; }
        }

        private static List<Scenery> mStatic = new List<Scenery>();

        public static List<Scenery> Static
        {
            get { return SceneryManager.mStatic; }
        }

        public SceneryManager(DynamicCollision objects)
        {
            // Each pool piece starts as the crate at SceneryTypes[19] with type and id 0;
            // NewFurniture overwrites these with the real descriptor when the piece is handed out.
            Objects = objects;
            // populate the (constant sized) furniture pool
            for (int i = 0; i < 30; ++i)
            {
                EI_Scenery data = new EI_Scenery();
                data.Ammo = DoomCottageEF.SceneryTypes[19].mAmmo;
                data.AnimFilename = DoomCottageEF.SceneryTypes[19].mFilename;
                data.Health = DoomCottageEF.SceneryTypes[19].mHealth;
                data.mHeight = DoomCottageEF.SceneryTypes[19].mHeight;
                data.mWidth = DoomCottageEF.SceneryTypes[19].mWidth;
                data.Static = DoomCottageEF.SceneryTypes[19].mStatic;
                data.ZHeight = DoomCottageEF.SceneryTypes[19].mZHeight;
                data.Horizontal = DoomCottageEF.SceneryTypes[19].mHorizontal;
                data.Name = DoomCottageEF.SceneryTypes[19].mName;
                data.FadeOut = DoomCottageEF.SceneryTypes[19].mFadeOut;
                data.Destructible = DoomCottageEF.SceneryTypes[19].mDestructible;
                data.Portal = DoomCottageEF.SceneryTypes[19].mPortal;
                Scenery furn = new Scenery(0, 0, data);
                furn.Active = false;
                mFurniturePool.Add(furn);
            }
        }

        // reset the scenery managers to a fresh-start state (even the furniture pool)
        public void Reset()
        {
            // Only the lists are emptied; pool pieces keep their objects and are just made
            // inactive so NewFurniture can reuse them.
            mPortals.Clear();
            mDoors.Clear();
            mScenery.Clear();
            mFurniture.Clear();
            mStatic.Clear();

            foreach (Scenery s in mFurniturePool)
            {
                s.Active = false;
            }
        }

        public static Scenery NewFurniture(int type, int id, EI_Scenery initData)
        {
            // Scans the pool in order and reuses the first free piece; with all 30 active or
            // carried it returns null, which the factory treats as no entity.
            foreach (Scenery s in mFurniturePool)
            {
                // The carried piece is inactive too, but it stays the player's.
                if (!s.Active && (DoomCottageGame.Player == null || s != DoomCottageGame.Player.CarriedScenery))
                {
                    s.Active = true;
                    s.Type = type;
                    s.ID = id;
                    s.ApplyInitData(initData);
                    return s;
                }
            }
            return null;
        }


        private static int mSceneryAlphaUpdateCounter = 0;

        /// <summary>
        /// Fading work is spread over frames: a tenth of the scenery, at least one piece, is
        /// visited per call. With 45 pieces that is 4 per call, so a full sweep takes 12 calls. The
        /// player must be set whenever the list is not empty.
        /// </summary>
        public static void Update(float TimeInterval)
        {
            // gradually alpha in/ out things to make infornt doors smoother and less jarring
            int count = mScenery.Count / 10;

            if (count == 0 && mScenery.Count > 0)
            {
                count = 1;
            }

            for (int i = 0; i < count; ++i)
            {
                // The index wraps here rather than after incrementing, so it stays valid if the
                // list has shrunk. An empty list runs no pass at all.
                if (mSceneryAlphaUpdateCounter >= mScenery.Count)
                {
                    mSceneryAlphaUpdateCounter = 0;
                }
                // Only horizontal pieces fade; vertical ones keep whatever alpha they already
                // have.
                if (mScenery[mSceneryAlphaUpdateCounter].Horizontal)
                {
                    
                    // A piece fades only when the player has a smaller Y than it and is within 100
                    // units of its centre. Alpha is 24 + dist × 2.3, so dist 0 gives 24, 50 gives
                    // 139 and 99 gives 251; otherwise the piece is fully opaque at 255.
                    if (DoomCottageGame.Player.Position.Y < mScenery[mSceneryAlphaUpdateCounter].Position.Y)
                    {
                        float dist = 0;
                        Vector delta = DoomCottageGame.Player.Position - mScenery[mSceneryAlphaUpdateCounter].GetCentreV();
                        dist = delta.Length;
                        if (dist < 100)
                        {
                            byte alpha = (byte)(24 + dist * 2.3);
                            mScenery[mSceneryAlphaUpdateCounter].Alpha = alpha;
                        }
                        else
                        {
                            mScenery[mSceneryAlphaUpdateCounter].Alpha = 255;
                        }
                    }
                    else
                    {
                        mScenery[mSceneryAlphaUpdateCounter].Alpha = 255;
                    }
                }
                ++mSceneryAlphaUpdateCounter;
            }
        }

        /// <summary>
        /// Considers only portals for which TestCollision reports no solid hit along the line from
        /// position to the portal's nearest access point. Among those it returns the one with the
        /// shortest line; the first portal wins ties, and null means none qualifies.
        /// </summary>
        public static Scenery GetNearestVisiblePortal(Vector position)
        {
            Scenery bestPortal = null;
            float bestDNearest = 0.0f;
            foreach (Scenery d in mPortals)
            {
                Vector d2 = d.GetNearestAccessPointTo(position) - position;
                Vector col;

                if (!DoomCottageEntity.TestCollision(Objects, d, ref position, ref d2, out col, CollisionFlags.COL_SOLID))
                {
                    if (bestPortal == null)
                    {
                        bestPortal = d;
                        bestDNearest = d2.Length;
                    }
                    else
                    {
                        float f = d2.Length;
                        if (f < bestDNearest)
                        {
                            bestDNearest = f;
                            bestPortal = d;
                        }
                    }
                }
            }
            return bestPortal;
        }

        /// <summary>
        /// Run after the factory has registered the level's portals, since each portal then builds
        /// its own visible list.
        /// </summary>
        public static void PostLoad()
        {
            foreach (Scenery d in mPortals)
            {
                d.FillVisiblePortalsList();
            }
        }

    }
}
