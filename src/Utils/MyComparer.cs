using System;
using System.Collections.Generic;

namespace ZensaLix.IRC.Core
{
    /// <summary>
    /// Equality of names (channels, nicks, masks) ignoring case, for set operations on lists.
    /// </summary>
    internal sealed class MyComparer<T> : IEqualityComparer<T>
    {
        public bool Equals(T x, T y)
        {
            return string.Equals(x?.ToString(), y?.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(T obj)
        {
            return obj == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ToString());
        }
    }
}
