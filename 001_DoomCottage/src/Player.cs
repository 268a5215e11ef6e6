/*
 * Models the player as a state machine with idle, move and attack states, plus timers and counters
 * that input code and zombies drive from outside. Input sets Target and calls Fire. Fire records a
 * wanted shot, and CheckForShooting spends ammo, starts the reload and switches to attack. Zombies
 * call TakeHit, which lowers health and restarts the alarm. Each Update counts down the alarm;
 * while the player is alive it then counts down the reload, refills stamina, turns toward the
 * target and advances the animation and the state machine, in that order.
 */
using System;
using System.Drawing;
using Jalromex.AI;
using Jalromex.Entities;
using Jalromex.World;
using SdlDotNet.Core;

namespace DoomCottage
{
    /// <summary>
    /// The player: walks to a target through the idle/move/attack states, shoots, carries
    /// furniture, and takes hits until dead.
    /// </summary>
    public class Player : DoomCottageEntity
    {
        FiniteStateMachine mFSM = new FiniteStateMachine();
        Vector mTarget = new Vector();
        Vector mFireTarget = new Vector();
        bool mFireWanted = false;
        /// <summary>
        /// Counts down in seconds while the player is alive. A shot needs it at or below zero, so
        /// kReloadTime of 0.5 allows at most two shots per second.
        /// </summary>
        float mReloadTimer = 0;
        bool mRunning = false;
        bool mDead = false;

        /// <summary>
        /// Health and stamina run from 0 to 1. Health falls by kDamagePerHit per hit. Stamina
        /// refills at 0.05 per second while not running, so a full refill from empty takes 20
        /// seconds.
        /// </summary>
        public float mHealth = 1.0f;
        public float mAlarmTimer = 0;
        public float mStamina = 1.0f;

        int mAmmo = 20;
        int mPlanks = 10;
        Scenery mCarriedScenery = null;

        const float kWalkSpeed = 1.0f;
        const float kRunSpeed = 2.0f;
        const float kReloadTime = 0.5f;
        const float kBulletSpeed = 8.0f;
        const float kMuzzleHeight = 20.0f;
        const float kDamagePerHit = 0.1f;
        const float kAlarmTime = 5.0f;

        public Player(int type, int id, EI_Dynamic initData)
            : base(type, id, initData)
        {
            mName = "player";
            CollisionFlags = CollisionFlags.player;
            CollidesWith = CollisionFlags.Scenery;

            mFSM.AddState(new PlayerStateIdle(this, "idle"));
            mFSM.AddState(new PlayerStateMove(this, "move"));
            mFSM.AddState(new PlayerStateAttack(this, "attack"));
            mFSM.Reset("idle");
        }

        public Vector Target
        {
            get { return mTarget; }
            set { mTarget = value; }
        }

        public float DistanceToTarget
        {
            get
            {
                // Only ground distance counts: Z is dropped, so a height difference never keeps
                // the player from reaching the target.
                Vector diff = mTarget - mPosition;
                diff.Z = 0;
                return diff.Length;
            }
        }

        public float Speed
        {
            get { return mRunning ? kRunSpeed : kWalkSpeed; }
        }

        public bool Running
        {
            get { return mRunning; }
        }

        public bool Dead
        {
            get { return mDead; }
        }

        public int Ammo
        {
            get { return mAmmo; }
            set { mAmmo = value; }
        }

        public int Planks
        {
            get { return mPlanks; }
            set { mPlanks = value; }
        }

        public Scenery CarriedScenery
        {
            get { return mCarriedScenery; }
            set { mCarriedScenery = value; }
        }

        /// <summary>
        /// Beats faster as health drops, and faster still while the alarm runs.
        /// </summary>
        public float HeartRate
        {
            // Ranges from 1 at full health with no alarm up to 4 at zero health with the alarm
            // running; at health 0.5 with the alarm running it is 1 + 1 + 1 = 3.
            get { return 1.0f + (1.0f - mHealth) * 2.0f + (mAlarmTimer > 0 ? 1.0f : 0.0f); }
        }

        /// <summary>
        /// The target is kept inside the layer.
        /// </summary>
        public void SetTarget(Point target, GridLayer layer, DynamicCollision objects)
        {
            // Right and bottom are the last pixel inside the layer. For a layer 40 tiles of 32
            // pixels wide, right is 1279, so a target at x = 1500 becomes 1279 and one at -5
            // becomes 0.
            int right = layer.Width * layer.TileSet.TileWidth - 1;
            int bottom = layer.Height * layer.TileSet.TileHeight - 1;
            mTarget = new Vector(Math.Max(0, Math.Min(target.X, right)), Math.Max(0, Math.Min(target.Y, bottom)), 0);
        }

        public void SetRun()
        {
            // With no stamina left a run request is ignored; ReduceStamina ends a run when stamina
            // reaches zero.
            if (mStamina > 0)
            {
                mRunning = true;
            }
        }

        public void StopRun()
        {
            mRunning = false;
        }

        public void ReduceStamina(float amount)
        {
            mStamina -= amount;
            if (mStamina <= 0)
            {
                mStamina = 0;
                StopRun();
            }
        }

        /// <summary>
        /// Called every frame while fire is held; the shot itself is taken by CheckForShooting.
        /// </summary>
        public void Fire(Vector worldTarget)
        {
            if (mDead)
            {
                return;
            }

            mFireTarget = worldTarget;
            mFireWanted = true;

            // Outside the attack state the shot is tried at once. Inside it, only a later
            // CheckForShooting call can take the shot, with mFireWanted still set.
            if (mFSM.GetCurrentStateName() != "attack")
            {
                CheckForShooting();
            }
        }

        /// <summary>
        /// Takes a shot when fire is held, the gun is reloaded and a shell is left; each shot
        /// (re)enters the attack state facing the target.
        /// </summary>
        public void CheckForShooting()
        {
            if (mFireWanted && mReloadTimer <= 0 && mAmmo > 0)
            {
                Face(mFireTarget);

                mFSM.Transition("attack");

                mAmmo--;
                mReloadTimer = kReloadTime;

                // The bullet starts kMuzzleHeight above the player's ground position and moves
                // along the facing just set, scaled by kBulletSpeed. The smoke puff starts 8 units
                // further along that facing.
                Vector muzzle = new Vector(mPosition.X, mPosition.Y, kMuzzleHeight);
                BulletManager.Fire(muzzle, mFacing * kBulletSpeed);
                Program.Sound.PlayShotGunSound();
                HitEffectManager.SmokePuff(muzzle + mFacing * 8, mFacing * 20);
            }

            // Cleared whether or not a shot was taken, so a wanted shot lasts only until the next
            // check and must be requested again after it.
            mFireWanted = false;
        }

        /// <summary>
        /// A zombie's blow: costs a fixed share of health, knocks back and raises the alarm;
        /// at zero health the player dies.
        /// </summary>
        public void TakeHit(Vector knockback)
        {
            if (mDead)
            {
                return;
            }

            ApplyPush(knockback);
            mHealth -= kDamagePerHit;

            // The alarm sound plays only when no alarm is running, but every hit restarts the
            // five-second timer, so hits in quick succession give a single alarm sound.
            if (mAlarmTimer <= 0)
            {
                Program.Sound.PlayGuyAlarm();
            }
            mAlarmTimer = kAlarmTime;

            if (mHealth <= 0)
            {
                mHealth = 0;
                // Once dead, TakeHit and Fire return at once, and Update stops after the alarm
                // countdown.
                mDead = true;
                mVelocity *= 0;
                Program.Sound.PlayGuyDies();
            }
            else
            {
                Program.Sound.PlayGuyHurt();
            }
        }

        public override void Update(float TimeInterval)
        {
            base.Update(TimeInterval);

            if (mAlarmTimer > 0)
            {
                // Counted before the dead check, so the alarm, and with it HeartRate, still winds
                // down after death.
                mAlarmTimer -= TimeInterval;
            }

            if (mDead)
            {
                return;
            }

            if (mReloadTimer > 0)
            {
                mReloadTimer -= TimeInterval;
            }

            if (!mRunning && mStamina < 1.0f)
            {
                mStamina = Math.Min(1.0f, mStamina + TimeInterval * 0.05f);
            }

            // The walking direction becomes the facing before the states pick their animation.
            if (mFSM.GetCurrentStateName() != "attack" && DistanceToTarget > 2)
            {
                // Within 2 units of the target, and throughout the attack state, the facing is
                // left as it was.
                Face(mTarget);
            }

            // The animation advances in whole milliseconds before the state machine runs, so 0.016
            // s becomes 16.
            mCurrentAnimation.Update((int)(TimeInterval * 1000));
            mFSM.Update(TimeInterval);
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            DrawAnim(screenX, screenY, zoom, color);
        }
    }
}
