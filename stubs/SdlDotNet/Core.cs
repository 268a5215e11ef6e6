// Part of the stand-in for SdlDotNet (served by no registry): the root namespace, Vector and Events, done through Tao.Sdl.
using System;
using Tao.Sdl;
using SdlDotNet.Audio;

namespace SdlDotNet
{
    // The files import this namespace; a namespace reaches another assembly only through a type in it.
    internal static class SurfaceFields
    {
        // Tao's SDL_Surface struct has the 32-bit layout: the fields are read at their 64-bit offsets.
        internal static IntPtr Format(IntPtr surface) { return System.Runtime.InteropServices.Marshal.ReadIntPtr(surface, 8); }
        internal static int Width(IntPtr surface) { return System.Runtime.InteropServices.Marshal.ReadInt32(surface, 16); }
        internal static int Height(IntPtr surface) { return System.Runtime.InteropServices.Marshal.ReadInt32(surface, 20); }
        internal static int Pitch(IntPtr surface) { return System.Runtime.InteropServices.Marshal.ReadInt16(surface, 24) & 0xFFFF; }
        internal static IntPtr Pixels(IntPtr surface) { return System.Runtime.InteropServices.Marshal.ReadIntPtr(surface, 32); }
    }
}

namespace SdlDotNet.Core
{
    public struct Vector
    {
        public float X;
        public float Y;
        public float Z;

        public Vector(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector(Vector vector)
            : this(vector.X, vector.Y, vector.Z)
        {
        }

        public float Length
        {
            get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
        }

        public void Normalize()
        {
            float length = Length;
            X /= length;
            Y /= length;
            Z /= length;
        }

        public static Vector operator +(Vector a, Vector b) { return new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector operator -(Vector a, Vector b) { return new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector operator *(Vector a, float f) { return new Vector(a.X * f, a.Y * f, a.Z * f); }
    }

    public static class Events
    {
        public static event EventHandler<MusicFinishedEventArgs> MusicFinished;

        // Called once a frame by the program's loop: empties SDL's event queue, raises MusicFinished
        // here on the calling thread when the music ended, and returns false when SDL_QUIT came.
        public static bool Poll()
        {
            bool running = true;
            Sdl.SDL_Event sdlEvent;
            while (Sdl.SDL_PollEvent(out sdlEvent) != 0)
            {
                if (sdlEvent.type == Sdl.SDL_QUIT)
                    running = false;
            }
            if (MusicPlayer.sFinished)
            {
                MusicPlayer.sFinished = false;
                if (MusicFinished != null)
                    MusicFinished(null, new MusicFinishedEventArgs());
            }
            return running;
        }
    }
}
