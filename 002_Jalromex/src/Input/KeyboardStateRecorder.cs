using System;
using SdlDotNet.Input;

namespace Jalromex.Input
{
    /*
     * copied directly from the keyboardstate for sdlDotNet class for use with
     * application wide keyboard state polling instead of multiple keyboard recorders
     * 
     */

    //
    /// <summary>
    /// Represents the state of the keyboard.
    /// </summary>
    public class KeyboardStateRecorder
    {
        /// <summary>
        /// mStates has two rows; the current and previous row indices swap on every Update, so one
        /// frame's row is overwritten two updates later.
        /// </summary>
        private int mCurrentState = 0;
        private KeyboardState mCurrentKeyboardState = new KeyboardState(true);

        bool[,] mStates = new bool[2, (Int32)Key.Last];

        int mPreviousState = 1;

        public KeyboardStateRecorder() { }

        #region Methods

        /// <summary>
        /// Fetch all current transactions from queue of happening events.
        /// </summary>
        public void Update()
        {
            // Update must run exactly once per frame, or KeyJustPressed compares the wrong pair of
            // frames.
            mCurrentKeyboardState.Update();
            mCurrentState = ((mCurrentState == 0) ? 1 : 0);
            mPreviousState = ((mCurrentState == 0) ? 1 : 0);
            for (int i = 0; i < (Int32)Key.Last; i++)
            {
                mStates[mCurrentState, i] = mCurrentKeyboardState[(Key)i];
            }
        }

        public bool KeyHeld(Key key)
        {
            return mStates[mCurrentState, (int)key];
        }

        public bool KeyJustPressed(Key key)
        {
            // True only on the first frame the key is down.
            return mStates[mCurrentState, (int)key] && !mStates[mPreviousState, (int)key];
        }
        #endregion Methods
    }
}
