/*
 * Implements a set of script commands: one edits the main window's status bar and its script-added
 * labels, one shows, hides or clears the docked monitor panels, one toggles the treebar, three
 * create or remove directories and files, and one sends a raw line after substituting a variable.
 * Each command gets its arguments as a space-split array whose element 0 is the command name, and
 * reads options from element 1 when it starts with '-'. Status bar labels added by scripts are
 * tracked in two places, the static GUI.Controls.Statusbar.CustomItems dictionary keyed by label
 * name and the strip's own Items collection, and the add and delete paths update both. Errors go
 * through Scripting.ShowScriptError together with the calling script and line, and status messages
 * go through ClientMessage, which the quiet flag can silence.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Commands {
    internal static partial class Commands {
        /// <summary>
        /// Controls the statusbar
        /// </summary>
        /// <param name="param">Array of parameters</param>
        /// <param name="quiet">Suppress messages</param>
        /// <param name="script">The script which called this function</param>
        /// <param name="line">The line calling this function</param>
        internal static void Statusbar(string[] param, bool quiet, Script script, int line) {
            //Toggle
            if (param.Length == 2 && Strings.Compare(param[1], "on", true)) {
                // The report below reads Visible after the toggle, so it shows the resulting state
                // rather than echoing the argument.
                Options.Options.MainForm.Statusbar.ToggleStatusbar(true);
                Scripting.Scripting.ClientMessage(string.Format(Language.StatusbarIs0, Options.Options.MainForm.Statusbar.Visible ? Language.On.ToLower() : Language.Off.ToLower()), IRC.Client.WindowControl.SelectedWindow, false, quiet);
                return;
            }
            if (param.Length == 2 && Strings.Compare(param[1], "off", true)) {
                Options.Options.MainForm.Statusbar.ToggleStatusbar(false);
                Scripting.Scripting.ClientMessage(string.Format(Language.StatusbarIs0, Options.Options.MainForm.Statusbar.Visible ? Language.On.ToLower() : Language.Off.ToLower()), IRC.Client.WindowControl.SelectedWindow, false, quiet);
                return;
            }
            // With no argument after the command, only the current visibility is reported and
            // nothing changes.
            if (param.Length < 2) {
                Scripting.Scripting.ClientMessage(string.Format(Language.StatusbarIs0, Options.Options.MainForm.Statusbar.Visible ? Language.On.ToLower() : Language.Off.ToLower()), IRC.Client.WindowControl.SelectedWindow, false, quiet);
                return;
            }
            // cparam is the quote-aware re-split of the whole line, so a quoted group can arrive
            // as one token; the length checks and most value reads below use it.
            var cparam = Strings.SplitQuotes(string.Join(" ", param), true);
            int i = 1;
            // Each flag letter in the option token sets one of these, and several can be combined
            // in one token, for example "-gw" to change the text and then show the label.
            bool additem = false, //add item
                additemat = false, //add item at pos
                delete = false, //delete item
                changetext = false, //change item's text
                loadicon = false, //load icon
                seticon = false, //change item's icon
                hide = false, //hide item
                show = false, //show item
                setalias = false, //new item has an alias
                setpopup = false, //change item's popup
                clearall = false, //remove all custom items
                settooltip = false, //change item's tooltip
                changealias = false; //change item's alias
            //Paramaters
            int rMax = 0, iMax = -1;
            string filename = String.Empty;
            // Letters not listed in the switch, including the digits that follow 'n' or 'z', match
            // no case and are ignored, so a token such as "-an16z2" is scanned safely character by
            // character.
            if (i < cparam.Count && !String.IsNullOrEmpty(cparam[i]) && cparam[i][0] == '-') {
                for (int c = 0; c < cparam[i].Length; c++) {
                    switch (cparam[i][c]) {
                        case 'a':
                            additem = true;
                            break;
                        case 'd':
                            delete = true;
                            break;
                        case 'r':
                            clearall = true;
                            break;
                        case 't':
                            settooltip = true;
                            break;
                        case 'g':
                            changetext = true;
                            break;
                        case 'p':
                            seticon = true;
                            break;
                        case 'o':
                            setpopup = true;
                            break;
                        case 'i':
                            additemat = true;
                            break;
                        case 'w':
                            show = true;
                            break;
                        case 'h':
                            hide = true;
                            break;
                        case 'j':
                            setalias = true;
                            break;
                        case 'n':
                            loadicon = true;
                            // Scans forward over the digits directly after 'n'; for "-an16" the
                            // scan stops at the end, the substring is "16" and rMax becomes 16,
                            // and if no digits follow, the empty substring falls back to 0.
                            var x = c + 1;
                            while (x < param[i].Length) {
                                if (!char.IsDigit(param[i][x])) break;
                                x++;
                            }
                            rMax = Num.ToInt(param[i].Substring(c + 1, x - (c + 1)), 0);
                            break;
                        case 'z':
                            var j = c + 1;
                            while (j < param[i].Length) {
                                if (!char.IsDigit(param[i][j])) break;
                                j++;
                            }
                            // Same digit scan as for 'n', but it fills iMax, which stays -1 when
                            // 'z' is absent; both values are passed on to Files.ImageFromFile when
                            // an icon is loaded.
                            iMax = Num.ToInt(param[i].Substring(c + 1, j - (c + 1)), 0);
                            break;
                        case 'l':
                            changealias = true;
                            break;
                    }
                }
                i++;
            }
            // The argument after the flags names a label either by a 1-based position in the strip
            // (index) or by its name (labelname), and exactly one of the two is set.
            int index = -1;
            string labelname = string.Empty;
            if (i < param.Length) {
                if (Num.IsIntNumeric(param[i])) {
                    // Plain -a appends a label that is looked up by name, so a number in that
                    // position is rejected; only -i accepts a position here.
                    if (additem && !additemat) {
                        Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InvalidParameters, line);
                        return;
                    }
                    index = Num.ToInt(param[i], -1);
                } else {
                    labelname = param[i];
                }
            }
            // Removes every script-added label from the strip and then empties the dictionary;
            // there is no return, so any other flags in the same token are still processed, and a
            // lone -r still reaches the lookup below, which reports missing parameters because no
            // label was given.
            if (clearall) {//Check all custom items
                foreach (string label in GUI.Controls.Statusbar.CustomItems.Keys) {
                    if (Options.Options.MainForm.Statusbar.Items.ContainsKey(label)) {
                        Options.Options.MainForm.Statusbar.Items.RemoveByKey(label);
                    }
                }
                GUI.Controls.Statusbar.CustomItems.Clear();
            }

            // Deleting affects only script-added labels, whether they are addressed by position or
            // by name.
            if (delete) {
                if (i >= cparam.Count) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InsufficientParameters, line);
                    return;
                }
                // The position is 1-based: "-d 3" passes the bound check against Count, is
                // decremented to 2, and the item at Items[2] is removed only if its name is in the
                // custom dictionary.
                if (index > -1) {
                    if (index <= Options.Options.MainForm.Statusbar.Items.Count) {
                        index--;
                        if (GUI.Controls.Statusbar.CustomItems.ContainsKey(Options.Options.MainForm.Statusbar.Items[index].Name)) {
                            GUI.Controls.Statusbar.CustomItems.Remove(Options.Options.MainForm.Statusbar.Items[index].Name);
                            Options.Options.MainForm.Statusbar.Items.RemoveAt(index);
                        }
                    }
                } else if (!GUI.Controls.Statusbar.CustomItems.ContainsKey(labelname)) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + string.Format(Language.NoSuchLabel0, labelname), line);
                    return;
                }
                // Removing from both collections keeps the dictionary and the strip in step;
                // Remove on a key that is not present does nothing.
                GUI.Controls.Statusbar.CustomItems.Remove(labelname);
                if (Options.Options.MainForm.Statusbar.Items.ContainsKey(labelname)) {
                    Options.Options.MainForm.Statusbar.Items.RemoveByKey(labelname);
                }
                return;
            }

            // When both -a and -i are given, this branch runs and the -i branch below is skipped.
            if (additem) {
                // Expected layout: name, tooltip, popup, then at least one more token. For
                // "/statusbar -a clock tip menu 12:00" there are 6 tokens, i is 2, and 2+3 < 6
                // passes.
                if (i + 3 >= cparam.Count) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InsufficientParameters, line);
                    return;
                }
                // A name may not match an existing custom label or any item already on the strip,
                // because later commands find labels by name through Items.
                if (GUI.Controls.Statusbar.CustomItems.ContainsKey(labelname) || Options.Options.MainForm.Statusbar.Items.ContainsKey(labelname)) {
                    Scripting.Scripting.ShowScriptError(script, string.Format("/statusbar: label '{0}' already exists", labelname), line);
                    return;
                }
                i++;
                string tooltip = Strings.NoQt(cparam[i]);
                i++;
                string popup = Strings.NoQt(cparam[i]);
                i++;
                // Without -j the value read here is not used as an alias and i is not advanced, so
                // this token becomes the first word of the text; in the example above, text is
                // "12:00".
                string useralias = Strings.NoQt(cparam[i]);
                string alias = string.Empty;
                if (setalias) { alias = useralias; i++; }
                Image imgArray = null;
                // With -n, the token after the alias (or after the popup when there is no alias)
                // is an icon path resolved through Files.FindPath; a missing file aborts the
                // command before the label is created.
                if (loadicon) {
                    filename = Files.FindPath(cparam[i]);
                    i++;
                    if (!File.Exists(filename)) {
                        Scripting.Scripting.ShowScriptError(script, string.Format("/statusbar: " + Language.NoSuchFile0, filename), line);
                        return;
                    }
                    imgArray = Files.ImageFromFile(filename, iMax, rMax);
                }
                // All remaining tokens, from i to the end, are joined into the label text, so the
                // text may contain spaces.
                string text = Strings.NoQt(string.Join(" ", cparam.ToArray(), i, cparam.Count - i));
                var custom = new StatusLabel {
                    Name = labelname,
                    Text = text,
                    ToolTipText = tooltip,
                    Alias = alias,
                    DoubleClickEnabled = true,
                    BackColor = System.Drawing.Color.Transparent,
                    BorderSides = ToolStripStatusLabelBorderSides.Right,
                    BorderStyle = Border3DStyle.Flat,
                    Popup = popup,
                    IconFile = filename,
                    Image = imgArray,
                    Filename = script != null ? script.FullPath : string.Empty,
                    ImageAlign = ContentAlignment.MiddleLeft
                };

                // The script's path is stored in Filename so the label records which script
                // created it; it is empty when the command is not run from a script.
                GUI.Controls.Statusbar.CustomItems.Add(labelname, custom);
                Options.Options.MainForm.Statusbar.Items.Add(custom);
                return;
            } else if (additemat) {
                // -i needs a position, a name, a tooltip, a popup and text. For "/statusbar -i 2
                // clock tip menu now" there are 7 tokens, i is 2 and 2+4 < 7 passes.
                if (i + 4 >= cparam.Count) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InsufficientParameters, line);
                    return;
                }
                if (index < 1) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InvalidParameters, line);
                    return;
                }
                // The 1-based position becomes the 0-based insert index: position 2 gives nIndex
                // 1, so the label goes in front of the current second item.
                int nIndex = index - 1;
                i++;
                labelname = cparam[i];
                i++;
                // A numeric name is refused because the argument parsing above treats any number
                // as a position, so such a label could never be addressed by name.
                if (Num.IsIntNumeric(labelname)) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InvalidParameters, line);
                    return;
                }
                if (GUI.Controls.Statusbar.CustomItems.ContainsKey(labelname) || Options.Options.MainForm.Statusbar.Items.ContainsKey(labelname)) {
                    Scripting.Scripting.ShowScriptError(script, string.Format("/statusbar: label '{0}' already exists", labelname), line);
                    return;
                }
                string tooltip = Strings.NoQt(cparam[i]);
                i++;
                string popup = Strings.NoQt(cparam[i]);
                i++;
                string alias = string.Empty;
                if (setalias) {
                    alias = Strings.NoQt(cparam[i]);
                    i++;
                }
                Image imgArray = null;
                if (loadicon) {
                    filename = Files.FindPath(cparam[i]);
                    i++;
                    if (!File.Exists(filename)) {
                        Scripting.Scripting.ShowScriptError(script, string.Format("/statusbar: " + Language.NoSuchFile0, filename), line);
                        return;
                    }
                    imgArray = Files.ImageFromFile(filename, iMax, rMax);
                }
                string text = Strings.NoQt(string.Join(" ", cparam.ToArray(), i, cparam.Count - i));
                var custom = new StatusLabel {
                    Name = labelname,
                    Text = text,
                    ToolTipText = tooltip,
                    DoubleClickEnabled = true,
                    BackColor = System.Drawing.Color.Transparent,
                    BorderSides = ToolStripStatusLabelBorderSides.Right,
                    BorderStyle = Border3DStyle.Flat,
                    Popup = popup,
                    Image = imgArray,
                    Filename = script != null ? script.FullPath : string.Empty,
                    Alias = alias
                };
                GUI.Controls.Statusbar.CustomItems.Add(labelname, custom);
                // A position past the end appends instead of inserting; for example, position 10
                // on a 4-item strip adds the label as the fifth item.
                if (nIndex >= Options.Options.MainForm.Statusbar.Items.Count) {
                    Options.Options.MainForm.Statusbar.Items.Add(custom);
                } else {
                    Options.Options.MainForm.Statusbar.Items.Insert(nIndex, custom);
                }
                return;
            }

            // The remaining flags edit an existing item, which is taken from the strip's Items, so
            // built-in items can be edited as well as script-added ones.
            ToolStripItem customItem = null;
            if (index > -1) {
                index -= 1;
                // index is 1-based here as well; "-g 1 ..." edits Items[0], and a position past
                // the end or a strip with no items is an error.
                if (Options.Options.MainForm.Statusbar.Items.Count > 0 && index < Options.Options.MainForm.Statusbar.Items.Count) {
                    customItem = Options.Options.MainForm.Statusbar.Items[index];
                } else {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InvalidParameters, line);
                    return;
                }

            } else if (Options.Options.MainForm.Statusbar.Items.ContainsKey(labelname)) {
                customItem = Options.Options.MainForm.Statusbar.Items[labelname];
            }

            // No item found: an empty name means no target was given at all, otherwise the given
            // name does not exist.
            if (customItem == null) {
                if (string.IsNullOrEmpty(labelname)) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InsufficientParameters, line);
                } else {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + string.Format(Language.NoSuchLabel0, labelname), line);
                }
                return;
            }

            // Each value flag advances i by one and takes everything from that point to the end.
            // The flags are applied in a fixed order (text, show, hide, tooltip, icon, alias,
            // popup), so when several are combined, each later one starts one token further along
            // the same tail.
            if (changetext) {
                if (i >= cparam.Count) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InsufficientParameters, line);
                    return;
                }
                i++;
                customItem.Text = Strings.NoQt(string.Join(" ", cparam.ToArray(), i, cparam.Count - i));
            }
            // If both -w and -h are given, hide runs second and the item ends up hidden.
            if (show) {
                customItem.Visible = true;
            }
            if (hide) {
                customItem.Visible = false;
            }
            // The tooltip, icon path, alias and popup values are joined from param rather than
            // cparam.
            if (settooltip) {
                if (i >= cparam.Count) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InsufficientParameters, line);
                    return;
                }
                i++;
                customItem.ToolTipText = Strings.NoQt(string.Join(" ", param, i, param.Length - i));
            }
            // A value that is empty after quote stripping skips the existence check and clears the
            // icon: File.Exists fails on it, so Image becomes null.
            if (seticon) {
                if (i >= cparam.Count) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InsufficientParameters, line);
                    return;
                }
                i++;
                filename = Strings.NoQt(string.Join(" ", param, i, param.Length - i));
                if (!string.IsNullOrEmpty(filename)) {
                    filename = Files.FindPath(filename);
                    if (!File.Exists(filename)) {
                        Scripting.Scripting.ShowScriptError(script, string.Format("/statusbar: " + Language.NoSuchFile0, filename), line);
                        return;
                    }
                }
                // IconFile is only kept on StatusLabel items; other items just get the image.
                if (customItem is StatusLabel) {
                    ((StatusLabel)customItem).IconFile = filename;
                }
                // The loaded image is scaled through Icons.ScaleIcon against the main form, using
                // the same iMax and rMax values that the add paths pass to Files.ImageFromFile.
                customItem.Image = File.Exists(filename)
                    ? Icons.ScaleIcon(Options.Options.MainForm, Files.ImageFromFile(filename, iMax, rMax))
                    : null;
            }

            // Alias and popup exist only on StatusLabel; for other item types, the argument is
            // still consumed but nothing changes.
            if (changealias) {
                if (i >= cparam.Count) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InsufficientParameters, line);
                    return;
                }
                i++;
                if (customItem is StatusLabel) {
                    ((StatusLabel)customItem).Alias = Strings.NoQt(string.Join(" ", param, i, param.Length - i));
                }
            }
            if (setpopup) {
                if (i >= cparam.Count) {
                    Scripting.Scripting.ShowScriptError(script, "/statusbar: " + Language.InsufficientParameters, line);
                    return;
                }
                i++;
                if (customItem is StatusLabel) {
                    ((StatusLabel)customItem).Popup = Strings.NoQt(string.Join(" ", param, i, param.Length - i));
                }
            }
        }

        /// <summary>
        /// Controls the dockmanager
        /// </summary>
        /// <param name="param">Array of parameters</param>
        /// <param name="quiet">Suppress messages</param>
        internal static void DockPanels(string[] param, bool quiet) {
            // Each flag selects one monitor panel; 'C' changes the meaning of the others from
            // toggling visibility to clearing the panel's contents.
            bool all = false, //all 
                savb = false, //server
                chan = false, //channel
                pmes = false, //private
                note = false, //notice
                high = false, //highlight
                noti = false, //notify
                urlc = false, //url
                dcc = false, //dcc
                nick = false,
                treebar = false;

            int k = 1;
            // A bare on or off as the first argument acts on all docks at once and reports the
            // combined visibility of the dock manager.
            if (k < param.Length && Strings.Compare(param[k], "on", true)) {
                Options.Options.MainForm.DockManager.ToggleAllDocks(true);
                Scripting.Scripting.ClientMessage(string.Format(Language.PanelsIs0, Options.Options.MainForm.DockManager.IsVisible ? Language.On.ToLower() : Language.Off.ToLower()), IRC.Client.WindowControl.SelectedWindow, false, quiet);
                return;
            }
            if (k < param.Length && Strings.Compare(param[k], "off", true)) {
                Options.Options.MainForm.DockManager.ToggleAllDocks(false);
                Scripting.Scripting.ClientMessage(string.Format(Language.PanelsIs0, Options.Options.MainForm.DockManager.IsVisible ? Language.On.ToLower() : Language.Off.ToLower()), IRC.Client.WindowControl.SelectedWindow, false, quiet);
                return;
            }
            // Flag letters that are not listed, such as 'a', are ignored; the token is consumed as
            // long as it starts with '-'.
            if (k < param.Length && !String.IsNullOrEmpty(param[k]) && param[k][0] == '-') {
                for (int c = 0; c < param[k].Length; c++) {
                    switch (param[k][c]) {
                        case 't':
                            treebar = true;
                            break;
                        case 's':
                            savb = true;
                            break;
                        case 'c':
                            chan = true;
                            break;
                        case 'p':
                            pmes = true;
                            break;
                        case 'n':
                            note = true;
                            break;
                        case 'h':
                            high = true;
                            break;
                        case 'o':
                            noti = true;
                            break;
                        case 'u':
                            urlc = true;
                            break;
                        case 'd':
                            dcc = true;
                            break;
                        case 'i':
                            nick = true;
                            break;
                        case 'C':
                            all = true;
                            break;
                    }
                }
                k++;
            }
            // After the flags, on or off says which state the selected panels should end up in.
            bool show = false,//on
                hide = false;//off
            if (k < param.Length && Strings.Compare(param[k], "on", true)) {
                show = true;
            } else if (k < param.Length && Strings.Compare(param[k], "off", true)) {
                hide = true;
            } else if (!all) {
                return;
            }

            // The treebar has no content to clear, so with -C its flag is ignored.
            if (treebar && !all) {
                // ToggleDock flips visibility, so it is called only when the tab's current state
                // differs from the requested one; "on" for a panel that is already visible leaves
                // it alone.
                if ((show && !Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.TreebarMonitor)) || (hide && Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.TreebarMonitor))) {
                    Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.TreebarMonitor);
                }
            }
            if (savb) {
                // With -C, the server and channel monitors have their text views cleared, while
                // the message, highlight and URL monitors have their data grids cleared through
                // the grids' own Clear handlers.
                if (all) { Options.Options.MainForm.DockManager.ServerTextView.Clear(); } else {
                    if ((show && !Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.ServerMonitor)) || (hide && Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.ServerMonitor))) {
                        Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.ServerMonitor);
                    }
                }
            }
            if (chan) {
                if (all) { Options.Options.MainForm.DockManager.ChannelTextView.Clear(); } else {
                    if ((show && !Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.ChannelMonitor)) || (hide && Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.ChannelMonitor))) {
                        Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.ChannelMonitor);
                    }
                }
            }
            if (pmes) {
                if (all) { Options.Options.MainForm.DockManager.PrivateMessageDataGrid.Clear(Options.Options.MainForm.DockManager.PrivateMessageDataGrid, EventArgs.Empty); } else {
                    if ((show && !Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.PrivateMonitor)) || (hide && Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.PrivateMonitor))) {
                        Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.PrivateMonitor);
                    }
                }
            }
            if (note) {
                if (all) { Options.Options.MainForm.DockManager.NoticeMessageDataGrid.Clear(Options.Options.MainForm.DockManager.NoticeMessageDataGrid, EventArgs.Empty); } else {
                    if ((show && !Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NoticeMonitor)) || (hide && Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NoticeMonitor))) {
                        Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.NoticeMonitor);
                    }
                }
            }
            if (high) {
                if (all) { Options.Options.MainForm.DockManager.HighlightDataGrid.Clear(Options.Options.MainForm.DockManager.HighlightDataGrid, EventArgs.Empty); } else {
                    if ((show && !Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.HighlightMonitor)) || (hide && Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.HighlightMonitor))) {
                        Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.HighlightMonitor);
                    }
                }
            }
            // The notify, transfer and nicklist panels cannot be cleared: with -C they return at
            // once, which also skips every panel checked after them, so "-Cou" clears nothing from
            // the URL grid.
            if (noti) {
                if (all)
                    return;
                if ((show && !Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NotifyMonitor)) || (hide && Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NotifyMonitor))) {
                    Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.NotifyMonitor);
                }
            }
            if (urlc) {
                if (all) { Options.Options.MainForm.DockManager.UrlCatcherDataGrid.Clear(Options.Options.MainForm.DockManager.UrlCatcherDataGrid, EventArgs.Empty); } else {
                    if ((show && !Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.UrlMonitor)) || (hide && Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.UrlMonitor))) {
                        Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.UrlMonitor);
                    }
                }
            }
            if (dcc) {
                if (all)
                    return;
                if ((show && !Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.TransferMonitor)) || (hide && Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.TransferMonitor))) {
                    Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.TransferMonitor);
                }
            }
            if (nick) {
                if (all)
                    return;
                if ((show && !Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NicklistMonitor)) || (hide && Options.Options.MainForm.DockManager.TabVisible(Options.Options.MainForm.DockManager.NicklistMonitor))) {
                    Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.NicklistMonitor);
                }
            }
        }

        /// <summary>
        /// Controls the treebar's visibility
        /// </summary>
        /// <param name="param">Array of parameters</param>
        /// <param name="quiet">Suppress messages</param>
        internal static void Treebar(string[] param, bool quiet) {
            // Visibility is judged by the monitor's parent: a monitor with no parent counts as
            // hidden, so "on" toggles it into view.
            if (1 < param.Length && Strings.Compare(param[1], "on", true)) {
                if (Options.Options.MainForm.DockManager.TreebarMonitor.Parent == null || !Options.Options.MainForm.DockManager.TreebarMonitor.Parent.Visible) {
                    Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.TreebarMonitor);
                }
            }
            if (1 < param.Length && Strings.Compare(param[1], "off", true)) {
                // "off" toggles only when the monitor's parent exists and is visible, so repeating
                // the command does not flip it back.
                if (Options.Options.MainForm.DockManager.TreebarMonitor.Parent != null && Options.Options.MainForm.DockManager.TreebarMonitor.Parent.Visible) {
                    Options.Options.MainForm.DockManager.ToggleDock(Options.Options.MainForm.DockManager.TreebarMonitor);
                }
            }
            // The status is reported on every call, including a call with no argument, and it
            // reads the Treebar control's own Visible property.
            Scripting.Scripting.ClientMessage(string.Format(Language.TreebarIs0, Options.Options.MainForm.DockManager.Treebar.Visible ? Language.On.ToLower() : Language.Off.ToLower()), IRC.Client.WindowControl.SelectedWindow, false, quiet);
        }

        /// <summary>
        /// Create a directory
        /// </summary>
        /// <param name="param">Array of parameters</param>
        internal static void CreateDir(string[] param) {
            // Every argument after the command is joined with spaces and all double quotes are
            // removed, so a quoted path that contains spaces arrives as one path before
            // Files.FindPath resolves it.
            var newDir = Files.FindPath(string.Join(" ", param, 1, param.Length - 1).Replace("\"", string.Empty));
            // An existing directory is left as it is and nothing is reported.
            if (Directory.Exists(newDir))
                return;
            // A failure to create the directory is written only to the debug output through
            // Tools.SDebug; the script gets no error.
            try {
                Directory.CreateDirectory(newDir);
            } catch (Exception ex) {
                Tools.SDebug("mkdir: " + ex.Message);
            }
        }

        /// <summary>
        /// Remove a directory
        /// </summary>
        /// <param name="param">Array of parameters</param>
        /// <param name="window">The window for messages</param>
        /// <param name="script">The script which called this function</param>
        /// <param name="line">The line calling this function</param>
        internal static void RemoveDir(string[] param, string window, Script script, int line) {
            // At least one argument is required, whether it is the path or the -b option.
            if (param.Length < 2) {
                Scripting.Scripting.ShowScriptError(script, "/rmdir: " + Language.InsufficientParameters, line);
                return;
            }
            var i = 1;
            var recycle = false;
            // 'b' anywhere in the option token, for example "-b" or "-xb", sends the directory to
            // the recycle bin instead of deleting it.
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-') {
                for (int c = 0; c < param[i].Length; c++) {
                    if (param[i][c] == 'b') {
                        recycle = true;
                    }
                }
                i++;
            }
            // The path is built from the tokens after the options in the same way as in CreateDir:
            // joined with spaces, quotes removed, then resolved through Files.FindPath.
            string rmDir = Files.FindPath(string.Join(" ", param, i, param.Length - i).Replace("\"", string.Empty));
            // A directory that does not exist is ignored without any message.
            if (!Directory.Exists(rmDir))
                return;

            // The recycle path moves the directory with its contents, while the direct path below
            // deletes only an empty directory.
            if (recycle) {
                FileOperation.MoveToRecycleBin(rmDir);
            } else {
                var dirs = Directory.GetDirectories(rmDir);
                var files = Directory.GetFiles(rmDir);
                // Directory.Delete is called without the recursive flag, so it is attempted only
                // when there are no subdirectories and no files.
                if (dirs.Length == 0 && files.Length == 0) {
                    try {
                        Directory.Delete(rmDir);
                        return;
                    } catch (Exception ex) {
                        Tools.SDebug("rmdir: " + ex.Message);
                    }
                }
                // This is reached when the directory is not empty or when the delete threw, and
                // both cases report the same error.
                Scripting.Scripting.ShowScriptError(script, string.Format("/rmdir: " + Language.UnableToRemove0, rmDir), line);
            }
        }

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="param">Array of parameters</param>
        /// <param name="window">The window for messages</param>
        /// <param name="quiet">Suppress messages</param>
        /// <param name="script">The script which called this function</param>
        /// <param name="line">The line calling this function</param>
        internal static void Remove(string[] param, string window, bool quiet, Script script, int line) {
            if (param.Length < 2) {
                Scripting.Scripting.ShowScriptError(script, "/remove: " + Language.InsufficientParameters, line);
                return;
            }
            var i = 1;
            var recycle = false;
            // The same 'b' option as in RemoveDir selects the recycle bin.
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-') {
                for (int c = 0; c < param[i].Length; c++) {
                    if (param[i][c] == 'b') {
                        recycle = true;
                    }
                }
                i++;
            }
            // Quotes are removed and the tokens rejoined, so "/remove "my file.txt"" arrives as my
            // file.txt; an empty result, such as only "-b", is reported as missing parameters.
            var filename = string.Join(" ", param, i, param.Length - i).Replace("\"", string.Empty);
            if (string.IsNullOrEmpty(filename)) {
                Scripting.Scripting.ClientMessage("/remove: " + Language.InsufficientParameters, window, false, quiet);
                return;
            }
            // The path is resolved before the existence check, so the message for a missing file
            // shows the resolved path.
            filename = Files.FindPath(filename);
            if (!File.Exists(filename)) {
                Scripting.Scripting.ClientMessage("/remove: " + string.Format(Language.NoSuchFile0, filename), window, false, quiet);
                return;
            }
            // Any exception from recycling, clearing attributes or deleting is caught and turned
            // into a script error, and the success message is shown only if no exception occurs.
            try {
                if (recycle) {
                    FileOperation.MoveToRecycleBin(filename);
                } else if (File.Exists(filename)) {
                    var fi = new FileInfo(filename);
                    // File.Delete throws on read-only files, so the attribute is reset to Normal
                    // first.
                    if (fi.IsReadOnly) {
                        File.SetAttributes(filename, FileAttributes.Normal);
                    }
                    File.Delete(filename);
                }
                Scripting.Scripting.ClientMessage(string.Format(Language.Removed0, filename), window, false, quiet);
            } catch (Exception) {
                Scripting.Scripting.ShowScriptError(script, "/remove: " + string.Format(Language.UnableToRemove0, filename), line);
            }
        }

        /// <summary>
        /// Like /raw except also supports %variables in the line.
        /// </summary>
        /// <param name="param">Array of paramaters</param>
        /// <param name="quiet">Suppress messages</param>
        /// <param name="server">Server object</param>
        /// <param name="window">The window for messages</param>
        /// <param name="script">The script which called this function</param>
        /// <param name="line">The line calling this function</param>
        internal static void Rawx(string[] param, bool quiet, Core.Server server, string window, Script script, int line) {
            // The last argument must be a %variable name; it is looked up as a whole token, so it
            // has to be separate from the text before it.
            if (param.Length < 2 || !param[param.Length - 1].StartsWith("%", StringComparison.Ordinal)) {
                Scripting.Scripting.ShowScriptError(script, "/rawx: " + Language.InsufficientParameters, line);
                return;
            }
            string val = string.Empty;
            // The calling script's own variables take priority over globals with the same name; a
            // name found in neither gives an empty value.
            if (script != null && script.UserVariables != null && script.UserVariables.ContainsKey(param[param.Length - 1])) {
                val = script.UserVariables[param[param.Length - 1]].Val;
            } else if (Scripting.Scripting.GlobalVariables.ContainsKey(param[param.Length - 1])) {
                val = Scripting.Scripting.GlobalVariables[param[param.Length - 1]].Val;
            }
            // The value replaces the last token, and the line is split on spaces again before it
            // is handed to Raw. For example, {"/rawx","PRIVMSG","#c","%m"} with %m set to "hi
            // there" becomes "/rawx PRIVMSG #c hi there", which is five tokens.
            Raw((string.Join(" ", param, 0, param.Length - 1) + " " + val).Split(' '), quiet, server, window, script, line);
        }
    }
}
