using System;
using System.Collections;
using System.Collections.Generic;

namespace ZensaLix.Utils
{
    /// <summary>
    /// A dictionary shared between the reading threads and the window thread. Adding, removing
    /// and renaming take SyncRoot; callers that walk Keys or Values hold SyncRoot themselves.
    /// String keys (nicks, channels) ignore case.
    /// </summary>
    internal sealed class SafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        internal SafeDictionary() : base(typeof(TKey) == typeof(string) ? (IEqualityComparer<TKey>)StringComparer.OrdinalIgnoreCase : null)
        {
        }

        /// <summary>
        /// The object to lock while walking the dictionary.
        /// </summary>
        internal object SyncRoot => ((ICollection)this).SyncRoot;

        internal new TValue this[TKey key]
        {
            get
            {
                lock (SyncRoot)
                {
                    return base[key];
                }
            }
            set
            {
                lock (SyncRoot)
                {
                    base[key] = value;
                }
            }
        }

        internal new void Add(TKey key, TValue value)
        {
            lock (SyncRoot)
            {
                base.Add(key, value);
            }
        }

        internal new bool Remove(TKey key)
        {
            lock (SyncRoot)
            {
                return base.Remove(key);
            }
        }

        internal new bool ContainsKey(TKey key)
        {
            lock (SyncRoot)
            {
                return base.ContainsKey(key);
            }
        }

        internal new bool TryGetValue(TKey key, out TValue value)
        {
            lock (SyncRoot)
            {
                return base.TryGetValue(key, out value);
            }
        }

        internal new void Clear()
        {
            lock (SyncRoot)
            {
                base.Clear();
            }
        }

        /// <summary>
        /// Moves the value of oldKey to newKey, e.g. after a nick change (or a change of case only).
        /// Nothing happens when oldKey is missing; a value already under newKey is replaced.
        /// </summary>
        internal void Change(TKey oldKey, TKey newKey)
        {
            lock (SyncRoot)
            {
                TValue value;
                if (!base.TryGetValue(oldKey, out value)) return;
                base.Remove(oldKey);
                base[newKey] = value;
            }
        }
    }
}
