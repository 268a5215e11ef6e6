/*
 * Queues debug strings in a static array of 128 entries and prints them all with one bitmap font
 * when Render runs. Init must supply the font first, and Camera must be set before world-space
 * drawing, which maps the point to screen coordinates and then queues it like DrawString.
 */
using System;
using Jalromex.Drawing;
using System.Drawing;
using Jalromex.World;

namespace Jalromex.Debugging
{
    public class DebugText
    {
        private struct ToRender
        {
            public string mText;
            public Point mPosition;
            public Color mColor;
        }

        static readonly int mMaxStringsPerFrame = 128;
        private static ToRender[] mStrings = new ToRender[mMaxStringsPerFrame];
        private static int mNumStrings = 0;
        private static BitmapFont mFont = null;
        private static Camera2D mCamera = null;

        public static BitmapFont Font
        {
            get { return mFont; }
        }


        public static Camera2D Camera
        {
            get { return DebugText.mCamera; }
            set { DebugText.mCamera = value; }
        }

        public static void Init(BitmapFont font)
        {
            mFont = font;
        }

        public static void DrawString(string text, Point position, Color colour)
        {
            // A full queue is flushed early rather than overflowing. The 129th string in a frame
            // prints the first 128 at once, so without Init that call throws too.
            if (mNumStrings == mMaxStringsPerFrame)
            {
                Render();
            }

            mStrings[mNumStrings].mText = text;
            mStrings[mNumStrings].mPosition = position;
            mStrings[mNumStrings].mColor = colour;
            mNumStrings ++;
        }

        public static void DrawStringWorldSpace( string text, Point position, Color colour)
        {
            position = mCamera.WorldToScreen(position, SdlDotNet.Graphics.Video.Screen.Size);
            DrawString(text, position, colour);
        }

        public static void Render()
        {
            if (mFont == null)
            {
                throw new Exception("Please initialise this class with a valid BitmapFont.");
            }

            for (int i = 0; i < mNumStrings; i++)
            {
                mFont.PrintString(mStrings[i].mText, mStrings[i].mPosition.X, mStrings[i].mPosition.Y, mStrings[i].mColor);
            }
            // The entries are never cleared. Only the count resets, and later strings overwrite
            // the old ones.
            mNumStrings = 0;
        }



    }
}
