/*
 * Runs the animated title sequence: the backdrop scrolls, two title images slide in, and a
 * press-start prompt blinks until a click or Return ends it. Update advances a stage number
 * through timed steps that move shared position fields, and Draw renders the backdrop and three
 * sprites from those fields. Load must run before Draw. Restart rewinds the sequence for another
 * showing, and Finished tells the caller when to leave.
 */
using Tao.OpenGl;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using System.Drawing;
using Jalromex.Drawing;
using Jalromex.Input;

namespace DoomCottage
{
    class TitleScreen
    {
        GLSprite mBackdrop;
        GLSprite mTitle1;
        GLSprite mTitle2;
        /// <summary>
        /// Positions on the 800 by 600 screen. The title images start at the right side and slide
        /// left.
        /// </summary>
        float mT1X = 760.0f;
        float mT1Y = 120.0f;
        float mT2X = 800.0f;
        float mT2Y = 400.0f;
        
        GLSprite mPressStart;
        float mPSX = 800.0f;
        /// <summary>
        /// Seconds until the title sample plays. Restart sets 12 seconds instead of the initial 7.
        /// </summary>
        float mTitleSampleCountdown = 7.0f;

        bool mFirstFrame = true;

        int mStage = 0;
        float mTimer = 0.0f;
        float mTimer2 = 0.0f;
        /// <summary>
        /// Row offset of the 400 by 300 window read from the backdrop image; increasing it scrolls
        /// the backdrop.
        /// </summary>
        float mBY = 0.0f;

        bool mFinished = false;
        public bool Finished
        {
            get { return mFinished; }
        }

        public void Load()
        {
            // The null check means repeated loads keep the sprites already created.
            if (mBackdrop == null)
            {
                mBackdrop = new GLSprite(new Surface(Jalromex.Program.DataPath + "resources/bitmaps/titlescreen.png"));
                mTitle1 = new GLSprite(new Surface(Jalromex.Program.DataPath + "resources/bitmaps/title1.png"));
                mTitle2 = new GLSprite(new Surface(Jalromex.Program.DataPath + "resources/bitmaps/title2.png"));
                mPressStart = new GLSprite(new Surface(Jalromex.Program.DataPath + "resources/bitmaps/pressstart.png"));
            }            
        }

        public void PrintLoadingScreen()
        {
            Gl.glClearColor(0, 0, 0, 1);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            BitmapFont Font = Program.Instance.Game.Font;
            string str = "PLEASE WAIT... LOADING...";
            int xsize = Font.GetStringWidth(str, 3.0f);
            // Centred on x 400, the middle of the 800-wide screen, at three times font size.
            Font.PrintString(str, 400 - xsize / 2, 260, Color.Red, false, 3.0f);
            // Swaps straight away so the message is on screen as soon as this returns.
            SdlDotNet.Graphics.Video.GLSwapBuffers();
        }

        public void Restart()
        {
            mStage = 0;
            mTimer = 0.0f;
            mFinished = false;
            mT1X = 760.0f;
            mT1Y = 120.0f;
            mT2X = 800.0f;
            mT2Y = 400.0f;
            mBY = 0.0f;
            mTitleSampleCountdown = 12.0f;
            mPSX = 800.0f;

            mFirstFrame = true;
        }

        public void Update(float TimeInterval)
        {
            // The first update only starts the boom and the music and then returns, so its time
            // interval is not counted toward any stage.
            if (mFirstFrame)
            {
                mFirstFrame = false;
                Program.Sound.TitleBoom();
                Program.Sound.StartTitleMusic();
                return;
            }

            if (mTitleSampleCountdown > 0)
            {
                mTitleSampleCountdown -= TimeInterval;
                // Plays once, on the update where the countdown crosses zero.
                if (mTitleSampleCountdown <= 0)
                {
                    Program.Sound.PlaySound("DoomCottage4", 1);
                }
            }

            KeyboardStateRecorder keyboard = Program.Instance.Keyboard;
            MouseStateRecorder mouse = Program.Instance.Mouse;

            // Skipping sets Finished, but the stage logic below still runs for this frame.
            if (mouse.LButtonJustPressed || keyboard.KeyJustPressed(Key.Return))
            {
                Program.Sound.StopTitleMusic();
                mFinished = true;
            }

            switch (mStage)
            {
                // Any stage past 4 ends the screen.
                default:
                {
                    mFinished = true;
                    break;
                }
                case 0:
                {
                    // Stage 0: hold the still backdrop for 4 seconds.
                    mTimer += TimeInterval;
                    if (mTimer > 4.0f)
                    {
                        NextStage();
                    }
                    break;
                }
                case 1:
                {
                    // Stage 1: scroll at 60 rows per second until past row 200, about 3.3 seconds.
                    mBY += 60.0f * TimeInterval;
                    if (mBY > 200.0f)
                    {
                        NextStage();
                    }
                    break;
                }
                case 2:
                {
                    // Stage 2: title 1 moves 10 units every 0.05 s, or 200 per second, with at
                    // most one step per update. Starting from 760, it first drops below 130 at 120
                    // after 64 steps, then snaps to 170.
                    mTimer -= TimeInterval;
                    if (mTimer < 0.0f)
                    {
                        mTimer += 0.05f;
                        mT1X -= 10.0f;
                    }
                    if (mT1X < 130.0f)
                    {
                        mT1X = 170.0f;
                        NextStage();
                    }
                    break;
                }
                case 3:
                {
                    // Stage 3: title 2 slides left at 100 per second to 230 and rises at 25 per
                    // second to about 280. Meanwhile the backdrop scrolls from 200 to 600 at 40
                    // per second. That takes 10 seconds, longer than either slide (5.7 s and 4.8
                    // s).
                    mTimer -= TimeInterval;
                    if (mTimer < 0.0f)
                    {
                        mTimer += 0.05f;
                        mT2X -= 5.0f;
                    }
                    if (mT2X < 230.0f)
                    {
                        mT2X = 230.0f;
                    }
                    if (mT2Y > 280)
                    {
                        mT2Y -= 25.0f * TimeInterval;
                    }
                    mBY += 40.0f * TimeInterval;
                    if (mBY > 600.0f)
                    {
                        mBY = 600.0f;
                        NextStage();
                    }
                    break;
                }
                case 4:
                {
                    // Stage 4: the prompt blinks on a 3-second cycle. The timer starts at 0, so
                    // the prompt shows at x 480 for 1 second. The timer is then reset to 2, and
                    // the prompt is parked at x 800, past the right edge of the 800-wide backdrop,
                    // for 2 seconds.
                    mTimer -= TimeInterval;
                    mTimer2 += TimeInterval;
                    if (mTimer < -1.0f)
                    {
                        mTimer = 2.0f;
                    }
                    if (mTimer > 0.0f)
                    {
                        mPSX = 800.0f;
                    }
                    else
                    {
                        mPSX = 480.0f;
                    }
                    // After 2 seconds the backdrop creeps back up by 1 row per update, not per
                    // second, stopping at 570.
                    if (mTimer2 > 2.0f && mBY > 570.0f)
                    {
                        mBY -= 1.0f;
                    }
                    break;
                }
            }
        }

        void NextStage()
        {
            // Both timers restart so each stage counts from zero.
            mStage++;
            mTimer = 0.0f;
            mTimer2 = 0.0f;
        }

        public void Draw()
        {
            // A 400 by 300 window of the backdrop, starting mBY rows down, is stretched to 800 by
            // 600, so each backdrop pixel covers 2 by 2 screen units.
            Rectangle SrcRect = new Rectangle(0, (int)mBY, 400, 300);
            Rectangle DstRect = new Rectangle(0, 0, 800, 600);
            mBackdrop.Draw(SrcRect, DstRect, Color.White, false, false, 0);
            // The rectangles are reused. The source X stays 0 from the backdrop and Y is set back
            // to 0, so each sprite is read whole.
            SrcRect.Y = 0;
            SrcRect.Width = mTitle1.Surface.Width;
            SrcRect.Height = mTitle1.Surface.Height;
            DstRect.X = (int)mT1X;
            DstRect.Y = (int)mT1Y;
            // Titles are drawn at three times their image size, and the prompt at twice.
            DstRect.Width = mTitle1.Surface.Width * 3;
            DstRect.Height = mTitle1.Surface.Height * 3;
            mTitle1.Draw(SrcRect, DstRect, Color.White, false, false, 0);
            SrcRect.Width = mTitle2.Surface.Width;
            SrcRect.Height = mTitle2.Surface.Height;
            DstRect.X = (int)mT2X;
            DstRect.Y = (int)mT2Y;
            DstRect.Width = mTitle2.Surface.Width * 3;
            DstRect.Height = mTitle2.Surface.Height * 3;
            mTitle2.Draw(SrcRect, DstRect, Color.White, false, false, 0);
            SrcRect.Width = mPressStart.Surface.Width;
            SrcRect.Height = mPressStart.Surface.Height;
            DstRect.X = (int)mPSX;
            DstRect.Y = 460;
            DstRect.Width = mPressStart.Surface.Width * 2;
            DstRect.Height = mPressStart.Surface.Height * 2;
            mPressStart.Draw(SrcRect, DstRect, Color.White, false, false, 0);
        }
    }
}
