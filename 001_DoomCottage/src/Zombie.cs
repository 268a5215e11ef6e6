using System;
using System.Drawing;
using Jalromex.AI;
using Jalromex.Entities;
using Jalromex.World;
using SdlDotNet.Core;

namespace DoomCottage
{
    /// <summary>
    /// Pooled enemy driven by the zombie states. It walks to the player when it sees him, else
    /// through the portals toward him, hammers the barricade it walks into and hurts the player
    /// within reach.
    /// </summary>
    public class Zombie : DoomCottageEntity
    {
        public bool mCanSeePlayer = false;
        public Scenery mLastCollidedScenery = null;

        FiniteStateMachine mStateMachine = new FiniteStateMachine();
        bool mDead = false;
        bool mDrawInPreDraw = false;
        int mHealth;
        float mAttackTimer;
        float mSoundTimer;

        // The portal being walked through: first to its near access point, then to the far one.
        Scenery mPortal = null;
        Vector mPortalNear;
        Vector mPortalFar;
        bool mPortalNearReached;

        const float cSpeed = 0.4f;
        const int cFullHealth = 6;
        const float cReach = 20;

        public Zombie(int type, int id, EI_Dynamic initData)
            : base(type, id, initData)
        {
            mName = "zombie";
            CollisionFlags = CollisionFlags.Dynamic;
            CollidesWith = CollisionFlags.Scenery;

            mStateMachine.AddState(new ZombieStateIdle(this, "idle"));
            mStateMachine.AddState(new ZombieStateMove(this, "move"));
            mStateMachine.AddState(new ZombieStateTakeHit(this, "takehit"));
            mStateMachine.AddState(new ZombieStateDie(this, "die"));
        }

        public override bool IsZombie
        {
            get
            {
                return true;
            }
        }

        public bool Dead
        {
            get
            {
                return mDead;
            }
        }

        /// <summary>
        /// Readies a pooled zombie to walk in; the spawner's MakeDecision gives it its heading.
        /// </summary>
        public override void Reset()
        {
            mDead = false;
            mDrawInPreDraw = false;
            mCanSeePlayer = false;
            mLastCollidedScenery = null;
            mPortal = null;
            mHealth = cFullHealth;
            mAttackTimer = 0;
            mSoundTimer = (float)(Program.Rand.NextDouble() * 10);
            mPosition.Z = 0;
            mStateMachine.Reset("move");
        }

        public bool IsMoving()
        {
            return mStateMachine.GetCurrentStateName() == "move";
        }

        /// <summary>
        /// Line of sight to the player; scenery taller than 28 blocks it, as in the level's
        /// visibility fog.
        /// </summary>
        public void TestVisibility()
        {
            PointF p = new PointF(X, Y);
            PointF pl = new PointF(DoomCottageGame.Player.X, DoomCottageGame.Player.Y);
            mCanSeePlayer = true;
            foreach (Scenery scen in SceneryManager.Scenery)
            {
                if (scen.Active && scen.SceneryHeight > 28 && scen.LineBoxCollision(p, pl))
                {
                    mCanSeePlayer = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Picks where to go and returns the state to enter: idle while a barricade stands in the
        /// way, otherwise move toward the player when seen, else through a portal that leads
        /// nearer to him, first to its near access point, then to the far one.
        /// </summary>
        public string MakeDecision()
        {
            if (AtBarricade())
            {
                Face(mLastCollidedScenery.GetCentreV());
                mVelocity *= 0;
                return "idle";
            }
            mLastCollidedScenery = null;

            Vector target = DoomCottageGame.Player.Position;
            if (mCanSeePlayer)
            {
                mPortal = null;
            }
            else
            {
                if (mPortal == null || (mPortalNearReached && (mPortalFar - Position).Length < 4))
                    PlanPortal();

                if (mPortal != null)
                {
                    if (!mPortalNearReached && (mPortalNear - Position).Length < 4)
                        mPortalNearReached = true;

                    target = mPortalNearReached ? mPortalFar : mPortalNear;
                }
            }

            Face(target);
            mVelocity = mFacing * cSpeed;
            return "move";
        }

        /// <summary>
        /// From the portal just passed (or else the nearest visible one) takes, among the portals
        /// seen from it, the one nearest the player whose far side is nearer him than the zombie
        /// is; none leaves the zombie heading straight for the player.
        /// </summary>
        private void PlanPortal()
        {
            Scenery from = mPortal;
            Scenery next = null;
            if (from == null)
            {
                next = SceneryManager.GetNearestVisiblePortal(Position);
                if (next != null && !LeadsToPlayer(next))
                {
                    from = next;
                    next = null;
                }
            }

            if (from != null)
            {
                foreach (Scenery s in from.VisiblePortals)
                {
                    if (s != from && LeadsToPlayer(s) && (next == null || s.DistanceToPlayer() < next.DistanceToPlayer()))
                        next = s;
                }
            }

            mPortal = next;
            mPortalNearReached = false;
            if (next != null)
            {
                mPortalNear = next.GetNearestAccessPointTo(Position);
                mPortalFar = next.GetOppositeAccessPointTo(Position);
            }
        }

        private bool LeadsToPlayer(Scenery portal)
        {
            Vector player = DoomCottageGame.Player.Position;
            return (portal.GetOppositeAccessPointTo(Position) - player).Length < (Position - player).Length;
        }

        private bool AtBarricade()
        {
            return mLastCollidedScenery != null && mLastCollidedScenery.Active && !mLastCollidedScenery.Passable &&
                (mLastCollidedScenery.GetCentreV() - Position).Length < cReach;
        }

        /// <summary>
        /// A hit knocks the zombie back by the given velocity; the last one kills it.
        /// </summary>
        public void TakeHit(Vector knockback)
        {
            if (mDead)
                return;

            mHealth--;
            if (mHealth <= 0)
            {
                Die();
                return;
            }

            mVelocity = knockback;
            mVelocity.Z = 0;
            mStateMachine.Transition("takehit");
        }

        /// <summary>
        /// Dies once: scores a zombie for the combo and pays the pax bonus, which only a kill with
        /// no shot for 15 s (a falling furniture piece) still holds.
        /// </summary>
        public void Die()
        {
            if (mDead)
                return;

            mDead = true;
            mLastCollidedScenery = null;
            mStateMachine.Transition("die");
            Program.Sound.PlayZombieDieSound(X, Y);
            Program.Instance.Game.PaxBonusGet();
            Program.Instance.Game.ScoreOneZombie();
        }

        public void SetDrawInPreDraw()
        {
            mDrawInPreDraw = true;
        }

        public void FinishedDying()
        {
            Program.Instance.Game.ZombieManager.ZombieDied(this);
        }

        public override void Update(float TimeInterval)
        {
            base.Update(TimeInterval);

            mStateMachine.Update(TimeInterval);
            mCurrentAnimation.Update((int)(TimeInterval * 1000));

            if (mDead)
                return;

            // A waypoint reached mid-walk is a new decision at once.
            if (IsMoving() && !mCanSeePlayer && mPortal != null)
            {
                Vector waypoint = mPortalNearReached ? mPortalFar : mPortalNear;
                if ((waypoint - Position).Length < 4)
                    mStateMachine.Transition(MakeDecision());
            }

            Attack(TimeInterval);

            mSoundTimer -= TimeInterval;
            if (mSoundTimer < 0)
            {
                mSoundTimer = (float)(5 + Program.Rand.NextDouble() * 10);
                if (mCanSeePlayer)
                    Program.Sound.PlayZombieTalkSound(X, Y);
                else
                    Program.Sound.PlayZombieSound(X, Y);
            }
        }

        /// <summary>
        /// About once a second hurts the player within reach whom it can see, else hits the barricade it walked
        /// into until that breaks.
        /// </summary>
        private void Attack(float TimeInterval)
        {
            mAttackTimer -= TimeInterval;
            if (mAttackTimer > 0)
                return;

            Player player = DoomCottageGame.Player;
            Vector toPlayer = player.Position - Position;
            toPlayer.Z = 0;
            if (!player.Dead && mCanSeePlayer && toPlayer.Length < cReach)
            {
                mAttackTimer = (float)(0.5 + Program.Rand.NextDouble());
                Face(player.Position);
                if (toPlayer.Length > 0.0001f)
                    toPlayer.Normalize();
                player.TakeHit(toPlayer);
                return;
            }

            if (AtBarricade())
            {
                mAttackTimer = (float)(0.5 + Program.Rand.NextDouble());
                mLastCollidedScenery.TakeHit(Position);
            }
        }

        /// <summary>
        /// Remembers the portal it walked into as the barricade to hit.
        /// </summary>
        public override void UpdateCollision(GridLayer Layer, float TimeInterval)
        {
            base.UpdateCollision(Layer, TimeInterval);

            foreach (Dynamic d in CollidedWith)
            {
                Scenery s = d as Scenery;
                if (s != null && s.IsPortal)
                    mLastCollidedScenery = s;
            }
        }

        public override void PreDraw(int screenX, int screenY, float zoom, Color color)
        {
            if (mDrawInPreDraw)
                DrawAnim(screenX, screenY, zoom, color);
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            if (!mDrawInPreDraw)
                DrawAnim(screenX, screenY, zoom, color);
        }
    }
}
