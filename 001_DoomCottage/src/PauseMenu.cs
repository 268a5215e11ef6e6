/*
 * Runs the pause overlay as two pages, a three-item list and an instructions page, with mSelected,
 * mInstructionsScreen and mQuit carrying state between frames. Each frame the caller runs Update
 * and then Draw. Update reads just-pressed keys and plays a menu sound for every move or choice.
 * Draw darkens the screen and prints whichever page is showing. Reset must run before reuse, or
 * the last selection, the open page and the quit request carry over.
 */
using System.Drawing;
using Jalromex.Drawing;
using Jalromex.Input;
using SdlDotNet.Input;
using Tao.OpenGl;

namespace DoomCottage
{
    /// <summary>
    /// Shown over the paused game. Up and Down move, Return chooses, Esc resumes. Update returns
    /// true when play resumes; choosing quit sets Quit, which ends the game on its next Update.
    /// </summary>
    public class PauseMenu
    {
        /// <summary>
        /// Order matters: Update's switch treats index 0 as resume, 1 as the instructions page and
        /// every other index as quit.
        /// </summary>
        string[] mItems = { "RESUME", "INSTRUCTIONS", "QUIT" };

        // The controls DoomCottageGame.HandleInput reads.
        string[] mInstructions =
        {
            "HOLD LEFT BUTTON: WALK TO THE CURSOR",
            "DOUBLE CLICK: RUN",
            "LEFT CLICK FURNITURE: CARRY IT",
            "RIGHT CLICK: DROP WHAT YOU CARRY",
            "HOLD LEFT ON A WINDOW: MEND IT WITH PLANKS",
            "RIGHT CLICK A DOOR: OPEN OR SHUT IT",
            "RIGHT CLICK FURNITURE: SMASH IT",
            "HOLD RIGHT BUTTON: SHOOT",
            "ESC: PAUSE      I: INSTRUCTIONS",
        };

        int mSelected = 0;
        bool mInstructionsScreen = false;
        bool mQuit = false;

        public bool Quit
        {
            get { return mQuit; }
        }

        public void Reset()
        {
            mSelected = 0;
            mInstructionsScreen = false;
            mQuit = false;
        }

        public void SetInstructionsScreen()
        {
            mInstructionsScreen = true;
        }

        /// <summary>
        /// The instructions page is handled first and returns early, so a key that closes it never
        /// also resumes or moves the list on that frame. Up and Down are both checked, so pressing
        /// them together cancels out.
        /// </summary>
        public bool Update()
        {
            KeyboardStateRecorder keyboard = Program.Instance.Keyboard;

            if (mInstructionsScreen)
            {
                if (keyboard.KeyJustPressed(Key.Return) || keyboard.KeyJustPressed(Key.Escape) || keyboard.KeyJustPressed(Key.I))
                {
                    Program.Sound.PlayMenuSelectSound();
                    mInstructionsScreen = false;
                }
                return false;
            }

            if (keyboard.KeyJustPressed(Key.Escape))
            {
                Program.Sound.PlayMenuSelectSound();
                return true;
            }

            if (keyboard.KeyJustPressed(Key.UpArrow))
            {
                Program.Sound.PlayMenuMoveSound();
                // Adding Length before subtracting keeps the left operand non-negative, since C#'s
                // % keeps the dividend's sign: from 0 this gives (0+3-1)%3 = 2, wrapping to QUIT.
                mSelected = (mSelected + mItems.Length - 1) % mItems.Length;
            }
            if (keyboard.KeyJustPressed(Key.DownArrow))
            {
                Program.Sound.PlayMenuMoveSound();
                mSelected = (mSelected + 1) % mItems.Length;
            }

            if (keyboard.KeyJustPressed(Key.Return))
            {
                Program.Sound.PlayMenuSelectSound();
                switch (mSelected)
                {
                    case 0:
                        return true;
                    case 1:
                        // This opens the page without resuming, because Update returns false
                        // below, and closing the page later lands back on this list.
                        mInstructionsScreen = true;
                        break;
                    default:
                        mQuit = true;
                        break;
                }
            }

            return false;
        }

        public void Draw()
        {
            BitmapFont font = Program.Instance.Game.Font;

            // Darkens the game behind the menu.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            // Texture 0 is bound so the quad is flat black, and alpha 0.6 lets the blended game
            // show through.
            Gl.glColor4f(0f, 0f, 0f, 0.6f);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex3f(0f, 0f, 0f);
            Gl.glVertex3f(800f, 0f, 0f);
            Gl.glVertex3f(800f, 600f, 0f);
            Gl.glVertex3f(0f, 600f, 0f);
            Gl.glEnd();

            string title = mInstructionsScreen ? "INSTRUCTIONS" : "PAUSED";
            // Each string is centred on x = 400 by subtracting half its width at the scale it is
            // printed with.
            font.PrintString(title, 400 - font.GetStringWidth(title, 3f) / 2, 60, Color.Red, true, 3f);

            if (mInstructionsScreen)
            {
                for (int i = 0; i < mInstructions.Length; i++)
                {
                    // Lines sit 40 apart from y = 140, so the nine lines end at y = 460, clear of
                    // the prompt at 520.
                    font.PrintString(mInstructions[i], 400 - font.GetStringWidth(mInstructions[i], 2f) / 2, 140 + i * 40, Color.White, true, 2f);
                }
                font.PrintString("PRESS enter", 400 - font.GetStringWidth("PRESS enter", 2f) / 2, 520, Color.Red, true, 2f);
                return;
            }

            for (int i = 0; i < mItems.Length; i++)
            {
                // Items sit 60 apart at y = 220, 280 and 340; the selected one is white and the
                // rest red.
                font.PrintString(mItems[i], 400 - font.GetStringWidth(mItems[i], 2f) / 2, 220 + i * 60, i == mSelected ? Color.White : Color.Red, true, 2f);
            }
        }
    }
}
