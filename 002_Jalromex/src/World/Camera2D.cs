/*
 * Keeps a 2D camera position that eases toward a target point, which follows an entity when one is
 * set, and converts between world and screen coordinates at the current zoom. Update moves the
 * position, and the conversion methods all read that position and Zoom. The view in world units is
 * the screen size divided by Zoom, centred on the position.
 */
using System;
using SdlDotNet.Core;
using Jalromex.Entities;

namespace Jalromex.World
{
    public class Camera2D
    {
        private Entity mTargetEntity;
        private Vector mPosition = new Vector(0, 0, 1);
        public Vector Target = new Vector(0, 0, 1);

        private float mZoom = 1f;

        public Camera2D()
        {
        }

        public Vector Position
        {
            get { return mPosition; }
            set
            {
                mPosition = value;
            }
        }

        public Entity TargetEntity
        {
            get
            {
                return mTargetEntity;
            }
            set
            {
                mTargetEntity = value;
            }
        }

        public float Zoom
        {
            get { return mZoom; }
            // Values of 0 or less are ignored, so the divisions by Zoom below never divide by
            // zero.
            set
            {
                if (value > 0)
                {
                    mZoom = value;
                }
            }
        }

        /// <summary>
        /// Doubles up to 1 and adds 1 above it, then truncates at 1 or more: 0.5 goes to 1, 1 to 2,
        /// 2 to 3, and 0.75 goes to 1.5 and then truncates to 1.
        /// </summary>
        public void ZoomIn()
        {
            if (Zoom <= 1)
            {
                Zoom *= 2;
            }
            else
            {
                Zoom += 1;
            }

            if (Zoom >= 1)
            {
                Zoom = (int)Zoom;
            }
        }

        /// <summary>
        /// Above 2 it subtracts 1 and truncates; otherwise it halves: 3 goes to 2, 2 to 1, 1 to
        /// 0.5, and 2.5 goes to 1.5 and then truncates to 1.
        /// </summary>
        public void ZoomOut()
        {
            if (Zoom - 1 > 1)
            {
                Zoom -= 1;
                Zoom = (int)Zoom;
            }
            else
            {
                Zoom /= 2;
            }
        }

        /// <summary>
        /// A set TargetEntity overrides Target each frame.
        /// </summary>
        public void Update(float TimeInterval)
        {
            if (TargetEntity != null)
            {
                Target = mTargetEntity.Position;
            }

            // Move towards target
            Vector towards = Target - mPosition;

            // Frame count at 60 fps, so the easing is scaled to elapsed time. At 1/60 s, 1 - 0.2^1 =
            // 0.8 of the gap is closed; at 1/30 s, 1 - 0.2^2 = 0.96.
            float perFrame = 60f * TimeInterval;
            float proportion = 1f - (float)Math.Pow(0.2f, perFrame);

            towards *= proportion;

            mPosition += towards;
        }

        public System.Drawing.PointF GetScreenTopLeft(System.Drawing.Size size)
        {
            // Example: an 800 by 600 screen at zoom 2 shows 400 by 300 world units, and a camera
            // at (1000,500) gives a top-left of (800,350).
            int ScreenWidth = (int)(size.Width / Zoom);
            int ScreenHeight = (int)(size.Height / Zoom);

            int halfWidth = ScreenWidth / 2;
            int halfHeight = ScreenHeight / 2;

            System.Drawing.PointF TopLeft = new System.Drawing.PointF(mPosition.X, mPosition.Y);
            TopLeft.X -= halfWidth;
            TopLeft.Y -= halfHeight;

			return TopLeft;
        }

        public System.Drawing.Point GetWorldOrigin(System.Drawing.Size screenSize)
        {
            System.Drawing.PointF TopLeft = GetScreenTopLeft(screenSize);

            // Screen position of world (0,0). In the example above it is (-1600,-700), the
            // top-left scaled by zoom and negated.
            System.Drawing.Point Top = new System.Drawing.Point((int)(-TopLeft.X*Zoom), (int)(-TopLeft.Y*Zoom));
            return Top;
        }

        /// <summary>
        /// Same view size as GetScreenTopLeft, but the corner is truncated to integers.
        /// </summary>
        public System.Drawing.Rectangle GetScreenWindowInWorldCoords(System.Drawing.Size size)
        {
            int ScreenWidth = (int)(size.Width / Zoom);
            int ScreenHeight = (int)(size.Height / Zoom);

            int halfWidth = ScreenWidth / 2;
            int halfHeight = ScreenHeight / 2;

            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(
                (int)(mPosition.X - halfWidth),
                (int)(mPosition.Y - halfHeight),
                ScreenWidth,
                ScreenHeight);

            return rect;
        }

        public System.Drawing.Point WorldToScreen(System.Drawing.Point WorldPosition, System.Drawing.Size screenSize)
        {
            System.Drawing.Point Origin = GetWorldOrigin(screenSize);

            // Continuing the example, world (1000,500) maps to (-1600 + 2000, -700 + 1000) =
            // (400,300), the screen centre.
            return new System.Drawing.Point(
                (int)(Origin.X + WorldPosition.X*Zoom), 
                (int)(Origin.Y + WorldPosition.Y*Zoom));
        }

        public System.Drawing.Point ScreenToWorld(System.Drawing.Point ScreenPosition, System.Drawing.Size screenSize)
        {
            System.Drawing.PointF Origin = GetScreenTopLeft(screenSize);

            // Inverse of WorldToScreen, built from the top-left: screen (400,300) maps to (800 +
            // 200, 350 + 150) = (1000,500).
            return new System.Drawing.Point(
                (int)(Origin.X + ScreenPosition.X/Zoom), 
                (int)(Origin.Y + ScreenPosition.Y/Zoom));
        }
    }
}
