/*
 * Shared base for the game's moving entities, built on the engine's Dynamic type. It holds a name,
 * a set of named animations with one current, and a ground facing used to pick and mirror frames.
 * It replaces the movement collision with a stepped test: movement advances one unit at a time
 * along its larger axis, the smaller axis moves by the matching fraction, and the entity's box is
 * checked against other objects after each single-axis step. A static point version also spreads
 * height over the path, so entities can pass over low scenery. Line helpers test a segment against
 * the entity's box. mName must be set by a derived class before AddAnim runs, because the resource
 * path is built from it.
 */
using System;
using System.Collections.Generic;
using Jalromex.Animationery;
using Jalromex.Entities;
using Jalromex.World;
using System.Drawing;
using SdlDotNet.Core;

namespace DoomCottage
{
    public abstract class DoomCottageEntity : Dynamic
    {
        protected string mName;
        public string Name
        {
            get
            {
                return mName;
            }
        }
        
        public DoomCottageEntity(int type, int id, EI_Dynamic initData)
            : base(type, id, initData)
        {

        }

        // The animated entities (player, zombies) play animations by name, face a direction on the
        // ground and are drawn mirrored when it points left.
        protected Dictionary<string, Animation> mAnims = new Dictionary<string, Animation>();
        protected Animation mCurrentAnimation;
        /// <summary>
        /// Starts facing +Y, which the state classes map to their "-d" animations.
        /// </summary>
        protected Vector mFacing = new Vector(0, 1, 0);

        public Animation CurrentAnimation
        {
            get { return mCurrentAnimation; }
        }

        public Vector Facing
        {
            get { return mFacing; }
        }

        /// <summary>
        /// Loads resources/animations/NAME-ANIM (NAME being the entity's name) once; the states
        /// ask for some twice.
        /// </summary>
        public void AddAnim(string anim)
        {
            if (mAnims.ContainsKey(anim))
                return;

            Animation animation = new Animation();
            animation.CopyFrom(AnimationResourceHandler.GetAnimation("resources/animations/" + mName + "-" + anim));
            mAnims.Add(anim, animation);
        }

        public void PlayAnim(string anim)
        {
            PlayAnim(anim, true);
        }

        /// <summary>
        /// Without restart, the animation already playing goes on.
        /// </summary>
        public void PlayAnim(string anim, bool restart)
        {
            // mAnims[anim] throws for any name never passed to AddAnim, which is why each state
            // loads its animations in its constructor.
            if (!restart && mCurrentAnimation == mAnims[anim])
                return;

            mCurrentAnimation = mAnims[anim];
            mCurrentAnimation.Reset();
            mCurrentAnimation.Play();
        }

        /// <summary>
        /// Faces the target on the ground; a target underfoot leaves the facing as it is.
        /// </summary>
        protected void Face(Vector target)
        {
            Vector dir = target - Position;
            dir.Z = 0;
            if (dir.Length > 0.0001f)
            {
                dir.Normalize();
                mFacing = dir;
            }
        }

        protected void DrawAnim(int screenX, int screenY, float zoom, Color color)
        {
            // Frames are mirrored when the facing points to negative X, so the right-facing
            // animations also serve for the left.
            mCurrentAnimation.DrawScaledBatcher(screenX, screenY, mCurrentAnimation.CurrentFrame, null, zoom, mFacing.X < 0, false, color);
        }

        public virtual Vector GetCentreV()
        {
            return Position;
        }

        /// <summary>
        /// Defaults that subclasses override. CollideWithEntity relies on IsScenery being true only
        /// for objects that really are Scenery, because it casts them.
        /// </summary>
        public virtual bool IsScenery
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsZombie
        {
            get
            {
                return false;
            }
        }

        public virtual bool Visible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Left empty, so entities are never pushed out of overlaps.
        /// </summary>
        public override void Decollide(GridLayer Layer, DynamicCollision Objects)
        {
        }

        /// <summary>
        /// Walks the movement in unit steps and tests the collision box at each step. A blocked
        /// axis is restored to its last clear value and the hit side is recorded. The method
        /// returns the reached position without assigning it, and Movement is not changed.
        /// </summary>
        public override Vector TestCollision(GridLayer Layer, DynamicCollision Objects, ref Vector Movement, CollisionTestType instruction)
        {
            bool collision = true;
            // With no object set, the entity moves the full distance and no test is made.
            if (Objects == null)
            {
                collision = false;
            }

            int width = xColSize - 1;
            int height = yColSize - 1;

            CollisionType colTest;
            bool col;

            Vector lastGood = mPosition;
            Vector currentPos = mPosition;
            Rectangle box = new Rectangle((int)(mPosition.X + xColOffset), (int)(mPosition.Y + yColOffset), width, height);
            Rectangle tileBox = Layer.WorldToTile(box);
            Rectangle lastTileBox = tileBox;

            // The larger axis drives the stepping, and equal magnitudes choose Y.
            bool doX = (Math.Abs(Movement.X) > Math.Abs(Movement.Y));
            // Iterations are the whole units along the major axis plus one for the fraction.
            // Example: Movement (3.5, 1) gives 4 iterations, a step of 1 on X and 1/3.5 ≈ 0.286 on
            // Y per step.
            int iterations = (int)(doX ? Math.Abs(Movement.X) : Math.Abs(Movement.Y)); 
            iterations++;

            float grad;
            float xvel = 0;
            float yvel = 0;
            if (doX)
            {
                grad = 0;
                if (Math.Abs(Movement.X) > 0.0001f)
                {
                    grad = (float)Math.Abs((Movement.Y) / (Movement.X));
                }

                xvel = (float)Math.Sign(Movement.X);
                yvel = (float)Math.Sign(Movement.Y);
                yvel *= grad;
            }
            else
            {
                grad = 0;
                if (Math.Abs(Movement.Y) > 0.0001f)
                {
                    grad = (float)Math.Abs((float)(Movement.X) / (float)(Movement.Y));
                }

                xvel = (float)Math.Sign(Movement.X);
                yvel = (float)Math.Sign(Movement.Y);
                xvel *= grad;
            }


            //static collision
            while (iterations > 0)
            {
                // The last iteration scales both steps by the major axis's fractional part.
                // Continuing the example, it moves X by 0.5 and Y by about 0.143, for totals of
                // 3.5 and 1.0. Truncate rounds toward zero, and Abs keeps the sign from xvel and
                // yvel, so -3.5 also leaves 0.5. A whole-number move makes the final step zero.
                if (iterations == 1)
                {
                    float leftOver;
                    if (doX)
                    {
                        leftOver = Movement.X - (float)(Math.Truncate(Movement.X));
                    }
                    else
                    {
                        leftOver = Movement.Y - (float)(Math.Truncate(Movement.Y));
                    }

                    xvel *= Math.Abs(leftOver);
                    yvel *= Math.Abs(leftOver);
                }

                if (doX)
                {
                    // X moves first when X is the major axis. A hit restores X to the last
                    // position that was clear on both axes.
                    currentPos.X += xvel;
                    box.X = (int)currentPos.X + xColOffset;
                    tileBox = Layer.WorldToTile(box);

                    col = false;
                    colTest = CollisionType.None;

                    if (collision)
                    {
                        Dynamic dyn;
                        if ((dyn = Objects.IsSolidRect(box, this, CollidesWith)) != null)
                        {
                            col = true;
                            CollidedWith.Add(dyn);
                            colTest = CollisionType.Object;
                        }
                    }

                    if (col)
                    {
                        currentPos.X = lastGood.X;
                        box.X = (int)currentPos.X + xColOffset;

                        // The side flag comes from the sign of the step, so a zero step that hits
                        // counts as right or down.
                        if (xvel < 0)
                        {
                            collisionL = colTest;
                        }
                        else
                        {
                            collisionR = colTest;
                        }

                        // Stop zeroes the blocked axis step for the remaining iterations, and
                        // First ends the test at the first hit.
                        if (instruction == CollisionTestType.Stop)
                        {
                            xvel = 0;
                        }

                        if (instruction == CollisionTestType.First)
                        {
                            return currentPos;
                        }
                    }

                    // Y is tested after X, from the possibly restored X.
                    currentPos.Y += yvel;
                    box.Y = (int)currentPos.Y + yColOffset;
                    tileBox = Layer.WorldToTile(box);

                    col = false;
                    colTest = CollisionType.None;

                    if (collision)
                    {
                        Dynamic dyn;
                        if ((dyn = Objects.IsSolidRect(box, this, CollidesWith)) != null)
                        {
                            col = true;
                            CollidedWith.Add(dyn);
                            colTest = CollisionType.Object;
                        }
                    }

                    if (col)
                    {
                        currentPos.Y = lastGood.Y;
                        box.Y = (int)currentPos.Y + yColOffset;

                        if (yvel < 0)
                        {
                            collisionU = colTest;
                        }
                        else
                        {
                            collisionD = colTest;
                        }

                        if (instruction == CollisionTestType.Stop)
                        {
                            yvel = 0;
                        }

                        if (instruction == CollisionTestType.First)
                        {
                            return currentPos;
                        }
                    }
                }
                else
                {
                    // On a Y-major move the order flips: Y is tested first, then X.
                    currentPos.Y += yvel;
                    box.Y = (int)currentPos.Y + yColOffset;
                    tileBox = Layer.WorldToTile(box);

                    col = false;
                    colTest = CollisionType.None;

                    if (collision)
                    {
                        Dynamic dyn;
                        if ((dyn = Objects.IsSolidRect(box, this, CollidesWith)) != null)
                        {
                            col = true;
                            CollidedWith.Add(dyn);
                            colTest = CollisionType.Object;
                        }
                    }

                    if (col)
                    {
                        currentPos.Y = lastGood.Y;
                        box.Y = (int)currentPos.Y + yColOffset;

                        if (yvel < 0)
                        {
                            collisionU = colTest;
                        }
                        else
                        {
                            collisionD = colTest;
                        }

                        if (instruction == CollisionTestType.Stop)
                        {
                            yvel = 0;
                        }

                        if (instruction == CollisionTestType.First)
                        {
                            return currentPos;
                        }
                    }

                    currentPos.X += xvel;
                    box.X = (int)currentPos.X + xColOffset;
                    tileBox = Layer.WorldToTile(box);

                    col = false;
                    colTest = CollisionType.None;

                    if (collision)
                    {
                        Dynamic dyn;
                        if ((dyn = Objects.IsSolidRect(box, this, CollidesWith)) != null)
                        {
                            col = true;
                            CollidedWith.Add(dyn);
                            colTest = CollisionType.Object;
                        }
                    }

                    if (col)
                    {
                        currentPos.X = lastGood.X;
                        box.X = (int)currentPos.X + xColOffset;

                        if (xvel < 0)
                        {
                            collisionL = colTest;
                        }
                        else
                        {
                            collisionR = colTest;
                        }

                        if (instruction == CollisionTestType.Stop)
                        {
                            xvel = 0;
                        }

                        if (instruction == CollisionTestType.First)
                        {
                            return currentPos;
                        }
                    }
                }

                // The last good position advances only after both axes have been tested for this
                // iteration.
                lastGood = currentPos;
                lastTileBox = tileBox;
                iterations--;
            }

            return currentPos;
        }

        /// <summary>
        /// Parametric segment test: each ratio is the fraction along one segment at which the lines
        /// cross. Example: (0,0)-(2,2) against (0,2)-(2,0) gives denom -8 and both ratios 0.5, so
        /// the segments intersect.
        /// </summary>
        static public bool LineIntersect(PointF segment1Start, PointF segment1End, PointF segment2Start, PointF segment2End)
        {
            float denom = (segment1End.X - segment1Start.X) * (segment2End.Y - segment2Start.Y) -
                          (segment1End.Y - segment1Start.Y) * (segment2End.X - segment2Start.X);

            // Parallel or collinear segments, including overlapping ones, count as not
            // intersecting.
            if (Math.Abs(denom) < 0.0001f)
            {
                return false;
            }

            float primaryRatio = ((segment1Start.Y - segment2Start.Y) * (segment2End.X - segment2Start.X) -
                (segment1Start.X - segment2Start.X) * (segment2End.Y - segment2Start.Y)) / denom;
            float secondaryRatio = ((segment1Start.Y - segment2Start.Y) * (segment1End.X - segment1Start.X) -
                (segment1Start.X - segment2Start.X) * (segment1End.Y - segment1Start.Y)) / denom;

            // The bounds are inclusive, so segments that only touch at an endpoint count as
            // intersecting.
            if (0 <= primaryRatio && primaryRatio <= 1)
            {
                if (0 <= secondaryRatio && secondaryRatio <= 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reports whether a segment touches the entity's Box(): first by checking whether either
        /// endpoint is inside, then by testing the segment against all four edges.
        /// </summary>
        public bool LineBoxCollision(PointF segment1Start, PointF segment1End)
        {
            PointF segment2Start = new PointF();
            PointF segment2End = new PointF();

            Rectangle box = Box();

            //Check if either point is inside the box
            if (box.Contains((int)segment1Start.X, (int)segment1Start.Y))
            {
                return true;
            }
            if (box.Contains((int)segment1End.X, (int)segment1End.Y))
            {
                return true;
            }

            //Otherwise, we intersect if that line intersects any of them
            // Up
            segment2Start.X = box.Left;
            segment2Start.Y = box.Top;
            segment2End.X = box.Right;
            segment2End.Y = box.Top;
            if (LineIntersect(segment1Start, segment1End, segment2Start, segment2End) == true)
            {
                return true;
            }

            // Down
            segment2Start.X = box.Left;
            segment2Start.Y = box.Bottom;
            segment2End.X = box.Right;
            segment2End.Y = box.Bottom;
            if (LineIntersect(segment1Start, segment1End, segment2Start, segment2End) == true)
            {
                return true;
            }

            // Left
            segment2Start.X = box.Left;
            segment2Start.Y = box.Top;
            segment2End.X = box.Left;
            segment2End.Y = box.Bottom;
            if (LineIntersect(segment1Start, segment1End, segment2Start, segment2End) == true)
            {
                return true;
            }

            // Right
            segment2Start.X = box.Right;
            segment2Start.Y = box.Top;
            segment2End.X = box.Right;
            segment2End.Y = box.Bottom;
            if (LineIntersect(segment1Start, segment1End, segment2Start, segment2End) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Point version of the stepped test. The moving point is sampled with GetAtPoint after
        /// each single-axis step, and the method stops at the first hit. It returns true when
        /// blocked, with EndPosition holding the last clear value on the blocked axis, and false
        /// with the full end position otherwise. Position itself is not modified.
        /// </summary>
        public static bool TestCollision(DynamicCollision Objects, Dynamic objectToIgnore, ref SdlDotNet.Core.Vector Position, ref SdlDotNet.Core.Vector Movement, out SdlDotNet.Core.Vector EndPosition, CollisionFlags CollidesWith)
        {
            bool collision = true;
            if (Objects == null)
            {
                collision = false;
            }

            CollisionType colTest;
            bool col;

            Vector lastGood = Position;
            Vector currentPos = Position;

            bool doX = (Math.Abs(Movement.X) > Math.Abs(Movement.Y));
            int iterations = (int)(doX ? Math.Abs(Movement.X) : Math.Abs(Movement.Y));
            iterations++;

            //Add Z
            float zmove = (float)Movement.Z / (float)iterations;

            float grad;
            float xvel = 0;
            float yvel = 0;
            if (doX)
            {
                grad = 0;
                if (Math.Abs(Movement.X) > 0.0001f)
                {
                    grad = (float)Math.Abs((Movement.Y) / (Movement.X));
                }

                xvel = (float)Math.Sign(Movement.X);
                yvel = (float)Math.Sign(Movement.Y);
                yvel *= grad;
            }
            else
            {
                grad = 0;
                if (Math.Abs(Movement.Y) > 0.0001f)
                {
                    grad = (float)Math.Abs((float)(Movement.X) / (float)(Movement.Y));
                }

                xvel = (float)Math.Sign(Movement.X);
                yvel = (float)Math.Sign(Movement.Y);
                xvel *= grad;
            }


            //static collision
            while (iterations > 0)
            {
                currentPos.Z += zmove;
                if (iterations == 1)
                {
                    float leftOver;
                    if (doX)
                    {
                        leftOver = Movement.X - (float)(Math.Truncate(Movement.X));
                    }
                    else
                    {
                        leftOver = Movement.Y - (float)(Math.Truncate(Movement.Y));
                    }

                    xvel *= Math.Abs(leftOver);
                    yvel *= Math.Abs(leftOver);
                }

                if (doX)
                {
                    currentPos.X += xvel;

                    col = false;
                    colTest = CollisionType.None;

                    if (collision)
                    {
                        Dynamic dyn = Objects.GetAtPoint(currentPos, objectToIgnore, CollidesWith);
                        CollideWithEntity(ref colTest, ref col, currentPos, dyn);
                    }

                    // Unlike the instance test, any hit ends the walk immediately.
                    if (col)
                    {
                        currentPos.X = lastGood.X;

                        EndPosition = currentPos;
                        return true;
                    }

                    currentPos.Y += yvel;

                    col = false;
                    colTest = CollisionType.None;

                    if (collision)
                    {
                        Dynamic dyn = Objects.GetAtPoint(currentPos, objectToIgnore, CollidesWith);
                        CollideWithEntity(ref colTest, ref col, currentPos, dyn);
                    }

                    if (col)
                    {
                        currentPos.Y = lastGood.Y;

                        EndPosition = currentPos;
                        return true;
                    }
                }
                else
                {
                    currentPos.Y += yvel;

                    col = false;
                    colTest = CollisionType.None;

                    if (collision)
                    {
                        Dynamic dyn = Objects.GetAtPoint(currentPos, objectToIgnore, CollidesWith);
                        CollideWithEntity(ref colTest, ref col, currentPos, dyn);
                    }

                    if (col)
                    {
                        currentPos.Y = lastGood.Y;

                        EndPosition = currentPos;
                        return true;
                    }

                    currentPos.X += xvel;

                    col = false;
                    colTest = CollisionType.None;

                    if (collision)
                    {
                        Dynamic dyn = Objects.GetAtPoint(currentPos, objectToIgnore, CollidesWith);
                        CollideWithEntity(ref colTest, ref col, currentPos, dyn);
                    }

                    if (col)
                    {
                        currentPos.X = lastGood.X;

                        EndPosition = currentPos;
                        return true;
                    }
                }

                lastGood = currentPos;
                iterations--;
            }

            EndPosition = currentPos;
            return false;
        }
        /// <summary>
        /// Marks a collision for any object found, except scenery whose height lies below the
        /// point's Z. A point at exactly the scenery's height is still blocked. The cast requires
        /// every object in the collision set to be a DoomCottageEntity.
        /// </summary>
        private static void CollideWithEntity(ref CollisionType testCollision, ref bool collided, Vector Position, Dynamic obj)
        {
            if (obj != null)
            {
                DoomCottageEntity DCEObj = (DoomCottageEntity)obj;
                if (DCEObj.IsScenery)
                {
                    Scenery SceneryObj = (Scenery)obj;
                    if (Position.Z > SceneryObj.SceneryHeight)
                    {
                        return;
                    }
                }
                collided = true;
                testCollision = CollisionType.Object;
            }            
        }
    }
}
