/*
 * Keeps a top-ten high-score table saved as XML, and runs the screen that shows it and takes a new
 * entry's name. Load fills the table through AddScore, which sorts and trims to ten. NewHighScore
 * inserts a blank-named entry and switches on text entry. Each frame the caller runs Update, which
 * edits that name from the keyboard, and Draw. Once entry has finished, Return or a left click
 * makes Update save the table and return true. OnEntry and OnExit start and stop the screen's
 * music.
 */
using SdlDotNet.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using Tao.OpenGl;
using System.IO;

using Jalromex.Drawing;

using System.Xml;

namespace DoomCottage
{
    public class HighScore
    {
        public Int64 score;
        public string name;
    }

    public class HighScores
    {
        /// <summary>
        /// Orders scores from highest to lowest, with null entries placed first.
        /// </summary>
        class SortHighScore : IComparer<HighScore>
        {

            public int Compare(HighScore x, HighScore y)
            {
                if (x == y)
                    return 0;
                if (x == null)
                    return -1;
                if (y == null)
                    return 1;
                // Equal non-null scores give -1 instead of 0, so ties have no fixed order.
                if (y.score > x.score)
                    return 1;
                return -1;
            }
        }

        /// <summary>
        /// Font used for the title, names, scores and rank numbers, all drawn at scale 2.
        /// </summary>
        BitmapFont mFont;
        /// <summary>
        /// Toggled at random intervals by Update. The caret is shown only while this is true.
        /// </summary>
        bool mFlash = false;
        float mFlashTimer = 0f;
        /// <summary>
        /// True from a successful NewHighScore until Return is pressed. It switches Update between
        /// editing the name and waiting to leave.
        /// </summary>
        bool mTextEntry = false;

        SortHighScore mSortHighScore = new SortHighScore();

        /// <summary>
        /// Points to the entry being named. Draw finds its row by comparing references with this.
        /// </summary>
        HighScore mNewScore = null;

        /// <summary>
        /// Characters accepted during name entry. Their character codes are matched against key
        /// codes in Update.
        /// </summary>
        string mValidCharString = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890\"'_-[]{}.,()";
        List<int> mValidChars = new List<int>();

        public HighScores()
        {
            mFont = new BitmapFont("resources/fonts/horrorfont.fnt");
            Load();

            char[] theChars = mValidCharString.ToCharArray();
            int[] theIChars = new int[theChars.Length];
            for (int i = 0; i < theChars.Length; i++)
                theIChars[i] = (int)theChars[i];
            // Stores the characters as int codes so Update can compare them straight to the key
            // enum values it loops over.
            mValidChars.AddRange(theIChars);
        }

        List<HighScore> mScores = new List<HighScore>();
        string filename = @"resources/xml/highscores.xml";

        public void Reset()
        {
            mScores.Clear();
        }

        public void OnEntry()
        {
            Program.Sound.PlayHighScoreMusic();
        }

        public void OnExit()
        {
            Program.Sound.StopHighScoreMusic();
        }

        public void Load()
        {
            mTextEntry = false;
            mNewScore = null;

            mScores.Clear();

            // A missing file leaves an empty table. Each score element's value attribute must
            // parse as Int64, otherwise Int64.Parse throws.
            if (System.IO.File.Exists(Program.DataPath + filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Program.DataPath + filename);

                XmlNodeList scorevalues = doc.GetElementsByTagName("score");
                foreach (XmlElement scoreEntry in scorevalues)
                {
                    HighScore score = new HighScore();

                    score.score = Int64.Parse(scoreEntry.GetAttribute("value"));
                    score.name = scoreEntry.GetAttribute("name");
                    // Loading through AddScore keeps only the ten highest entries, however many
                    // are in the file.
                    AddScore(score);
                }
            }
        }

        public void Save()
        {
            XmlDocument highScores = new XmlDocument();
            XmlAttribute a = null;

            // Writes a highscores root with one score element per entry, carrying value and name
            // attributes. Load reads the same layout back.
            XmlDeclaration dec = highScores.CreateXmlDeclaration("1.0", "", "");
            highScores.AppendChild(dec);

            XmlElement eRoot = highScores.CreateElement("highscores");
            highScores.AppendChild(eRoot);

            mScores.Sort(mSortHighScore);
            foreach (HighScore hs in mScores)
            {
                XmlElement eScore = highScores.CreateElement("score");
                eRoot.AppendChild(eScore);

                a = highScores.CreateAttribute("value");
                a.Value = hs.score.ToString();
                eScore.Attributes.Append(a);

                a = highScores.CreateAttribute("name");
                a.Value = hs.name;
                eScore.Attributes.Append(a);
            }

            highScores.Save(Program.DataPath + filename);
        }

        private void AddScore(HighScore score)
        {
            mScores.Add(score);
            // Sorts before trimming, so the lowest entries are the ones dropped. With 11 entries,
            // RemoveRange(10, 1) removes the lowest.
            mScores.Sort(mSortHighScore);

            if (mScores.Count > 10)
                mScores.RemoveRange(10, mScores.Count - 10);
        }

        public bool NewHighScore(Int64 score)
        {
            // With a full table, a new score must be strictly above the tenth. For example, if the
            // tenth is 500, a score of 500 is rejected and 501 is accepted. Below ten entries, any
            // score gets in.
            if (mScores.Count >= 10)
            {
                mScores.Sort(mSortHighScore);
                if (score <= mScores[9].score)
                    return false;
            }
            
            mTextEntry = true;

            mNewScore = new HighScore();
            mNewScore.score = score;
            mNewScore.name = "";

            // Sorting puts the new entry in its ranked place and pushes the old tenth off the
            // table.
            AddScore(mNewScore);

            return true;
        }

        public bool Update(float TimeInterval)
        {
            mFlashTimer -= TimeInterval;
            if (mFlashTimer < 0f)
            {
                // Adds a random 0.1 to 0.3 to the timer, so the caret blinks at an uneven rate.
                mFlashTimer += (float)(Program.Rand.NextDouble() * 0.2f) + 0.1f;
                mFlash = !mFlash;
            }

            Jalromex.Input.KeyboardStateRecorder bs = Program.Instance.Keyboard;
            Jalromex.Input.MouseStateRecorder ms = Program.Instance.Mouse;                

            if (mTextEntry)
            {
                if (bs.KeyJustPressed(SdlDotNet.Input.Key.Delete) || bs.KeyJustPressed(SdlDotNet.Input.Key.Backspace))
                    if (mNewScore.name.Length > 0)
                        mNewScore.name = mNewScore.name.Remove(mNewScore.name.Length - 1);

                if (bs.KeyJustPressed(SdlDotNet.Input.Key.Space))
                    mNewScore.name += ' ';


                // Runs over every key code below 323. A key adds text only if it was just pressed
                // and its code equals the code of one of the allowed characters. SDL converts the
                // key to its character, and Shift makes it upper case.
                for (int i = 0; i < 323; i++)
                {
                    if (bs.KeyJustPressed((SdlDotNet.Input.Key)i) && mValidChars.Contains(i))
                    {
                        string newChar = SdlDotNet.Input.Keyboard.KeyboardCharacter((SdlDotNet.Input.Key)i);
                        if ( bs.KeyHeld(SdlDotNet.Input.Key.LeftShift) || bs.KeyHeld(SdlDotNet.Input.Key.RightShift))
                            newChar = newChar.ToUpper();
                        mNewScore.name += newChar;
                    }
                }

                if (bs.KeyJustPressed(SdlDotNet.Input.Key.Return))                
                    mTextEntry = false;
            }
            else
            {
                // Leaving is only possible once name entry has ended. Save is written here, so the
                // table on disk reflects the table in memory.
                if (bs.KeyJustPressed(SdlDotNet.Input.Key.Return) || ms.LButtonJustPressed)
                {
                    Save();
                    return true;
                }
            }

            return false;
        }

        public void Draw()
        {

            string text;

            if (mTextEntry)
            {
                text = "YOU GOT A HIGH SCORE. ENTER YOUR NAME, NOW";
            }
            else
                text = "HIGH SCORES... OF DOOM!";

            int width = mFont.GetStringWidth(text, 2f);

            // Centres the title on x = 400 by subtracting half its measured width.
            mFont.PrintString(text, 400 - (width / 2), 50, Color.Red, true, 2f);

            int height = 100;

            for (int i = 0; i < 10; i++)
            {
                if (i < mScores.Count)
                {
                    HighScore score = mScores[i];

                    width = mFont.GetStringWidth(score.name, 2f);

                    // Drops characters until the name measures under 290 pixels. This changes the
                    // stored name, so the shorter name is the one that gets saved. An empty name
                    // measures 0 and ends the loop at once.
                    while (width >= 290)
                    {
                        score.name = score.name.Remove(score.name.Length - 1);
                        width = mFont.GetStringWidth(score.name, 2f);
                    }

                    if (score == mNewScore)
                    {
                        // Unbinds the texture so the quads are drawn in plain colour: a faint
                        // full-width band over the new entry's row, plus a solid 10-pixel caret
                        // placed right after the name, since names start at x = 250.
                        Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

                        int caretPos = 250 + width;

                        Gl.glBegin(Gl.GL_QUADS);

                        Gl.glColor4f(1f, 1f, 1f, 0.3f);
                        Gl.glVertex3f(0f, height, 0f);
                        Gl.glVertex3f(800f, height, 0f);
                        Gl.glVertex3f(800f, height + 32, 0f);
                        Gl.glVertex3f(0f, height + 32, 0f);

                        if (mTextEntry && mFlash)
                        {
                            Gl.glColor4f(1f, 1f, 1f, 1f);
                            Gl.glVertex3f(caretPos, height, 0f);
                            Gl.glVertex3f(caretPos + 10, height, 0f);
                            Gl.glVertex3f(caretPos + 10, height + 32, 0f);
                            Gl.glVertex3f(caretPos, height + 32, 0f);
                        }

                        Gl.glEnd();
                    }

                    mFont.PrintString(score.name, 250, height, Color.Red, true, 2f);
                    mFont.PrintString(score.score.ToString(), 550, height, Color.Red, true, 2f);
                }
                else
                {
                    mFont.PrintString("NOBODY... OF DOOM!", 250, height, Color.Red, true, 2f);
                    mFont.PrintString("0", 550, height, Color.Red, true, 2f);
                }

                mFont.PrintString((i + 1).ToString(), 200, height, Color.Red, true, 2f);
                // Rows start at y = 100 and are 50 pixels apart, so the tenth row is at y = 550.
                height += 50;
            }
        }
    }
}
