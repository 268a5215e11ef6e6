using System;
using System.Collections.Generic;

namespace Jalromex.AI
{
  public class NullFSMStateException : Exception { }

  public abstract class FiniteState
  {
    string mName;
    public string Name { get { return mName; } }
    public FiniteState(string name) { mName = name; }

    /*
  * You will need to override these functios in your subclasses to implement
  * state specific initialisation, shutdown and event handling.
  */
    public virtual void onEnter() { }
    public virtual void onExit() { }
    /// <summary>
    /// Returns the name of the state to run next; returning its own name keeps the machine in this
    /// state.
    /// </summary>
    public abstract string Update(Single TimeInterval);
    public virtual void Reset() { }
    /// <summary>
    /// Returning an empty string means the event causes no transition.
    /// </summary>
    public virtual string HandleEvent(string eventName) { return ""; }
  }

  public class FiniteStateMachine
  {
    FiniteState mCurrentState;

    /*
 * Dictionary to hold states indexed by their name
 */
    Dictionary<string, FiniteState> mStates = new Dictionary<string, FiniteState>();

    /*
  * Constructor function
  */
    public FiniteStateMachine() { }

    /*
  * Main update function.  This function obtains the return state of the state update function
  * and performs a state transition if it's different from the current state name.
  */
    public void Update(Single TimeInterval)
    {
      if (mCurrentState != null)
      {
        string newState = mCurrentState.Update(TimeInterval);
        // Any returned name other than the current one triggers a transition, including an unknown
        // name, which throws.
        if (newState != mCurrentState.Name){
          Transition(newState);
        }
      }
    }

    public bool CheckStateExists(string stateName) { return mStates.ContainsKey(stateName); }

    /*
  * Transition the current state into a new one
  */
    public void Transition(string stateName)
    {

      // Handle the exit event of the old state
      if (mCurrentState != null){
        // The old state's exit runs before the lookup, so on an unknown name it has exited while
        // still being the current state.
        mCurrentState.onExit();
      }

      FiniteState newState;
      bool success = mStates.TryGetValue(stateName, out newState);

      if (success)
      {
        mCurrentState = newState;
        mCurrentState.onEnter();

      }
      else
      {
        throw new NullFSMStateException();
      }

    }

    /////////////////////////////////////////////////////////
    // Add a new state to the finite state machine.
    // Throw an exception if there's a name conflict.
    /////////////////////////////////////////////////////////
    public void AddState(FiniteState newState)
    {

      // Dictionary.Add throws on a duplicate name.
      mStates.Add(newState.Name, newState);

      newState.Reset();
    }

    public void AddStateIgnoreNull(FiniteState newState)
    {
      if (newState != null)
      {
        AddState(newState);
      }
    }

    /*
  * Reset all states to their initial state.
  */
    public void Reset(string initialState)
    {
      foreach (KeyValuePair<string, FiniteState> pair in mStates)
      {
        pair.Value.Reset();
      }


      // An empty name resets every state without entering any.
      if (initialState != "")
      {
        Transition(initialState);
      }
    }

    /*
  * Get the name of the current state
  */
    public string GetCurrentStateName()
    {
      if (mCurrentState == null) return "";
      return mCurrentState.Name;
    }
    public FiniteState GetCurrentState()
    {
      return mCurrentState;
    }

    /*
  * Pass events onto the state system.
  */
    public void Event(string eventName)
    {
      if (mCurrentState != null)
      {
        string newState = mCurrentState.HandleEvent(eventName);
        if (newState != "")
        {
          Transition(newState);
        }
      }
    }
  }


}
