/*
 * Chooses a download folder for an incoming DCC file name using rules read from the [DCCFolders]
 * section of the first-run options. Load fills FolderItems, GetFolderItem finds the first rule
 * that matches a name, and GetFolder turns that rule into a path. When no rule matches, the path
 * falls back to Dcc.DccPath.
 */
using ZensaLix.GUI.Controls;
using ZensaLix.Utils;
using RegexExt = ZensaLix.Utils.RegexExt;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace ZensaLix.Options
{
    static class DccFolders
    {
        /// <summary>
        /// One rule. Text holds either a regular expression or a comma- or semicolon-separated list
        /// of wildcards, depending on Regex; AutoSort adds a subfolder for each nick.
        /// </summary>
        internal class DccFolderItem
        {
            internal string Text, Folder, OpenWith, Run;
            internal bool AutoSort, Regex;
        }

        internal static List<DccFolderItem> FolderItems = new List<DccFolderItem>();

        internal static string GetFolder(string file, string nick = null)
        {
            file = Strings.NoQt(file);

            var item = GetFolderItem(file);
            if (item == null)
                return Dcc.DccPath;

            // With AutoSort and a known nick, the nick is passed through Logging.FixLogChars
            // before it becomes the subfolder name.
            if (item.AutoSort && !string.IsNullOrEmpty(nick))
                return Path.Combine(item.Folder, Logging.FixLogChars(nick));

            return item.Folder;
        }
        internal static DccFolderItem GetFolderItem(string file)
        {
            file = Logging.FixLogChars(file);
            // Rules are tried in list order and the first match wins, so earlier entries take
            // priority. A regex rule with an invalid pattern is skipped, and the pattern is built
            // again on every call.
            for (var i = 0; i < FolderItems.Count; i++)
            {
                if (FolderItems[i].Regex)
                {
                    var r = new RegexExt.MetaRegexExt(FolderItems[i].Text);
                    if (r.ValidRegex && r.IsMatch(file))
                        return FolderItems[i];
                }
                else
                {
                    var extensions = FolderItems[i].Text.Split(',', ';');
                    foreach (var extension in extensions)
                    {
                        var wildcard = RegexExt.MetaRegexExt.WildCard(extension);
                        if (wildcard.IsMatch(file))
                            return FolderItems[i];
                    }
                }
            }

            return null;
        }

        internal static void Load()
        {
            FolderItems.Clear();

            for (var i = 0; i < Options.FirstRunOptions.Count; i++)
            {
                if (Options.FirstRunOptions[i].Compare("[DCCFolders]"))
                {
                    // Reads entries until a blank line, the next section header or the end of the
                    // list; only the first [DCCFolders] section is read.
                    for (int j = i + 1; j < Options.FirstRunOptions.Count; j++)
                    {
                        if (string.IsNullOrEmpty(Options.FirstRunOptions[j])) break;
                        if (Options.FirstRunOptions[j][0] == '[') break;

                        var s = Options.FirstRunOptions[j];
                        var equ = s.FindFirstChar('=');
                        if (equ > 0)
                        {
                            // The text after the first '=' is split on '¦'. Text, folder,
                            // open-with and run are required, so lines with fewer than four fields
                            // are dropped; optional fifth and sixth fields set AutoSort and Regex.
                            var values = (s.Substring(equ + 1, s.Length - equ - 1)).Split('¦');
                            if (values.Length > 3)
                            {
                                var item = new DccFolderItem();
                                item.Text = values[0];
                                item.Folder = Files.FindPath(values[1]);
                                item.OpenWith = values[2];
                                item.Run = values[3];
                                if (values.Length > 4) item.AutoSort = values[4].IsBool();
                                if (values.Length > 5) item.Regex = values[5].IsBool();
                                FolderItems.Add(item);
                            }
                        }
                    }
                    break;
                }
            }
        }
    }
}
