/*
 * Draws the mouse cursor, and, while the player carries a piece of scenery, a half-transparent
 * preview of it snapped to a tile. Both draw passes pick a sprite from mFrame: PreDraw draws the
 * base layer and Draw draws the upper layer plus the carried-item preview. Alpha and mFrame are
 * public and set from outside. The preview uses the camera to turn the mouse into world
 * coordinates, then the player's layer to find the tile.
 */
using System.Drawing;
using SdlDotNet.Graphics;
using SdlDotNet.Core;
using Jalromex;
using Jalromex.Drawing;
using Jalromex.Entities;
using Jalromex.Input;
using Jalromex.Animationery;

namespace DoomCottage
{
    internal class MouseCursorEntity : Entity
    {
        Animation mCursorAnim;
        public int Alpha = 0;
        public int mFrame = 0;

        public MouseCursorEntity(int type, int id, EntityInitialisation initData)
            : base(type, id, initData)
        {
            mCursorAnim = new Animation();

            mCursorAnim.Load("resources/animations/cursor.xml");            
        }       

        public override void PreDraw(int screenX, int screenY, float zoom, System.Drawing.Color color)
        {
            if (mFrame == 0)
                mCursorAnim.DrawScaledBatcher(screenX, screenY, mFrame, null, zoom, false, false, System.Drawing.Color.FromArgb(Alpha, (Program.Instance.Game.mActivatable) ? Color.White : Color.Black));

            if (mFrame == 1)
                mCursorAnim.DrawScaledBatcher(screenX, screenY + 4, 2, null, zoom, false, false, System.Drawing.Color.FromArgb(Alpha, Color.White));
        }

        public override void Draw(int screenX, int screenY, float zoom, Color color)
        {
            if (mFrame == 1)
                mCursorAnim.DrawScaledBatcher(screenX, screenY - 46, mFrame, null, zoom, false, false, System.Drawing.Color.FromArgb(Alpha, Color.White));

            if (DoomCottageGame.Player.CarriedScenery != null)
            {
                MouseStateRecorder ms = Program.Instance.Mouse;

                Rectangle screenWindow = new Rectangle(0, 0, Video.Screen.Width, Video.Screen.Height);
                Rectangle cameraWindow = Program.Instance.Game.Camera.GetScreenWindowInWorldCoords(screenWindow.Size);

                // Converts the mouse from screen pixels to world units by dividing by the camera
                // zoom, then adding the world position of the visible window's corner.
                int worldX = (int)((ms.X - screenWindow.X) / Program.Instance.Game.Camera.Zoom) + cameraWindow.X;
                int worldY = (int)((ms.Y - screenWindow.Y) / Program.Instance.Game.Camera.Zoom) + cameraWindow.Y;

                // select nearest tile that we're "within" and snap to its middle

                Point loc = DoomCottageGame.Player.Layer.WorldToTile(worldX, worldY);

                // Snaps to the centre of the tile under the mouse. For example, with tiles 32
                // wide, column 2 gives 2*32 + 16 = 80. The Y formula, (1+row)*h - h/2, comes out
                // at the same centre.
                int tileX = (loc.X) * DoomCottageGame.Player.Layer.TileSet.TileWidth + 
                    DoomCottageGame.Player.Layer.TileSet.TileWidth / 2;
                int tileY = (1 + DoomCottageGame.Player.Layer.WorldToTile(worldX, worldY).Y) * DoomCottageGame.Player.Layer.TileSet.TileHeight
                    - DoomCottageGame.Player.Layer.TileSet.TileHeight / 2;


                Vector groundPos = new Vector(tileX, tileY, 0);

                groundPos -= DoomCottageGame.Player.Position;

                // The preview shows only when the snapped tile centre is within 20 world units of
                // the player's position.
                if (groundPos.Length < 20)
                {
                    int halfTileWidth = (int)(DoomCottageGame.Player.Layer.TileSet.TileWidth / 2 * zoom);
                    int halfTileHeight = (int)(DoomCottageGame.Player.Layer.TileSet.TileHeight / 2 * zoom);

                    // DrawOrig is called so the preview uses this fixed alpha of 128, not the
                    // scenery's own fade alpha. The half-tile offsets line its origin up with the
                    // snapped tile.
                    DoomCottageGame.Player.CarriedScenery.DrawOrig(
                        screenX - halfTileWidth,
                        screenY + halfTileHeight,
                        zoom,
                        System.Drawing.Color.FromArgb(128, color));
                }
            }
        }

    }
}
