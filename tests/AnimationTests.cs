using System.Drawing;
using Jalromex.Animationery;
using Xunit;

namespace Tests
{
    public class AnimationTests
    {
        static Animation MakeAnimation(params int[] durations)
        {
            Animation a = new Animation();
            for (int i = 0; i < durations.Length; i++)
            {
                Frame f = new Frame();
                f.frame = new Rectangle(i, i + 1, i + 2, i + 3);
                f.handle = new Point(-i, i + 4);
                f.duration = durations[i];
                f.movement = new Rectangle(i + 5, i + 6, i + 7, i + 8);
                f.rects[3] = new Rectangle(i + 9, i + 10, i + 11, i + 12);
                a.AddFrame(f);
            }
            a.Reset();
            return a;
        }

        [Fact]
        public void SavedAnimationLoadsBackWithTextureLoopAndFrames()
        {
            using (new WorkDir())
            {
                WorkDir.WriteBmp("Tex.bmp", 4, 4);
                Animation saved = MakeAnimation(40, 70);
                saved.LoadTexture("Tex.bmp");
                saved.SetLooping(true);
                saved.Save("anim");

                Animation loaded = new Animation();
                loaded.Load("anim");

                Assert.Equal("Tex.bmp", loaded.GetTextureName());
                Assert.True(loaded.IsLooping());
                Assert.Equal(2, loaded.GetNumFrames());
                for (int i = 0; i < 2; i++)
                {
                    Frame a = saved.GetFrame(i), b = loaded.GetFrame(i);
                    Assert.Equal(a.frame, b.frame);
                    Assert.Equal(a.handle, b.handle);
                    Assert.Equal(a.duration, b.duration);
                    Assert.Equal(a.movement, b.movement);
                    Assert.Equal(a.rects, b.rects);
                }
            }
        }

        [Fact]
        public void UpdateStepsByDurationsAndStopsOnTheLastFrame()
        {
            Animation a = MakeAnimation(100, 50);

            // the first update after Reset shows frame 0 fresh
            a.Update(0);
            Assert.True(a.FreshFrame);
            a.Update(99);
            Assert.Equal(0, a.CurrentFrame);
            Assert.False(a.FreshFrame);
            a.Update(1);
            Assert.Equal(1, a.CurrentFrame);
            Assert.True(a.FreshFrame);
            a.Update(49);
            Assert.False(a.IsFinished());

            a.Update(1);
            Assert.True(a.IsFinished());
            a.Update(1000);
            Assert.Equal(1, a.CurrentFrame);
            Assert.False(a.FreshFrame);
        }

        [Fact]
        public void LoopingAnimationWrapsToTheFirstFrame()
        {
            Animation a = MakeAnimation(100, 50);
            a.SetLooping(true);

            a.Update(160);

            Assert.Equal(0, a.CurrentFrame);
            Assert.True(a.FreshFrame);
            Assert.False(a.IsFinished());
        }

        [Fact]
        public void InsertAndDeleteKeepTheCurrentFrameAsTheEditorMovesFrames()
        {
            Animation a = MakeAnimation(10, 10, 10);
            Frame last = a.GetFrame(2);

            // "move up": a copy goes after the next frame and becomes current, then the original goes
            Frame copy = new Frame();
            a.InsertFrameBefore(a.CurrentFrame + 2, copy);
            Assert.Same(copy, a.GetCurrentFrame());
            a.DeleteFrame(0);
            Assert.Equal(1, a.CurrentFrame);
            Assert.Same(copy, a.GetCurrentFrame());

            // "move up" of the last frame inserts at the end
            Frame end = new Frame();
            a.InsertFrameBefore(a.GetNumFrames() + 1, end);
            Assert.Same(end, a.GetFrame(3));
            Assert.Equal(3, a.CurrentFrame);

            // deleting the current last frame moves to the new last one
            a.DeleteFrame(3);
            Assert.Same(last, a.GetCurrentFrame());
        }
    }
}
