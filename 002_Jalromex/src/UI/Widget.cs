using System;
using SdlDotNet.Graphics;

namespace Jalromex.UI
{
    /// <summary>
    /// Base of all widgets; position is kept both as a rectangle local to the parent and as a
    /// cached world position.
    /// </summary>
    public abstract class Widget
    {
        UI mManager;
        WidgetInitData mData;
        bool mHidden = false;

        protected System.Drawing.Rectangle mLocalRect;
        System.Drawing.Point mWorldPosition = new System.Drawing.Point(0, 0);

        public UI Manager { get { return mManager; } }

        public string Name { get { return mData.Name; } }
        public string Tooltip { get { return mData.Tooltip; } }

        /// <summary>
        /// Opacity from 0 to 255; the setter clamps any value into that range.
        /// </summary>
        int mAlpha = 255;
        public int Alpha
        {
            get { return mAlpha; }
            set
            {
                mAlpha = value;
                if (mAlpha < 0) mAlpha = 0;
                if (mAlpha > 255) mAlpha = 255;
            }
        }

        public void Show() { mHidden = false; }
        public void Hide() { mHidden = true; }
        public bool Hidden { get { return mHidden; } set { mHidden = value; } }

        /// <summary>
        /// Sets the parent of this widget. The Widget can later be retrieved via Parent.
        /// This function does NOT call the method to add this widget to the parent. This
        /// function is for keeping track of the parent of this widget when all that needs
        /// to be done is to find the parent of this widget.
        /// </summary>
        /// <param name="parent">parent of this widget</param>
        public void SetParent(Widget parent) { mData.Parent = parent; }
        public Widget Parent { get { return mData.Parent; } }

        public System.Drawing.Rectangle LocalRect { get { return mLocalRect; } set { mLocalRect = value; } }
        /// <summary>The position of the top left point in local space</summary>
        public System.Drawing.Point LocalPosition { get { return mLocalRect.Location; } set { mLocalRect.Location = value; } }
        public int Width { get { return LocalRect.Width; } }
        public int Height { get { return LocalRect.Height; } }

        public System.Drawing.Point WorldPosition { get { return mWorldPosition; } set { mWorldPosition = value; } }
        public System.Drawing.Rectangle WorldRect { get { return new System.Drawing.Rectangle(WorldPosition, LocalRect.Size); } }

        /// <summary>
        /// Gets a rectangle that takes a parents position into account, because the parent's position
        /// will effect the position of the children.
        /// </summary>
        /// <param name="position">The position of the parent</param>
        /// <returns>Rectangle with a relative position</returns>
        public System.Drawing.Rectangle GetRelativeRect(System.Drawing.Point position)
        {
            return new System.Drawing.Rectangle(LocalPosition.X + position.X, LocalPosition.Y + position.Y, LocalRect.Width, LocalRect.Height);
        }

        /// <summary>
        /// Gets a point that takes a parents position into account, because the parent's position
        /// will effect the position of the children.
        /// </summary>
        /// <param name="position">The position of the parent</param>
        /// <returns>Point with a relative position</returns>
        public System.Drawing.Point GetRelativePos(System.Drawing.Point position)
        {
            return new System.Drawing.Point(LocalPosition.X + position.X, LocalPosition.Y + position.Y);
        }

        public Widget(UI manager, System.Drawing.Rectangle localRect, WidgetInitData initData)
        {
            mManager = manager;
            mLocalRect = localRect;
            mData = initData;
        }

        public bool Contains(System.Drawing.Point point)
        {
            System.Drawing.Rectangle mWorldRect = new System.Drawing.Rectangle(WorldPosition, LocalRect.Size);
            return mWorldRect.Contains(point);
        }

        /// <summary>
        /// Fades toward hidden or shown each update. Hiding from 255 gives 169, 111, 73 and so on,
        /// and the -1 makes sure it reaches 0 instead of stalling at small values. Showing from 0
        /// gives 86, 143, 181 and so on, and the +1 makes sure it reaches 255.
        /// </summary>
        public virtual void Update()
        {
            if (Hidden)
            {
                if (Alpha > 0)
                {
                    // The result can go below zero, but the Alpha setter clamps it to 0.
                    Alpha = Alpha / 3 * 2 - 1;
                }
            }
            else
            {
                if (Alpha < 255)
                {
                    Alpha = Alpha + (255 - Alpha) / 3 + 1;
                }
            }
        }
        public virtual bool HandleInput(Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
            return false;
        }
        public virtual void Draw(System.Drawing.Point location, System.Drawing.Color color) { }

        /// <summary>
        /// Depends on mLocalRect being relative to the given parent location; for example, a parent
        /// at (100,50) and a local offset of (10,20) give a world position of (110,70).
        /// </summary>
        public virtual void UpdateWorldPos(System.Drawing.Point location)
        {
            WorldPosition = new System.Drawing.Point(location.X + mLocalRect.X, location.Y + mLocalRect.Y);
        }

        /// <summary>
        /// This function is called when this Widget receives a message
        /// </summary>
        /// <param name="message">an id of the message</param>
        /// <param name="data1">optional data</param>
        /// <param name="data2">optional data</param>
        /// <param name="dataObject">benificial for passing objects</param>
        public virtual bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, object dataObject)
        {
            return false;
        }

        /// <summary>
        /// Marks the area to clip to in the depth buffer without drawing any colour. A full-screen
        /// quad at depth -100 is drawn first and then the mask rectangle at depth 100, both with
        /// depth test ALWAYS. After that, with GL_LESS and depth writes off, only fragments that
        /// pass against the stored depth get drawn. A caller must pair this with EndMask.
        /// </summary>
        protected virtual void StartMask(System.Drawing.Rectangle maskRect)
        {
            Tao.OpenGl.Gl.glColorMask(false, false, false, false);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
            Tao.OpenGl.Gl.glDepthFunc(Tao.OpenGl.Gl.GL_ALWAYS);
            // Unbinds any texture so the mask quads are drawn untextured.
            Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0);
            Tao.OpenGl.Gl.glDepthMask(true);

            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
            Tao.OpenGl.Gl.glColor4f(1, 1, 1, 1);
            Tao.OpenGl.Gl.glVertex3f(0, 0, -100);
            Tao.OpenGl.Gl.glVertex3f(SdlDotNet.Graphics.Video.Screen.Width, 0, -100);
            Tao.OpenGl.Gl.glVertex3f(SdlDotNet.Graphics.Video.Screen.Width, SdlDotNet.Graphics.Video.Screen.Height, -100);
            Tao.OpenGl.Gl.glVertex3f(0, SdlDotNet.Graphics.Video.Screen.Height, -100);
            Tao.OpenGl.Gl.glColor4f(0, 0, 0, 1);
            Tao.OpenGl.Gl.glVertex3f(maskRect.Left, maskRect.Top, 100);
            Tao.OpenGl.Gl.glVertex3f(maskRect.Right, maskRect.Top, 100);
            Tao.OpenGl.Gl.glVertex3f(maskRect.Right, maskRect.Bottom, 100);
            Tao.OpenGl.Gl.glVertex3f(maskRect.Left, maskRect.Bottom, 100);
            Tao.OpenGl.Gl.glEnd();

            Tao.OpenGl.Gl.glColor4f(1, 1, 1, 1);
            Tao.OpenGl.Gl.glColorMask(true, true, true, true);
            Tao.OpenGl.Gl.glDepthMask(false);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
            Tao.OpenGl.Gl.glDepthFunc(Tao.OpenGl.Gl.GL_LESS);
        }
        /// <summary>
        /// Only turns the depth test off again; the depth values written by StartMask stay in the
        /// buffer until something clears it.
        /// </summary>
        protected virtual void EndMask()
        {
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
        }

        /// <summary>
        /// Returns this widget when the point lies in its world rectangle, otherwise null;
        /// containers override this to search their children first.
        /// </summary>
        public virtual Widget GetTopMostWidgetUnder(System.Drawing.Point point)
        {
            return Contains(point) ? this : null;
        }
    }
}
