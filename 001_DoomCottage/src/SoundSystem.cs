/*
 * Owns a fixed bank of 500 mixer channels and every sound file in the audio folder, and plays
 * named sounds on channels the caller chooses. Callers pick the channel index themselves and can
 * use ChannelFree to find an idle one. Every play path routes its volume through SetChannelVolume,
 * so the master Volume applies.
 */
using System;
using SdlDotNet.Audio;
using SdlDotNet.Core;
using Jalromex;
using System.IO;

namespace DoomCottage
{
    public class SoundSystem
    {
        protected const int mNumChannels = 500;
        protected float mVolume = 0.7f;
        public float Volume
        {
            get { return mVolume; }
            // Clamps the master volume to 0 to 1; it only affects a channel when that channel's
            // volume is next set through SetChannelVolume.
            set
            {
                mVolume = value;
                if (mVolume < 0.0f) mVolume = 0.0f;
                if (mVolume > 1.0f) mVolume = 1.0f;
            }
        }
        protected Channel[] mChannels = new Channel[mNumChannels];
        protected SoundDictionary mSounds = new SoundDictionary();

        public SoundSystem()
        {
            Mixer.ChannelsAllocated = mNumChannels;
            for (int i = 0; i < mNumChannels; ++i)
            {
                mChannels[i] = Mixer.CreateChannel(i);
            }

            string fullPath = Jalromex.Program.DataPath + "resources/audio/";
            int basePathLen = fullPath.Length;
            string[] allFiles = Directory.GetFiles(fullPath);

            // Keys are the file name without folder or extension, so 'resources/audio/groan.ogg'
            // is stored as 'groan'.
            foreach (string fullFilename in allFiles)
            {
                // strip path and extension
                string file = fullFilename.Substring(basePathLen);
                file = file.Substring(0, file.LastIndexOf('.'));

                mSounds.Add(file, new Sound(fullFilename));

            }
        }
        public void FadeSoundIn(string name, int channel, int ms, int loops)
        {
            mChannels[channel].FadeIn(mSounds[name], ms, loops);
            SetChannelVolume(channel, 255);
        }


        public void PlaySound(string name, int channel)
        {
            mChannels[channel].Play(mSounds[name]);
            SetChannelVolume(channel, 255);
        }

        public void PlaySound(string name, int channel, int volume)
        {
            // Plays at full volume first, then the requested volume overrides it.
            PlaySound(name, channel);
            SetChannelVolume(channel, volume);
        }

        public void PlaySound(string name, int channel, int volume, int leftVol, int rightVol)
        {
            PlaySound(name, channel);
            SetChannelVolume(channel, volume);
            mChannels[channel].SetPanning(leftVol, rightVol);
        }

        /// <summary>
        /// Channel volume is clamped to 0 to 255 and scaled by the master volume: 255 at the
        /// default 0.7 gives 178.
        /// </summary>
        public void SetChannelVolume(int channel, int volume)
        {
            if (volume < 0) volume = 0;
            if (volume > 255) volume = 255;
            mChannels[channel].Volume = (int)(volume * Volume);
        }

        public void KillChannel(int channel)
        {
            mChannels[channel].Stop();
        }

        public bool ChannelFree(int channel)
        {
            return (!mChannels[channel].IsPlaying()) || (mChannels[channel].Sound == null);
        }
    }
}
