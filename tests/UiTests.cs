using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Jalromex.Drawing;
using Jalromex.UI;
using Jalromex.UI.Legacy;
using SdlDotNet.Input;
using Xunit;
using FileDialog = Jalromex.UI.Legacy.FileDialog;

namespace Tests
{
    /// <summary>
    /// The engine's widgets called directly; the legacy file list reads the mouse itself, so it gets
    /// real X input.
    /// </summary>
    [Collection("Display")]
    public class UiTests
    {
        readonly Display mDisplay;

        public UiTests(Display display)
        {
            mDisplay = display;
        }

        // The animation editor's font and a plain box image, in the work folder.
        static BitmapFont Start()
        {
            foreach (string file in new[] { "debugfont.fnt", "debugfont.png" })
                File.Copy(Path.Combine(WorkDir.Game, "resources/fonts", file), file);
            WorkDir.WriteBmp("box.bmp", 16, 16);
            return new BitmapFont("debugfont.fnt");
        }

        // A list at (100, 100) has a 20 pixel header and rows 16 apart, from x 104.
        static void Click(FileList list, int x, int y)
        {
            Input.Send(string.Format("mousemove {0} {1}", x, y), () => Mouse.MousePosition == new Point(x, y));
            Input.ButtonDown();
            list.Update();
            Input.ButtonUp();
            list.Update();
        }

        static void ClickRow(FileList list, int row)
        {
            Click(list, 106, 127 + 16 * row);
        }

        [Fact]
        public void FileListOpensFoldersScrollsAndChoosesWholeFileNames()
        {
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    BitmapFont font = Start();
                    GraphicBox box = new GraphicBox("box.bmp", 2);
                    string name = "a_file_name_too_wide_for_the_list.xml";
                    Directory.CreateDirectory("data/gone");
                    File.WriteAllText("data/" + name, "");
                    FileDialog list = new FileDialog("data", "*", box, font, new Rectangle(100, 100, 100, 100), "box.bmp");

                    // Rows: "..\", "/gone", the file. A folder removed since the listing leaves the list as it was.
                    Directory.Delete("data/gone");
                    ClickRow(list, 1);
                    ClickRow(list, 2);
                    Assert.Equal("data/" + name, list.Result);
                    object entry = typeof(FileDialog).GetField("mTextEntryDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
                    Assert.Equal(name, ((TextEntryDialog)entry).Result);

                    // Up to the data root and back in.
                    ClickRow(list, 0);
                    ClickRow(list, 0);
                    ClickRow(list, 1);
                    Assert.Equal("./data/" + name, list.Result);

                    // Seven rows of which four show; the bar's down button scrolls one row on, and the
                    // folder opened there lists from its top.
                    for (int i = 0; i < 6; i++)
                        File.WriteAllText(Directory.CreateDirectory("many/d" + i).FullName + "/f.xml", "");
                    list = new FileDialog("many", "*", box, font, new Rectangle(100, 100, 100, 100), "box.bmp");
                    Click(list, 190, 192);
                    ClickRow(list, 0);
                    ClickRow(list, 1);
                    Assert.Equal("many/" + Path.GetFileName(Directory.GetDirectories("many")[0]) + "/f.xml", list.Result);
                }
            });
        }

        [Fact]
        public void WindowsDrawAndPlaceTheirChildren()
        {
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    UI ui = new UI(new Rectangle(0, 0, 800, 600), Start());

                    // Without a window image a window is drawn without a border.
                    new Window(ui, new Rectangle(10, 10, 100, 100), new WindowInitData()).Draw(Point.Empty, Color.White);

                    // A child is placed from where its container has just moved.
                    WidgetContainer parent = new WidgetContainer(ui, new Rectangle(5, 5, 50, 50), new WidgetInitData());
                    WidgetContainer child = new WidgetContainer(ui, new Rectangle(10, 10, 20, 20), new WidgetInitData());
                    parent.AddWidget(child);
                    parent.UpdateWorldPos(new Point(100, 100));
                    Assert.Equal(new Point(115, 115), child.WorldPosition);

                    // The selected last tab removed, then drawn before the next Update.
                    ui.SetBaseWindowImage(new GraphicBox("box.bmp", 2));
                    TabWindow tabs = new TabWindow(ui, new Rectangle(0, 0, 200, 200), new WindowInitData());
                    TabPane pane = new TabPane(ui, new Rectangle(2, 20, 196, 170), new TabPaneInitData { Title = "b" });
                    tabs.AddTab(new TabPane(ui, new Rectangle(2, 20, 196, 170), new TabPaneInitData { Title = "a" }));
                    tabs.AddTab(pane, true);
                    tabs.RemoveTab(pane);
                    tabs.Draw(Point.Empty, Color.White);
                }
            });
        }
    }
}
