/*
 * A fixed-size window that shows a layer's tile width and height in two labelled text entries,
 * with an OK button. The OK button releases a Close message. ReceiveMessage parses both entries,
 * sends the new Size through the manager as a User message that carries the layer index, and
 * removes the dialog. If either entry is not an integer, nothing is sent and the dialog stays
 * open. Handled Close messages never reach Window's own Close handling.
 */
using System.Drawing;

namespace Jalromex.UI
{
    public class TileSizeDialog : Window
    {
        TextWidget mWidthNameWidget;
        TextWidget mHeightNameWidget;
        TextEntryWidget mWidthEntryWidget;
        TextEntryWidget mHeightEntryWidget;

        int mTitleBarHeight;
        int mTextBarHeight;

        TileSizeDialogInitData mData;

        public TileSizeDialog(UI ui, Rectangle rect, TileSizeDialogInitData initData)
            : base(ui, rect, initData)
        {
            // The base constructor has already kept this same object as its settings, so turning
            // off Resizeable and setting Title here still reach Window's drag and draw code.
            // Window's close-button check has already run by this point.
            initData.Resizeable = false;
            mData = initData;
            mData.Title = string.Format("Size of tiles in tileset of layer {0}", mData.LayerIndex);

            mTitleBarHeight = ui.Font.LineHeight + 4;
            mTextBarHeight = ui.Font.LineHeight + ui.BaseButtonPressedImage.Border * 2;

            // Each row has a label at x 10 and a 60-pixel entry at Width minus 70, which leaves a
            // 10-pixel right margin. With a width of 300, the entry spans 230 to 290. The height
            // row sits one text-bar height plus 10 pixels below the width row.
            CreatePropertyInput(ui, ref mWidthNameWidget, ref mWidthEntryWidget,
                10,
                rect.Size.Width - 70,
                30,
                "Width", mData.CurrentWidth.ToString());
            CreatePropertyInput(ui, ref mHeightNameWidget, ref mHeightEntryWidget,
                10,
                rect.Size.Width - 70,
                30 + mTextBarHeight + 10,
                "Height", mData.CurrentHeight.ToString());

            ButtonInitData buttonData = new ButtonInitData();
            buttonData.OnReleasedMessage = MessageType.Close;
            buttonData.Name = mData.Name + "Ok";
            buttonData.Parent = this;
            buttonData.Sticky = false;
            buttonData.Text = true;
            buttonData.TextResource = "OK";
            buttonData.Tooltip = "Apply the changes";
            int w = 60, h = mTextBarHeight + 8;
            // The 60-pixel OK button is centred horizontally, with its bottom 5 pixels above the
            // window's bottom edge. With a 300 by 150 dialog and h of 28, it sits at (120,117).
            Button b = new Button(ui, new Rectangle(rect.Size.Width / 2 - w / 2, rect.Size.Height - h - 5, w, h), buttonData);
            AddWidget(b);
        }

        void CreatePropertyInput(UI ui, ref TextWidget nameWidget, ref TextEntryWidget entryWidget, int x1, int x2, int y, string widgetGroupName, string initialValue)
        {
            // The label shows this same text, for example "Width (was 16)", so the old value stays
            // visible while the entry is edited.
            string tooltip = string.Format("{0} (was {1})", widgetGroupName, initialValue);
            TextWidgetInitData textData = new TextWidgetInitData();
            textData.Name = mData.Name + widgetGroupName + "Name";
            textData.Parent = this;
            textData.Tooltip = tooltip;
            Rectangle localRect = new Rectangle(x1, y, 60, mTextBarHeight + 2);
            nameWidget = new TextWidget(ui, localRect, textData);
            nameWidget.AddString(tooltip);
            AddWidget(nameWidget);

            WidgetInitData data = new WidgetInitData();
            data.Name = mData.Name + widgetGroupName + "TextEntry";
            data.Tooltip = string.Format("Enter the new value for {0}", widgetGroupName);
            data.Parent = this;
            Rectangle rect = new Rectangle(x2, y, 60, mTextBarHeight + 2);
            entryWidget = new TextEntryWidget(ui, rect, data, false, true, false);
            entryWidget.Text = initialValue;
            AddWidget(entryWidget);
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// The dialog reports every input as handled whatever its children did. WidgetContainer's
        /// child loop therefore stops at this dialog.
        /// </summary>
        public override bool HandleInput(Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
            base.HandleInput(keys, mouse);
            return true;
        }
        public override bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, object dataObject)
        {
            switch (message)
            {
                case MessageType.Close:
                    try
                    {
                        // The Size is built only if both entries parse. A FormatException or
                        // OverflowException skips both the send and RemoveWindow, and the empty
                        // catch still makes the message count as handled.
                        Size newSize = new Size(int.Parse(mWidthEntryWidget.Text), int.Parse(mHeightEntryWidget.Text));
                        Manager.SendMessage(this, null, MessageType.User, 7, mData.LayerIndex, newSize);
                        Manager.RemoveWindow(this);
                    }
                    catch { }
                    return true;
            }
            return base.ReceiveMessage(SourceWidget, message, data1, data2, dataObject);
        }
    }
}
