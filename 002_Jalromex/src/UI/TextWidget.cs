using System;
using System.Collections.Generic;
using System.Drawing;

namespace Jalromex.UI
{
    /// <summary>
    /// Lines of text drawn one under the other, each word-wrapped to the widget's width.
    /// </summary>
    public class TextWidget : Widget
    {
        TextWidgetInitData mData;
        List<string> mStrings = new List<string>();

        public TextWidget(UI manager, Rectangle localRect, TextWidgetInitData initData)
            : base(manager, localRect, initData)
        {
            mData = initData;
        }

        public void AddString(string text)
        {
            mStrings.Add(text);
        }

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            Rectangle box = GetRelativeRect(location);
            Point offset = new Point(0, 0);
            foreach (string text in mStrings)
            {
                offset.Y += Manager.Font.PrintString(text, box, offset, color).Y + Manager.Font.LineHeight;
            }
        }

        /// <summary>
        /// With FillWindow, a resize of the window stretches the widget to the window's inner edge,
        /// keeping its position.
        /// </summary>
        public override bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, object dataObject)
        {
            if (message == MessageType.OnResize && mData.FillWindow)
            {
                mLocalRect.Width = SourceWidget.Width - mLocalRect.X - Manager.BaseWindowImage.Border;
                mLocalRect.Height = SourceWidget.Height - mLocalRect.Y - Manager.BaseWindowImage.Border;
            }
            return base.ReceiveMessage(SourceWidget, message, data1, data2, dataObject);
        }
    }
}
