// Part of the stand-in for SdlDotNet (served by no registry): Surface, Video and Line, done through Tao.Sdl (SDL_image) and Tao.OpenGl.
using System;
using System.Drawing;
using Tao.OpenGl;
using Tao.Sdl;

namespace SdlDotNet.Graphics
{
    public class Surface
    {
        private IntPtr mHandle;

        internal Surface(IntPtr handle)
        {
            mHandle = handle;
        }

        public Surface(string file)
        {
            mHandle = SdlImage.IMG_Load(file);
            if (mHandle == IntPtr.Zero)
                throw new System.IO.IOException("Cannot load image " + file + ": " + Sdl.SDL_GetError());
        }

        internal IntPtr Handle { get { return mHandle; } }
        public int Width { get { return SurfaceFields.Width(mHandle); } }
        public int Height { get { return SurfaceFields.Height(mHandle); } }
        public Size Size { get { return new Size(Width, Height); } }
        public Rectangle Rectangle { get { return new Rectangle(0, 0, Width, Height); } }

        // A copy padded (not stretched) with transparent pixels to powers of two.
        public Surface CreateResizedSurface()
        {
            return new Surface(CreateRgba(PowerOfTwo(Width), PowerOfTwo(Height)));
        }

        public void Blit(Surface source, Rectangle destination, Rectangle sourceRectangle)
        {
            Sdl.SDL_Rect src = new Sdl.SDL_Rect((short)sourceRectangle.X, (short)sourceRectangle.Y, (short)sourceRectangle.Width, (short)sourceRectangle.Height);
            Sdl.SDL_Rect dst = new Sdl.SDL_Rect((short)destination.X, (short)destination.Y, (short)destination.Width, (short)destination.Height);
            Sdl.SDL_BlitSurface(source.mHandle, ref src, mHandle, ref dst);
        }

        internal static int PowerOfTwo(int size)
        {
            int p = 1;
            while (p < size)
                p *= 2;
            return p;
        }

        // A new surface of width x height, bytes R,G,B,A in memory, holding this image at its top left.
        internal IntPtr CreateRgba(int width, int height)
        {
            IntPtr rgba = Sdl.SDL_CreateRGBSurface(0u, width, height, 32, 0x000000FFu, 0x0000FF00u, 0x00FF0000u, 0xFF000000u);
            IntPtr converted = Sdl.SDL_ConvertSurface(mHandle, SurfaceFields.Format(rgba), 0u);
            // Copy the alpha channel instead of blending with it.
            Sdl.SDL_SetAlpha(converted, 0, 255);
            Sdl.SDL_Rect src = new Sdl.SDL_Rect(0, 0, (short)Width, (short)Height);
            Sdl.SDL_Rect dst = src;
            Sdl.SDL_BlitSurface(converted, ref src, rgba, ref dst);
            Sdl.SDL_FreeSurface(converted);
            return rgba;
        }
    }

    public static class Video
    {
        // The window that the program opened itself (SDL_SetVideoMode).
        public static Surface Screen
        {
            get { return new Surface(Sdl.SDL_GetVideoSurface()); }
        }

        public static void GLSwapBuffers()
        {
            Sdl.SDL_GL_SwapBuffers();
        }
    }
}

namespace SdlDotNet.Graphics.Primitives
{
    public struct Line
    {
        private short mX1, mY1, mX2, mY2;

        public Line(short x1, short y1, short x2, short y2)
        {
            mX1 = x1;
            mY1 = y1;
            mX2 = x2;
            mY2 = y2;
        }

        // The screen is an OpenGL window, so the line is drawn with GL.
        public void Draw(SdlDotNet.Graphics.Surface surface, Color color)
        {
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glColor4ub(color.R, color.G, color.B, color.A);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glVertex2i(mX1, mY1);
            Gl.glVertex2i(mX2, mY2);
            Gl.glEnd();
        }
    }
}

namespace SdlDotNet.Graphics.Sprites
{
    // The files import this namespace; a namespace reaches another assembly only through a type in it.
    internal static class NamespaceMarker
    {
    }
}
