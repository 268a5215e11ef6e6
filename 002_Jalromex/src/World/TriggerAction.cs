using System;
using Jalromex.Debugging;

namespace Jalromex.World
{
    /// <summary>
    /// Action to be performed in an entity when Triggered() gets called
    /// </summary>
    public class TriggerAction
    {
        /// <summary>
        /// Kind of action to perform and the ID of the entity it targets.
        /// </summary>
        public TriggerActionType Type;
        public int TargetID;
    }
}
