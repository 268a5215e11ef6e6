/*
 * Moves a sized entity through a tile layer and among other dynamics once per update.
 * UpdateCollision turns velocity, scaled by 60 times TimeInterval, plus the pending push into a
 * movement, then clears the push and last update's results. Decollide then nudges the box out of
 * solid space after a collision-box change, and TestCollision walks the movement in one-pixel
 * sub-steps, blocking each axis at tile edges or objects and recording collisionL/R/U/D and
 * CollidedWith. Thin probes just outside each side then fill the touch flags and Touching. Draw
 * places the sprite over the collision box, shifted by the screen offset and scaled by zoom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SdlDotNet.Graphics;
using SdlDotNet.Core;
using Jalromex.World;
using Jalromex.AI;
using Jalromex.Debugging;

namespace Jalromex.Entities
{
    /// <summary>
    /// Represents a GridLayer entity - one that moves around in the world and participates in collision detection
    /// </summary>
    public class Dynamic : Entity
    {
        // The velocity
        protected Vector mVelocity = new Vector( 0, 0, 0 );

        // Our size
        protected int xColSize = 24;
        protected int yColSize = 28;
        /// <summary>
        /// Offsets place the box relative to mPosition. With -12 and -28 and a 24 by 28 box, X
        /// spans position-12 to position+12 and the box ends at the position's Y, so the position
        /// is the bottom centre. The constructor replaces these values through SetCollision.
        /// </summary>
        protected int xColOffset = -12;
        protected int yColOffset = -28;

        // Where in the grid we are
        protected GridLayer mLayer;

        // This is set to true when setting the collision box, which causes pushing on next update cycle
        private bool mCollisionBoxModified = false;

        private bool mIntersecting;

        /// <summary>
        /// The last result of a collision test
        /// </summary>
        public CollisionType collisionL = CollisionType.None;
        /// <summary>
        /// TestCollision sets each of these to the kind of thing that blocked movement on that
        /// side, with Object winning over Map within one sub-step; UpdateCollision resets them to
        /// None at the start of each update.
        /// </summary>
        public CollisionType collisionR = CollisionType.None;
        public CollisionType collisionU = CollisionType.None;
        public CollisionType collisionD = CollisionType.None;

        /// <summary>
        /// In the touch flags the first letter names the side probed and the second which half of
        /// it, e.g. touchRU is the upper half of the right side and touchUR the right half of the
        /// top. Tile probes set Map, and object probes then overwrite that with Object.
        /// </summary>
        public CollisionType touchLU = CollisionType.None;
        public CollisionType touchLD = CollisionType.None;
        public CollisionType touchRU = CollisionType.None;
        public CollisionType touchRD = CollisionType.None;

        /// <summary>
        /// Of the top and bottom pairs, touchUL and touchDL probe from the left edge and touchUR
        /// and touchDR from the centre.
        /// </summary>
        public CollisionType touchUL = CollisionType.None;
        public CollisionType touchUR = CollisionType.None;
        public CollisionType touchDL = CollisionType.None;
        public CollisionType touchDR = CollisionType.None;

        /// <summary>
        /// Just a hint for the renderer because the game doesn't know about the renderer's surface pack
        /// </summary>
        protected Surface mSurface;

        /// <summary>
        /// Both lists are cleared at the start of every UpdateCollision, so they hold only the
        /// latest update's results; nothing here stops the same dynamic from being added more than
        /// once.
        /// </summary>
        private List<Dynamic> mCollidedObjects = new List<Dynamic>();
        private List<Dynamic> mTouchedObjects = new List<Dynamic>();

        /// <summary>
        /// The live lists are returned, so a caller holding one sees the next update clear and
        /// refill it.
        /// </summary>
        public List<Dynamic> CollidedWith { get { return mCollidedObjects; } }
        public List<Dynamic> Touching { get { return mTouchedObjects; } }

        /// <summary>
        /// The area of the collision box
        /// </summary>
        private int mArea = (24 * 28);
        private CollisionFlags mCollisionFlags = CollisionFlags.None;
        public CollisionFlags CollisionFlags
        {
            get { return mCollisionFlags; }
            set { mCollisionFlags = value; }
        }

        /// <summary>
        /// Passed as the filter argument to every object query in this class: GetAtPoint,
        /// IsSolidPoint and IsSolidRect.
        /// </summary>
        private CollisionFlags mCollidesWith = CollisionFlags.None;
        public CollisionFlags CollidesWith
        {
            get { return mCollidesWith; }
            set { mCollidesWith = value; }
        }

        /// <summary>
        /// A collision handler for objects on this layer
        /// </summary>
        private DynamicCollision mDynamicCollision = null;

        /// <summary>
        /// When this is null, UpdateCollision, Decollide and TestCollision skip all object tests
        /// and collide only with tiles.
        /// </summary>
        public DynamicCollision ObjectCollision
        {
            get { return mDynamicCollision; }
            set { mDynamicCollision = value; }
        }

        /// <summary>
        /// The layer this dynamic lives on
        /// </summary>
        public GridLayer Layer
        {
            // Despawn uses this layer, while UpdateCollision and TestCollision use the layer
            // passed to them.
            get { return mLayer; }
            set { mLayer = value; }
        }

        public bool Intersecting
        {
            get { return mIntersecting; }
            set { mIntersecting = value; }
        }

        /// <summary>
        /// The VISIBLE SpriteWidth, not necessarily the collision width!
        /// </summary>
        protected int mSpriteWidth = 32;

        /// <summary>
        /// The VISIBLE Sprite Height, not necessarily the collision height!
        /// </summary>
        protected int mSpriteHeight = 32;

        public virtual float Friction
        {
            // Fixed at 0.85 unless a subclass overrides it.
            get { return 0.85f; }
        }

        /// <summary>
        /// How much this dynamic is being acted on by velocity or any other force
        /// This tracks the previous force for the frame.
        /// </summary>
        protected SdlDotNet.Core.Vector mPush = new Vector( 0, 0, 0 );

        /// <summary>
        /// Create a new dynamic
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="initData"></param>
        public Dynamic(int type, int id, EI_Dynamic initData)
            : base(type, id, initData)
        {
            // The visible sprite size also becomes the collision box, anchored so mPosition is its
            // bottom centre: a 32 by 32 sprite gives offsets (-16, -32). Because SetCollision
            // marks the box as modified, the first UpdateCollision runs Decollide.
            mSpriteWidth = initData.mWidth;
            mSpriteHeight = initData.mHeight;
            SetCollision(-mSpriteWidth / 2, -mSpriteHeight, mSpriteWidth, mSpriteHeight);
        }

        /// <summary>
        /// Set the current push vector
        /// </summary>
        /// <param name="pushVector"></param>
        public virtual void SetPush(Vector pushVector)
        {
            // Replaces any push applied earlier. UpdateCollision adds the push to its movement
            // once and then zeroes it, so a push lasts one update.
            mPush = pushVector;
        }

        /// <summary>
        /// Apply a push to the dynamic, add it to the currently applied push
        /// </summary>
        /// <param name="pushVector"></param>
        public virtual void ApplyPush(Vector pushVector)
        {
            // Pushes in the same update add up, e.g. (2, 0) and (0, -3) move the dynamic by (2,
            // -3) on top of its velocity.
            mPush += pushVector;
        }

        /// <summary>
        /// Returns the velocity of the entity in x/y coordinates
        /// 1 is normal, 60fps velocity eg. 60 on x represents 60 pixels
        /// per second.
        /// </summary>
        public Vector Velocity
        {
            // Movement per update is Velocity * 60 * TimeInterval, so at a TimeInterval of 1/60 a
            // velocity of 2 moves 2 pixels per update.
            get
            {
                return mVelocity;
            }

            set
            {
                mVelocity = value;
            }
        }

        public float VelocityX
        {
            get
            {
                return mVelocity.X;
            }

            set
            {
                mVelocity.X = value;
            }
        }

        public float VelocityY
        {
            get
            {
                return mVelocity.Y;
            }

            set
            {
                mVelocity.Y = value;
            }
        }

        /// <summary>
        /// Returns the area of this entity's collision box
        /// </summary>
        public int Area
        {
            get
            {
                // Width times height of the collision box, recomputed by SetCollision; the default
                // of 672 matches the default 24 by 28 box.
                return mArea;
            }
        }

        /// <summary>
        /// Sets the offset and area of the collision square.
        /// </summary>
        /// <param name="rect">Box offset and size</param>
        public void SetCollision(System.Drawing.Rectangle rect)
        {
            // The rectangle's X and Y are offsets from mPosition, not a world position.
            SetCollision(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Sets the offset and area of the collision square.
        /// </summary>
        /// <param name="xOffset">Box X Offset</param>
        /// <param name="yOffset">Box Y Offset</param>
        /// <param name="xsize">Box Width</param>
        /// <param name="ysize">Box Height</param>
        public void SetCollision(int xOffset, int yOffset, int xsize, int ysize)
        {
            // The flag makes the next UpdateCollision run Decollide once, since the new box may
            // overlap solid tiles or objects. The new size and offsets take effect immediately for
            // CollisionRect and Box.
            mCollisionBoxModified = true;
            xColSize = xsize;
            yColSize = ysize;
            // Area uses the full size, while the collision tests use a box one pixel smaller in
            // each dimension.
            mArea = xColSize * yColSize;
            xColOffset = xOffset;
            yColOffset = yOffset;
        }

        public Rectangle CollisionRect
        {
            get
            {
                // Position is truncated to int before the offset is added: position (100.7, 200.2)
                // with offsets (-12, -28) and a 24 by 28 box gives (88, 172, 24, 28).
                return new Rectangle((int)mPosition.X + xColOffset, (int)mPosition.Y + yColOffset, xColSize, yColSize);
            }
        }

        /// <summary>
        /// A rectangle describing our bounds
        /// </summary>
        /// <returns></returns>
        public override Rectangle Box()
        {
            // Draw uses this box as well, so the sprite is placed over the collision box.
            return CollisionRect;
        }

        /// <summary>
        /// Called by a grid layer to test this object against a layer and apply velocity, etc.
        /// </summary>
        public override void UpdateCollision(GridLayer Layer, float TimeInterval)
        {
            // Without an object collision handler, only tiles are tested in every phase of the
            // update.
            bool UseCollision = true;

            DynamicCollision Objects = ObjectCollision;

            if (Objects == null)
            {
                UseCollision = false;
            }
            
            // clear some collision info
            mCollidedObjects.Clear();
            // Cleared before TestCollision refills CollidedWith and before the touch probes refill
            // Touching.
            mTouchedObjects.Clear();

            // The push is folded into this update's movement and cleared straight afterwards, so
            // it is not applied twice.
            Vector Movement = mVelocity * 60f * TimeInterval + mPush;
            mPush.X = mPush.Y = 0;
            
            // reset side collisions
            collisionL = CollisionType.None;
            collisionR = CollisionType.None;
            collisionU = CollisionType.None;
            collisionD = CollisionType.None;

            // Every touch flag is reset, so a side with no contact this update reads None.
            touchLU = CollisionType.None;
            touchRU = CollisionType.None;

            touchUL = CollisionType.None;
            touchDL = CollisionType.None;

            touchLD = CollisionType.None;
            touchRD = CollisionType.None;

            touchUR = CollisionType.None;
            touchDR = CollisionType.None;

            // One less than the box size, so that System.Drawing's Right and Bottom (X + Width)
            // fall on the last pixel inside the box: a 24-wide box at X 88 covers 88 to 111, and
            // 88 + 23 = 111.
            int sx = (this.xColSize - 1);
            int sy = (this.yColSize - 1);

            // try and unstick the thing
            Decollide(Layer, Objects);

            // test movement
            Vector Target = TestCollision(Layer, Objects, ref Movement, CollisionTestType.Stop);

            // TestCollision works from mPosition without changing it, so the result is committed
            // here; Decollide runs before it so the movement starts from the adjusted position.
            mPosition = Target;

            // part two: touch tests
            int touchIndent = 1;

            // Probe geometry around the moved box: with sx 23 and sy 27, hx is 11 and hy is 13,
            // and cx, cy lie near the centre. Each strip is one pixel thick and starts touchIndent
            // pixels outside the box.
            Rectangle oldBox = new Rectangle((int)mPosition.X + xColOffset, (int)mPosition.Y + yColOffset, sx, sy);

            int hx = oldBox.Width / 2;
            int hy = oldBox.Height / 2;
            int cx = oldBox.Left + hx; // center (x)
            int cy = oldBox.Top + hy;
            Dynamic dobj; // test on an object

            #region map checks
            // Each tile probe passes the tile edge that faces the box, so a tile solid only on its
            // Right edge counts for the left side but not for the right.
            if (Layer.IsSolidWorld(new Rectangle(oldBox.Right + touchIndent, oldBox.Top, 1, hy), LevelTile.SolidEdges.Left))
            {
                touchRU = CollisionType.Map;
            }
            if (Layer.IsSolidWorld(new Rectangle(cx, oldBox.Top - touchIndent, hx, 1), LevelTile.SolidEdges.Bottom))
            {
                touchUR = CollisionType.Map;
            }

            if (Layer.IsSolidWorld(new Rectangle(oldBox.Right + touchIndent, cy, 1, hy), LevelTile.SolidEdges.Left))
            {
                touchRD = CollisionType.Map;
            }
            if (Layer.IsSolidWorld(new Rectangle(cx, oldBox.Bottom + touchIndent, hx, 1), LevelTile.SolidEdges.Top))
            {
                touchDR = CollisionType.Map;
            }

            // Left-side strips check the Right edges of tiles, and bottom strips check Top edges.
            if (Layer.IsSolidWorld(new Rectangle(oldBox.Left - touchIndent, cy, 1, hy), LevelTile.SolidEdges.Right))
            {
                touchLD = CollisionType.Map;
            }
            // The touchDL and touchUL strips start at the box's left edge and cover hx pixels,
            // while the R-suffixed top and bottom strips start at cx.
            if (Layer.IsSolidWorld(new Rectangle(oldBox.Left, oldBox.Bottom + touchIndent, hx, 1), LevelTile.SolidEdges.Top))
            {
                touchDL = CollisionType.Map;
            }

            if (Layer.IsSolidWorld(new Rectangle(oldBox.Left - touchIndent, oldBox.Top, 1, hy), LevelTile.SolidEdges.Right))
            {
                touchLU = CollisionType.Map;
            }
            if (Layer.IsSolidWorld(new Rectangle(oldBox.Left, oldBox.Top - touchIndent, hx, 1), LevelTile.SolidEdges.Bottom))
            {
                touchUL = CollisionType.Map;
            }
            #endregion
            #region object checks
            // Object probes run after the tile probes, so a hit here overrides a Map flag with
            // Object. They test single corner points one pixel outside the box rather than strips.
            if (UseCollision)
            {
                dobj = null;
                // right
                oldBox = new Rectangle((int)mPosition.X + xColOffset, (int)mPosition.Y + yColOffset, sx, sy);

                // Probes the points one pixel past the right edge, at the top and bottom corners;
                // every hit is also added to Touching.
                dobj = Objects.GetAtPoint(oldBox.Right + 1, oldBox.Top, this, CollidesWith);
                if (dobj != null)
                {
                    touchRU = CollisionType.Object;
                    mTouchedObjects.Add(dobj);
                }
                dobj = Objects.GetAtPoint(oldBox.Right + 1, oldBox.Bottom, this, CollidesWith);
                if (dobj != null)
                {
                    touchRD = CollisionType.Object;
                    mTouchedObjects.Add(dobj);
                }


                // left
                dobj = Objects.GetAtPoint(oldBox.Left - 1, oldBox.Top, this, CollidesWith);
                if (dobj != null)
                {
                    touchLU = CollisionType.Object;
                    mTouchedObjects.Add(dobj);
                }
                dobj = Objects.GetAtPoint(oldBox.Left - 1, oldBox.Bottom, this, CollidesWith);
                if (dobj != null)
                {
                    touchLD = CollisionType.Object;
                    mTouchedObjects.Add(dobj);
                }


                // up
                dobj = Objects.GetAtPoint(oldBox.Left, oldBox.Top - 1, this, CollidesWith);
                if (dobj != null)
                {
                    touchUL = CollisionType.Object;
                    mTouchedObjects.Add(dobj);
                }
                dobj = Objects.GetAtPoint(oldBox.Right, oldBox.Top - 1, this, CollidesWith);
                if (dobj != null)
                {
                    touchUR = CollisionType.Object;
                    mTouchedObjects.Add(dobj);
                }


                // down
                dobj = Objects.GetAtPoint(oldBox.Left, oldBox.Bottom + 1, this, CollidesWith);
                if (dobj != null)
                {
                    touchDL = CollisionType.Object;
                    mTouchedObjects.Add(dobj);
                }
                dobj = Objects.GetAtPoint(oldBox.Right, oldBox.Bottom + 1, this, CollidesWith);
                if (dobj != null)
                {
                    touchDR = CollisionType.Object;
                    mTouchedObjects.Add(dobj);
                }
            }

            
            #endregion
        }

        /// <summary>
        /// This routine is used to fix the position of a dynamic that somehow got stuck in a wall.  It applies forces in
        /// different directions in an attempt to free the dynamic from its stuck state.  This means that this routine can push
        /// objects through walls if they got stuck there for some reason.
        /// </summary>
        public virtual void Decollide(GridLayer Layer, DynamicCollision Objects)
        {
            // Without an object handler, only tiles count as solid while unsticking.
            bool UseObjects = (Objects != null);

            // One pixel smaller than the box, so Right and Bottom fall on its last pixels, as in
            // UpdateCollision.
            int sx = (this.xColSize - 1);
            int sy = (this.yColSize - 1);

            int Counter = 0;
            int stuck = 0;

            // our collision area
            if (mCollisionBoxModified)
            {
                // Cleared before the loop, so the correction runs once per SetCollision however it
                // ends.
                mCollisionBoxModified = false;

                // Each pass tests the four corner pixels against solid tiles and, if there is a
                // handler, solid objects, then moves at most one pixel per axis. It repeats until
                // no corner is solid or 32 passes are done, so the box can shift at most 32 pixels
                // per axis.
                do
                {
                    stuck = 0;

                    bool TOPRIGHT, TOPLEFT, BOTTOMRIGHT, BOTTOMLEFT;

                    Rectangle Box = new Rectangle((int)((float)mPosition.X + xColOffset), (int)((float)mPosition.Y + yColOffset), sx, sy);
                    TOPRIGHT = Layer.IsSolidWorld(Box.Right, Box.Top, LevelTile.SolidEdges.All);
                    TOPLEFT = Layer.IsSolidWorld(Box.Left, Box.Top, LevelTile.SolidEdges.All);
                    BOTTOMRIGHT = Layer.IsSolidWorld(Box.Right, Box.Bottom, LevelTile.SolidEdges.All);
                    BOTTOMLEFT = Layer.IsSolidWorld(Box.Left, Box.Bottom, LevelTile.SolidEdges.All);

                    // collision
                    if (UseObjects)
                    {
                        TOPRIGHT |= Objects.IsSolidPoint(Box.Right, Box.Top, this, CollidesWith);
                        TOPLEFT |= Objects.IsSolidPoint(Box.Left, Box.Top, this, CollidesWith);
                        BOTTOMRIGHT |= Objects.IsSolidPoint(Box.Right, Box.Bottom, this, CollidesWith);
                        BOTTOMLEFT |= Objects.IsSolidPoint(Box.Left, Box.Bottom, this, CollidesWith);
                    }
                    
                    
                    if (TOPLEFT) stuck += 1;
                    if (TOPRIGHT) stuck += 1;
                    if (BOTTOMLEFT) stuck += 1;
                    if (BOTTOMRIGHT) stuck += 1;

                    // is the entire box solid
                    if (stuck == 4)
                    {
                        // Fully embedded: there is no open corner to steer towards, so the
                        // position is left as it is.
                        return;
                    }
                    else if (stuck == 3)
                    {
                        // move toward the corner that's not busted
                        int Horzstep = 0;
                        int Vertstep = 0;

                        // find the open corner and move toward it
                        if (TOPLEFT == false)
                        {
                            Horzstep = -1;
                            Vertstep = -1;
                        }
                        if (TOPRIGHT == false)
                        {
                            Horzstep = 1;
                            Vertstep = -1;
                        }
                        if (BOTTOMLEFT == false)
                        {
                            Horzstep = -1;
                            Vertstep = 1;
                        }
                        if (BOTTOMRIGHT == false)
                        {
                            Horzstep = 1;
                            Vertstep = 1;
                        }
                        
                        // Diagonal one-pixel step towards the open corner, e.g. with only TOPRIGHT
                        // open the box moves (+1, -1).
                        mPosition.X += Horzstep;
                        mPosition.Y += Vertstep;
                    }
                    else if (stuck == 2)
                    {
                        // one side solid?
                        if (TOPRIGHT && BOTTOMRIGHT)
                        {
                            // When a whole side is solid the box steps one pixel away from it. A
                            // box sunk 5 pixels into the floor rises 1 pixel per pass and is free
                            // after 5 passes, while a diagonal pair of solid corners leaves the
                            // loop without moving.
                            mPosition.X -= 1;
                        }
                        else if (TOPLEFT && BOTTOMLEFT)
                        {
                            mPosition.X += 1;
                        }
                        else if (BOTTOMRIGHT && BOTTOMLEFT)
                        {
                            mPosition.Y -= 1;
                        }
                        else if (TOPLEFT && TOPRIGHT)
                        {
                            mPosition.Y += 1;
                        }
                        else
                        {
                            // can't be solved this way!
                            break;
                        }
                    }
                    else if (stuck == 1)
                    {
                        // move away from the corner?
                        int Horzstep = 0;
                        int Vertstep = 0;

                        // Exactly one corner is solid, so the box steps diagonally away from it,
                        // e.g. TOPRIGHT solid gives (-1, +1).
                        if (TOPRIGHT)
                        {
                            Horzstep = -1;
                            Vertstep = 1;
                        }
                        if (TOPLEFT)
                        {
                            Horzstep = 1;
                            Vertstep = 1;
                        }
                        if (BOTTOMRIGHT)
                        {
                            Horzstep = -1;
                            Vertstep = -1;
                        }
                        if (BOTTOMLEFT)
                        {
                            Horzstep = 1;
                            Vertstep = -1;
                        }
                       
                        mPosition.X += Horzstep;
                        mPosition.Y += Vertstep;
                    }
                    
                    // Only passes that did not return or break reach this count.
                    Counter++;
                }
                while (Counter < 32 && stuck > 0);
            }
        }

        /// <summary>
        /// How TestCollision reacts when an axis is blocked: Stop zeroes that axis's step for the
        /// rest of the movement, Slide keeps it so later sub-steps try again, and First returns the
        /// position immediately.
        /// </summary>
        public enum CollisionTestType
        {
            Stop,
            Slide,
            First
        }
        /// <summary>
        /// Object overrides Map when both hit in the same sub-step, because the object test runs
        /// after the tile test.
        /// </summary>
        public enum CollisionType
        {
            None,
            Map,
            Object
        }

        /// <summary>
        /// TestCollision is used to compute collision for the object.  Given a position (Movement) and a collision type to
        /// compute, this routine will change the position of the object to match the computed collision.
        /// </summary>
        /// <param name="Layer"></param>
        /// <param name="Movement"></param>
        /// <param name="instruction"></param>
        /// <returns></returns>
        public virtual Vector TestCollision(GridLayer Layer, DynamicCollision Objects, ref Vector Movement, CollisionTestType instruction)
        {
            bool UseObjects = true;
            if (Objects == null)
            {
                UseObjects = false;
            }

            // One pixel smaller than the box, so Right and Bottom are its last pixels.
            int sx = (this.xColSize - 1);
            int sy = (this.yColSize - 1);

            bool CurrentCollision;
            CollisionType WhatType;

            // tracking
            Vector NewPosition = mPosition;
            // NewPosition is the last accepted position and TestPosition the candidate; when an
            // axis is blocked, that axis of TestPosition is copied back from NewPosition.
            Vector TestPosition = mPosition;
            Rectangle OldBox = new Rectangle((int)(mPosition.X + xColOffset), (int)(mPosition.Y + yColOffset), sx, sy);
            Rectangle TestBox = OldBox;
            // Tile-space bounds of the accepted box. A sub-step only tests tiles when its leading
            // edge moves into a different tile row or column from these, so a tile the box already
            // overlaps when it starts does not stop it.
            Rectangle OldBoxTiles = Layer.WorldToTile(TestBox);
            Rectangle NewBoxTiles = OldBoxTiles;

            // True when X has the larger magnitude; that axis then moves one pixel per sub-step
            // and is tested first. On a tie, Y leads.
            bool XisSlowest = Math.Abs(Movement.X) > Math.Abs(Movement.Y);
            // Example: a movement of (5.5, 2.2) gives 5 whole units, plus 1 for the fractional
            // last step, making 6 sub-steps.
            int MovementUnits = (XisSlowest ? (int)Math.Abs(Movement.X) : (int)Math.Abs(Movement.Y)); // beyond MovementUnits, the next move is a fraction of sx/sy

            // Zero movement still runs one sub-step, whose object test can still record an
            // overlap.
            MovementUnits += 1;

            // Ratio for the slowest one
            float Ratio = 0.0f;
            // Ratio is the other axis's movement per pixel of the leading axis, 2.2 / 5.5 = 0.4 in
            // the example; the 0.0001 guard leaves it at 0 for tiny or zero movement instead of
            // dividing by it.
            if (XisSlowest)
            {
                if (Math.Abs(Movement.X) > 0.0001f)
                {
                    Ratio = Math.Abs(Movement.Y / Movement.X);
                }
            }
            else
            {
                if (Math.Abs(Movement.Y) > 0.0001f)
                {
                    Ratio = Math.Abs(Movement.X / Movement.Y);
                }
            }

            // normalized based on the faster one
            float xScale = (float) Math.Sign(Movement.X);
            // Per-sub-step deltas: the leading axis steps by its sign (1, 0 or -1) and the other
            // by its sign times Ratio, so the example steps by (1, 0.4).
            float yScale = (float) Math.Sign(Movement.Y);

            // we are moving slowest on the X axis
            if (XisSlowest) { yScale = yScale * Ratio; }
            else xScale *= Ratio;

            // this is the routine that does tile collision detection.  we are constantly checking against the old box
            // to see when the next move will be in a different tile.  Also check the future collision off the edges
            // of the box->if it's the same as it's going to be in the next move, we're wasting time.  If it's new,
            // now we've got to check map collision and object collision (objects are after map)
            while (MovementUnits > 0)
            {

                // if this is the last move, make the speed less than normal (fractional)
                if (MovementUnits == 1)
                {
                    // On the final sub-step both deltas shrink by the leading axis's fractional
                    // part: 5.5 leaves 0.5, so the example's last step is (0.5, 0.2) and the total
                    // is (5.5, 2.2). Math.Abs keeps the direction in the scales, so Truncate(-5.5)
                    // is -5 and the leftover of -0.5 becomes 0.5.
                    float Leftover;
                    if (XisSlowest) Leftover = Movement.X - (float)Math.Truncate(Movement.X);
                    else Leftover = Movement.Y - (float)Math.Truncate(Movement.Y);

                    xScale *= Math.Abs(Leftover);
                    yScale *= Math.Abs(Leftover);
                }

                // east x
                if (XisSlowest)
                {
                    // X leads: within each sub-step X moves and is tested, then Y.
                    TestPosition.X = TestPosition.X + xScale;
                    TestBox.X = (int)TestPosition.X + xColOffset;
                    NewBoxTiles = Layer.WorldToTile(TestBox);
                    CurrentCollision = false;
                    WhatType = CollisionType.None;
                    // An xScale of 0 takes the else branch, but that test requires xScale below 0,
                    // so an axis that is not moving never registers a tile hit.
                    if (xScale > 0)
                    {
                        if (NewBoxTiles.Right != OldBoxTiles.Right)
                        {
                            // Moving right checks the tile column under the box's last pixel,
                            // across every tile row the box spans, for a solid Left edge.
                            int RightmostTileX = Layer.WorldToTile((float)TestBox.Right, 0.0f).X;
                            int TopTileY = Layer.WorldToTile(0.0f, (float)TestBox.Top).Y;
                            int BottomTileY = Layer.WorldToTile(0.0f, (float)TestBox.Bottom).Y;

                            for (int y = TopTileY; y <= BottomTileY; y++)
                            {
                                if (xScale > 0 && ((Layer.GetTile(RightmostTileX, y).mSolid & LevelTile.SolidEdges.Left) != 0) ||
                                    (((xScale < 0) && (Layer.GetTile(RightmostTileX, y).mSolid & LevelTile.SolidEdges.Right) != 0)))
                                {
                                    CurrentCollision = true;
                                    WhatType = CollisionType.Map;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (NewBoxTiles.Left != OldBoxTiles.Left)
                        {
                            // Moving left checks the column one pixel to the left of the box for a
                            // solid Right edge.
                            int LeftmostTileX = Layer.WorldToTile((float)TestBox.Left - 1, 0.0f).X;
                            int TopTileY = Layer.WorldToTile(0.0f, (float)TestBox.Top).Y;
                            int BottomTileY = Layer.WorldToTile(0.0f, (float)TestBox.Bottom).Y;

                            for (int y = TopTileY; y <= BottomTileY; y++)
                            {
                                if (xScale > 0 && ((Layer.GetTile(LeftmostTileX, y).mSolid & LevelTile.SolidEdges.Left) != 0) ||
                                    (((xScale < 0) && (Layer.GetTile(LeftmostTileX, y).mSolid & LevelTile.SolidEdges.Right) != 0)))
                                {
                                    CurrentCollision = true;
                                    WhatType = CollisionType.Map;
                                }
                            }
                        }
                    }

                    if (UseObjects)
                    {
                        // The object test covers the whole moved box whatever the direction, so an
                        // object overlapping the box blocks this axis even when its step is zero;
                        // every hit is added to CollidedWith, once per sub-step.
                        Dynamic DynamicObject = Objects.IsSolidRect(TestBox, this, CollidesWith);
                        if (DynamicObject != null)
                        {
                            mCollidedObjects.Add(DynamicObject);
                            CurrentCollision = true;
                            WhatType = CollisionType.Object;
                        }
                    }

                    if (CurrentCollision)
                    {
                        // reset to non colliding
                        TestPosition.X = NewPosition.X;
                        // Only this axis is undone, and the other axis still moves in this
                        // sub-step, which lets the box slide along a wall.
                        TestBox.X = (int)TestPosition.X + xColOffset;

                        // A zero xScale counts as a block on the right.
                        if (xScale < 0) collisionL = WhatType;
                        else collisionR = WhatType;

                        // don't slide
                        if (instruction == CollisionTestType.Stop)
                        {
                            // With Stop this axis stays still for all remaining sub-steps while
                            // the other axis keeps moving.
                            xScale = 0;
                        }

                        if (instruction == CollisionTestType.First)
                        {
                            // First returns before the other axis moves in this sub-step, and any
                            // remaining sub-steps are dropped.
                            return TestPosition;
                        }
                    }

                    // north y
                    TestPosition.Y = TestPosition.Y + yScale;
                    // Y follows with matching tests: moving down checks the row under the box's
                    // bottom pixel for Top edges, and moving up checks the row one pixel above the
                    // box for Bottom edges.
                    TestBox.Y = (int)TestPosition.Y + yColOffset;

                    NewBoxTiles = Layer.WorldToTile(TestBox);
                    CurrentCollision = false;
                    WhatType = CollisionType.None;
                    // As with X, a yScale of 0 takes the upward branch but can never match its
                    // tile condition.
                    if (yScale > 0)
                    {
                        if (NewBoxTiles.Bottom != OldBoxTiles.Bottom)
                        {
                            int BottomMostTileY = Layer.WorldToTile(0, (float)TestBox.Bottom).Y;
                            int LeftmostTileX = Layer.WorldToTile((float)TestBox.Left, 0.0f).X;
                            int RightmostTileX = Layer.WorldToTile((float)TestBox.Right, 0.0f).X;
                            for (int x = LeftmostTileX; x <= RightmostTileX; x++)
                            {
                                if (yScale > 0 && ((Layer.GetTile(x, BottomMostTileY).mSolid & LevelTile.SolidEdges.Top) != 0) ||
                                    (((yScale < 0) && (Layer.GetTile(x, BottomMostTileY).mSolid & LevelTile.SolidEdges.Bottom) != 0)))
                                {
                                    CurrentCollision = true;
                                    WhatType = CollisionType.Map;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (NewBoxTiles.Top != OldBoxTiles.Top)
                        {
                            int TopMostTileY = Layer.WorldToTile(0, (float)TestBox.Top - 1).Y;
                            int LeftmostTileX = Layer.WorldToTile((float)TestBox.Left, 0.0f).X;
                            int RightmostTileX = Layer.WorldToTile((float)TestBox.Right, 0.0f).X;
                            for (int x = LeftmostTileX; x <= RightmostTileX; x++)
                            {
                                if (yScale > 0 && ((Layer.GetTile(x, TopMostTileY).mSolid & LevelTile.SolidEdges.Top) != 0) ||
                                    (((yScale < 0) && (Layer.GetTile(x, TopMostTileY).mSolid & LevelTile.SolidEdges.Bottom) != 0)))
                                {
                                    CurrentCollision = true;
                                    WhatType = CollisionType.Map;
                                }
                            }
                        }
                    }

                    if (UseObjects)
                    {
                        Dynamic DynamicObject = Objects.IsSolidRect(TestBox, this, CollidesWith);
                        if (DynamicObject != null)
                        {
                            mCollidedObjects.Add(DynamicObject);
                            CurrentCollision = true;
                            WhatType = CollisionType.Object;
                        }
                    }

                    if (CurrentCollision)
                    {
                        // reset to non colliding
                        TestPosition.Y = NewPosition.Y;
                        TestBox.Y = (int)TestPosition.Y + yColOffset;

                        // A zero yScale counts as a block below.
                        if (yScale < 0) collisionU = WhatType;
                        else collisionD = WhatType;

                        // don't slide
                        if (instruction == CollisionTestType.Stop)
                        {
                            yScale = 0;
                        }

                        if (instruction == CollisionTestType.First)
                        {
                            return TestPosition;
                        }
                    }

                }
                else
                {
                    // north y
                    TestPosition.Y = TestPosition.Y + yScale;
                    // Y leads: the same two axis tests run in the opposite order, so a block on Y
                    // is decided before X moves in that sub-step.
                    TestBox.Y = (int)TestPosition.Y + yColOffset;

                    NewBoxTiles = Layer.WorldToTile(TestBox);
                    CurrentCollision = false;
                    WhatType = CollisionType.None;
                    if (yScale > 0)
                    {
                        if (NewBoxTiles.Bottom != OldBoxTiles.Bottom)
                        {
                            int BottomMostTileY = Layer.WorldToTile(0, (float)TestBox.Bottom).Y;
                            int LeftmostTileX = Layer.WorldToTile((float)TestBox.Left, 0.0f).X;
                            int RightmostTileX = Layer.WorldToTile((float)TestBox.Right, 0.0f).X;

                            for (int x = LeftmostTileX; x <= RightmostTileX; x++)
                            {
                                if (yScale > 0 && ((Layer.GetTile(x, BottomMostTileY).mSolid & LevelTile.SolidEdges.Top) != 0) ||
                                    (((yScale < 0) && (Layer.GetTile(x, BottomMostTileY).mSolid & LevelTile.SolidEdges.Bottom) != 0)))
                                {
                                    CurrentCollision = true;
                                    WhatType = CollisionType.Map;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (NewBoxTiles.Top != OldBoxTiles.Top)
                        {
                            int TopMostTileY = Layer.WorldToTile(0, (float)TestBox.Top - 1).Y;
                            int LeftmostTileX = Layer.WorldToTile((float)TestBox.Left, 0.0f).X;
                            int RightmostTileX = Layer.WorldToTile((float)TestBox.Right, 0.0f).X;

                            for (int x = LeftmostTileX; x <= RightmostTileX; x++)
                            {
                                if (yScale > 0 && ((Layer.GetTile(x, TopMostTileY).mSolid & LevelTile.SolidEdges.Top) != 0) ||
                                    (((yScale < 0) && (Layer.GetTile(x, TopMostTileY).mSolid & LevelTile.SolidEdges.Bottom) != 0)))
                                {
                                    CurrentCollision = true;
                                    WhatType = CollisionType.Map;
                                }
                            }
                        }
                    }

                    if (UseObjects)
                    {
                        Dynamic DynamicObject = Objects.IsSolidRect(TestBox, this, CollidesWith);
                        if (DynamicObject != null)
                        {
                            mCollidedObjects.Add(DynamicObject);
                            CurrentCollision = true;
                            WhatType = CollisionType.Object;
                        }
                    }

                    if (CurrentCollision)
                    {
                        // reset to non colliding
                        TestPosition.Y = NewPosition.Y;
                        TestBox.Y = (int)TestPosition.Y + yColOffset;

                        if (yScale < 0) collisionU = WhatType;
                        else collisionD = WhatType;

                        // don't slide
                        if (instruction == CollisionTestType.Stop)
                        {
                            yScale = 0;
                        }

                        if (instruction == CollisionTestType.First)
                        {
                            return TestPosition;
                        }
                    }


                    // east x
                    TestPosition.X = TestPosition.X + xScale;
                    // X after Y, with the same tile, object and block handling as the X test in
                    // the branch above.
                    TestBox.X = (int)TestPosition.X + xColOffset;
                    NewBoxTiles = Layer.WorldToTile(TestBox);
                    CurrentCollision = false;
                    WhatType = CollisionType.None;
                    if (xScale > 0)
                    {
                        if (NewBoxTiles.Right != OldBoxTiles.Right)
                        {
                            int RightmostTileX = Layer.WorldToTile((float)TestBox.Right, 0.0f).X;
                            int TopTileY = Layer.WorldToTile(0.0f, (float)TestBox.Top).Y;
                            int BottomTileY = Layer.WorldToTile(0.0f, (float)TestBox.Bottom).Y;

                            for (int y = TopTileY; y <= BottomTileY; y++)
                            {
                                if (xScale > 0 && ((Layer.GetTile(RightmostTileX, y).mSolid & LevelTile.SolidEdges.Left) != 0) ||
                                    (((xScale < 0) && (Layer.GetTile(RightmostTileX, y).mSolid & LevelTile.SolidEdges.Right) != 0)))
                                {
                                    CurrentCollision = true;
                                    WhatType = CollisionType.Map;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (NewBoxTiles.Left != OldBoxTiles.Left)
                        {
                            int LeftmostTileX = Layer.WorldToTile((float)TestBox.Left - 1, 0.0f).X;
                            int TopTileY = Layer.WorldToTile(0.0f, (float)TestBox.Top).Y;
                            int BottomTileY = Layer.WorldToTile(0.0f, (float)TestBox.Bottom).Y;

                            for (int y = TopTileY; y <= BottomTileY; y++)
                            {
                                if (xScale > 0 && ((Layer.GetTile(LeftmostTileX, y).mSolid & LevelTile.SolidEdges.Left) != 0) ||
                                    (((xScale < 0) && (Layer.GetTile(LeftmostTileX, y).mSolid & LevelTile.SolidEdges.Right) != 0)))
                                {
                                    CurrentCollision = true;
                                    WhatType = CollisionType.Map;
                                }
                            }
                        }
                    }

                    if (UseObjects)
                    {
                        Dynamic DynamicObject = Objects.IsSolidRect(TestBox, this, CollidesWith);
                        if (DynamicObject != null)
                        {
                            mCollidedObjects.Add(DynamicObject);
                            CurrentCollision = true;
                            WhatType = CollisionType.Object;
                        }
                    }

                    if (CurrentCollision)
                    {
                        // reset to non colliding
                        TestPosition.X = NewPosition.X;
                        TestBox.X = (int)TestPosition.X + xColOffset;

                        if (xScale < 0) collisionL = WhatType;
                        else collisionR = WhatType;

                        // don't slide
                        if (instruction == CollisionTestType.Stop)
                        {
                            xScale = 0;
                        }

                        if (instruction == CollisionTestType.First)
                        {
                            return TestPosition;
                        }
                    }
                }

                // set new position
                NewPosition = TestPosition;
                // Accepting the step also resets the tile baseline, so the next sub-step tests
                // only tiles it newly enters.
                OldBox = TestBox;
                OldBoxTiles = Layer.WorldToTile(TestBox);

                MovementUnits--;
            }

            // The caller commits this position; TestCollision itself changes only the collision
            // flags and CollidedWith.
            return TestPosition;
        }

        public override void Draw(int screenX, int screenY, float zoom, System.Drawing.Color color)
        {
            // Both branches place the collision box, shifted by the screen offset and then scaled
            // as a whole by zoom: box (88, 172, 24, 28) with offset (-40, 10) and zoom 2 gives
            // (96, 364, 48, 56).
            if (mSurface != null)
            {
                Surface Screen = Video.Screen;
                // The source covers the sprite size from the surface's top-left corner, while the
                // destination takes the collision box's size.
                System.Drawing.Rectangle source = new System.Drawing.Rectangle(0, 0, mSpriteWidth, mSpriteHeight);
                System.Drawing.Rectangle dest = Box();
                dest.X += screenX;
                dest.Y += screenY;
                dest.X = (int)((float)dest.X * zoom);
                dest.Y = (int)((float)dest.Y * zoom);
                dest.Width = (int)((float)dest.Width * zoom);
                dest.Height = (int)((float)dest.Height * zoom);
                Screen.Blit(mSurface, dest, source);
            }
            else
            {
                // draw a fake rectangle
                Rectangle bounds = Box();
                bounds.X += screenX;
                bounds.Y += screenY;
                bounds.X = (int)((float)bounds.X * zoom);
                bounds.Y = (int)((float)bounds.Y * zoom);
                bounds.Width = (int)((float)bounds.Width * zoom);
                bounds.Height = (int)((float)bounds.Height * zoom);
                // Without a surface, an outline of the box is drawn instead.
                VectorRenderer.DrawRect(bounds, Color.Azure);
            }
        }

        /// <summary>
        /// Despawn
        /// </summary>
        public void Despawn()
        {
            // Removal is handed to the layer as a deferred request; mLayer must have been set
            // through Layer beforehand.
            mLayer.RemoveEntityDeferred(this);
        }
    }
}
