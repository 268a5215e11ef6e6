// Part of the stand-in for SdlDotNet (served by no registry): sounds, channels and music, done through Tao.Sdl (SDL_mixer).
using System;
using System.Collections.Generic;
using Tao.Sdl;

namespace SdlDotNet.Audio
{
    public class Sound
    {
        internal IntPtr mChunk;

        public Sound(string file)
        {
            Mixer.Open();
            mChunk = SdlMixer.Mix_LoadWAV(file);
            if (mChunk == IntPtr.Zero)
                throw new System.IO.IOException("Cannot load sound " + file + ": " + Sdl.SDL_GetError());
        }
    }

    public class SoundDictionary : Dictionary<string, Sound>
    {
    }

    public static class Mixer
    {
        private static bool sOpen;

        // The audio device is opened on first use.
        internal static void Open()
        {
            if (sOpen)
                return;
            Sdl.SDL_InitSubSystem(Sdl.SDL_INIT_AUDIO);
            if (SdlMixer.Mix_OpenAudio(SdlMixer.MIX_DEFAULT_FREQUENCY, (short)SdlMixer.MIX_DEFAULT_FORMAT, 2, 1024) != 0)
                throw new InvalidOperationException("Cannot open audio: " + Sdl.SDL_GetError());
            sOpen = true;
        }

        public static int ChannelsAllocated
        {
            set
            {
                Open();
                SdlMixer.Mix_AllocateChannels(value);
            }
        }

        public static Channel CreateChannel(int index)
        {
            Open();
            return new Channel(index);
        }
    }

    public class Channel
    {
        private int mIndex;
        private Sound mSound;

        internal Channel(int index)
        {
            mIndex = index;
        }

        // The last sound played on this channel.
        public Sound Sound { get { return mSound; } }

        public void FadeIn(Sound sound, int milliseconds, int loops)
        {
            mSound = sound;
            SdlMixer.Mix_FadeInChannel(mIndex, sound.mChunk, loops, milliseconds);
        }

        public void Fadeout(int milliseconds)
        {
            SdlMixer.Mix_FadeOutChannel(mIndex, milliseconds);
        }

        public void Play(Sound sound)
        {
            Play(sound, false);
        }

        public void Play(Sound sound, bool loop)
        {
            mSound = sound;
            SdlMixer.Mix_PlayChannel(mIndex, sound.mChunk, loop ? -1 : 0);
        }

        public void Pause() { SdlMixer.Mix_Pause(mIndex); }
        public void Resume() { SdlMixer.Mix_Resume(mIndex); }
        public void Stop() { SdlMixer.Mix_HaltChannel(mIndex); }
        public bool IsPlaying() { return SdlMixer.Mix_Playing(mIndex) != 0; }

        public void SetPanning(int left, int right)
        {
            SdlMixer.Mix_SetPanning(mIndex, (byte)left, (byte)right);
        }

        // 0..255, as SDL_mixer's 0..128.
        public int Volume
        {
            set { SdlMixer.Mix_Volume(mIndex, value * SdlMixer.MIX_MAX_VOLUME / 255); }
        }
    }

    public class Music
    {
        private IntPtr mMusic;

        public Music(string file)
        {
            Mixer.Open();
            mMusic = SdlMixer.Mix_LoadMUS(file);
            if (mMusic == IntPtr.Zero)
                throw new System.IO.IOException("Cannot load music " + file + ": " + Sdl.SDL_GetError());
        }

        public void Play(int times)
        {
            SdlMixer.Mix_PlayMusic(mMusic, times);
        }
    }

    public static class MusicPlayer
    {
        // Set on SDL_mixer's audio thread; Events.Poll raises MusicFinished on the main thread.
        internal static volatile bool sFinished;
        // Kept here so the collector does not free the delegate that SDL_mixer calls.
        private static SdlMixer.MusicFinishedDelegate sCallback;

        public static void EnableMusicFinishedCallback()
        {
            Mixer.Open();
            sCallback = OnMusicFinished;
            SdlMixer.Mix_HookMusicFinished(sCallback);
        }

        private static void OnMusicFinished()
        {
            sFinished = true;
        }
    }

    public class MusicFinishedEventArgs : EventArgs
    {
    }
}
