using System;
using System.Drawing;
using System.IO;
using Jalromex.Drawing;
using Xunit;

namespace Tests
{
    [Collection("Display")]
    public class FontTests
    {
        readonly Display mDisplay;

        public FontTests(Display display)
        {
            mDisplay = display;
        }

        [Fact]
        public void BitmapFontLaysOutLinesWordsAndCodes()
        {
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    // 'a' advances 5, 'b' 7; the space is missing, so it advances by the size, 8.
                    WorkDir.WriteBmp("font.bmp", 16, 8);
                    File.WriteAllText("font.fnt",
                        "<?xml version=\"1.0\"?><font>" +
                        "<info face=\"t\" size=\"8\" bold=\"0\" italic=\"0\" charset=\"\" unicode=\"0\" stretchH=\"100\" smooth=\"0\" aa=\"0\" padding=\"0,0,0,0\" spacing=\"0,0\"/>" +
                        "<common lineHeight=\"10\" base=\"8\" scaleW=\"16\" scaleH=\"8\" pages=\"1\" packed=\"0\"/>" +
                        "<pages><page id=\"0\" file=\"font.bmp\"/></pages><chars count=\"2\">" +
                        "<char id=\"97\" x=\"0\" y=\"0\" width=\"4\" height=\"8\" xoffset=\"0\" yoffset=\"0\" xadvance=\"5\" page=\"0\" chnl=\"0\"/>" +
                        "<char id=\"98\" x=\"4\" y=\"0\" width=\"6\" height=\"8\" xoffset=\"0\" yoffset=\"0\" xadvance=\"7\" page=\"0\" chnl=\"0\"/>" +
                        "</chars></font>");

                    BitmapFont font = new BitmapFont("font.fnt");

                    // Width of the last line and the height moved down by the newline.
                    Assert.Equal(new Point(12, 10), font.PrintString("ab\nba", 0, 0, Color.White));
                    // Colour codes take no room; the widest line counts.
                    Assert.Equal(12, font.GetStringWidthNoFormatting("{cff0000}b\nab"));
                    // In a 30 pixel box "ab " (20) leaves no room for another "ab" (12): three lines.
                    Assert.Equal(new Point(20, 20), font.PrintString("ab ab ab", new Rectangle(0, 0, 30, 100), new Point(0, 0), Color.White));
                    // A word's newlines move down a line each; the next word follows its tail "b".
                    Assert.Equal(new Point(35, 20), font.PrintString("a\n\nb ab", new Rectangle(0, 0, 100, 100), new Point(0, 0), Color.White));
                    Assert.Throws<Exception>(() => font.GetStringWidth("abc"));
                }
            });
        }
    }
}
