/*
 * Handles a door piece of scenery that is either closed or swung open to one side, with the side
 * chosen from where the opener stands. The constructor and TakeHit both call Open, ToggleOpen
 * switches between Open and Close, and the sign stored in mOpen decides both passability and which
 * open sprite Draw uses. Health ties the two states together: an open door is set to zero health,
 * Close raises it back to at least 1, and a hit on a closed door at zero health opens it instead
 * of breaking through.
 */
using System.Drawing;

using SdlDotNet.Graphics;
using Jalromex;
using Jalromex.Animationery;
using Jalromex.Entities;
using SdlDotNet.Core;

namespace DoomCottage
{
    internal class Door : Scenery
    {
        /// <summary>
        /// Open sprite used when the door is not horizontal, and for a horizontal door when mOpen
        /// is negative; the constructor chooses which resource it copies.
        /// </summary>
        Animation mOpenAnimation = new Animation();
        /// <summary>
        /// Second open sprite, loaded only for horizontal doors and drawn when mOpen is positive.
        /// </summary>
        Animation mOpenAnimation2 = new Animation();

        public bool IsOpen { get { return mOpen != 0; } }

        /// <summary>
        /// 0 means closed; -1 or +1 records which side the door swung to, as set in Open.
        /// </summary>
        int mOpen = 0;


        /// <summary>
        /// A door can be walked through while open or while its health is zero, even if mOpen is 0.
        /// </summary>
        public override bool Passable
        {
            get
            {
                return IsOpen || mHealth == 0;
            }
        }

        public Door(int type, int id, EI_Scenery initData)
            : base(type, id, initData)
        {
            if (mHorizontal)
            {
                mOpenAnimation.CopyFrom(AnimationResourceHandler.GetAnimation("resources/animations/door-v-down"));
                mOpenAnimation2.CopyFrom(AnimationResourceHandler.GetAnimation("resources/animations/door-v-up"));
            }
            else
                mOpenAnimation.CopyFrom(AnimationResourceHandler.GetAnimation("resources/animations/door-h"));

            // Doors start open, swung relative to their own position. Open plays sounds only in
            // game, so level setup stays silent. Health is then set to zero so the base class
            // treats the door as broken through until Close restores it.
            Open(Position);
            mHealth = 0;
        }

        public override bool IsDoor
        {
            get
            {
                return true;
            }
        }

        public override void TakeHit(Vector fromPosition)
        {
            base.TakeHit(fromPosition);

            // The base hit has already taken one point of health. A closed door that has just
            // reached zero is forced open, swinging away from the side the hit came from.
            // Otherwise only the handle rattle is played.
            if (!IsOpen && mHealth==0)
                Open(fromPosition);
            else
                Program.Sound.PlayDoorHandleSound(X, Y);
        }

        public void ToggleOpen(Vector fromPosition)
        {
            if (IsOpen)
                Close();
            else
                Open(fromPosition);
        }

        public void Open(Vector fromPosition)
        {
            if (Program.Instance.InGame)
            {
                Program.Sound.PlayDoorHandleSound(X, Y);
                Program.Sound.PlayDoorOpenSound(X, Y);
            }

            // For a horizontal door, an opener above the centre (smaller Y) gives -1 and one below
            // gives +1. For a vertical door, an opener left of centre gives +1 and one to the
            // right gives -1.
            if (Horizontal)
            {
                if (fromPosition.Y < GetCentre().Y)
                    mOpen = -1;
                else
                    mOpen = +1;
            }
            else
            {
                if (fromPosition.X < GetCentre().X)
                    mOpen = +1;
                else
                    mOpen = -1;
            }

        }

        public void Close()
        {
            Program.Sound.PlayDoorCloseSound(X, Y);
            mOpen = 0;

            // Raising health to 1 makes Passable false again once the door is shut, because
            // Passable also accepts zero health.
            if (mHealth <= 0)
                mHealth = 1;
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            // Next()%5 is 0 to 4, so with the -2 the shake moves the sprite by -2 to +2 pixels on
            // each axis.
            if (mShakeTimer > 0)
            {
                screenX -= 2;
                screenX += Program.Rand.Next() % 5;
                screenY -= 2;
                screenY += Program.Rand.Next() % 5;
            }
            
            
            
            if (mOpen != 0)
            {
                if (Horizontal)
                {
                    if (mOpen < 0)
                        mOpenAnimation.DrawScaledBatcher(
                            screenX,
                            screenY,
                            mOpenAnimation.CurrentFrame,
                            null,
                            zoom,
                            false,
                            false,
                            System.Drawing.Color.FromArgb((int)mAlpha, color));
                    else
                        mOpenAnimation2.DrawScaledBatcher(
                            screenX,
                            screenY,
                            mOpenAnimation.CurrentFrame,
                            null,
                            zoom,
                            false,
                            false,
                            System.Drawing.Color.FromArgb((int)mAlpha, color));
                     
                }
                else
                    mOpenAnimation.DrawScaledBatcher(
                            screenX,
                            screenY,
                            mOpenAnimation.CurrentFrame,
                            null,
                            zoom,
                            (mOpen < 0),
                            false,
                            System.Drawing.Color.FromArgb((int)mAlpha, color));
                    
            }
            else
                mAnim.DrawScaledBatcher(
                            screenX,
                            screenY,
                            mOpenAnimation.CurrentFrame,
                            null,
                            zoom,
                            false,
                            false,
                            System.Drawing.Color.FromArgb((int)mAlpha, color));
        }       
    }
}
