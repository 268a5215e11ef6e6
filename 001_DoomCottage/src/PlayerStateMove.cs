/*
 * Walking state for the player. Each Update steers the velocity straight at the target at the
 * player's speed, keeps the walk animation that matches the current facing, drains stamina while
 * running and plays alternating shoe sounds. It returns "idle" once the target is within 2 units,
 * the other half of the threshold pair with idle's 5 units.
 */
using System;
using Jalromex.AI;
using SdlDotNet.Core;

namespace DoomCottage
{
    class PlayerStateMove : PlayerState
    {
        public PlayerStateMove(Player player, string name)
            : base(player, name)
        {
            player.AddAnim("walk-d");
            player.AddAnim("walk-dr");
            player.AddAnim("walk-r");
            player.AddAnim("walk-ur");
            player.AddAnim("walk-u");
        }

        public override void onEnter()
        {
            base.onEnter();

            SetWalkAnim();
        }

        /// <summary>
        /// The facing bands match the idle state. Passing false keeps the walk cycle running while
        /// the band stays the same, so the animation does not restart every Update.
        /// </summary>
        private void SetWalkAnim()
        {
            if (player.Facing.Y > 0.92)
            {
                player.PlayAnim("walk-d", false);
            }
            else if (player.Facing.Y > 0.38)
            {
                player.PlayAnim("walk-dr", false);
            }
            else if (player.Facing.Y > -0.38)
            {
                player.PlayAnim("walk-r", false);
            }
            else if (player.Facing.Y > -0.92)
            {
                player.PlayAnim("walk-ur", false);
            }
            else
            {
                player.PlayAnim("walk-u", false);
            }
        }

        public override string Update(float TimeInterval)
        {
            if (player.DistanceToTarget <= 2)
            {
                return "idle";
            }

            Vector diff = player.Target - player.Position;
            diff.Normalize();
            // Velocity is the unit direction to the target times Speed, recomputed each Update, so
            // the path follows a moving target.
            diff *= player.Speed;
            player.Velocity = diff;

            SetWalkAnim();

            if (player.Running)
            {
                // Running drains stamina at 0.1 per second of walking.
                player.ReduceStamina(TimeInterval * 0.1f);
            }

            // FreshFrame limits each shoe sound to one play as its frame is entered: the left shoe
            // on frame 0, the right on frame 2.
            if (player.CurrentAnimation.CurrentFrame == 0 && player.CurrentAnimation.FreshFrame)
            {
                Program.Sound.PlayGuyLeftShoe();
            }

            if (player.CurrentAnimation.CurrentFrame == 2 && player.CurrentAnimation.FreshFrame)
            {
                Program.Sound.PlayGuyRightShoe();
            }

            return base.Update(TimeInterval);
        }
    }
}
