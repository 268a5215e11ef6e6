using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using DoomCottage;
using Jalromex.Animationery;
using Jalromex.Debugging;
using Jalromex.Editors;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The animation editor driven as a user does: X events sent to the window with xdotool,
    /// pumped by SDL, then one Update and Draw of the editor, on a temporary copy of the game's data.
    /// </summary>
    [Collection("Display")]
    public class AnimationEditorTests
    {

        readonly Display mDisplay;
        AnimationEditor mEditor;

        public AnimationEditorTests(Display display)
        {
            mDisplay = display;
        }

        Animation Anim { get { return (Animation)Field("mAnimation"); } }

        object Field(string name)
        {
            return typeof(AnimationEditor).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mEditor);
        }

        int[] Durations()
        {
            return Enumerable.Range(0, Anim.GetNumFrames()).Select(i => Anim.GetFrame(i).duration).ToArray();
        }

        // The editor's data and the given animation and textures, copied from the game into the work folder.
        void Start(string animation, params string[] textures)
        {
            string[] files = { "resources/fonts/debugfont.fnt", "resources/fonts/debugfont.png", "resources/xml/editors/animationeditorbuttontooltips.xml",
                               "resources/bitmaps/ui/animeditorbuttons.png", "resources/bitmaps/ui/raisedbox.png", "resources/bitmaps/ui/lineborder.png",
                               "resources/bitmaps/ui/raisedboxbar.png", "resources/animations/" + animation + ".xml" };
            foreach (string file in files.Concat(textures.Select(t => "resources/bitmaps/anims/" + t + ".png")))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.Copy(Path.Combine(WorkDir.Game, file), file);
            }
            mEditor = new AnimationEditor();
            mEditor.LoadResources();
            Tick();
        }

        void Tick()
        {
            Events.Poll();
            mEditor.Update();
            mEditor.Draw();
            VectorRenderer.Render();
            Video.GLSwapBuffers();
        }

        // Sends the X event, waits until SDL has it, then lets the editor see it.
        void Send(string xdotool, Func<bool> arrived)
        {
            Input.Send(xdotool, arrived);
            Tick();
        }

        void Move(int x, int y)
        {
            Send(string.Format("mousemove {0} {1}", x, y), () => Mouse.MousePosition == new Point(x, y));
        }

        void Drag(int x, int y, int x2, int y2)
        {
            Move(x, y);
            Send("mousedown 1", () => Mouse.IsButtonPressed(MouseButton.PrimaryButton));
            Move(x2, y2);
            Send("mouseup 1", () => !Mouse.IsButtonPressed(MouseButton.PrimaryButton));
        }

        void Click(int x, int y)
        {
            Drag(x, y, x, y);
        }

        // Buttons are 32 pixels wide along the top.
        void Button(AnimationEditor.ButtonID button)
        {
            Click((int)button * 32 + 16, 16);
        }

        // The file list at (220, 220) has a 20 pixel header and rows 16 apart: "..\", then the folders
        // and files in the order the system reads them.
        void ClickEntry(string folder, string name)
        {
            string[] entries = Directory.GetDirectories(folder).Concat(Directory.GetFiles(folder)).Select(Path.GetFileName).ToArray();
            Click(230, 247 + 16 * (1 + Array.IndexOf(entries, name)));
        }

        void Press(Key key, string name)
        {
            Send("keydown " + name, () => new KeyboardState(true)[key]);
            Send("keyup " + name, () => !new KeyboardState(true)[key]);
        }

        [Fact]
        public void LoadsAGameAnimationThroughTheFileListAndThenATexture()
        {
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    Start("player-idle-d", "player-idle-d", "hud1");

                    Button(AnimationEditor.ButtonID.LoadAnim);
                    ClickEntry("resources/animations", "player-idle-d.xml");
                    Animation shipped = new Animation();
                    shipped.Load("resources/animations/player-idle-d");
                    Assert.Equal(shipped.GetNumFrames(), Anim.GetNumFrames());
                    Assert.Equal(shipped.GetFrame(1).frame, Anim.GetFrame(1).frame);
                    Assert.Equal("resources/bitmaps/anims/player-idle-d.png", Anim.GetTextureName());

                    Button(AnimationEditor.ButtonID.LoadTexture);
                    ClickEntry("resources/bitmaps", "anims");
                    ClickEntry("resources/bitmaps/anims", "hud1.png");
                    Assert.Equal("resources/bitmaps/anims/hud1.png", Anim.GetTextureName());
                    Assert.Null(Field("mFileList"));
                }
            });
        }

        [Fact]
        public void EditsTheFramesSourceRectangleHandleUtilityBoxMovementAndDuration()
        {
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    Start("heart", "heart");
                    Button(AnimationEditor.ButtonID.LoadAnim);
                    ClickEntry("resources/animations", "heart.xml");

                    // zoom 1: the 32x32 texture is centred on (400, 300), and so is the handle's origin
                    Button(AnimationEditor.ButtonID.CreateUVBox);
                    Drag(386, 285, 396, 297);
                    Button(AnimationEditor.ButtonID.CreateUVBox);

                    Button(AnimationEditor.ButtonID.CreateHandle);
                    Drag(500, 400, 505, 397);
                    Button(AnimationEditor.ButtonID.CreateHandle);

                    Button(AnimationEditor.ButtonID.CreateUtilityBox);
                    Click(232, 48);
                    Drag(410, 290, 430, 320);
                    Click(176, 48); // picks box 0, and leaves it empty
                    Button(AnimationEditor.ButtonID.CreateUtilityBox);

                    Button(AnimationEditor.ButtonID.CreateMovement);
                    Drag(400, 300, 420, 310);
                    Button(AnimationEditor.ButtonID.CreateMovement);

                    Button(AnimationEditor.ButtonID.SetDuration);
                    Press(Key.One, "1");
                    Press(Key.Two, "2");
                    Press(Key.Return, "Return");

                    Frame frame = Anim.GetCurrentFrame();
                    Assert.Equal(new Rectangle(2, 1, 10, 12), frame.frame);
                    Assert.Equal(new Point(-11, 13), frame.handle);
                    Assert.Equal(new Rectangle(), frame.rects[0]);
                    Assert.Equal(new Rectangle(10, -10, 20, 30), frame.rects[2]);
                    Assert.Equal(new Rectangle(0, 0, 20, 10), frame.movement);
                    Assert.Equal(12, frame.duration);
                    Assert.Equal(AnimationEditor.ButtonID.Select, Field("mEditMode"));
                }
            });
        }

        [Fact]
        public void AddsDeletesCopiesAndMovesFrames()
        {
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    Start("heart", "heart");
                    Anim.Playback = Animation.PlaybackType.Paused;
                    Anim.GetFrame(0).duration = 10;
                    Anim.AddFrame(new Frame { duration = 20 });
                    Anim.AddFrame(new Frame { duration = 30 });
                    Anim.CurrentFrame = 0;

                    Button(AnimationEditor.ButtonID.MoveUp);
                    Assert.Equal(new[] { 20, 10, 30 }, Durations());
                    Assert.Equal(1, Anim.CurrentFrame);
                    Button(AnimationEditor.ButtonID.MoveDown);
                    Assert.Equal(new[] { 10, 20, 30 }, Durations());
                    Assert.Equal(0, Anim.CurrentFrame);
                    Button(AnimationEditor.ButtonID.CopyToNext);
                    Assert.Equal(new[] { 10, 10, 20, 30 }, Durations());
                    Assert.Equal(1, Anim.CurrentFrame);
                    Button(AnimationEditor.ButtonID.CopyToEnd);
                    Assert.Equal(new[] { 10, 10, 20, 30, 10 }, Durations());
                    Assert.Equal(4, Anim.CurrentFrame);
                    Button(AnimationEditor.ButtonID.DeleteThisFrame);
                    Assert.Equal(new[] { 10, 10, 20, 30 }, Durations());
                    Assert.Equal(3, Anim.CurrentFrame);
                    Button(AnimationEditor.ButtonID.AddFrame);
                    Assert.Equal(new[] { 10, 10, 20, 30, 66 }, Durations());
                    Assert.Equal(4, Anim.CurrentFrame);

                    // released off the button: nothing happens
                    Move((int)AnimationEditor.ButtonID.AddFrame * 32 + 16, 16);
                    Send("mousedown 1", () => Mouse.IsButtonPressed(MouseButton.PrimaryButton));
                    Move(400, 300);
                    Send("mouseup 1", () => !Mouse.IsButtonPressed(MouseButton.PrimaryButton));
                    Assert.Equal(5, Anim.GetNumFrames());
                }
            });
        }

        [Fact]
        public void PlaysStopsLoopsStepsAndZooms()
        {
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    // each tick plays 15 ms: one frame a tick
                    Start("heart", "heart");
                    Anim.GetFrame(0).duration = 15;
                    Anim.AddFrame(new Frame { duration = 15 });
                    Anim.AddFrame(new Frame { duration = 15 });
                    Anim.SetLooping(false);

                    Button(AnimationEditor.ButtonID.Play);
                    Assert.Equal(Animation.PlaybackType.Paused, Anim.Playback);
                    Anim.CurrentFrame = 0;
                    Press(Key.One, "1");
                    Assert.Equal(2, Anim.CurrentFrame);
                    Press(Key.Two, "2");
                    Press(Key.Two, "2");
                    Assert.Equal(1, Anim.CurrentFrame);

                    Press(Key.Four, "4");
                    Assert.Equal(Animation.PlaybackType.Forwards, Anim.Playback);
                    Tick(); Tick(); Tick();
                    Assert.True(Anim.IsFinished());
                    Assert.Equal(2, Anim.CurrentFrame);

                    Button(AnimationEditor.ButtonID.Loop);
                    Assert.True(Anim.IsLooping());
                    int before = Anim.CurrentFrame;
                    Tick();
                    Assert.Equal((before + 1) % 3, Anim.CurrentFrame);

                    Press(Key.E, "e");
                    Press(Key.E, "e");
                    Assert.Equal(3, Field("mZoom"));
                    Press(Key.W, "w");
                    Press(Key.W, "w");
                    Press(Key.W, "w");
                    Assert.Equal(1, Field("mZoom"));
                }
            });
        }

        [Fact]
        public void SavesUnderATypedNameThatTheGameLoads()
        {
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    Start("heart", "heart");
                    Anim.LoadTexture("resources/bitmaps/anims/heart.png");
                    Anim.GetFrame(0).duration = 77;
                    Anim.GetFrame(0).handle = new Point(-3, 4);
                    Anim.AddFrame(new Frame { frame = new Rectangle(1, 2, 3, 4) });

                    Button(AnimationEditor.ButtonID.SaveAnim);
                    foreach (char c in "typed")
                        Press((Key)c, c.ToString());
                    Press(Key.Return, "Return");
                    Assert.True(File.Exists("resources/animations/typed.xml"));

                    Animation loaded = AnimationResourceHandler.GetAnimation("resources/animations/typed");
                    Assert.Equal(2, loaded.GetNumFrames());
                    Assert.Equal(77, loaded.GetFrame(0).duration);
                    Assert.Equal(new Point(-3, 4), loaded.GetFrame(0).handle);
                    Assert.Equal(new Rectangle(1, 2, 3, 4), loaded.GetFrame(1).frame);
                    Assert.Equal("resources/bitmaps/anims/heart.png", loaded.GetTextureName());
                }
            });
        }
    }
}
