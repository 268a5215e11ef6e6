/*
 * Moves a projectile through the object collision set on each update and ends it on the first
 * thing it strikes. Update hands this frame's velocity to TestCollision, which walks the path in
 * unit steps along the larger horizontal axis. At each step it probes the collision set, and
 * CollideWithEntity records any hit in CollidedWith. Update then places the bullet at the returned
 * end point. Depending on what was hit, or whether it went below ground, too high or out of
 * bounds, Update deactivates the bullet and triggers hit effects, damage and sound.
 */
using System;
using Jalromex.Entities;
using Jalromex.World;
using SdlDotNet.Core;
using System.Drawing;

namespace DoomCottage
{
    class Bullet : DoomCottageEntity
    {
        private Vector mPreviousPos = new Vector();

        public Bullet(int type, int id, EI_Dynamic initData) : base(type, id, initData) {}

        public override void Update(float TimeInterval)
        {          
            // Saved before base.Update runs, so it holds the position from before any of this
            // update's movement.
            mPreviousPos.X = X;
            mPreviousPos.Y = Y;
            mPreviousPos.Z = mPosition.Z;

            base.Update(TimeInterval);

            Vector WantedMovement = new Vector();
            // The velocity is used directly as this update's movement, without scaling by
            // TimeInterval.
            WantedMovement = mVelocity;
            Vector Movement = new Vector();
            Movement.X = 0.0f;
            Movement.Y = 0.0f;
            Movement.Z = 0.0f;


            // Cleared first so that CollidedWith[0] below can only be something found during this
            // move.
            CollidedWith.Clear();
            bool collided = TestCollision(ObjectCollision, ref WantedMovement, out Movement);

            // Takes the end point even on a hit; in that case TestCollision has pulled it back on
            // the blocked axis.
            mPosition = Movement;

            if (collided == true)
            {
                // TestCollision stops at its first blocking probe, so the list holds one entry
                // here.
                DoomCottageEntity c = (DoomCottageEntity)CollidedWith[0];
                if (c.IsZombie == true)
                {
                    Active = false;
                    // Effects are pushed back along the incoming direction at a tenth of the
                    // bullet's velocity.
                    HitEffectManager.BloodPuff(mPosition, new Vector(mVelocity * -0.1f));
                    Zombie z = (Zombie)c;
                    // The knock-back given to the zombie is 1% of the bullet's velocity.
                    z.TakeHit(mVelocity * 0.01f);
                    Program.Sound.PlayBulletHitZombieSound(X, Y);
                    // Each of the four drips scales every velocity component by 4.5 times its own
                    // random fraction, so they spray along the bullet's path with some spread.
                    for (int i = 0; i < 4; ++i)
                    {
                        Vector dr = new Vector();
                        dr.X = mVelocity.X * 4.5f * (float)Program.Rand.NextDouble();
                        dr.Y = mVelocity.Y * 4.5f * (float)Program.Rand.NextDouble();
                        dr.Z = mVelocity.Z * 4.5f * (float)Program.Rand.NextDouble();
                        HitEffectManager.BloodDrip(mPosition, dr);
                    }
                }
                else
                {
                    Active = false;
                    HitEffectManager.SmallExplosion(mPosition, new Vector(mVelocity * -0.1f));
                }
                // Returning here skips the height and bounds checks, which only matter for a
                // bullet still flying.
                return;
            }
            else
            {
                // With no hit but below ground level, the bullet explodes where it lands.
                if (mPosition.Z < 0.0f)
                {
                    Active = false;
                    HitEffectManager.SmallExplosion(mPosition, new Vector(mVelocity * -0.1f));
                }
            }
            // Above height 32 the bullet is dropped without any effect.
            if (mPosition.Z > 32.0f)
            {
                Active = false;
            }
            // Leaving the layer's bounds also ends the bullet silently.
            if (Layer.IsOutOfBounds(new Point(X, Y)))
            {
                Active = false;
            }
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
        }

        /// <summary>
        /// Empty, so the layer's collision pass does nothing for bullets; they collide only through
        /// TestCollision in Update.
        /// </summary>
        public override void UpdateCollision(GridLayer Layer, float TimeInterval) {}

        /// <summary>
        /// Returns true on the first blocking object and reports the end point through EndPosition.
        /// With a null collision set it moves the full distance and returns false.
        /// </summary>
        public bool TestCollision(DynamicCollision Objects, ref Vector Movement, out Vector EndPosition)
        {
	        bool CheckObjects = true;

	        if (Objects == null)
	        {
		        CheckObjects = false;
	        }

	        Dynamic.CollisionType testCollision;
	        bool collided;
	        Vector original = mPosition;
	        Vector endPos = mPosition;

            // The larger of |X| and |Y| is stepped one unit at a time. On a tie, Y becomes the
            // major axis because the test is strict.
            bool xMajor = (Math.Abs(Movement.X) > Math.Abs(Movement.Y));
            int divisions;
            // Whole units along the major axis plus one step for the fractional rest. For example,
            // Movement (3.5, 1.0, 0) gives 3 + 1 = 4 steps.
            divisions = (xMajor == true ? (int)(Math.Abs(Movement.X)) : (int)(Math.Abs(Movement.Y)));
            divisions++;

            // Height changes by an equal share on every step, including the shortened last one.
            float MoveDiv = Movement.Z / divisions;

            // Minor-axis distance per unit of major-axis distance; for (3.5, 1.0) it is 1 / 3.5 ≈
            // 0.286. The 0.0001 guard leaves it at 0 when there is no horizontal movement.
            float ratio = 0.0f;
            if (xMajor == true)
            {
                if (Math.Abs(Movement.X) > 0.0001f)
                {
                    ratio = (float)Math.Abs(Movement.Y / Movement.X);
                }
            }
            else
            {
                if (Math.Abs(Movement.Y) > 0.0001f)
                {
                    ratio = (float)Math.Abs(Movement.X / Movement.Y);
                }
            }

            // signX and signY become the per-step offsets: ±1 on the major axis and ±ratio on the
            // minor one.
            float signX = (float)Math.Sign(Movement.X);
            float signY = (float)Math.Sign(Movement.Y);
            if (xMajor == true)
            {
                signY *= ratio;
            }
            else
            {
                signX *= ratio;
            }
	        while (divisions > 0)
	        {
                endPos.Z += MoveDiv;
                // The last step is scaled by the fractional part of the major movement. For (3.5,
                // 1.0) this gives three steps of (1, 0.286) and one of (0.5, 0.143), totalling
                // (3.5, 1.0). A whole-number movement such as 3.0 ends with a zero-length step.
                if (divisions == 1)
                {
                    float remainder;
                    if (xMajor == true)
                    {
                        remainder = (Movement.X - (float)Math.Truncate(Movement.X));
                    }
                    else
                    {
                        remainder = (Movement.Y - (float)Math.Truncate(Movement.Y));
                    }
                    signX *= Math.Abs(remainder);
                    signY *= Math.Abs(remainder);
                }

                // The major axis is moved and probed before the minor one, so a block on the major
                // axis returns before the minor step is tried.
                if (xMajor == true)
                {
    		        endPos.X += signX;
		            collided = false;
                    testCollision = Dynamic.CollisionType.None;
		            if (CheckObjects == true)
		            {
                        Dynamic Object = Objects.GetAtPoint(endPos, this, CollidesWith);
			            CollideWithEntity(ref testCollision, ref collided, Object);
		            }
		            if (collided == true)
		            {
			            // Only this axis is undone, by restoring its value from the start of the
			            // step. The direction of travel picks which side the collision is recorded
			            // on.
			            endPos.X = (float)original.X;
                        if (signX < 0)
                        {
                            collisionL = testCollision;
                        }
                        else
                        {
                            collisionR = testCollision;
                        }
			            EndPosition = endPos;
			            return true;
		            }
                    endPos.Y += signY;
                    collided = false;
                    testCollision = Dynamic.CollisionType.None;
                    if (CheckObjects == true)
                    {
                        Dynamic Object = Objects.GetAtPoint(endPos, this, CollidesWith);
                        CollideWithEntity(ref testCollision, ref collided, Object);
                    }
                    if (collided == true)
                    {
                        endPos.Y = (float)original.Y;
                        if (signY < 0)
                        {
                            collisionU = testCollision;
                        }
                        else
                        {
                            collisionD = testCollision;
                        }
                        EndPosition = endPos;
                        return true;
                    }
                }
                else
                {
                    endPos.Y += signY;
                    collided = false;
                    testCollision = Dynamic.CollisionType.None;
                    if (CheckObjects == true)
                    {
                        Dynamic Object = Objects.GetAtPoint(endPos, this, CollidesWith);
                        CollideWithEntity(ref testCollision, ref collided, Object);
                    }
                    if (collided == true)
                    {
                        endPos.Y = (float)original.Y;
                        if (signY < 0)
                        {
                            collisionU = testCollision;
                        }
                        else
                        {
                            collisionD = testCollision;
                        }
                        EndPosition = endPos;
                        return true;
                    }
                    endPos.X += signX;
                    collided = false;
                    testCollision = Dynamic.CollisionType.None;
                    if (CheckObjects == true)
                    {
                        Dynamic Object = Objects.GetAtPoint(endPos, this, CollidesWith);
                        CollideWithEntity(ref testCollision, ref collided, Object);
                    }
                    if (collided == true)
                    {
                        endPos.X = (float)original.X;
                        if (signX < 0)
                        {
                            collisionL = testCollision;
                        }
                        else
                        {
                            collisionR = testCollision;
                        }
                        EndPosition = endPos;
                        return true;
                    }
                }

                // The point reached becomes the rollback position for the next step.
                original = endPos;
                divisions--;
	        }
	        // Every step was clear, so the full movement is returned.
	        EndPosition = endPos;
	        return false;
        }

        /// <summary>
        /// Marks a probed object as a hit, except scenery the bullet is above or a dead zombie,
        /// which it passes through.
        /// </summary>
        private void CollideWithEntity(ref Dynamic.CollisionType testCollision, ref bool collided, Dynamic obj)
        {
            if (obj != null)
            {
                DoomCottageEntity dObj = (DoomCottageEntity)obj;
                if (dObj.IsScenery == true)
                {
                    Scenery s = (Scenery)obj;
                    // Scenery counts only when mPosition.Z is at or below its SceneryHeight; a
                    // bullet higher up flies over it.
                    if (mPosition.Z > s.SceneryHeight)
                    {
                        return;
                    }
                }
                if (dObj.IsZombie == true)
                {
                    Zombie z = (Zombie)dObj;
                    if (z.Dead == true)
                    {
                        return;
                    }
                }
                // Recorded for Update, which reads CollidedWith[0].
                CollidedWith.Add(obj);
                collided = true;
                testCollision = Dynamic.CollisionType.Object;
            }
        }
    }
}
