/*
 * Owns the window and the main loop, runs one screen at a time through the Screen switch, and
 * holds static access points (Instance, Sound, Rand) that other code reads. Main builds the
 * window, debug font, program, sound system and screens, then picks the title or an editor from
 * the first argument. Each loop pass measures elapsed time, samples keyboard and mouse, clears the
 * frame, lets Update run and draw the current screen, then renders debug text and vectors and
 * swaps buffers. A screen reports it is done through Finished or a true return from Update, and
 * Update then sets up the next one.
 */
using System;
using Tao.OpenGl;
using Tao.Sdl;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using Jalromex.Debugging;
using Jalromex.Drawing;
using Jalromex.Editors;
using Jalromex.Input;

namespace DoomCottage
{
    /// <summary>
    /// The game's start: opens the window, runs the one loop and drives the screen flow
    /// title, loading screen, cut scene, game, high scores, and back to the title.
    /// </summary>
    class Program : Jalromex.Program
    {
        /// <summary>
        /// Update's editor cases never change mScreen, so an editor chosen on the command line runs
        /// until the window closes.
        /// </summary>
        internal enum Screen { Title, CutScene, Game, HighScores, MapEditor, AnimationEditor }

        public static Program Instance;
        public static DoomCottageSoundSystem Sound;
        public static Random Rand = new Random();

        /// <summary>
        /// Sampled once per loop pass before Update, so everything in that pass sees the same key
        /// and button state.
        /// </summary>
        public KeyboardStateRecorder Keyboard = new KeyboardStateRecorder();
        public MouseStateRecorder Mouse = new MouseStateRecorder();
        public DoomCottageGame Game;
        // false while a level loads (doors open in their constructor), true in play
        public bool InGame;

        internal TitleScreen mTitle = new TitleScreen();
        internal CutScene mCutScene;
        internal HighScores mHighScores;
        internal Screen mScreen = Screen.Title;
        MapEditor mMapEditor;
        AnimationEditor mAnimationEditor;

        [STAThread]
        static void Main(string[] args)
        {
            SetupDataPath("resources/fonts/horrorfont.fnt");
            OpenWindow();
            DebugText.Init(new BitmapFont("resources/fonts/debugfont.fnt"));
            // Instance is assigned before the sound system and screens are built, so
            // Program.Instance is already set while their constructors run.
            Instance = new Program();
            Sound = new DoomCottageSoundSystem();
            Instance.Game = new DoomCottageGame();
            Instance.mCutScene = new CutScene();
            Instance.mHighScores = new HighScores();
            Instance.mTitle.Load();
            // "mapeditor" or "animationeditor" runs that editor in the same window and loop.
            if (args.Length > 0 && args[0] == "mapeditor")
            {
                Instance.mMapEditor = new MapEditor(new DoomCottageEF(DoomCottageGame.ObjectCollision));
                Instance.mScreen = Screen.MapEditor;
            }
            else if (args.Length > 0 && args[0] == "animationeditor")
            {
                Instance.mAnimationEditor = new AnimationEditor();
                Instance.mAnimationEditor.LoadResources();
                Instance.mScreen = Screen.AnimationEditor;
            }
            // the game draws its own cursor, the editors use the system's
            if (Instance.mScreen == Screen.Title)
                Sdl.SDL_ShowCursor(Sdl.SDL_DISABLE);
            Instance.Run();
            Sdl.SDL_Quit();
        }

        /// <summary>
        /// An 800x600 OpenGL window with a depth buffer, a y-down pixel projection in which a
        /// larger z is farther, 2D textures and alpha blending. Tests open it too.
        /// </summary>
        public static void OpenWindow()
        {
            Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO | Sdl.SDL_INIT_AUDIO);
            Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_DEPTH_SIZE, 16);
            Sdl.SDL_GL_SetAttribute(Sdl.SDL_GL_DOUBLEBUFFER, 1);
            Sdl.SDL_SetVideoMode(800, 600, 32, Sdl.SDL_OPENGL);
            Sdl.SDL_WM_SetCaption("DoomCottage", "DoomCottage");
            Gl.glViewport(0, 0, 800, 600);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // Top at y = 0 and bottom at 600 flip the y axis to match screen pixels; z from -1000
            // to 1000 stays inside the depth range.
            Gl.glOrtho(0, 800, 600, 0, 1000, -1000);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
        }

        void Run()
        {
            // Ticks are milliseconds, so 16 ms between passes gives a timeInterval of 0.016
            // seconds; the first pass measures from just before the loop.
            int lastTicks = Sdl.SDL_GetTicks();
            // The loop ends when Events.Poll returns false, after which Main shuts SDL down.
            while (Events.Poll())
            {
                int ticks = Sdl.SDL_GetTicks();
                float timeInterval = (ticks - lastTicks) / 1000.0f;
                lastTicks = ticks;

                Keyboard.Update();
                Mouse.Update();
                Gl.glClearColor(0, 0, 0, 1);
                Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
                Update(timeInterval);
                DebugText.Render();
                VectorRenderer.Render();
                Video.GLSwapBuffers();
            }
        }

        /// <summary>
        /// Updates and draws the current screen, then moves to the next one when it is done.
        /// </summary>
        internal void Update(float timeInterval)
        {
            switch (mScreen)
            {
                case Screen.Title:
                    mTitle.Update(timeInterval);
                    mTitle.Draw();
                    if (mTitle.Finished)
                    {
                        // The loading screen is printed first; the game reset, level load and
                        // cut-scene reset then all happen within this one pass.
                        mTitle.PrintLoadingScreen();
                        Game.Reset();
                        // InGame brackets LoadLevel, so code run during loading sees false and
                        // code run during play sees true.
                        InGame = false;
                        Game.LoadLevel("resources/levels/cottage.xml");
                        InGame = true;
                        mCutScene.Reset();
                        mScreen = Screen.CutScene;
                    }
                    break;
                case Screen.CutScene:
                    // On the pass a screen reports done, it is not drawn and the next screen has
                    // not run yet, so that frame shows only the cleared background and the debug
                    // overlays.
                    if (mCutScene.Update(timeInterval))
                    {
                        mScreen = Screen.Game;
                        break;
                    }
                    mCutScene.Draw();
                    break;
                case Screen.Game:
                    if (Game.Update(timeInterval))
                    {
                        // The score is handed over before OnEntry opens the high-score screen.
                        mHighScores.NewHighScore(Game.Score);
                        mHighScores.OnEntry();
                        mScreen = Screen.HighScores;
                        break;
                    }
                    Game.Draw();
                    break;
                case Screen.HighScores:
                    if (mHighScores.Update(timeInterval))
                    {
                        mHighScores.OnExit();
                        // The title was loaded once in Main; on return only Restart is called.
                        mTitle.Restart();
                        mScreen = Screen.Title;
                        break;
                    }
                    mHighScores.Draw();
                    break;
                case Screen.MapEditor:
                    mMapEditor.Update(timeInterval);
                    mMapEditor.Draw();
                    break;
                case Screen.AnimationEditor:
                    // The animation editor's Update takes no time step, unlike the other screens.
                    mAnimationEditor.Update();
                    mAnimationEditor.Draw();
                    break;
            }
        }
    }
}
