/*
 * Base for the player's finite states, plus the idle state. Each state holds the player it drives,
 * and Update returns the name of the state to be in next; the base returns its own Name to stay
 * put. Idle loads its five facing animations up front, picks one from the facing on entry, stops
 * the player, and asks for "move" once the target is more than 5 units away.
 */
using Jalromex;
using Jalromex.AI;

namespace DoomCottage
{
    abstract class PlayerState : FiniteState
    {
        public Player player;

        public PlayerState(Player player, string name)
            : base(name)
        {
            this.player = player;
        }

        public override string Update(float TimeInterval)
        {
            return Name;
        }
    }

    class PlayerStateIdle : PlayerState
    {
        public PlayerStateIdle(Player player, string name)
            : base(player, name)
        {
            player.AddAnim("idle-d");
            player.AddAnim("idle-dr");
            player.AddAnim("idle-r");
            player.AddAnim("idle-ur");
            player.AddAnim("idle-u");
        }

        public override void onEnter()
        {
            base.onEnter();

            // Facing Y bands choose down, down-right, right, up-right or up. Example: facing (0.6,
            // 0.8) has Y 0.8 and plays "idle-dr". Left-facing directions reuse these and are
            // mirrored when drawn.
            if (player.Facing.Y > 0.92)
            {
                player.PlayAnim("idle-d");
            }
            else if (player.Facing.Y > 0.38)
            {
                player.PlayAnim("idle-dr");
            }
            else if (player.Facing.Y > -0.38)
            {
                player.PlayAnim("idle-r");
            }
            else if (player.Facing.Y > -0.92)
            {
                player.PlayAnim("idle-ur");
            }
            else
            {
                player.PlayAnim("idle-u");
            }

            player.VelocityX = 0;
            player.VelocityY = 0;
        }

        public override string Update(float TimeInterval)
        {
            // Move returns to idle at 2 units or less, so the gap up to 5 keeps the two states
            // from switching every frame near the target.
            if (player.DistanceToTarget > 5)
            {
                return "move";
            }

            return base.Update(TimeInterval);
        }
    }
}
