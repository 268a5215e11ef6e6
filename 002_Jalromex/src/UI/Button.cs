/*
 * An on-screen button that turns mouse clicks into press and release messages, sent through the UI
 * manager to the parent named in its init data. HandleInput drives the pressed state each frame,
 * and Draw renders that state. Draw paints a base box image that changes while pressed, then an
 * optional sprite and optional centred text. A sticky button stays down after a click and comes up
 * on the next click; any other button comes up as soon as the left button is no longer held.
 */
using System.Drawing;

using SdlDotNet.Core;
using SdlDotNet.Input;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;

using Jalromex.Input;
using Jalromex.Drawing;

namespace Jalromex.UI
{
    public class Button : Widget
    {
        private bool mPressed;

        private Surface mSurface;
        private GLSprite mSprite;

        private ButtonInitData mData;

        private bool mDebounce;

        public GLSprite Sprite { get { return mSprite ; } }
        public bool Sticky { get { return mData.Sticky; } }

        public Button( UI manager, Rectangle rect, ButtonInitData initData )
            : base( manager, rect, initData )
        {
            // Cache data
            mData = initData;

            // Some sort of image button
            if ( initData.Image )
            {
                // The resource path is joined to DataPath by plain concatenation, not
                // Path.Combine.
                mSurface = new Surface( Program.DataPath + initData.ImageResource ) ;
                mSprite = new GLSprite( mSurface ) ;
            }
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool bHandled = base.HandleInput(keys, mouse);

            if (Contains(mouse.Position))
            {
                if (mouse.LButtonJustPressed)
                {
                    if (!mPressed)
                    {
                        Press();
                        bHandled = true;
                    }
                    else
                    {
                        // A second click inside a sticky button that is already down releases it.
                        if (mData.Sticky && mPressed)
                        {
                            Release();
                        }
                    }
                }
            }

            if (mPressed)
            {
                // While the press that set mDebounce is still held, input is reported as handled.
                // Once the left button is let go, the debounce clears, so a later hold cannot
                // consume input, and a non-sticky button releases even if the pointer has left it.
                if (mouse.LButtonHeld && mDebounce)
                {
                    bHandled = true;
                }
                else
                {
                    mDebounce = false;

                    if (!mData.Sticky)
                    {
                        Release();
                    }
                }
            }

            return bHandled;
        }

        private void Press()
        {
            mPressed = true;

            // None suppresses the message; the two data values and the button's name travel with
            // it.
            if (mData.OnPressedMessage != MessageType.None)
            {
                Manager.SendMessage(this, mData.Parent, mData.OnPressedMessage,
                                   mData.OnPressedMessageData1,
                                   mData.OnPressedMessageData2,
                                   mData.Name);
            }

            // Set after the message is sent, so the release branch in HandleInput waits while this
            // press is held.
            mDebounce = true;
        }

        private void Release()
        {
            mPressed = false;

            if (mData.OnReleasedMessage != MessageType.None)
            {
                Manager.SendMessage(this, mData.Parent, mData.OnReleasedMessage,
                                   mData.OnReleasedMessageData1,
                                   mData.OnReleasedMessageData2,
                                   mData.Name);
            }
        }

        public override void Draw(Point location, Color color)
        {
            Point localPosition = GetRelativePos(location);

            Point imageOffset = new Point(0, 0);

            if (!mPressed)
            {
                // With no base image for the current state, nothing is drawn, not even the sprite
                // or text.
                if (Manager.BaseButtonImage == null)
                    return;
                Rectangle newRect = LocalRect;
                newRect.X += location.X;
                newRect.Y += location.Y;
                Manager.BaseButtonImage.DrawInside(newRect, color);
            }
            else
            {
                if (Manager.BaseButtonPressedImage == null)
                    return;
                Rectangle newRect = LocalRect;
                newRect.X += location.X;
                newRect.Y += location.Y;
                Manager.BaseButtonPressedImage.DrawInside(newRect, color);
                // The pressed sprite is drawn one pixel lower.
                imageOffset.X = 0;
                imageOffset.Y = 1;
            }

            if (mData.Image)
            {
                mSprite.Draw(new Point(localPosition.X + imageOffset.X,
                                      localPosition.Y + imageOffset.Y));
            }

            if (mData.Text)
            {
                // Centres the text: for a Width of 100 and a text width of 40, cx is 50 - 20 = 30,
                // then shifted by the base image's border, which is read in both states.
                int cx = Width / 2;
                cx -= Manager.Font.GetStringWidth(mData.TextResource) / 2;
                int cy = Height / 2;
                cy -= Manager.Font.LineHeight / 2;
                Manager.Font.PrintString(mData.TextResource,
                                       localPosition.X + Manager.BaseButtonImage.Border + cx,
                                       localPosition.Y + Manager.BaseButtonImage.Border + cy,
                                       color);
            }
        }
    }
}
