/*
 * A window that holds an ordered list of tab panes and tracks one selected index. Update lays the
 * tabs out left to right, marks the selected one and pulls an out-of-range selection back. Draw
 * paints the unselected panes from last to first, then the selected one on top. HandleInput lets
 * the panes handle input first and selects whichever pane consumes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Input;
using Jalromex.Drawing;
using SdlDotNet.Input;
using SdlDotNet.Graphics;
using SdlDotNet.Core;
using Jalromex.Debugging;

namespace Jalromex.UI
{
    public class TabWindow : Window
    {
        private List<TabPane> mTabPanes = new List<TabPane>();

        private int mSelectedTab;
        public int CurrentTabIndex
        {
            get
            {
                return mSelectedTab;
            }
            set
            {
                // Setting clamps into the tab range. With no tabs the second branch yields -1.
                if (value < 0)
                {
                    mSelectedTab = 0;
                }
                else if (value >= mTabPanes.Count)
                {
                    mSelectedTab = mTabPanes.Count - 1;
                }
                else
                {
                    mSelectedTab = value;
                }
            }
        }
        /// <summary>
        /// This indexes the list directly, so it throws when the selection is outside the list, for
        /// example -1 with no tabs.
        /// </summary>
        public TabPane CurrentTab
        {
            get
            {
                return mTabPanes[mSelectedTab];
            }
        }

        public TabWindow( UI manager, Rectangle rect, WindowInitData initData ) : base(manager, rect, initData)
        {
        }


        /// <summary>
        /// Clearing and removing leave the selection as it is, and Update later clamps it to the
        /// last tab.
        /// </summary>
        public void Clear()
        {
            mTabPanes.Clear();
        }
        public void RemoveTab(TabPane pane)
        {
            mTabPanes.Remove(pane);
        }
        /// <summary>
        /// Unlike the setter, selecting here stores the raw insert position without clamping.
        /// Otherwise the selected tab stays selected, moved along by the insert.
        /// </summary>
        public void InsertTab(TabPane pane, int at, bool selectMe)
        {
            mTabPanes.Insert(at, pane);
            pane.Selected = false;
            if (selectMe)
            {
                mSelectedTab = at;
            }
            else if (at <= mSelectedTab)
            {
                mSelectedTab++;
            }
        }

        public void AddTab(TabPane pane, bool selectMe)
        {
            pane.Selected = false;
            AddTab(pane);
            if (selectMe)
            {
                mSelectedTab = mTabPanes.Count - 1;
            }
        }

        public void AddTab(TabPane pane)
        {
            pane.Selected = false;
            mTabPanes.Add(pane);
        }



        public override void Update()
        {
            base.Update();

            // Tabs start 2 pixels in, and each next tab starts one pixel before the previous one
            // ends, so neighbouring borders overlap. Example: widths 40 and 30 place the tabs at 2
            // and 41.
            int tabx = 2;
            for (int i = 0; i < mTabPanes.Count; i++)
            {
                mTabPanes[i].UpdateWorldPos(WorldPosition);

                mTabPanes[i].TabX = tabx;
                mTabPanes[i].Selected = (i == mSelectedTab);
                tabx += mTabPanes[i].TabWidth - 1;
            }

            // The clamp comes after the loop, so the Selected flags set in this call may mark no
            // pane. The next Update corrects them.
            if (mSelectedTab >= mTabPanes.Count)
            {
                mSelectedTab = mTabPanes.Count - 1;
            }
        }


        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);

            // Child widgets are drawn first, then the tabs at the location shifted by this
            // window's local position.
            DrawChildren(location, color);

            location.X += LocalRect.Location.X;
            location.Y += LocalRect.Location.Y;

            if (mTabPanes.Count > 0)
            {
                for (int i = (mTabPanes.Count - 1); i >= 0; i--)
                {
                    if (i != mSelectedTab)
                    {
                        mTabPanes[i].Draw(location, color);
                    }
                }

                // Draw may come before Update has brought the selection back into range.
                if (mSelectedTab >= 0 && mSelectedTab < mTabPanes.Count && mTabPanes[mSelectedTab] != null)
                {
                    mTabPanes[mSelectedTab].Draw(location, color);
                }
            }
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool result = false;
            // The first pane in list order that consumes the input becomes selected and ends the
            // search. The base window gets the input only when no pane takes it.
            for (int i = 0; i < mTabPanes.Count; i++)
            {
                if (mTabPanes[i].HandleInput(keys, mouse))
                {
                    mSelectedTab = i;
                    result = true;
                    break;
                }
            }


            if (!result)
            {
                result = base.HandleInput(keys, mouse);
            }

            return result;
        }
    }
}
