/*
 * List whose Add raises Capacity by one first, so the backing array grows a single slot at a time.
 */
using System.Collections.Generic;

namespace ZensaLix.GUI.Controls
{
    internal sealed class SmallList<T> : List<T>
    {
        public new void Add(T item)
        {
            Capacity++;
            base.Add(item);
        }
    }
}
