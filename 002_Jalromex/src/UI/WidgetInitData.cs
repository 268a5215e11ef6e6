/*
 * Name, tooltip and parent data that a widget keeps by reference. Widget reads these values live,
 * so SetParent changes the Parent stored here.
 */
namespace Jalromex.UI
{
    public class WidgetInitData
    {
        string mName;
        string mTooltip;

        Widget mParent;

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public string Tooltip
        {
            get { return mTooltip; }
            set { mTooltip = value; }
        }

        public Widget Parent
        {
            get { return mParent; }
            set { mParent = value; }
        }
    }
}
