/*
 * Covers a 32 by 32 grid of 16-unit cells with black quads whose alpha follows a per-cell value.
 * SetVis sets target values, and Update moves the displayed values a tenth of the way toward their
 * targets on each call. Draw builds one quad per cell into the vertex and colour arrays and draws
 * them all in a single call. Reset sets every target to 0.75 and every displayed value to 0, so
 * the shade builds up gradually over the following updates.
 */
using System.Drawing;
using Tao.OpenGl;
using Jalromex.Entities;

namespace DoomCottage
{
    class VisibilityMap : Entity
    {
        /// <summary>
        /// Target values set through SetVis, indexed [x, y].
        /// </summary>
        float[,] mMap = new float[32, 32];
        /// <summary>
        /// Displayed values that trail mMap; Draw reads these.
        /// </summary>
        float[,] mRealMap = new float[32, 32];

        public vertex[] mVerts;
        int mQuadCounter = 0;
        public colour[] mColours;

        public VisibilityMap(int type, int id, EntityInitialisation initData)
            : base(type, id, initData)
        {
            // One quad per cell, 4096 vertices, filled and drawn completely on every Draw.
            mVerts = new vertex[32 * 32 * 4];
            mColours = new colour[32 * 32 * 4];
        }

        public void SetVis(int x, int y, float vis)
        {
            // x and y must be 0 to 31. The new value is reached gradually through Update, not at
            // once.
            mMap[x, y] = vis;
        }

        public override void Reset()
        {
            base.Reset();
            for (int x = 0; x < 32; ++x)
            {
                for (int y = 0; y < 32; ++y)
                {
                    SetVis(x, y, 0.75f);
                    mRealMap[x, y] = 0.0f;
                }
            }
        }

        public override Rectangle Box()
        {
            // Covers 512 by 512 units from the entity's position: 32 cells of 16 units each.
            return new Rectangle(X, Y, 32 * 16, 32 * 16);
        }

        public override void Update(float TimeInterval)
        {
            for (int x = 0; x < 32; ++x)
            {
                for (int y = 0; y < 32; ++y)
                {
                    // Closes 10% of the gap per call, regardless of TimeInterval. Moving from 0
                    // toward 0.75, the value is 0.075 after one call and 0.1425 after two; after
                    // 22 calls it is about 90% of the way.
                    mRealMap[x, y] += (mMap[x, y] - mRealMap[x, y]) * 0.1f;
                }
            }
            base.Update(TimeInterval);
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            // Cell size on screen. For example, zoom 2 gives 32-unit cells and a 1024-unit square.
            float UnitSize = 16 * zoom;
            int iX;
            int iY;
            float Height = 0.0f;
            int counter;

            iX = 0;
            for (; iX < 32; ++iX)
            {
                iY = 0;
                for (; iY < 32; ++iY)
                {
                    float fX = screenX + iX * UnitSize;
                    float fY = screenY + iY * UnitSize;
                    // The colour is always black; only the alpha changes, taken from the eased
                    // value.
                    float brightness = mRealMap[iX, iY];
                    counter = 0;
                    mColours[mQuadCounter + counter].r = mColours[mQuadCounter + counter].g = mColours[mQuadCounter + counter].b = 0.0f;
                    mColours[mQuadCounter + counter].a = brightness;
                    mVerts[mQuadCounter + counter].x = fX;
                    mVerts[mQuadCounter + counter].y = fY;
                    mVerts[mQuadCounter + counter].z = Height;
                    counter++;
                    mColours[mQuadCounter + counter].r = mColours[mQuadCounter + counter].g = mColours[mQuadCounter + counter].b = 0.0f;
                    mColours[mQuadCounter + counter].a = brightness;
                    mVerts[mQuadCounter + counter].x = fX + UnitSize;
                    mVerts[mQuadCounter + counter].y = fY;
                    mVerts[mQuadCounter + counter].z = Height;
                    counter++;
                    mColours[mQuadCounter + counter].r = mColours[mQuadCounter + counter].g = mColours[mQuadCounter + counter].b = 0.0f;
                    mColours[mQuadCounter + counter].a = brightness;
                    mVerts[mQuadCounter + counter].x = fX + UnitSize;
                    mVerts[mQuadCounter + counter].y = fY + UnitSize;
                    mVerts[mQuadCounter + counter].z = Height;
                    counter++;
                    mColours[mQuadCounter + counter].r = mColours[mQuadCounter + counter].g = mColours[mQuadCounter + counter].b = 0.0f;
                    mColours[mQuadCounter + counter].a = brightness;
                    mVerts[mQuadCounter + counter].x = fX;
                    mVerts[mQuadCounter + counter].y = fY + UnitSize;
                    mVerts[mQuadCounter + counter].z = Height;
                    counter++;
                    mQuadCounter += counter;
                }
            }

            // Untextured draw using only the vertex and colour arrays, with the same state setup
            // as BarOverlay.Flush.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);
            Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
            Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, mVerts);
            Gl.glColorPointer(4, Gl.GL_FLOAT, 0, mColours);
            Gl.glDrawArrays(Gl.GL_QUADS, 0, mQuadCounter);
            // Reset so the next Draw refills the arrays from slot 0.
            mQuadCounter = 0;
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
            Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
        }

        public struct colour
        {
            public float r;
            public float g;
            public float b;
            public float a;
        }

        public struct vertex
        {
            public float x;
            public float y;
            public float z;
        }
    }
}
