/*
 * Holds the shared behaviour of props in the cottage: health, being hit and breaking, shaking,
 * fading, falling in from above, and sight lines between portals. TakeHit lowers health and calls
 * Die at zero. Die either scatters shot and plank pickups and removes the piece from the managers'
 * lists, or just advances its sprite if it is indestructible. Update runs the drop, shake and fade
 * timers that DrawOrig reads. Once health is zero the piece is passable, and Box then shrinks to
 * an empty rectangle. ApplyInitData resets all of this state from the piece's init data and is
 * called by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Entities;
using Jalromex.Animationery;

using Jalromex;

using SdlDotNet.Audio;
using SdlDotNet.Graphics;


using SdlDotNet.Core;

namespace DoomCottage
{
    public class Scenery : DoomCottageEntity
    {
        protected bool mStatic = true;
        protected int mHealth = 10;
        protected int mAmmo = 5;
        protected int mPlanks = 5;
        protected Animation mAnim = new Animation();
        /// <summary>
        /// Created and refilled by FillVisiblePortalsList, and stays null until that method runs.
        /// </summary>
        protected List<Scenery> mVisiblePortals;
        protected int mZHeight = 32;
        protected bool mHorizontal = false;
        /// <summary>
        /// Alpha currently drawn. Update moves it one step per call toward mDesiredAlpha, which the
        /// Alpha setter changes.
        /// </summary>
        protected byte mAlpha = 255;
        private byte mDesiredAlpha = 255;
        /// <summary>
        /// When false, Update never moves mAlpha, so setting Alpha has no visible effect.
        /// </summary>
        protected bool mFadeOut = true;
        protected int mFullHealth = 0;
        protected bool mIsPortal = false;
        protected bool mDestructible = true;
        protected float mShakeTimer = 0;

        /// <summary>
        /// Height above the floor while falling in after Drop. Zero means the piece is resting.
        /// </summary>
        private float mDropHeight = 0;
        private float mDropSpeed = 0;
        private float mDropTextTimer = 0;

        public void Drop()
        {
            // Starts a fall from height 32 at zero speed and shows the drop caption for 5 time
            // units.
            mDropHeight = 32;
            mDropSpeed = 0;
            mDropTextTimer = 5;
        }

        public float HealthProportion
        {
            get
            {
                // Current health as a share of the health given in the init data. For example, 4
                // of 10 gives 0.4.
                return (float)mHealth / (float)mFullHealth;
            }
        }

        public bool Destructible
        {
            get
            {
                return mDestructible;
            }
        }
        public byte Alpha
        {
            get { return mAlpha; }
            set { mDesiredAlpha = value; }
        }

        public bool Horizontal { get { return mHorizontal; } }

        public List<Scenery> VisiblePortals { get { return mVisiblePortals; } }

        public bool IsStatic { get { return mStatic; } }

        public int Health { get { return mHealth; } }

        public bool AddHealth(int amount)
        {
            // Returns false without changing health when already full. Otherwise it clamps to full
            // and steps the sprite back one frame, undoing the frame step that Die makes on
            // indestructible pieces.
            if (mHealth >= mFullHealth)
            {
                mHealth = mFullHealth;
                return false;
            }
            else
            {
                mHealth += amount;
                if (mHealth >= mFullHealth)
                    mHealth = mFullHealth;

                mAnim.PrevFrame(false);

                return true;
            }
        }

        public virtual bool IsDoor
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsPortal
        {
            get
            {
                return mIsPortal;
            }
        }

        public virtual bool Passable
        {
            get
            {
                return mHealth <= 0;
            }
        }

        /// <summary>
        /// Passable pieces return a zero-size box at their position, so they stop blocking movement
        /// and hits.
        /// </summary>
        public override Rectangle Box()
        {
            if (Passable)
                return new Rectangle(X, Y, 0, 0);

            return base.Box();
        }

        public Scenery(int type, int id, EI_Scenery initData)
            : base(type, id, initData)
        {
            ApplyInitData(initData);

            // The collision box has the sprite's size and extends upward from the entity's
            // position.
            SetCollision(0, -mSpriteHeight, mSpriteWidth, mSpriteHeight);

            CollidesWith = CollisionFlags.Dynamic | CollisionFlags.Projectile;
        }

        public void ApplyInitData(EI_Scenery initData)
        {
            mStatic = initData.Static;
            // Both current and full health come from the init data, so every reset restores full
            // health.
            mFullHealth = mHealth = initData.Health;
            mAmmo = initData.Ammo;
            mPlanks = initData.Planks;
            mZHeight = initData.ZHeight;
            mHorizontal = initData.Horizontal;
            mName = initData.Name;
            mFadeOut = initData.FadeOut;
            mDestructible = initData.Destructible;
            mIsPortal = initData.Portal;

            // Static pieces collide as scenery and the rest as furniture. The portal sight test in
            // FillVisiblePortalsList checks only against the scenery flag.
            CollisionFlags = (mStatic) ? CollisionFlags.Scenery : CollisionFlags.Furniture;

            if (initData.AnimFilename != null)
                mAnim.CopyFrom(AnimationResourceHandler.GetAnimation(initData.AnimFilename));

            mAnim.Reset();

            mShakeTimer = 0f;

            mDropHeight = 0f;
            mDropSpeed = 0f;
            mDropTextTimer = 0f;
        }

        public override void Update(float TimeInterval)
        {
            if (mDropTextTimer > 0)            
                mDropTextTimer -= TimeInterval;

            if (mDropHeight > 0)            
            {
                // The speed grows by the elapsed time each update and the height falls by that
                // speed, so the fall speeds up. On landing, every active zombie whose box overlaps
                // this piece dies.
                mDropSpeed += TimeInterval;
                mDropHeight -= mDropSpeed;
                if (mDropHeight < 0)
                {
                    mDropHeight = 0;
                    mDropSpeed = 0;
                    foreach (Zombie z in Program.Instance.Game.ZombieManager.mActiveZombies)
                    {
                        if (z.Box().IntersectsWith(Box()))                        
                            z.Die();                        
                    }                    
                }
            }

            if (mShakeTimer > 0)
                mShakeTimer -= TimeInterval;

            if (mFadeOut)
            {
                if (mAlpha < mDesiredAlpha)
                    mAlpha++;
                if (mAlpha > mDesiredAlpha)
                    mAlpha--;
            }

            base.Update(TimeInterval);
        }

        public override void Draw(int screenX, int screenY, float zoom, System.Drawing.Color color)
        {
            DrawOrig(screenX, screenY, zoom, System.Drawing.Color.FromArgb(
                        (int)mAlpha, color));
        }

        public void DrawOrig(int screenX, int screenY, float zoom, System.Drawing.Color color)
        {

            if (mDropHeight > 0)
            {
                // While falling, the piece is drawn 2 pixels higher per unit of height and faded
                // by 7 alpha per unit. At the starting height of 32 that is 64 pixels up with
                // alpha 255 - 224 = 31.
                int alpha = 255 - (int)(mDropHeight * 7);
                color = System.Drawing.Color.FromArgb(alpha , color);
                screenY -= (int)(mDropHeight * 2);
            }

            if (mShakeTimer > 0)
            {
                mAnim.DrawScaledBatcher(screenX - 2 + Program.Rand.Next() % 5, screenY - 2 + Program.Rand.Next() % 5, mAnim.CurrentFrame, null, zoom, false, false, color);
            }
            else
                mAnim.DrawScaledBatcher(screenX, screenY, mAnim.CurrentFrame, null, zoom, false, false, color);

            if (mDropTextTimer > 0)
            {
                string drawString = "NEW DROP!!!";
                int halfWidth = Program.Instance.Game.Font.GetStringWidth(drawString, 3) / 2;
                Program.Instance.Game.Font.PrintString(drawString, screenX - halfWidth, screenY-64, System.Drawing.Color.Red, true, 3f);
            }
        }

        public Point GetCentre()
        {
            Rectangle b = Box();
            // Integer centre of the current Box(). For a passable piece this is its X, Y position,
            // since the box has zero size.
            return new Point(b.Left + Box().Width / 2, Box().Top + Box().Height / 2);
        }

        public override Vector GetCentreV()
        {
            Rectangle b = Box();
            return new Vector(b.Left + Box().Width / 2, Box().Top + Box().Height / 2, 0);
        }

        public int SceneryHeight { get { return mZHeight; } }

        public override bool IsScenery
        {
            get
            {
                return true;
            }
        }

        public virtual void TakeHit(Vector fromPosition)
        {
            // Each hit shakes the piece for 0.2 time units and costs one health point, never going
            // below zero. A piece already at zero calls Die again on every hit.
            mShakeTimer = 0.2f;

            if (mHealth > 0)
                mHealth--;
            else
                mHealth = 0;

            if (mHealth == 0)
                Die();
            else
                Program.Sound.PlayWoodKnockSound(X, Y);
        }

        public void Die()
        {
            bool smashed = false;

            // Destructible pieces scatter mAmmo shot pickups and mPlanks plank pickups from their
            // centre. Each has a random horizontal velocity in [-15, 15) and an upward velocity in
            // [10, 50). The piece is then deactivated and removed from the selection and scenery
            // lists.
            if (Destructible)
            {
                for (int i = 0; i < mAmmo; i++)
                {
                    Vector v = new Vector();

                    v.X = (float)((Program.Rand.NextDouble() - 0.5) * 30);
                    v.Y = (float)((Program.Rand.NextDouble() - 0.5) * 30);
                    v.Z = (float)(10 + Program.Rand.NextDouble() * 40);

                    Program.Instance.Game.PickupManager.Spawn(GetCentreV(), v, PickupType.Shot);
                }

                for (int i = 0; i < mPlanks; i++)
                {
                    Vector v = new Vector();

                    v.X = (float)((Program.Rand.NextDouble() - 0.5) * 30);
                    v.Y = (float)((Program.Rand.NextDouble() - 0.5) * 30);
                    v.Z = (float)(10 + Program.Rand.NextDouble() * 40);

                    Program.Instance.Game.PickupManager.Spawn(GetCentreV(), v, PickupType.Plank);
                }

                Active = false;

                if (SelectionManager.Selectables.Contains(this))
                    SelectionManager.Selectables.Remove(this);

                // Furniture, meaning non-static pieces, also leaves the furniture list and plays a
                // crack sound. Every other case plays the smash sound below.
                if (!IsStatic)
                {
                    SceneryManager.Furniture.Remove(this);
                    Program.Sound.PlayWoodCrackSound(X, Y);
                    smashed = true;
                }

                SceneryManager.Scenery.Remove(this);
            }
            else
            {
                mAnim.NextFrame(false);
            }

            if (!smashed)
                Program.Sound.PlayWoodSmashSound(X, Y);
        }

        public Vector GetOppositeAccessPointTo(Vector Position)
        {
            // A piece wider than it is tall counts as vertical, and its access points sit 8 units
            // above and below its centre. Otherwise they sit 8 units left and right. This method
            // returns the point on the far side from Position. For example, with centre Y 100 and
            // Position Y 50, it gives 108.
            bool vertical = xColSize > yColSize;

            Vector v = new Vector(Box().Left + Box().Width / 2, Box().Top + Box().Height / 2, 0);

            if (vertical)
            {
                if (Position.Y < v.Y)
                    v.Y += 8;
                else
                    v.Y -= 8;
            }
            else
            {
                if (Position.X < v.X)
                    v.X += 8;
                else
                    v.X -= 8;
            }

            return v;
        }

        public Vector GetNearestAccessPointTo(Vector Position)
        {
            // Same rules as GetOppositeAccessPointTo, but picks the point on the same side as
            // Position. With centre Y 100 and Position Y 50, it gives 92.
            bool vertical = xColSize > yColSize;

            Vector v = new Vector(Box().Left + Box().Width / 2, Box().Top + Box().Height / 2, 0);

            if (vertical)
            {
                if (Position.Y < v.Y)
                    v.Y -= 8;
                else
                    v.Y += 8;
            }
            else
            {
                if (Position.X < v.X)
                    v.X -= 8;
                else
                    v.X += 8;
            }

            return v;
        }

        public float DistanceToPlayer()
        {
            return (DoomCottageGame.Player.Position - GetCentreV()).Length;
        }

        public void FillVisiblePortalsList()
        {
            // The list is reused and cleared each call, so it only holds the result of the most
            // recent call.
            if (mVisiblePortals == null)
                mVisiblePortals = new List<Scenery>();

            mVisiblePortals.Clear();

            Vector a = GetCentreV();

            foreach (Scenery s in SceneryManager.Portals)
            {
                // Casts a ray from this piece's centre to each portal's nearest access point; b
                // becomes the offset, not an end point. The portal counts as visible when the test
                // finds no scenery in the way.
                Vector b = s.GetNearestAccessPointTo(a);

                b -= a;

                Vector hit;

                if (!DoomCottageEntity.TestCollision(
                    ObjectCollision,
                    this,
                    ref a,
                    ref b,
                    out hit,
                    CollisionFlags.Scenery))                
                    mVisiblePortals.Add(s);
                
            }
        }
    }
}
