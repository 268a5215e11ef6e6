/*
 * Manages a bottom-to-top list of windows for one screen area and routes input, tooltips, messages
 * and drawing through it. Each Update runs in a fixed order. First windows refresh their positions
 * and state. Then input goes to the top-most visible window that takes it, and that window is
 * raised. Next the tooltip widget is found under the mouse and always-on-top windows are moved to
 * the end. Queued removals and deferred adds are applied last. Draw paints from the start of the
 * list, so later windows cover earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Input;
using Jalromex.Drawing;

namespace Jalromex.UI
{
    public class UI
    {
        #region Instance Variables
        /// <summary>
        /// Index 0 is the bottom. The last entry is drawn last and is offered input first.
        /// </summary>
        private List<Window> mWindows = new List<Window>();
        /// <summary>
        /// Removals and deferred adds are queued so the list is not changed while it is being
        /// iterated; Tidy applies them at the end of Update.
        /// </summary>
        private List<Window> mWindowRemovals = new List<Window>();
        private List<Window> mWindowAdds = new List<Window>();

        private Widget mTooltipWidget;

        private GraphicBox mBaseWindowImage;
        private GraphicBox mBaseButtonImage;
        private GraphicBox mBaseButtonPressedImage;

        private Rectangle mRect;

        private BitmapFont mFont;
        #endregion

        public delegate void MessageEventHandler(Widget SourceWidget, MessageType messageType,
            int data1, int data2, object dataObject);
        /// <summary>
        /// Receives any message that no destination widget handled, including every message sent
        /// with a null destination.
        /// </summary>
        public MessageEventHandler OnMessageEvent;

        public UI(Rectangle rect, BitmapFont font)
        {
            mRect = rect;
            mFont = font;
        }

        public Widget TooltipWidget
        {
            get { return mTooltipWidget; }
            set { mTooltipWidget = value; }
        }

        public GraphicBox BaseWindowImage
        {
            get { return mBaseWindowImage; }
        }
        public void SetBaseWindowImage(GraphicBox image)
        {
            mBaseWindowImage = image;
        }

        public GraphicBox BaseButtonImage
        {
            get { return mBaseButtonImage; }
        }
        public void SetBaseButtonImage(GraphicBox image)
        {
            mBaseButtonImage = image;
        }


        public GraphicBox BaseButtonPressedImage
        {
            get { return mBaseButtonPressedImage; }
        }
        public void SetBaseButtonPressedImage(GraphicBox image)
        {
            mBaseButtonPressedImage = image;
        }


        /// <summary>
        /// Trims a title until it fits the width or is 3 characters long. Each pass removes one
        /// character and grows a trailing run of dots into an ellipsis. An overlong Hello becomes
        /// Hell., Hel.., He..., H..., and finally ..., stopping as soon as the font width fits.
        /// </summary>
        public string ShrinkTitle(string title, int width)
        {
            while (title.Length > 3 && Font.GetStringWidth(title) > width)
            {
                if (title.EndsWith("..."))
                {
                    title = title.Remove(title.LastIndexOf('.') - 3, 1);
                }
                else if (title.EndsWith(".."))
                {
                    title = title.Remove(title.LastIndexOf('.') - 2, 1);
                    title += ".";
                }
                else if (title.EndsWith("."))
                {
                    title = title.Remove(title.LastIndexOf('.') - 1, 1);
                    title += ".";
                }
                else
                {
                    // shrink the title by one char and put an ellipsis (..) on the end
                    title = title.Remove(title.Length - 1, 1);
                    title += ".";
                }
            }

            return title;
        }

        public Rectangle Rect
        {
            get { return mRect; }
            set { mRect = value; }
        }

        public BitmapFont Font
        {
            get { return mFont; }
        }

        protected List<Window> Windows
        {
            get { return mWindows; }
        }

        /// <summary>
        /// Add a window at a particular depth
        /// </summary>
        /// <param name="window"></param>
        /// <param name="depth"></param>
        public void AddWindow(Window window, int depth)
        {
            // Depth is an index into the bottom-to-top list. A negative depth clamps to the
            // bottom, and anything at or beyond the count appends on top.
            if (depth < 0) depth = 0;

            if (depth >= mWindows.Count)
            {
                mWindows.Add(window);
            }
            else
            {
                mWindows.Insert(depth, window);
            }
        }

        /// <summary>
        /// Add a window at the top-most depth
        /// </summary>
        /// <param name="window"></param>
        public void AddWindow(Window window)
        {
            AddWindow(window, mWindows.Count);
        }

        /// <summary>
        /// Add a window deferred, usually used for adding a window while iterating through the window list.
        /// Call if you are adding windows during an event called by some widget that is iterating through
        /// the list of widgets.
        /// </summary>
        /// <param name="window"></param>
        public void AddWindowDeferred(Window window)
        {
            // The window joins the top of the list only when Tidy runs at the end of the next
            // Update.
            mWindowAdds.Add(window);
        }

        public virtual void RemoveWindow(Window window)
        {
            // Only windows already in the list are queued, and the removal takes effect in Tidy,
            // not immediately.
            if (mWindows.Contains(window))
            {
                mWindowRemovals.Add(window);
            }
        }

        public bool ContainsWindow(string name)
        {
            foreach (Window w in mWindows)
            {
                if (w.Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        public void SendMessage(Widget SourceWidget, Widget DestinationWidget, MessageType messageType, int data1, int data2, object dataObject)
        {
            bool handled = false;

            // The destination is tried first. OnMessageEvent is raised only when there is no
            // destination or the destination returns false.
            if (DestinationWidget != null)
            {
                // this can return true in the case that we are fowarding a message to a widget that is
                // embedded in the destination widget hierarchy.
                handled = DestinationWidget.ReceiveMessage(SourceWidget, messageType, data1, data2, dataObject);
            }
            if (!handled)
            {
                OnMessageEvent(SourceWidget, messageType, data1, data2, dataObject);
            }
        }

        /// <summary>
        /// Returns true if a window was touched
        /// </summary>
        public bool Update(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool handled = false;
            mTooltipWidget = null;

            // World positions are refreshed before input is hit-tested. Queued adds and removals
            // wait until every other pass over the list has finished.
            UpdateWindows();
            handled = HandleInput(keys, mouse);
            FindToolTip(mouse);
            SortWindows();

            Tidy();

            return handled;
        }

        private void Tidy()
        {
            // handle window removals and adds here so they don't happen midway during the for loop
            foreach (Window W in mWindowRemovals)
            {
                mWindows.Remove(W);
            }
            mWindowRemovals.Clear();

            foreach (Window W in mWindowAdds)
            {
                mWindows.Add(W);
            }
            mWindowAdds.Clear();
        }

        private void SortWindows()
        {
            // sort the windows by always on top
            int j = 0;
            // Moves each always-on-top window to the end while keeping relative order: A (on top),
            // B, C becomes B, C, A. After a move, j stays on the same index because the next
            // window has shifted into it, and the loop still runs once per window.
            for (int i = 0; i < mWindows.Count; i++)
            {
                Window w = mWindows[j];

                if (w.AlwaysOnTop)
                {
                    mWindows.Remove(w);
                    mWindows.Add(w);
                    j--;
                }
                j++;
            }
        }

        private void FindToolTip(MouseStateRecorder mouse)
        {
            // Scans bottom to top and keeps the last hit, so the widget from the highest visible
            // window under the mouse wins.
            mTooltipWidget = null;
            for (int i = 0; i < mWindows.Count; i++)
            {
                Window w = mWindows[i];

                // don't check hidden windows
                if (!w.Hidden)
                {
                    Widget tooltip = w.GetTopMostWidgetUnder(mouse.Position);
                    if (tooltip != null)
                    {
                        mTooltipWidget = tooltip;
                    }
                }
            }

        }

        private bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            // Walks from the top window down. The first visible window that handles the input is
            // moved to the end of the list, so clicking a window raises it, and no lower window
            // sees that input.
            bool handled = false;
            // handle input from windows
            for (int i = mWindows.Count - 1; i >= 0; i--)
            {
                Window w = mWindows[i];
                // don't check hidden windows
                if (!w.Hidden)
                {
                    if (w.HandleInput(keys, mouse))
                    {
                        // put this window on top of everything if it was handled
                        mWindows.Remove(w);
                        mWindows.Add(w);
                        handled = true;
                        break;
                    }
                }
            }
            return handled;
        }

        private void UpdateWindows()
        {
            for (int i = mWindows.Count - 1; i >= 0; i--)
            {
                Window w = mWindows[i];
                // Each window's world position is derived from this UI's rectangle origin before
                // its Update runs.
                w.UpdateWorldPos(Rect.Location);
                w.Update();
            }
        }

        public void Draw(Point location, Color color)
        {
            foreach (Window w in mWindows)
            {
                // Windows with zero alpha are skipped. The others are drawn with their own alpha
                // in place of the given color's alpha.
                if (w.Alpha > 0)
                {
                    Color combinedColor = Color.FromArgb(w.Alpha, color);
                    w.Draw(location, combinedColor);
                }
            }
        }
    }
}
