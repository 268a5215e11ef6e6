/*
 * Keeps a fixed pool of pickups, reuses inactive ones for new spawns and gives ammo or planks to
 * the player who comes close. The constructor fills the pool, Init deactivates every pickup and
 * attaches it to a layer, and Spawn activates the first free one. Update checks only a slice of
 * the pool on each call.
 */
using System.Collections.Generic;
using Jalromex.Entities;
using Jalromex.World;
using SdlDotNet.Graphics;
using SdlDotNet.Core;

namespace DoomCottage
{
    public class PickupManager
    {
        /// <summary>
        /// Static, so one pool is shared by all instances.
        /// </summary>
        static private List<Pickup> mPickups = new List<Pickup>(kNumPickups);
        const int kNumPickups = 128;
        int mSliceCounter = 0;
        int mSliceSize = 24;

        public PickupManager(DynamicCollision Objects)
        {
            for (int i = 0; i < kNumPickups; ++i)
            {
                EI_Dynamic init = new EI_Dynamic();
                init.mHeight = 1;
                init.mWidth = 1;
                Pickup p = new Pickup(100, i, init);
                p.CollidesWith = 0;
                p.CollisionFlags = 0;
                p.ObjectCollision = Objects;
                mPickups.Add(p);
            }
        }

        public void Init(GridLayer layer)
        {
            foreach (Pickup p in mPickups)
            {
                p.Active = false;
                p.Layer = layer;
            }
        }

        public void Spawn(Vector position, Vector velocity, PickupType type)
        {
            // First inactive pickup wins. If all 128 are active, the spawn request is dropped.
            foreach (Pickup pp in mPickups)
            {
                if (pp.Active == false)
                {
                    pp.Spawn(position, velocity, type);
                    return;
                }
            }
        }

        public void Update(float TimeInterval)
        {
            // Round-robin over 24 pickups per call, so the whole pool of 128 is covered once every
            // 5 to 6 calls. A pickup may therefore be collected a few updates after the player
            // reaches it.
            for (int i = 0; i < mSliceSize; ++i)
            {
                if (mPickups[mSliceCounter].Active == true)
                {
                    // The pickup radius is 8 units, measured with the vector's Length.
                    if ((mPickups[mSliceCounter].Position - DoomCottageGame.Player.Position).Length < 8.0f)
                    {
                        switch (mPickups[mSliceCounter].PickupType)
                        {
                            case PickupType.Shot:
                                {
                                    DoomCottageGame.Player.Ammo += 3;
                                    break;
                                }
                            // Any type other than Shot counts as planks.
                            default:
                                {
                                    DoomCottageGame.Player.Planks += 3;
                                    break;
                                }
                        }
                        mPickups[mSliceCounter].PickedUp();
                    }
                }
                mSliceCounter++;
                // Wraps back to the start of the pool, so index 128 becomes 0.
                if (mSliceCounter >= kNumPickups)
                {
                    mSliceCounter -= kNumPickups;
                }
            }
        }
    }
}
