using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using DoomCottage;
using Tao.Sdl;
using Xunit;

// The tests share the process's current directory (WorkDir), the one window and static state
// such as RouletteWheel's Random, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    [CollectionDefinition("Display")]
    public class DisplayCollection : ICollectionFixture<Display> { }

    /// <summary>
    /// One SDL OpenGL window of 800x600 per test process, opened as the program opens it, for tests in the "Display" collection
    /// (DISPLAY and SDL_AUDIODRIVER come from the environment). A GL context is current only on
    /// the thread that made it, so Run does the work on the window's own thread.
    /// </summary>
    public class Display : IDisposable
    {
        readonly BlockingCollection<Action> mWork = new BlockingCollection<Action>();

        public Display()
        {
            Thread thread = new Thread(() => { foreach (Action work in mWork.GetConsumingEnumerable()) work(); });
            thread.IsBackground = true;
            thread.Start();
            Run(() =>
            {
                if (Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO) != 0)
                    throw new InvalidOperationException(Sdl.SDL_GetError());
                DoomCottage.Program.OpenWindow();
            });
        }

        /// <summary>
        /// Runs the work on the window's thread and rethrows what it throws.
        /// </summary>
        public void Run(Action work)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                mWork.Add(() =>
                {
                    try { work(); }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// The game on the shipped level, started as Program starts it, with the game's folder as
        /// the data root. One game serves the process (it builds a pool of 500 zombies); each call
        /// resets it and loads the level again.
        /// </summary>
        public static DoomCottageGame StartGame()
        {
            Environment.CurrentDirectory = WorkDir.Game;
            if (Program.Instance == null)
            {
                Program.Instance = new Program();
                Program.Sound = new DoomCottageSoundSystem();
                Program.Instance.Game = new DoomCottageGame();
            }
            DoomCottageGame game = Program.Instance.Game;
            game.Reset();
            Program.Instance.InGame = false;
            game.LoadLevel("resources/levels/cottage.xml");
            Program.Instance.InGame = true;
            return game;
        }

        public void Dispose()
        {
            Run(Sdl.SDL_Quit);
            mWork.CompleteAdding();
        }
    }
}
