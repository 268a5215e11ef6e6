/*
 * Samples the SDL mouse position and its left, middle and right buttons. Each Update moves the
 * current sample into the previous one before reading a new sample. Keeping the two samples gives
 * the per-frame Movement and the JustPressed edges, so Update should run once per frame before
 * these properties are read. Calling it twice between reads turns the previous sample into the
 * current one and loses a press edge. The X, Y and Position setters overwrite only the current
 * sample, and Movement includes that override.
 */
using SdlDotNet.Input;

namespace Jalromex.Input
{
    public class MouseStateRecorder
    {
        int mPrevX;
        int mPrevY;
        int mCurrX;
        int mCurrY;

        bool mPrevLButtonDown;
        bool mPrevMButtonDown;
        bool mPrevRButtonDown;
        bool mCurrLButtonDown;
        bool mCurrMButtonDown;
        bool mCurrRButtonDown;

        /// <summary>
        /// The previous and current samples start equal, so the first frame reports zero Movement
        /// and no JustPressed button, even if a button is already down.
        /// </summary>
        public MouseStateRecorder()
        {
            mCurrX = mPrevX = Mouse.MousePosition.X;
            mCurrY = mPrevY = Mouse.MousePosition.Y;
            mPrevLButtonDown = Mouse.IsButtonPressed(MouseButton.PrimaryButton);
            mPrevMButtonDown = Mouse.IsButtonPressed(MouseButton.MiddleButton);
            mPrevRButtonDown = Mouse.IsButtonPressed(MouseButton.SecondaryButton);
            mCurrLButtonDown = Mouse.IsButtonPressed(MouseButton.PrimaryButton);
            mCurrMButtonDown = Mouse.IsButtonPressed(MouseButton.MiddleButton);
            mCurrRButtonDown = Mouse.IsButtonPressed(MouseButton.SecondaryButton);
        }

        /// <summary>
        /// The current sample is copied into the previous one before the new read. If that order
        /// were reversed, previous would always equal current, and Movement and JustPressed would
        /// stay empty.
        /// </summary>
        public void Update()
        {
            mPrevX = mCurrX;
            mPrevY = mCurrY;
            mCurrX = Mouse.MousePosition.X;
            mCurrY = Mouse.MousePosition.Y;

            mPrevLButtonDown = mCurrLButtonDown;
            mPrevMButtonDown = mCurrMButtonDown;
            mPrevRButtonDown = mCurrRButtonDown;
            mCurrLButtonDown = Mouse.IsButtonPressed(MouseButton.PrimaryButton);
            mCurrMButtonDown = Mouse.IsButtonPressed(MouseButton.MiddleButton);
            mCurrRButtonDown = Mouse.IsButtonPressed(MouseButton.SecondaryButton);
        }

        public int X { get { return mCurrX; } set { mCurrX = value; } }
        public int Y { get { return mCurrY; } set { mCurrY = value; } }
        public int XPrev { get { return mPrevX; } }
        public int YPrev { get { return mPrevY; } }
        public int PrevX { get { return mPrevX; } }
        public int PrevY { get { return mPrevY; } }

        public bool LButtonHeld { get { return mCurrLButtonDown; } }
        public bool MButtonHeld { get { return mCurrMButtonDown; } }
        public bool RButtonHeld { get { return mCurrRButtonDown; } }

        public bool LButtonJustPressed { get { return (mCurrLButtonDown && !mPrevLButtonDown); } }
        public bool MButtonJustPressed { get { return (mCurrMButtonDown && !mPrevMButtonDown); } }
        public bool RButtonJustPressed { get { return (mCurrRButtonDown && !mPrevRButtonDown); } }

        public System.Drawing.Point Position { get { return new System.Drawing.Point(X, Y); } set { X = value.X; Y = value.Y; } }
        /// <summary>
        /// This is the difference between the current and previous samples. With previous (100,50)
        /// and current (104,47), Movement is (4,-3).
        /// </summary>
        public System.Drawing.Point Movement { get { return new System.Drawing.Point(X - XPrev, Y - YPrev); } }
    }
}
