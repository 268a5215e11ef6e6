/*
 * A vertical scroll bar whose thumb position maps to a pixel offset into content taller than the
 * widget. Square up and down buttons of side Size sit at each end. The thumb moves in the track
 * between them, and its position is stored as mYPos, measured from the track's top. Recalibrate
 * sizes the thumb from DataHeight against the visible height. HandleInput moves the thumb by
 * clicks and drags and clamps it. StartY converts the thumb position back into a content offset.
 */
using System;
using System.Drawing;
using Jalromex.Input;

namespace Jalromex.UI
{
    public class ScrollBarYInitData : WidgetInitData
    {
        /// <summary>
        /// Width of the bar and side length of each end button; default 10.
        /// </summary>
        int mSize = 10;
        /// <summary>
        /// Total height of the scrolled content in pixels. It is compared with the widget height to
        /// size the thumb.
        /// </summary>
        int mDataHeight;

        public ScrollBarYInitData ()
	        {
		
	        }

        public int Size
        {
            get { return mSize; }
            set { mSize = value; }
        }

        public int DataHeight
        {
            get { return mDataHeight; }
            set { mDataHeight = value; }
        }
    }

    public class ScrollBarY : Widget
    {
        ScrollBarYInitData mData;

        /// <summary>
        /// Set on the first press inside the bar and cleared only once the left button is up, so
        /// one press triggers at most one button step.
        /// </summary>
        bool mDebounce = false;

        /// <summary>
        /// Thumb length in pixels. Only Recalibrate sets it, so it stays 0 until that is called.
        /// </summary>
        int mScrollButtonSize;
        int mYPos;

        /// <summary>
        /// Offset from the mouse Y to the thumb position at grab time. It keeps the grab point
        /// under the cursor while dragging.
        /// </summary>
        int mYGrabRecord;

        bool mUpPressed = false;
        bool mDownPressed = false;
        bool mScrollerPressed = false;

        public ScrollBarY(UI manager, Rectangle localRect, ScrollBarYInitData initData)
            : base(manager, localRect, initData)
        {
            mData = initData;
        }

        public int DataHeight
        {
            get { return mData.DataHeight; }
            set { mData.DataHeight = value; }
        }

        public int StartY
        {
            get 
            {
                // Maps the thumb position proportionally onto DataHeight plus 10. Example: a
                // 100-pixel bar with Size 10 has an 80-pixel track, so mYPos 40 with DataHeight
                // 390 gives 0.5 times 400, a StartY of 200.
                float factor = (float)mYPos / (float)ScrollBarRegionHeight;

                float adjustedFactor = (float)(DataHeight + 10);

                return (int)(adjustedFactor * factor);
            }
        }

        int ScrollBarRegionHeight
        {
            // Widget height minus the two end buttons.
            get { return VisibleHeight - 2 * mData.Size; }
        }

        int VisibleHeight
        {
            get { return LocalRect.Height; }
        }

        Rectangle mUpButtonRect
        {
            get
            {
                return new Rectangle(0, 0, mData.Size, mData.Size);
            }
        }

        Rectangle mDownButtonRect
        {
            get
            {
                return new Rectangle(0, LocalRect.Height - mData.Size, mData.Size, mData.Size);
            }
        }

        Rectangle mScrollerButtonRect
        {
            get
            {
                return new Rectangle(0, mData.Size + mYPos, mData.Size, mScrollButtonSize);
            }
        }

        Rectangle mScrollerRegion
        {
            get
            {
                // One pixel taller above and below than the thumb's travel, so the track
                // background overlaps the button edges.
                return new Rectangle(0, mData.Size - 1, mData.Size, ScrollBarRegionHeight + 2);
            }
        }

        public void Recalibrate()
        {
            if (DataHeight > VisibleHeight)
            {
                // Thumb length is the visible fraction of the content times the track length.
                // Example: 100 visible of 400 on an 80-pixel track gives 20; any result below 6 is
                // raised to 6.
                mScrollButtonSize = (int)((float)VisibleHeight / (float)DataHeight * ScrollBarRegionHeight);

                // cap scroller button size
                if (mScrollButtonSize < 6)
                {
                    mScrollButtonSize = 6;
                }

                // Shrinking content can leave the thumb past the track's end, so it is pulled back
                // to the last valid position.
                if (mYPos + mScrollButtonSize > ScrollBarRegionHeight)
                {
                    mYPos = ScrollBarRegionHeight - mScrollButtonSize;
                }
            }
            else
            {
                // no scrollbar necessary
                mYPos = 0;
                // The content fits, so the thumb fills the whole track and the clamp in
                // HandleInput keeps it at 0.
                mScrollButtonSize = ScrollBarRegionHeight;
            }
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool retVal = base.HandleInput(keys, mouse);
            // Acts only when the base widget did not consume the input.
            if (!retVal)
            {
                // handle resetting states
                if (!mouse.LButtonHeld)
                {
                    mUpPressed = false;
                    mDownPressed = false;
                    mScrollerPressed = false;
                    mDebounce = false;
                }

                if (mouse.LButtonJustPressed && Contains(mouse.Position))
                {
                    if (!mDebounce)
                    {
                        mDebounce = true;

                        // Each rectangle is local, so it is offset by WorldPosition before being
                        // tested against the mouse.
                        Rectangle scrollerButtonRect = mUpButtonRect;
                        scrollerButtonRect.X += WorldPosition.X;
                        scrollerButtonRect.Y += WorldPosition.Y;
                        if (scrollerButtonRect.Contains(mouse.Position))
                        {
                            mUpPressed = true;
                            // The end buttons step the thumb 10 pixels per press. The clamp
                            // further down keeps the result in range.
                            mYPos -= 10;
   
                        }

                        scrollerButtonRect = mDownButtonRect;
                        scrollerButtonRect.X += WorldPosition.X;
                        scrollerButtonRect.Y += WorldPosition.Y;
                        if (scrollerButtonRect.Contains(mouse.Position))
                        {
                            mDownPressed = true;
                            mYPos += 10;
                        }

                        scrollerButtonRect = mScrollerButtonRect;
                        scrollerButtonRect.X += WorldPosition.X;
                        scrollerButtonRect.Y += WorldPosition.Y;
                        if (scrollerButtonRect.Contains(mouse.Position))
                        {
                            mScrollerPressed = true;
                            mYGrabRecord = mYPos - mouse.Y;
                        }
                    }

                    retVal = true;
                }

                if (mScrollerPressed)
                {
                    mYPos = mouse.Y + mYGrabRecord;
                }

                // Keeps claiming input for the whole press, even when the drag leaves the bar.
                if (mDebounce)
                {
                    retVal = true;
                }

                // The thumb is clamped to 0 through track length minus thumb length after every
                // click or drag.
                if (mYPos < 0)
                {
                    mYPos = 0;
                }

                if (mYPos + mScrollButtonSize > ScrollBarRegionHeight)
                {
                    mYPos = ScrollBarRegionHeight - mScrollButtonSize;
                }
 
            }
            return retVal;
        }

        public override void Update()
        {

        }

        /// <summary>
        /// Draws back to front: the end buttons, then the darkened track, then the thumb on top.
        /// Whichever part is held uses the pressed image.
        /// </summary>
        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            Rectangle scrollerButtonRect = mUpButtonRect;
            scrollerButtonRect.X += LocalPosition.X + location.X;
            scrollerButtonRect.Y += LocalPosition.Y + location.Y;
            if (!mUpPressed)
            {
                Manager.BaseButtonImage.DrawInside(scrollerButtonRect, color);
            }
            else
            {
                Manager.BaseButtonPressedImage.DrawInside(scrollerButtonRect, color);
            }

            scrollerButtonRect = mDownButtonRect;
            scrollerButtonRect.X += LocalPosition.X + location.X;
            scrollerButtonRect.Y += LocalPosition.Y + location.Y;
            if (!mDownPressed)
            {
                Manager.BaseButtonImage.DrawInside(scrollerButtonRect, color);
            }
            else
            {
                Manager.BaseButtonPressedImage.DrawInside(scrollerButtonRect, color);
            }


            

            // fill in scroller region
            scrollerButtonRect = mScrollerRegion;
            scrollerButtonRect.X += LocalPosition.X + location.X;
            scrollerButtonRect.Y += LocalPosition.Y + location.Y;
            // The track keeps the same alpha, with each color channel divided by 4.
            Manager.BaseButtonPressedImage.DrawInside(scrollerButtonRect, Color.FromArgb((int)color.A, color.R / 4, color.G / 4, color.B / 4));


            // do the scroller button on top of the region
            scrollerButtonRect = mScrollerButtonRect;
            scrollerButtonRect.X += LocalPosition.X + location.X;
            scrollerButtonRect.Y += LocalPosition.Y + location.Y;
            if (!mScrollerPressed)
            {
                Manager.BaseButtonImage.DrawInside(scrollerButtonRect, color);
            }
            else
            {
                Manager.BaseButtonPressedImage.DrawInside(scrollerButtonRect, color);
            }
        }
    }
}
