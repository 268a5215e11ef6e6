/*
 * Batches small two-part status bars into plain vertex and colour arrays and draws them as
 * untextured quads in a single call. AddBar appends eight vertices per bar: a black 32 by 8 frame,
 * then an inset fill whose width and red-to-green colour follow the fill fraction. Flush draws
 * everything gathered since the last Flush and empties the batch, so callers add their bars first
 * and then call Flush to put them on screen.
 */
using Tao.OpenGl;
using Jalromex.Drawing;

namespace DoomCottage
{
    class BarOverlay
    {
        /// <summary>
        /// Room for 512 vertices. At eight per bar, at most 64 bars fit between two Flush calls.
        /// </summary>
        public vertex[] mVerts;
        /// <summary>
        /// Counts vertices, not quads. It is both the next free slot in the arrays and the vertex
        /// count passed to glDrawArrays.
        /// </summary>
        int mQuadCounter = 0;
        public colour[] mColours;

        public BarOverlay()
        {
            mVerts = new vertex[128 * 4];
            mColours = new colour[128 * 4];
        }
        
        public void Flush()
        {
            // Binding texture 0 makes the quads draw with their vertex colours only. The texture
            // coordinate array is switched off because nothing fills it.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);
            Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
            // Stride 0 relies on vertex being three packed floats and colour being four packed
            // floats, matching the component counts given here.
            Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, mVerts);
            Gl.glColorPointer(4, Gl.GL_FLOAT, 0, mColours);
            Gl.glDrawArrays(Gl.GL_QUADS, 0, mQuadCounter);
            // Resetting here lets the next AddBar start refilling from slot 0.
            mQuadCounter = 0;
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
            Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
        }

        public void AddBar(int screenX, int screenY, float fullness)
        {
            // Offset of the current vertex within this bar, 0 to 7. It is added to mQuadCounter
            // only at the end.
            int counter = 0;
            float brightness = 1.0f;
            float height = 0.0f;
            // First quad: an opaque black 32 by 8 frame with its corner at (screenX, screenY),
            // corners listed in order around the rectangle.
            mColours[mQuadCounter + counter].r = mColours[mQuadCounter + counter].g = mColours[mQuadCounter + counter].b = 0.0f;
            mColours[mQuadCounter + counter].a = brightness;
            mVerts[mQuadCounter + counter].x = screenX;
            mVerts[mQuadCounter + counter].y = screenY;
            mVerts[mQuadCounter + counter].z = height;
            counter++;
            mColours[mQuadCounter + counter].r = mColours[mQuadCounter + counter].g = mColours[mQuadCounter + counter].b = 0.0f;
            mColours[mQuadCounter + counter].a = brightness;
            mVerts[mQuadCounter + counter].x = screenX + 32;
            mVerts[mQuadCounter + counter].y = screenY;
            mVerts[mQuadCounter + counter].z = height;
            counter++;
            mColours[mQuadCounter + counter].r = mColours[mQuadCounter + counter].g = mColours[mQuadCounter + counter].b = 0.0f;
            mColours[mQuadCounter + counter].a = brightness;
            mVerts[mQuadCounter + counter].x = screenX + 32;
            mVerts[mQuadCounter + counter].y = screenY + 8;
            mVerts[mQuadCounter + counter].z = height;
            counter++;
            mColours[mQuadCounter + counter].r = mColours[mQuadCounter + counter].g = mColours[mQuadCounter + counter].b = 0.0f;
            mColours[mQuadCounter + counter].a = brightness;
            mVerts[mQuadCounter + counter].x = screenX;
            mVerts[mQuadCounter + counter].y = screenY + 8;
            mVerts[mQuadCounter + counter].z = height;
            counter++;

            // The second quad starts 2 units inside the frame, so with height 4 it leaves a 2-unit
            // black border above and below.
            screenX += 2;
            screenY += 2;
            // Colour fades from red at fullness 0 to green at fullness 1. For example, fullness
            // 0.25 gives r 0.75 and g 0.25.
            mColours[mQuadCounter + counter].r = 1.0f - fullness;
            mColours[mQuadCounter + counter].g = fullness;
            mColours[mQuadCounter + counter].b = 0.0f;
            mColours[mQuadCounter + counter].a = brightness;
            mVerts[mQuadCounter + counter].x = screenX;
            mVerts[mQuadCounter + counter].y = screenY;
            mVerts[mQuadCounter + counter].z = height;
            counter++;
            mColours[mQuadCounter + counter].r = 1.0f - fullness;
            mColours[mQuadCounter + counter].g = fullness;
            mColours[mQuadCounter + counter].b = 0.0f;
            mColours[mQuadCounter + counter].a = brightness;
            // Width snaps down to even steps. Fullness 0.3 gives (int)4.2 = 4, times 2 = 8 units.
            // Fullness 1 gives 28, exactly the frame's 32 minus the 2-unit inset on each side.
            mVerts[mQuadCounter + counter].x = screenX + (int)(14.0f * fullness) * 2;
            mVerts[mQuadCounter + counter].y = screenY;
            mVerts[mQuadCounter + counter].z = height;
            counter++;
            mColours[mQuadCounter + counter].r = 1.0f - fullness;
            mColours[mQuadCounter + counter].g = fullness;
            mColours[mQuadCounter + counter].b = 0.0f;
            mColours[mQuadCounter + counter].a = brightness;
            mVerts[mQuadCounter + counter].x = screenX + (int)(14.0f * fullness) * 2;
            mVerts[mQuadCounter + counter].y = screenY + 4;
            mVerts[mQuadCounter + counter].z = height;
            counter++;
            mColours[mQuadCounter + counter].r = 1.0f - fullness;
            mColours[mQuadCounter + counter].g = fullness;
            mColours[mQuadCounter + counter].b = 0.0f;
            mColours[mQuadCounter + counter].a = brightness;
            mVerts[mQuadCounter + counter].x = screenX;
            mVerts[mQuadCounter + counter].y = screenY + 4;
            mVerts[mQuadCounter + counter].z = height;
            counter++;
            // Commits all eight vertices so the next bar lands after this one.
            mQuadCounter += counter;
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
