using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using DoomCottage;
using Jalromex.Input;
using Jalromex.World;
using SdlDotNet.Core;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The player's jobs on the shipped level, driven through the game's own input handling and
    /// update, one frame of 0.02 s at a time.
    /// </summary>
    [Collection("Display")]
    public class PlayerTests
    {
        const float cFrame = 0.02f;
        readonly Display mDisplay;

        public PlayerTests(Display display)
        {
            mDisplay = display;
        }

        /// <summary>
        /// Starts the game on the shipped level, as Program does, and lets the camera settle on
        /// the player.
        /// </summary>
        void Play(Action<DoomCottageGame, Player> test)
        {
            mDisplay.Run(() =>
            {
                DoomCottageGame game = Display.StartGame();
                for (int i = 0; i < 30; i++)
                    Frame(game, false, false, DoomCottageGame.Player.Position.X, DoomCottageGame.Player.Position.Y);
                test(game, DoomCottageGame.Player);
            });
        }

        /// <summary>
        /// SDL reads the buttons from the X server; the test sets them in the game's mouse recorder
        /// as its Update would, with the cursor over the given world point.
        /// </summary>
        static void Frame(DoomCottageGame game, bool left, bool right, float worldX, float worldY)
        {
            MouseStateRecorder mouse = Program.Instance.Mouse;
            SetField(mouse, "mPrevLButtonDown", mouse.LButtonHeld);
            SetField(mouse, "mPrevRButtonDown", mouse.RButtonHeld);
            SetField(mouse, "mCurrLButtonDown", left);
            SetField(mouse, "mCurrRButtonDown", right);
            Rectangle window = game.Camera.GetScreenWindowInWorldCoords(new Size(800, 600));
            mouse.X = (int)Math.Round((worldX - window.X) * game.Camera.Zoom);
            mouse.Y = (int)Math.Round((worldY - window.Y) * game.Camera.Zoom);
            Assert.False(game.Update(cFrame));
            game.Draw();
        }

        static void SetField(MouseStateRecorder mouse, string name, bool value)
        {
            typeof(MouseStateRecorder).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mouse, value);
        }

        /// <summary>
        /// Holds the left button over the point until the condition holds; false when it never
        /// does within the frames given.
        /// </summary>
        static bool WalkUntil(DoomCottageGame game, float worldX, float worldY, Func<bool> condition, int frames)
        {
            for (int i = 0; i < frames && !condition(); i++)
                Frame(game, true, false, worldX, worldY);
            Frame(game, false, false, worldX, worldY);
            return condition();
        }

        static void Click(DoomCottageGame game, bool left, float worldX, float worldY)
        {
            Frame(game, left, !left, worldX, worldY);
            Frame(game, false, false, worldX, worldY);
        }

        [Fact]
        public void LeftButtonWalksDoubleClickRunsOnStaminaAndWallsBlock()
        {
            Play((game, player) =>
            {
                float startX = player.Position.X;
                float cameraX = game.Camera.Position.X;
                Assert.True(WalkUntil(game, startX + 40, player.Position.Y, () => player.Position.X > startX + 36, 100));
                Assert.True(game.Camera.Position.X > cameraX + 30);
                Assert.False(player.Running);

                // Two presses within 0.3 s, then held: running drains stamina.
                Click(game, true, player.Position.X, player.Position.Y - 100);
                for (int i = 0; i < 20; i++)
                    Frame(game, true, false, player.Position.X, player.Position.Y - 100);
                Assert.True(player.Running);
                Assert.True(player.mStamina < 1);

                // The wall at y 132 above stops the walk toward (288, 100).
                WalkUntil(game, 288, 100, () => false, 200);
                Assert.InRange(player.Position.Y, 140, 150);
            });
        }

        [Fact]
        public void TheGameRunsOnALevelWithoutScenery()
        {
            Play((game, player) =>
            {
                SceneryManager.Scenery.Clear();
                Frame(game, false, false, player.Position.X, player.Position.Y);
            });
        }

        [Fact]
        public void RightButtonShootsAShellThatKnocksAZombieBackAndNothingWithoutAmmo()
        {
            Play((game, player) =>
            {
                Zombie zombie = game.ZombieManager.NewZombie(new Point(player.X + 60, player.Y));
                int ammo = player.Ammo;
                bool knockedBack = false;
                for (int i = 0; i < 300 && !zombie.Dead; i++)
                {
                    Frame(game, false, true, zombie.Position.X, zombie.Position.Y - 2);
                    // A hit sets the zombie's velocity to 1% of the bullet's, away from the player.
                    knockedBack |= zombie.Velocity.X > 0 && zombie.Velocity.X <= 0.081f;
                }
                Assert.True(knockedBack);
                Assert.True(zombie.Dead);
                Assert.InRange(ammo - player.Ammo, 6, 8);
                Frame(game, false, false, player.Position.X, player.Position.Y);

                player.Ammo = 0;
                for (int i = 0; i < 40; i++)
                    Frame(game, false, true, zombie.Position.X, zombie.Position.Y - 8);
                Assert.Equal(0, player.Ammo);
                Assert.DoesNotContain(game.Level.Grid.Layer(0).Entities, e => e is Bullet && e.Active);
            });
        }

        [Fact]
        public void FurnitureIsCarriedDroppedAndSmashedIntoPickupsWorthThree()
        {
            Play((game, player) =>
            {
                Scenery chair = SceneryManager.Furniture.First(s => s.X == 240 && s.Y == 224);
                Vector centre = chair.GetCentreV();
                // Within reach (20) from below: furniture pushes him out of its box.
                Assert.True(WalkUntil(game, centre.X, centre.Y + 16, () => chair.DistanceToPlayer() < 20, 200));

                Click(game, true, centre.X, centre.Y);
                Assert.Same(chair, player.CarriedScenery);
                Assert.False(chair.Active);

                // Dropped on a neighbouring tile whose centre is within reach and clear of him.
                GridLayer layer = game.Level.Grid.Layer(0);
                Point tile = layer.WorldToTile(player.Position);
                Point drop = Enumerable.Range(0, 9)
                    .Select(n => new Point((tile.X - 1 + n % 3) * 16 + 8, (tile.Y - 1 + n / 3) * 16 + 8))
                    .First(p => (new Vector(p.X, p.Y, 0) - player.Position).Length < 19.5f &&
                                !new Rectangle(p.X - 8, p.Y - 8, 16, 16).IntersectsWith(player.Box()));
                Click(game, false, drop.X, drop.Y);
                Assert.Null(player.CarriedScenery);
                Assert.True(chair.Active);
                Assert.Equal(new Point(drop.X - 8, drop.Y + 8), new Point(chair.X, chair.Y));

                Click(game, false, drop.X, drop.Y);
                Assert.False(chair.Active);
                for (int i = 0; i < 60; i++)
                    Frame(game, false, false, player.Position.X, player.Position.Y);
                Pickup[] pickups = game.Level.Grid.Layer(0).Entities.OfType<Pickup>().Where(p => p.Active).ToArray();
                Assert.Contains(pickups, p => p.PickupType == PickupType.Shot);
                Assert.Contains(pickups, p => p.PickupType == PickupType.Plank);
                Assert.All(pickups, p => Assert.Equal(0, p.Position.Z));

                Pickup shell = pickups.Where(p => p.PickupType == PickupType.Shot).OrderBy(p => (p.Position - player.Position).Length).First();
                int ammo = player.Ammo;
                int planks = player.Planks;
                Assert.True(WalkUntil(game, shell.Position.X, shell.Position.Y, () => !shell.Active, 200));
                Assert.Equal(0, (player.Ammo - ammo) % 3);
                Assert.True(player.Ammo > ammo);
                Assert.Equal(0, (player.Planks - planks) % 3);
            });
        }

        [Fact]
        public void HoldingOnABrokenDoorRepairsItWithPlanksAndRightClickClosesAndOpensIt()
        {
            Play((game, player) =>
            {
                Door door = (Door)SceneryManager.Doors.First(d => d.X == 256 && d.Y == 132);
                Assert.Equal(0, door.Health);
                Assert.True(WalkUntil(game, 260, 144, () => door.DistanceToPlayer() < 18, 300));

                int planks = player.Planks;
                Vector centre = door.GetCentreV();
                for (int i = 0; i < 50; i++)
                    Frame(game, true, false, centre.X, centre.Y);
                Frame(game, false, false, centre.X, centre.Y);
                Assert.InRange(planks - player.Planks, 3, 5);
                Assert.Equal(2 * (planks - player.Planks), door.Health);

                Assert.True(door.IsOpen);
                Click(game, false, centre.X, centre.Y);
                Assert.False(door.IsOpen);
                centre = door.GetCentreV();
                Click(game, false, centre.X, centre.Y);
                Assert.True(door.IsOpen);
            });
        }

        [Fact]
        public void AZombieHurtsThePlayerRaisesTheAlarmAndHeartRateUntilHeDies()
        {
            Play((game, player) =>
            {
                game.ZombieManager.NewZombie(new Point(player.X + 12, player.Y));
                for (int i = 0; i < 200 && player.mHealth == 1; i++)
                    Frame(game, false, false, player.Position.X, player.Position.Y);
                Assert.True(player.mHealth < 1);
                Assert.True(player.mAlarmTimer > 0);
                Assert.True(player.HeartRate > 1);
                Assert.False(player.Dead);

                for (int i = 0; i < 1500 && !player.Dead; i++)
                    Frame(game, false, false, player.Position.X, player.Position.Y);
                Assert.True(player.Dead);
                Assert.Equal(0, player.mHealth);
                Frame(game, false, false, player.Position.X, player.Position.Y);
                Assert.True(game.mDoomTimer > 0);
            });
        }
    }
}
