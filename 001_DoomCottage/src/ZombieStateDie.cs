/*
 * Death state for a zombie. On entry it stops the zombie and plays a death animation chosen from
 * its facing. Each update then sprays blood in random bursts and, once the animation ends, counts
 * down before telling the zombie it has finished dying.
 */
using Jalromex;
using Jalromex.Entities;
using SdlDotNet.Core;
using SdlDotNet.Graphics;

namespace DoomCottage
{
    class ZombieStateDie : ZombieState
    {
        float mTimer;
        int mNumGoutsLeft;
        float mGoutTimer;

        public ZombieStateDie(Zombie zombie, string name) : base(zombie, name)
        {
            zombie.AddAnim("die-d");
            zombie.AddAnim("die-dr");
            zombie.AddAnim("die-r");
            zombie.AddAnim("die-ur");
            zombie.AddAnim("die-u");
        }

        public override void onEnter()
        {
            // Only Facing.Y picks the animation, from down to up; for example, Facing.Y 0.5 plays
            // die-dr and -0.5 plays die-ur.
            if (zombie.Facing.Y > .92)
                zombie.PlayAnim("die-d");
            else if (zombie.Facing.Y > .38)
                zombie.PlayAnim("die-dr");
            else if (zombie.Facing.Y > -.38)
                zombie.PlayAnim("die-r");
            else if (zombie.Facing.Y > -.92)
                zombie.PlayAnim("die-ur");
            else
                zombie.PlayAnim("die-u");

            zombie.Velocity *= 0.0f;
            base.onEnter();
            mTimer = 15.0f;


            mNumGoutsLeft = 64;
            ResetGoutTimer();
        }

        private void ResetGoutTimer()
        {
            mGoutTimer = (float)(Program.Rand.NextDouble() * 0.2);
        }

        public override string Update(float TimeInterval)
        {
            // After the animation finishes, the zombie moves to the pre-draw pass and mTimer
            // counts down from 15 time units before FinishedDying is called.
            if (zombie.CurrentAnimation.IsFinished())
            {
                zombie.SetDrawInPreDraw();

                mTimer -= TimeInterval;

                if (mTimer < 0.0f)
                {
                    zombie.FinishedDying();
                }
            }
            // mNumGoutsLeft drops on every update, not only when blood fires, so the 64 limits the
            // updates during which gouts can happen rather than the number of gouts.
            if (mNumGoutsLeft > 0)
            {
                mGoutTimer -= TimeInterval;

                if (mGoutTimer < 0.0f)
                {
                    ResetGoutTimer();

                    // Shoot out globular gobbets of gore
                    Vector bloodVel = new Vector();

                    Vector pos = zombie.Position;

                    // change the blood source depending on the dir we're facing
                    pos.X += (float)(zombie.CurrentAnimation.GetCurrentFrame().movement.X * (zombie.Facing.X < 0.0f ? -1 : 1));

                    pos.Y += (float)(zombie.CurrentAnimation.GetCurrentFrame().movement.Y);
                    // Blood X speed spans ±(10 + frame width), so a width of 8 gives ±18. Y speed
                    // spans ±22.5 and Z speed runs from 50 to 80.
                    bloodVel.X = (float)((20+zombie.CurrentAnimation.GetCurrentFrame().movement.Width*2) * (Program.Rand.NextDouble() - 0.5));
                    bloodVel.Y = (float)((45) * (Program.Rand.NextDouble() - 0.5));
                    bloodVel.Z = (float)(50+(Program.Rand.NextDouble() * 30));



                    HitEffectManager.BloodDrip(pos, bloodVel);
                    
                }
                --mNumGoutsLeft;
            }
            return base.Update(TimeInterval);
        }
    }
}
