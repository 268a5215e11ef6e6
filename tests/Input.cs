using System;
using System.Diagnostics;
using SdlDotNet.Core;
using SdlDotNet.Input;

namespace Tests
{
    /// <summary>
    /// Real key and mouse input for tests in the "Display" collection, on the window's thread: xdotool sends X
    /// events to the display (which has no window manager, so they go to the window under the pointer), and
    /// Events.Poll pumps them into SDL's state, which the game's recorders read once a frame.
    /// </summary>
    static class Input
    {
        static bool sPointerInWindow;

        /// <summary>
        /// Down for one frame, up for the next: the first frame sees it just pressed.
        /// </summary>
        public static void Press(Key key, Action frame)
        {
            KeyDown(key);
            frame();
            KeyUp(key);
            frame();
        }

        public static void Click(Action frame)
        {
            ButtonDown();
            frame();
            ButtonUp();
            frame();
        }

        public static void KeyDown(Key key)
        {
            Send("keydown " + Name(key), () => new KeyboardState(true)[key]);
        }

        public static void KeyUp(Key key)
        {
            Send("keyup " + Name(key), () => !new KeyboardState(true)[key]);
        }

        public static void ButtonDown()
        {
            Send("mousedown 1", () => Mouse.IsButtonPressed(MouseButton.PrimaryButton));
        }

        public static void ButtonUp()
        {
            Send("mouseup 1", () => !Mouse.IsButtonPressed(MouseButton.PrimaryButton));
        }

        // X keysym names of the SDL keys; letters and digits are their own character.
        static string Name(Key key)
        {
            switch (key)
            {
                case Key.Return: return "Return";
                case Key.Escape: return "Escape";
                case Key.Space: return "space";
                case Key.Backspace: return "BackSpace";
                case Key.Tab: return "Tab";
                case Key.Delete: return "Delete";
                case Key.UpArrow: return "Up";
                case Key.DownArrow: return "Down";
                case Key.LeftArrow: return "Left";
                case Key.RightArrow: return "Right";
                case Key.LeftShift: return "Shift_L";
                case Key.RightShift: return "Shift_R";
                default: return ((char)key).ToString();
            }
        }

        /// <summary>
        /// Runs xdotool, then pumps SDL's events until SDL's state shows the event arrived.
        /// </summary>
        public static void Send(string command, Func<bool> arrived)
        {
            if (!sPointerInWindow)
            {
                // The window fills the 800x600 screen from its corner.
                Xdotool("mousemove 400 300");
                sPointerInWindow = true;
            }
            Xdotool(command);
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                Events.Poll();
                if (arrived())
                    return;
                if (watch.ElapsedMilliseconds > 5000)
                    throw new TimeoutException("xdotool " + command + " did not reach SDL");
                System.Threading.Thread.Sleep(5);
            }
        }

        static void Xdotool(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("xdotool", arguments);
            start.UseShellExecute = false;
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("xdotool " + arguments + " failed");
            }
        }
    }
}
