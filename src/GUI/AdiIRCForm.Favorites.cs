/*
 * Orders favorites by folder, ignoring case, with items that have no folder placed after every
 * named folder, then by channel name within the same folder.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZensaLix.IRC.Client;

namespace ZensaLix.GUI
{
    internal sealed class FavoriteListSort : System.Collections.Generic.IComparer<FavoriteItem>
    {
        public int Compare(FavoriteItem a, FavoriteItem b)
        {
            // A null on either side is reported as equal.
            if (a == null || b == null)
            {
                return 0;
            }

            int folderCmp = string.Compare(a.Folder, b.Folder, StringComparison.InvariantCultureIgnoreCase);
            // A plain string comparison ranks an empty folder first, so this override forces 1 to
            // put "" after "Work".
            if (string.IsNullOrEmpty(a.Folder) && !string.IsNullOrEmpty(b.Folder))
            {
                folderCmp = 1;
            }
            else if (!string.IsNullOrEmpty(a.Folder) && string.IsNullOrEmpty(b.Folder))
            {
                folderCmp = -1;
            }
            return folderCmp == 0
                ? string.Compare(a.Channel, b.Channel, StringComparison.InvariantCultureIgnoreCase)
                : folderCmp;
        }
    }
}
