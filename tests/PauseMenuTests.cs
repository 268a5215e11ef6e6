using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DoomCottage;
using SdlDotNet.Input;
using Xunit;

namespace Tests
{
    [Collection("Display")]
    public class PauseMenuTests
    {
        readonly Display mDisplay;

        public PauseMenuTests(Display display)
        {
            mDisplay = display;
        }

        // SDL's own key state array, which KeyboardState copies on every Update.
        [DllImport("libSDL-1.2.so.0")]
        static extern IntPtr SDL_GetKeyState(out int numkeys);

        static void SetKey(Key key, bool down)
        {
            int numkeys;
            Marshal.WriteByte(SDL_GetKeyState(out numkeys), (int)key, (byte)(down ? 1 : 0));
        }

        /// <summary>
        /// One frame as Program runs it: the recorders, then the game's Update and Draw.
        /// </summary>
        static bool Frame(DoomCottageGame game)
        {
            Program.Instance.Keyboard.Update();
            Program.Instance.Mouse.Update();
            if (game.Update(0.02f))
                return true;
            game.Draw();
            return false;
        }

        /// <summary>
        /// A frame with the key down and one with it up; returns what the second Update returned.
        /// </summary>
        static bool Tap(DoomCottageGame game, Key key)
        {
            SetKey(key, true);
            Frame(game);
            SetKey(key, false);
            return Frame(game);
        }

        static string GameFolder([CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), "../001_DoomCottage");
        }

        [Fact]
        public void EscPausesAndResumesIOpensInstructionsAndQuitEndsTheGame()
        {
            mDisplay.Run(() =>
            {
                string previous = Environment.CurrentDirectory;
                Environment.CurrentDirectory = GameFolder();
                try
                {
                    Program.Instance = new Program();
                    if (Program.Sound == null)
                        Program.Sound = new DoomCottageSoundSystem();
                    DoomCottageGame game = new DoomCottageGame();
                    Program.Instance.Game = game;
                    game.Reset();
                    game.LoadLevel("resources/levels/cottage.xml");
                    Program.Instance.InGame = true;

                    Tap(game, Key.Escape);
                    Assert.True(game.mPaused);
                    Tap(game, Key.Escape);
                    Assert.False(game.mPaused);

                    // Esc on the instructions goes back to the menu; from there it resumes.
                    Tap(game, Key.I);
                    Assert.True(game.mPaused);
                    Tap(game, Key.Escape);
                    Assert.True(game.mPaused);

                    // resume, instructions, quit
                    Tap(game, Key.DownArrow);
                    Tap(game, Key.DownArrow);
                    Assert.True(Tap(game, Key.Return));
                }
                finally
                {
                    Environment.CurrentDirectory = previous;
                }
            });
        }
    }
}
