/*
 * Zombie finite states. Idle waits a random time and then asks the zombie for its next state.
 * Take-hit holds briefly while velocity decays. Move runs for a random time but drops back to idle
 * on any recorded collision. Each state loads its animations in its constructor and returns a
 * state name from Update, the base returning its own Name to remain.
 */
using Jalromex.AI;
using CollisionType = Jalromex.Entities.Dynamic.CollisionType;

namespace DoomCottage
{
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
            // The wait is random between 2 and 4 seconds.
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

            // Scaling by zero stops the zombie in place while it idles.
            zombie.Velocity *= 0;

            base.onEnter();
        }

        public override string Update(float TimeInterval)
        {
            float speed = TimeInterval;
            // When the zombie can see the player, the wait runs three times as fast. Example: a
            // 3-second wait ends after 1 second.
            if (zombie.mCanSeePlayer)
            {
                speed *= 3;
            }

            mTimer -= speed;

            if (mTimer < 0)
            {
                // The state name chosen by the zombie's MakeDecision becomes the next state.
                return zombie.MakeDecision();
            }

            return base.Update(TimeInterval);
        }
    }

    class ZombieStateTakeHit : ZombieState
    {
        float mTimer = 0;
        public ZombieStateTakeHit(Zombie zombie, string name) : base(zombie, name)
        {
            zombie.AddAnim("idle-d");
        }

        /// <summary>
        /// Freezes for 0.5 s in the down-facing idle pose and then returns to idle.
        /// </summary>
        public override void onEnter()
        {
            mTimer = 0.5f;
            zombie.PlayAnim("idle-d");
            base.onEnter();
        }

        public override string Update(float TimeInterval)
        {
            mTimer -= TimeInterval;
            if (mTimer < 0)
            {
                return "idle";
            }
            // Velocity decays by a factor of 0.9 per Update. Example: ten updates leave about 0.35
            // of it.
            zombie.Velocity *= 0.9f;
            return base.Update(TimeInterval);
        }

    }

    /// <summary>
    /// Plays the facing's move animation but sets no velocity itself, so the movement comes from
    /// whatever the zombie already has.
    /// </summary>
    class ZombieStateMove : ZombieState
    {
        float mTimer = 0;
        public ZombieStateMove(Zombie zombie, string name)
            : base(zombie, name)
        {
            zombie.AddAnim("move-d");
            zombie.AddAnim("move-dr");
            zombie.AddAnim("move-r");
            zombie.AddAnim("move-ur");
            zombie.AddAnim("move-u");
        }

        public override void onEnter()
        {
            base.onEnter();
            if (zombie.Facing.Y > 0.92)
            {
                zombie.PlayAnim("move-d");
            }
            else
            {
                if (zombie.Facing.Y > 0.38)
                {
                    zombie.PlayAnim("move-dr");
                }
                else
                {
                    if (zombie.Facing.Y > -0.38)
                    {
                        zombie.PlayAnim("move-r");
                    }
                    else
                    {
                        if (zombie.Facing.Y > -0.92)
                        {
                            zombie.PlayAnim("move-ur");
                        }
                        else
                        {
                            zombie.PlayAnim("move-u");
                        }
                    }
                }
            }
            // The move lasts a random 1.5 to 3 seconds.
            mTimer = (float)(1.5 + Program.Rand.NextDouble() * 1.5);
        }

        public override string Update(float TimeInterval)
        {
            mTimer -= TimeInterval;
            if (mTimer < 0)
            {
                return "idle";
            }
            // Touching scenery or being blocked on any side ends the move early.
            if ( zombie.mLastCollidedScenery != null )
            {
                return "idle";
            }
            if (zombie.collisionD != CollisionType.None)
            {
                return "idle";
            }
            if (zombie.collisionU != CollisionType.None)
            {
                return "idle";
            }
            if (zombie.collisionR != CollisionType.None)
            {
                return "idle";
            }
            if (zombie.collisionL != CollisionType.None)
            {
                return "idle";
            }
            return base.Update(TimeInterval);
        }
    }
}
