/*
 * A rectangular trigger area with an on/off state and a list of actions, each an action type plus
 * the ID of its target. Load and Save read and write the same trigger element layout, with the
 * rectangle as rx, ry, rw, rh attributes and one action child per entry. Intersects and IsInRect
 * test against the area with inclusive edges.
 */
using System;

using System.Collections.Generic;


using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Input;

namespace Jalromex.World
{
    public class Trigger
    {
        // the unique ID of this trigger
        private int mID;

        public int ID
        {
            get { return mID; }
            set { mID = value; }
        }

        // can be used as an area (trigger off entities within the area)
        private Rectangle mArea = new Rectangle();

        public Rectangle Area
        {
            get { return mArea; }
            set { mArea = value; }
        }

        // if false, this trigger is toggled off (i can make a trigger that only turns off if it collides, or on otherwide)
        private bool mActive = true;

        public bool Active
        {
            get { return mActive; }
            set { mActive = value; }
        }

        // the action that this trigger initiates when it is toggled on
        public List<TriggerAction> Actions = new List<TriggerAction>();

        /// <summary>
        /// Replaces the ID, area and action list from a trigger element; Active is not stored and
        /// keeps its current value.
        /// </summary>
        private void Load(XmlElement item)
        {
            // get the info
            ID = int.Parse(item.GetAttribute("ID"));

            mArea = new Rectangle(int.Parse(item.GetAttribute("rx")), int.Parse(item.GetAttribute("ry")),
                                    int.Parse(item.GetAttribute("rw")), int.Parse(item.GetAttribute("rh")));

            // Cleared first so that loading into an existing trigger doesn't append to its old
            // actions.
            Actions.Clear();
            XmlNodeList list = item.ChildNodes;

            // Every child node is cast to an element and read as one action with integer type and
            // target attributes.
            foreach (XmlElement subItem in list)
            {
                TriggerAction action = new TriggerAction();
                action.Type = (TriggerActionType)int.Parse(subItem.GetAttribute("type"));
                action.TargetID = int.Parse(subItem.GetAttribute("target"));

                Actions.Add(action);
            }

        }

        /// <summary>
        /// Appends one trigger element to triggers, using the attribute names Load expects.
        /// </summary>
        private void Save(XmlDocument xd, XmlNode triggers)
        {
            XmlElement triggerElement = xd.CreateElement("trigger");

            XmlAttribute xa = xd.CreateAttribute("ID");
            xa.Value = String.Format("{0}", ID);
            triggerElement.Attributes.Append(xa);

            xa = xd.CreateAttribute("rx");
            xa.Value = String.Format("{0}", Area.X);
            triggerElement.Attributes.Append(xa);

            xa = xd.CreateAttribute("ry");
            xa.Value = String.Format("{0}", Area.Y);
            triggerElement.Attributes.Append(xa);

            xa = xd.CreateAttribute("rw");
            xa.Value = String.Format("{0}", Area.Width);
            triggerElement.Attributes.Append(xa);

            xa = xd.CreateAttribute("rh");
            xa.Value = String.Format("{0}", Area.Height);
            triggerElement.Attributes.Append(xa);

            foreach (TriggerAction t in Actions)
            {
                XmlElement actionElement = xd.CreateElement("action");

                xa = xd.CreateAttribute("type");
                xa.Value = String.Format("{0}", (int)t.Type);
                actionElement.Attributes.Append(xa);

                xa = xd.CreateAttribute("target");
                xa.Value = String.Format("{0}", t.TargetID);
                actionElement.Attributes.Append(xa);

                triggerElement.AppendChild(actionElement);
            }

            triggers.AppendChild(triggerElement);

        }

        public bool Intersects(Rectangle rect)
        {
            // Touching edges count: Area (0,0,10,10) has Right 10, so a rectangle whose Left is 10
            // still intersects.
            if (rect.Bottom < Area.Top || rect.Top > Area.Bottom
                   || rect.Left > Area.Right || rect.Right < Area.Left)
                return false;
            else
                return true;
        }

        public bool IsInRect(int x, int y)
        {
            // Right and Bottom are included, so for Area (0,0,10,10) the point (10,10) counts as
            // inside.
            if (x >= Area.Left && x <= Area.Right && y >= Area.Top && y <= Area.Bottom)
                return true;

            return false;
        }

        /// <summary>
        /// Flips the state and returns the new one, where true means active.
        /// </summary>
        public bool Toggle()
        {
            if (mActive)
                Deactivate();
            else
                Activate();

            return mActive;
        }

        public void Activate()
        {
            mActive = true;
        }

        public void Deactivate()
        {
            mActive = false;
        }

        /// <summary>
        /// Actions are appended, so the same target can appear more than once.
        /// </summary>
        public void AddAction(TriggerActionType type, int TargetID)
        {
            TriggerAction t = new TriggerAction();

            t.Type = type;
            t.TargetID = TargetID;

            Actions.Add(t);
        }
    }
}
