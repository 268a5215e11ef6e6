/*
 * Pools a fixed set of zombies and spreads their separation work over several frames. NewZombie
 * takes an inactive pooled zombie, resets and places it, and registers it with the active list and
 * the collision system, and ZombieDied reverses that. Reset must run first: it gives every zombie
 * its layer and collision and stores the collision that NewZombie and ZombieDied use. Update tunes
 * how many zombies it handles per frame from the frame rate, then walks the active list
 * round-robin. Each handled zombie is pushed away from the player, from other zombies and from
 * overlapping active furniture.
 */
using System;
using System.Collections.Generic;

namespace DoomCottage
{
    public class ZombieManager
    {
        /// <summary>
        /// Number of active zombies processed per Update, kept between 10 and 100 by the frame-rate
        /// tuning.
        /// </summary>
        public int mSliceSize;
        public const int cNumTotalZombies = 500;
        List<Zombie> mZombies;
        /// <summary>
        /// Changes made through AddDeferred and RemoveDeferred are applied when Update calls
        /// ProcessDeferred.
        /// </summary>
        public Jalromex.Core.DeferredList<Zombie> mActiveZombies;
        private Jalromex.Entities.DynamicCollision mObjects;
        private int mFrameCounter;
        /// <summary>
        /// Round-robin cursor into mActiveZombies that carries over between frames.
        /// </summary>
        private int mZombieCounter;

        public int NumActives
        {
            get
            {
                return this.mActiveZombies.Count; 
            }
        }

        public ZombieManager()
        {
            mZombies = new List<Zombie>();
            mActiveZombies = new Jalromex.Core.DeferredList<Zombie>();
            mSliceSize = 10;

            // Every zombie is built here and none are made later, so at most cNumTotalZombies can
            // be active.
            for (int i = 0; i < cNumTotalZombies; i++)
            {
                Jalromex.Entities.EI_Dynamic initData = new Jalromex.Entities.EI_Dynamic();
                initData.mHeight = initData.mWidth = 5;
                Zombie Z = new Zombie(100, 0, initData);
                mZombies.Add(Z);
            }
        }

        public void Reset(Jalromex.World.GridLayer layer, Jalromex.Entities.DynamicCollision collision)
        {
            mZombieCounter = 0;
            mActiveZombies.Clear();
            mObjects = collision;
            // Every pooled zombie is added to the layer and starts inactive.
            foreach (Zombie z in mZombies)
            {
                z.Layer = layer;
                layer.AddEntityDeferred(z);
                z.ObjectCollision = collision;
                z.Active = false;
            }
        }

        public Zombie GetAZombie()
        {
            foreach (Zombie z in mZombies)
            {
                // Linear scan that returns the first inactive zombie, or null once every zombie is
                // active.
                if (z.Active == false)
                {
                    return z;
                }
            }

            return null;
        }

        public Zombie NewZombie(System.Drawing.Point position)
        {
            Zombie Z = GetAZombie();

            if (Z != null)
            {
                Z.Reset();
                Z.X = position.X;
                Z.Y = position.Y;
                Z.Active = true;
                // Runs after the position is set and the zombie is active, so its first decision
                // sees where it was placed.
                Z.MakeDecision();
                // Joins the active list only at the next ProcessDeferred, so it is first processed
                // on the following Update.
                mActiveZombies.AddDeferred(Z);
                mObjects.AddDynamic(Z);
                return Z;
            }

            return null;
        }

        public void ZombieDied(Zombie zombie)
        {
            mObjects.RemoveDynamic(zombie);
            mActiveZombies.RemoveDeferred(zombie);
            zombie.Active = false;
        }

        public void Update(float TimeInterval)
        {
            mFrameCounter++;
            
            // Every fourth frame the slice shrinks by 1 below 50 fps and grows by 1 above 59 fps;
            // e.g. a 0.025 s frame is 40 fps and shrinks it. Growth is capped at 100 and at the
            // active count, but never below 10.
            if (mFrameCounter >= 4)
            {
                mFrameCounter = 0;

                if (TimeInterval > 0)
                {
                    int cfps = (int)(1 / TimeInterval);
                    if (cfps < 50)
                    {
                        mSliceSize--;

                        if (mSliceSize < 10)
                            mSliceSize = 10;
                    }
                    if (cfps > 59)
                    {
                        mSliceSize++;

                        if (mSliceSize > 100)
                            mSliceSize = 100;

                        if (mSliceSize > NumActives)
                            mSliceSize = NumActives;

                        if (mSliceSize < 10)
                            mSliceSize = 10;
                    }
                }   
            }

            // Applies queued additions and removals before indexing, so the list does not change
            // during the loop.
            this.mActiveZombies.ProcessDeferred();

            if (true)
            {
                for (int chunk = 0; chunk < mSliceSize; chunk++)
                {
                    if (this.mActiveZombies.Count > 0)
                    {
                        // Wraps the cursor when the list has shrunk or the end was reached.
                        if (mZombieCounter >= this.mActiveZombies.Count)
                            mZombieCounter = 0;
                        
                        int c1 = mZombieCounter;
                        Zombie z1 = this.mActiveZombies[c1];

                        // Inactive entries are skipped, but the cursor still advances past them.
                        if (z1.Active == true)
                        {
                            z1.TestVisibility();

                            ForceApartZombiePlayer(z1);

                            // Each processed zombie is checked against every other active zombie,
                            // so one slice costs about slice size times active count checks.
                            for (int c2 = 0; c2 < mActiveZombies.Count; c2++)
                            {
                                if (c2 != c1)
                                {
                                    Zombie z2 = mActiveZombies[c2];

                                    if (z2.Active == true)
                                    {
                                        ForceZombiesApart2(z1, z2);
                                    }
                                }
                            }


                            foreach (Scenery f in SceneryManager.Furniture)
                            {
                                if (f.Active == true)
                                {
                                    // Overlapping furniture pushes the zombie along the unit
                                    // vector from the furniture centre; a zero-length offset is
                                    // skipped so Normalize is never given it.
                                    if (f.Box().IntersectsWith(z1.Box()))
                                    {
                                        SdlDotNet.Core.Vector v = z1.Position - f.GetCentreV();
                                        float len = v.Length;
                                        if (len > 0.0001)
                                        {
                                            v.Normalize();
                                            z1.ApplyPush(v);
                                        }
                                    }

                                }
                            }
                        }

                        mZombieCounter++;
                    }
                }
            }
        }


        /// <summary>
        /// Pushes two overlapping zombies in opposite directions along their offset scaled to unit
        /// length; coincident zombies are pushed apart along X by 2.
        /// </summary>
        static void ForceZombiesApart1(Zombie z1, Zombie z2)
        {
            if (z1.Box().IntersectsWith(z2.Box()))
            {
                SdlDotNet.Core.Vector v = z1.Position - z2.Position;
                v.Z = 0;
                if (v.Length > 0)
                {
                    v *= (1f / v.Length);

                    if (v.Length > 4)
                    {
                        v.Normalize();
                        v *= 4;
                    }

                    z1.ApplyPush(v);
                    z2.ApplyPush(v * -1.0f);
                }
                else
                {
                    v.X = 2;
                    z1.ApplyPush(v);
                    z2.ApplyPush(v * -1.0f);
                }
            }
        }

        /// <summary>
        /// Within 15 units, pushes two zombies apart with strength 15 divided by distance, capped
        /// at 2; e.g. distance 10 gives 1.5 and distance 5 gives 2. Under distance 1, X is set to 1
        /// instead. A zombie that is moving gets no push.
        /// </summary>
        static void ForceZombiesApart2(Zombie z1, Zombie z2)
        {
            SdlDotNet.Core.Vector v = z1.Position - z2.Position;
            v.Z = 0;
            float len = v.Length;

            if (len < 15)
            {
                if (len > 1)
                {
                    v.Normalize();

                    len = 15 / len;

                    if (len > 2)
                    {
                        len = 2;
                    }

                    v *= len;

                    if (!z1.IsMoving())
                        z1.ApplyPush(v);

                    if (!z2.IsMoving())
                        z2.ApplyPush(v * -1.0f);   

                }
                else
                {
                    v.X = 1;

                    if (!z1.IsMoving())
                        z1.ApplyPush(v);

                    if (!z2.IsMoving())
                        z2.ApplyPush(v * -1.0f);
                } 
                 
            }
        }

        /// <summary>
        /// Applies the same rule with a 16-unit radius but pushes only the zombie, e.g. 8 units
        /// away gives strength 2 and 12 away about 1.33.
        /// </summary>
        static void ForceApartZombiePlayer(Zombie z1)
        {
            Player p1 = DoomCottageGame.Player;
            SdlDotNet.Core.Vector v = z1.Position - p1.Position;
            float DIST = 16;
            v.Z = 0;
            float len = v.Length;

            if (len < DIST)
            {
                if (len > 1)
                {
                    v.Normalize();

                    len = DIST / len;

                    if (len > 2)
                    {
                        len = 2;
                    }

                    v *= len;

                    z1.ApplyPush(v);

                }
                else
                {
                    v.X = 1;

                    z1.ApplyPush(v);                    
                }
            }

        }
    }
}
