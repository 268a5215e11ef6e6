/*
 * One page of a tabbed container: a widget container whose tab is drawn above its top edge at
 * horizontal offset TabX, labelled with its title shrunk to the tab width. Draw paints the body
 * frame only when Selected, draws an unselected tab one border shorter, and then draws the
 * children. HandleInput claims clicks on the tab and held presses inside a selected pane.
 */
using System;
using System.Drawing;
using Jalromex;
using Jalromex.Input;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using Jalromex.Drawing;
namespace Jalromex.UI
{
  public class TabPaneInitData : WidgetInitData
  {
    /// <summary>
    /// Tabs are 64 pixels wide unless the init data sets another width.
    /// </summary>
    private int mTabWidth = 64;
    private string mTitle;
    public int TabWidth
    {
      get { return mTabWidth; }
      set { mTabWidth = value; }
    }
    public string Title
    {
      get { return mTitle; }
      set { mTitle = value; }
    }
  }
  public class TabPane : WidgetContainer
  {
    TabPaneInitData mData;
    bool mSelected = false;
    int mTabX;
    public string Title { get { return mData.Title; } }
    public bool Selected { get { return mSelected; } set { mSelected = value; } }
    public int TabX { get { return mTabX; } set { mTabX = value; } }
    public int TabWidth { get { return mData.TabWidth; } }

    public Rectangle ViewPane
    {
      get
      {
        Point loc = WorldPosition;
        // Inset by the window border plus one pixel on every side, e.g. border 3 trims 4 pixels
        // from each edge.
        return new Rectangle(loc.X + Manager.BaseWindowImage.Border + 1,
         WorldPosition.Y + Manager.BaseWindowImage.Border + 1,
         Width - (Manager.BaseWindowImage.Border + 1) * 2,
         Height - (Manager.BaseWindowImage.Border + 1) * 2);
      }
    }

    public Rectangle TabRectLocal
    {
      get
      {
        // The tab rises one line height above the pane and is one line plus two borders tall, so
        // it overlaps the pane top by two borders; with line height 10 and border 3 it spans y -10
        // to 6.
        Rectangle local = new Rectangle(mTabX,
                                   -Manager.Font.LineHeight,
                                   TabWidth,
                                   Manager.Font.LineHeight + Manager.BaseWindowImage.Border * 2);
        return local;
      }
    }

    public Rectangle TabRectWorld
    {
      get
      {
        Rectangle world;
        // Offset from LocalRect rather than WorldPosition; DrawTab adds the draw location on top.
        world = new Rectangle(LocalRect.X + mTabX,
                                   LocalRect.Y - Manager.Font.LineHeight,
                                   TabWidth,
                                   Manager.Font.LineHeight + Manager.BaseWindowImage.Border * 2);
        return world;
      }
    }

    public TabPane(UI manager, Rectangle rect, TabPaneInitData initData)
      : base(manager, rect, initData)
    {
      mData = initData;
    }
    void DrawTab(Point location, Color color, bool selected)
    {
      if (Manager.BaseWindowImage != null)
      {
        Rectangle tabRect = TabRectWorld;
        tabRect.X += location.X;
        tabRect.Y += location.Y;
        if (!selected)
        {
          // An unselected tab stops one border short of where a selected tab ends.
          tabRect.Height -= Manager.BaseWindowImage.Border;
        }
        Manager.BaseWindowImage.DrawTabInside(tabRect, color);
      }
      string buttonString = Title;
      buttonString = Manager.ShrinkTitle(buttonString, mData.TabWidth);
      Manager.Font.PrintString(buttonString, 
        LocalPosition.X + mTabX + location.X + Manager.BaseWindowImage.Border, 
        LocalPosition.Y + location.Y - Manager.Font.LineHeight, Color.White, true);
    }
    public override void Draw(Point location, Color color)
    {
      base.Draw(location, color);
      if (Selected)
      {
        Rectangle local = LocalRect;
        local.X += location.X;
        local.Y += location.Y;
        if (Manager.BaseWindowImage != null)
        {
          Manager.BaseWindowImage.DrawInside(local, color);
        }
      }
      DrawTab(location, color, Selected);
      DrawChildren(location, color);
    }
    public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
    {
      bool consumed = base.HandleInput(keys, mouse);
      if (!consumed)
      {
        Rectangle viewRect = ViewPane;
        Rectangle tabRect = TabRectLocal;
        tabRect.X = tabRect.X + WorldPosition.X;
        tabRect.Y = tabRect.Y + WorldPosition.Y;
        // The hit area reaches 3 pixels further down than the tab rectangle.
        tabRect.Height += 3;
        if (mouse.LButtonJustPressed && tabRect.Contains(mouse.Position))
        {
          // A tab click is only reported as consumed; Selected is not changed here.
          return true;
        }
        if (Selected && mouse.LButtonHeld && Contains(mouse.Position))
        {
          consumed = true;
        }
      }
      return consumed;
    }

  }
}
