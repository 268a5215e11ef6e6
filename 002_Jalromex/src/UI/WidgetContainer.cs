/*
 * A widget that owns an ordered child list. Update, input, drawing, world positioning and hit
 * testing all walk that list in order, and each child gets this container as its parent when
 * added. Children are drawn first to last, so later ones appear above earlier ones. Hit testing
 * returns the last match, while input goes to the first child that claims it. Draw itself paints
 * nothing, so a subclass must call DrawChildren.
 */
using System;
using System.Collections.Generic;
using SdlDotNet.Graphics;
using System.Drawing;

namespace Jalromex.UI
{
    public class WidgetContainer : Widget
    {
        protected List<Widget> mWidgets = new List<Widget>();

        public WidgetContainer(UI manager, Rectangle rect, WidgetInitData initData)
            : base(manager, rect, initData) { }

        /// <summary>
        /// The depth is clamped into the list. With three children, a depth of 5 appends at index
        /// 3, a depth of -2 inserts at 0, and a depth of 1 shifts the old index 1 and 2 up by one
        /// place.
        /// </summary>
        public virtual void AddWidget(Widget widget, int depth)
        {
            if (depth < 0) depth = 0;
            widget.SetParent(this);
            if (depth >= mWidgets.Count)
            {
                mWidgets.Add(widget);
            }
            else
            {
                mWidgets.Insert(depth, widget);
            }
        }
        public void AddWidget(Widget widget) { AddWidget(widget, mWidgets.Count); }

        public virtual void RemoveWidget(Widget widget) { if (mWidgets.Contains(widget)) mWidgets.Remove(widget); }

        public override void Update()
        {
            base.Update();
            foreach (Widget w in mWidgets)
            {
                w.Update();
            }
        }

        public override void Draw(Point location, Color color)
        {
            base.Draw(location, color);
        }

        protected void DrawChildren(Point location, Color color)
        {
            Point relativePos = new Point(location.X + LocalRect.X, location.Y + LocalRect.Y);
            foreach (Widget w in mWidgets)
            {
                w.Draw(relativePos, color);
            }
        }

        /// <summary>
        /// Widget's base returns false, so this returns true only when a child claims the input.
        /// The first such child stops the loop, and later children get nothing that frame.
        /// </summary>
        public override bool HandleInput(Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
            bool retVal = base.HandleInput(keys, mouse);
            foreach (Widget w in mWidgets)
            {
                if (w.HandleInput(keys, mouse))
                {
                    return true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Children are positioned from this container's new world position, the location plus its
        /// local offset.
        /// </summary>
        public override void UpdateWorldPos(Point location)
        {
            foreach (Widget w in mWidgets)
            {
                w.UpdateWorldPos(GetRelativePos(location));
            }
            base.UpdateWorldPos(location);
        }

        /// <summary>
        /// Every child is tested and a later match replaces an earlier one, which matches the draw
        /// order. The search recurses into nested containers. If no child is hit, the container
        /// returns itself when it contains the point, and null otherwise.
        /// </summary>
        public override Widget GetTopMostWidgetUnder(Point point)
        {
            Widget ret = null;
            foreach (Widget w in mWidgets)
            {
                Widget tmp = w.GetTopMostWidgetUnder(point);
                if (tmp != null)
                    ret = tmp;
            }
            if (ret != null)
                return ret;
            return base.GetTopMostWidgetUnder(point);
        }
    }
}
