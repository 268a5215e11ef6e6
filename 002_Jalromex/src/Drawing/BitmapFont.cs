/*
 * Loads a bitmap font from an XML description and draws strings with it by copying glyph
 * rectangles out of page images through one Blitter per page. The constructor reads the info,
 * common, pages and chars elements in that order into the font's structs and into a glyph table
 * keyed by character code. PrintString walks the text and passes inline brace codes ({/} reset,
 * {jN} or {JN} jitter, {cRRGGBB} colour) to EvaluateFormattingCode, which changes the shared
 * mFormattingInfo. It batches glyph draws per page, flushing when the page changes and at the end.
 * The boxed PrintString overloads wrap words using GetStringWidthNoFormatting and print each word
 * through the single-line form.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;

using SdlDotNet.Core;
using SdlDotNet.Graphics;

namespace Jalromex.Drawing
{
    public class BitmapFont
    {
        internal struct FontInfo
        {
            public string mFace;
            public int mSize;
            public bool mBold;
            public bool mItalic;
            public string mCharset;
            public bool mUnicode;
            public int mStretchH;
            public bool mSmooth;
            public bool mAntiAliased;
            public Rectangle mPadding;
            public Point mSpacing;
        }
        /// <summary>
        /// Filled by ParseInfo. When drawing or measuring, only mSize is read: it is the advance
        /// used for a space the glyph table lacks.
        /// </summary>
        FontInfo mInfo;

        struct Common
        {
            public int mLineHeight;
            public int mBase;
            public int mScaleW;
            public int mScaleH;
            public int Pages;
            public int Packed;
        }
        /// <summary>
        /// Filled by ParseCommon. mLineHeight, scaled by zoom, is the step down for each newline
        /// and each wrapped line.
        /// </summary>
        Common mCommon;

        public int LineHeight
        {
            get { return mCommon.mLineHeight; }
        }

        // For each texture file to reference
        struct Page
        {
            public int mID;
            public string mFile;
            public Blitter mBlitter;
        }
        /// <summary>
        /// Glyphs find their page by list position, so a glyph's page number must equal that page's
        /// position in the file; mID is not used for lookup.
        /// </summary>
        List<Page> mPages = new List<Page>();

        // Font information for each character supported
        struct Char
        {
            public int mID;
            public int mX;
            public int mY;
            public int mWidth;
            public int mHeight;
            public int mXoffset;
            public int mYoffset;
            public int mXadvance;
            public int mPageIndex;
            public int mChnl;
        }

        /// <summary>
        /// Keyed by glyph id and looked up with a char's UTF-16 code, e.g. 'A' looks up 65.
        /// </summary>
        Dictionary<int, Char> mChars = new Dictionary<int,Char>();

        /// <summary>
        /// One instance shared by PrintString, Deformat and GetStringWidthNoFormatting; each
        /// formatting code they parse changes it.
        /// </summary>
        FormattingInfo mFormattingInfo = new FormattingInfo();

        public BitmapFont(string Filename)
        {
            // Directory part of Filename. Page images are looked up relative to it, and both the
            // XML and the images are loaded from under Program.DataPath.
            string path = System.IO.Path.GetDirectoryName(Filename);

            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the document are not fetched.
            doc.XmlResolver = null;
            doc.Load(Program.DataPath + Filename);

            // Declare XML node variables
            XmlDeclaration dec = (XmlDeclaration)doc.FirstChild;
            XmlNode FontNode = dec.NextSibling;
            XmlElement InfoElement = (XmlElement)FontNode.FirstChild;
            ParseInfo(InfoElement);

            XmlElement CommonElement = (XmlElement)InfoElement.NextSibling;
            ParseCommon(CommonElement);

            XmlNode PagesNode = CommonElement.NextSibling;
            ParsePages(path, PagesNode);

            XmlNode CharsNode = PagesNode.NextSibling;
            ParseChars(CharsNode);
        }

        /// <summary>
        /// Each child of chars becomes one glyph. Every listed attribute must be present and an
        /// integer, or int.Parse throws; a repeated id makes Dictionary.Add throw.
        /// </summary>
        private void ParseChars(XmlNode CharsNode)
        {
            XmlNodeList chars = CharsNode.ChildNodes;
            foreach(XmlNode charNode in chars)
            {
                Char c;
                XmlElement element = (XmlElement)charNode;
                c.mID = int.Parse(element.GetAttribute("id"));
                c.mX = int.Parse(element.GetAttribute("x"));
                c.mY = int.Parse(element.GetAttribute("y"));
                c.mWidth = int.Parse(element.GetAttribute("width"));
                c.mHeight = int.Parse(element.GetAttribute("height"));
                c.mXoffset = int.Parse(element.GetAttribute("xoffset"));
                c.mYoffset = int.Parse(element.GetAttribute("yoffset"));
                c.mXadvance = int.Parse(element.GetAttribute("xadvance"));
                c.mPageIndex = int.Parse(element.GetAttribute("page"));
                c.mChnl = int.Parse(element.GetAttribute("chnl"));

                mChars.Add(c.mID, c);
            }
        }

        private void ParsePages(string path, XmlNode PagesNode)
        {
            XmlNodeList pages = PagesNode.ChildNodes;
            foreach(XmlNode pageNode in pages)
            {
                Page p;
                XmlElement element = (XmlElement)pageNode;
                p.mFile = element.GetAttribute("file");
                p.mID = int.Parse(element.GetAttribute("id"));

                // One Blitter per page image, at Program.DataPath plus the page file combined with
                // the font's directory.
                p.mBlitter = new Blitter(
                    Program.DataPath + System.IO.Path.Combine(path, p.mFile),
                    256);

                mPages.Add(p);
            }
        }

        private void ParseCommon(XmlElement CommonElement)
        {
            mCommon.mLineHeight = int.Parse(CommonElement.GetAttribute("lineHeight"));
            mCommon.mBase = int.Parse(CommonElement.GetAttribute("base"));
            mCommon.mScaleW = int.Parse(CommonElement.GetAttribute("scaleW"));
            mCommon.mScaleH = int.Parse(CommonElement.GetAttribute("scaleH"));
            mCommon.Pages = int.Parse(CommonElement.GetAttribute("pages"));
            mCommon.Packed = int.Parse(CommonElement.GetAttribute("packed"));
        }

        /// <summary>
        /// Flags are stored as integers, and only the value 1 counts as true. Padding is four
        /// comma-separated integers and spacing is two.
        /// </summary>
        private void ParseInfo(XmlElement InfoElement)
        {
            mInfo.mFace = InfoElement.GetAttribute("face");
            mInfo.mSize = int.Parse(InfoElement.GetAttribute("size"));
            mInfo.mBold = int.Parse(InfoElement.GetAttribute("bold")) == 1;
            mInfo.mItalic = int.Parse(InfoElement.GetAttribute("italic")) == 1;
            mInfo.mCharset = InfoElement.GetAttribute("charset");
            mInfo.mUnicode = int.Parse(InfoElement.GetAttribute("unicode")) == 1;
            mInfo.mStretchH = int.Parse(InfoElement.GetAttribute("stretchH"));
            mInfo.mSmooth = int.Parse(InfoElement.GetAttribute("smooth")) == 1;
            mInfo.mAntiAliased = int.Parse(InfoElement.GetAttribute("aa")) == 1;

            string padding = InfoElement.GetAttribute("padding");

            string[] resultString = padding.Split(',');

            // The four padding values go into X, Y, Width and Height in file order, e.g. "1,2,3,4"
            // gives Rectangle(1, 2, 3, 4).
            mInfo.mPadding = new System.Drawing.Rectangle(int.Parse(resultString[0]), int.Parse(resultString[1]), int.Parse(resultString[2]), int.Parse(resultString[3]));

            string spacing = InfoElement.GetAttribute("spacing");

            resultString = spacing.Split(',');
            
            mInfo.mSpacing = new System.Drawing.Point(int.Parse(resultString[0]),int.Parse(resultString[1]));
        }

        /// <summary>
        /// Returns the text with formatting codes and newlines removed, keeping only characters
        /// found in the glyph table, so a space survives only if the font defines one. Because
        /// codes are parsed through EvaluateFormattingCode, this also changes mFormattingInfo and
        /// throws on a malformed code.
        /// </summary>
        public string Deformat(string text)
        {
            string deformatted = "";

            for (int iIndex = 0; iIndex < text.Length; iIndex++)
            {
                char character = text[iIndex];
                if (character == '{') // Formatting brace
                {
                    iIndex++;
                    // EvaluateFormattingCode returns the index of the closing brace, and the
                    // loop's increment steps past it. For "{cff0000}A", the code letter is at 1,
                    // the call returns 8 (the '}'), and the next character read is 'A' at 9.
                    iIndex = EvaluateFormattingCode(text, iIndex);
                }
                else if (character == '\n')
                {
                }
                else
                {
                    if (mChars.ContainsKey(character))
                    {
                        deformatted += character;
                    }
                }
            }

            return deformatted;
        }

        public Point PrintString(string text, int x, int y, Color color)
        {
            return PrintString(text, x, y, color, false, 1);
        }

        public Point PrintString(string text, int x, int y, Color color, float zoom)
        {
            return PrintString(text, x, y, color, false, zoom);
        }

        public Point PrintString(string text, int x, int y, Color color, bool dropShadow)
        {
            return PrintString(text, x, y, color, dropShadow, 1);
        }

        /// <summary>
        /// Returns the horizontal advance of the last line drawn and the total downward shift from
        /// newlines, e.g. "ab\ncd" gives the width of "cd" and LineHeight * zoom. Null or empty
        /// text returns (0,0) without drawing.
        /// </summary>
        public Point PrintString(string text, int x, int y, Color color, bool dropShadow, float zoom)
        {
            if (text == null || text == "") // Don't print a null string
            {
                return new Point(0, 0);
            }
            // Temporary variables
            int XOffset, YOffset;
            Rectangle destination = new Rectangle();

            // Save the origin
            int ox = x;
            int oy = y;

            // Set up command struct
            int PageID = -1; // -1 means a new Draw call should be started
            // Page of the previous glyph, used to detect when drawing moves to another page's
            // Blitter.
            int lastPageID = -1; // For knowing which batches to flush

            // Remember the horizontal position
            float XPos = x;

            // Formatting Info
            
            mFormattingInfo.Reset();
            // Every call starts with the caller's colour and no jitter, whatever earlier calls
            // left behind. A later {/} resets to opaque white, not to this colour.
            mFormattingInfo.SetColour(color);

            for (int iIndex = 0; iIndex < text.Length; iIndex++)
            {
                char character = text[iIndex];
                if (character == '{') // Formatting brace
                {
                    iIndex++;
                    iIndex = EvaluateFormattingCode(text, iIndex);
                }
                else if (character == '\n')
                {
                    // New line
                    XPos = ox;
                    // Line height is scaled and then truncated, e.g. 13 at zoom 1.5 moves down 19.
                    y += (int)(LineHeight * zoom);
                }
                else
                {
                    Char letter;

                    // The char widens to its int code for the lookup.
                    if (mChars.TryGetValue(character, out letter))
                    {
                        Rectangle source = new Rectangle(letter.mX, letter.mY, letter.mWidth, letter.mHeight);

                        XOffset = letter.mXoffset;
                        YOffset = letter.mYoffset;

                        // If we're jittering the characters, draw a different place each time
                        if (mFormattingInfo.GetJitterRange() > 0)
                        {
                            // Drawn once per axis for each glyph, each in the range from -range to
                            // range - 1.
                            XOffset += mFormattingInfo.GetJitter();
                            YOffset += mFormattingInfo.GetJitter();
                        }
                        
                        PageID = letter.mPageIndex;

                        // If the texture we'll be drawing from is different from last one, check to see if we should flush the last one
                        if (lastPageID != PageID) // Page is different from last
                        {
                            // Flushing the previous page's batch before using another page keeps
                            // glyphs reaching the screen in text order.
                            if (lastPageID != -1) // Last page is set, isn't the first thing to be drawn
                            {
                                mPages[lastPageID].mBlitter.Flush();
                            }
                        }
                        
                        // Drop shadow
                        if(dropShadow)
                        {
                            // The shadow sits one zoom step right of and below the glyph, in black
                            // with the caller's alpha, and is queued first so the glyph covers it.
                            // At zoom 2, XPos 10 and XOffset 1, the shadow goes at X 14 and the
                            // glyph at X 12.
                            destination.X = (int)(XPos + XOffset * zoom + zoom);
                            destination.Y = y + (int)(YOffset * zoom) + (int)zoom;
                            destination.Width = (int)(letter.mWidth * zoom);
                            destination.Height = (int)(letter.mHeight * zoom);

                            mPages[PageID].mBlitter.Draw(source, destination, System.Drawing.Color.FromArgb(color.A, System.Drawing.Color.Black), 1f, false, false, 0);
                        } 

                        // Alpha always comes from the caller's colour; RGB comes from the
                        // formatting state, which {c} codes change.
                        destination.X = (int)(XPos + XOffset * zoom);
                        destination.Y = y + (int)(YOffset * zoom);
                        destination.Width = (int)(letter.mWidth * zoom);
                        destination.Height = (int)(letter.mHeight * zoom);

                        // Add to batch!
                        mPages[PageID].mBlitter.Draw(source, destination, System.Drawing.Color.FromArgb(color.A, mFormattingInfo.GetColour()), 1f, false, false, 0);
                        // Update last page ID for next letter
                        lastPageID = PageID;

                        // XPos is a float, so fractional advances at non-integer zoom add up, and
                        // truncation happens only when a destination is placed.
                        XPos += letter.mXadvance * zoom;
                    }
                    else if (character == ' ')
                    {
                        // A space with no glyph advances by the font's size instead of a glyph
                        // advance.
                        XPos += mInfo.mSize * zoom;
                    }
                    else
                    {
                        // Any other character missing from the font ends the call with an
                        // exception.
                        throw new Exception("Character not found in font");
                    }
                }   
            }

            // Flush the last batch
            if (PageID != -1)
            {
                // PageID is still -1 only when no glyph was drawn, e.g. for text of spaces the
                // font lacks, and then there is nothing to flush.
                mPages[PageID].mBlitter.Flush();
            }

            return new Point((int)(XPos - ox), y - oy);
        }

        public Point PrintString(string text, Rectangle box, Point offset, Color color)
        {
            return PrintString(text, box, offset, color, false);
        }

        public Point PrintString(string text, Rectangle box, Point offset, Color color, bool dropShadow)
        {
            return PrintString(text, box, offset, color, dropShadow, 1);
        }

        public Point PrintString(string text, Rectangle box, Point offset, Color color, float zoom)
        {
            return PrintString(text, box, offset, color, false, zoom);
        }

        /// <summary>
        /// Splits the text at single spaces, wraps a word to a new line when its width would pass
        /// box.Right, stops once the line's top passes box.Bottom, and prints a space after each
        /// word. Returns the end position relative to the box's top-left plus offset.
        /// </summary>
        public Point PrintString(string text, Rectangle box, Point offset, Color color, bool dropShadow, float zoom)
        {
            string words = "";

            bool done = false;
            int i = 0;

            // The offset only sets where the first line starts; wrapped lines start at box.Left.
            int x = box.X + offset.X;
            int y = box.Y + offset.Y;

            while (!done)
            {
                words = "";

                if (i >= text.Length)
                {
                    done = true;
                }
                else
                {
                    // Collects characters up to the next space or the end of the text; two spaces
                    // in a row give an empty word.
                    while (text[i] != ' ')
                    {
                        words += text[i];
                        i++;
                        if (i >= text.Length)
                        {
                            done = true;
                            break;
                        }
                    }
                }

                // Measured with formatting codes skipped and as the widest line. A word wider than
                // the box still prints after wrapping and runs past the right edge.
                if (x + GetStringWidthNoFormatting(words, zoom) > box.Right)
                {
                    x = box.Left;
                    y += (int)(LineHeight * zoom);
                }

                // A line whose top is at or above box.Bottom is still drawn, even if its glyphs
                // reach below it.
                if (y > box.Bottom)
                {
                    break;
                }

                Point printSize = PrintString(words, x, y, color, dropShadow, zoom);
                x += printSize.X;

                // The word contained newlines; its tail ends on the last of them, so the next
                // word follows it there.
                if (printSize.Y > 0)
                {
                    y += printSize.Y;
                }

                if (i < text.Length)
                {
                    // Steps past the space that ended the word.
                    i++;
                }

                // The separating space is printed only while x is still left of the right edge.
                if (x < box.Right)
                {
                    printSize = PrintString(" ", x, y, color, dropShadow, zoom);
                    x += printSize.X;
                }
            }

            return new Point(x - box.X - offset.X, y - box.Y - offset.Y);
        }


        /// <summary>
        /// Measures each character as it stands: braces and '\n' are not interpreted, so they must
        /// be glyphs in the font, and any other missing character except space throws.
        /// </summary>
        public int GetStringWidth(string text)
        {
            return GetStringWidth(text, 1);
        }

        public int GetStringWidth(string text, float zoom)
        {
            float width = 0;

            foreach (char character in text)
            {
                Char letter;

                if (mChars.TryGetValue(character, out letter))
                {
                    width += letter.mXadvance * zoom;
                }
                else if (character == ' ')
                {
                    width += mInfo.mSize * zoom;
                }
                else
                {
                    // character not found
                    throw new Exception("Character not found in font");
                }
            }

            // The summed float width is truncated, e.g. 42.6 becomes 42.
            return (int)width;
        }

        public int GetStringWidthNoFormatting(string text)
        {
            return GetStringWidthNoFormatting(text, 1);
        }

        /// <summary>
        /// Returns the widest line, skipping formatting codes, which it parses and so applies to
        /// mFormattingInfo. Only characters in the glyph table add width, so a space the font lacks
        /// adds none here.
        /// </summary>
        public int GetStringWidthNoFormatting(string text, float zoom)
        {
            float maxWidth = 0;
            float width = 0;

            // A newline restarts the running width while maxWidth keeps the widest so far, e.g.
            // "abc\nd" with an advance of 10 each gives 30.
            for (int iIndex = 0; iIndex < text.Length; iIndex++)
            {
                char character = text[iIndex];
                if (character == '{') // Formatting brace
                {
                    iIndex++;
                    iIndex = EvaluateFormattingCode(text, iIndex);
                }
                else if (character == '\n')
                {
                    // New line
                    width = 0;
                }
                else
                {
                    if (mChars.ContainsKey(character))
                    {
                        Char letter;

                        if (mChars.TryGetValue(character, out letter))
                        {
                            width += letter.mXadvance * zoom;

                            if (maxWidth < width)
                            {
                                maxWidth = width;
                            }
                        }
                        else if (character == ' ')
                        {
                            width += mInfo.mSize * zoom;

                            if (maxWidth < width)
                            {
                                maxWidth = width;
                            }
                        }
                        else
                        {
                            // character not found
                            throw new Exception("Character not found in font");
                        }
                    }
                }
            }

            return (int)maxWidth;
        }

        #region Formatting

        /// <summary>
        /// Current colour and jitter for one pass over a string. Reset gives opaque white and a
        /// jitter range of 0.
        /// </summary>
        public class FormattingInfo
        {
            int mJitterAmount;
            bool mJitterMoving;
            System.Drawing.Color mColour;

            /// <summary>
            /// Replaced by SetJitter and SeedJitter, so GetJitter draws from whichever generator
            /// was set last.
            /// </summary>
            internal Random mRandom = new Random();

            public FormattingInfo()
            {
                Reset();
            }

            public void Reset()
            {
                ResetJitter();
                ResetColour();
            }

            internal void ResetColour()
            {
                mColour = Color.FromArgb(255, 255, 255, 255);
            }

            internal void SetColour(Color colour)
            {
                mColour = colour;
            }

            internal Color GetColour()
            {
                return mColour;
            }

            internal void ResetJitter()
            {
                mJitterAmount = 0;
                mJitterMoving = false;
            }

            internal int GetJitterRange()
            {
                return mJitterAmount;
            }

            internal bool IsJitterMoving()
            {
                return mJitterMoving;
            }

            internal void SetJitter(int jitterAmount, bool moving)
            {
                mJitterAmount = jitterAmount;
                mJitterMoving = moving;

                // An unseeded generator, so the offsets are not tied to the text and change from
                // draw to draw.
                mRandom = new Random();
            }

            internal void SeedJitter(int seed)
            {
                mRandom = new Random(seed);
            }

            internal int GetJitter()
            {
                // Random.Next(n) returns 0 to n - 1, so a range of 3 gives Next(6) minus 3, from
                // -3 to 2. PrintString calls this only when the range is above 0.
                return mRandom.Next(GetJitterRange() * 2) - GetJitterRange();
            }
        }

        /// <summary>
        /// inputIndex points at the code letter just after '{'. Returns the index of the closing
        /// brace so the caller's loop increment skips it. Throws if the string ends at the brace or
        /// the letter is unknown.
        /// </summary>
        private int EvaluateFormattingCode(string text, int inputIndex)
        {
            int Index = inputIndex;
            int jitterAmmount;

            if (Index >= text.Length)
            {
                throw new Exception("Badly formatted string");
            }
            char ch = text[Index];

            switch (ch)
            {
                case '/': // return to default
                    mFormattingInfo.Reset();
                    // For "{/}" this lands on the '}'.
                    Index++;
                    break;
                case 'J': // moving jitter
                case 'j': // static jitter
                    Index++;
                    Index = ReadInt(text, Index, out jitterAmmount);
                    bool jitterMoving = ch == 'J';
                    mFormattingInfo.SetJitter(jitterAmmount, jitterMoving);
                    if(!jitterMoving)
                    {
                        // Seeds from the text's hash minus the code letter, so the same text gets
                        // the same offsets each time it is drawn in a run, and static jitter keeps
                        // the letters still.
                        mFormattingInfo.SeedJitter(text.GetHashCode() - (int)ch);
                    }
                    break;
                case 'c': // colour change
                    Color colour;
                    Index++;
                    Index = ReadColour(text, Index, out colour);
                    mFormattingInfo.SetColour(colour);
                    break;
                default:
                    throw new Exception("Unknown formatting code");
            }

            return Index;
        }

        /// <summary>
        /// Parses everything up to the next '}' (or to the end if there is none) as a decimal
        /// integer, and returns that brace's index. For "{j3}" with inputIndex 2, it reads "3" and
        /// returns 3.
        /// </summary>
        private int ReadInt(string text, int inputIndex, out int jitterAmount)
        {
            string substring = text.Substring(inputIndex);

            string[] result = substring.Split(delimiter,2);

            jitterAmount = int.Parse(result[0]);

            // Advances past the digits, to the closing brace.
            return inputIndex + result[0].Length;
        }

        /// <summary>
        /// Expects six hex digits. Returning inputIndex + 6 lands on the '}' only when exactly six
        /// digits come before it. For "{cff8000}" this gives red 255, green 128 and blue 0, with
        /// alpha fixed at 255.
        /// </summary>
        private int ReadColour(string text, int inputIndex, out Color colour)
        {
            string substring = text.Substring(inputIndex);

            string[] result = substring.Split(delimiter,2);
            string hexadecimal = result[0];

            hexadecimal = hexadecimal.ToLower();

            int red = ConvertTo255(hexadecimal[0], hexadecimal[1]);
            int green = ConvertTo255(hexadecimal[2], hexadecimal[3]);
            int blue = ConvertTo255(hexadecimal[4], hexadecimal[5]);

            colour = Color.FromArgb(255, red, green, blue);

            return inputIndex + 6;
        }

        /// <summary>
        /// Two hex digits make one byte, e.g. ('8','0') gives 8 * 16 + 0 = 128.
        /// </summary>
        private int ConvertTo255(char sixteens, char ones)
        {
            return HexToDec(sixteens) * 16 + HexToDec(ones);
        }

        /// <summary>
        /// Accepts only lowercase a to f, which is why ReadColour lowercases first; any other
        /// character throws.
        /// </summary>
        private int HexToDec(char hexVal)
        {
            if (hexVal >= '0' && hexVal <= '9')
            {
                return hexVal - '0';
            }
            if (hexVal >= 'a' && hexVal <= 'f')
            {
                return hexVal - 'a' + 10;
            }
            throw new Exception("Bad characters int Hex number make it stop");
        }

        #endregion

        static string delimStr = "}";
        /// <summary>
        /// The only delimiter, "}". Split with a count of 2 leaves the text before the first brace
        /// in result[0].
        /// </summary>
        static char[] delimiter = delimStr.ToCharArray();
    }
}
