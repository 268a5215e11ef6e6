/*
 * Loads an Ogg background track by bare name from the BGM folder under the data path, and plays it
 * on request.
 */
using SdlDotNet.Audio;

namespace Jalromex.Sound
{
    /// <summary>
    /// Plays a background music track.
    /// </summary>
    class MusicSegment
    {
        Music mMusic;

        internal MusicSegment(string filename)
        {
            mMusic = new Music(Program.DataPath + "Resources/Audio/BGM/" + filename + ".ogg");
        }

        internal void Play()
        {
            mMusic.Play(1);
        }
    }
}
