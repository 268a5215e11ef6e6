using System.Drawing;
using Jalromex.Animationery;
using Jalromex.Entities;
using Jalromex.World;
using SdlDotNet.Core;

namespace DoomCottage
{
    /// <summary>
    /// A shell or plank thrown out of smashed furniture: it flies up, falls back to the ground
    /// under gravity as falling blood does, and lies there until the player walks over it.
    /// </summary>
    public class Pickup : DoomCottageEntity
    {
        PickupType mPickupType;
        // One animation for all pickups, one frame per PickupType.
        Animation mAnim = AnimationResourceHandler.GetAnimation("resources/animations/pickups");

        public PickupType PickupType
        {
            get { return mPickupType; }
        }

        public Pickup(int type, int id, EI_Dynamic initData)
            : base(type, id, initData)
        {
        }

        public void Spawn(Vector position, Vector velocity, PickupType type)
        {
            mPosition = position;
            mVelocity = velocity;
            mPickupType = type;
            Active = true;
            Layer.AddEntityDeferred(this);
        }

        public void PickedUp()
        {
            Active = false;
            Despawn();
        }

        public override void Update(float TimeInterval)
        {
            base.Update(TimeInterval);

            if (mPosition.Z > 0 || mVelocity.Z > 0)
            {
                mVelocity.Z -= 120 * TimeInterval;
                mPosition += mVelocity * TimeInterval;

                if (mPosition.Z < 0)
                {
                    mPosition.Z = 0;
                    mVelocity *= 0;
                }
            }
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            mAnim.DrawScaledBatcher(screenX, screenY - (int)(mPosition.Z * zoom), (int)mPickupType, null, zoom, false, false, color);
        }

        /// <summary>
        /// Pickups skip layer collision, as hit effects do.
        /// </summary>
        public override void UpdateCollision(GridLayer Layer, float TimeInterval)
        {
            return;
        }
    }
}
