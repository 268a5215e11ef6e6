/*
 * Base for map edits: stores a display name and the Level being edited, and Do, Undo and Redo do
 * nothing until a subclass overrides them.
 */
using System;
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorAction : Action
    {
        private Level mLevel = null;
        private string mName = "";

        public MapEditorAction(string name, Level level)
        {
            mLevel = level;
            mName = name;
        }

        public virtual void Do() { }

        public virtual void Undo() { }

        public virtual void Redo() { }

        public string GetName()
        {
            return mName;
        }

        protected Level Level
        {
            get { return mLevel; }
        }
    }
}
