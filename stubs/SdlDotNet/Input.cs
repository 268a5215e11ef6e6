// Part of the stand-in for SdlDotNet (served by no registry): keyboard and mouse, done through Tao.Sdl.
using System.Drawing;
using Tao.Sdl;

namespace SdlDotNet.Input
{
    // SDL 1.2 key codes (SDLKey).
    public enum Key
    {
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        One = 49,
        Two = 50,
        Four = 52,
        C = 99,
        E = 101,
        G = 103,
        H = 104,
        I = 105,
        O = 111,
        T = 116,
        U = 117,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        Last = 323
    }

    public class KeyboardState
    {
        private byte[] mKeys;

        public KeyboardState(bool update)
        {
            if (update)
                Update();
        }

        // Takes a copy of SDL's key states, as of the last event pump.
        public void Update()
        {
            int numKeys;
            mKeys = Sdl.SDL_GetKeyState(out numKeys);
        }

        public bool this[Key key]
        {
            get { return mKeys[(int)key] != 0; }
        }
    }

    public static class Keyboard
    {
        public static string KeyboardCharacter(Key key)
        {
            return Sdl.SDL_GetKeyName((int)key);
        }
    }

    public enum MouseButton
    {
        PrimaryButton = Sdl.SDL_BUTTON_LEFT,
        MiddleButton = Sdl.SDL_BUTTON_MIDDLE,
        SecondaryButton = Sdl.SDL_BUTTON_RIGHT
    }

    public static class Mouse
    {
        public static Point MousePosition
        {
            get
            {
                int x, y;
                Sdl.SDL_GetMouseState(out x, out y);
                return new Point(x, y);
            }
        }

        // Moves the pointer by the given amount.
        public static Point MousePositionChange
        {
            set
            {
                Point position = MousePosition;
                Sdl.SDL_WarpMouse((short)(position.X + value.X), (short)(position.Y + value.Y));
            }
        }

        public static bool IsButtonPressed(MouseButton button)
        {
            int x, y;
            return (Sdl.SDL_GetMouseState(out x, out y) & Sdl.SDL_BUTTON((byte)button)) != 0;
        }
    }
}
