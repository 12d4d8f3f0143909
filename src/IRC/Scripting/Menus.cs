/*
 * Loads scripted popup menus from INI-style menu files into a shared list of pattern-tagged
 * entries, and builds window context menus from them and from a fixed window system menu. LoadMenu
 * reads each named section through ReadMenuFile and ReadMenuSection, which split key=value lines,
 * join brace blocks spread over several lines, and hand each finished label/command pair to
 * InsertMenu to be parsed into CoreScript objects. BuildMenu later picks the entries whose pattern
 * matches a menu name, and the Get* methods and GenerateWindowMenu pass that selection, with
 * context tags and tokens, to Scripting.OnMenu to fill a ToolStrip collection. GenerateMenu builds
 * the built-in per-window menu, whose click handlers mostly move a window name between an include
 * list and an exclude list and write both lists back to the config. The builders only read
 * MenuItems, so LoadMenu has to run before them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Plugins.ApiV2;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Plugins;
using ZensaLix.Properties;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting
{
    /// <summary>
    /// Holds no instance state: MenuItems and CustomEvents are static and shared by every caller,
    /// so whatever LoadMenu last put there is what all later menu builders see.
    /// </summary>
    internal static class Menus
    {
        /// <summary>
        /// One loaded menu entry: a name pattern saying which menu it belongs to, plus the parsed
        /// label and command scripts that Scripting.OnMenu receives as a key/value pair.
        /// </summary>
        internal struct MenuStruct
        {
            /// <summary>
            /// Pattern produced by WildCard() from the menu name the entry was loaded under, such
            /// as "Channel"; BuildMenu keeps the entry when IsMatch succeeds against the requested
            /// menu name.
            /// </summary>
            internal Regex Name;
            /// <summary>
            /// Label script, parsed with Menu set and ParentMenu holding the section's start line;
            /// entries stored in CustomEvents leave it at its default null.
            /// </summary>
            internal CoreScript Key;
            /// <summary>
            /// Command script, or null when the entry had no command text, as for label-only lines
            /// and the "-" entries LoadMenu appends.
            /// </summary>
            internal CoreScript Value;
        }

        /// <summary>
        /// Scripted event handlers grouped by event type, filled by InsertMenu only while it reads
        /// a menu whose name starts with "@". Each list entry carries the menu pattern in Name and
        /// the handler script in Value.
        /// </summary>
        internal static readonly Dictionary<Scripting.CustomEventsEnum, List<MenuStruct>> CustomEvents = new Dictionary<Scripting.CustomEventsEnum, List<MenuStruct>>();
        /// <summary>
        /// Every loaded menu entry in load order. BuildMenu walks it front to back, so the order
        /// here is the order of the list handed to OnMenu; LoadMenu clears and refills it.
        /// </summary>
        internal static readonly List<MenuStruct> MenuItems = new List<MenuStruct>();

        /// <summary>
        /// Rebuilds MenuItems from the seven menu files, falling back section by section to the
        /// built-in defaults, then appends a "-" entry to each standard menu and applies any
        /// menubar caption found in the Menubar section.
        /// </summary>
        internal static void LoadMenu()
        {
            // Menu file under the older Scripts subfolder, and the path directly under the config
            // folder that it is moved to.
            string localMenu = Utils.Files.Combine(Program.ConfDir, "Scripts", "menus.ini");
            string localMenu2 = Utils.Files.Combine(Program.ConfDir, "menus.ini");
            // The old file is moved only when the new path is free, so an existing file at the new
            // location is never overwritten.
            if (File.Exists(localMenu) && !File.Exists(localMenu2))
            {
                try
                {
                    // Any failure to move is swallowed and loading continues with whatever files
                    // exist.
                    File.Move(localMenu, localMenu2);
                }
                catch (Exception)
                {
                }
            }

            // Built-in menus, split on CRLF with empty entries kept. Blank lines matter here,
            // because ReadMenuSection ends a section at the first empty line.
            var defaultLines = new List<string>();
            defaultLines.AddRange(Resources.DefaultMenu.Split(new[] { "\r\n" }, StringSplitOptions.None));

            // Cleared first so that calling LoadMenu again replaces the entries instead of adding
            // a second copy of each.
            MenuItems.Clear();
            // Starting caption for the menubar's Commands item; only the Menubar read below can
            // replace it.
            var currentMenu = Language.Commands;
            bool foundOne;
            // Each menu is read from its own file first. A line equal to any of the given headers,
            // here "[Server]", "[Status]" or "[spopup]", starts the section, and ReadMenuFile has
            // already substituted the defaults if the file yields no lines at all.
            ReadMenuSection("Server", "Status", "spopup", MenuItems, ReadMenuFile(Scripting.StatusMenuFile, defaultLines), "Status", Scripting.StatusMenuFile, 0, string.Empty, string.Empty, out foundOne);
            // Reached when no header matched in the file's lines; the same section is then read
            // from the built-in defaults with an empty file name.
            if (!foundOne)
                ReadMenuSection("Server", "Status", "spopup", MenuItems, defaultLines, "Status", string.Empty, 0, string.Empty, string.Empty, out foundOne);
            // Channel menus accept "[Channel]" or "[cpopup]"; the empty third header name is not
            // tested.
            ReadMenuSection("Channel", "cpopup", string.Empty, MenuItems, ReadMenuFile(Scripting.ChannelMenuFile, defaultLines), "Channel", Scripting.ChannelMenuFile, 0, string.Empty, string.Empty, out foundOne);
            if (!foundOne)
                ReadMenuSection("Channel", "cpopup", string.Empty, MenuItems, defaultLines, "Channel", string.Empty, 0, string.Empty, string.Empty, out foundOne);
            // Query menus accept "[Private]", "[Query]" or the same "[spopup]" header that is
            // accepted for Status.
            ReadMenuSection("Private", "Query", "spopup", MenuItems, ReadMenuFile(Scripting.QueryMenuFile, defaultLines), "Query", Scripting.QueryMenuFile, 0, string.Empty, string.Empty, out foundOne);
            if (!foundOne)
                ReadMenuSection("Private", "Query", "spopup", MenuItems, defaultLines, "Query", string.Empty, 0, string.Empty, string.Empty, out foundOne);
            // Nicklist menus accept "[Userlist]", "[Nicklist]" or "[lpopup]".
            ReadMenuSection("Userlist", "Nicklist", "lpopup", MenuItems, ReadMenuFile(Scripting.NicklistMenuFile, defaultLines), "Nicklist", Scripting.NicklistMenuFile, 0, string.Empty, string.Empty, out foundOne);
            if (!foundOne)
                ReadMenuSection("Userlist", "Nicklist", "lpopup", MenuItems, defaultLines, "Nicklist", string.Empty, 0, string.Empty, string.Empty, out foundOne);
            // The only read whose return value is kept. Passing currentMenu lets ReadMenuSection
            // take a leading label line without a colon as the new caption; when none is found,
            // Language.Commands comes back unchanged.
            currentMenu = ReadMenuSection("Menubar", string.Empty, string.Empty, MenuItems, ReadMenuFile(Scripting.MenubarMenuFile, defaultLines), "Menubar", Scripting.MenubarMenuFile, 0, string.Empty, currentMenu, out foundOne);
            // The fallback read passes an empty caption, so the default file can never rename the
            // menubar, and its return value is dropped.
            if (!foundOne)
                ReadMenuSection("Menubar", string.Empty, string.Empty, MenuItems, defaultLines, "Menubar", string.Empty, 0, string.Empty, string.Empty, out foundOne);
            // ChannelLink and Link menus each accept only their own header name.
            ReadMenuSection("ChannelLink", string.Empty, string.Empty, MenuItems, ReadMenuFile(Scripting.ChannelLinkMenuFile, defaultLines), "ChannelLink", Scripting.ChannelLinkMenuFile, 0, string.Empty, string.Empty, out foundOne);
            if (!foundOne)
                ReadMenuSection("ChannelLink", string.Empty, string.Empty, MenuItems, defaultLines, "ChannelLink", string.Empty, 0, string.Empty, string.Empty, out foundOne);
            ReadMenuSection("Link", string.Empty, string.Empty, MenuItems, ReadMenuFile(Scripting.LinkMenuFile, defaultLines), "Link", string.Empty, 0, Scripting.LinkMenuFile, string.Empty, out foundOne);
            if (!foundOne)
                ReadMenuSection("Link", string.Empty, string.Empty, MenuItems, defaultLines, "Link", string.Empty, 0, string.Empty, string.Empty, out foundOne);

            // One "-" script, parsed once with Menu set and line number 0, shared by all seven
            // entries below; each of those entries gets a null Value.
            var onMenu = new CoreScript(string.Empty);
            onMenu.Menu = true;
            Parser.Parse(onMenu, "-", 0, false);

            // Appended after every section has been read, so in each built standard menu this
            // entry follows all loaded items of that menu.
            MenuStruct itemMenu;
            itemMenu.Name = "Status".WildCard();
            itemMenu.Key = onMenu;
            itemMenu.Value = null;
            MenuItems.Add(itemMenu);

            itemMenu.Name = "Channel".WildCard();
            itemMenu.Key = onMenu;
            itemMenu.Value = null;
            MenuItems.Add(itemMenu);

            itemMenu.Name = "Query".WildCard();
            itemMenu.Key = onMenu;
            itemMenu.Value = null;
            MenuItems.Add(itemMenu);

            itemMenu.Name = "Nicklist".WildCard();
            itemMenu.Key = onMenu;
            itemMenu.Value = null;
            MenuItems.Add(itemMenu);

            itemMenu.Name = "Menubar".WildCard();
            itemMenu.Key = onMenu;
            itemMenu.Value = null;
            MenuItems.Add(itemMenu);

            itemMenu.Name = "ChannelLink".WildCard();
            itemMenu.Key = onMenu;
            itemMenu.Value = null;
            MenuItems.Add(itemMenu);

            itemMenu.Name = "Link".WildCard();
            itemMenu.Key = onMenu;
            itemMenu.Value = null;
            MenuItems.Add(itemMenu);

            // The caption is assigned only when Compare reports a difference, so an ordinary
            // reload leaves the menubar item untouched. MainForm is dereferenced here without a
            // null check.
            if (!currentMenu.Compare(Options.Options.MainForm.Menubar.Commands.Text, true))
                Options.Options.MainForm.Menubar.Commands.Text = currentMenu;
        }

        /// <summary>
        /// Reads the first section of list whose header matches section, section2 or section3 and
        /// appends its entries to menuItems under the pattern for menu. Returns a menubar caption
        /// if one was picked up, otherwise currentMenubarText. foundSection reports whether a
        /// matching header was seen, even when the section held no entries. An empty section name,
        /// or one starting with "@", makes the first line of list count as the header at once.
        /// </summary>
        internal static string ReadMenuSection(string section, string section2, string section3, List<MenuStruct> menuItems, IList<string> list, string menu, string file, int startline, string group, string currentMenubarText, out bool foundSection)
        {
            // Caption taken from this section; it is set at most once.
            var menubarText = string.Empty;
            foundSection = false;

            var itemmenus = new List<MenuStruct>();
            // Menus named with a leading "@" may begin with event entries; InsertMenu clears this
            // flag through its ref parameter at the first ordinary entry.
            var checkevents = menu.StartsWith("@", StringComparison.Ordinal);
            // Numbers of opening and closing braces in the entry being collected; the entry is
            // complete when the two are equal.
            var bracketCountBegin = 0;
            var bracketCountEnd = 0;
            // True while a brace block spans several lines and further lines are appended to line.
            var newlineFlag = false;
            // line collects the command text after the separator, preParseLine the label text
            // before it.
            var line = new StringBuilder();
            var preParseLine = new StringBuilder();
            var multiline = false;
            int blockCommentCount = 0;
            // Absolute line number where the pending multi-line entry started, passed to
            // InsertMenu so that entry is reported at its first line.
            int startnewline = startline;
            for (var x = 0; x < list.Count; x++)
            {
                // Skips lines until one equals a wanted header, using the Compare extension; empty
                // second and third names are not tested.
                if (!string.IsNullOrEmpty(section) &&
                    !section.StartsWith("@", StringComparison.Ordinal) &&
                    !list[x].Compare("[" + section + "]", true) &&
                    (string.IsNullOrEmpty(section2) || !list[x].Compare("[" + section2 + "]", true)) &&
                    (string.IsNullOrEmpty(section3) || !list[x].Compare("[" + section3 + "]", true)))
                    continue;

                foundSection = true;
                // Entries run from the line after the header up to, but not including, the first
                // empty line, the next line starting with "[", or the end of the list.
                for (var i = x + 1; i < list.Count && !string.IsNullOrEmpty(list[i]) && list[i][0] != '['; i++)
                {
                    // Lines without "=", or with "=" in first position, carry no entry and are
                    // skipped. The key before "=" only serves to split the line and is not used
                    // afterwards.
                    var pos = list[i].IndexOf("=", StringComparison.Ordinal);
                    if (pos <= 0)
                        continue;

                    var keyval = new string[2];
                    // For "n3=Op:/op $1" the key is "n3" and the value "Op:/op $1"; only the first
                    // "=" splits, so any later "=" stays in the value.
                    keyval[0] = list[i].Substring(0, pos);

                    pos++;
                    keyval[1] = list[i].Substring(pos, list[i].Length - pos);

                    // Only trailing whitespace is removed; leading spaces remain so indentation
                    // survives inside multi-line command bodies.
                    string trimmedVal = keyval[1].TrimEnd();

                    if (trimmedVal.SafeSubstring(0, 2).Equals("/*"))
                    {
                        blockCommentCount++;
                        multiline = true;
                    }
                    if (trimmedVal.SafeSubstring(trimmedVal.Length - 2, 2).Equals("*/"))
                    {
                        blockCommentCount--;
                        if (blockCommentCount < 0) blockCommentCount = 0;
                        if (multiline && blockCommentCount == 0)
                        {
                            multiline = false;
                            continue;
                        }
                    }

                    // Lines inside a comment block and values starting with ";" are dropped
                    // without touching any pending entry.
                    if (multiline || trimmedVal.StartsWith(";", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    // First line of an entry: find where the label ends and the command begins.
                    if (!newlineFlag)
                    {
                        var pos2 = 0;
                        // The label ends at the first ":" or at the first "{" that stands alone
                        // between spaces or line edges. For such a brace pos2 is moved back one,
                        // to the space before it, so the brace itself falls into the command part.
                        for (var t = 0; t < trimmedVal.Length; t++)
                        {
                            if (trimmedVal[t] == '{' && (t == 0 || trimmedVal[t - 1] == ' ') && (t + 1 >= trimmedVal.Length || trimmedVal[t + 1] == ' '))
                            {
                                pos2 = t;
                                if (t > 0)
                                {
                                    pos2 -= 1;
                                }
                                break;
                            }
                            // A colon ends the label, so "Op:/op" splits at index 2; whichever of
                            // colon and standalone brace comes first wins.
                            if (trimmedVal[t] == ':')
                            {
                                pos2 = t;
                                break;
                            }
                        }


                        // With pos2 at 0, meaning no separator or one at index 0, the whole value
                        // becomes the label. For "Op {" pos2 is 2 and the label is "Op".
                        preParseLine.Append((pos2 == 0 ? trimmedVal : trimmedVal.Substring(0, pos2)).Trim());
                        // Command text starts at pos2 + 1: just after the colon, or at the brace
                        // itself for the "{" form.
                        if (pos2 > 0)
                        {
                            // On this first line every brace is counted, even one inside a word,
                            // unlike the continuation branch below.
                            for (var t = pos2 + 1; t < trimmedVal.Length; t++)
                            {
                                switch (trimmedVal[t])
                                {
                                    case '{':
                                        bracketCountBegin++;
                                        line.Append(trimmedVal[t]);
                                        break;
                                    case '}':
                                        bracketCountEnd++;
                                        line.Append(trimmedVal[t]);
                                        break;
                                    default:
                                        line.Append(trimmedVal[t]);
                                        break;
                                }
                            }
                            // Unbalanced braces, as with "Op {", start a multi-line entry;
                            // startnewline keeps this first line's number for the later InsertMenu
                            // call.
                            if (bracketCountBegin != bracketCountEnd)
                            {
                                if (!newlineFlag) startnewline = startline + i;
                                newlineFlag = true;
                            }
                            else
                            {
                                // Balanced on one line, so the entry is complete, for example
                                // label "Op" with command "/op $1"; all collectors are then reset
                                // for the next entry.
                                InsertMenu(menu, itemmenus, preParseLine.ToString(), line.ToString(), ref checkevents, file, startline, startline + i, group);
                                startnewline = startline + i;
                                preParseLine.Length = 0;
                                line.Length = 0;
                                bracketCountBegin = 0;
                                bracketCountEnd = 0;
                            }
                        }
                        else
                        {
                            // Label-only line. A lone "{" or "}" is not an entry; a "{" at index 0
                            // lands here because it leaves pos2 at 0.
                            if (preParseLine.Length > 0 && !preParseLine.ToString().Compare("}", false) && !preParseLine.ToString().Compare("{", false))
                            {
                                // During the Menubar read, the first label-only line without a
                                // colon that comes before any entry becomes the caption instead of
                                // an item. Example: a section starting with "n0=Tools" makes
                                // LoadMenu rename the Commands item to "Tools".
                                if (!string.IsNullOrEmpty(currentMenubarText) && string.IsNullOrEmpty(menubarText) && itemmenus.Count == 0 && trimmedVal.IndexOf(":", StringComparison.Ordinal) < 0)
                                {
                                    menubarText = trimmedVal.Trim();
                                }
                                else
                                {
                                    // Otherwise the label becomes an entry with no command.
                                    InsertMenu(menu, itemmenus, preParseLine.ToString(), string.Empty, ref checkevents, file, startline, startline + i, group);
                                }

                            }
                            startnewline = startline + i;
                            preParseLine.Length = 0;
                            line.Length = 0;
                            bracketCountBegin = 0;
                            bracketCountEnd = 0;
                        }
                    }
                    else
                    {
                        // Continuation line: every character is appended, but only braces with a
                        // space or a line edge on both sides are counted, so the braces in text
                        // such as "$x{1}" do not change the balance.
                        for (var t = 0; t < trimmedVal.Length; t++)
                        {
                            switch (trimmedVal[t])
                            {
                                case '{':
                                    if ((t == 0 || trimmedVal[t - 1] == ' ') && (t + 1 >= trimmedVal.Length || trimmedVal[t + 1] == ' '))
                                        bracketCountBegin++;
                                    line.Append(trimmedVal[t]);
                                    break;
                                case '}':
                                    if ((t == 0 || trimmedVal[t - 1] == ' ') && (t + 1 >= trimmedVal.Length || trimmedVal[t + 1] == ' '))
                                        bracketCountEnd++;
                                    line.Append(trimmedVal[t]);
                                    break;
                                default:
                                    line.Append(trimmedVal[t]);
                                    break;
                            }
                        }
                        // Braces balanced again, so the block is closed. For the lines "Op {", "
                        // echo hi" and "}" the entry is label "Op" with command "{\n  echo hi\n}",
                        // reported at the line where it began.
                        if (bracketCountBegin == bracketCountEnd)
                        {
                            InsertMenu(menu, itemmenus, preParseLine.ToString(), line.ToString(), ref checkevents, file, startline, startnewline, group);
                            startnewline = startline + i;
                            preParseLine.Length = 0;
                            line.Length = 0;
                            bracketCountBegin = 0;
                            bracketCountEnd = 0;
                            newlineFlag = false;
                        }
                    }
                    // Lines of a command body are joined with "\n"; after a completed entry line
                    // has been reset to empty, so nothing is added then.
                    if (line.Length > 0) line.Append("\n");
                }
                // The section ended while a block was still open; what was collected so far is
                // inserted rather than lost.
                if (newlineFlag && preParseLine.Length > 0)
                {
                    InsertMenu(menu, itemmenus, preParseLine.ToString(), line.ToString(), ref checkevents, file, startline, startnewline, group);
                }
                // Only the first matching section is read; later sections with the same header are
                // ignored.
                break;
            }
            // Entries are gathered in a local list first, so InsertMenu's check for an empty
            // collection refers to this section alone, and they reach the shared list only after
            // the whole section was read.
            for (var i = 0; i < itemmenus.Count; i++)
            {
                menuItems.Add(itemmenus[i]);
            }
            // A caption found in this section wins; otherwise the caller's caption is handed back
            // unchanged.
            return !string.IsNullOrEmpty(menubarText) ? menubarText : currentMenubarText;
        }

        /// <summary>
        /// Fills the menubar's Commands dropdown from the "Menubar" entries, using the selected
        /// window as context.
        /// </summary>
        internal static void GetMenubar(object sender, EventArgs e)
        {
            if (Options.Options.MainForm == null)
            {
                return;
            }
            // Cleared before the window lookup, so without a selected window the dropdown ends up
            // empty rather than showing old items.
            Options.Options.MainForm.Menubar.Commands.DropDownItems.Clear();
            var formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (formWindow == null)
            {
                return;
            }
            var menu = BuildMenu("Menubar");
            if (menu == null)
            {
                return;
            }
            // Context tags passed to OnMenu; the dictionary compares its keys ignoring case.
            var tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            tags.Add("$menu", "menubar");
            tags.Add("$menutype", "menubar");
            tags.Add("$menucontext", "window");
            // The user argument is the window's own name looked up among the server's users, which
            // only finds someone for windows named after a nick, such as queries. The token list
            // holds the own nick, or one empty string when there is no server.
            Scripting.OnMenu(menu, formWindow.Server != null && formWindow.Server.Users.ContainsKey(formWindow.WindowName) ? formWindow.Server.Users[formWindow.WindowName] : null, Scripting.FindChannel(formWindow), formWindow.Server, Options.Options.MainForm.Menubar.Commands.DropDownItems, new[] { (formWindow.Server != null) ? formWindow.Server.Nick : string.Empty }, tags, formWindow.Name, OnMenuType.Menubar, OnMenuContext.Window, false);
        }

        /// <summary>
        /// Works like GetMenubar, but for a custom top-level menubar item: the item's Popup value
        /// names the menu to build and is also the only token.
        /// </summary>
        internal static void GetCustomMenubar(object sender, EventArgs e)
        {
            if (Options.Options.MainForm == null)
            {
                return;
            }
            // Does nothing unless raised by a CustomMenuItem.
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            customMenuItem.DropDownItems.Clear();
            var formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (formWindow == null)
            {
                return;
            }
            var menu = BuildMenu(customMenuItem.Popup);
            if (menu == null)
            {
                return;
            }

            var tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            tags.Add("$menu", customMenuItem.Popup);
            tags.Add("$menutype", "topmenubar");
            tags.Add("$menucontext", "window");
            Scripting.OnMenu(menu, formWindow.Server != null && formWindow.Server.Users.ContainsKey(formWindow.WindowName) ? formWindow.Server.Users[formWindow.WindowName] : null, Scripting.FindChannel(formWindow), formWindow.Server, customMenuItem.DropDownItems, new[] { customMenuItem.Popup }, tags, formWindow.Name, OnMenuType.Custom, OnMenuContext.Window, false);
        }

        /// <summary>
        /// Fills a status bar context menu with the scripted menu called name, using the selected
        /// window as context and the own nick as token.
        /// </summary>
        internal static void GetCustomStatusbar(ContextMenuStrip contextMenuStrip, string name)
        {
            if (Options.Options.MainForm == null)
            {
                return;
            }

            // Items are cleared even when no window or menu is found afterwards.
            contextMenuStrip.Items.Clear();
            var formWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (formWindow == null)
            {
                return;
            }

            var menu = BuildMenu(name);
            if (menu == null)
            {
                return;
            }

            var tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            tags.Add("$menu", name);
            tags.Add("$menutype", "statusbar");
            tags.Add("$menucontext", "window");
            Scripting.OnMenu(menu, formWindow.Server != null && formWindow.Server.Users.ContainsKey(formWindow.WindowName) ?
                formWindow.Server.Users[formWindow.WindowName] : null, Scripting.FindChannel(formWindow), formWindow.Server, contextMenuStrip.Items, new[] { (formWindow.Server != null) ?
                formWindow.Server.Nick : string.Empty }, tags, formWindow.Name, OnMenuType.Custom, OnMenuContext.Window, false);
        }

        /// <summary>
        /// Returns a new list, possibly empty, of the key/value pairs of every MenuItems entry
        /// whose pattern matches menuname, in load order. The "-" entries that LoadMenu appends for
        /// the seven standard menus therefore come last in those menus.
        /// </summary>
        internal static List<KeyValuePair<CoreScript, CoreScript>> BuildMenu(string menuname)
        {
            var keyValues = new List<KeyValuePair<CoreScript, CoreScript>>();
            for (var i = 0; i < MenuItems.Count; i++)
            {
                if (!MenuItems[i].Name.IsMatch(menuname))
                    continue;
                keyValues.Add(new KeyValuePair<CoreScript, CoreScript>(MenuItems[i].Key, MenuItems[i].Value));
            }
            return keyValues;
        }

        /// <summary>
        /// Builds a scripted context menu for a window and hands it to Scripting.OnMenu. menuType
        /// picks the entry set: the window's own menu, the nicklist or query menu for a nick, or
        /// the ChannelLink or Link menu for the clicked word in lastWord. customMenu adds that
        /// named menu's entries after the chosen ones; with useDefault false only those entries are
        /// used.
        /// </summary>
        internal static void GenerateWindowMenu(FormWindow formWindow, string lastWord, string menuContext, MenuType menuType, ContextMenuStrip contextMenuStrip, string customMenu = "", bool useDefault = true)
        {
            if (formWindow == null)
            {
                return;
            }
            var channel = Scripting.FindChannel(formWindow);
            // lastWord counts as a nick only for Nick menus.
            var newSelect = menuType == MenuType.Nick ? lastWord : string.Empty;
            // Right-clicking a nick in a channel first selects it in the nicklist, so the
            // selection loop further down includes it.
            if (useDefault && (!string.IsNullOrEmpty(newSelect)) && menuType == MenuType.Nick && formWindow.WindowType == WindowType.Channel && formWindow.Nicklist != null)
            {
                formWindow.Nicklist.SelectNick(newSelect);
            }

            // me is the name looked up among the server's users for OnMenu: the own nick by
            // default, the clicked nick for Nick menus.
            var me = formWindow.Server != null ? formWindow.Server.Nick : string.Empty;
            var tokens = string.Empty;

            var useCustom = !string.IsNullOrEmpty(customMenu);
            var onmenuType = OnMenuType.None;
            var tags = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var menu = new List<KeyValuePair<CoreScript, CoreScript>>();

            var builder = new StringBuilder();
            // Tags are chosen first, then the entries; both depend on menuType and on the window
            // type.
            if (useDefault)
            {
                if (menuType == MenuType.Nick)
                {
                    // In a channel a nick menu is the nicklist menu with hotlink context;
                    // elsewhere it is treated as the query menu with window context.
                    if (formWindow.WindowType == WindowType.Channel)
                    {
                        onmenuType = OnMenuType.Nicklist;
                        tags.Add("$menu", "nicklist");
                        tags.Add("$menutype", "nicklist");
                        tags.Add("$menucontext", "hotlink");
                    }
                    else
                    {
                        onmenuType = OnMenuType.Private;
                        tags.Add("$menu", "query");
                        tags.Add("$menutype", "query");
                        tags.Add("$menucontext", "window");
                    }
                }
                else
                {
                    // A named custom menu takes over the tags; otherwise they follow the window
                    // type, with menuContext as the context tag. Window types not listed get no
                    // tags.
                    if (useCustom)
                    {
                        onmenuType = OnMenuType.Custom;
                        tags.Add("$menu", customMenu);
                        tags.Add("$menutype", "custom");
                        tags.Add("$menucontext", "hotlink");
                    }
                    else
                        switch (formWindow.WindowType)
                        {
                            case WindowType.Channel:
                                onmenuType = OnMenuType.Channel;
                                tags.Add("$menu", "channel");
                                tags.Add("$menutype", "channel");
                                tags.Add("$menucontext", menuContext);
                                break;
                            case WindowType.Private:
                            case WindowType.Chat:
                                onmenuType = OnMenuType.Private;
                                tags.Add("$menu", "query");
                                tags.Add("$menutype", "query");
                                tags.Add("$menucontext", menuContext);
                                break;
                            case WindowType.Server:
                                onmenuType = OnMenuType.Server;
                                tags.Add("$menu", "status");
                                tags.Add("$menutype", "status");
                                tags.Add("$menucontext", menuContext);
                                break;
                            case WindowType.Custom:
                                onmenuType = OnMenuType.Custom;
                                tags.Add("$menu", formWindow.WindowName);
                                tags.Add("$menutype", "custom");
                                tags.Add("$menucontext", menuContext);
                                break;
                        }
                }
                // This switch sets onmenuType again, so for MenuType.Default the window type
                // decides it even when customMenu was given, while the tags above still say
                // custom.
                switch (menuType)
                {
                    case MenuType.Default:
                        switch (formWindow.WindowType)
                        {
                            case WindowType.Channel:
                                onmenuType = OnMenuType.Channel;
                                menu = BuildMenu("Channel");
                                break;

                            case WindowType.Chat:
                                onmenuType = OnMenuType.Private;
                                // Chat window names start with "=", which is removed so the token
                                // is the bare nick: "=alice" gives "alice".
                                tokens = formWindow.WindowName.TrimStart('=');
                                menu = BuildMenu("Query");
                                break;

                            case WindowType.Private:
                                onmenuType = OnMenuType.Private;
                                tokens = formWindow.WindowName;
                                menu = BuildMenu("Query");
                                break;

                            case WindowType.Server:
                                onmenuType = OnMenuType.Server;
                                menu = BuildMenu("Status");
                                break;

                            case WindowType.Custom:
                                onmenuType = OnMenuType.Custom;
                                menu = BuildMenu(formWindow.WindowName);
                                break;
                        }
                        break;

                    // MenuType.Channel is a clicked channel link; the token is the clicked word.
                    case MenuType.Channel:
                        onmenuType = OnMenuType.ChannelLink;
                        tokens = lastWord;
                        menu = BuildMenu("ChannelLink");
                        break;

                    case MenuType.Link:
                        onmenuType = OnMenuType.Link;
                        tokens = lastWord;
                        menu = BuildMenu("Link");
                        break;

                    // In a channel the nicklist menu is used, elsewhere the query menu; the
                    // clicked nick becomes both the looked-up user and the token.
                    case MenuType.Nick:
                        onmenuType = (formWindow.WindowType == WindowType.Channel) ? OnMenuType.Nicklist : OnMenuType.Private;
                        menu = (formWindow.WindowType == WindowType.Channel) ? BuildMenu("Nicklist") : BuildMenu("Query");
                        me = newSelect;
                        tokens = newSelect;
                        break;
                }
                // In channel windows without a custom menu, the tokens become all selected nicks
                // joined by spaces, each passed through StripPrefixfromNick; indices outside the
                // item range are skipped. This replaces any token set above, including a clicked
                // nick.
                if (formWindow.WindowType == WindowType.Channel && !useCustom && formWindow.Nicklist != null)
                {
                    for (var i = 0; i < formWindow.Nicklist.SelectedIndices.Count; i++)
                    {
                        if (formWindow.Nicklist.SelectedIndices[i] <= -1 || formWindow.Nicklist.SelectedIndices[i] >= formWindow.Nicklist.Items.Count)
                            continue;
                        builder.Append(IrcCore.StripPrefixfromNick(formWindow.Nicklist.Items[formWindow.Nicklist.SelectedIndices[i]].Text, formWindow.Server));
                        builder.Append(' ');
                    }
                    tokens = builder.ToString().Trim();
                }
            }
            else
            {
                onmenuType = OnMenuType.Custom;
                tags.Add("$menu", customMenu);
                tags.Add("$menutype", "custom");
                tags.Add("$menucontext", "hotlink");
            }

            // Custom, link and channel link menus always use the clicked word as token, undoing
            // the nicklist selection set just above.
            if (useCustom || menuType == MenuType.Link || menuType == MenuType.Channel)
            {
                tokens = lastWord;
            }

            // Entries of the custom menu are appended after the standard ones, so they appear
            // below them.
            if (!string.IsNullOrEmpty(customMenu))
            {
                var newMenus = BuildMenu(customMenu);
                for (var i = 0; i < newMenus.Count; i++)
                {
                    menu.Add(new KeyValuePair<CoreScript, CoreScript>(newMenus[i].Key, newMenus[i].Value));
                }
            }

            if (menu == null)
            {
                return;
            }
            // tokens is split on single spaces; an empty tokens string yields one empty token. The
            // context passed is always Hotlink here; menuContext only reaches the tags.
            Scripting.OnMenu(menu,
                formWindow.Server != null && formWindow.Server.Users.ContainsKey(me) ?
                    formWindow.Server.Users[me] : null, channel, formWindow.Server, contextMenuStrip.Items, tokens.Split(' '), tags, formWindow.Name, onmenuType, OnMenuContext.Hotlink, false);
        }

        /// <summary>
        /// Fills items with a menu for the window called name. With window set it is the scripted
        /// default menu; otherwise it is the built-in window system menu. In both cases plugins
        /// receive the finished items through SendMenu, and any non-zero result clears them.
        /// </summary>
        internal static void GenerateMenu(string name, bool window, string contextMenu, ToolStripItemCollection items)
        {
            var formWindow = WindowControl.GetFormWindow(name);
            if (formWindow == null)
            {
                return;
            }
            if (window)
            {
                // The scripted menu is built in a scratch context menu and its items copied to an
                // array before AddRange, because a ToolStripItem added to another collection is
                // taken away from its old owner.
                var customcontextMenuStrip = new CustomContextMenu();
                GenerateWindowMenu(formWindow, string.Empty, contextMenu, MenuType.Default, customcontextMenuStrip);
                var menus = new ToolStripItem[customcontextMenuStrip.Items.Count];
                customcontextMenuStrip.Items.CopyTo(menus, 0);
                items.AddRange(menus);
                // A non-zero result from the plugin host discards the whole menu.
                if ((int)PluginControl.PluginHostv2.SendMenu(formWindow.WindowWrapperv2, ZensaLix.Plugins.ApiV2.Enumerators.MenuType.System, ZensaLix.Plugins.ApiV2.Enumerators.MenuContext.Window, string.Empty, items, EatData.EatNone) != 0)
                {
                    items.Clear();
                }
                return;
            }

            // Items are gathered in a list and added to items in one call at the end.
            var menuItems = new List<ToolStripItem>();
            if (formWindow.WindowType == WindowType.Channel)
            {
                // Channel windows start with a rejoin item, handled by ParseDockMenu through its
                // "rejoin" tag.
                var rejoinItem = new CustomMenuItem();
                rejoinItem.Name = formWindow.Name;
                rejoinItem.Text = Language.Rejoin;
                rejoinItem.Tag = "rejoin";
                rejoinItem.Click += WindowControl.ParseDockMenu;
                menuItems.Add(rejoinItem);
                menuItems.Add(new ToolStripSeparator());
            }

            // Nicklist placement submenu. Items handled by ParseTagsClick carry the command to run
            // in Tag and the window in Name.
            if (formWindow.WindowType == WindowType.Channel && formWindow.Nicklist != null)
            {
                var userlist = new CustomMenuItem();
                userlist.Name = formWindow.Name;
                userlist.Text = Language.Nicklist;

                var userlistDefault = new CustomMenuItem();
                userlistDefault.Name = formWindow.Name;
                userlistDefault.Text = Language.Default;
                userlistDefault.Tag = "/.!nicklist -d";
                userlistDefault.Click += ParseTagsClick;
                // Default is checked when the nicklist follows the global dock setting; Right,
                // Left and Off can only be checked when it does not.
                if (formWindow.Nicklist.DefaultDock)
                {
                    userlistDefault.Checked = true;
                }
                var userlistRight = new CustomMenuItem();
                userlistRight.Name = formWindow.Name;
                userlistRight.Text = Language.Right;
                userlistRight.Tag = "/.!nicklist -r";
                userlistRight.Click += ParseTagsClick;
                if (!formWindow.Nicklist.DefaultDock && !formWindow.Nicklist.Off && formWindow.Nicklist.Dock == DockStyle.Right)
                {
                    userlistRight.Checked = true;
                }
                var userlistLeft = new CustomMenuItem();
                userlistLeft.Name = formWindow.Name;
                userlistLeft.Text = Language.Left;
                userlistLeft.Tag = "/.!nicklist -l";
                userlistLeft.Click += ParseTagsClick;
                if (!formWindow.Nicklist.DefaultDock && !formWindow.Nicklist.Off && formWindow.Nicklist.Dock == DockStyle.Left)
                {
                    userlistLeft.Checked = true;
                }
                var userlistOff = new CustomMenuItem();
                userlistOff.Name = formWindow.Name;
                userlistOff.Text = Language.Off;
                userlistOff.Tag = "/.!nicklist -o";
                userlistOff.Click += ParseTagsClick;
                if (!formWindow.Nicklist.DefaultDock && formWindow.Nicklist.Off)
                {
                    userlistOff.Checked = true;
                }
                // Autohide has three states held in two lists: Default when the window name is in
                // neither, On when only in the include list, Off when only in the exclude list.
                // These items carry the window name in Name, which their handlers use as the list
                // key, and the window itself in Tag.
                var userlistAutohide = new CustomMenuItem();
                userlistAutohide.Name = formWindow.Name;
                userlistAutohide.Text = Language.Autohide;
                var userlistAutohideold = new CustomMenuItem();
                userlistAutohideold.Name = formWindow.WindowName;
                userlistAutohideold.Text = Language.Default;
                userlistAutohideold.Tag = formWindow;
                userlistAutohideold.Checked = !NicklistBox.ExcludeAutohide.Contains(formWindow.WindowName) && !NicklistBox.IncludeAutohide.Contains(formWindow.WindowName);
                userlistAutohideold.Click += NicklistAutohideDefaultOnClick;
                var userlistAutohideon = new CustomMenuItem();
                userlistAutohideon.Name = formWindow.WindowName;
                userlistAutohideon.Text = Language.On;
                userlistAutohideon.Tag = formWindow;
                userlistAutohideon.Checked = !NicklistBox.ExcludeAutohide.Contains(formWindow.WindowName) && NicklistBox.IncludeAutohide.Contains(formWindow.WindowName);
                userlistAutohideon.Click += NicklistAutohideOnOnClick;
                var userlistAutohideoff = new CustomMenuItem();
                userlistAutohideoff.Name = formWindow.WindowName;
                userlistAutohideoff.Text = Language.Off;
                userlistAutohideoff.Tag = formWindow;
                userlistAutohideoff.Checked = NicklistBox.ExcludeAutohide.Contains(formWindow.WindowName) && !NicklistBox.IncludeAutohide.Contains(formWindow.WindowName);
                userlistAutohideoff.Click += NicklistAutohideOffOnClick;
                userlistAutohide.DropDownItems.AddRange(new ToolStripItem[] {
                    userlistAutohideold,
                    userlistAutohideon,
                    userlistAutohideoff
                });

                var userlistdefaults = new CustomMenuItem();
                userlistdefaults.Name = formWindow.Name;
                userlistdefaults.Text = Language.ResetDefault;
                userlistdefaults.Click += ParseTagsClick;
                userlistdefaults.Tag = "/.!nicklist -f";

                var userlistDefaultset = new CustomMenuItem();
                userlistDefaultset.Name = formWindow.Name;
                userlistDefaultset.Text = Language.SetAsDefault;
                userlistDefaultset.Click += ParseTagsClick;
                // Set as default is enabled only when the nicklist has its own dock setting; the
                // command in its tag follows the current Dock value.
                if (!formWindow.Nicklist.DefaultDock)
                {
                    switch (formWindow.Nicklist.Dock)
                    {
                        case DockStyle.Left:
                            userlistDefaultset.Tag = "/.!nicklist -ls";
                            break;
                        case DockStyle.Right:
                            userlistDefaultset.Tag = "/.!nicklist -rs";
                            break;
                        case DockStyle.None:
                            userlistDefaultset.Tag = "/.!nicklist -os";
                            break;
                    }
                    userlistDefaultset.Enabled = true;
                }
                else
                    userlistDefaultset.Enabled = false;
                userlist.DropDownItems.AddRange(new ToolStripItem[] {
                    userlistDefault,
                    new ToolStripSeparator(),
                    userlistRight,
                    userlistLeft,
                    userlistOff,
                    new ToolStripSeparator(),
                    userlistAutohide,
                    new ToolStripSeparator(),
                    userlistdefaults,
                    userlistDefaultset
                });
                menuItems.Add(userlist);
            }

            // Topic bar submenu, present only when the window has a topic box; the commands name
            // the window so they act on it whatever window runs them.
            if (formWindow.TopicBox != null)
            {
                var topicbar = new CustomMenuItem();
                topicbar.Name = formWindow.Name;
                topicbar.Text = Language.Topic;

                var topicbarDefault = new CustomMenuItem();
                topicbarDefault.Name = formWindow.Name;
                topicbarDefault.Text = Language.Default;
                topicbarDefault.Tag = "/.!topicbox -d " + formWindow.WindowName;
                topicbarDefault.Click += ParseTagsClick;
                if (formWindow.TopicBox != null && formWindow.TopicBox.DefaultVisibility)
                {
                    topicbarDefault.Checked = true;
                }

                var topicbarOn = new CustomMenuItem();
                topicbarOn.Name = formWindow.Name;
                topicbarOn.Text = Language.Show;
                topicbarOn.Tag = "/.!topicbox -h " + formWindow.WindowName;
                topicbarOn.Click += ParseTagsClick;
                if (formWindow.TopicBox != null &&
                    !formWindow.TopicBox.DefaultVisibility &&
                    formWindow.TopicBox.VisibilityStyle == VisibilityStyle.Show)
                {
                    topicbarOn.Checked = true;
                }

                var topicbarSticky = new CustomMenuItem();
                topicbarSticky.Name = formWindow.Name;
                topicbarSticky.Text = Language.ShowSticky;
                topicbarSticky.Tag = "/.!topicbox -t " + formWindow.WindowName;
                topicbarSticky.Click += ParseTagsClick;
                if (formWindow.TopicBox != null &&
                    !formWindow.TopicBox.DefaultVisibility &&
                    formWindow.TopicBox.VisibilityStyle == VisibilityStyle.ShowSticky)
                {
                    topicbarSticky.Checked = true;
                }

                var topicbarOff = new CustomMenuItem();
                topicbarOff.Name = formWindow.Name;
                topicbarOff.Text = Language.Off;
                topicbarOff.Tag = "/.!topicbox -o " + formWindow.WindowName;
                topicbarOff.Click += ParseTagsClick;
                if (formWindow.TopicBox != null &&
                    !formWindow.TopicBox.DefaultVisibility &&
                    formWindow.TopicBox.VisibilityStyle == VisibilityStyle.Off)
                {
                    topicbarOff.Checked = true;
                }

                // As with the nicklist, Set as default is enabled only when the window overrides
                // the default visibility.
                var topicbarSet = new CustomMenuItem();
                topicbarSet.Name = formWindow.Name;
                topicbarSet.Text = Language.SetAsDefault;
                topicbarSet.Click += ParseTagsClick;
                if (formWindow.TopicBox != null && !formWindow.TopicBox.DefaultVisibility)
                {
                    switch (formWindow.TopicBox.VisibilityStyle)
                    {
                        case VisibilityStyle.Show:
                            topicbarSet.Tag = "/.!topicbox -hs";
                            break;
                        case VisibilityStyle.ShowSticky:
                            topicbarSet.Tag = "/.!topicbox -ts";
                            break;
                        case VisibilityStyle.Off:
                            topicbarSet.Tag = "/.!topicbox -os";
                            break;
                    }
                    topicbarSet.Enabled = true;
                }
                else
                    topicbarSet.Enabled = false;

                topicbar.DropDownItems.AddRange(new ToolStripItem[] {
                    topicbarDefault,
                    new ToolStripSeparator(),
                    topicbarOn,
                    topicbarSticky,
                    topicbarOff,
                    new ToolStripSeparator(),
                    topicbarSet
                });
                menuItems.Add(topicbar);
            }

            // Icon submenu: Default is checked when no custom icon is set, and Set as default
            // needs both a custom icon and its file name.
            var icon = new CustomMenuItem();
            icon.Name = formWindow.Name;
            icon.Text = Language.Icon;

            var iconDefault = new CustomMenuItem();
            iconDefault.Name = formWindow.Name;
            iconDefault.Text = Language.Default;
            iconDefault.Click += ResetIcon;
            iconDefault.Checked = !formWindow.CustomIcon;

            var iconSelect = new CustomMenuItem();
            iconSelect.Name = formWindow.Name;
            iconSelect.Text = Language.Select;
            iconSelect.Click += IconSelectOnClick;

            var iconSet = new CustomMenuItem();
            iconSet.Name = formWindow.Name;
            iconSet.Text = Language.SetAsDefault;
            iconSet.Click += SetIconDefaultOnClick;
            iconSet.Enabled = (formWindow.CustomIcon && !string.IsNullOrEmpty(formWindow.CustomIconFile));

            icon.DropDownItems.AddRange(new ToolStripItem[] {
                iconDefault,
                new ToolStripSeparator(),
                iconSelect,
                new ToolStripSeparator(),
                iconSet
            });
            menuItems.Add(icon);

            // Buffer submenu, only for windows that have a text view.
            if (formWindow.TextView != null)
            {
                var buffer = new CustomMenuItem();
                buffer.Name = formWindow.Name;
                buffer.Text = Language.Buffer;

                var bufferSave = new CustomMenuItem();
                bufferSave.Name = formWindow.Name;
                bufferSave.Text = Language.SaveAs;
                bufferSave.Click += BufferSaveAsOnClick;

                var bufferSaveFmt = new CustomMenuItem();
                bufferSaveFmt.Name = formWindow.Name;
                bufferSaveFmt.Text = Language.SaveFormattedAs;
                bufferSaveFmt.Click += BufferSaveFormattedAsOnClick;

                var bufferCopy = new CustomMenuItem();
                bufferCopy.Name = formWindow.Name;
                bufferCopy.Text = Language.Copy;
                // The anonymous handlers capture formWindow, so they act on the window this menu
                // was built for regardless of the item's Name.
                bufferCopy.Click += delegate
                {
                    ClipBoard.Copy(formWindow.TextView.Text, false);
                };

                var bufferCopyFmt = new CustomMenuItem();
                bufferCopyFmt.Name = formWindow.Name;
                bufferCopyFmt.Text = Language.CopyFormatted;
                // Copy puts the plain text on the clipboard, Copy formatted the output of
                // FormattedText.
                bufferCopyFmt.Click += delegate
                {
                    ClipBoard.Copy(formWindow.TextView.FormattedText(false, false), false);
                };

                var bufferClear = new CustomMenuItem();
                bufferClear.Name = formWindow.Name;
                bufferClear.Text = Language.Clear;
                bufferClear.Click += BufferClearOnClick;

                var bufferSize = new CustomMenuItem();
                bufferSize.Name = formWindow.Name;
                bufferSize.Text = Language.MaxBufferLines;

                var bufferSizedef = new CustomMenuItem();
                bufferSizedef.Name = formWindow.Name;
                // The Default label shows the global line limit only while it is the one in use;
                // Custom shows the window's own limit only while that is in use.
                bufferSizedef.Text = Language.Default + (!formWindow.TextView.UseCustomBuffer ? " (" + Messages.MaxBuffer + " " + Language.Lines + ")" : string.Empty);
                bufferSizedef.Checked = !formWindow.TextView.UseCustomBuffer;
                // Back to the global limit; a saved window entry, keyed "network|window" with an
                // empty network when there is no server, has its Buffer set to -1.
                bufferSizedef.Click += delegate
                {
                    formWindow.TextView.UseCustomBuffer = false;
                    formWindow.TextView.MaxBuffer = Messages.MaxBuffer;
                    var savedKey = string.Format("{0}|{1}", (formWindow.Server != null) ? formWindow.Server.Network : string.Empty, formWindow.WindowName);
                    if (WindowOptions.SavedWindows.ContainsKey(savedKey))
                    {
                        WindowOptions.SavedWindows[savedKey].Buffer = -1;
                    }
                };

                var bufferSizeCustom = new CustomMenuItem();
                bufferSizeCustom.Name = formWindow.Name;
                bufferSizeCustom.Text = Language.Custom + (formWindow.TextView.UseCustomBuffer ? " (" + formWindow.TextView.MaxBuffer + " " + Language.Lines + ")" : string.Empty);
                bufferSizeCustom.Checked = formWindow.TextView.UseCustomBuffer;
                // Asks for a number with the Popup dialog, owned by the window itself when it
                // floats or by the main form when it is an MDI child.
                bufferSizeCustom.Click += delegate
                {
                    Form form;
                    if (!formWindow.IsMdiChild)
                        form = formWindow;
                    else
                        form = Options.Options.MainForm;

                    using (MainForm.Popup = new Popup(form, Language.Select, Language.Size + ":", string.Empty, "e", new List<string>()))
                    {
                        if (MainForm.Popup.ShowDialog(MainForm.GetTopForm(form)) == DialogResult.OK)
                        {
                            var newval = Options.Options.MainForm.PopupString.TrimStart();
                            // Empty or non-numeric input gives -1. Example: "500" sets a custom
                            // limit of 500 and saves 500; "abc" returns to the global limit and
                            // saves -1; "0" counts as a custom limit of 0.
                            int limit = !string.IsNullOrEmpty(newval) && Num.IsNumeric(newval) ? Num.ToInt(newval, -1) : -1;
                            formWindow.TextView.UseCustomBuffer = (limit > -1);
                            formWindow.TextView.MaxBuffer = (limit > -1 ? limit : Messages.MaxBuffer); // Reset to default
                            var savedKey = string.Format("{0}|{1}", (formWindow.Server != null) ? formWindow.Server.Network : string.Empty, formWindow.WindowName);
                            if (WindowOptions.SavedWindows.ContainsKey(savedKey))
                            {
                                WindowOptions.SavedWindows[savedKey].Buffer = limit;
                            }
                        }
                    }
                };

                bufferSize.DropDownItems.Add(bufferSizedef);
                bufferSize.DropDownItems.Add(bufferSizeCustom);
                buffer.DropDownItems.AddRange(new ToolStripItem[] {
                    bufferSave,
                    bufferSaveFmt,
                    new ToolStripSeparator(),
                    bufferCopy,
                    bufferCopyFmt,
                    new ToolStripSeparator(),
                    bufferSize,
                    new ToolStripSeparator(),
                    bufferClear
                });
                menuItems.Add(buffer);
            }

            // Picture windows get only a Save item under Background; other text-bearing windows
            // get the full background submenu.
            if (formWindow.WindowType == WindowType.Custom && formWindow.PictureWindow)
            {
                var background = new CustomMenuItem();
                background.Name = formWindow.Name;
                background.Text = Language.Background;
                var backgroundSave = new CustomMenuItem();
                backgroundSave.Name = formWindow.Name;
                backgroundSave.Text = Language.SaveAs;
                backgroundSave.Tag = formWindow;
                backgroundSave.Click += BackgroundSaveOnClick;
                background.DropDownItems.Add(backgroundSave);
                menuItems.Add(background);
            }
            else if (formWindow.WindowType == WindowType.Status || formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private || (formWindow.WindowType == WindowType.Custom && formWindow.TextView != null))
            {
                var background = new CustomMenuItem();
                background.Name = formWindow.Name;
                background.Text = Language.Background;

                var backgroundDef = new CustomMenuItem();
                backgroundDef.Name = formWindow.Name;
                backgroundDef.Text = Language.Default;
                backgroundDef.Checked = !formWindow.CustomBackground;
                backgroundDef.Click += delegate
                {
                    // Background commands address the status window by the literal name "Status
                    // Window" and every other window by its window name.
                    Scripting.ExecuteAlias($"/background -x \"{(formWindow.WindowType == WindowType.Status ? "Status Window" : formWindow.WindowName)}\"", formWindow.Name, null, 0, false, false, false);
                };

                var backgroundSet = new CustomMenuItem();
                backgroundSet.Name = formWindow.Name;
                backgroundSet.Text = Language.Select;
                backgroundSet.Click += BackgroundSelectOnClick;

                var backgroundCenter = new CustomMenuItem();
                backgroundCenter.Name = formWindow.Name;
                backgroundCenter.Text = Language.Center;
                backgroundCenter.Click += delegate
                {
                    Scripting.ExecuteAlias($"/background -c \"{(formWindow.WindowType == WindowType.Status ? "Status Window" : formWindow.WindowName)}\"", formWindow.Name, null, 0, false, false, false);
                };
                // The layout items reflect the window's own layout when it has a custom
                // background, otherwise the global ChannelBackgroundLayout.
                backgroundCenter.Checked = (formWindow.CustomBackground ? (formWindow.BackgroundImageLayout == ImageLayout.Center) : (Backgrounds.ChannelBackgroundLayout == ImageLayout.Center));

                var backgroundStretch = new CustomMenuItem();
                backgroundStretch.Name = formWindow.Name;
                backgroundStretch.Text = Language.Stretch;
                backgroundStretch.Click += delegate
                {
                    Scripting.ExecuteAlias($"/background -r \"{(formWindow.WindowType == WindowType.Status ? "Status Window" : formWindow.WindowName)}\"", formWindow.Name, null, 0, false, false, false);
                };
                backgroundStretch.Checked = (formWindow.CustomBackground ? (formWindow.BackgroundImageLayout == ImageLayout.Stretch) : (Backgrounds.ChannelBackgroundLayout == ImageLayout.Stretch));

                var backgroundTile = new CustomMenuItem();
                backgroundTile.Name = formWindow.Name;
                backgroundTile.Text = Language.Tile;
                backgroundTile.Click += delegate
                {
                    Scripting.ExecuteAlias($"/background -t \"{(formWindow.WindowType == WindowType.Status ? "Status Window" : formWindow.WindowName)}\"", formWindow.Name, null, 0, false, false, false);
                };
                backgroundTile.Checked = (formWindow.CustomBackground ? (formWindow.BackgroundImageLayout == ImageLayout.Tile) : (Backgrounds.ChannelBackgroundLayout == ImageLayout.Tile));

                var backgroundZoom = new CustomMenuItem();
                backgroundZoom.Name = formWindow.Name;
                backgroundZoom.Text = Language.Zoom;
                backgroundZoom.Click += delegate
                {
                    Scripting.ExecuteAlias($"/background -f \"{(formWindow.WindowType == WindowType.Status ? "Status Window" : formWindow.WindowName)}\"", formWindow.Name, null, 0, false, false, false);
                };
                backgroundZoom.Checked = (formWindow.CustomBackground ? (formWindow.BackgroundImageLayout == ImageLayout.Zoom) : (Backgrounds.ChannelBackgroundLayout == ImageLayout.Zoom));

                var backgroundNone = new CustomMenuItem();
                backgroundNone.Name = formWindow.Name;
                backgroundNone.Text = Language.None;
                backgroundNone.Click += delegate
                {
                    Scripting.ExecuteAlias($"/background -n \"{(formWindow.WindowType == WindowType.Status ? "Status Window" : formWindow.WindowName)}\"", formWindow.Name, null, 0, false, false, false);
                };
                backgroundNone.Checked = (formWindow.CustomBackground ? (formWindow.BackgroundImageLayout == ImageLayout.None) : (Backgrounds.ChannelBackgroundLayout == ImageLayout.None));

                var backgroundSetdef = new CustomMenuItem();
                backgroundSetdef.Name = formWindow.Name;
                backgroundSetdef.Text = Language.SetAsDefault;
                backgroundSetdef.Click += delegate
                {
                    Scripting.ExecuteAlias($"/background -e \"{(formWindow.WindowType == WindowType.Status ? "Status Window" : formWindow.WindowName)}\"", formWindow.Name, null, 0, false, false, false);
                };

                background.DropDownItems.AddRange(new ToolStripItem[]
                {
                    backgroundDef,
                    new ToolStripSeparator(),
                    backgroundSet,
                    new ToolStripSeparator(),
                    backgroundCenter,
                    backgroundStretch,
                    backgroundTile,
                    backgroundZoom,
                    backgroundNone,
                    new ToolStripSeparator(),
                    backgroundSetdef
                });

                menuItems.Add(background);

                // Notification submenus for channel and private windows. Each setting uses an
                // include and an exclude list keyed by window name: Default when the name is in
                // neither, On when included, Off when excluded.
                if (formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private)
                {
                    var beeping = new CustomMenuItem();
                    beeping.Name = formWindow.WindowName;
                    beeping.Text = Language.Beeping;

                    var beepingDefault = new CustomMenuItem();
                    beepingDefault.Name = formWindow.WindowName;
                    beepingDefault.Text = Language.Default;
                    beepingDefault.Click += BeepingDefaultOnClick;
                    beepingDefault.Checked = (!SoundOptions.BeepingExcludeList.Contains(formWindow.WindowName) && !SoundOptions.BeepingIncludeList.Contains(formWindow.WindowName));

                    var beepingOn = new CustomMenuItem();
                    beepingOn.Name = formWindow.WindowName;
                    beepingOn.Text = Language.On;
                    beepingOn.Click += BeepingonOnClick;
                    beepingOn.Checked = SoundOptions.BeepingIncludeList.Contains(formWindow.WindowName);

                    var beepingOff = new CustomMenuItem();
                    beepingOff.Name = formWindow.WindowName;
                    beepingOff.Text = Language.Off;
                    beepingOff.Click += BeepingoffOnClick;
                    beepingOff.Checked = SoundOptions.BeepingExcludeList.Contains(formWindow.WindowName);

                    beeping.DropDownItems.AddRange(new ToolStripItem[] {
                        beepingDefault,
                        new ToolStripSeparator(),
                        beepingOn,
                        beepingOff
                    });
                    menuItems.Add(beeping);

                    var flashing = new CustomMenuItem();
                    flashing.Name = formWindow.WindowName;
                    flashing.Text = Language.Flashing;

                    var flashingDefault = new CustomMenuItem();
                    flashingDefault.Name = formWindow.WindowName;
                    flashingDefault.Text = Language.Default;
                    flashingDefault.Click += FlashingDefaultOnClick;
                    flashingDefault.Checked = (!Options.Options.FlashingExcludeList.Contains(formWindow.WindowName) && !Options.Options.FlashingIncludeList.Contains(formWindow.WindowName));

                    var flashingOn = new CustomMenuItem();
                    flashingOn.Name = formWindow.WindowName;
                    flashingOn.Text = Language.On;
                    flashingOn.Click += FlashingonOnClick;
                    flashingOn.Checked = Options.Options.FlashingIncludeList.Contains(formWindow.WindowName);

                    var flashingOff = new CustomMenuItem();
                    flashingOff.Name = formWindow.WindowName;
                    flashingOff.Text = Language.Off;
                    flashingOff.Click += FlashingoffOnClick;
                    flashingOff.Checked = Options.Options.FlashingExcludeList.Contains(formWindow.WindowName);

                    flashing.DropDownItems.AddRange(new ToolStripItem[] {
                        flashingDefault,
                        flashingOn,
                        flashingOff
                    });
                    menuItems.Add(flashing);

                    var animate = new CustomMenuItem();
                    animate.Name = formWindow.WindowName;
                    animate.Text = Language.AnimateTrayicon;

                    var animateDefault = new CustomMenuItem();
                    animateDefault.Name = formWindow.WindowName;
                    animateDefault.Text = Language.Default;
                    animateDefault.Click += AnimateDefaultOnClick;
                    animateDefault.Checked = (!Options.Options.AnimateTrayExcludeList.Contains(formWindow.WindowName) && !Options.Options.AnimateTrayIncludeList.Contains(formWindow.WindowName));

                    var animateOn = new CustomMenuItem();
                    animateOn.Name = formWindow.WindowName;
                    animateOn.Text = Language.On;
                    animateOn.Click += AnimateOnOnClick;
                    animateOn.Checked = Options.Options.AnimateTrayIncludeList.Contains(formWindow.WindowName);

                    var animateOff = new CustomMenuItem();
                    animateOff.Name = formWindow.WindowName;
                    animateOff.Text = Language.Off;
                    animateOff.Click += AnimateOffOnClick;
                    animateOff.Checked = Options.Options.AnimateTrayExcludeList.Contains(formWindow.WindowName);

                    animate.DropDownItems.AddRange(new ToolStripItem[] {
                        animateDefault,
                        animateOn,
                        animateOff
                    });
                    menuItems.Add(animate);

                    // Highlights have only On and Off: On is checked whenever the window is not in
                    // HighlightExcludeList, and both items run a command instead of editing the
                    // list here.
                    var highlights = new CustomMenuItem();
                    highlights.Text = Language.Highlights;

                    var highlightson = new CustomMenuItem();
                    highlightson.Text = Language.On;
                    highlightson.Click += delegate
                    {
                        Scripting.ExecuteAlias("/!.highlight on", formWindow.Name, null, 0, false, false, false);
                    };
                    highlightson.Checked = !Options.Options.HighlightExcludeList.Contains(formWindow.WindowName);

                    var highlightsoff = new CustomMenuItem();
                    highlightsoff.Text = Language.Off;
                    highlightsoff.Click += delegate
                    {
                        Scripting.ExecuteAlias("/!.highlight off", formWindow.Name, null, 0, false, false, false);
                    };
                    highlightsoff.Checked = Options.Options.HighlightExcludeList.Contains(formWindow.WindowName);

                    highlights.DropDownItems.AddRange(new ToolStripItem[] {
                        highlightson,
                        highlightsoff
                    });
                    menuItems.Add(highlights);

                    var tips = new CustomMenuItem();
                    tips.Name = formWindow.WindowName;
                    tips.Text = Language.Tips;

                    var tipsDefault = new CustomMenuItem();
                    tipsDefault.Name = formWindow.WindowName;
                    tipsDefault.Text = Language.Default;
                    tipsDefault.Click += TipsDefaultOnClick;
                    tipsDefault.Checked = (!TipsOptions.TipsIncludeList.Contains(formWindow.WindowName) && !TipsOptions.TipsExcludeList.Contains(formWindow.WindowName));

                    var tipsOn = new CustomMenuItem();
                    tipsOn.Name = formWindow.WindowName;
                    tipsOn.Text = Language.On;
                    tipsOn.Click += TipsonOnClick;
                    tipsOn.Checked = TipsOptions.TipsIncludeList.Contains(formWindow.WindowName);

                    var tipsOff = new CustomMenuItem();
                    tipsOff.Name = formWindow.WindowName;
                    tipsOff.Text = Language.Off;
                    tipsOff.Click += TipsoffOnClick;
                    tipsOff.Checked = TipsOptions.TipsExcludeList.Contains(formWindow.WindowName);

                    tips.DropDownItems.AddRange(new ToolStripItem[] {
                        tipsDefault,
                        tipsOn,
                        tipsOff
                    });
                    menuItems.Add(tips);
                }
            }

            // Timestamp state comes from UseTimestamp: 0 for default, 1 for on, 2 for off.
            if (formWindow.WindowType == WindowType.Status || formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private)
            {
                var timestamp = new CustomMenuItem();
                timestamp.Name = formWindow.Name;
                timestamp.Text = Language.Timestamp;

                var timestampDefault = new CustomMenuItem();
                timestampDefault.Name = formWindow.Name;
                timestampDefault.Text = Language.Default;
                timestampDefault.Click += delegate {
                    Scripting.ExecuteAlias("/!.timestamp default \"" + formWindow.WindowName + "\"", formWindow.Name, null, 0, false, false, false);
                };
                timestampDefault.Checked = (formWindow.UseTimestamp == 0);

                var timestampOn = new CustomMenuItem();
                timestampOn.Name = formWindow.Name;
                timestampOn.Text = Language.On;
                timestampOn.Click += delegate {
                    Scripting.ExecuteAlias("/!.timestamp on \"" + formWindow.WindowName + "\"", formWindow.Name, null, 0, false, false, false);
                };
                timestampOn.Checked = (formWindow.UseTimestamp == 1);

                var timestampOff = new CustomMenuItem();
                timestampOff.Name = formWindow.Name;
                timestampOff.Text = Language.Off;
                timestampOff.Click += delegate
                {
                    Scripting.ExecuteAlias("/!.timestamp off \"" + formWindow.WindowName + "\"", formWindow.Name, null, 0, false, false, false);
                };
                timestampOff.Checked = (formWindow.UseTimestamp == 2);

                timestamp.DropDownItems.AddRange(new ToolStripItem[] {
                    timestampDefault,
                    new ToolStripSeparator(),
                    timestampOn,
                    timestampOff
                });
                menuItems.Add(timestamp);
            }

            if (formWindow.WindowType == WindowType.Status || formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private)
            {
                var logging = new CustomMenuItem();
                logging.Name = formWindow.Name;
                logging.Text = Language.Logging;

                // Logging lists hold either a bare window name or "network:window"; Default is
                // checked only when neither form is in either list.
                var networkchannel = (formWindow.Server != null ? formWindow.Server.Network : string.Empty) + ":" + formWindow.WindowName;
                var loggingDefault = new CustomMenuItem();
                loggingDefault.Name = formWindow.Name;
                loggingDefault.Tag = "logdefault";
                loggingDefault.Text = Language.Default;
                loggingDefault.Click += WindowControl.ParseDockMenu;
                loggingDefault.Checked = (!Logging.LoggingExcludeList.Contains(formWindow.WindowName) && !Logging.LoggingExcludeList.Contains(networkchannel) && !Logging.LoggingIncludeList.Contains(formWindow.WindowName) && !Logging.LoggingIncludeList.Contains(networkchannel));

                var loggingOn = new CustomMenuItem();
                loggingOn.Name = formWindow.Name;
                loggingOn.Tag = "on";
                loggingOn.Text = Language.On;
                loggingOn.Click += WindowControl.ParseDockMenu;
                // The plain On and Off items test only the bare window name.
                loggingOn.Checked = Logging.LoggingIncludeList.Contains(formWindow.WindowName);

                var loggingOff = new CustomMenuItem();
                loggingOff.Name = formWindow.Name;
                loggingOff.Tag = "off";
                loggingOff.Text = Language.Off;
                loggingOff.Click += WindowControl.ParseDockMenu;
                loggingOff.Checked = Logging.LoggingExcludeList.Contains(formWindow.WindowName);

                // The network-specific logging items are always added to the submenu but stay
                // hidden unless the window is a channel or query with a server.
                var loggingServerOn = new CustomMenuItem();
                loggingServerOn.Visible = false;
                var loggingServerOff = new CustomMenuItem();
                loggingServerOff.Visible = false;

                if (formWindow.Server != null)
                {
                    if (formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private)
                    {
                        loggingServerOn.Name = formWindow.Name;
                        loggingServerOn.Tag = "serveron";
                        loggingServerOn.Text = string.Format("{0} ({1})", Language.On, formWindow.Server.Network);
                        loggingServerOn.Click += WindowControl.ParseDockMenu;
                        // The network items test only the "network:window" form.
                        loggingServerOn.Checked = Logging.LoggingIncludeList.Contains(networkchannel);
                        loggingServerOn.Visible = true;

                        loggingServerOff.Name = formWindow.Name;
                        loggingServerOff.Tag = "serveroff";
                        loggingServerOff.Text = string.Format("{0} ({1})", Language.Off, formWindow.Server.Network);
                        loggingServerOff.Click += WindowControl.ParseDockMenu;
                        loggingServerOff.Checked = Logging.LoggingExcludeList.Contains(networkchannel);
                        loggingServerOff.Visible = true;
                    }
                }

                logging.DropDownItems.AddRange(new ToolStripItem[] {
                    loggingDefault,
                    new ToolStripSeparator(),
                    loggingOn,
                    loggingOff,
                    loggingServerOn,
                    loggingServerOff
                });

                // View and Clear appear only when the window has a server and its log file exists.
                if (formWindow.Server != null && File.Exists(formWindow.LogFile))
                {
                    var loggingView = new CustomMenuItem();
                    loggingView.Name = formWindow.Name;
                    loggingView.Tag = "logview";
                    loggingView.Text = Language.View;
                    loggingView.Click += WindowControl.ParseDockMenu;

                    var loggingClear = new CustomMenuItem();
                    loggingClear.Name = formWindow.Name;
                    loggingClear.Tag = "logclear";
                    loggingClear.Text = Language.Clear;
                    loggingClear.Click += WindowControl.ParseDockMenu;

                    logging.DropDownItems.AddRange(new ToolStripItem[] {
                        new ToolStripSeparator(),
                        loggingView,
                        loggingClear
                    });
                }

                menuItems.Add(logging);
            }
            else if (formWindow.WindowType == WindowType.Custom)
            {
                // Custom windows log to a file chosen by the user; On is checked whenever LogFiles
                // holds the window name, Off otherwise.
                var logging = new CustomMenuItem();
                logging.Name = formWindow.Name;
                logging.Text = Language.Logging;
                var loggingOn = new CustomMenuItem();
                loggingOn.Name = formWindow.Name;
                loggingOn.Tag = "on";
                loggingOn.Text = Language.On;
                loggingOn.Click += delegate
                {
                    // Cancelling the save dialog does nothing; otherwise /.log on runs with the
                    // chosen path.
                    var file = EventHandlers.Choose.SaveFile(MainForm.GetTopForm(formWindow), Utils.Files.Combine(Utils.Logging.LogFolder, Utils.Logging.FixLogChars(formWindow.WindowName) + ".log"), "4", false);
                    if (string.IsNullOrEmpty(file))
                    {
                        return;
                    }
                    Scripting.ExecuteAlias("/.log on " + formWindow.WindowName + " -f " + file, WindowControl.SelectedWindow, null, 0, false, false, false);
                };
                loggingOn.Checked = Utils.Logging.LogFiles.ContainsKey(formWindow.WindowName);
                var loggingOff = new CustomMenuItem();
                loggingOff.Name = formWindow.Name;
                loggingOff.Tag = "off";
                loggingOff.Text = Language.Off;
                loggingOff.Click += delegate
                {
                    Scripting.ExecuteAlias("/.log off " + formWindow.WindowName, WindowControl.SelectedWindow, null, 0, false, false, false);
                };
                loggingOff.Checked = !Utils.Logging.LogFiles.ContainsKey(formWindow.WindowName);
                logging.DropDownItems.AddRange(new ToolStripItem[] {
                    loggingOn,
                    loggingOff
                });

                if (formWindow.Server != null && File.Exists(formWindow.LogFile))
                {
                    var loggingView = new CustomMenuItem();
                    loggingView.Name = formWindow.Name;
                    loggingView.Tag = "logview";
                    loggingView.Text = Language.View;
                    loggingView.Click += WindowControl.ParseDockMenu;

                    var loggingClear = new CustomMenuItem();
                    loggingClear.Name = formWindow.Name;
                    loggingClear.Tag = "logclear";
                    loggingClear.Text = Language.Clear;
                    loggingClear.Click += WindowControl.ParseDockMenu;

                    logging.DropDownItems.AddRange(new ToolStripItem[] {
                        new ToolStripSeparator(),
                        loggingView,
                        loggingClear
                    });
                }

                menuItems.Add(logging);
            }

            // Monitor submenu for status, channel and private windows that have a server; the list
            // key is the network name for the status window and the window name otherwise.
            if (formWindow.WindowType == WindowType.Status || formWindow.WindowType == WindowType.Channel || formWindow.WindowType == WindowType.Private)
            {
                if (formWindow.Server != null)
                {
                    var monitorControl = new CustomMenuItem();
                    monitorControl.Name = formWindow.Name;
                    monitorControl.Text = Language.Monitor;

                    var monitorDefault = new CustomMenuItem();
                    monitorDefault.Name = formWindow.Name;
                    monitorDefault.Tag = formWindow;
                    monitorDefault.Text = Language.Default;
                    monitorDefault.Click += MonitorDefaultOnClick;
                    monitorDefault.Checked = (!DockManager.ExcludeWindows.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName) &&
                                              !DockManager.IncludeWindows.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName));

                    var monitorOn = new CustomMenuItem();
                    monitorOn.Name = formWindow.Name;
                    monitorOn.Tag = formWindow;
                    monitorOn.Text = Language.On;
                    monitorOn.Click += MonitorOnOnClick;
                    monitorOn.Checked = DockManager.IncludeWindows.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName);

                    var monitorOff = new CustomMenuItem();
                    monitorOff.Name = formWindow.Name;
                    monitorOff.Tag = formWindow;
                    monitorOff.Text = Language.Off;
                    // Off is wired to MenuLoggingoffOnClick, which moves the key into
                    // DockManager.ExcludeWindows.
                    monitorOff.Click += MenuLoggingoffOnClick;
                    monitorOff.Checked = DockManager.ExcludeWindows.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName);

                    monitorControl.DropDownItems.AddRange(
                        new ToolStripItem[]
                        {
                            monitorDefault,
                            monitorOn,
                            monitorOff
                        });
                    menuItems.Add(monitorControl);
                }
            }

            // Inline images and emoticons use the same key rule as Monitor: the network name for
            // the status window, the window name otherwise.
            if (formWindow.TextView != null && formWindow.WindowType != WindowType.Tool)
            {
                var inlineImages = new CustomMenuItem();
                inlineImages.Name = formWindow.Name;
                inlineImages.Text = Language.InlineImages;

                var inlineImagesDefault = new CustomMenuItem();
                inlineImagesDefault.Name = formWindow.WindowName;
                inlineImagesDefault.Tag = formWindow;
                inlineImagesDefault.Text = Language.Default;
                inlineImagesDefault.Click += InlineImagesDefaultOnClick;
                inlineImagesDefault.Checked = (!Utils.InlineImages.ExcludeList.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName) &&
                                          !Utils.InlineImages.IncludeList.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName));

                var inlineImagesOn = new CustomMenuItem();
                inlineImagesOn.Name = formWindow.WindowName;
                inlineImagesOn.Tag = formWindow;
                inlineImagesOn.Text = Language.On;
                inlineImagesOn.Click += InlineImagesOnOnClick;
                inlineImagesOn.Checked = Utils.InlineImages.IncludeList.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName);

                var inlineImagesOff = new CustomMenuItem();
                inlineImagesOff.Name = formWindow.WindowName;
                inlineImagesOff.Tag = formWindow;
                inlineImagesOff.Text = Language.Off;
                inlineImagesOff.Click += InlineImagesOffOnClick;
                inlineImagesOff.Checked = Utils.InlineImages.ExcludeList.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName);

                inlineImages.DropDownItems.AddRange(new ToolStripItem[]
                {
                    inlineImagesDefault,
                    inlineImagesOn,
                    inlineImagesOff
                });
                menuItems.Add(inlineImages);

                var emoticons = new CustomMenuItem();
                emoticons.Name = formWindow.Name;
                emoticons.Text = Language.Emoticons;

                var emoticonsDefault = new CustomMenuItem();
                emoticonsDefault.Name = formWindow.WindowName;
                emoticonsDefault.Tag = formWindow;
                emoticonsDefault.Text = Language.Default;
                emoticonsDefault.Click += EmoticonsDefaultOnClick;
                emoticonsDefault.Checked = (!Options.Emoticons.ExcludeList.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName) &&
                                            !Options.Emoticons.IncludeList.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName));

                var emoticonsOn = new CustomMenuItem();
                emoticonsOn.Name = formWindow.WindowName;
                emoticonsOn.Tag = formWindow;
                emoticonsOn.Text = Language.On;
                emoticonsOn.Click += EmoticonsOnOnClick;
                emoticonsOn.Checked = Options.Emoticons.IncludeList.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName);

                var emoticonsOff = new CustomMenuItem();
                emoticonsOff.Name = formWindow.WindowName;
                emoticonsOff.Tag = formWindow;
                emoticonsOff.Text = Language.Off;
                emoticonsOff.Click += EmoticonsOffOnClick;
                emoticonsOff.Checked = Options.Emoticons.ExcludeList.Contains((formWindow.WindowType == WindowType.Status) ? formWindow.Server.Network : formWindow.WindowName);

                emoticons.DropDownItems.AddRange(new ToolStripItem[]
                {
                    emoticonsDefault,
                    emoticonsOn,
                    emoticonsOff
                });
                menuItems.Add(emoticons);
            }

            // Recent events setting for channels, kept in the Messages include and exclude lists
            // and saved comma-joined after each click.
            if (formWindow.WindowType == WindowType.Channel)
            {
                var channelLastSpoke = new CustomMenuItem();
                channelLastSpoke.Text = @"Show Recent Events";

                var channelLastSpokeDefault = new CustomMenuItem();
                channelLastSpokeDefault.Name = formWindow.Name;
                channelLastSpokeDefault.Text = Language.Default;
                channelLastSpokeDefault.Checked = (!Messages.ExcludeRecentChannels.Contains(formWindow.WindowName) && !Messages.IncludeRecentChannels.Contains(formWindow.WindowName));
                // Default removes the name from both lists.
                channelLastSpokeDefault.Click += delegate
                {
                    if (Messages.ExcludeRecentChannels.Contains(formWindow.WindowName))
                    {
                        Messages.ExcludeRecentChannels.Remove(formWindow.WindowName);
                    }
                    if (Messages.IncludeRecentChannels.Contains(formWindow.WindowName))
                    {
                        Messages.IncludeRecentChannels.Remove(formWindow.WindowName);
                    }
                    Utils.Files.SaveConfig("Messages", "RecentSpokenChannelsInclude", string.Join(",", Messages.IncludeRecentChannels.ToArray()));
                    Utils.Files.SaveConfig("Messages", "RecentSpokenChannelsExclude", string.Join(",", Messages.ExcludeRecentChannels.ToArray()));
                };

                var channelLastSpokeOn = new CustomMenuItem();
                channelLastSpokeOn.Name = formWindow.Name;
                channelLastSpokeOn.Text = Language.On;
                channelLastSpokeOn.Checked = (!Messages.ExcludeRecentChannels.Contains(formWindow.WindowName) && Messages.IncludeRecentChannels.Contains(formWindow.WindowName));
                // On clears any exclusion and toggles inclusion: clicking On while already
                // included removes the name, which returns the window to Default.
                channelLastSpokeOn.Click += delegate
                {
                    if (Messages.ExcludeRecentChannels.Contains(formWindow.WindowName))
                    {
                        Messages.ExcludeRecentChannels.Remove(formWindow.WindowName);
                    }
                    if (Messages.IncludeRecentChannels.Contains(formWindow.WindowName))
                    {
                        Messages.IncludeRecentChannels.Remove(formWindow.WindowName);
                    }
                    else
                    {
                        Messages.IncludeRecentChannels.Add(formWindow.WindowName);
                    }
                    Utils.Files.SaveConfig("Messages", "RecentSpokenChannelsInclude", string.Join(",", Messages.IncludeRecentChannels.ToArray()));
                    Utils.Files.SaveConfig("Messages", "RecentSpokenChannelsExclude", string.Join(",", Messages.ExcludeRecentChannels.ToArray()));
                };

                var channelLastSpokeOff = new CustomMenuItem();
                channelLastSpokeOff.Name = formWindow.Name;
                channelLastSpokeOff.Text = Language.Off;
                channelLastSpokeOff.Checked = (Messages.ExcludeRecentChannels.Contains(formWindow.WindowName) && !Messages.IncludeRecentChannels.Contains(formWindow.WindowName));
                // Off mirrors On: it clears any inclusion and toggles exclusion.
                channelLastSpokeOff.Click += delegate
                {
                    if (Messages.IncludeRecentChannels.Contains(formWindow.WindowName))
                    {
                        Messages.IncludeRecentChannels.Remove(formWindow.WindowName);
                    }
                    if (Messages.ExcludeRecentChannels.Contains(formWindow.WindowName))
                    {
                        Messages.ExcludeRecentChannels.Remove(formWindow.WindowName);
                    }
                    else
                    {
                        Messages.ExcludeRecentChannels.Add(formWindow.WindowName);
                    }
                    Utils.Files.SaveConfig("Messages", "RecentSpokenChannelsInclude", string.Join(",", Messages.IncludeRecentChannels.ToArray()));
                    Utils.Files.SaveConfig("Messages", "RecentSpokenChannelsExclude", string.Join(",", Messages.ExcludeRecentChannels.ToArray()));
                };

                channelLastSpoke.DropDownItems.Add(channelLastSpokeDefault);
                channelLastSpoke.DropDownItems.Add(channelLastSpokeOn);
                channelLastSpoke.DropDownItems.Add(channelLastSpokeOff);
                menuItems.Add(channelLastSpoke);
            }

            // Events and font items for windows with text or for custom windows, after a
            // separator.
            if (formWindow.TextView != null || formWindow.WindowType == WindowType.Custom)
            {
                menuItems.Add(new ToolStripSeparator());
                if (formWindow.WindowType == WindowType.Channel)
                {
                    var events = new CustomMenuItem();
                    events.Text = Language.Events;
                    // A single events form is created once and reused; each click loads this
                    // window into it, restores it if minimized and focuses it.
                    events.Click += delegate
                    {
                        if (Options.Options.MainForm.EventsForm == null)
                        {
                            Form form = Options.Options.MainForm;
                            if (!formWindow.IsMdiChild)
                            {
                                form = formWindow;
                            }
                            Options.Options.MainForm.EventsForm = new EventsForm(form);
                            Options.Options.MainForm.EventsForm.Show();
                        }
                        Options.Options.MainForm.EventsForm.LoadCurrent(formWindow);
                        if (Options.Options.MainForm.EventsForm.WindowState == FormWindowState.Minimized)
                        {
                            Options.Options.MainForm.EventsForm.WindowState = FormWindowState.Normal;
                        }
                        Options.Options.MainForm.EventsForm.Focus();
                    };
                    menuItems.Add(events);
                }

                var chgFont = new CustomMenuItem();
                chgFont.Text = Language.ChangeFont;
                chgFont.Click += ChangeMessageFont;
                chgFont.Tag = formWindow;
                menuItems.Add(chgFont);
            }

            // Certificate viewer for the status window, enabled only while the server reports an
            // SSL connection; the handler also returns when there is no server.
            if (formWindow.WindowType == WindowType.Status)
            {
                var sslInfoItem = new CustomMenuItem();
                sslInfoItem.Text = Language.Certificate;
                sslInfoItem.Click += delegate
                {
                    if (formWindow.Server == null)
                    {
                        return;
                    }
                    bool errors;
                    var certstr = ServerOptions.BuildCertificateString(formWindow.Server.X509Certificate, formWindow.Server.HostTarget, formWindow.Server.Host, out errors);
                    // The TLS flag given to the dialog is set when the connection uses TLS but not
                    // SSL.
                    new SslCertificateDisplay(formWindow.Server.HostTarget, formWindow.Server.PortPrefix, string.Empty,
                        certstr, !formWindow.Server.IsUsingSsl && formWindow.Server.IsUsingTls,
                        true, errors, false).ShowDialog(MainForm.GetTopForm(Options.Options.MainForm));
                };
                sslInfoItem.Enabled = (formWindow.Server != null && formWindow.Server.SslConnected);
                menuItems.Add(sslInfoItem);
            }

            menuItems.Add(new ToolStripSeparator());

            // The window commands from here on are mostly handled by ParseDockMenu, which gets the
            // window through Name and the action through the Tag string.
            var dockItem = new CustomMenuItem();
            dockItem.Name = formWindow.Name;
            dockItem.Text = Language.ShowOnDesktop;
            // A window counts as shown on the desktop when it has no MDI parent; On top is only
            // available in that case.
            dockItem.Checked = (formWindow.MdiParent == null);
            dockItem.Tag = "dock";
            dockItem.ShortcutKeyDisplayString = Options.Shortcuts.GetShortcut(Options.Shortcuts.GlobalShortcutsEnum.CtrlD);
            dockItem.Click += WindowControl.ParseDockMenu;
            menuItems.Add(dockItem);

            var ontopItem = new CustomMenuItem();
            ontopItem.Name = formWindow.Name;
            ontopItem.Text = Language.OnTop;
            ontopItem.Tag = "ontop";
            ontopItem.Enabled = (formWindow.MdiParent == null);
            // On top is checked only for floating windows that CheckTopMost reports as topmost.
            ontopItem.Checked = formWindow.MdiParent == null && Utils.Strings.CheckTopMost(formWindow);
            ontopItem.Click += WindowControl.ParseDockMenu;
            menuItems.Add(ontopItem);

            // Panel windows can be docked back: the form is closed, its tab page removed from
            // FormDocks if present and ToggleDock called on it. Without a tab page nothing
            // happens.
            if (formWindow.WindowType == WindowType.Panel)
            {
                var dockItemPanel = new CustomMenuItem();
                dockItemPanel.Name = formWindow.Name;
                dockItemPanel.Text = Language.Dock;
                dockItemPanel.Click += delegate
                {
                    var tabPage = ((DockForm)formWindow).TabPage;
                    if (tabPage == null)
                    {
                        return;
                    }
                    formWindow.Close();
                    if (Options.Options.MainForm.DockManager.FormDocks.ContainsKey(tabPage))
                    {
                        Options.Options.MainForm.DockManager.FormDocks.Remove(tabPage);
                    }
                    Options.Options.MainForm.DockManager.ToggleDock(tabPage);
                };
                menuItems.Add(dockItemPanel);
            }

            menuItems.Add(new ToolStripSeparator());

            var clearQueries = new CustomMenuItem();
            clearQueries.Name = formWindow.Name;
            clearQueries.Text = Language.ClearQueries;
            clearQueries.Tag = "clearquerys";
            clearQueries.Enabled = false;

            // Clear queries is enabled as soon as one private window belonging to the same server
            // is found.
            foreach (FormWindow t in WindowControl.Windows)
            {
                if (formWindow.Server != t.Server || t.WindowType != WindowType.Private)
                    continue;
                clearQueries.Enabled = true;
                break;
            }
            clearQueries.Click += WindowControl.ParseDockMenu;
            menuItems.Add(clearQueries);

            menuItems.Add(new ToolStripSeparator());

            // Connect acts as a toggle: a server that is connected, connecting or reconnecting
            // gets Disconnect with its quit message, any other gets Connect.
            if (formWindow.WindowType == WindowType.Status && formWindow.Server != null)
            {
                var connectItem = new CustomMenuItem();
                connectItem.Name = formWindow.Name;
                connectItem.Text = ((formWindow.Server.IsConnected || formWindow.Server.IsConnecting || formWindow.Server.IsReconnecting) ?
                    Language.Disconnect : Language.Connect);
                connectItem.Click += delegate
                {
                    if (formWindow.Server.IsConnected || formWindow.Server.IsConnecting || formWindow.Server.IsReconnecting)
                    {
                        Options.Options.MainForm.IrcCore.Disconnect(formWindow.Server.Name, true,
                            Options.Options.GetQuitMessage(formWindow.Server));
                    }
                    else
                    {
                        formWindow.Server.Connect();
                    }
                };
                menuItems.Add(connectItem);
                menuItems.Add(new ToolStripSeparator());
            }

            if (formWindow.WindowType == WindowType.Channel && formWindow.Server != null)
            {
                // Save channel submenu, shown only when servers are saved. Its key is
                // "network¦window"; On and Off toggle the same way as the recent events items.
                if (ServerOptions.SaveServers)
                {
                    var updaters = new CustomMenuItem();
                    updaters.Name = formWindow.Name;
                    updaters.Text = Language.SaveChannel;

                    var updatersDefault = new CustomMenuItem();
                    updatersDefault.Name = formWindow.Name;
                    updatersDefault.Text = Language.Default;

                    var updatersOn = new CustomMenuItem();
                    updatersOn.Name = formWindow.Name;
                    updatersOn.Text = Language.On;

                    var updatersOff = new CustomMenuItem();
                    updatersOff.Name = formWindow.Name;
                    updatersOff.Text = Language.Off;

                    string netChanPair = string.Format("{0}¦{1}", formWindow.Server.Network, formWindow.WindowName);
                    updatersDefault.Checked = (!ServerOptions.ExcludeChannels.Contains(netChanPair) &&
                                               !ServerOptions.IncludeChannels.Contains(netChanPair));
                    updatersDefault.Click += delegate
                    {
                        if (ServerOptions.ExcludeChannels.Contains(netChanPair))
                        {
                            ServerOptions.ExcludeChannels.Remove(netChanPair);
                        }
                        if (ServerOptions.IncludeChannels.Contains(netChanPair))
                        {
                            ServerOptions.IncludeChannels.Remove(netChanPair);
                        }
                        Utils.Files.SaveConfig("Server", "AutoUpdateChannelsInclude", string.Join(",", ServerOptions.IncludeChannels.ToArray()));
                        Utils.Files.SaveConfig("Server", "AutoUpdateChannelsExclude", string.Join(",", ServerOptions.ExcludeChannels.ToArray()));
                    };


                    updatersOn.Checked = (!ServerOptions.ExcludeChannels.Contains(netChanPair) && ServerOptions.IncludeChannels.Contains(netChanPair));
                    updatersOn.Click += delegate
                    {
                        if (ServerOptions.ExcludeChannels.Contains(netChanPair))
                        {
                            ServerOptions.ExcludeChannels.Remove(netChanPair);
                        }
                        if (ServerOptions.IncludeChannels.Contains(netChanPair))
                        {
                            ServerOptions.IncludeChannels.Remove(netChanPair);
                        }
                        else
                        {
                            ServerOptions.IncludeChannels.Add(netChanPair);
                        }
                        Utils.Files.SaveConfig("Server", "AutoUpdateChannelsInclude", string.Join(",", ServerOptions.IncludeChannels.ToArray()));
                        Utils.Files.SaveConfig("Server", "AutoUpdateChannelsExclude", string.Join(",", ServerOptions.ExcludeChannels.ToArray()));
                    };

                    updatersOff.Checked = (ServerOptions.ExcludeChannels.Contains(netChanPair) && !ServerOptions.IncludeChannels.Contains(netChanPair));
                    updatersOff.Click += delegate
                    {
                        if (ServerOptions.IncludeChannels.Contains(netChanPair))
                        {
                            ServerOptions.IncludeChannels.Remove(netChanPair);
                        }
                        if (ServerOptions.ExcludeChannels.Contains(netChanPair))
                        {
                            ServerOptions.ExcludeChannels.Remove(netChanPair);
                        }
                        else
                        {
                            ServerOptions.ExcludeChannels.Add(netChanPair);
                        }
                        Utils.Files.SaveConfig("Server", "AutoUpdateChannelsInclude", string.Join(",", ServerOptions.IncludeChannels.ToArray()));
                        Utils.Files.SaveConfig("Server", "AutoUpdateChannelsExclude", string.Join(",", ServerOptions.ExcludeChannels.ToArray()));
                    };

                    updaters.DropDownItems.AddRange(new ToolStripItem[]
                    {
                        updatersDefault,
                        updatersOn,
                        updatersOff
                    });

                    menuItems.Add(updaters);
                    menuItems.Add(new ToolStripSeparator());
                }

                // Favorites: the channel is looked up by name with Compare in the saved network,
                // and pos ends as its index. Without a match pos equals the channel count and is
                // not used.
                var network = Networks.GetNetwork(Networks.SavedNetworks, formWindow.Server.NetworkLabel);
                if (network != null)
                {
                    Networks.NetworkChannel channel = null;
                    int pos = 0;
                    foreach (var networkChannel in network.Channels)
                    {
                        if (networkChannel.Name.Compare(formWindow.WindowName, true))
                        {
                            channel = networkChannel;
                            break;
                        }
                        pos++;
                    }
                    // Not a favorite yet, so adding it with or without autojoin is offered through
                    // /!.channels.
                    if (channel == null)
                    {
                        var networkAddItem = new CustomMenuItem();
                        networkAddItem.Name = formWindow.Name;
                        networkAddItem.Text = Language.AddChannel;
                        networkAddItem.Click += delegate
                        {
                            Scripting.ExecuteAlias("/!.channels " + formWindow.WindowName, WindowControl.SelectedWindow, null, 0, false, false, false);
                        };
                        menuItems.Add(networkAddItem);

                        var networkAddAutojoinItem = new CustomMenuItem();
                        networkAddAutojoinItem.Name = formWindow.Name;
                        networkAddAutojoinItem.Text = Language.AddChannelToAutojoin;
                        networkAddAutojoinItem.Click += delegate
                        {
                            Scripting.ExecuteAlias("/!.channels -a " + formWindow.WindowName, WindowControl.SelectedWindow, null, 0, false, false, false);
                        };
                        menuItems.Add(networkAddAutojoinItem);
                    }
                    else
                    {
                        var networkEditFavItem = new CustomMenuItem();
                        networkEditFavItem.Name = formWindow.Name;
                        networkEditFavItem.Text = Language.EditChannel;
                        var networkEditFavItemAutojoinItem = new CustomMenuItem();
                        networkEditFavItemAutojoinItem.Name = formWindow.Name;
                        networkEditFavItemAutojoinItem.Text = Language.Autojoin;
                        networkEditFavItemAutojoinItem.Checked = channel.AutoJoin;
                        // Autojoin flips the flag of the entry at pos and writes the whole network
                        // list.
                        networkEditFavItemAutojoinItem.Click += delegate
                        {
                            network.Channels[pos].AutoJoin = !network.Channels[pos].AutoJoin;
                            Utils.Files.SaveNetworkList(Networks.BuildNetworkList(Networks.SavedNetworks), MainForm.GetTopForm(Options.Options.MainForm));
                        };
                        networkEditFavItem.DropDownItems.Add(networkEditFavItemAutojoinItem);
                        var networkEditFavItemRemoveItem = new CustomMenuItem();
                        networkEditFavItemRemoveItem.Name = formWindow.Name;
                        networkEditFavItemRemoveItem.Text = Language.Remove;
                        // Remove deletes the entry found above and writes the whole network list.
                        networkEditFavItemRemoveItem.Click += delegate
                        {
                            network.Channels.Remove(channel);
                            Utils.Files.SaveNetworkList(Networks.BuildNetworkList(Networks.SavedNetworks), MainForm.GetTopForm(Options.Options.MainForm));
                        };
                        networkEditFavItem.DropDownItems.Add(networkEditFavItemRemoveItem);
                        menuItems.Add(networkEditFavItem);
                    }
                }
                else
                {
                    // Without a saved network both add items are shown disabled.
                    var networkAddItem = new CustomMenuItem();
                    networkAddItem.Name = formWindow.Name;
                    networkAddItem.Text = Language.AddChannel;
                    networkAddItem.Enabled = false;
                    menuItems.Add(networkAddItem);
                    var networkAddAutojoinItem = new CustomMenuItem();
                    networkAddAutojoinItem.Name = formWindow.Name;
                    networkAddAutojoinItem.Text = Language.AddChannelToAutojoin;
                    networkAddAutojoinItem.Enabled = false;
                    menuItems.Add(networkAddAutojoinItem);
                }
                menuItems.Add(new ToolStripSeparator());
            }

            // Status windows offer editing the saved network, or saving it when the server has no
            // network label.
            if (formWindow.WindowType == WindowType.Status && formWindow.Server != null)
            {
                if (!string.IsNullOrEmpty(formWindow.Server.NetworkLabel))
                {
                    var networkEditItem = new CustomMenuItem();
                    networkEditItem.Name = formWindow.Name;
                    networkEditItem.Text = Language.EditNetwork;
                    networkEditItem.Click += delegate {
                        Scripting.ExecuteAlias("/serverlist " + formWindow.Server.NetworkLabel, WindowControl.SelectedWindow, null, 0, false, false, false);
                    };
                    menuItems.Add(networkEditItem);
                }
                else
                {
                    var networkSaveItem = new CustomMenuItem();
                    networkSaveItem.Name = formWindow.Name;
                    networkSaveItem.Text = Language.AddNetwork;
                    networkSaveItem.Click += delegate {
                        Scripting.ExecuteAlias("/!.quicksave", WindowControl.SelectedWindow, null, 0, false, false, false);
                    };
                    menuItems.Add(networkSaveItem);
                }
                menuItems.Add(new ToolStripSeparator());
            }

            var restoreItem = new CustomMenuItem();
            restoreItem.Name = formWindow.Name;
            restoreItem.Text = Language.Restore;
            restoreItem.Tag = "restore";
            restoreItem.Click += WindowControl.ParseDockMenu;
            // Restore, Minimize and Maximize are each disabled when they would not change the
            // window; a hidden window is treated as minimized, so Minimize is disabled and the
            // other two stay enabled.
            if (formWindow.WindowState == FormWindowState.Normal && formWindow.Visible)
            {
                restoreItem.Enabled = false;
            }
            menuItems.Add(restoreItem);

            var minItem = new CustomMenuItem();
            minItem.Name = formWindow.Name;
            minItem.Text = Language.Minimize;
            minItem.Tag = "minimize";
            minItem.Click += WindowControl.ParseDockMenu;
            if (formWindow.WindowState == FormWindowState.Minimized || !formWindow.Visible)
            {
                minItem.Enabled = false;
            }
            menuItems.Add(minItem);

            var maxItem = new CustomMenuItem();
            maxItem.Name = formWindow.Name;
            maxItem.Text = Language.Maximize;
            maxItem.Tag = "maximize";
            maxItem.Click += WindowControl.ParseDockMenu;
            if (formWindow.WindowState == FormWindowState.Maximized && formWindow.Visible)
            {
                maxItem.Enabled = false;
            }
            menuItems.Add(maxItem);

            menuItems.Add(new ToolStripSeparator());

            var prevItem = new CustomMenuItem();
            prevItem.Name = formWindow.Name;
            prevItem.Text = Language.Previous;
            prevItem.Tag = "prev";
            // Previous and Next show fixed shortcut texts from resources, while Show on desktop
            // and Close take theirs from the shortcut settings.
            prevItem.ShortcutKeyDisplayString = Resources.Ctrl_Shift_F6;
            prevItem.Click += WindowControl.ParseDockMenu;
            menuItems.Add(prevItem);

            var nextItem = new CustomMenuItem();
            nextItem.Name = formWindow.Name;
            nextItem.Text = Language.Next;
            nextItem.Tag = "next";
            nextItem.ShortcutKeyDisplayString = Resources.Ctrl_F6;
            nextItem.Click += WindowControl.ParseDockMenu;
            menuItems.Add(nextItem);

            menuItems.Add(new ToolStripSeparator());
            // Part is offered only for enabled channel windows when keep-open-on-part is set
            // globally or for this window; the part message is built with the channel object when
            // the server still lists it.
            if (formWindow.WindowType == WindowType.Channel && formWindow.IsEnabled)
            {
                if (Options.General.KeepOpenPart || formWindow.KeepOpenPart)
                {
                    var partItem = new CustomMenuItem();
                    partItem.Name = formWindow.Name;
                    partItem.Text = Language.Part;
                    partItem.Click += delegate
                    {
                        Options.Options.MainForm.IrcCore.Part(formWindow.Server, formWindow.WindowName, Options.Options.GetPartMessage(formWindow.Server, formWindow.Server.Channels.ContainsKey(formWindow.WindowName) ? formWindow.Server.Channels[formWindow.WindowName] : null));
                    };
                    menuItems.Add(partItem);
                }
            }

            var rcloseItem = new CustomMenuItem();
            rcloseItem.Name = formWindow.Name;
            rcloseItem.Text = Language.Close;
            rcloseItem.ShortcutKeyDisplayString = Options.Shortcuts.GetShortcut(Options.Shortcuts.GlobalShortcutsEnum.CtrlW);
            rcloseItem.Tag = "close";
            rcloseItem.Click += WindowControl.ParseDockMenu;
            menuItems.Add(rcloseItem);
            // Added in one call; the plugin host may then discard the menu, as in the window
            // branch.
            items.AddRange(menuItems.ToArray());
            if ((int)PluginControl.PluginHostv2.SendMenu(formWindow.WindowWrapperv2, ZensaLix.Plugins.ApiV2.Enumerators.MenuType.System, ZensaLix.Plugins.ApiV2.Enumerators.MenuContext.Window, string.Empty, items, EatData.EatNone) != 0)
            {
                items.Clear();
            }
        }

        /// <summary>
        /// Stops autohide for the window named in the item's Name: the name joins the exclude list
        /// and leaves the include list, both lists are saved joined with "¦", and the nicklist of
        /// the window in Tag is changed at once.
        /// </summary>
        private static void NicklistAutohideOffOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (!NicklistBox.ExcludeAutohide.Contains(customMenuItem.Name))
            {
                NicklistBox.ExcludeAutohide.Add(customMenuItem.Name);
            }
            if (NicklistBox.IncludeAutohide.Contains(customMenuItem.Name))
            {
                NicklistBox.IncludeAutohide.Remove(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Nicklist", "NicklistAutohideExclude", string.Join('¦'.ToString(), NicklistBox.ExcludeAutohide.ToArray()));
            Utils.Files.SaveConfig("Nicklist", "NicklistAutohideInclude", string.Join('¦'.ToString(), NicklistBox.IncludeAutohide.ToArray()));

            // The window comes from Tag, while Name only holds the window name used as list key.
            var fw = customMenuItem.Tag as FormWindow;
            if (fw != null && fw.Nicklist != null)
            {
                fw.Nicklist.AutoHide = false;
            }
        }

        /// <summary>
        /// Opposite of the Off handler: the name moves into the include list, both lists are saved
        /// and autohide is switched on for the Tag window.
        /// </summary>
        private static void NicklistAutohideOnOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (NicklistBox.ExcludeAutohide.Contains(customMenuItem.Name))
            {
                NicklistBox.ExcludeAutohide.Remove(customMenuItem.Name);
            }
            if (!NicklistBox.IncludeAutohide.Contains(customMenuItem.Name))
            {
                NicklistBox.IncludeAutohide.Add(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Nicklist", "NicklistAutohideExclude", string.Join('¦'.ToString(), NicklistBox.ExcludeAutohide.ToArray()));
            Utils.Files.SaveConfig("Nicklist", "NicklistAutohideInclude", string.Join('¦'.ToString(), NicklistBox.IncludeAutohide.ToArray()));

            var fw = customMenuItem.Tag as FormWindow;
            if (fw != null && fw.Nicklist != null)
            {
                fw.Nicklist.AutoHide = true;
            }
        }

        /// <summary>
        /// Removes the name from both lists and gives the Tag window's nicklist the value of
        /// NicklistBox.NicklistAutoHide again.
        /// </summary>
        private static void NicklistAutohideDefaultOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (NicklistBox.ExcludeAutohide.Contains(customMenuItem.Name))
            {
                NicklistBox.ExcludeAutohide.Remove(customMenuItem.Name);
            }
            if (NicklistBox.IncludeAutohide.Contains(customMenuItem.Name))
            {
                NicklistBox.IncludeAutohide.Remove(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Nicklist", "NicklistAutohideExclude", string.Join('¦'.ToString(), NicklistBox.ExcludeAutohide.ToArray()));
            Utils.Files.SaveConfig("Nicklist", "NicklistAutohideInclude", string.Join('¦'.ToString(), NicklistBox.IncludeAutohide.ToArray()));
            var fw = customMenuItem.Tag as FormWindow;
            if (fw != null && fw.Nicklist != null)
            {
                fw.Nicklist.AutoHide = NicklistBox.NicklistAutoHide;
            }
        }

        /// <summary>
        /// Emoticon handlers edit the include and exclude lists by the name in the item's Name,
        /// which for status windows is the network name, save both joined with "¦" and repaint
        /// every open text view so the change shows at once. Default removes the name from both
        /// lists.
        /// </summary>
        private static void EmoticonsDefaultOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (Options.Emoticons.ExcludeList.Contains(customMenuItem.Name))
            {
                Options.Emoticons.ExcludeList.Remove(customMenuItem.Name);
            }
            if (Options.Emoticons.IncludeList.Contains(customMenuItem.Name))
            {
                Options.Emoticons.IncludeList.Remove(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Emoticons", "EmoticonsExclude", string.Join('¦'.ToString(),
                Options.Emoticons.ExcludeList.ToArray()));
            Utils.Files.SaveConfig("Emoticons", "EmoticonsInclude", string.Join('¦'.ToString(),
                Options.Emoticons.IncludeList.ToArray()));
            foreach (var window in WindowControl.Windows)
            {
                if (window.TextView != null)
                {
                    window.TextView.Invalidate();
                }
            }
        }

        /// <summary>
        /// Off: the name leaves the include list and joins the exclude list, without duplicates.
        /// </summary>
        private static void EmoticonsOffOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (Options.Emoticons.IncludeList.Contains(customMenuItem.Name))
            {
                Options.Emoticons.IncludeList.Remove(customMenuItem.Name);
            }
            if (!Options.Emoticons.ExcludeList.Contains(customMenuItem.Name))
            {
                Options.Emoticons.ExcludeList.Add(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Emoticons", "EmoticonsExclude", string.Join('¦'.ToString(),
                Options.Emoticons.ExcludeList.ToArray()));
            Utils.Files.SaveConfig("Emoticons", "EmoticonsInclude", string.Join('¦'.ToString(),
                Options.Emoticons.IncludeList.ToArray()));
            foreach (var window in WindowControl.Windows)
            {
                if (window.TextView != null)
                {
                    window.TextView.Invalidate();
                }
            }
        }

        /// <summary>
        /// On: the name leaves the exclude list and joins the include list, without duplicates.
        /// </summary>
        private static void EmoticonsOnOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (Options.Emoticons.ExcludeList.Contains(customMenuItem.Name))
            {
                Options.Emoticons.ExcludeList.Remove(customMenuItem.Name);
            }
            if (!Options.Emoticons.IncludeList.Contains(customMenuItem.Name))
            {
                Options.Emoticons.IncludeList.Add(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Emoticons", "EmoticonsExclude", string.Join('¦'.ToString(),
                Options.Emoticons.ExcludeList.ToArray()));
            Utils.Files.SaveConfig("Emoticons", "EmoticonsInclude", string.Join('¦'.ToString(),
                Options.Emoticons.IncludeList.ToArray()));
            foreach (var window in WindowControl.Windows)
            {
                if (window.TextView != null)
                {
                    window.TextView.Invalidate();
                }
            }
        }

        /// <summary>
        /// Tray animation off for the window named in Name; both lists are saved under Misc. The
        /// Join overload with start 0 and the full count joins every element.
        /// </summary>
        private static void AnimateOffOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (Options.Options.AnimateTrayIncludeList.Contains(customMenuItem.Name))
            {
                Options.Options.AnimateTrayIncludeList.Remove(customMenuItem.Name);
            }
            if (!Options.Options.AnimateTrayExcludeList.Contains(customMenuItem.Name))
            {
                Options.Options.AnimateTrayExcludeList.Add(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Misc", "ExcludeAnimateTray", string.Join('¦'.ToString(),
               Options.Options.AnimateTrayExcludeList.ToArray(), 0, Options.Options.AnimateTrayExcludeList.Count));
            Utils.Files.SaveConfig("Misc", "IncludeAnimateTray", string.Join('¦'.ToString(),
                Options.Options.AnimateTrayIncludeList.ToArray(), 0, Options.Options.AnimateTrayIncludeList.Count));
        }

        /// <summary>
        /// Tray animation on: the exclusion is removed and the inclusion added if missing.
        /// </summary>
        private static void AnimateOnOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (Options.Options.AnimateTrayExcludeList.Contains(customMenuItem.Name))
            {
                Options.Options.AnimateTrayExcludeList.Remove(customMenuItem.Name);
            }
            if (!Options.Options.AnimateTrayIncludeList.Contains(customMenuItem.Name))
            {
                Options.Options.AnimateTrayIncludeList.Add(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Misc", "ExcludeAnimateTray", string.Join('¦'.ToString(),
               Options.Options.AnimateTrayExcludeList.ToArray(), 0, Options.Options.AnimateTrayExcludeList.Count));
            Utils.Files.SaveConfig("Misc", "IncludeAnimateTray", string.Join('¦'.ToString(),
                Options.Options.AnimateTrayIncludeList.ToArray(), 0, Options.Options.AnimateTrayIncludeList.Count));
        }

        /// <summary>
        /// Tray animation back to the global setting by removing the name from both lists.
        /// </summary>
        private static void AnimateDefaultOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (Options.Options.AnimateTrayExcludeList.Contains(customMenuItem.Name))
            {
                Options.Options.AnimateTrayExcludeList.Remove(customMenuItem.Name);
            }
            if (Options.Options.AnimateTrayIncludeList.Contains(customMenuItem.Name))
            {
                Options.Options.AnimateTrayIncludeList.Remove(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Misc", "ExcludeAnimateTray", string.Join('¦'.ToString(),
               Options.Options.AnimateTrayExcludeList.ToArray(), 0, Options.Options.AnimateTrayExcludeList.Count));
            Utils.Files.SaveConfig("Misc", "IncludeAnimateTray", string.Join('¦'.ToString(),
                Options.Options.AnimateTrayIncludeList.ToArray(), 0, Options.Options.AnimateTrayIncludeList.Count));
        }

        /// <summary>
        /// Opens the font dialog for a window, preset with its current font. Text views with a
        /// custom font supply their own face, size and style, others the global message font;
        /// custom windows always use their window font. The global font is passed to the dialog as
        /// well.
        /// </summary>
        internal static void OpenChangeFontDialog(FormWindow formWindow)
        {
            if (formWindow == null)
            {
                return;
            }
            var font = (formWindow.TextView != null && formWindow.TextView.UseCustomFont)
                ? formWindow.TextView.MessageFont
                : Messages.MessageFont;
            var size = (formWindow.TextView != null && formWindow.TextView.UseCustomFont)
                ? formWindow.TextView.MessageFontSize
                : Messages.MessageFontSize;
            var style = (formWindow.TextView != null && formWindow.TextView.UseCustomFont)
                ? formWindow.TextView.MessageFontStyle
                : Messages.MessageFontStyle;
            if (formWindow.WindowType == WindowType.Custom)
            {
                font = formWindow.WindowFont;
                size = formWindow.WindowFontSize;
                style = formWindow.WindowFontStyle;
            }
            // The owner is the window itself when it floats and the main form when it is an MDI
            // child.
            Form form;
            if (!formWindow.IsMdiChild)
                form = formWindow;
            else
                form = Options.Options.MainForm;
            var newFont = new CustomFontDialog(MainForm.GetTopForm(form), formWindow, CustomFontDialog.FontDialogType.Menus,
                false, !(formWindow.WindowType == WindowType.Custom), Messages.MessageFont,
                Messages.MessageFontSize, Messages.MessageFontStyle, font, size, style);
            // Shown modeless, so the method returns at once and applying the chosen font is left
            // to the dialog.
            newFont.Show(form);
        }

        /// <summary>
        /// Saves a picture window's bitmap, or another window's background image, to a file the
        /// user picks; the dialog suggests ConfDir plus the window name passed through FixLogChars
        /// and ".bmp".
        /// </summary>
        private static void BackgroundSaveOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null || customMenuItem.Tag == null)
            {
                return;
            }
            var fw = customMenuItem.Tag as FormWindow;
            if (fw == null)
            {
                return;
            }
            var file = EventHandlers.Choose.SaveFile(MainForm.GetTopForm(fw),
                Utils.Files.Combine(Program.ConfDir, Logging.FixLogChars(fw.WindowName) + ".bmp"), "5", true);
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            // Picture windows save the bitmap region from 0,0 to BitmapSize; other windows save
            // BackgroundImage when they have one, and nothing otherwise.
            if (fw.PictureWindow)
            {
                fw.GetBitmap(0, 0, fw.BitmapSize.Width, fw.BitmapSize.Height).Save(file);
            }
            else if (fw.BackgroundImage != null)
            {
                fw.BackgroundImage.Save(file);
            }
        }

        /// <summary>
        /// Runs the command stored in the item's Tag, such as "/.!nicklist -r", in the window named
        /// by its Name.
        /// </summary>
        private static void ParseTagsClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            Scripting.ExecuteAlias(customMenuItem.Tag.ToString(), customMenuItem.Name, null, 0, false, false, false);
        }

        /// <summary>
        /// Lets the user pick an icon file, starting from the current custom icon file, and applies
        /// it to the window named in Name. Cancelling or choosing a file that does not exist
        /// changes nothing.
        /// </summary>
        private static void IconSelectOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            var formWindow = WindowControl.GetFormWindow(customMenuItem.Name);
            if (formWindow == null)
            {
                return;
            }
            var file = EventHandlers.Choose.SelectFile(MainForm.GetTopForm(formWindow),
                formWindow.CustomIcon ? formWindow.CustomIconFile : string.Empty, "5");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }
            Options.Icons.SetCustomIcon(formWindow, file);
            Options.Icons.SetIcon(formWindow);
        }

        /// <summary>
        /// Returns the window named in Name to the default icon for its type and redraws its icon.
        /// </summary>
        private static void ResetIcon(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            var fw = WindowControl.GetFormWindow(customMenuItem.Name);
            if (fw == null)
            {
                return;
            }
            Options.Icons.SetDefault(fw);
            Options.Icons.SetIcon(fw);
        }

        /// <summary>
        /// Makes this window's custom icon file the default for its window type and saves it under
        /// Icons, then resets this window to the default and runs SetIcon for every open window.
        /// </summary>
        private static void SetIconDefaultOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            var fw = WindowControl.GetFormWindow(customMenuItem.Name);
            if (fw == null)
            {
                return;
            }
            // Server, channel, private or chat, tool and custom windows each have their own
            // default; types without a case skip straight to the reset below.
            switch (fw.WindowType)
            {
                case WindowType.Server:
                    Options.Icons.SetServerConnectedIcon(fw.CustomIconFile, false);
                    Utils.Files.SaveConfig("Icons", "ServerIcon", Options.Icons.ServerConnectedFile);
                    break;

                case WindowType.Channel:
                    Options.Icons.SetChannelIcon(fw.CustomIconFile, false);
                    Utils.Files.SaveConfig("Icons", "ChannelIcon", Options.Icons.ChannelIconFile);
                    break;

                case WindowType.Private:
                case WindowType.Chat:
                    Options.Icons.SetPrivIcon(fw.CustomIconFile, false);
                    Utils.Files.SaveConfig("Icons", "PrivIcon", Options.Icons.PrivIconFile);
                    break;

                case WindowType.Tool:
                    Options.Icons.SetToolIcon(fw.CustomIconFile, false);
                    Utils.Files.SaveConfig("Icons", "ToolIcon", Options.Icons.ToolIconFile);
                    break;

                case WindowType.Custom:
                    Options.Icons.SetCustomCustomIcon(fw.CustomIconFile, false);
                    Utils.Files.SaveConfig("Icons", "CustomIcon", Options.Icons.CustomIconFile);
                    break;
            }
            Options.Icons.SetDefault(fw);
            foreach (var window in WindowControl.Windows)
            {
                Options.Icons.SetIcon(window);
            }
        }

        /// <summary>
        /// Empties the text view of the window named in Name.
        /// </summary>
        private static void BufferClearOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            var formWindow = WindowControl.GetFormWindow(customMenuItem.Name);
            if (formWindow == null || formWindow.TextView == null)
            {
                return;
            }
            formWindow.TextView.Clear();
        }

        /// <summary>
        /// Saves the formatted buffer text to a file the user picks, through WriteFileNoBom; an
        /// empty buffer returns before any dialog opens.
        /// </summary>
        private static void BufferSaveFormattedAsOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            var fw = WindowControl.GetFormWindow(customMenuItem.Name);
            if (fw == null || fw.TextView == null)
            {
                return;
            }
            var buffer = fw.TextView.FormattedText(false, false);
            if (string.IsNullOrEmpty(buffer))
            {
                return;
            }
            var file = EventHandlers.Choose.SaveFile(MainForm.GetTopForm(fw),
                Utils.Files.Combine(Program.ConfDir, Logging.FixLogChars(fw.WindowName) + ".log"), "4", true);
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            Utils.Files.WriteFileNoBom(file, buffer, true);
        }

        /// <summary>
        /// Same as the formatted save, but writes the plain Text of the view.
        /// </summary>
        private static void BufferSaveAsOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            var formWindow = WindowControl.GetFormWindow(customMenuItem.Name);
            if (formWindow == null || formWindow.TextView == null)
            {
                return;
            }
            var buffer = formWindow.TextView.Text;
            if (string.IsNullOrEmpty(buffer))
            {
                return;
            }

            var file = EventHandlers.Choose.SaveFile(MainForm.GetTopForm(formWindow),
                Utils.Files.Combine(Program.ConfDir, Logging.FixLogChars(formWindow.WindowName) + ".log"), "4", true);
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            Utils.Files.WriteFileNoBom(file, buffer, true);
        }

        /// <summary>
        /// Sets a new background image while keeping the window's current layout. Example: a window
        /// without a custom background uses ChannelBackgroundLayout, turned into a flag letter by
        /// GetLayoutChar, and the command becomes "/background -&lt;letter&gt;" followed by the
        /// window name and the file, both wrapped by Qt().
        /// </summary>
        private static void BackgroundSelectOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            var formWindow = WindowControl.GetFormWindow(customMenuItem.Name);
            if (formWindow == null)
            {
                return;
            }
            var file = EventHandlers.Choose.SelectFile(MainForm.GetTopForm(formWindow),
                formWindow.CustomBackground ? formWindow.CustomBackgroundFile : string.Empty, "5");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }
            var layout = (formWindow.CustomBackground && !string.IsNullOrEmpty(formWindow.CustomBackgroundFile))
                ? formWindow.BackgroundImageLayout
                : Backgrounds.ChannelBackgroundLayout;
            var layoutc = "-" + Backgrounds.GetLayoutChar(layout);
            Scripting.ExecuteAlias(
                string.Format("/background {0} {1} {2}", layoutc,
                    ((formWindow.WindowType == WindowType.Status) ? "Status Window" : formWindow.WindowName).Qt(),
                    file.Qt()), formWindow.Name, null, 0, false, false, false);
        }

        /// <summary>
        /// Tips off for the window named in Name, saved under the Tips section.
        /// </summary>
        private static void TipsoffOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (TipsOptions.TipsIncludeList.Contains(customMenuItem.Name))
            {
                TipsOptions.TipsIncludeList.Remove(customMenuItem.Name);
            }
            if (!TipsOptions.TipsExcludeList.Contains(customMenuItem.Name))
            {
                TipsOptions.TipsExcludeList.Add(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Tips", "ExcludeTips", string.Join('¦'.ToString(),
                       TipsOptions.TipsExcludeList.ToArray(), 0, TipsOptions.TipsExcludeList.Count));
            Utils.Files.SaveConfig("Tips", "IncludeTips", string.Join('¦'.ToString(),
                TipsOptions.TipsIncludeList.ToArray(), 0, TipsOptions.TipsIncludeList.Count));
        }

        /// <summary>
        /// Tips on: the name moves from the exclude list to the include list.
        /// </summary>
        private static void TipsonOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (TipsOptions.TipsExcludeList.Contains(customMenuItem.Name))
            {
                TipsOptions.TipsExcludeList.Remove(customMenuItem.Name);
            }
            if (!TipsOptions.TipsIncludeList.Contains(customMenuItem.Name))
            {
                TipsOptions.TipsIncludeList.Add(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Tips", "ExcludeTips", string.Join('¦'.ToString(),
                       TipsOptions.TipsExcludeList.ToArray(), 0, TipsOptions.TipsExcludeList.Count));
            Utils.Files.SaveConfig("Tips", "IncludeTips", string.Join('¦'.ToString(),
                TipsOptions.TipsIncludeList.ToArray(), 0, TipsOptions.TipsIncludeList.Count));
        }

        /// <summary>
        /// Tips back to default: the name is removed from both lists.
        /// </summary>
        private static void TipsDefaultOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (TipsOptions.TipsExcludeList.Contains(customMenuItem.Name))
            {
                TipsOptions.TipsExcludeList.Remove(customMenuItem.Name);
            }
            if (TipsOptions.TipsIncludeList.Contains(customMenuItem.Name))
            {
                TipsOptions.TipsIncludeList.Remove(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Tips", "ExcludeTips", string.Join('¦'.ToString(),
                       TipsOptions.TipsExcludeList.ToArray(), 0, TipsOptions.TipsExcludeList.Count));
            Utils.Files.SaveConfig("Tips", "IncludeTips", string.Join('¦'.ToString(),
                TipsOptions.TipsIncludeList.ToArray(), 0, TipsOptions.TipsIncludeList.Count));
        }

        /// <summary>
        /// Flashing off, saved as ExcludeFlash and IncludeFlash under Misc.
        /// </summary>
        private static void FlashingoffOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (Options.Options.FlashingIncludeList.Contains(customMenuItem.Name))
            {
                Options.Options.FlashingIncludeList.Remove(customMenuItem.Name);
            }
            if (!Options.Options.FlashingExcludeList.Contains(customMenuItem.Name))
            {
                Options.Options.FlashingExcludeList.Add(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Misc", "ExcludeFlash", string.Join('¦'.ToString(),
               Options.Options.FlashingExcludeList.ToArray(), 0, Options.Options.FlashingExcludeList.Count));
            Utils.Files.SaveConfig("Misc", "IncludeFlash", string.Join('¦'.ToString(),
                Options.Options.FlashingIncludeList.ToArray(), 0, Options.Options.FlashingIncludeList.Count));
        }

        /// <summary>
        /// Flashing on: the exclusion is removed and the inclusion added if missing.
        /// </summary>
        private static void FlashingonOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (Options.Options.FlashingExcludeList.Contains(customMenuItem.Name))
            {
                Options.Options.FlashingExcludeList.Remove(customMenuItem.Name);
            }
            if (!Options.Options.FlashingIncludeList.Contains(customMenuItem.Name))
            {
                Options.Options.FlashingIncludeList.Add(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Misc", "ExcludeFlash", string.Join('¦'.ToString(),
               Options.Options.FlashingExcludeList.ToArray(), 0, Options.Options.FlashingExcludeList.Count));
            Utils.Files.SaveConfig("Misc", "IncludeFlash", string.Join('¦'.ToString(),
                Options.Options.FlashingIncludeList.ToArray(), 0, Options.Options.FlashingIncludeList.Count));
        }

        /// <summary>
        /// Flashing default: the name is removed from both lists.
        /// </summary>
        private static void FlashingDefaultOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (Options.Options.FlashingExcludeList.Contains(customMenuItem.Name))
            {
                Options.Options.FlashingExcludeList.Remove(customMenuItem.Name);
            }
            if (Options.Options.FlashingIncludeList.Contains(customMenuItem.Name))
            {
                Options.Options.FlashingIncludeList.Remove(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Misc", "ExcludeFlash", string.Join('¦'.ToString(),
               Options.Options.FlashingExcludeList.ToArray(), 0, Options.Options.FlashingExcludeList.Count));
            Utils.Files.SaveConfig("Misc", "IncludeFlash", string.Join('¦'.ToString(),
                Options.Options.FlashingIncludeList.ToArray(), 0, Options.Options.FlashingIncludeList.Count));
        }

        /// <summary>
        /// Beeping off, saved as ExcludeBeep and IncludeBeep under Sounds.
        /// </summary>
        private static void BeepingoffOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (SoundOptions.BeepingIncludeList.Contains(customMenuItem.Name))
            {
                SoundOptions.BeepingIncludeList.Remove(customMenuItem.Name);
            }
            if (!SoundOptions.BeepingExcludeList.Contains(customMenuItem.Name))
            {
                SoundOptions.BeepingExcludeList.Add(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Sounds", "ExcludeBeep", string.Join('¦'.ToString(),
               SoundOptions.BeepingExcludeList.ToArray(), 0, SoundOptions.BeepingExcludeList.Count));
            Utils.Files.SaveConfig("Sounds", "IncludeBeep", string.Join('¦'.ToString(),
                SoundOptions.BeepingIncludeList.ToArray(), 0, SoundOptions.BeepingIncludeList.Count));
        }

        /// <summary>
        /// Beeping on: the exclusion is removed and the inclusion added if missing.
        /// </summary>
        private static void BeepingonOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (SoundOptions.BeepingExcludeList.Contains(customMenuItem.Name))
            {
                SoundOptions.BeepingExcludeList.Remove(customMenuItem.Name);
            }
            if (!SoundOptions.BeepingIncludeList.Contains(customMenuItem.Name))
            {
                SoundOptions.BeepingIncludeList.Add(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Sounds", "ExcludeBeep", string.Join('¦'.ToString(),
               SoundOptions.BeepingExcludeList.ToArray(), 0, SoundOptions.BeepingExcludeList.Count));
            Utils.Files.SaveConfig("Sounds", "IncludeBeep", string.Join('¦'.ToString(),
                SoundOptions.BeepingIncludeList.ToArray(), 0, SoundOptions.BeepingIncludeList.Count));
        }

        /// <summary>
        /// Beeping default: the name is removed from both lists.
        /// </summary>
        private static void BeepingDefaultOnClick(object sender, EventArgs eventArgs)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            if (SoundOptions.BeepingExcludeList.Contains(customMenuItem.Name))
            {
                SoundOptions.BeepingExcludeList.Remove(customMenuItem.Name);
            }
            if (SoundOptions.BeepingIncludeList.Contains(customMenuItem.Name))
            {
                SoundOptions.BeepingIncludeList.Remove(customMenuItem.Name);
            }
            Utils.Files.SaveConfig("Sounds", "ExcludeBeep", string.Join('¦'.ToString(),
                SoundOptions.BeepingExcludeList.ToArray(), 0, SoundOptions.BeepingExcludeList.Count));
            Utils.Files.SaveConfig("Sounds", "IncludeBeep", string.Join('¦'.ToString(),
                SoundOptions.BeepingIncludeList.ToArray(), 0, SoundOptions.BeepingIncludeList.Count));
        }

        /// <summary>
        /// Handler of the Monitor Off item: adds the window's key to DockManager.ExcludeWindows,
        /// removes it from IncludeWindows and saves both lists under Monitor.
        /// </summary>
        private static void MenuLoggingoffOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null || customMenuItem.Tag == null)
            {
                return;
            }

            var fw = customMenuItem.Tag as FormWindow;
            if (fw == null)
            {
                return;
            }

            // Status windows are keyed by their network name and all others by window name,
            // matching the checks made in GenerateMenu.
            var wname = fw.WindowName;
            if (fw.WindowType == WindowType.Status)
            {
                wname = fw.Server.Network;
            }

            if (DockManager.IncludeWindows.Contains(wname))
            {
                DockManager.IncludeWindows.Remove(wname);
            }
            if (!DockManager.ExcludeWindows.Contains(wname))
            {
                DockManager.ExcludeWindows.Add(wname);
            }
            // Monitor lists are joined with "," rather than the "¦" used for most other lists
            // here.
            Utils.Files.SaveConfig("Monitor", "MonitorExclude", string.Join((',').ToString(),
                DockManager.ExcludeWindows.ToArray()));
            Utils.Files.SaveConfig("Monitor", "MonitorInclude", string.Join((',').ToString(),
                DockManager.IncludeWindows.ToArray()));
        }

        /// <summary>
        /// Monitor On: clears any exclusion and adds the key to IncludeWindows.
        /// </summary>
        private static void MonitorOnOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null || customMenuItem.Tag == null)
            {
                return;
            }

            var fw = customMenuItem.Tag as FormWindow;
            if (fw == null)
            {
                return;
            }

            var wname = fw.WindowName;
            if (fw.WindowType == WindowType.Status)
            {
                wname = fw.Server.Network;
            }

            if (DockManager.ExcludeWindows.Contains(wname))
            {
                DockManager.ExcludeWindows.Remove(wname);
            }
            // When the key is already included the method returns here, so that path saves
            // nothing.
            if (DockManager.IncludeWindows.Contains(wname))
            {
                return;
            }
            DockManager.IncludeWindows.Add(wname);
            Utils.Files.SaveConfig("Monitor", "MonitorExclude", string.Join((',').ToString(),
                DockManager.ExcludeWindows.ToArray()));
            Utils.Files.SaveConfig("Monitor", "MonitorInclude", string.Join((',').ToString(),
                DockManager.IncludeWindows.ToArray()));
        }

        /// <summary>
        /// Monitor Default: removes the key from both lists and saves them.
        /// </summary>
        private static void MonitorDefaultOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null || customMenuItem.Tag == null)
            {
                return;
            }

            var fw = customMenuItem.Tag as FormWindow;
            if (fw == null)
            {
                return;
            }

            var wname = fw.WindowName;
            if (fw.WindowType == WindowType.Status)
            {
                wname = fw.Server.Network;
            }

            if (DockManager.ExcludeWindows.Contains(wname))
            {
                DockManager.ExcludeWindows.Remove(wname);
            }
            if (DockManager.IncludeWindows.Contains(wname))
            {
                DockManager.IncludeWindows.Remove(wname);
            }
            Utils.Files.SaveConfig("Monitor", "MonitorExclude", string.Join((',').ToString(),
                DockManager.ExcludeWindows.ToArray()));
            Utils.Files.SaveConfig("Monitor", "MonitorInclude", string.Join((',').ToString(),
                DockManager.IncludeWindows.ToArray()));
        }

        /// <summary>
        /// Inline images off: UpdateIncludeExclude gets the Tag window, the name in Name and only
        /// the third of its three flags set; both lists are then saved joined with "¦".
        /// </summary>
        private static void InlineImagesOffOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }

            Utils.InlineImages.UpdateIncludeExclude(customMenuItem.Tag as FormWindow, customMenuItem.Name, false, false, true);
            Utils.Files.SaveConfig("InlineImages", "InlineImagesExclude", string.Join('¦'.ToString(),
                Utils.InlineImages.ExcludeList.ToArray()));
            Utils.Files.SaveConfig("InlineImages", "InlineImagesInclude", string.Join('¦'.ToString(),
                Utils.InlineImages.IncludeList.ToArray()));
        }

        /// <summary>
        /// Inline images on: only the second flag is set.
        /// </summary>
        private static void InlineImagesOnOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }

            Utils.InlineImages.UpdateIncludeExclude(customMenuItem.Tag as FormWindow, customMenuItem.Name, false, true, false);
            Utils.Files.SaveConfig("InlineImages", "InlineImagesExclude", string.Join('¦'.ToString(),
                Utils.InlineImages.ExcludeList.ToArray()));
            Utils.Files.SaveConfig("InlineImages", "InlineImagesInclude", string.Join('¦'.ToString(),
                Utils.InlineImages.IncludeList.ToArray()));
        }

        /// <summary>
        /// Inline images default: only the first flag is set, and every open text view is repainted
        /// afterwards.
        /// </summary>
        private static void InlineImagesDefaultOnClick(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }

            Utils.InlineImages.UpdateIncludeExclude(customMenuItem.Tag as FormWindow, customMenuItem.Name, true, false, false);
            Utils.Files.SaveConfig("InlineImages", "InlineImagesExclude", string.Join('¦'.ToString(),
                Utils.InlineImages.ExcludeList.ToArray()));
            Utils.Files.SaveConfig("InlineImages", "InlineImagesInclude", string.Join('¦'.ToString(),
                Utils.InlineImages.IncludeList.ToArray()));
            foreach (var window in WindowControl.Windows)
            {
                if (window.TextView != null)
                {
                    window.TextView.Invalidate();
                }
            }
        }

        /// <summary>
        /// Opens the font dialog for the window stored in the item's Tag.
        /// </summary>
        private static void ChangeMessageFont(object sender, EventArgs e)
        {
            var customMenuItem = sender as CustomMenuItem;
            if (customMenuItem == null)
            {
                return;
            }
            var formWindow = customMenuItem.Tag as FormWindow;
            if (formWindow == null)
            {
                return;
            }
            OpenChangeFontDialog(formWindow);
        }

        /// <summary>
        /// Parses one label/command pair and adds it to menuItems under the pattern for menu, or,
        /// while checkevents is set and the label names an event, to CustomEvents instead. An entry
        /// whose script fails to parse is dropped. parentLine is the section start and line the
        /// entry's own line, both handed to the scripts.
        /// </summary>
        private static void InsertMenu(string menu, ICollection<MenuStruct> menuItems, string key, string value, ref bool checkevents, string file, int parentLine, int line, string group)
        {
            // Leading dots are stripped only while the collection is still empty, so the first
            // entry of a section never starts with "."; later entries keep theirs.
            while (menuItems.Count == 0 && key.StartsWith(".", StringComparison.Ordinal))
            {
                key = key.Substring(1);
            }

            // Whitespace before the command is dropped, so an all-space command counts as none.
            value = value.TrimStart();
            // In "@" menus each label is first checked against the event names; "mouse" and
            // "mouse.wheelup" are checked as separate names.
            if (checkevents)
            {
                var eventtype = Scripting.CustomEventsEnum.None;
                if (key.Compare("mouse", true))
                {
                    eventtype = Scripting.CustomEventsEnum.Mouse;
                }
                else if (key.Compare("sclick", true))
                {
                    eventtype = Scripting.CustomEventsEnum.SIngleClick;
                }
                else if (key.Compare("mclick", true))
                {
                    eventtype = Scripting.CustomEventsEnum.MiddleClick;
                }
                else if (key.Compare("dmclick", true))
                {
                    eventtype = Scripting.CustomEventsEnum.DoubleMiddleclick;
                }
                else if (key.Compare("dclick", true))
                {
                    eventtype = Scripting.CustomEventsEnum.DoubleClick;
                }
                else if (key.Compare("drclick", true))
                {
                    eventtype = Scripting.CustomEventsEnum.DoubleRightClick;
                }
                else if (key.Compare("uclick", true))
                {
                    eventtype = Scripting.CustomEventsEnum.UpClick;
                }
                else if (key.Compare("rclick", true))
                {
                    eventtype = Scripting.CustomEventsEnum.RightClick;
                }
                else if (key.Compare("lbclick", true))
                {
                    eventtype = Scripting.CustomEventsEnum.ListBoxClick;
                }
                else if (key.Compare("leave", true))
                {
                    eventtype = Scripting.CustomEventsEnum.Leave;
                }
                else if (key.Compare("drop", true))
                {
                    eventtype = Scripting.CustomEventsEnum.Drop;
                }
                else if (key.Compare("mouse.wheelup", true))
                {
                    eventtype = Scripting.CustomEventsEnum.WheelUp;
                }
                else if (key.Compare("mouse.wheeldown", true))
                {
                    eventtype = Scripting.CustomEventsEnum.WheelDown;
                }
                else if (key.Compare("win.resize", true))
                {
                    eventtype = Scripting.CustomEventsEnum.Resize;
                }
                else if (key.Compare("win.minimize", true))
                {
                    eventtype = Scripting.CustomEventsEnum.Minimize;
                }
                else if (key.Compare("win.maximize", true))
                {
                    eventtype = Scripting.CustomEventsEnum.Maximize;
                }
                else if (key.Compare("win.restore", true))
                {
                    eventtype = Scripting.CustomEventsEnum.Restore;
                }
                // An event entry goes into CustomEvents, creating the list for its type on first
                // use, and never becomes a menu item.
                if (eventtype != Scripting.CustomEventsEnum.None)
                {
                    if (!CustomEvents.ContainsKey(eventtype))
                    {
                        CustomEvents.Add(eventtype, new List<MenuStruct>());
                    }
                    var evalue = new CoreScript(file);
                    evalue.Group = group;
                    // If the handler script fails to parse, the event is not registered.
                    if (!Parser.Parse(evalue, value, line, false))
                    {
                        return;
                    }
                    MenuStruct itemmenu = default(MenuStruct);
                    itemmenu.Name = menu.WildCard();
                    itemmenu.Value = evalue;
                    CustomEvents[eventtype].Add(itemmenu);
                    return;
                }
                // The first label that is no event ends event checking for the rest of the section
                // through the ref parameter, so events have to come before ordinary items.
                checkevents = false;
                var ename = new CoreScript(file);
                ename.Group = group;
                ename.Menu = true;
                ename.ParentMenu = parentLine;
                // A label that fails to parse drops the whole entry, including its command.
                if (!Parser.Parse(ename, key, line, false))
                {
                    return;
                }

                // With a command both scripts are stored; without one Value is null and the entry
                // is a plain label.
                if (!string.IsNullOrEmpty(value))
                {
                    var evalue = new CoreScript(file);
                    evalue.Group = group;
                    if (!Parser.Parse(evalue, value, line, false))
                    {
                        return;
                    }
                    MenuStruct itemmenus;
                    itemmenus.Name = menu.WildCard();
                    itemmenus.Key = ename;
                    itemmenus.Value = evalue;
                    menuItems.Add(itemmenus);
                }
                else
                {
                    MenuStruct itemmenus;
                    itemmenus.Name = menu.WildCard();
                    itemmenus.Key = ename;
                    itemmenus.Value = null;
                    menuItems.Add(itemmenus);
                }
            }
            else
            {
                // Non-event menus: the same label and command handling as above, without any event
                // check.
                var ename = new CoreScript(file);
                ename.Group = group;
                ename.Menu = true;
                ename.ParentMenu = parentLine;
                if (!Parser.Parse(ename, key, line, false))
                {
                    return;
                }
                if (!string.IsNullOrEmpty(value))
                {
                    var evalue = new CoreScript(file);
                    evalue.Group = group;
                    if (!Parser.Parse(evalue, value, line, false))
                    {
                        return;
                    }
                    MenuStruct itemmenus;
                    itemmenus.Name = menu.WildCard();
                    itemmenus.Key = ename;
                    itemmenus.Value = evalue;
                    menuItems.Add(itemmenus);
                }
                else
                {
                    MenuStruct itemmenus;
                    itemmenus.Name = menu.WildCard();
                    itemmenus.Key = ename;
                    itemmenus.Value = null;
                    menuItems.Add(itemmenus);
                }
            }
        }

        /// <summary>
        /// Returns the lines of a menu file, or defaultLines when there are none. The content is
        /// kept in Scripting.LoadedOtherBytes by path after passing through CompressString, so
        /// while that entry stays there later calls read it from memory rather than from disk.
        /// </summary>
        private static List<string> ReadMenuFile(string file, List<string> defaultLines)
        {
            var lines = new List<string>();
            if (Scripting.LoadedOtherBytes.ContainsKey(file))
            {
                // Decompress
                var decompressed = Utils.Strings.DeCompressString(Scripting.LoadedOtherBytes[file]);
                if (!string.IsNullOrEmpty(decompressed))
                {
                    // Split on Environment.NewLine, the same separator used when the cache entry
                    // was made.
                    lines.AddRange(decompressed.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
                }
            }
            else
            {
                lines = Utils.Files.ReadFile(file);
                // The first read caches the content by path, even when the file gave no lines.
                Scripting.LoadedOtherBytes.Add(file, Utils.Strings.CompressString(string.Join(Environment.NewLine, lines.ToArray())));
            }

            if (lines.Count == 0)
            {
                // The caller gets the shared defaultLines list itself rather than a copy;
                // ReadMenuSection only reads from it.
                lines = defaultLines;
            }
            return lines;
        }
    }
}
