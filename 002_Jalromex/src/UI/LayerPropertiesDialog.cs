/*
 * Non-resizable dialog for entering a new width and height for one layer. The constructor lays out
 * a label and a text entry for each property, plus an OK button whose release sends Close back to
 * the window. ReceiveMessage answers Close by parsing both entries. It then posts the new size and
 * the layer index as a User message and removes the window. The dialog claims every input event
 * while it is open.
 */
using System.Drawing;
using Jalromex.Input;
namespace Jalromex.UI
{
  public class LayerPropertiesDialogInitData : WindowInitData
  {
    /// <summary>
    /// -1 marks a value the caller has not set; it appears as is in the title and entries.
    /// </summary>
    private int mLayerIndex = -1;
    private int mCurrentWidth = -1;
    private int mCurrentHeight = -1;
    public int LayerIndex { get { return mLayerIndex; } set { mLayerIndex = value; } }
    public int CurrentWidth { get { return mCurrentWidth; } set { mCurrentWidth = value; } }
    public int CurrentHeight { get { return mCurrentHeight; } set { mCurrentHeight = value; } }
  }
  public class LayerPropertiesDialog : Window
  {
    private TextWidget mWidthNameWidget, mHeightNameWidget;
    private TextEntryWidget mWidthEntryWidget, mHeightEntryWidget;
    private int mTitleBarHeight, mTextBarHeight;
    private LayerPropertiesDialogInitData mData;
    public LayerPropertiesDialog(UI ui, Rectangle rect, LayerPropertiesDialogInitData initData)
      : base(ui, rect, initData)
    {
      initData.Resizeable = false;
      mData = initData;
      mData.Title = string.Format("Properties of layer {0}", mData.LayerIndex);
      mTitleBarHeight = ui.Font.LineHeight + 4;
      // Entry row height is the font line plus the pressed-button image border on both sides, e.g.
      // line height 10 and border 2 give 14.
      mTextBarHeight = ui.Font.LineHeight + ui.BaseButtonPressedImage.Border * 2;
      CreatePropertyInput(ui, ref mWidthNameWidget, ref mWidthEntryWidget, 10,
         rect.Size.Width - 70, 30, "Width", mData.CurrentWidth.ToString());
      // The second row sits one row height plus 10 pixels below the first, which is at y 30.
      CreatePropertyInput(ui, ref mHeightNameWidget, ref mHeightEntryWidget, 10,
         rect.Size.Width - 70, 30 + mTextBarHeight + 10, "Height", mData.CurrentHeight.ToString());
      ButtonInitData data = new ButtonInitData();
      data.OnReleasedMessage = MessageType.Close;
      data.Name = mData.Name + "Ok";
      data.Parent = this;
      data.Sticky = false;
      data.Text = true;
      data.TextResource = ("OK");
      data.Tooltip = ("Apply the property changes");
      int buttonWidth = 60, buttonHeight = mTextBarHeight + 8;
      // Centred horizontally and 5 pixels above the bottom, e.g. a 200x150 dialog with row height
      // 14 gives a 60x22 button at (70, 123).
      Button ok = new Button(ui, new Rectangle(rect.Size.Width / 2 - buttonWidth / 2, rect.Size.Height - buttonHeight - 5, buttonWidth, buttonHeight), data);
      AddWidget(ok);
    }
    private void CreatePropertyInput(UI ui, ref TextWidget nameWidget, ref TextEntryWidget entryWidget, int x1, int x2, int y, string widgetGroupName, string initialValue)
    {
      // The label shows the old value, e.g. "Width (was 32)", and uses the same text as its
      // tooltip.
      string tooltip = string.Format("{0} (was {1})", widgetGroupName, initialValue);
      TextWidgetInitData nameData = new TextWidgetInitData();
      // Widget names append the group name and a suffix to the dialog's name, e.g. "WidthName" and
      // "WidthTextEntry".
      nameData.Name = mData.Name + widgetGroupName + "Name";
      nameData.Parent = this;
      nameData.Tooltip = tooltip;
      Rectangle nameRect = new Rectangle(x1, y, 60, mTextBarHeight + 2);
      nameWidget = new TextWidget(ui, nameRect, nameData);
      nameWidget.AddString(tooltip);
      AddWidget(nameWidget);

      WidgetInitData entryData = new WidgetInitData();
      entryData.Name = mData.Name + widgetGroupName + "TextEntry";
      entryData.Tooltip = string.Format("Enter the new value for {0}", widgetGroupName);
      entryData.Parent = this;
      Rectangle rect = new Rectangle(x2, y, 60, mTextBarHeight + 2);
      entryWidget = new TextEntryWidget(ui, rect, entryData, false, true, false);
      entryWidget.Text = initialValue;
      AddWidget(entryWidget);
    }
    public override void Update()
    {
      base.Update();
    }
    public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
    {
      bool consumed = base.HandleInput(keys, mouse);
      // Returns true whatever the base class consumed, so input is always reported as consumed.
      return true;
    }
    public override bool ReceiveMessage(Widget SourceWidget, MessageType message, int data1, int data2, object dataObject)
    {
      if (message == MessageType.Close)
      {
        // If either entry does not parse as an integer, parsing throws and the catches swallow
        // it, so no message is sent and the dialog stays open.
        try
        {
          Size newLayerSize = new Size(
            int.Parse(mWidthEntryWidget.Text),
            int.Parse(mHeightEntryWidget.Text));
          // The receiver gets 5 in data1, the layer index in data2 and the Size as the data
          // object.
          Manager.SendMessage(this, null, MessageType.User, 5, mData.LayerIndex, newLayerSize);
          Manager.RemoveWindow(this);
        }
        catch (System.FormatException) { }
        catch (System.OverflowException) { }
        return true;
      }
      return base.ReceiveMessage(SourceWidget, message, data1, data2, dataObject);
    }
  }
}
