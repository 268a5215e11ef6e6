/*
 * Keeps a static pool of 128 one-unit hit effects that collide only with tiles; each is created
 * with the shared collision structure. Init deactivates the effects and adds them to a level
 * layer. The static creators, types 0 to 3, reuse the first inactive effect.
 */
using System.Collections.Generic;
using Jalromex.Entities;
using Jalromex.Animationery;
using Jalromex.World;
using SdlDotNet.Core;

namespace DoomCottage
{
    class HitEffectManager
    {
        /// <summary>
        /// Sizing the list with the const declared below is allowed because consts need no
        /// initialisation order.
        /// </summary>
        static List<HitEffect> mHitEffects = new List<HitEffect>(mNumEffects);
        const int mNumEffects = 128;

        public HitEffectManager( DynamicCollision Objects )
        {
            for (int i = 0; i < mNumEffects; i++) 
            {
                EI_Dynamic initZB = new EI_Dynamic();
                initZB.mHeight = 1;
                initZB.mWidth = 1;
                HitEffect e = new HitEffect(100, i, initZB);
                e.CollidesWith = CollisionFlags.Tile;
                e.ObjectCollision = Objects;
                mHitEffects.Add(e);
            }
        }

        
        #region StaticCreationMethods

        public static bool SmallExplosion(SdlDotNet.Core.Vector position, SdlDotNet.Core.Vector velocity)
        {
            int hitType = 0;
            return DoHitEffect(ref position, ref velocity, hitType);
        }

        public static bool SmokePuff(SdlDotNet.Core.Vector position, SdlDotNet.Core.Vector velocity)
        {
            int hitType = 1;
            return DoHitEffect(ref position, ref velocity, hitType);
        }

        public static bool BloodPuff(SdlDotNet.Core.Vector position, SdlDotNet.Core.Vector velocity)
        {
            int hitType = 2;
            return DoHitEffect(ref position, ref velocity, hitType);
        }

        public static bool BloodDrip(SdlDotNet.Core.Vector position, SdlDotNet.Core.Vector velocity)
        {
            int hitType = 3;
            return DoHitEffect(ref position, ref velocity, hitType);
        }

        /// <summary>
        /// Scans in list order and starts the first inactive effect; a playing effect is never
        /// taken over, so with all of them active the request is dropped and false is returned.
        /// </summary>
        private static bool DoHitEffect(ref SdlDotNet.Core.Vector position, ref SdlDotNet.Core.Vector velocity, int type)
        {
            foreach (HitEffect effect in mHitEffects)
            {
                if (!effect.Active)
                {
                    effect.Go(position, velocity, type);
                    return true;
                }
            }
            return false;
        }
        #endregion // StaticCreationMethods

        /// <summary>
        /// Runs on each level load; each effect gets its layer set and is added to it, inactive
        /// until a creator starts it.
        /// </summary>
        public void Init( GridLayer layer )
        {
            foreach (HitEffect e in mHitEffects)
            {
                e.Active = false;
                e.Layer = layer;
                layer.AddEntity( e );
            }
        }

        public void Update( float TimeInterval )
        {
        }
    }
}
