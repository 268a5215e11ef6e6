using Tao.OpenGl;

using System.Drawing;
using System.Drawing.Imaging;

using SdlDotNet;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Input;
using SdlDotNet.OpenGl;


namespace Jalromex.Drawing
{
    // GLSprite
    // Base class for Sprites that are drawn with OpenGL
    //
    // I'm not too sure i'll ever need this, just a bit of test code for directly
    // drawing sprites with opengl.. not sure if useful as an engine, i attempted
    // to write a blitter to buffer graphics over rendering with ogl
    //
    public class GLSprite : SurfaceGl
    {
        private float mPixelWidth;
        private float mPixelHeight;

        public float left = 0;
        public float top = 0;
        public float right = 0;
        public float bottom = 0;

        public PointF[] corners = new PointF[4];
        public PointF scratch = new PointF();


        /// <summary>
        /// The pixel scale used in DrawPrepare is set only in Refresh, so texture coordinates
        /// depend on Refresh having run.
        /// </summary>
        public GLSprite(Surface surface)
            : base(surface)
        {
        }

        public override void Refresh(Surface surface, bool flipSurface)
        {
            base.Refresh(surface, flipSurface);

            // Converts pixels to the 0-1 texture range, e.g. with a 256-wide texture, pixel 64
            // becomes 0.25.
            mPixelWidth = 1.0f / textureWidth;
            mPixelHeight = 1.0f / textureHeight;
        }


        /// <summary>
        /// Check is called before DrawPrepare so the pixel scale and texture id are current.
        /// </summary>
        public void Draw(Rectangle SourceRect, Rectangle DestRect, Color color, bool flipX, bool flipY, int rotate90)
        {
            Check();

            DrawPrepare(SourceRect, flipX, flipY, rotate90);

            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureId);

            Gl.glBegin(Gl.GL_QUADS);
            {
                // i think SdlDotNet uses sdl for these, but i'm using this so i can change pixel size if necessary (or specify specific usages)
                Gl.glColor4f(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);

                DrawQuad(DestRect);
            }
            Gl.glEnd();       // Done Drawing The Quad
        }

        public override void Draw()
        {
            Draw(new Point(0, 0));
        }

        public override void Draw(float locationX, float locationY)
        {
            Draw(new Point((int)locationX, (int)locationY));
        }

        // one of the main drawing functions, draws from a location using the size of the sprite
        // drawing is done with opengl !
        public void Draw(Point location, Color color)
        {
            Rectangle rectFrame = new Rectangle(0, 0, surface.Width, surface.Height);
            Rectangle rectDest = new Rectangle(location, new Size(surface.Width, surface.Height));

            Draw(rectFrame, rectDest, color, false, false, 0);
        }

        public override void Draw(Point location)
        {
            Draw(location, Color.White);
        }



        public void DrawPrepare(Rectangle SourceRect)
        {
            DrawPrepare(SourceRect, false, false, 0);
        }
        /// <summary>
        /// Fills corners in the order top-left, top-right, bottom-right, bottom-left, which is the
        /// order DrawQuad and Blitter emit vertices. Flips are applied before rotation.
        /// </summary>
        public void DrawPrepare(Rectangle SourceRect, bool flipX, bool flipY, int rotate90)
        {
            // work out the gl texture coordinates
            //
            left = mPixelWidth * SourceRect.Left;
            top = mPixelHeight * SourceRect.Top;
            right = mPixelWidth * SourceRect.Right;
            bottom = mPixelHeight * SourceRect.Bottom;



            // adjust the texture coords with regard to flipping/rotation
            //
            corners[0].X = left;
            corners[0].Y = top;
            corners[1].X = right;
            corners[1].Y = top;
            corners[2].X = right;
            corners[2].Y = bottom;
            corners[3].X = left;
            corners[3].Y = bottom;


            // flip the tile vertically/horizontally
            //
            if (flipX)
            {
                scratch = corners[0];
                corners[0] = corners[1];
                corners[1] = scratch;
                scratch = corners[2];
                corners[2] = corners[3];
                corners[3] = scratch;
            }

            if (flipY)
            {
                scratch = corners[0];
                corners[0] = corners[3];
                corners[3] = scratch;
                scratch = corners[2];
                corners[2] = corners[1];
                corners[1] = scratch;
            }

            // rotate the tile clockwise 
            //
            if (rotate90 > 0)
            {
                for (int i = 0; i < rotate90; i++)
                {
                    scratch = corners[3];
                    corners[3] = corners[2];
                    corners[2] = corners[1];
                    corners[1] = corners[0];
                    corners[0] = scratch;
                }
            }

            // or anticlockwise (if -1 is passed, after the absolue value taken)
            //
            if (rotate90 < 0)
            {
                for (int i = 0; i < -rotate90; i++)
                {
                    scratch = corners[0];
                    corners[0] = corners[1];
                    corners[1] = corners[2];
                    corners[2] = corners[3];
                    corners[3] = scratch;
                }
            }
        }

        public void DrawQuad(Rectangle DestRect)
        {
            int z = 0;

            Gl.glTexCoord2f(corners[0].X, corners[0].Y);
            Gl.glVertex3i(DestRect.Left, DestRect.Top, z);

            Gl.glTexCoord2f(corners[1].X, corners[1].Y);
            Gl.glVertex3i(DestRect.Right, DestRect.Top, z);

            Gl.glTexCoord2f(corners[2].X, corners[2].Y);
            Gl.glVertex3i(DestRect.Right, DestRect.Bottom, z);

            Gl.glTexCoord2f(corners[3].X, corners[3].Y);
            Gl.glVertex3i(DestRect.Left, DestRect.Bottom, z);
        }


        /// <summary>
        /// Sets one colour for the whole quad. It must be called between glBegin and glEnd.
        /// </summary>
        public void DrawQuad(Rectangle DestRect, Color col)
        {
            int z = 0;

            float a = (float)(col.A / 255.0f);
            float r = (float)(col.R / 255.0f);
            float g = (float)(col.G / 255.0f);
            float b = (float)(col.B / 255.0f);

            Gl.glColor4f(r, g, b, a);

            Gl.glTexCoord2f(corners[0].X, corners[0].Y);
            Gl.glVertex3i(DestRect.Left, DestRect.Top, z);

            Gl.glTexCoord2f(corners[1].X, corners[1].Y);
            Gl.glVertex3i(DestRect.Right, DestRect.Top, z);

            Gl.glTexCoord2f(corners[2].X, corners[2].Y);
            Gl.glVertex3i(DestRect.Right, DestRect.Bottom, z);

            Gl.glTexCoord2f(corners[3].X, corners[3].Y);
            Gl.glVertex3i(DestRect.Left, DestRect.Bottom, z);

        }
    }
}
