/*
 * A short-lived visual effect entity. Go picks one of four shared animations by type, places the
 * effect and activates it. Update then advances that animation at a randomly varying speed and
 * moves the effect by its velocity each frame. Types 0 to 2 deactivate when their animation
 * finishes, while type 3 falls under gravity and, on reaching the ground, deactivates and may
 * change the tile beneath it. Draw raises the sprite by its height Z scaled by zoom, and collision
 * updates are skipped.
 */
using SdlDotNet.Graphics;
using SdlDotNet.Core;
using SdlDotNet.Graphics.Sprites;
using System.Drawing;
using Jalromex.Entities;
using Jalromex.World;
using Jalromex.Core;
using Jalromex.Animationery;

namespace DoomCottage
{
    class HitEffect : DoomCottageEntity
    {
        bool mFlipX;
        int mType;
        Animation mAnim = new Animation();
        /// <summary>
        /// Shared by every instance and loaded once by the first constructor, so Go relies on at
        /// least one HitEffect having been constructed.
        /// </summary>
        static Animation[] mRefAnims;

        public HitEffect(int type, int id, EI_Dynamic initData)
            : base(type, id, initData)
        {
            if (mRefAnims == null)
            {
                int numEffects = 4;
                mRefAnims = new Animation[numEffects];
                for (int i = 0; i != numEffects; i++)
                    mRefAnims[i] = new Animation();

                mRefAnims[0].Load("resources/animations/explosion-small");
                mRefAnims[1].Load("resources/animations/smoke-puff");
                mRefAnims[2].Load("resources/animations/blood-explode");
                mRefAnims[3].Load("resources/animations/blood-fall");
            }
        }

        public void Go(Vector position, Vector velocity, int type)
        {
            // Out-of-range types are clamped, e.g. -1 becomes 0 and 7 becomes 3, so the array
            // index stays valid.
            if (type < 0)
                type = 0;

            if (type >= mRefAnims.Length)
                type = mRefAnims.Length - 1;

            mType = type;

            // Takes the reference animation for this type, then restarts it from its first frame
            // and plays it.
            mAnim.CopyFrom(mRefAnims[type]);
            mAnim.Reset();
            mAnim.Play();

            mPosition = position;
            mVelocity = velocity;

            this.Active = true;

            // Mirrors the sprite horizontally about half the time so repeated effects vary.
            mFlipX = Program.Rand.NextDouble() > 0.5;
        }

        public override void Update(float TimeInterval)
        {
            base.Update(TimeInterval);

            // Elapsed milliseconds are scaled by a random factor between 0.2 and 1.7 each frame,
            // so playback speed jitters; e.g. a 0.016 s frame with factor 1.0 advances 16 ms.
            mAnim.Update((int)(TimeInterval * 1000 * ((float)(Program.Rand.NextDouble() * 1.5) + 0.2f)));

            switch (mType)
            {
                case 0:
                case 1:
                case 2:
                    {
                        if (mAnim.IsFinished())
                        {
                            this.Active = false;
                        }
                    }
                    break;

                case 3:
                    {
                        // Gravity lowers the vertical velocity by 120 units per second, every
                        // second.
                        mVelocity.Z -= 120 * TimeInterval;

                        if (mPosition.Z < 0)
                        {
                            this.Active = false;

                            // Raises the tile index by 2, then undoes it when the new index modulo
                            // 64 is below 31. For example, 40 becomes 42 and stays, while 10
                            // becomes 12 and goes back to 10.
                            Layer.GetTileAtWorld(X, Y).mIndex += 2;
                            if ((Layer.GetTileAtWorld(X, Y).mIndex % 64) < 31)
                            {
                                Layer.GetTileAtWorld(X, Y).mIndex -= 2;
                            }

                        }
                    }
                    break;
            }



            // Movement runs after the type checks, so a falling effect still moves on the frame it
            // deactivates.
            mPosition += mVelocity * TimeInterval;
        }

        public override void Draw(int screenX, int screenY, float zoom, System.Drawing.Color color)
        {
            mAnim.DrawScaledBatcher(screenX, screenY - (int)(mPosition.Z * zoom), mAnim.CurrentFrame, null, zoom, mFlipX, false, color);
        }

        public override void UpdateCollision(GridLayer Layer, float TimeInterval)
        {
            return;
        }

    }
}
