using System.Collections.Generic;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
namespace ZensaLix.GUI
{
    /// <summary>
    /// Sorting algorithm for priority
    /// </summary>
    internal sealed class PrioritySorting : IComparer<PriorityItem>
    {
        public int Compare(PriorityItem x, PriorityItem y)
        {
            // Sorts in descending priority. For example, items with priorities 2, 5 and 5 sort as
            // 5, 5, 2.
            if (x.Priority == y.Priority) return 0;
            if (x.Priority > y.Priority) return -1;
            return 1;
        }
    }
}
