using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Input;
using Jalromex.UI.Legacy;

namespace Jalromex.UI
{
    /// <summary>
    /// A clickable list of lines, laid out and drawn by the legacy FileList's row rules, one font
    /// line apart. A click on a line sets Result until Deselect.
    /// </summary>
    public class TextListWidget : Widget
    {
        List<string> mStrings = new List<string>();
        string mResult = null;
        int mOffsetY = 0;
        int mHighlight = -1;

        public TextListWidget(UI manager, Rectangle localRect, TextWidgetInitData initData)
            : base(manager, localRect, initData)
        {
        }

        /// <summary>
        /// Shifts the lines up or down, e.g. -40 for a list scrolled down by 40 pixels.
        /// </summary>
        public int OffsetY { set { mOffsetY = value; } }

        /// <summary>
        /// The line clicked last, or null.
        /// </summary>
        public string Result { get { return mResult; } }

        public void Deselect() { mResult = null; }

        public void Clear() { mStrings.Clear(); }

        public void AddStrings(List<string> strings) { mStrings.AddRange(strings); }

        Rectangle RowRect(Point position, int i)
        {
            return FileList.RowRect(Manager.Font, mStrings[i], position.X, position.Y + mOffsetY, Manager.Font.LineHeight, i);
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            mHighlight = -1;
            if (!Contains(mouse.Position))
                return false;

            for (int i = 0; i < mStrings.Count; i++)
            {
                if (FileList.RectContains(RowRect(WorldPosition, i), mouse.X, mouse.Y))
                {
                    mHighlight = i;
                    if (mouse.LButtonJustPressed)
                    {
                        mResult = mStrings[i];
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only lines wholly inside the widget are drawn.
        /// </summary>
        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            Rectangle rect = GetRelativeRect(location);
            for (int i = 0; i < mStrings.Count; i++)
            {
                Rectangle row = RowRect(rect.Location, i);
                if (row.Top >= rect.Top && row.Bottom <= rect.Bottom)
                {
                    FileList.DrawRow(Manager.BaseButtonImage, Manager.Font, mStrings[i], row, color, i == mHighlight);
                }
            }
        }
    }
}
