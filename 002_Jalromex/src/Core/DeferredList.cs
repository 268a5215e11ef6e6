using System;
using System.Collections.Generic;

namespace Jalromex.Core
{
    /// <summary>
    /// A list whose additions and removals can be queued while it is being enumerated;
    /// ProcessDeferred applies them afterwards.
    /// </summary>
    public class DeferredList<T> : List<T>
    {
        List<T> mDeferredAdditions = new List<T>();
        List<T> mDeferredDeletions = new List<T>();

        public void AddDeferred(T item) { mDeferredAdditions.Add(item); }
        public void RemoveDeferred(T item) { mDeferredDeletions.Add(item); }

        /// <summary>
        /// Also drops what is queued, so nothing comes back at the next ProcessDeferred.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            mDeferredAdditions.Clear();
            mDeferredDeletions.Clear();
        }

        /// <summary>
        /// Additions are applied before deletions, so an item queued for both in the same frame
        /// ends up removed. Each deletion removes only the first matching instance.
        /// </summary>
        public void ProcessDeferred()
        {
            AddRange(mDeferredAdditions);
            mDeferredAdditions.Clear();

            foreach (T item in mDeferredDeletions)
            {
                Remove(item);
            }
            mDeferredDeletions.Clear();
        }
    }
}
