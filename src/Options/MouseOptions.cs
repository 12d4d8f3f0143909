/*
 * Holds the commands run for mouse clicks in each kind of window, and the drag-and-drop command
 * lists. LoadDragDropOptions rebuilds DropNoShift and DropShift from the [DragDropNoShift] and
 * [DragDropShift] sections of the first-run options.
 */
using ZensaLix.GUI.Controls;
using ZensaLix.Utils;
using System.Collections.Generic;

namespace ZensaLix.Options
{
    static class MouseOptions
    {
        /// <summary>
        /// Pairs a file pattern with the command to run for it.
        /// </summary>
        internal class DragDropItem
        {
            internal string FileType, Command;
            internal DragDropItem(string fileType, string command)
            {
                FileType = fileType;
                Command = command;
            }
        }

        internal static string MouseClickServer = "/lusers";

        internal static string MouseClickPrivate = "/whois $$1";
        internal static string MouseClickChannel = "/channel";

        internal static string MouseClickNicklist = "/query $$1";
        internal static string MouseClickNotifylist = "/whois $$1";
        internal static string MouseClickMessage = "/query $$1";

        internal static List<DragDropItem> DropNoShift = new List<DragDropItem>();
        internal static List<DragDropItem> DropShift = new List<DragDropItem>();

        internal static void LoadDragDropOptions()
        {
            // Both lists start with one catch-all '*.*' entry that runs /dcc send. This entry
            // stays only if the matching section is absent; a section that is present but empty
            // leaves the list empty.
            DropNoShift.Clear();
            DropNoShift.Add(new DragDropItem("*.*", "/dcc send $1 $2-"));
            DropShift.Clear();
            DropShift.Add(new DragDropItem("*.*", "/dcc send $1 $2-"));
            for (int i = 0; i < Options.FirstRunOptions.Count; i++)
            {
                if (Options.FirstRunOptions[i].Compare("[DragDropNoShift]"))
                {
                    DropNoShift.Clear();
                    // Entries are read until a blank line, the next '[' header or the end; only
                    // the first such section counts.
                    for (int j = i + 1; j < Options.FirstRunOptions.Count; j++)
                    {
                        if (string.IsNullOrEmpty(Options.FirstRunOptions[j])) break;
                        if (Options.FirstRunOptions[j][0] == '[') break;

                        var s = Options.FirstRunOptions[j];
                        var equ = s.FindFirstChar('=');
                        if (equ > 0)
                        {
                            // The text after the first '=' is split on ':'. The first part is the
                            // file type and the second is the command; any text after a second ':'
                            // is dropped. A value with no ':' gets an empty command.
                            var values = (s.Substring(equ + 1, s.Length - equ - 1)).Split(':');
                            var item = new DragDropItem(values[0], values.Length > 1 ? values[1] : string.Empty);
                            DropNoShift.Add(item);
                        }
                    }
                    break;
                }
            }
            for (int i = 0; i < Options.FirstRunOptions.Count; i++)
            {
                if (Options.FirstRunOptions[i].Compare("[DragDropShift]"))
                {
                    // Parsed the same way as the no-shift section above.
                    DropShift.Clear();
                    for (int j = i + 1; j < Options.FirstRunOptions.Count; j++)
                    {
                        if (string.IsNullOrEmpty(Options.FirstRunOptions[j])) break;
                        if (Options.FirstRunOptions[j][0] == '[') break;

                        var s = Options.FirstRunOptions[j];
                        var equ = s.FindFirstChar('=');
                        if (equ > 0)
                        {
                            var values = (s.Substring(equ + 1, s.Length - equ - 1)).Split(':');
                            var item = new DragDropItem(values[0], values.Length > 1 ? values[1] : string.Empty);
                            DropShift.Add(item);
                        }
                    }
                    break;
                }
            }
        }
    }
}
