/*
 * Plays randomly chosen music segments with gaps between them. Update counts down a delay, and
 * once it has run out and nothing is playing, it picks a segment with equal odds, plays it and
 * sets a new delay. The library's music-finished event clears the current segment, which lets the
 * next pick happen.
 */
using System;
using System.Collections.Generic;
using Jalromex.AI;
using SdlDotNet.Core;

namespace Jalromex.Sound
{
    public class MusicSequencer
    {
        private Dictionary<string, MusicSegment> mSegments = new Dictionary<string,MusicSegment>();

        /// <summary>
        /// Seconds before the first segment can start.
        /// </summary>
        float mTimeUntilNext = 2.0f;

        MusicSegment mCurrentSegment;
        MusicSegment mLastSegment;

        public MusicSequencer()
        {
            SdlDotNet.Audio.MusicPlayer.EnableMusicFinishedCallback();
            
            Events.MusicFinished +=
                new EventHandler<SdlDotNet.Audio.MusicFinishedEventArgs>(OnMusicFinished);
        }

        public void AddSegment(string filename)
        {
            mSegments.Add(filename, new MusicSegment(filename));
        }

        public void Update(float timeInterval)
        {
            // The new delay is counted down while the segment plays, so the next segment starts on
            // the first Update after both the delay has passed and the music has finished.
            if (mTimeUntilNext <= 0)
            {
                if (mCurrentSegment == null)
                {
                    SelectSegment(out mCurrentSegment);
                    mTimeUntilNext = Utils.RandomInRange(3f, 7f);
                    mCurrentSegment.Play();
                }
            }
            else
            {
                mTimeUntilNext -= timeInterval;
            }
        }

        private void SelectSegment(out MusicSegment segment)
        {
            RouletteWheel wheel = new RouletteWheel();

            float weight;
            foreach (KeyValuePair<string,MusicSegment> kvp in mSegments)
            {
                // Every segment gets weight 1, so each has the same chance, including the one just
                // played.
                weight = 1.0f;
                wheel.AddSlice(kvp.Key, weight);
            }

            string sliceID = wheel.Spin();

            mSegments.TryGetValue(sliceID, out segment);
        }

        private void OnMusicFinished(object sender, SdlDotNet.Audio.MusicFinishedEventArgs e)
        {
            mLastSegment = mCurrentSegment;
            mCurrentSegment = null;
        }
    }
}
