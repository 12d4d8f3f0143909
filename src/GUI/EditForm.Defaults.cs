/*
 * Supplies EditForm with a node comparer and shared, changeable font defaults.
 */
using System.Collections.Generic;
using System.Drawing;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI
{
    internal sealed partial class EditForm : SavedWindow
    {
        private sealed class CompareNodes : IComparer<TreebarNode>
        {
            public int Compare(TreebarNode left, TreebarNode right)
            {
                // Arguments are swapped, so sorting yields descending Index: indices 1, 5, 3
                // become 5, 3, 1.
                return right.Index.CompareTo(left.Index);
            }
        }

        internal static string EditFormFont = "Verdana";
        internal static int EditFormFontSize = 9;
        internal static FontStyle EditFormFontStyle = FontStyle.Regular;
    }
}
