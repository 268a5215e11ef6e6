/*
 * An editor window that shows a tileset image. The user can zoom it, pan it with the middle
 * button, and either pick a rectangle of tiles or paint collision. Each HandleInput call converts
 * the mouse to tile coordinates and runs a small mode machine. Once a press starts a drag,
 * mStealFocus keeps the following input with this window until the buttons are released, and the
 * outcome goes to the manager as TileViewer messages. Draw renders the image, the optional
 * collision overlay and the picked rectangle. ReceiveMessage handles the three toolbar buttons the
 * constructor adds.
 */
using System;
using System.Drawing;
using Jalromex.Drawing;
using Jalromex.Debugging;
using SdlDotNet.Audio;
using Jalromex.UI;
using Jalromex.Input;
using Jalromex.World;

namespace Jalromex.Editors
{
    /// <summary>
    /// Carries the tileset the window shows. The window's TileSet property reads and writes through
    /// this object, so replacing it here changes what is displayed.
    /// </summary>
    public class MapEditorTileSetWindowInitData : WindowInitData
    {
        TileSet mTileSet;
        public TileSet TileSet
        {
            get { return mTileSet; }
            set { mTileSet = value; }
        }
    }

    public class MapEditorTileSetWindow : Window
    {
        /// <summary>
        /// The values this window's own buttons send as data1, decoded in ReceiveMessage.
        /// </summary>
        private enum TileSetWindowMessages
        {
            ZoomIn,
            ZoomOut,
            CollisionOn,
            CollisionOff
        }
        private MapEditorTileSetWindowInitData mData;

        /// <summary>
        /// The screen area inside the frame where tiles appear: 2 pixels in from each side and 14
        /// down from the top. HandleInput and Draw apply the same offsets.
        /// </summary>
        private Rectangle ViewPane { get { Point p = WorldPosition; return new Rectangle(p.X+2, WorldPosition.Y + 14, Width - 4, Height - 16); } }

        private MapEditor mEditor;
        private float mZoom = 1;
        /// <summary>
        /// The picked rectangle in tile units. An X of -1 means nothing is picked, and Draw skips
        /// the outline.
        /// </summary>
        private Rectangle mTileRect = new Rectangle();
        /// <summary>
        /// The pan offset in screen pixels, added to the image's position. Middle-button dragging
        /// subtracts the mouse movement from it.
        /// </summary>
        private Point mOffset = new Point(-10, -10);
        /// <summary>
        /// While true, HandleInput first continues the ongoing pan, pick or paint before the base
        /// window sees the input.
        /// </summary>
        private bool mStealFocus;
        private int mMouseTileX, mMouseTileY;
        /// <summary>
        /// The tile where the current pick or paint stroke began; it is the fixed corner of the
        /// picked rectangle.
        /// </summary>
        private int mPinTileX, mPinTileY;
        private bool mCollisionMode;
        private bool mDrag;

        public TileSet TileSet
        {
            get { return mData.TileSet; }
            set { mData.TileSet = value; }
        }

        public MapEditorTileSetWindow(Jalromex.UI.UI manager, Rectangle rect, MapEditorTileSetWindowInitData initData, MapEditor editor)  : base(manager, rect, initData)
        {
            mData = initData;
            mTileRect.X = -1;
            mEditor = editor;

            // Three 10 pixel buttons sit along the top border, starting at the window's horizontal
            // middle and spaced 14 pixels apart.
            int cx = Width / 2 - manager.BaseWindowImage.Border;

            ButtonInitData bind = new ButtonInitData();
            bind.OnPressedMessage = MessageType.User;
            bind.OnReleasedMessage = MessageType.User;
            bind.OnReleasedMessageData1 = (int)TileSetWindowMessages.CollisionOff;
            bind.OnPressedMessageData1 = (int)TileSetWindowMessages.CollisionOn;
            bind.Parent = this;
            bind.Name = "ToggleCollisionMode";
            // The collision button sends CollisionOn when pressed and CollisionOff when released,
            // and it is sticky. The zoom buttons are not sticky and send only on release.
            bind.Sticky = true;
            bind.Tooltip = "Toggle Collision Mode";
            int s = 10;
            Button bin = new Button(manager, new Rectangle(cx, manager.BaseWindowImage.Border, s, s), bind);
            AddWidget(bin);

            cx += 14;

            ButtonInitData outd = new ButtonInitData();
            outd.OnReleasedMessage = MessageType.User;
            outd.OnReleasedMessageData1 = (int)TileSetWindowMessages.ZoomOut;
            outd.Parent = this;
            outd.Name = "ZoomOut";
            outd.Sticky = false;
            outd.Tooltip = "Zoom Out";
            int outs = 10;
            Button outb = new Button(manager, new Rectangle(cx, manager.BaseWindowImage.Border, outs, outs), outd);
            AddWidget(outb);

            cx += 14;

            ButtonInitData ind = new ButtonInitData();
            ind.OnReleasedMessage = MessageType.User;
            ind.OnReleasedMessageData1 = (int)TileSetWindowMessages.ZoomIn;
            ind.Parent = this;
            ind.Name = "ZoomIn";
            ind.Sticky = false;
            ind.Tooltip = "Zoom In";
            int inns = 10;
            Button inb = new Button(manager, new Rectangle(cx, manager.BaseWindowImage.Border, inns, inns), ind);
            AddWidget(inb);

        }

        public override void Update()
        {
            base.Update();
        }

        public override bool HandleInput(Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
            int pinOffsetX = 0, pinOffsetY = 0;

            // To find the tile, subtract the pane corner and the pan offset, then divide by the
            // zoomed tile size. Example: 16 pixel tiles at zoom 2, with the mouse 70 pixels into
            // the image, give tile 70/32 = 2 and pinOffsetX = (70 - 64)/2 = 3 unzoomed pixels
            // inside that tile.
            if (TileSet != null)
            {
                Point p = WorldPosition;
                p.X += 2;
                p.Y += 14;

                float mx, my;
                mx = (mouse.X) - p.X - mOffset.X;
                my = (mouse.Y) - p.Y - mOffset.Y;
                mMouseTileX = (int)(mx / (TileSet.TileWidth * mZoom));
                mMouseTileY = (int)(my / (TileSet.TileHeight * mZoom));

                pinOffsetX = (int)(mx - (mMouseTileX * (TileSet.TileWidth * mZoom)));
                pinOffsetY = (int)(my - (mMouseTileY * (TileSet.TileHeight * mZoom)));
                pinOffsetX = (int)(pinOffsetX / mZoom);
                pinOffsetY = (int)(pinOffsetY / mZoom);

                // Tile coordinates are clamped into the tileset, so a drag past the edge keeps
                // using the border tile. The pixel offsets were computed before the clamp and stay
                // as they were.
                if (mMouseTileX < 0)
                {
                    mMouseTileX = 0;
                }
                if (mMouseTileX >= TileSet.Width)
                {
                    mMouseTileX = TileSet.Width - 1;
                }

                if (mMouseTileY < 0)
                {
                    mMouseTileY = 0;
                }
                if (mMouseTileY >= TileSet.Height)
                {
                    mMouseTileY = TileSet.Height - 1;
                }
            }


            if (mStealFocus)
            {
                // While panning, the offset follows the mouse movement and the recorded mouse
                // position is set back to the previous one, so the move is consumed each call.
                // Releasing the middle button ends the pan.
                if (mDrag)
                {
                    if (!mouse.MButtonHeld)
                    {
                        mStealFocus = false;
                        mDrag = false;
                    }
                    else
                    {
                        mOffset.X -= mouse.Movement.X;
                        mOffset.Y -= mouse.Movement.Y;
                        SdlDotNet.Input.Mouse.MousePositionChange = new Point(-mouse.Movement.X, -mouse.Movement.Y);
                        mouse.Position = new Point(mouse.PrevX, mouse.PrevY);

                        return true;
                    }
                }
                else if (mCollisionMode)
                {

                    // While a button is held, every call paints: Set for the left button, Unset
                    // for the right. The tile and the in-tile pixel offset travel packed in a
                    // Rectangle as X, Y, Width and Height.
                    if (mouse.LButtonHeld || mouse.RButtonHeld)
                    {
                        mPinTileX = mMouseTileX;
                        mPinTileY = mMouseTileY;

                        Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.TileViewer, mouse.LButtonHeld? (int)MapEditor.MapTileSetWindowMessages.SetCollision: (int)MapEditor.MapTileSetWindowMessages.UnsetCollision, new Rectangle(mMouseTileX, mMouseTileY, pinOffsetX, pinOffsetY));
                        return true;
                    }
                    else if (!mouse.RButtonHeld && !mouse.LButtonHeld)
                    {
                        mStealFocus = false;
                        Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.TileViewer, (int)MapEditor.MapTileSetWindowMessages.CollisionDrawingEnd, mTileRect);
                        mTileRect.X = -1;
                    }
                }
                else
                {
                    // The picked rectangle spans the pin and the current tile inclusively,
                    // whichever way the mouse moved. Example: pin at 5 and mouse at 3 give X 3 and
                    // Width 5 - 3 + 1 = 3.
                    if (mouse.RButtonHeld)
                    {
                        if (mMouseTileX >= mPinTileX)
                        {
                            mTileRect.X = mPinTileX;
                            mTileRect.Width = (mMouseTileX - mPinTileX) + 1;
                        }
                        else
                        {
                            mTileRect.X = mMouseTileX;
                            mTileRect.Width = (mPinTileX - mMouseTileX) + 1;
                        }

                        if (mMouseTileY >= mPinTileY)
                        {
                            mTileRect.Y = mPinTileY;
                            mTileRect.Height = (mMouseTileY - mPinTileY) + 1;
                        }
                        else
                        {
                            mTileRect.Y = mMouseTileY;
                            mTileRect.Height = (mPinTileY - mMouseTileY) + 1;
                        }
                        return true;
                    }
                    else if (!mouse.RButtonHeld && !mouse.LButtonHeld)
                    {
                        mStealFocus = false;
                        Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.TileViewer, (int)MapEditor.MapTileSetWindowMessages.GrabTiles, mTileRect);
                        mTileRect.X = -1;
                    }
                }
            }

            // This is reached whenever no ongoing drag returned early. A new press inside the pane
            // can then start one of the three modes.
            bool result = base.HandleInput(keys, mouse);

            if (ViewPane.Contains(mouse.Position))
            {
                // The middle button starts a pan in any mode and beats the other buttons in the
                // same frame.
                if (mouse.MButtonJustPressed)
                {
                    result = true;
                    mStealFocus = true;
                    mDrag = true;
                }
                else if (mCollisionMode)
                {
                    if (mouse.LButtonJustPressed || mouse.RButtonJustPressed)
                    {
                        // A stroke opens with CollisionDrawingStart followed at once by the first
                        // Set or Unset, so the press itself paints the first tile.
                        Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.TileViewer, (int)MapEditor.MapTileSetWindowMessages.CollisionDrawingStart, new Rectangle(mMouseTileX, mMouseTileY, pinOffsetX, pinOffsetY));

                        Manager.SendMessage(this, null, MessageType.User, (int)MapEditor.MapEditorMessages.TileViewer, mouse.LButtonJustPressed ? (int)MapEditor.MapTileSetWindowMessages.SetCollision : (int)MapEditor.MapTileSetWindowMessages.UnsetCollision, new Rectangle(mMouseTileX, mMouseTileY, pinOffsetX, pinOffsetY));

                        mPinTileX = mMouseTileX;
                        mPinTileY = mMouseTileY;


                        result = true; mStealFocus = true;
                        mDrag = false;
                    }
                }
                else
                {
                    // A right press starts a pick with a one-tile rectangle pinned at the tile
                    // under the mouse.
                    if (mouse.RButtonJustPressed)
                    {
                        mDrag = false;
                        mStealFocus = true;
                        mTileRect.X = mMouseTileX;
                        mTileRect.Y = mMouseTileY;
                        mTileRect.Width = 1;
                        mTileRect.Height = 1;
                        mPinTileX = mMouseTileX;
                        mPinTileY = mMouseTileY;

                        result = true;
                    }
                }
            }
            return result;
        }

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            // Everything up to EndMask is clipped to the view pane.
            StartMask(ViewPane);
            if (TileSet != null )
            {
                if ((TileSet.Surface != null))
                {
                    Point p = GetRelativePos(location);
                    // The image is scaled by the whole-number zoom and shifted by the pan offset.
                    // The 2 and 14 match ViewPane's inset but are applied to the relative position
                    // given to Draw.
                    int pw = (int)(TileSet.Surface.Width * mZoom);
                    int ph = (int)(TileSet.Surface.Height * mZoom);
                    Rectangle drawBounds = new Rectangle(2 + p.X + mOffset.X, 14 + p.Y + mOffset.Y, pw, ph);

                    if (TileSet.Sprite != null)
                    {
                        TileSet.Sprite.Draw(new Rectangle(0, 0, TileSet.Surface.Width, TileSet.Surface.Height), drawBounds, color, false, false, 0);
                    }

                    // Each tile with any solid edge gets four untextured triangles fanning from
                    // its centre, one per edge; the texture binding is cleared first. A triangle's
                    // outer corners are red at 0.7 alpha when that edge is solid and fade to the
                    // transparent centre. Otherwise they keep the transparent colour last set at
                    // the centre vertex.
                    if (mEditor.DrawCollision)
                    {
                        Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0);
                        Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_TRIANGLES);
                        int tw = (int)(TileSet.TileWidth * mZoom);
                        int th = (int)(TileSet.TileHeight * mZoom);
                        int tx, ty;
                        for (int i = 0; i < TileSet.Width; i++)
                        {
                            for (int j = 0; j < TileSet.Height; j++)
                            {
                                // Tile data is stored row by row, so column i of row j is entry j
                                // * Width + i.
                                LevelTile.SolidEdges se = TileSet.GetTileData((j * TileSet.Width) + i).mSolid;
                                if (se != LevelTile.SolidEdges.None)
                                {
                                    tx = i * tw;
                                    ty = j * th;

                                    Tao.OpenGl.Gl.glColor4f(0.0f, 0, 0, 0); //transparent
                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx + tw/2, drawBounds.Y + ty + th/2);

                                    if ((se & LevelTile.SolidEdges.Top) != LevelTile.SolidEdges.None)
                                    {
                                        Tao.OpenGl.Gl.glColor4f(1.0f, 0, 0, 0.7f); //red
                                    }
                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx, drawBounds.Y + ty);
                                    
                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx + tw, drawBounds.Y + ty);


                                    Tao.OpenGl.Gl.glColor4f(0.0f, 0, 0, 0); //transparent
                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx + tw/2, drawBounds.Y + ty + th / 2);

                                    if ((se & LevelTile.SolidEdges.Right) != LevelTile.SolidEdges.None)
                                    {
                                        Tao.OpenGl.Gl.glColor4f(1.0f, 0, 0, 0.7f); //red
                                    }
                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx + tw, drawBounds.Y + ty);
                                    
                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx + tw, drawBounds.Y + ty + th);

                                    Tao.OpenGl.Gl.glColor4f(0.0f, 0, 0, 0); //transparent
                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx + tw/2, drawBounds.Y + ty + th / 2);

                                    if ((se & LevelTile.SolidEdges.Bottom) != LevelTile.SolidEdges.None)
                                    {
                                        Tao.OpenGl.Gl.glColor4f(1.0f, 0, 0, 0.7f); //red
                                    }
                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx + tw, drawBounds.Y + ty + th);

                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx, drawBounds.Y + ty + th);

                                    Tao.OpenGl.Gl.glColor4f(0.0f, 0, 0, 0); //transparent
                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx + tw/2, drawBounds.Y + ty + th / 2);

                                    if ((se & LevelTile.SolidEdges.Left) != LevelTile.SolidEdges.None)
                                    {
                                        Tao.OpenGl.Gl.glColor4f(1.0f, 0, 0, 0.7f); //red
                                    }
                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx, drawBounds.Y + ty + th);
                                    Tao.OpenGl.Gl.glVertex2i(drawBounds.X + tx, drawBounds.Y + ty);

                                }
                            }
                        }
                        Tao.OpenGl.Gl.glEnd();
                    }


                    // The picked rectangle is outlined in tile units, scaled back to zoomed pixels
                    // from the image's corner.
                    if (mTileRect.X >= 0)
                    {
                        int x = drawBounds.X + (int)(mTileRect.X * TileSet.TileWidth * mZoom);
                        int y = drawBounds.Y + (int)(mTileRect.Y * TileSet.TileHeight * mZoom);
                        VectorRenderer.DrawRectNow(new Rectangle(x,y,(int)(mTileRect.Width* TileSet.TileWidth * mZoom),(int)(mTileRect.Height * TileSet.TileHeight * mZoom)), color);
                    }

                }

            }
            
            

            EndMask();
        }

        public override bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, object dataObject)
        {
            if (message == MessageType.User)
            {
                switch ((TileSetWindowMessages)data1)
                {
                    case TileSetWindowMessages.CollisionOn:
                        mCollisionMode = true;
                        return true;

                    case TileSetWindowMessages.CollisionOff:
                        mCollisionMode = false;
                        return true;

                    case TileSetWindowMessages.ZoomOut:
                        // Zoom stays a whole number from 1 to 10 and changes by one per click.
                        if (mZoom > 1) { mZoom -= 1; }
                        return true;

                    case TileSetWindowMessages.ZoomIn:
                        if (mZoom < 10) { mZoom += 1; }
                        return true;


                }
            }

            // User messages whose data1 matches no case, and all other messages, go to the base
            // window.
            return base.ReceiveMessage(SourceWidget, message, data1, data2, dataObject);
        }
    }
}
