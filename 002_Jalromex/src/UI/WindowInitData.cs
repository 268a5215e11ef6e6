/*
 * Settings a Window reads through its stored reference: the title, whether it can move or resize,
 * whether it stays on top, and whether it gets a close button. Windows can move by default, and
 * the other flags start false.
 */
namespace Jalromex.UI
{
    public class WindowInitData : WidgetInitData
    {
        string mTitle;
        bool mMoveable = true;
        bool mAlwaysOnTop;
        bool mResizeable;
        bool mCloseButton;

        public string Title
        {
            get { return mTitle; }
            set { mTitle = value; }
        }
        public bool Moveable { get { return mMoveable; } set { mMoveable = value; } }
        public bool AlwaysOnTop { get { return mAlwaysOnTop; } set { mAlwaysOnTop = value; } }
        public bool Resizeable { get { return mResizeable; } set { mResizeable = value; } }
        public bool CloseButton { get { return mCloseButton; } set { mCloseButton = value; } }
    }
}
