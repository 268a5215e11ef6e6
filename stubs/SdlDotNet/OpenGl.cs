// Part of the stand-in for SdlDotNet (served by no registry): SurfaceGl, a surface drawn as an OpenGL texture, done through Tao.Sdl and Tao.OpenGl.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Tao.OpenGl;
using Tao.Sdl;
using SdlDotNet.Graphics;

namespace SdlDotNet.OpenGl
{
    public class SurfaceGl
    {
        protected Surface surface;
        protected bool isFlipped;
        protected int textureWidth;
        protected int textureHeight;
        public int textureId;

        // No GL here: the texture is made on first use, in Check.
        public SurfaceGl(Surface surface)
        {
            this.surface = surface;
        }

        public Surface Surface { get { return surface; } }

        public int TextureId
        {
            get
            {
                Check();
                return textureId;
            }
        }

        public void Check()
        {
            if (textureId == 0)
                Refresh(surface, isFlipped);
        }

        // Uploads the surface as an RGBA texture padded to powers of two, top row first
        // (bottom row first when flipped).
        public virtual void Refresh(Surface surface, bool flipSurface)
        {
            this.surface = surface;
            isFlipped = flipSurface;
            textureWidth = Surface.PowerOfTwo(surface.Width);
            textureHeight = Surface.PowerOfTwo(surface.Height);

            IntPtr rgba = surface.CreateRgba(textureWidth, textureHeight);
            IntPtr pixels = SurfaceFields.Pixels(rgba);
            int pitch = SurfaceFields.Pitch(rgba);
            int rowBytes = textureWidth * 4;
            byte[] data = new byte[rowBytes * textureHeight];
            for (int y = 0; y < textureHeight; y++)
                Marshal.Copy(new IntPtr(pixels.ToInt64() + (flipSurface ? textureHeight - 1 - y : y) * pitch), data, y * rowBytes, rowBytes);
            Sdl.SDL_FreeSurface(rgba);

            if (textureId == 0)
                Gl.glGenTextures(1, out textureId);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureId);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_NEAREST);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_NEAREST);
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, textureWidth, textureHeight, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, data);
        }

        public virtual void Draw()
        {
            Draw(0, 0);
        }

        public virtual void Draw(Point location)
        {
            Draw(location.X, location.Y);
        }

        // Draws the whole surface at its own size, top left at (x, y).
        public virtual void Draw(float locationX, float locationY)
        {
            Check();
            float right = (float)surface.Width / textureWidth;
            float bottom = (float)surface.Height / textureHeight;
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureId);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0, 0);
            Gl.glVertex2f(locationX, locationY);
            Gl.glTexCoord2f(right, 0);
            Gl.glVertex2f(locationX + surface.Width, locationY);
            Gl.glTexCoord2f(right, bottom);
            Gl.glVertex2f(locationX + surface.Width, locationY + surface.Height);
            Gl.glTexCoord2f(0, bottom);
            Gl.glVertex2f(locationX, locationY + surface.Height);
            Gl.glEnd();
        }
    }
}
