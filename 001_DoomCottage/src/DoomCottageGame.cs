/*
 * Drives one play session of a zombie game: it owns the zombie, pickup, bullet, hit-effect and
 * scenery managers, one bucketed collision structure, the camera, the level, the HUD and the pause
 * menu. The constructor ends by calling Reset, and LoadLevel must then run before Update, since it
 * clears collision, loads the level and adds the pooled entities to layer 0. Each Update either
 * runs only the pause menu or advances timers, furniture drops, combo scoring, collision, camera,
 * mouse input, waves, a staggered visibility scan and every manager. Update returns true to end
 * the session: when quit is chosen in the menu, or when the player has been dead over four seconds
 * and Return or a left click comes. The player and the collision structure are static and reach
 * other classes through Player and ObjectCollision.
 */
using System;
using System.Drawing;
using Jalromex;
using Jalromex.Entities;
using Jalromex.World;
using Jalromex.Drawing;
using SdlDotNet.Graphics;
using SdlDotNet.Core;
using SdlDotNet.Input;
using Jalromex.Animationery;
using Jalromex.Debugging;
using Jalromex.Input;

namespace DoomCottage
{
    public class DoomCottageGame
    {
        public PauseMenu mPauseMenu = new PauseMenu();
        Animation mMouseHints = new Animation();
        Hud mHud;

        /// <summary>
        /// Static and built during type initialisation, so it exists before the instance field
        /// initialisers below hand it to the pickup, bullet and hit-effect managers and to mEF;
        /// every instance shares this one structure, and LoadLevel empties it.
        /// </summary>
        static DynamicCollisionBucketSort mDynamicCollision = new DynamicCollisionBucketSort(16, 16, 512F,512F);
        public static DynamicCollision ObjectCollision
        {
            get
            {
                return mDynamicCollision;
            }
        }

        BarOverlay mBarOverlay = new BarOverlay();
        private ZombieManager mZombieManager = new ZombieManager();
        private PickupManager mPickupManager = new PickupManager( mDynamicCollision );
        private BulletManager mBulletManager = new BulletManager( mDynamicCollision );
        private HitEffectManager mHitEffectManager = new HitEffectManager( mDynamicCollision );
        private SceneryManager mSceneryManager;
        /// <summary>
        /// Kill-combo count, capped at 8 by ScoreOneZombie; it drops to 0 when the combo window
        /// lapses in UpdateScore or on any frame the player is dead.
        /// </summary>
        public int Zombo = 0;
        /// <summary>
        /// Seconds left in the current combo; each kill refills it to 2.5 and UpdateScore counts it
        /// down.
        /// </summary>
        float mZomboCounter = 0;
        long mScore = 0;

        public long Score
        {
            get { return mScore; }
            // Writes are ignored while the player is dead, so the score freezes at death; the
            // setter reads mPlayer, so Player must be set before any write, including the one in
            // LoadLevel.
            set 
            {
                if (!mPlayer.Dead)
                {
                    mScore = value;
                }
            }
        }
        /// <summary>
        /// Seconds since the player last fired or last took the pax bonus; firing in HandleInput
        /// and PaxBonusGet both zero it, and it is also zeroed every frame while dead.
        /// </summary>
        public float mPaxCounter = 0;
        /// <summary>
        /// Points in the running combo: 100 per kill, shown through the HUD counter, and dropped
        /// when the combo lapses.
        /// </summary>
        long ScoreScratch = 0;
        /// <summary>
        /// Set to 6 on each kill and halved every frame, so ZomboScale reads 9 right after a kill,
        /// then 6, 4.5, 3.75, falling toward 3.
        /// </summary>
        float mZomboScale = 0;
        /// <summary>
        /// Seconds since the last fresh left press; a new press below 0.3 seconds makes the player
        /// run.
        /// </summary>
        public float mDoubleClickTimer = 0;
        public float ZomboScale 
        {
            get
            {
                return 3 + mZomboScale; 
            }
        }

        public int Pax
        {
            get 
            {
                // Whole 15-second spans counted in mPaxCounter, truncated; for example 47 seconds
                // gives 3.
                return (int)(mPaxCounter / 15.0f); 
            }
        }

        /// <summary>
        /// Grid of per-tile visibility values; LoadLevel puts it at the origin and adds it to layer
        /// 0, and ProcessLevelVisibility fills it a slice at a time.
        /// </summary>
        VisibilityMap mVis = new VisibilityMap(200, 0, new EntityInitialisation());
        /// <summary>
        /// Offset of the first tile tested this frame, cycling from 0 to mVisStep - 1.
        /// </summary>
        int mVisIterator = 0;
        /// <summary>
        /// Each frame tests one tile in mVisStep, so the whole map is refreshed every 18 frames.
        /// </summary>
        int mVisStep = 18;

        /// <summary>
        /// The first kill of a combo (Zombo at 0) opens a new HUD counter; every kill then adds
        /// 100, refills the 2.5-second window and passes the scratch total and Zombo squared to the
        /// HUD. Example: the third quick kill leaves ScoreScratch at 300 and Zombo at 3, and the
        /// HUD gets (300, 9).
        /// </summary>
        public void ScoreOneZombie()
        {
            if (Zombo == 0)
            {
                mHud.NewCounter(0, 0);
            }

            ScoreScratch += 100;
            mZomboCounter = 2.5f;
            Zombo++;
            if (Zombo > 8) 
            {
                Zombo = 8;
            }
            mZomboScale = 6.0f;
            mHud.UpdateCounter(ScoreScratch, Zombo * Zombo);
        }

        /// <summary>
        /// Runs once per frame from Update. The scale pulse decays whether or not a combo is
        /// running, but the window only counts down while ScoreScratch holds points. When it
        /// lapses, all combo state clears, so the next kill opens a fresh counter. mScore is not
        /// touched here.
        /// </summary>
        public void UpdateScore( float TimeInterval )
        {
            mZomboScale *= 0.5f;
            if (ScoreScratch > 0)
            {
                mZomboCounter -= TimeInterval;
                if (mZomboCounter < 0)
                {
                    mZomboCounter = 0;
                    Zombo = 0;
                    ScoreScratch = 0;
                }
            }
        }
       

        /// <summary>
        /// Seconds to the next wave; starting at 0 means the first Update takes it below zero and
        /// spawns wave 1 at once.
        /// </summary>
        public float mWaveCountdown = 0;
        public int mWave = 0;
        /// <summary>
        /// Seconds the player has been dead, gating the four-second wait before Update can return
        /// true.
        /// </summary>
        public float mDoomTimer = 0;
        public bool mPaused = false;

        public ZombieManager ZombieManager
        {
            get
            {
                return mZombieManager;
            }
        }

        public PickupManager PickupManager 
        {
            get { return mPickupManager; }
        }

        public Jalromex.Drawing.BitmapFont Font
        {
            get
            {
                return mFont;
            }
        }
                       
        Jalromex.World.Camera2D mCamera = new Jalromex.World.Camera2D();
        public Jalromex.World.Camera2D Camera
        {
            set { mCamera = value; }
            get { return mCamera; }
        }

        Jalromex.World.Level mLevel;
        public Jalromex.World.Level Level
        {
            get { return mLevel; }
            set { mLevel = value; }
        }

        static Player mPlayer = null;
        public static Player Player
        {
            get { return mPlayer; }
            set { mPlayer = value; }
        }

        /// <summary>
        /// Handed to the Level as it is built and used again by FurnitureDrop to create scenery by
        /// id.
        /// </summary>
        DoomCottageEF mEF = new DoomCottageEF( mDynamicCollision );
        /// <summary>
        /// Font, cursor and HUD have to exist before the closing Reset, because Reset calls
        /// mHud.Reset; the camera is zoomed in once here and shared with DebugText.
        /// </summary>
        public DoomCottageGame()
        {
            mLevel = new Level(mEF);
            mSceneryManager = new SceneryManager( mDynamicCollision );
            mCamera.ZoomIn();
            DebugText.Camera = mCamera;
            mFont = new BitmapFont( "resources/fonts/horrorfont.fnt");
            mMouseCursor = new MouseCursorEntity(666,0,new EntityInitialisation());
            mHud = new Hud();

            mMouseHints.CopyFrom(AnimationResourceHandler.GetAnimation("resources/animations/mousehints"));

            Reset();
        }


        /// <summary>
        /// Zeroes per-session state: input debounce, repair, combo, score, timers and the pause
        /// menu. Level, managers and collision are left alone, since LoadLevel rebuilds them.
        /// mScore is written directly, so the dead-player check in the Score setter does not apply
        /// here.
        /// </summary>
        public void Reset()
        {
            mVisIterator = 0;
            mVisStep = 18;

            mDebounceLeftMouseButton = false;
            mDebounceRightMouseButton = false;
            mRepair = false;
            mRepairTimer = 0;
            mOverEntity = null;

            Zombo = 0;
            mZomboCounter = 0;

            mScore = 0;
            mPaxCounter = 0;

            ScoreScratch = 0;
            mZomboScale = 0;

            mDoubleClickTimer = 0;

            mWaveCountdown = 0;
            mWave = 0;
            mDoomTimer = 0;
            mFurnitureDropTimer = 0;
            mPaused = false;
            mPauseMenu.Reset();

            mHud.Reset();
        }

        /// <summary>
        /// The order of steps matters: the shared collision is emptied before scenery and selection
        /// are reset and the new level loads, and PostLoad runs only after resources are loaded.
        /// The visibility map, the manager pools and lastly the cursor then go into layer 0.
        /// </summary>
        public void LoadLevel(string filename)
        {
            if (mDynamicCollision != null)
            {
                mDynamicCollision.Clear();
            }
            mSceneryManager.Reset();
            SelectionManager.Reset();
            mLevel.Load(filename);
            mLevel.LoadResources();
            SceneryManager.PostLoad();
            GridLayer layer0 = mLevel.Grid.Layer(0);

            mVis.X = 0;
            mVis.Y = 0;
            mVis.Reset();
            layer0.AddEntity( mVis );

            mZombieManager.Reset(mLevel.Grid.Layer(0), mDynamicCollision);
            mBulletManager.Init(mLevel.Grid.Layer(0));
            mHitEffectManager.Init(mLevel.Grid.Layer(0));
            mPickupManager.Init(mLevel.Grid.Layer(0));
            layer0.AddEntity(mMouseCursor);
            Score = 0;
            mPaxCounter = 0;
            Zombo = 0;
            mZomboCounter = 0;
        }

        /// <summary>
        /// While paused only the menu runs, and the session resumes when its Update returns true.
        /// Otherwise every subsystem advances with the full TimeInterval. Only mLevel.Update gets
        /// updateRate, which is cut to a fifth after death.
        /// </summary>
        public bool Update(float TimeInterval)
        {
            if (mPauseMenu.Quit)
            {
                return true;
            }

            if (mPaused)
            {
                if (mPauseMenu.Update())
                {
                    mPaused = false;
                }
                return false;
            }
            
            float updateRate = TimeInterval;
            // While dead, the pax and combo state is zeroed every frame, and after 4 seconds of
            // death Return or a left click ends the session.
            if (Player.Dead)
            {
                updateRate *= 0.2f;
                // you lose the pax bonus if you're dead
                mPaxCounter = 0;
                Zombo = 0;
                mZomboCounter = 0;
                mDoomTimer += TimeInterval;
                if (mDoomTimer > 4.0f)
                {
                    KeyboardStateRecorder keyboard = Program.Instance.Keyboard;
                    MouseStateRecorder mouse = Program.Instance.Mouse;
                    if (keyboard.KeyJustPressed(Key.Return) || mouse.LButtonJustPressed)
                    {
                        return true;
                    }
                }
            }

            FurnitureDrop( TimeInterval );

            mPaxCounter += TimeInterval;
            mDoubleClickTimer += TimeInterval;
            UpdateScore( TimeInterval );
            // Buckets are rebuilt from current positions before dynamic collision is resolved, so
            // resolution sees this frame's placement.
            mDynamicCollision.UpdateBuckets();
            mDynamicCollision.UpdateDynamicCollision(TimeInterval);
            CameraUpdate(TimeInterval);
            HandleInput(TimeInterval);
            HandleWaves(TimeInterval);
            ProcessLevelVisibility();
            mBulletManager.Update(TimeInterval);
            mHitEffectManager.Update(TimeInterval);
            mZombieManager.Update(TimeInterval);
            SceneryManager.Update( TimeInterval );
            mPickupManager.Update(TimeInterval);
            // Runs after the managers have moved things and before the level update, so the player
            // is pushed clear before entities are processed.
            ForcePlayerOutOfScenery();
            mLevel.Update(updateRate);
            mHud.Update( TimeInterval );
            return false;
        }

        /// <summary>
        /// Seconds toward the next furniture drop; subtracting 60 rather than zeroing keeps the
        /// overshoot.
        /// </summary>
        float mFurnitureDropTimer;
        /// <summary>
        /// Every 60 seconds it stops the cutscene music, and while fewer than 25 furniture pieces
        /// exist it creates scenery with a random id from 20 to 29 at a random tile from 10 to 23
        /// on each axis. The new piece then steps 16 px right past any overlap with other
        /// furniture. At tile column 24 it wraps back to column 10 and moves 16 px down, and at
        /// tile row 23 it wraps back to row 10. Example with 16-px tiles: start (12,15) is
        /// (192,240); one overlap moves it to (208,240).
        /// </summary>
        private void FurnitureDrop( float TimeInterval )
        {
            mFurnitureDropTimer += TimeInterval;
            if (mFurnitureDropTimer > 60.0f)
            {
                Program.Sound.StopCutSceneMusic();
                mFurnitureDropTimer -= 60.0f;
                if (SceneryManager.Furniture.Count < 25)
                {
                    int wx = 10 + (Program.Rand.Next() % 14);
                    int wy = 10 + (Program.Rand.Next() % 14);
                    GridLayer layer0 = mLevel.Grid.Layer(0); 
                    Scenery s = mEF.CreateEntitySetId(20 + (Program.Rand.Next() % 10), 0, wx * layer0.TileSet.TileWidth, wy * layer0.TileSet.TileHeight, true, layer0) as Scenery;
                    // A pool piece the level never placed is not in the layer yet; a smashed one still is.
                    if (!layer0.Entities.Contains(s))
                        layer0.AddEntity(s);
                    bool loop = false;
                    // A full pass over the furniture is repeated after every move, and the loop
                    // exits only after a pass finds no overlap.
                    while (!loop)
                    {
                        loop = true;
                        foreach (Scenery fur in SceneryManager.Furniture)
                        {
                            if (fur != s)
                            {
                                if (fur.Box().IntersectsWith(s.Box()))
                                {
                                    s.X += 16;
                                    if (s.X >= 24 * layer0.TileSet.TileWidth)
                                    {
                                        s.X = 10 * layer0.TileSet.TileWidth;
                                        s.Y += 16;
                                        if (s.Y >= 23 * layer0.TileSet.TileHeight)
                                        {
                                            s.Y = 10 * layer0.TileSet.TileHeight;
                                        }
                                    }
                                    loop = false;
                                }
                            }
                        }
                    }
                    // Drop is called once the position is settled.
                    s.Drop(); 
                }
            }
        }

        /// <summary>
        /// One wave every 20 seconds; adding 20 rather than resetting keeps the overshoot. Zombies
        /// per wave are (wave / 7 + 1) * 3: 3 for waves 1 to 6, 6 for waves 7 to 13, 9 for waves 14
        /// to 20.
        /// </summary>
        private void HandleWaves(float TimeInterval)
        {
            mWaveCountdown -= TimeInterval;
            if (mWaveCountdown < 0)
            {
                mWave++;
                int zombcount = (mWave / 7 + 1) * 3;
                mWaveCountdown += 20;

                // Half the time the wave splits into two groups, each sent to its own random edge
                // by CreateZombies; mod lies in 0 to zombcount - 1, so the first group can be
                // empty.
                bool leftright = (Program.Rand.NextDouble() > 0.5);
                if (leftright)
                {
                    int mod = Program.Rand.Next() % zombcount;
                    CreateZombies(mod);
                    CreateZombies(zombcount - mod);
                }
                else
                {
                    CreateZombies(zombcount);
                }
                
            }
        }

        /// <summary>
        /// Furniture overlapping the player pushes it through ApplyPush along the unit vector from
        /// the scenery centre to the player. Static scenery moves the player directly by that unit
        /// vector, 1 unit per frame. Inactive pieces, such as carried furniture, are skipped.
        /// </summary>
        private static void ForcePlayerOutOfScenery()
        {
            foreach (Scenery scenery in SceneryManager.Furniture)
            {
                if (scenery.Active)
                {
                    Rectangle sRect = scenery.Box();
                    if (sRect.IntersectsWith(mPlayer.Box()))
                    {
                        SdlDotNet.Core.Vector relPos = mPlayer.Position - scenery.GetCentreV();
                        float relLength = relPos.Length;
                        // Skipped when the player sits on the centre, where the vector has no
                        // direction to normalise.
                        if (relLength > 0.0001f)
                        {
                            relPos.Normalize();
                            mPlayer.ApplyPush(relPos);
                        }
                    }
                }
            }
            foreach (Scenery scenery in SceneryManager.Static)
            {
                if (scenery.Active)
                {
                    if (scenery.Box().IntersectsWith(mPlayer.Box()))
                    {
                        SdlDotNet.Core.Vector relPos = mPlayer.Position - scenery.GetCentreV();
                        float relLength = relPos.Length;
                        if (relLength > 0.0001f)
                        {
                            relPos.Normalize();
                            mPlayer.Position += relPos;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The camera target follows the player and falls back to the fixed point (256,256) when no
        /// player is set.
        /// </summary>
        private void CameraUpdate(float TimeInterval)
        {
            bool followPlayer = true;
            if (followPlayer && mPlayer != null)
            {
                mCamera.Target = mPlayer.Position;
            }
            else
            {
                mCamera.Target.X = 256;
                mCamera.Target.Y = 256;
            }

            mCamera.Update(TimeInterval);
        }

        /// <summary>
        /// World-space cursor entity on layer 0; HandleInput moves it and picks its frame and alpha
        /// each frame.
        /// </summary>
        MouseCursorEntity mMouseCursor;
        /// <summary>
        /// Selectable under the cursor this frame; HandleInput clears it at the start of each frame
        /// and Draw reads it for the label and health bar.
        /// </summary>
        DoomCottageEntity mOverEntity = null;

        /// <summary>
        /// Set when a press was used for an interaction, so the still-held button does not also
        /// steer or fire; cleared only on release.
        /// </summary>
        private bool mDebounceLeftMouseButton = false;
        private bool mDebounceRightMouseButton = false;
        /// <summary>
        /// A left click on a portal starts a repair, which goes on while the button stays held;
        /// mRepairTimer gathers time into 0.2-second ticks.
        /// </summary>
        private bool mRepair = false;
        private float mRepairTimer = 0;
        
        private void HandleInput( float TimeInterval )
        {
                       
            mOverEntity = null;
            mMouseCursor.Alpha = 255;
            mMouseCursor.mFrame = 1;

            KeyboardStateRecorder keyboard = Program.Instance.Keyboard;
            MouseStateRecorder mouse = Program.Instance.Mouse;            

            if (keyboard.KeyJustPressed(Key.I))
            {
                mPaused = true;
                Program.Sound.PlayMenuSelectSound();
                mPauseMenu.Reset();
                mPauseMenu.SetInstructionsScreen();
            }

            if (keyboard.KeyJustPressed(Key.Escape))
            {
                mPaused = !mPaused;
                if (mPaused)
                {
                    Program.Sound.PlayMenuSelectSound();
                    mPauseMenu.Reset();
                }
            }

            if (mPaused)
            {
                return;
            }

            Rectangle screenRect = new Rectangle(
                0, 0,
                Video.Screen.Width, Video.Screen.Height);
            mCamera.GetWorldOrigin(screenRect.Size);
            Rectangle worldWorldRect = mCamera.GetScreenWindowInWorldCoords(screenRect.Size);

            //cursor pos in 2D world coords
            int worldMouseX = (int)((mouse.X - screenRect.X) / mCamera.Zoom);
            worldMouseX += worldWorldRect.X;
            int worldMouseY = (int)((mouse.Y - screenRect.Y) / mCamera.Zoom);
            worldMouseY += worldWorldRect.Y;

            mMouseCursor.X = worldMouseX;
            mMouseCursor.Y = worldMouseY;

            DoomCottageEntity nearestSelectable = null;
            
            bool guiConsumedClick = false;

            // While carrying, the cursor snaps to the centre of the tile under the mouse, and no
            // hover or interaction is tested.
            if (mPlayer.CarriedScenery != null)
            {
                mMouseCursor.Alpha = 255;
                mMouseCursor.mFrame = 0;
                mMouseCursor.X = Level.Grid.Layer(0).WorldToTile(worldMouseX, worldMouseY).X * Level.Grid.Layer(0).TileSet.TileWidth + Level.Grid.Layer(0).TileSet.TileWidth / 2;
                mMouseCursor.Y = Level.Grid.Layer(0).WorldToTile(worldMouseX, worldMouseY).Y * Level.Grid.Layer(0).TileSet.TileHeight + Level.Grid.Layer(0).TileSet.TileHeight / 2;
            }
            else
            {
                nearestSelectable = SelectionManager.GetNearestSelectable(new SdlDotNet.Core.Vector(worldMouseX, worldMouseY, 0), 10);
                if (nearestSelectable != null)
                {
                    mOverEntity = nearestSelectable;
                    mMouseCursor.Alpha = 255;
                    mMouseCursor.mFrame = 0;
                    mMouseCursor.X = (int)nearestSelectable.GetCentreV().X;
                    mMouseCursor.Y = (int)nearestSelectable.GetCentreV().Y;
                    // Right click within 20 units toggles a door or destroys non-static scenery;
                    // left click within 20 units picks up non-static scenery or begins repair on a
                    // portal. Every interaction sets debounce so the same press does nothing more.
                    if (mouse.RButtonJustPressed)
                    {
                        if (nearestSelectable.IsScenery)
                        {
                            Scenery s = nearestSelectable as Scenery;
                            if (s.IsDoor)
                            {
                                Door d = s as Door;
                                if (d.DistanceToPlayer() < 20)
                                {
                                    guiConsumedClick = true;
                                    d.ToggleOpen(mPlayer.Position);
                                    mDebounceRightMouseButton = true;
                                }
                            }
                            if (!s.IsStatic && s.DistanceToPlayer() < 20)
                            {
                                s.Die();
                                mDebounceRightMouseButton = true;
                            }
                        }
                    }
                    else if (mouse.LButtonJustPressed)
                    {
                        if (nearestSelectable.IsScenery)
                        {
                            Scenery s = nearestSelectable as Scenery;
                            if (!s.IsStatic)
                            {
                                if (s.DistanceToPlayer() < 20)
                                {
                                    s.Active = false;
                                    mPlayer.CarriedScenery = s;
                                    guiConsumedClick = true;
                                    mDebounceLeftMouseButton = true;
                                }
                            }
                            else if (s.IsPortal)
                            {
                                if (s.DistanceToPlayer() < 20)
                                {
                                    // The construction sound starts only when the portal is below
                                    // 98% health.
                                    if (s.HealthProportion < 0.98f)
                                    {
                                        Program.Sound.StartConstruction();
                                    }
                                    mRepair = true;
                                    mRepairTimer = 0;
                                    mDebounceLeftMouseButton = true;
                                }
                            }
                        }
                    }
                    else if ( mRepair )
                    {
                        if ( mouse.LButtonHeld )
                        {
                            mRepairTimer += TimeInterval;
                            if (mRepairTimer > 0.2f)
                            {
                                mRepairTimer -= 0.2f;
                                if (Player.Planks > 0)
                                {
                                    if (nearestSelectable.IsScenery)
                                    {
                                        Scenery s = nearestSelectable as Scenery;
                                        if (s.IsPortal)
                                        {
                                            if (s.DistanceToPlayer() < 20)
                                            {
                                                if (s.AddHealth(2))
                                                {
                                                    Player.Planks--;
                                                }
                                                else
                                                {
                                                    Program.Sound.StopConstruction();
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Program.Sound.StopConstruction();
                                }
                            }
                        }
                        else
                        {
                            Program.Sound.StopConstruction();
                            mRepair = false;
                        }
                    }
                    else
                    {
                        Program.Sound.StopConstruction();
                    }
                }
            }

            // A flag set by an interaction stays on until that button is released, which blocks
            // movement and firing for the rest of the hold.
            if (mDebounceRightMouseButton)
            {
                if (!mouse.RButtonHeld)
                {
                    mDebounceRightMouseButton = false;
                }
            }
            if (mDebounceLeftMouseButton)
            {
                if (!mouse.LButtonHeld)
                {
                    mDebounceLeftMouseButton = false;
                }
            }

            if (!guiConsumedClick)
            {
                // Holding left steers the player to the mouse, and a fresh press within 0.3
                // seconds of the last one makes it run; releasing targets the player's own spot
                // and stops running, so it halts.
                if (mouse.LButtonHeld && !mDebounceLeftMouseButton)
                {
                    if (mouse.LButtonJustPressed)
                    {
                        if (mDoubleClickTimer < 0.3f)
                        {
                            mPlayer.SetRun();
                        }
                        mDoubleClickTimer = 0;
                    }
                    mPlayer.SetTarget(new Point(worldMouseX, worldMouseY), Level.Grid.Layer(0), ObjectCollision);
                }
                else
                {
                    mPlayer.SetTarget(new Point(mPlayer.X, mPlayer.Y), Level.Grid.Layer(0), ObjectCollision);
                    mPlayer.StopRun();
                }

                // A right press while carrying drops the piece, but only when the centre of the
                // tile under the mouse lies within 20 units of the player. It lands at that tile's
                // left edge and bottom edge: with 16-px tiles and mouse tile (5,7), the centre is
                // (88,120) and the piece goes to (80,128).
                if (mouse.RButtonJustPressed && ! mDebounceRightMouseButton)
                {
                    if (mPlayer.CarriedScenery != null)
                    {
                        int xtransform = Level.Grid.Layer(0).WorldToTile(worldMouseX, worldMouseY).X * Level.Grid.Layer(0).TileSet.TileWidth + Level.Grid.Layer(0).TileSet.TileWidth / 2;
                        int ytransform = (1 + Level.Grid.Layer(0).WorldToTile(worldMouseX, worldMouseY).Y) * Level.Grid.Layer(0).TileSet.TileHeight - Level.Grid.Layer(0).TileSet.TileHeight / 2;
                        int xtransform2 = Level.Grid.Layer(0).WorldToTile(worldMouseX, worldMouseY).X * Level.Grid.Layer(0).TileSet.TileWidth;
                        int ytransform2 = (1 + Level.Grid.Layer(0).WorldToTile(worldMouseX, worldMouseY).Y) * Level.Grid.Layer(0).TileSet.TileHeight;

                        SdlDotNet.Core.Vector tdist = new SdlDotNet.Core.Vector(xtransform, ytransform, 0);
                        tdist -= mPlayer.Position;

                        if (tdist.Length < 20)
                        {
                            // Debouncing here stops the same held press from firing on the next
                            // frames, now that CarriedScenery is null.
                            mDebounceRightMouseButton = true;
                            mPlayer.CarriedScenery.Active = true;
                            mPlayer.CarriedScenery.X = xtransform2;
                            mPlayer.CarriedScenery.Y = ytransform2;
                            mPlayer.CarriedScenery = null;
                        }
                    }
                }

                // Firing needs empty hands and zeroes mPaxCounter, so the pax bonus only builds up
                // while the player holds fire.
                if (mouse.RButtonHeld && !mDebounceRightMouseButton )
                {
                    if (mPlayer.CarriedScenery == null)
                    {
                        mPaxCounter = 0;
                        mPlayer.Fire(new SdlDotNet.Core.Vector(worldMouseX, worldMouseY, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Adds Pax to the fifth power to the HUD's extra counter, then restarts the count: 45
        /// seconds gives Pax 3 and adds 243.
        /// </summary>
        public void PaxBonusGet()
        {
            long m = Pax;
            mHud.mExtraCounter += (long)Math.Pow(m, 5);
            mPaxCounter = 0;
        }

        /// <summary>
        /// Layers 0 and 1 are sorted by Y before the level draws. DrawMouseHint must run before the
        /// label, because it sets mActivatable, which picks bright or dark red. Health bars are
        /// queued first and drawn by a single Flush, then the HUD and the pause menu go on top.
        /// </summary>
        public void Draw()
        {
            MouseStateRecorder mouse = Program.Instance.Mouse;
            Point worldOrigin = mCamera.GetWorldOrigin(Video.Screen.Rectangle.Size);
            if (mLevel.Grid.Layer(0) != null)
            {
                mLevel.Grid.Layer(0).YSortEntities();
            }
            if (mLevel.Grid.Layer(1) != null)
            {
                mLevel.Grid.Layer(1).YSortEntities();
            }
            mLevel.Draw(null, Video.Screen.Rectangle, worldOrigin, mCamera.Zoom);

            

            DrawMouseHint(mouse);

            if (mOverEntity != null)
            {
                mFont.PrintString( "{j1}" + mOverEntity.Name,mouse.X + 5, mouse.Y + 18, mActivatable ? Color.Red : Color.FromArgb(255, 120,0,0), true, 2);
                if (mOverEntity.IsScenery)
                {
                    DrawSceneryHealthBar( worldOrigin, mOverEntity as Scenery );
                }
            }

            mBarOverlay.Flush();
            mHud.Draw();

            if (mPaused)
            {
                mPauseMenu.Draw();
            }
        }

        /// <summary>
        /// mActivatable is true only when the hovered entity is scenery within 20 units of the
        /// player and nothing is being carried.
        /// </summary>
        private void DrawMouseHint( MouseStateRecorder mouse )
        {
            mActivatable = false;
            if (mPlayer.CarriedScenery != null)
            {
                return;
            }

            if (mOverEntity != null)
            {
                if (mOverEntity.IsScenery)
                {
                    Scenery s = mOverEntity as Scenery;
                    if (s.DistanceToPlayer() < 20)
                    {
                        if (s.Destructible)
                        {
                            mActivatable = true;
                        }
                        else
                        {
                            mActivatable = true;
                        }
                    }
                }
            }
        }

        BitmapFont mFont;
        public bool mActivatable;

        /// <summary>
        /// Queues a bar over each portal through DrawSceneryHealthBar.
        /// </summary>
        private void DrawPortalHealthBars(Point WorldOrigin)
        {
            foreach (Scenery s in SceneryManager.Portals)
            {
                DrawSceneryHealthBar(WorldOrigin, s);
            }
        }

        /// <summary>
        /// The scenery centre is converted to screen space by scaling by zoom and adding the world
        /// origin, then the bar is queued 16 px left and 70 px above. Example: zoom 2, centre
        /// (100,50) and origin (-40,10) give (160,110), so the bar sits at (144,40). Inactive
        /// scenery gets no bar.
        /// </summary>
        private void DrawSceneryHealthBar(Point WorldOrigin, Scenery scenery)
        {
            if (scenery.Active)
            {
                Point p = scenery.GetCentre();
                p.X = (int)(p.X * mCamera.Zoom);
                p.Y = (int)(p.Y * mCamera.Zoom);
                p.X += WorldOrigin.X;
                p.Y += WorldOrigin.Y;
                mBarOverlay.AddBar(p.X - 16, p.Y - 70, scenery.HealthProportion);
            }
        }

        /// <summary>
        /// Queues a bar over each furniture piece through DrawSceneryHealthBar.
        /// </summary>
        private void DrawFurnitureHealthBars(Point WorldOrigin)
        {
            foreach (Scenery s in SceneryManager.Furniture)
            {
                DrawSceneryHealthBar(WorldOrigin, s);
            }
        }

        /// <summary>
        /// Picks a random edge: a top or bottom spawn uses a random x along the map with y 20 px
        /// outside; a left or right spawn uses a random y with x 20 px outside. The zombies then
        /// line up 2 px apart along that edge, starting number px back. Example: 3 on the top edge
        /// at x 100 go to x 97, 99 and 101 at y -20. A number of 0 spawns none.
        /// </summary>
        public void CreateZombies(int number)
        {
            int xPos = 0;
            int yPos = 0;

            bool leftright = ( Program.Rand.NextDouble() > 0.5 );

            if (leftright)
            {
                xPos = (int)(Program.Rand.NextDouble() * mLevel.Grid.Layer(0).Width * mLevel.Grid.Layer(0).TileSet.TileWidth);
                
                if (Program.Rand.NextDouble() > 0.5)
                {
                    yPos = -20;
                }
                else
                {
                    yPos = mLevel.Grid.Layer(0).Height * mLevel.Grid.Layer(0).TileSet.TileHeight + 20;
                }
            }
            else
            {
                yPos = (int)(Program.Rand.NextDouble() * mLevel.Grid.Layer(0).Height * mLevel.Grid.Layer(0).TileSet.TileHeight);
                if (Program.Rand.NextDouble() > 0.5)
                {
                    xPos = -20;
                }
                else
                {
                    xPos = mLevel.Grid.Layer(0).Width * mLevel.Grid.Layer(0).TileSet.TileWidth + 20;
                }
            }

            for (int i = 0; i < number; i++)
            {
                if (leftright)
                {
                    mZombieManager.NewZombie(new Point(xPos - number + i * 2, yPos));
                }
                else
                {
                    mZombieManager.NewZombie( new Point( xPos,yPos - number + i*2));
                }
            }
        }

        /// <summary>
        /// Each call tests tiles whose row-major index is mVisIterator plus a multiple of mVisStep,
        /// carrying the column into the next row. Example: width 30, step 18, offset 0 visits
        /// (0,0), (18,0), (6,1), (24,1), (12,2), (0,3). Advancing the offset each call covers every
        /// tile over 18 frames.
        /// </summary>
        public void ProcessLevelVisibility()
        {
            GridLayer layer0 = mLevel.Grid.Layer(0);
            int w = layer0.TileSet.TileWidth;
            int h = layer0.TileSet.TileHeight;
            int wHalf = layer0.TileSet.TileWidth/2;
            int hHalf = layer0.TileSet.TileHeight/2;
            float alpha = 0;
            
            {
                int it_x = 0;
                int it_y = 0;
                it_x = mVisIterator;
                bool exit = false;
                float playerx = 0;
                float playery = 0;
                while (!exit)
                {
                    alpha = 0;
                    playerx = it_x * w + wHalf;
                    playery = it_y * h + hHalf;
                    alpha = TestVisFrom(alpha,playerx,playery);
                    mVis.SetVis(it_x, it_y, alpha);

                    it_x += mVisStep;
                    if (it_x >= layer0.Width)
                    {
                        it_y++;
                        it_x -= layer0.Width;
                        if (it_y >= layer0.Height)
                        {
                            exit = true;
                        }
                    }
                }
                mVisIterator++;
                if (mVisIterator == mVisStep)
                {
                    mVisIterator = 0;
                }
            }
        }

        /// <summary>
        /// Casts a line from the tile centre to the player. The first active scenery taller than 28
        /// that the line crosses adds 0.25 and ends the search, so lower scenery never blocks.
        /// Called with 0, the result is 0 when the line is clear and 0.25 when it is blocked.
        /// </summary>
        private static float TestVisFrom(float alpha, float px, float py )
        {
            PointF p = new PointF( px, py );
            PointF pl = new PointF((float)mPlayer.X, (float)mPlayer.Y );
            foreach (Scenery scen in SceneryManager.Scenery)
            {
                if (scen.Active)
                {
                    if (scen.LineBoxCollision(p, pl))
                    {
                        if (scen.SceneryHeight > 28)
                        {
                            alpha += 0.25f;
                            return alpha;
                        }
                    }
                }
            }
            return alpha;
        }
    }
}
