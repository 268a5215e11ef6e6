using System;
using System.Collections.Generic;

namespace Jalromex.Editors
{
    // a non-static manager object for making actions
    // editors should have one of these assigned to them
    //
    class ActionManager
    {
        // the current operation number, increments every time you create an operation
        private int mOperationID = 0;

        // the operation that we are currently storing actions in
        private Operation mPendingOperation = null;

        // the number of operations that we have started since we last ended one
        // MOSTLY only for internal use.. just to check operations are ending
        private int mOperationLevel = 0;

        // a list of current operations
        private List<Operation> mUndoList = new List<Operation>();
        private List<Operation> mRedoList = new List<Operation>();


        public void StartNewOperation(string name)
        {
            if (mPendingOperation != null)
                throw new Exception("Nested operations are currently unsupported.");

            // The ID grows for every started operation, including empty ones that are later
            // dropped, so the numbers in names can skip.
            mOperationLevel++;
            mOperationID++;
            mPendingOperation = new Operation(string.Format("{0}: {1}", mOperationID, name));
        }

        public void EndCurrentOperation()
        {
            if (mPendingOperation == null)
                throw new Exception("Trying to end an operation without first starting one.");

            mOperationLevel--;
            if (mOperationLevel != 0)
                throw new Exception("Nested operations are currently unsupported.");

            // if there were no changes in an operation, there is no need to add it to the undo list
            // just get rid of it
            //
            if (mPendingOperation.Count == 0)
            {
                mPendingOperation = null;
                return;
            }

            // otherwise we can save it and push it back onto the master undo list
            // 
            mUndoList.Add(mPendingOperation);

            // whenever you make a new edit, clear the redo list
            mRedoList.Clear();


            // done, so null out the pending operation
            mPendingOperation = null;


        }

        public bool OperationPending
        {
            get { return (mOperationLevel > 0); }
        }

        /// <summary>
        /// An action added outside an operation becomes its own single-step operation, which also
        /// clears the redo list.
        /// </summary>
        public void AddAction(Action action)
        {
            if (mPendingOperation == null)
            {
                // if there is no pending operation, wrap the action in an operation of its own
                StartNewOperation(action.GetName());
                mPendingOperation.AddAction(action);
                EndCurrentOperation();
            }
            else
            {
                mPendingOperation.AddAction(action);
            }
        }

        /// <summary>
        /// Undo and redo do nothing while an operation is pending, so a half-built operation is
        /// never reversed.
        /// </summary>
        public void Undo()
        {
            if (mPendingOperation == null)
            {
                int end = mUndoList.Count;
                if (end > 0)
                {
                    Operation o = mUndoList[end - 1];
                    o.Undo();
                    mRedoList.Add(o);
                    mUndoList.Remove(o);
                }
            }
        }

        public void Redo()
        {
            if (mPendingOperation == null)
            {
                int end = mRedoList.Count;
                if (end > 0)
                {
                    Operation o = mRedoList[end - 1];
                    o.Redo();
                    mUndoList.Add(o);
                    mRedoList.Remove(o);
                }
            }
        }

        public int NumUndoOperations
        {
            get { return mUndoList.Count; }
        }

        public int NumRedoOperations
        {
            get { return mRedoList.Count; }
        }

        /// <summary>
        /// Index 0 is the oldest operation; out-of-range levels return an empty string rather than
        /// throwing.
        /// </summary>
        public string GetUndoOpName(int historylevel)
        {
            if (historylevel < 0 || historylevel >= mUndoList.Count)
                return "";

            return mUndoList[historylevel].GetName();
        }

        public string GetRedoOpName(int historylevel)
        {
            if (historylevel < 0 || historylevel >= mRedoList.Count)
                return "";

            return mRedoList[historylevel].GetName();
        }

        public void Clear()
        {
            mRedoList.Clear();
            mUndoList.Clear();
            mOperationID = 0;
            mPendingOperation = null;
            mOperationLevel = 0;
        }
    }
}
