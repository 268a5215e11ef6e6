/*
 * A container with a framed background, a clipped title line and an optional close button. A left
 * press that no child takes starts a drag. The press point picks the edge, corner, title bar or
 * centre, and WindowDragStart goes to the parent from the init data. While the button is held,
 * each frame moves or resizes the window, sends OnResize to every child and takes all input.
 * Releasing the button sends WindowDragEnd. A Close message removes the window from the manager.
 */
using System;
using System.Drawing;
using Jalromex.Input;

namespace Jalromex.UI
{
    public class Window : WidgetContainer
    {
        public string Title { get { return mData.Title; } }
        public bool AlwaysOnTop { get { return mData.AlwaysOnTop; } }

        WindowInitData mData;

        /// <summary>
        /// This inset, in pixels, separates the resize edge band from the inner area in
        /// GetDragArea.
        /// </summary>
        static readonly int mBorderSize = 4;
        /// <summary>
        /// The corner zones stretch this many pixels along each side of the edge band.
        /// </summary>
        static readonly int mCornerSize = 16;
        /// <summary>
        /// Resizing never makes the width or height smaller than this value.
        /// </summary>
        static readonly int mMinSize = 64;
        bool mDragged = false;

        Area mDragArea = Area.Centre;
        /// <summary>
        /// The offset from the mouse to the grabbed edge, taken when the drag starts. Adding it
        /// back keeps the edge at the same distance from the cursor instead of jumping to it.
        /// </summary>
        System.Drawing.Point mMouseRef = new Point();

        public Window(UI manager, Rectangle rect, WindowInitData initData)
            : base(manager, rect, initData)
        {
            mData = initData;
            // A 10-pixel button goes inside the top-right corner of the frame border. It releases
            // a Close message, which ReceiveMessage handles by removing the window.
            if (mData.CloseButton)
            {
                ButtonInitData data = new ButtonInitData();
                data.OnReleasedMessage = MessageType.Close;
                data.Parent = this;
                data.Name = "CloseWindow";
                data.Sticky = false;
                data.Tooltip = "Close";
                int size = 10;
                Button b = new Button(manager, new Rectangle(Width - manager.BaseWindowImage.Border - size, manager.BaseWindowImage.Border, size, size), data);
                AddWidget(b);
            }
        }

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);
            Rectangle rect;
            if (Manager.BaseWindowImage != null)
            {
                rect = LocalRect;
                rect.X += location.X;
                rect.Y += location.Y;
                Manager.BaseWindowImage.DrawInside(rect, color);
            }

            // The children's clip area is the window rectangle inset by the border on every side.
            // For a LocalRect of (10,20,200,100) at location (0,0) with a border of 4, the area is
            // (14,24,192,92). The title and the children are drawn after StartMask and before
            // EndMask.
            Rectangle childRect = GetRelativeRect(location);
            // Without a window image there is no border to keep the title and children inside.
            int border = Manager.BaseWindowImage != null ? Manager.BaseWindowImage.Border : 0;
            childRect.X += border;
            childRect.Y += border;
            childRect.Width -= 2 * border;
            childRect.Height -= 2 * border;
            StartMask(childRect);

            string title = Title;
            if (title != null)
            {
                title = Manager.ShrinkTitle(title, Width - border * 2);
                Manager.Font.PrintString(title, LocalPosition.X + location.X + border, LocalPosition.Y + location.Y + border, color, true);
            }

            DrawChildren(location, color);
            EndMask();
        }

        public override bool HandleInput(Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
            // An active drag keeps going only while the left button is held. During that time the
            // method returns true before any child or other handling, so the whole window follows
            // the mouse.
            if (mDragged)
            {
                if (mouse.LButtonHeld)
                {
                    switch (mDragArea)
                    {
                        case Area.TopLeft:
                            if (mData.Resizeable)
                            {
                                // Each Resize helper reads edges from the unchanged LocalRect and
                                // writes only its own axis. Chaining two helpers on newRect
                                // therefore resizes a corner.
                                Rectangle newRect = LocalRect;
                                newRect = ResizeLeft(mouse, newRect);
                                newRect = ResizeTop(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.Top:
                            if (mData.Resizeable)
                            {
                                Rectangle newRect = LocalRect;
                                newRect = ResizeTop(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.TopRight:
                            if (mData.Resizeable)
                            {
                                Rectangle newRect = LocalRect;
                                newRect = ResizeRight(mouse, newRect);
                                newRect = ResizeTop(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.Left:
                            if (mData.Resizeable)
                            {
                                Rectangle newRect = LocalRect;
                                newRect = ResizeLeft(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.Centre:
                        case Area.Bar:
                            if (mData.Moveable)
                            {
                                // Movement is the mouse's per-frame change, so the window shifts
                                // by the same amount each frame. A move from (100,50) to (104,47)
                                // moves it by (4,-3).
                                LocalPosition = LocalRect.Location + new Size(mouse.Movement);
                            }
                            break;
                        case Area.Right:
                            if (mData.Resizeable)
                            {
                                Rectangle newRect = LocalRect;
                                newRect = ResizeRight(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.BottomLeft:
                            if (mData.Resizeable)
                            {
                                Rectangle newRect = LocalRect;
                                newRect = ResizeLeft(mouse, newRect);
                                newRect = ResizeBottom(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.Bottom:
                            if (mData.Resizeable)
                            {
                                Rectangle newRect = LocalRect;
                                newRect = ResizeBottom(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.BottomRight:
                            if (mData.Resizeable)
                            {
                                Rectangle newRect = LocalRect;
                                newRect = ResizeBottom(mouse, newRect);
                                newRect = ResizeRight(mouse, newRect);
                                LocalRect = newRect;
                            }
                            break;
                        case Area.Outside:
                            break;
                    }

                    // Children are told on every drag frame, including plain moves and windows
                    // that cannot be resized, so they can lay themselves out again.
                    foreach (Widget w in mWidgets)
                    {
                        w.ReceiveMessage(this, MessageType.OnResize, 0, 0, null);
                    }

                    return true;
                }

                // After release, the method falls through to normal input handling in the same
                // frame. Children can see this frame, but the same release cannot start a new
                // drag, because that needs a new press.
                mDragged = false;
                Manager.SendMessage(this, mData.Parent, MessageType.WindowDragEnd, 0, 0, null);

            }

            bool retVal = base.HandleInput(keys, mouse);
            // A drag starts only when no child claimed the input, the mouse is inside the window
            // and the left button went down this frame. Holding the button down does not restart a
            // drag.
            if (!retVal && Contains(mouse.Position) && !mDragged && mouse.LButtonJustPressed && !mDragged)
            {
                mDragged = true;
                mDragArea = GetDragArea(mouse.Position);
                SetMouseRef(mouse);
                Manager.SendMessage(this, mData.Parent, MessageType.WindowDragStart, 0, 0, null);
                return true;
            }
            return retVal;
        }

        /// <summary>
        /// This stores the distance from the cursor to each grabbed edge. If the right edge is at
        /// 300 and the press is at x 297, the X reference is 3, and the edge later stays 3 pixels
        /// right of the cursor. Centre and Bar set nothing, because moving uses Movement.
        /// </summary>
        void SetMouseRef(MouseStateRecorder mouse)
        {
            switch (mDragArea)
            {
                case Area.TopLeft: mMouseRef.Y = LocalRect.Top - mouse.Y; mMouseRef.X = LocalRect.Left - mouse.X; break;
                case Area.Top: mMouseRef.Y = LocalRect.Top - mouse.Y; break;
                case Area.TopRight: mMouseRef.Y = LocalRect.Top - mouse.Y; mMouseRef.X = LocalRect.Right - mouse.X; break;
                case Area.Left: mMouseRef.X = LocalRect.Left - mouse.X; break;
                case Area.Right: mMouseRef.X = LocalRect.Right - mouse.X; break;
                case Area.BottomLeft: mMouseRef.Y = LocalRect.Bottom - mouse.Y; mMouseRef.X = LocalRect.Left - mouse.X; break;
                case Area.Bottom: mMouseRef.Y = LocalRect.Bottom - mouse.Y; break;
                case Area.BottomRight: mMouseRef.X = LocalRect.Right - mouse.X; mMouseRef.Y = LocalRect.Bottom - mouse.Y; break;
            }
        }

        /// <summary>
        /// The top stays fixed and the bottom follows the cursor plus its reference. With Top at
        /// 100, the mouse at y 250 and a reference of 2, the height is 152. Anything below the
        /// minimum is raised to 64.
        /// </summary>
        Rectangle ResizeBottom(MouseStateRecorder mouse, Rectangle newRect)
        {
            newRect.Y = LocalRect.Top;
            newRect.Height = mouse.Y - LocalRect.Top + mMouseRef.Y;
            if (newRect.Height < mMinSize)
                newRect.Height = mMinSize;
            return newRect;
        }

        Rectangle ResizeRight(MouseStateRecorder mouse, Rectangle newRect)
        {
            newRect.X = LocalRect.Left;
            newRect.Width = mouse.X - LocalRect.Left + mMouseRef.X;
            if (newRect.Width < mMinSize)
                newRect.Width = mMinSize;
            return newRect;
        }

        /// <summary>
        /// The bottom stays fixed and the top follows the cursor. With Bottom at 300, the mouse at
        /// y 280 and a reference of -1, Y becomes 279 and the height 21. The clamp then sets the
        /// height to 64 and Y to 236, so the bottom edge does not move.
        /// </summary>
        Rectangle ResizeTop(MouseStateRecorder mouse, Rectangle newRect)
        {
            newRect.Y = mouse.Y + mMouseRef.Y;
            newRect.Height = LocalRect.Bottom - mouse.Y - mMouseRef.Y;
            if (newRect.Height < mMinSize)
            {
                newRect.Height = mMinSize;
                newRect.Y = LocalRect.Bottom - mMinSize;

            }
            return newRect;
        }

        /// <summary>
        /// The left edge follows the cursor while the right edge stays fixed. The clamp moves X
        /// back so that Right stays where it was.
        /// </summary>
        Rectangle ResizeLeft(MouseStateRecorder mouse, Rectangle newRect)
        {
            newRect.X = mouse.X + mMouseRef.X;
            newRect.Width = LocalRect.Right - mouse.X - mMouseRef.X;
            if (newRect.Width < mMinSize)
            {
                newRect.Width = mMinSize;
                newRect.X = LocalRect.Right - mMinSize;
            }
            return newRect;
        }

        /// <summary>
        /// This works in world coordinates. Points more than 4 pixels inside the edges count as Bar
        /// when they fall in the first line-height of that area, and as Centre otherwise. For a
        /// window at (0,0,200,100), the point (2,50) is in the band with Y between 16 and 84, so it
        /// is Left. The point (190,2) has Y below 16 and X of at least 184, so it is TopRight.
        /// </summary>
        Area GetDragArea(Point point)
        {
            if (!Contains(point))
                return Area.Outside;

            Rectangle insideRect;
            Rectangle worldRect = WorldRect;
            insideRect = new Rectangle(worldRect.X + mBorderSize, WorldRect.Y + mBorderSize, WorldRect.Width - 2 * mBorderSize, WorldRect.Height - 2 * mBorderSize);
            if (insideRect.Contains(point))
            {
                if (point.Y < insideRect.Top + Manager.Font.LineHeight)
                    return Area.Bar;
                else
                    return Area.Centre;
            }
            else
            {
                Rectangle rect = WorldRect;
                if (point.Y < rect.Top + mCornerSize)   //upper area
                {
                    if (point.X < rect.Left + mCornerSize)   //left corner
                        return Area.TopLeft;
                    else if (point.X < rect.Right - mCornerSize)   // top
                        return Area.Top;
                    else
                        return Area.TopRight;
                }
                else if (point.Y < rect.Bottom - mCornerSize) // middle height
                {
                    if (point.X < rect.Left + mCornerSize)
                        return Area.Left;
                    else
                        return Area.Right;
                }
                else // lower area
                {
                    if (point.X < rect.Left + mCornerSize)
                        return Area.BottomLeft;
                    else if (point.X < rect.Right - mCornerSize)
                        return Area.Bottom;
                    else
                        return Area.BottomRight;
                }
            }
        }

        /// <summary>
        /// Close removes this window and counts as handled. Other messages reach the base, which
        /// returns false.
        /// </summary>
        public override bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, object dataObject)
        {
            switch (message)
            {
                case MessageType.Close:
                    Manager.RemoveWindow(this);
                    return true;
            }

            return base.ReceiveMessage(SourceWidget, message, data1, data2, dataObject);
        }

        /// <summary>
        /// The part of the window a drag grabbed. GetDragArea gives Outside only for a point the
        /// window does not contain.
        /// </summary>
        enum Area
        {
            TopLeft,
            Top,
            TopRight,
            Left,
            Centre,
            Bar,
            Right,
            BottomLeft,
            Bottom,
            BottomRight,
            Outside
        }
    }
}
