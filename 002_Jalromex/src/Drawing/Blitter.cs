/*
 * Queues textured, tinted quads cut from one texture and sends them to OpenGL in batches, or blits
 * them straight to the SDL screen when OpenGL is switched off. In GL mode, Draw asks the shared
 * GLSprite for the four texture corners of the source rectangle, then appends four entries each to
 * the parallel vertex, texcoord and colour arrays. Flush submits everything queued, either through
 * client-side vertex arrays when the extension string lists them or through glBegin/glEnd, and
 * rewinds the counter. Queued quads only reach the screen once Flush runs, so a caller must flush
 * after its last Draw.
 */
using System;


using SdlDotNet;
using SdlDotNet.Core;
using SdlDotNet.Graphics;

using SdlDotNet.Input;
using SdlDotNet.OpenGl;

using Tao.OpenGl;
using System.Runtime.InteropServices;

using System.Drawing;
using Jalromex.Filing;

// Blitter - A script for using OpenGL and calling render functions either through immediate mode OpenGL or vertex arrays


namespace Jalromex.Drawing
{
    public class Blitter
    {

        // render vars
        protected Blitter.texcoord[] mTexCoords;
        protected Blitter.colour[] mColours;
        protected Blitter.vertex[] mVerts;
        /// <summary>
        /// Counts vertices, not quads: each Draw adds 4, and the value is also the write position
        /// into all three arrays.
        /// </summary>
        protected int mVertexCounter = 0;

        // the texture to pass to the renderer
        protected Surface mSDLSurface;
        /// <summary>
        /// Only created in GL mode; it owns the uploaded texture, and its corners array is scratch
        /// output that Draw reads back.
        /// </summary>
        protected GLSprite mGLSprite;

        // settings for the renderer
        protected struct ListGenerationParameters
        {
            public bool SupportOpenGL;
            public bool SupportVertexArrays;
        }
        protected Blitter.ListGenerationParameters mParms;

        // structs for rendering
        protected struct vertex
        {
            public float x, y, z;
        }
        protected struct texcoord
        {
            public float u, v;
        }
        protected struct colour
        {
            public float r, g, b, a;
        }


        protected bool GL { get { return mParms.SupportOpenGL; } }
        /// <summary>
        /// Sets the array size at four entries per quad; the constructors assign it before
        /// Initialise allocates.
        /// </summary>
        protected int mMaxNumQuads = 1024;

        // texture texture size max number of quads
        public Blitter(string textureFilename, int maxNumQuads, bool allowVertexArrays, bool allowGL)
        {
            mMaxNumQuads = maxNumQuads;
            Initialise(textureFilename, allowVertexArrays, allowGL);
        }
        public Blitter(string textureFilename, int maxNumQuads)
        {
            mMaxNumQuads = maxNumQuads;
            Initialise(textureFilename, true, true);
        }
        public Blitter(string textureFilename)
        {
            mMaxNumQuads = 1024;
            Initialise(textureFilename, true, true);
        }

        private void Initialise(string textureFilename, bool allowVertexArrays, bool allowGL)
        {
            mParms.SupportOpenGL = allowGL;
            // The SDL surface is loaded in both modes because the non-GL path blits from it
            // directly.
            mSDLSurface = TextureLoader.Instance.Load(textureFilename);

            if (GL)
            {
                mGLSprite = new GLSprite(mSDLSurface);

                // A plain substring test on the extension string; passing false for
                // allowVertexArrays forces the immediate-mode path in Flush.
                if (allowVertexArrays)
                    mParms.SupportVertexArrays = (Gl.glGetString(Gl.GL_EXTENSIONS).Contains("GL_EXT_vertex_array"));
                else
                    mParms.SupportVertexArrays = false;

                // These arrays exist only in GL mode; e.g. 1024 quads give 4096 entries in each.
                mVerts = new Blitter.vertex[mMaxNumQuads * 4];
                mTexCoords = new Blitter.texcoord[mMaxNumQuads * 4];
                mColours = new Blitter.colour[mMaxNumQuads * 4];
            }
        }

        public void Draw(Rectangle sourceRect, Rectangle destRect, Color color, float zoom, bool flipx, bool flipy, int rotations)
        {
            if (GL)
            {
                mGLSprite.Check();

                // Flushes before writing when the counter plus four reaches mMaxNumQuads; with the
                // default 1024 that happens once 1020 vertices (255 quads) are queued, so writes
                // stay inside the arrays.
                if (mVertexCounter + 4 >= mMaxNumQuads)
                    Flush();

                // Fills mGLSprite.corners with the source rectangle's texture coordinates already
                // flipped and rotated, so the screen quad stays axis-aligned and only the texture
                // corners move.
                mGLSprite.DrawPrepare(sourceRect, flipx, flipy, rotations);

                mTexCoords[mVertexCounter].u = mGLSprite.corners[0].X;
                mTexCoords[mVertexCounter].v = mGLSprite.corners[0].Y;
                mTexCoords[mVertexCounter + 1].u = mGLSprite.corners[1].X;
                mTexCoords[mVertexCounter + 1].v = mGLSprite.corners[1].Y;
                mTexCoords[mVertexCounter + 2].u = mGLSprite.corners[2].X;
                mTexCoords[mVertexCounter + 2].v = mGLSprite.corners[2].Y;
                mTexCoords[mVertexCounter + 3].u = mGLSprite.corners[3].X;
                mTexCoords[mVertexCounter + 3].v = mGLSprite.corners[3].Y;


                float zcoord = 0.0f;

                // Screen corners go top-left, top-right, bottom-right, bottom-left, the same order
                // as corners[0..3], which is what makes the corner reordering show up as a flip or
                // rotation.
                mVerts[mVertexCounter].x = (float)destRect.Left;
                mVerts[mVertexCounter].y = (float)destRect.Top;
                mVerts[mVertexCounter].z = (float)zcoord;

                mVerts[mVertexCounter + 1].x = (float)destRect.Right;
                mVerts[mVertexCounter + 1].y = (float)destRect.Top;
                mVerts[mVertexCounter + 1].z = (float)zcoord;

                mVerts[mVertexCounter + 2].x = (float)destRect.Right;
                mVerts[mVertexCounter + 2].y = (float)destRect.Bottom;
                mVerts[mVertexCounter + 2].z = (float)zcoord;

                mVerts[mVertexCounter + 3].x = (float)destRect.Left;
                mVerts[mVertexCounter + 3].y = (float)destRect.Bottom;
                mVerts[mVertexCounter + 3].z = (float)zcoord;


                // SpriteTexture.SdlDotNetSpriteDevice  blits each px separately -_- so i do the same for starters
                mColours[mVertexCounter].r = (float)(color.R / 255.0f);
                mColours[mVertexCounter].g = (float)(color.G / 255.0f);
                mColours[mVertexCounter].b = (float)(color.B / 255.0f);
                mColours[mVertexCounter].a = (float)(color.A / 255.0f);


                // One tint covers the whole quad, copied to the other three vertices because the
                // arrays hold one colour per vertex.
                mColours[mVertexCounter + 1] = mColours[mVertexCounter];
                mColours[mVertexCounter + 2] = mColours[mVertexCounter];
                mColours[mVertexCounter + 3] = mColours[mVertexCounter];
                mVertexCounter += 4;
            }
            else
            {
                // The SDL path uses only the two rectangles; tint, flips and rotations are not
                // applied here and nothing is queued.
                Video.Screen.Blit(mSDLSurface, destRect, sourceRect);
            }
        }

        public void Flush()
        {
            // Without GL nothing is ever queued, so Flush does nothing.
            if (GL)
            {
                if (mParms.SupportVertexArrays)
                {
                    Gl.glBindTexture(Gl.GL_TEXTURE_2D, mGLSprite.TextureId);

                    Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                    Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
                    Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);

                    // Stride 0 relies on the structs being tightly packed floats: 3 per vertex, 2
                    // per texcoord, 4 per colour. The arrays stay pinned until the draw has read them.
                    GCHandle verts = GCHandle.Alloc(mVerts, GCHandleType.Pinned);
                    GCHandle texCoords = GCHandle.Alloc(mTexCoords, GCHandleType.Pinned);
                    GCHandle colours = GCHandle.Alloc(mColours, GCHandleType.Pinned);
                    Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, verts.AddrOfPinnedObject());
                    Gl.glTexCoordPointer(2, Gl.GL_FLOAT, 0, texCoords.AddrOfPinnedObject());
                    Gl.glColorPointer(4, Gl.GL_FLOAT, 0, colours.AddrOfPinnedObject());

                    // The count is in vertices, four per quad; e.g. 10 queued quads draw 40
                    // vertices.
                    Gl.glDrawArrays(Gl.GL_QUADS, 0, mVertexCounter);
                    verts.Free();
                    texCoords.Free();
                    colours.Free();

                    // Turns the client state off again so later array draws don't read these
                    // pointers after the handles are freed.
                    Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
                    Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
                    Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);

                    mVertexCounter = 0;
                }
                else
                {
                    Gl.glBindTexture(Gl.GL_TEXTURE_2D, mGLSprite.TextureId);

                    Gl.glBegin(Gl.GL_QUADS);

                    for (int i = 0; i < mVertexCounter; i++)
                    {
                        // Colour and texcoord are set before each vertex because glVertex3f takes
                        // whatever colour and texture coordinate are current when it is called.
                        Gl.glColor4f(mColours[i].r, mColours[i].g, mColours[i].b, mColours[i].a);
                        Gl.glTexCoord2f(mTexCoords[i].u, mTexCoords[i].v);
                        Gl.glVertex3f(mVerts[i].x, mVerts[i].y, mVerts[i].z);
                    }
                    Gl.glEnd();

                    mVertexCounter = 0;
                }
            }
        }
    }
}
