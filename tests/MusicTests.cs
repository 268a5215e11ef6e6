using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Jalromex.Sound;
using SdlDotNet.Audio;
using SdlDotNet.Core;
using Xunit;

namespace Tests
{
    [Collection("Display")]
    public class MusicTests
    {
        readonly Display mDisplay;

        public MusicTests(Display display)
        {
            mDisplay = display;
        }

        static string SilenceFile([CallerFilePath] string source = "")
        {
            // A tenth of a second of silent Ogg Vorbis, kept beside this file.
            return Path.Combine(Path.GetDirectoryName(source), "silence.ogg");
        }

        /// <summary>
        /// Pumps events until the condition holds or the time runs out.
        /// </summary>
        static bool PollUntil(Func<bool> condition, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
                Events.Poll();
            return condition();
        }

        [Fact]
        public void SequencerStartsASegmentAfterThePauseAndTheNextAfterMusicFinished()
        {
            string silence = SilenceFile();
            mDisplay.Run(() =>
            {
                using (new WorkDir())
                {
                    Directory.CreateDirectory("Resources/Audio/BGM");
                    File.Copy(silence, "Resources/Audio/BGM/quiet.ogg");
                    int finished = 0;
                    EventHandler<MusicFinishedEventArgs> count = (sender, e) => finished++;
                    Events.MusicFinished += count;
                    try
                    {
                        MusicSequencer music = new MusicSequencer();
                        music.AddSegment("quiet");

                        // The first pause is 2 s.
                        music.Update(2.5f);
                        music.Update(0f);
                        // The next pause (3 to 7 s) runs out before the segment's end is known.
                        music.Update(7.5f);
                        music.Update(0f);
                        Assert.True(PollUntil(() => finished == 1, 5000));

                        music.Update(0f);
                        Assert.True(PollUntil(() => finished == 2, 5000));
                    }
                    finally
                    {
                        Events.MusicFinished -= count;
                    }
                }
            });
        }
    }
}
