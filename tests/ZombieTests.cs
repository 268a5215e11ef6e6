/*
 * Drives the cottage game through DoomCottageGame.Update in fixed steps to check zombie waves,
 * chasing and attacks, barricade breaking, shots and deaths, combo and bonus scoring, and falling
 * furniture. Every test seeds Program.Rand and holds the next wave back through StartGame. It then
 * places zombies with Spawn and advances time with Step or with a loop that stops on a condition.
 * Tests reach into public game fields such as mWaveCountdown, mWave and mPaxCounter to set up a
 * state directly.
 */
using System;
using System.IO;
using System.Linq;
using DoomCottage;
using Jalromex.World;
using SdlDotNet.Core;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The zombies in the shipped cottage level, driven through DoomCottageGame.Update. The
    /// player stands at (264, 270) inside walls from x 128 to 400 and y 132 to 400; the left wall
    /// has a window from y 192 to 208.
    /// </summary>
    [Collection("Display")]
    public class ZombieTests
    {
        /// <summary>
        /// At 0.02 seconds a step, one second of game time is 50 updates, so Step(game, 8) runs
        /// about 400 of them.
        /// </summary>
        const float Dt = 0.02f;
        readonly Display mDisplay;

        public ZombieTests(Display display)
        {
            mDisplay = display;
        }

        /// <summary>
        /// One game for the process (it builds the pool of 500 zombies), reset and given the
        /// cottage as the program does; no wave comes unless the test asks for one.
        /// </summary>
        static DoomCottageGame StartGame()
        {
            // A fixed seed makes wave positions and other random choices repeat from run to run.
            Program.Rand = new Random(1);
            DoomCottageGame game = Display.StartGame();
            // A countdown of 1000 keeps any wave from arriving while a test runs, unless the test
            // sets it to zero.
            game.mWaveCountdown = 1000;
            return game;
        }

        static void Step(DoomCottageGame game, float seconds)
        {
            for (float t = 0; t < seconds; t += Dt)
                game.Update(Dt);
        }

        static Zombie Spawn(DoomCottageGame game, int x, int y)
        {
            Zombie z = game.ZombieManager.NewZombie(new System.Drawing.Point(x, y));
            // The zombie gets one update so that it is placed and moving before the caller checks
            // it.
            game.Update(Dt);
            return z;
        }

        [Fact]
        public void WavesBringThreeZombiesFromTheEdgesEveryTwentySecondsAndMoreFromTheSeventh()
        {
            mDisplay.Run(() =>
            {
                DoomCottageGame game = StartGame();
                GridLayer layer = game.Level.Grid.Layer(0);
                // These are the level's size in pixels, the tile count times the tile size, used
                // below to check that a wave starts outside the map.
                int width = layer.Width * layer.TileSet.TileWidth;
                int height = layer.Height * layer.TileSet.TileHeight;

                game.mWaveCountdown = 0;
                game.Update(Dt);
                Assert.Equal(3, game.ZombieManager.NumActives);
                foreach (Zombie z in game.ZombieManager.mActiveZombies)
                    Assert.True(z.X < 0 || z.X > width || z.Y < 0 || z.Y > height, z.X + "," + z.Y);

                // At 19.9 seconds after the first wave there are still 3 zombies, and 0.2 seconds
                // later there are 6, so the next wave comes at the 20 second mark.
                Step(game, 19.9f);
                Assert.Equal(3, game.ZombieManager.NumActives);
                Step(game, 0.2f);
                Assert.Equal(6, game.ZombieManager.NumActives);

                game.mWave = 6;
                game.mWaveCountdown = 0;
                game.Update(Dt);
                // Going from 6 zombies to 12 means the seventh wave brings six.
                Assert.Equal(12, game.ZombieManager.NumActives);
            });
        }

        [Fact]
        public void ZombieThatSeesThePlayerWalksUpAndHurtsHim()
        {
            mDisplay.Run(() =>
            {
                DoomCottageGame game = StartGame();
                Player player = DoomCottageGame.Player;
                // The zombie starts 60 pixels to the player's right on the same row, with nothing
                // in the way.
                Spawn(game, player.X + 60, player.Y);

                Step(game, 8);

                // The player starts with health 1, as the wall test shows, so this means he was
                // hurt at least once.
                Assert.True(player.mHealth < 1);
                Assert.True(player.mAlarmTimer > 0);
            });
        }

        [Fact]
        public void ZombieThatCannotSeeThePlayerGoesToAPortalAndBreaksItsBarricade()
        {
            mDisplay.Run(() =>
            {
                DoomCottageGame game = StartGame();
                // behind the wall above the window, level with the player
                DoomCottageGame.Player.Position = new Vector(264, 160, 0);
                // This is the window in the left wall at x 128. It takes 97 hits before the zombie
                // appears, so the zombie's own blows finish the barricade within the 40 second
                // bound.
                Scenery window = SceneryManager.Portals.Single(s => s.X == 128 && s.Y == 208);
                for (int i = 0; i < 97; i++)
                    window.TakeHit(window.Position);
                // At (100, 160) the zombie is outside the left wall and cannot see the player
                // through it.
                Zombie z = Spawn(game, 100, 160);

                for (float t = 0; t < 40 && !window.Passable; t += Dt)
                    game.Update(Dt);

                Assert.True(window.Passable);
                Assert.Same(window, z.mLastCollidedScenery);
            });
        }

        [Fact]
        public void ShotsKnockAZombieBackAndKillItLeavingCorpseBloodAndScore()
        {
            mDisplay.Run(() =>
            {
                DoomCottageGame game = StartGame();
                Player player = DoomCottageGame.Player;
                Zombie z = Spawn(game, player.X + 50, player.Y);
                // A negative X velocity after one update means the zombie is already walking left,
                // toward the player.
                Assert.True(z.VelocityX < 0);

                // Aiming 2 pixels above the zombie's position still hits it; a rising X velocity
                // 0.2 seconds later shows the knockback.
                player.Fire(new Vector(z.X, z.Y - 2, 0));
                Step(game, 0.2f);
                Assert.True(z.VelocityX > 0);

                for (float t = 0; t < 10 && !z.Dead; t += Dt)
                {
                    player.Fire(new Vector(z.X, z.Y - 2, 0));
                    game.Update(Dt);
                }
                Assert.True(z.Dead);
                // Zombo counts the kills in the current combo.
                Assert.Equal(1, game.Zombo);

                Step(game, 0.3f);
                Assert.Contains(game.Level.Grid.Layer(0).Entities, e => e is HitEffect && e.Active);

                Step(game, 10);
                Assert.True(z.Active);
                // Ten seconds later the combo has been paid and reset: one kill made 100 points.
                Assert.Equal(0, game.Zombo);
                Assert.Equal(100, game.Score);
            });
        }

        [Fact]
        public void ComboStopsAtEightAndTheHudPaysItsSquare()
        {
            mDisplay.Run(() =>
            {
                DoomCottageGame game = StartGame();
                Zombie[] zombies = new Zombie[9];
                for (int i = 0; i < zombies.Length; i++)
                    zombies[i] = game.ZombieManager.NewZombie(new System.Drawing.Point(20 + i * 20, 20));
                game.Update(Dt);

                foreach (Zombie z in zombies)
                    z.Die();
                // There are nine kills, but the combo stops counting at 8.
                Assert.Equal(8, game.Zombo);

                Step(game, 5);
                // 9 kills at 100 each, times 8 squared, makes 900 * 64 = 57,600.
                Assert.Equal(900 * 64, game.Score);
            });
        }

        [Fact]
        public void KillAfterThirtySecondsWithoutAShotPaysThePaxBonus()
        {
            mDisplay.Run(() =>
            {
                DoomCottageGame game = StartGame();
                Zombie z = Spawn(game, 20, 20);
                // 31 seconds since the last shot is more than the 30 the bonus needs.
                game.mPaxCounter = 31;

                z.Die();
                Assert.Equal(0, game.Pax);

                Step(game, 5);
                // The kill pays its 100 points plus a 32 point bonus.
                Assert.Equal(100 + 32, game.Score);
            });
        }

        [Fact]
        public void AZombieOutsideTheWallCannotHurtThePlayerJustInside()
        {
            mDisplay.Run(() =>
            {
                DoomCottageGame game = StartGame();
                Player player = DoomCottageGame.Player;
                // The player stands at x 142, just inside the left wall at x 128, and the zombie
                // is at x 125, just outside it, nearly on the same row.
                player.Position = new Vector(142, 303, 0);
                Spawn(game, 125, 301);

                Step(game, 6);

                Assert.Equal(1, player.mHealth);
            });
        }

        [Fact]
        public void FurnitureDropsAfterSixtySecondsIntoTheLevelAndLandsOnAZombieButLeavesTheCarriedPiece()
        {
            mDisplay.Run(() =>
            {
                DoomCottageGame game = StartGame();
                Player player = DoomCottageGame.Player;
                // carried, as the game makes a piece the player picks up
                Scenery chair = SceneryManager.Furniture[0];
                // The chair is deactivated and set as carried, so the drop must skip it.
                chair.Active = false;
                player.CarriedScenery = chair;
                int pieces = SceneryManager.Furniture.Count;

                // The loop stops as soon as a new piece is added, or after 61 seconds.
                for (float t = 0; t < 61 && SceneryManager.Furniture.Count == pieces; t += Dt)
                    game.Update(Dt);
                Scenery piece = SceneryManager.Furniture.Last();
                Assert.NotSame(chair, piece);
                Assert.Same(chair, player.CarriedScenery);
                // The dropped piece must be added to the layer exactly once.
                Assert.Equal(1, game.Level.Grid.Layer(0).Entities.Count(e => e == piece));

                // It falls for about 56 frames; the zombie comes under it just before it lands.
                Step(game, 1);
                // The zombie is placed 8 pixels right of the piece and 4 pixels above it, in the
                // path of its fall. The loop of up to 200 updates, about 4 seconds, ends once the
                // zombie is dead.
                Zombie z = Spawn(game, piece.X + 8, piece.Y - 4);
                for (int i = 0; i < 200 && !z.Dead; i++)
                    game.Update(Dt);

                Assert.True(z.Dead);
                Assert.Equal(1, game.Zombo);
            });
        }
    }
}
