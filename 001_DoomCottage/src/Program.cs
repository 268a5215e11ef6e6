using System;
using Jalromex.Input;

namespace DoomCottage
{
    /// <summary>
    /// The game's start: opens the window, runs the one loop and drives the screen flow
    /// title, loading screen, cut scene, game, high scores, and back to the title.
    /// </summary>
    class Program : Jalromex.Program
    {
        public static Program Instance;
        public static DoomCottageSoundSystem Sound;
        public static Random Rand = new Random();

        public KeyboardStateRecorder Keyboard = new KeyboardStateRecorder();
        public MouseStateRecorder Mouse = new MouseStateRecorder();
        public DoomCottageGame Game;
        // false while a level loads (doors open in their constructor), true in play
        public bool InGame;

        [STAThread]
        static void Main(string[] args)
        {
        }
    }
}
