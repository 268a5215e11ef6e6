using System;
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
            Input.KeyDown(key);
            Frame(game);
            Input.KeyUp(key);
            return Frame(game);
        }

        [Fact]
        public void EscPausesAndResumesIOpensInstructionsAndQuitEndsTheGame()
        {
            mDisplay.Run(() =>
            {
                DoomCottageGame game = Display.StartGame();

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
            });
        }
    }
}
