/*
 * Wraps the hidden List members in a lock on one private object. That object is exposed as
 * SyncRoot so callers can lock it around enumeration or multi-step work.
 */
using System.Collections.Generic;

namespace ZensaLix.Utils
{
    /// <summary>
    /// Thread-safe generic list
    /// </summary>
    /// <typeparam name="TKeyT">Key type</typeparam>
    internal sealed class SafeList<TKeyT> : List<TKeyT>
    {
        private readonly object syncRoot = new object();

        /// <summary>
        /// These members hide rather than override the List ones, so code holding the list as
        /// List&lt;TKeyT&gt; calls the unlocked base versions.
        /// </summary>
        public new int Count
        {
            get { lock (syncRoot) { return base.Count; } }
        }

        public object SyncRoot
        {
            get { return syncRoot; }
        }

        public new TKeyT this[int index]
        {
            get { lock (syncRoot) { return base[index]; } }
            set { lock (syncRoot) { base[index] = value; } }
        }

        public new void Clear()
        {
            lock (syncRoot) { ((List<TKeyT>)this).Clear(); }
        }

        public new bool Contains(TKeyT key)
        {
            // A null key returns false, and the Count check and the search take the lock
            // separately.
            if (Count == 0) return false;
            if (key == null) return false;
            lock (syncRoot) { return ((List<TKeyT>)this).Contains(key); }
        }

        public new void RemoveAt(int index)
        {
            lock (syncRoot) { base.RemoveAt(index); }
        }

        public new void Remove(TKeyT key)
        {
            lock (syncRoot) { base.Remove(key); }
        }

        public new void Add(TKeyT key)
        {
            lock (syncRoot) { base.Add(key); }
        }
    }
}
