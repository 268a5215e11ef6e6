using Jalromex.AI;

namespace DoomCottage
{
    /// <summary>
    /// Base for zombie states; Update returns the name of the next state, and its own Name means
    /// stay.
    /// </summary>
    abstract class ZombieState : FiniteState
    {
        public Zombie zombie;

        public ZombieState(Zombie zombie, string name)
            : base(name)
        {
            this.zombie = zombie;
        }

        public override string Update(float TimeInterval)
        {
            return Name;
        }
    }

    class ZombieStateIdle : ZombieState
    {
        float mTimer = 0;

        public ZombieStateIdle(Zombie zombie, string name)
            : base(zombie, name)
        {
            zombie.AddAnim("idle-d");
            zombie.AddAnim("idle-dr");
            zombie.AddAnim("idle-r");
            zombie.AddAnim("idle-ur");
            zombie.AddAnim("idle-u");
        }

        public override void onEnter()
        {
            // The idle time is random, from 2 to 4 seconds.
            mTimer = (float)(Program.Rand.NextDouble() * 2) + 2;

            if (zombie.Facing.Y > 0.92)
            {
                zombie.PlayAnim("idle-d");
            }
            else if (zombie.Facing.Y > 0.38)
            {
                zombie.PlayAnim("idle-dr");
            }
            else if (zombie.Facing.Y > -0.38)
            {
                zombie.PlayAnim("idle-r");
            }
            else if (zombie.Facing.Y > -0.92)
            {
                zombie.PlayAnim("idle-ur");
            }
            else
            {
                zombie.PlayAnim("idle-u");
            }

            zombie.Velocity *= 0;

            base.onEnter();
        }

        public override string Update(float TimeInterval)
        {
            float speed = TimeInterval;
            // Seeing the player makes the idle countdown run three times faster, so the zombie
            // decides sooner.
            if (zombie.mCanSeePlayer)
            {
                speed *= 3;
            }

            mTimer -= speed;

            if (mTimer < 0)
            {
                // MakeDecision picks the next state name when the idle ends.
                return zombie.MakeDecision();
            }

            return base.Update(TimeInterval);
        }
    }
}
