using System;
using System.Collections.Generic;

namespace ZensaLix.Utils
{
    /// <summary>
    /// A list of strings (file names, channels, masks) whose Contains, Remove and GetIndex ignore
    /// case.
    /// </summary>
    internal sealed class CsList : List<string>
    {
        internal CsList()
        {
        }

        internal CsList(IEnumerable<string> items) : base(items)
        {
        }

        /// <summary>
        /// Index of the first item equal to text, ignoring case, or -1.
        /// </summary>
        internal int GetIndex(string text)
        {
            return FindIndex(item => string.Equals(item, text, StringComparison.OrdinalIgnoreCase));
        }

        internal new bool Contains(string text)
        {
            return GetIndex(text) > -1;
        }

        internal new bool Remove(string text)
        {
            var index = GetIndex(text);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }
    }
}
