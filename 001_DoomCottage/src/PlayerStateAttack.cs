/*
 * Player firing state. On entry it picks one of five fire animations from the vertical facing and
 * stops the player. Each update then allows further shots until the animation ends, and then
 * returns the idle state's name.
 */
using SdlDotNet.Core;

namespace DoomCottage
{
    class PlayerStateAttack : PlayerState
    {
        public PlayerStateAttack(Player player, string name)
            : base(player, name)
        {
            player.AddAnim("fire-d");
            player.AddAnim("fire-dr");
            player.AddAnim("fire-r");
            player.AddAnim("fire-ur");
            player.AddAnim("fire-u");
        }

        public override void onEnter()
        {
 	        base.onEnter();
            // Only Facing.Y is tested, so facing left and facing right pick the same animation.
            // For example, Y 0.5 plays fire-dr and Y -0.5 plays fire-ur.
            if (player.Facing.Y > 0.92)
            {
                player.PlayAnim("fire-d");
            }
            else if (player.Facing.Y > 0.38)
            {
                player.PlayAnim("fire-dr");
            }
            else if (player.Facing.Y > -0.38)
            {
                player.PlayAnim("fire-r");
            }
            else if (player.Facing.Y > -0.92)
            {
                player.PlayAnim("fire-ur");
            }
            else
            {
                player.PlayAnim("fire-u");
            }
            player.VelocityX = 0.0f;
            player.VelocityY = 0.0f;
        }

        public override string Update(float TimeInterval)
        {
            if (player.CurrentAnimation.IsFinished() == true)
            {
                // Returned before CheckForShooting, so no shot is taken on the update where the
                // animation ends.
                return "idle";
            }

            player.CheckForShooting();

            return base.Update(TimeInterval);
        }
    }
}
