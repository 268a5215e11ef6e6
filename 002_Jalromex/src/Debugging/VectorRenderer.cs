/*
 * Queues coloured 2D line segments in two static parallel arrays, one of positions and one of RGBA
 * floats, and Render sends them to OpenGL in a single glDrawArrays call as GL_LINES and then
 * empties the queue. DrawLine and DrawRect add to the queue, and DrawLine flushes it through
 * Render when it is full. DrawLineNow and DrawRectNow skip the queue and draw at once in immediate
 * mode. All state is static, so every caller shares one queue, and queued lines appear only when
 * Render next runs.
 */
using System.Drawing;
using System.Runtime.InteropServices;

using Tao.OpenGl;


namespace Jalromex.Debugging
{
    public class VectorRenderer
    {
        /// <summary>
        /// Capacity in vertices. Each line takes two, so 256 lines fit between flushes. The count
        /// always rises by two from zero and 512 is even, so it reaches exactly this value.
        /// </summary>
        static readonly int mMaxVerts = 512;

        static PointF[] mVerts = new PointF[mMaxVerts];

        /// <summary>
        /// Four consecutive floats per entry, so the pinned array can be passed to glColorPointer
        /// as 4 components with stride 0.
        /// </summary>
        struct colour
        {
            public float r;
            public float g;
            public float b;
            public float a;
        }

        /// <summary>
        /// Parallel to mVerts: entry i holds the colour of vertex i.
        /// </summary>
        static colour[] mColours = new colour[mMaxVerts];

        /// <summary>
        /// Number of vertices queued since the last Render, and the next free index in both arrays.
        /// </summary>
        static int mNumVerts = 0;

        public static void DrawLine(float x1, float y1, float x2, float y2, Color color)
        {
            DrawLine(new PointF(x1, y1), new PointF(x2, y2), color);
        }
        /// <summary>
        /// Writes both endpoints with the same colour at the next two free slots. Nothing is drawn
        /// here; the segment reaches the screen at the next Render.
        /// </summary>
        public static void DrawLine(PointF start, PointF end, Color color)
        {
            // Flush?
            if (mNumVerts == mMaxVerts)
            {
                // Flushing before the two writes keeps both indices inside the arrays; without it
                // the write after a full buffer would go past index 511.
                Render();
            }

            mVerts[mNumVerts] = start;
            // Color channels are bytes from 0 to 255, scaled to 0 to 1 floats, e.g. 128 becomes
            // about 0.502.
            mColours[mNumVerts].r = color.R / 255f;
            mColours[mNumVerts].g = color.G / 255f;
            mColours[mNumVerts].b = color.B / 255f;
            mColours[mNumVerts].a = color.A / 255f;
            mNumVerts++;
            mVerts[mNumVerts] = end;
            mColours[mNumVerts].r = color.R / 255f;
            mColours[mNumVerts].g = color.G / 255f;
            mColours[mNumVerts].b = color.B / 255f;
            mColours[mNumVerts].a = color.A / 255f;
            mNumVerts++;
        }

        /// <summary>
        /// Queues the four edges from the top-left corner going clockwise. Right and Bottom are X +
        /// Width and Y + Height, so a 10 by 10 rectangle at (0,0) gives the corners (0,0), (10,0),
        /// (10,10) and (0,10).
        /// </summary>
        public static void DrawRect(Rectangle rect, Color color)
        {
            PointF p1 = new PointF();
            PointF p2 = new PointF();

            p1.X = rect.Left;
            p1.Y = rect.Top;
            p2.X = rect.Right;
            p2.Y = rect.Top;

            DrawLine(p1, p2, color);

            p1 = p2;

            p2.X = rect.Right;
            p2.Y = rect.Bottom;

            DrawLine(p1, p2, color);

            p1 = p2;

            p2.X = rect.Left;
            p2.Y = rect.Bottom;

            DrawLine(p1, p2, color);

            p1 = p2;

            p2.X = rect.Left;
            p2.Y = rect.Top;

            DrawLine(p1, p2, color);
        }

        /// <summary>
        /// Draws at once between glBegin and glEnd and leaves the queue untouched, so lines queued
        /// earlier still appear later, when Render runs.
        /// </summary>
        public static void DrawRectNow(Rectangle rect, Color color)
        {
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glBegin(Gl.GL_LINES);
            // Set once before any vertex, so all eight vertices take this colour.
            Gl.glColor4f(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
            PointF p1 = new PointF();
            PointF p2 = new PointF();
            p1.X = rect.Left;
            p1.Y = rect.Top;
            p2.X = rect.Right;
            p2.Y = rect.Top;

            Gl.glVertex2f(p1.X, p1.Y);
            Gl.glVertex2f(p2.X, p2.Y);
            p1 = p2;
            p2.X = rect.Right;
            p2.Y = rect.Bottom;
            Gl.glVertex2f(p1.X, p1.Y);
            Gl.glVertex2f(p2.X, p2.Y);
            p1 = p2;
            p2.X = rect.Left;
            p2.Y = rect.Bottom;
            Gl.glVertex2f(p1.X, p1.Y);
            Gl.glVertex2f(p2.X, p2.Y);
            p1 = p2;
            p2.X = rect.Left;
            p2.Y = rect.Top;
            Gl.glVertex2f(p1.X, p1.Y);
            Gl.glVertex2f(p2.X, p2.Y);
            Gl.glEnd();
        }

        public static void DrawLineNow(PointF start, PointF end, Color color)
        {
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

            Gl.glBegin(Gl.GL_LINES);

            Gl.glColor4f(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
            Gl.glVertex2f(start.X, start.Y);
            Gl.glColor4f(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
            Gl.glVertex2f(end.X, end.Y);

            Gl.glEnd();

        }

        /// <summary>
        /// PointF holds two floats, X then Y, so the pinned position array is read as 2 floats per
        /// vertex with no gap. With an empty queue the draw has a count of zero.
        /// </summary>
        public static void Render()
        {
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);

            // The arrays stay pinned until the draw has read them.
            GCHandle verts = GCHandle.Alloc(mVerts, GCHandleType.Pinned);
            GCHandle colours = GCHandle.Alloc(mColours, GCHandleType.Pinned);
            Gl.glVertexPointer(2, Gl.GL_FLOAT, 0, verts.AddrOfPinnedObject());
            Gl.glColorPointer(4, Gl.GL_FLOAT, 0, colours.AddrOfPinnedObject());

            // Draws mNumVerts / 2 separate segments, pairing vertices 0-1, 2-3 and so on.
            Gl.glDrawArrays(Gl.GL_LINES, 0, mNumVerts);
            verts.Free();
            colours.Free();

            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);

            // Resetting the count makes the next DrawLine start again at index 0.
            mNumVerts = 0;
        }
    }
}
