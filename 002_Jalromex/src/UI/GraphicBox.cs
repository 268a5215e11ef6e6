using System;
using System.Drawing;
using SdlDotNet.Graphics;
using Jalromex.Drawing;
using Jalromex.Filing;

namespace Jalromex.UI
{
    /// <summary>
    /// A box image cut in nine: the corners keep their size of Border pixels, the edges and the
    /// centre stretch to the rectangle.
    /// </summary>
    public class GraphicBox
    {
        GLSprite mSprite;
        int mWidth;
        int mHeight;
        int mBorder;

        public GraphicBox(string file, int border)
        {
            Surface surface = TextureLoader.Instance.Load(Program.DataPath + file);
            mSprite = new GLSprite(surface);
            mWidth = surface.Width;
            mHeight = surface.Height;
            mBorder = border;
        }

        public int Border { get { return mBorder; } }

        /// <summary>
        /// Draws the box with its border around the content rectangle.
        /// </summary>
        public void Draw(Rectangle content, Color color)
        {
            content.Inflate(mBorder, mBorder);
            DrawInside(content, color);
        }

        /// <summary>
        /// Draws the box with its border inside the outer rectangle.
        /// </summary>
        public void DrawInside(Rectangle outer, Color color)
        {
            DrawSlices(outer, color, true);
        }

        /// <summary>
        /// Draws the box without its bottom edge, so a tab runs on into the pane below it.
        /// </summary>
        public void DrawTabInside(Rectangle outer, Color color)
        {
            DrawSlices(outer, color, false);
        }

        void DrawSlices(Rectangle outer, Color color, bool bottomEdge)
        {
            int[] srcX = { 0, mBorder, mWidth - mBorder, mWidth };
            int[] srcY = { 0, mBorder, mHeight - mBorder, mHeight };
            int[] dstX = { outer.Left, outer.Left + mBorder, outer.Right - mBorder, outer.Right };
            int[] dstY = { outer.Top, outer.Top + mBorder, bottomEdge ? outer.Bottom - mBorder : outer.Bottom, outer.Bottom };

            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < 3; x++)
                {
                    mSprite.Draw(Rectangle.FromLTRB(srcX[x], srcY[y], srcX[x + 1], srcY[y + 1]),
                        Rectangle.FromLTRB(dstX[x], dstY[y], dstX[x + 1], dstY[y + 1]), color, false, false, 0);
                }
            }
        }
    }
}
