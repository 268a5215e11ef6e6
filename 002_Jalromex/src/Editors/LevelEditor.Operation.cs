/*
 * Groups several undoable actions into one named step: AddAction performs each action at once and
 * records it, Undo reverses them last to first, and Redo replays them in the order they were
 * added.
 */
using System;
using System.Collections.Generic;

namespace Jalromex.Editors
{
  class Operation : Action
  {
    List<Action> mActions;
    string mName = "";

    public Operation(string name)
    {
      mName = name;
      mActions = new List<Action>();
    }

    public void AddAction(Action action)
    {
      action.Do();
      mActions.Add(action);
    }

    /// <summary>
    /// Runs every recorded action again, including those already performed when they were added.
    /// </summary>
    public void Do()
    {
      int num = mActions.Count;
      for (int i = 0; i < num; i++)
      {
        mActions[i].Do();
      }
    }

    public void Undo()
    {
      int num = mActions.Count;
      for (int i = num - 1; i >= 0; i--)
      {
        mActions[i].Undo();
      }
    }

    public void Redo()
    {
      int num = mActions.Count;
      for (int i = 0; i < num; i++)
      {
        mActions[i].Redo();
      }
    }
    public string GetName() { return mName; }
    public int Count { get { return mActions.Count; } }
  }
}
