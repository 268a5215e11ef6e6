/*
 * Plays a scripted two-sided dialogue from a fixed table of segments, each naming a portrait and
 * an optional line of text for the left and right sides. Reset must run first, because it takes
 * the font and measures the first segment's text boxes. After that the owner calls Update and Draw
 * each frame. Update slides portraits out and back in when a side's speaker changes, and it steps
 * a sub-stage counter through left text, left last word, right text and right last word. The
 * counter advances on a click, a Return press or a held-input repeat, and Update also triggers
 * voice and music cues. It returns true once every segment has been shown.
 */
using System;
using System.Collections.Generic;
using Jalromex.Animationery;
using Jalromex.Drawing;
using System.Drawing;
using Jalromex.Input;
using SdlDotNet.Input;
using Jalromex.UI;

namespace DoomCottage
{
    /// <summary>
    /// One dialogue step. Either text may be null, which makes Update skip that side's boxes, and
    /// CCChar.None leaves that side without a portrait.
    /// </summary>
    public class CutSceneSegment
    {
        public CCChar CharacterL;
        public CCChar CharacterR;

        public string LeftText;
        public string RightText;

        public CutSceneSegment(CCChar LeftChar, CCChar RightChar, string LeftText, string RightText)
        {
            CharacterL = LeftChar;
            CharacterR = RightChar;

            this.LeftText = LeftText;
            this.RightText = RightText;
        }
    }

    public class CutScene
    {
        /// <summary>
        /// The left portrait rests at X leftr and is swapped once it slides below left. The right
        /// portrait rests at rightl and is swapped once it passes right. Slides move speed units
        /// per second, and text boxes are boxwidth pixels wide.
        /// </summary>
        const float left = -100;
        const float leftr = 50;
        const float right = 900;
        const float rightl = 700;
        const float speed = 600;
        const int boxwidth = 300;

        /// <summary>
        /// mStage indexes mData. mSubStage runs 0 to 3 through left text, left fragment, right text
        /// and right fragment, and reaching 4 ends the segment.
        /// </summary>
        int mStage = 0;
        int mSubStage = 0;

        private static CutSceneSegment[] mData = new CutSceneSegment[]
        {
            new CutSceneSegment(CCChar.Guy, 
                                CCChar.Cuthbert,
                                "hey you guys! this is a very neat abandoned cottage in the forest at night",
                                "don't you think it's creepy? I feel like I'm in a house of terror!"
                                ),
            new CutSceneSegment(CCChar.Miriam, 
                                CCChar.Cuthbert,
                                "ha ha! but this is a cottage, cuthbert, and not a house!",
                                null
                                ),
            new CutSceneSegment(CCChar.Guy, 
                                CCChar.Cuthbert,
                                "stop! did you hear that noise!?",
                                "it sounded like shambling!"
                                ),
            new CutSceneSegment(CCChar.Guy, 
                                CCChar.Miriam,
                                null,
                                "I will go outside to investigate the noise."
                                ),
            new CutSceneSegment(CCChar.Cuthbert, 
                                CCChar.Miriam,
                                "better you than me! ha ha ha!",
                                "ha ha ha! ha"
                                ),
            new CutSceneSegment(CCChar.Guy,
                                CCChar.Miriam,
                                "...",
                                null
                                ),
            new CutSceneSegment(CCChar.Guy, 
                                CCChar.Miriam,
                                "be careful.",
                                null
                                ),
             new CutSceneSegment(CCChar.Miriam,
                                CCChar.None,
                                "there's nothing... AAAAAAH!",
                                "gruugruu!"
                                ),
            new CutSceneSegment(CCChar.None, 
                                CCChar.Guy,
                                null,
                                "what's happened!"
                                ),
            new CutSceneSegment(CCChar.Miriam, 
                                CCChar.Zombie,
                                "AAAAAAH!",
                                "gruugruu!"
                                ),
            new CutSceneSegment(CCChar.Guy, 
                                CCChar.Cuthbert,
                                "Zombies!!",
                                "The light of the moon is making them rise from their graves!"
                                ),
            new CutSceneSegment(CCChar.Guy, 
                                CCChar.Cuthbert,
                                "what!?",
                                "This place is surrounded by thousands of graves!"
                                ),
            new CutSceneSegment(CCChar.Guy, 
                                CCChar.Cuthbert,
                                "what!?",
                                "I'm going upstairs!"
                                ),
            new CutSceneSegment(CCChar.Miriam, 
                                CCChar.Zombie,
                                "AAAAAAAA AAAAAAAA AAAAAAAA AAAAAAAA AAAAAAH!",
                                "gruugruu!"
                                ),
            new CutSceneSegment(CCChar.Guy, 
                                CCChar.None,
                                "miriam! My god... they're... EATING HER! EATING HER BRAINS!",
                                null
                                ),
            new CutSceneSegment(CCChar.Guy, 
                                CCChar.Zombie,
                                "I swear I'll avenge you, Miriam!",
                                "gruugruu!"
                                )
        };

        CCChar mCurrentCharL = CCChar.Cuthbert;
        CCChar mCurrentCharR = CCChar.Guy;
        float mCurrentCharLX = -100;
        float mCurrentCharRX = 800;

        Animation mCharacters = new Animation();
        Animation mNext = new Animation();

        GraphicBox mBox;
        /// <summary>
        /// mFlash toggles the "next" marker on and off, and mFlashTimer holds the random time left
        /// until the next toggle.
        /// </summary>
        bool mFlash = false;
        float mFlashTimer = 0;
        /// <summary>
        /// Slide state 0 moves a portrait toward its rest X and clamps it there. State 1 moves it
        /// outward until Update swaps in the segment's character.
        /// </summary>
        int mLSlideState = 0;
        int mRSlideState = 0;

        /// <summary>
        /// Text box heights in pixels. GetBoxHeights estimates them, and Draw grows them a pixel
        /// per frame when the text overflows.
        /// </summary>
        int mLBoxHeight;
        int mRBoxHeight;

        /// <summary>
        /// Each side's text is split at its last space. The text part is shown first, then the
        /// fragment, which keeps the leading space. Example: "be careful." gives "be" and "
        /// careful.". A line with no space keeps all of it as text and has a null fragment.
        /// </summary>
        string mLeftText;
        string mRightText;
        string mLeftFragment;
        string mRightFragment;

        /// <summary>
        /// Held-input repeat: mSkipTimer counts toward mSkipAmount seconds between automatic
        /// advances, and mSkipTimer2 counts the total time the input has been held.
        /// </summary>
        float mSkipAmount = 0.3f;
        float mSkipTimer = 0;
        float mSkipTimer2 = 0;

        BitmapFont mFont;

        /// <summary>
        /// Seconds until the cutscene music starts, counted down in Update.
        /// </summary>
        float mMusicSampleCountdown = 5;

        public CutScene()
        {
            mCharacters.CopyFrom(AnimationResourceHandler.GetAnimation("resources/animations/characters"));
            mNext.CopyFrom(AnimationResourceHandler.GetAnimation("resources/animations/next"));
            
            mBox = new GraphicBox("resources/bitmaps/csbox.png", 28);
        }

        /// <summary>
        /// Both portraits start as Miriam. On the first Update, any side whose segment character
        /// differs begins the slide-out-and-swap.
        /// </summary>
        public void Reset()
        {
            mStage = 0;
            mSubStage = 0;

            mCurrentCharL = CCChar.Miriam;
            mCurrentCharR = CCChar.Miriam;
            mCurrentCharLX = left;
            mCurrentCharRX = 800;

            mLSlideState = 0;
            mRSlideState = 0;
            
            mSkipTimer = 0;
            mSkipTimer2 = 0;

            mSkipAmount = 0.3f;

            mMusicSampleCountdown = 5;

            // The font has to be set before GetBoxHeights, which measures text with it.
            mFont = Program.Instance.Game.Font;

            GetBoxHeights();

            Program.Sound.PlayCutSceneVO(1, 1);
        }

        /// <summary>
        /// Advances the animation and dialogue by one frame and returns true after the last segment
        /// finishes. mData[mStage] is read at the top, so after a true result Update must not run
        /// again until Reset.
        /// </summary>
        public bool Update(float TimeInterval)
        {
            if (mMusicSampleCountdown > 0)
            {
                mMusicSampleCountdown -= TimeInterval;
                if (mMusicSampleCountdown <= 0)
                {
                    Program.Sound.StartCutSceneMusic();
                }
            }

            // Each toggle schedules the next one between 0.1 and 0.3 seconds later.
            mFlashTimer -= TimeInterval;
            if (mFlashTimer < 0)
            {
                mFlashTimer += (float)(Program.Rand.NextDouble() * 0.2f) + 0.1f;
                mFlash = !mFlash;
            }

            CutSceneSegment segment = mData[mStage];

            // On the first frame with a new speaker, only the outward slide starts. Once X has
            // moved below left, the character is swapped and slides back in. Example: from X 50 at
            // 600 per second, X drops below -100 after about 0.25 s.
            if (mCurrentCharL != segment.CharacterL)
            {
                if (mLSlideState == 0)
                {
                    mLSlideState = 1;
                }
                else if (mCurrentCharLX < left)
                {
                    mCurrentCharL = segment.CharacterL;
                    mLSlideState = 0;
                }
            }

            if (mLSlideState == 0)
            {
                mCurrentCharLX += TimeInterval * speed;
                if (mCurrentCharLX > leftr)
                {
                    mCurrentCharLX = leftr;
                }
            }
            else
            {
                mCurrentCharLX -= TimeInterval * speed;
            }

            // Mirrors the left side. The right portrait leaves toward larger X and returns to rest
            // at rightl.
            if (mCurrentCharR != segment.CharacterR)
            {
                if (mRSlideState == 0)
                {
                    mRSlideState = 1;
                }
                else if (mCurrentCharRX > right)
                {
                    mCurrentCharR = segment.CharacterR;
                    mRSlideState = 0;
                }
            }

            if (mRSlideState == 0)
            {
                mCurrentCharRX -= TimeInterval * speed;
                if (mCurrentCharRX < rightl)
                {
                    mCurrentCharRX = rightl;
                }
            }
            else
            {
                mCurrentCharRX += TimeInterval * speed;
            }

            KeyboardStateRecorder keys = Program.Instance.Keyboard;
            MouseStateRecorder mouse = Program.Instance.Mouse;

            //If no text, proceed
            if (mSubStage == 0 && mLeftText == null)
            {
                mSubStage++;
            }
            if (mSubStage == 1 && mLeftFragment == null)
            {
                mSubStage++;
                Program.Sound.PlayCutSceneVO(mStage + 1, 2);
            }
            if (mSubStage == 2 && mRightText == null)
            {
                mSubStage++;
                
            }
            if (mSubStage == 3 && mRightFragment == null)
            {
                mSubStage++;
                
            }

            // Holding the left button or Return accumulates both timers, and releasing either
            // resets them and restores the 0.3 s repeat interval.
            if (mouse.LButtonHeld  || keys.KeyHeld(Key.Return))
            {
                mSkipTimer += TimeInterval;
                mSkipTimer2 += TimeInterval;
            }
            else
            {
                mSkipTimer2 = 0;
                mSkipTimer = 0;
                mSkipAmount = 0.3f;
            }

            // After one second of holding, the repeat interval shrinks by 0.005 per Update down to
            // 0.02. Example: it reaches the floor 56 updates after the first second.
            if (mSkipTimer2 > 1.0f)
            {
                mSkipAmount -= 0.005f;
                if (mSkipAmount < 0.02f)
                {
                    mSkipAmount = 0.02f;
                }
            }

            // A fresh press or an elapsed repeat interval moves on one sub-stage. Entering
            // sub-stage 2 plays the second voice cue for the current segment.
            if (keys.KeyJustPressed(Key.Return) || mouse.LButtonJustPressed || mSkipTimer > mSkipAmount)
            {
                mSkipTimer = 0;
                mSubStage++;

                if (mSubStage == 2)
                {
                    Program.Sound.PlayCutSceneVO(mStage + 1, 2);
                }
            }

            // Past the right fragment, the segment ends: the counter returns to 0, the next
            // segment's first voice cue plays, and music stops once the table is exhausted.
            if (mSubStage >= 4)
            {
                mSubStage = 0;
                NextStage();
                Program.Sound.PlayCutSceneVO(mStage + 1, 1);

                if (mStage >= mData.Length)
                {
                    Program.Sound.StopCutSceneMusic();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Box heights are measured only while mStage is still a valid index.
        /// </summary>
        private void NextStage()
        {
            mStage++;
            if (mStage < mData.Length)
            {
                GetBoxHeights();
            }
        }

        /// <summary>
        /// Splits both texts of the current segment and estimates box heights. Lines are (width /
        /// boxwidth) + 1 at the font's scale of 3, and each line takes LineHeight × 3 pixels.
        /// Example: a 650-pixel-wide text needs 3 lines, so the box is 9 × LineHeight tall. A null
        /// side gets null strings and zero height.
        /// </summary>
        private void GetBoxHeights()
        {
            CutSceneSegment segment = mData[mStage];

            if (segment.LeftText != null)
            {
                if (segment.LeftText.Contains(" "))
                {
                    int pos = segment.LeftText.LastIndexOf(' ');
                    mLeftText = segment.LeftText.Remove(pos);
                    mLeftFragment = segment.LeftText.Substring(pos);
                }
                else
                {
                    mLeftText = segment.LeftText;
                    mLeftFragment = null;
                }
                int widthNeeded = mFont.GetStringWidth(mLeftText, 3);
                int linesNeeded = (widthNeeded / boxwidth) + 1;
                mLBoxHeight = linesNeeded * mFont.LineHeight * 3;
            }
            else
            {
                mLeftText = null;
                mLeftFragment = null;
                mLBoxHeight = 0;
            }

            if (segment.RightText != null)
            {
                if (segment.RightText.Contains(" "))
                {
                    int pos = segment.RightText.LastIndexOf(' ');
                    mRightText = segment.RightText.Remove(pos);
                    mRightFragment = segment.RightText.Substring(pos);
                }
                else
                {
                    mRightText = segment.RightText;
                    mRightFragment = null;
                }
                // The right height is measured from the whole RightText, fragment included.
                int widthNeeded = mFont.GetStringWidth(segment.RightText, 3);
                int linesNeeded = (widthNeeded / boxwidth) + 1;
                mRBoxHeight = linesNeeded * mFont.LineHeight * 3;
            }
            else
            {
                mRightFragment = null;
                mRightText = null;
                mRBoxHeight = 0;
            }

        }

        /// <summary>
        /// Draws nothing once all segments are done, which Update signals by returning true.
        /// </summary>
        public void Draw()
        {
            if (mStage >= mData.Length)
            {
                return;
            }
            
            if (mCurrentCharL != CCChar.None)
            {
                // Portraits are drawn at Y 600 and scale 2. The right one passes true for the flag
                // the left one passes false.
                mCharacters.DrawScaled((int)mCurrentCharLX, 600, (int)mCurrentCharL, 2, false, System.Drawing.Color.White);
            }

            if (mCurrentCharR != CCChar.None)
            {
                mCharacters.DrawScaled((int)mCurrentCharRX, 600, (int)mCurrentCharR, 2, true, System.Drawing.Color.White);
            }

            CutSceneSegment segment = mData[mStage];
            // Sub-stage 0 shows the left text. Every later sub-stage shows the left fragment
            // instead, so it stays on screen while the right side speaks.
            if (mSubStage == 0)
            {
                if (mLeftText != null)
                {
                    Rectangle textBox = new Rectangle(50, 50, boxwidth, mLBoxHeight);
                    mBox.Draw(textBox, Color.White);
                    Point text = mFont.PrintString(mLeftText, textBox, new Point(0, 0), Color.White, true, 3);
                    // While the printed end point plus two scaled lines reaches past the box
                    // bottom, the box grows by one pixel each frame until the text fits.
                    if (text.Y + (mFont.LineHeight * 6) > textBox.Bottom)
                    {
                        mLBoxHeight += 1;
                    }
                    if (mFlash)
                    {
                        mNext.DrawScaled(textBox.Right, textBox.Bottom, 3, false, Color.White);
                    }
                }
            }
            else
            {
                if (mLeftFragment != null)
                {
                    // A fragment box is one scaled line tall, and its "next" marker flashes only
                    // while sub-stage 1 is waiting for input.
                    Rectangle textBox = new Rectangle(50, 50, boxwidth, mFont.LineHeight * 3);
                    mBox.Draw(textBox, Color.White);
                    mFont.PrintString(mLeftFragment, textBox, new Point(0, 0), Color.White, true, 3);
                    if (mFlash && mSubStage == 1)
                    {
                        mNext.DrawScaled(textBox.Right, textBox.Bottom, 3, false, Color.White);
                    }
                }
            }

            // The right side draws only in sub-stages 2 and 3.
            if (mSubStage == 2)
            {
                if (mRightText != null)
                {
                    Rectangle textBox = new Rectangle(450, 50, boxwidth, mRBoxHeight);
                    mBox.Draw(textBox, Color.White);
                    Point text = mFont.PrintString(mRightText, textBox, new Point(0, 0), Color.White, true, 3);
                    if (text.Y + (mFont.LineHeight * 6) > textBox.Bottom)
                    {
                        mRBoxHeight += 1;
                    }
                    if (mFlash)
                    {
                        mNext.DrawScaled(textBox.Right, textBox.Bottom, 3, false, Color.White);
                    }
                }
            }
            else if (mSubStage == 3)
            {
                if (mRightFragment != null)
                {
                    Rectangle textBox = new Rectangle(450, 50, boxwidth, mFont.LineHeight * 3);
                    mBox.Draw(textBox, Color.White);
                    mFont.PrintString(mRightFragment, textBox, new Point(0, 0), Color.White, true, 3);
                    if (mFlash)
                    {
                        mNext.DrawScaled(textBox.Right, textBox.Bottom, 3, false, Color.White);
                    }
                }
            }
        }
    }
}
