/*
 * Implements several script commands: showing or scripting context menus, binary/text message
 * conversion, server encoding changes, channel LIST requests, web search, delayed commands,
 * launching external programs and media player control. ShowMenu parses flag letters and
 * positional arguments, builds a menu through Menus and Scripting.OnMenu, and then shows it,
 * clicks an item silently, or serialises it to text. ClickMenuItem and BuildTextMenus walk the
 * same item tree in the same depth-first order, so an id printed by the text form selects the same
 * item when passed back for a silent click. The remaining commands mostly validate the window and
 * server, then either send a message through SendMessages.PreSendMsg and SendMsg or act locally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Plugins.ApiV2;
using ZensaLix.Plugins.ApiV2.Enumerators;
using EatData = ZensaLix.Utils.Enums.EatData;

namespace ZensaLix.IRC.Commands
{
    internal static partial class Commands
    {
        /// <summary>
        /// Arguments after the command name are an optional flag group, then an optional window
        /// name, an optional nick, and optional x and y numbers. For example, "-nl #chan bob 3"
        /// builds the nicklist menu for bob and silently clicks item 3 instead of showing anything.
        /// </summary>
        internal static void ShowMenu(string[] param, string window, Server server)
        {
            FormWindow formWindow = WindowControl.FindWindow(window, server);

            // The window name is resolved against this server; if nothing matches, the command
            // does nothing.
            if (formWindow == null) return;

            //Make sure window is the actual name of the window
            window = formWindow.WindowName;

            // One boolean per flag letter; more than one can be set, but the menu-type branches
            // further down test them in the fixed order q, n, m, c, s, u, so the first of those
            // wins.
            bool isquery = false, isnicklist = false, ismenubar = false, ischannel = false;
            bool isstatus = false, iscustom = false, istreebar = false, isitems = false, isweb = false;
            bool issilent = false, isdesktop = false;

            //Check for command args
            int pos = 1;
            // Only the first argument is treated as flags, and only when it starts with '-'. Its
            // characters are read one by one, so "-nl" sets both nicklist and silent; letters with
            // no case, including the leading '-', are ignored.
            if (pos < param.Length && !string.IsNullOrEmpty(param[pos]) && param[pos][0] == '-')
            {
                for (int i = 0; i < param[pos].Length; i++)
                {
                    switch (param[pos][i])
                    {
                        case 'q':
                            isquery = true;
                            break;
                        case 'n':
                            isnicklist = true;
                            break;
                        case 'm':
                            ismenubar = true;
                            break;
                        case 'c':
                            ischannel = true;
                            break;
                        case 's':
                            isstatus = true;
                            break;
                        case 'u':
                            iscustom = true;
                            break;
                        case 'w':
                            istreebar = true;
                            break;
                        case 'a':
                            isitems = true;
                            break;
                        case 'i':
                            isweb = true;
                            break;
                        case 'l':
                            issilent = true;
                            break;
                        case 'b':
                        case 'j':
                        case 'k':
                        case 'o':
                        case 'p':
                        case 'r':
                        case 't':
                        case 'v':
                            // unused flags
                            break;
                        // With -d the x and y arguments are screen coordinates, converted to
                        // window coordinates below.
                        case 'd':
                            isdesktop = true;
                            break;
                    }
                }

                pos++;
            }


            // Defaults: the menu targets the current window, the nick is empty, and -1 marks a
            // coordinate or click id that was not supplied.
            string wname = window;
            string nick = string.Empty;
            int x = -1, y = -1, clickid = -1;

            // -s always targets the status window, so no window-name argument is consumed and the
            // next non-numeric argument becomes the nick.
            if (isstatus)
            {
                wname = "Status Window";
            }
            else if (pos < param.Length && !Num.IsNumeric(param[pos]))
            {
                wname = param[pos];
                pos++;
            }

            if (pos < param.Length && !Num.IsNumeric(param[pos]))
            {
                nick = param[pos];
                pos++;
            }

            // The first number serves as both the x position and, for -l, the id of the item to
            // click.
            if (pos < param.Length && Num.IsNumeric(param[pos]))
            {
                x = Num.ToInt(param[pos], -1);
                clickid = x;
                pos++;
            }

            if (pos < param.Length && Num.IsNumeric(param[pos]))
            {
                y = Num.ToInt(param[pos], -1);
            }

            // get positon
            FormWindow wpos = WindowControl.FindWindow(wname, server);

            // If either coordinate is missing, the menu is anchored at the edit box's left edge,
            // at the height where the edit box starts. A window without an edit box keeps -1.
            if (x == -1 || y == -1)
            {
                if (formWindow.Editbox != null)
                {
                    x = formWindow.Editbox.Location.X;
                    y = formWindow.ClientSize.Height - formWindow.Editbox.Height;
                }
            }
            else if (isdesktop)
            {
                // Screen coordinates from -d are only converted when both x and y were given.
                Point tmppos = formWindow.PointToClient(new Point(x, y));

                x = tmppos.X;
                y = tmppos.Y;
            }

            // menuitems starts as an empty list. If no menu-type flag is set, it stays empty, and
            // the final branch then shows nothing.
            List<KeyValuePair<CoreScript, CoreScript>> menuitems = new List<KeyValuePair<CoreScript, CoreScript>>();
            Dictionary<string, string> menuitemLocals = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CustomContextMenu contextmenu = new CustomContextMenu();

            // -w shows the treebar menu for the named window and skips the scripted menu path
            // entirely.
            if (istreebar) // show Treebar Menu
            {
                if (wpos == null) return;

                Menus.GenerateMenu(wpos.Name, false, "treebar", contextmenu.Items);
                contextmenu.Show(formWindow, new Point(x, y));

                return;
            }

            // -a shows the main menubar's top-level items as a popup. In WinForms, adding an item
            // to another ToolStrip removes it from its previous owner, so the Closing handler puts
            // the items back on the menubar.
            if (isitems) // Copy Menubar Items to Context Menu, fade in original menubar
            {
                var tsItems = new ToolStripItem[Options.Options.MainForm.Menubar.Items.Count];
                Options.Options.MainForm.Menubar.Items.CopyTo(tsItems, 0);

                contextmenu.Closing += (a, b) =>
                {
                    contextmenu.Items.CopyTo(tsItems, 0);

                    // The foreach casts every element to ToolStripMenuItem, so it expects the
                    // menubar to hold only menu items.
                    foreach (ToolStripMenuItem tsItem in tsItems)
                        Options.Options.MainForm.Menubar.Items.Add(tsItem);
                };

                // Don't copy menu image items
                foreach (ToolStripMenuItem tsItem in tsItems)
                    if (tsItem.DisplayStyle != ToolStripItemDisplayStyle.Image)
                        contextmenu.Items.Add(tsItem);

                contextmenu.Show(formWindow, new Point(x, y));
                return;
            }

            // Without a nick, the window name is used, so a channel menu gets the channel name as
            // its parameter.
            if (string.IsNullOrEmpty(nick))
                // No nick was specified, supply default of menu name
                nick = wname;

            // Each branch selects the event type, the menu definition to build and the $menu and
            // $menutype locals available to the menu's script code.
            var onMenuType = OnMenuType.None;

            if (isquery)
            {
                onMenuType = OnMenuType.Private;
                menuitems = Menus.BuildMenu("Query");
                menuitemLocals.Add("$menu", "query");
                menuitemLocals.Add("$menutype", "query");
            }
            else if (isnicklist)
            {
                onMenuType = OnMenuType.Nicklist;
                menuitems = Menus.BuildMenu("Nicklist");
                menuitemLocals.Add("$menu", "nicklist");
                menuitemLocals.Add("$menutype", "nicklist");

                if (string.IsNullOrEmpty(nick))
                    // No nick was specified, supply default of menu name
                    nick = wname;

                // show the menu on the specified window
                wpos = WindowControl.FindWindow(window, server);
            }
            else if (ismenubar)
            {
                onMenuType = OnMenuType.Menubar;
                menuitems = Menus.BuildMenu("Menubar");
                menuitemLocals.Add("$menu", "menubar");
                menuitemLocals.Add("$menutype", "menubar");
            }
            else if (ischannel)
            {
                onMenuType = OnMenuType.Channel;
                menuitems = Menus.BuildMenu("Channel");
                menuitemLocals.Add("$menu", "channel");
                menuitemLocals.Add("$menutype", "channel");
            }
            else if (isstatus)
            {
                onMenuType = OnMenuType.Server;
                menuitems = Menus.BuildMenu("Status");
                menuitemLocals.Add("$menu", "status");
                menuitemLocals.Add("$menutype", "status");
            }
            else if (iscustom)
            {
                // For -u, the name in the nick position must be a custom window; otherwise the
                // command returns without a menu.
                wpos = WindowControl.FindWindow(nick, server);

                if (wpos == null || wpos.WindowType != WindowType.Custom)
                    return;

                onMenuType = OnMenuType.Custom;
                menuitems = Menus.BuildMenu(wpos.WindowName);
                menuitemLocals.Add("$menu", wpos.WindowName);
                menuitemLocals.Add("$menutype", "custom");
            }

            // $menucontext is added for every menu type, so scripts can tell this call apart from
            // other ways menus are opened.
            menuitemLocals.Add("$menucontext", "window");

            // wpos can be null when the named window does not exist, and BuildMenu may return
            // null; either case ends the command.
            if (menuitems == null || wpos == null) return;

            // OnMenu fills contextmenu.Items from the built definitions. A user object is passed
            // only for channel windows whose server knows the nick. The nick string is split on
            // spaces into the parameter list.
            Scripting.Scripting.OnMenu(menuitems,
                wpos.WindowType == WindowType.Channel && (wpos.Server != null && wpos.Server.Users.ContainsKey(nick)) ? wpos.Server.Users[nick] : null,
                Scripting.Scripting.FindChannel(wpos),
                wpos.Server, contextmenu.Items, nick.Split(' '), menuitemLocals, wpos.Name, onMenuType,
                OnMenuContext.Window, false);

            // Silent mode numbers items from 1 in the same order BuildTextMenus uses and clicks
            // the one matching clickid. Without a number, clickid is -1 and nothing is clicked.
            if (issilent) // Click menu item, don't display
            {
                int id = 0;
                ClickMenuItem(contextmenu.Items, ref id, clickid);
            }
            else if (isweb) // Don't display menu, send text to web server
            {
                // Instead of showing the menu, its items are flattened to text and passed to
                // scripts as a signal with an empty parameter set.
                var buildText = new StringBuilder();
                int depth = 0, id = 0;
                BuildTextMenus(contextmenu.Items, ref buildText, depth, ref id);

                var sigParams = new Dictionary<string, UserVariable>();
                Scripting.Scripting.OnSignal("adiirc_to_web_menu", buildText.ToString(), sigParams);
            }
            else if (menuitems.Count > 0)
            {
                // show the menu
                contextmenu.Show(formWindow, new Point(x, y));
            }
        }

        /// <summary>
        /// Walks items depth-first, giving each item, separators included, the next id through the
        /// shared ref counter. For example, A with children A1 and A2, then B, gives A=1, A1=2,
        /// A2=3, B=4.
        /// </summary>
        private static void ClickMenuItem(ToolStripItemCollection toolStripItemCollection, ref int id, int clickid)
        {
            // Loop through this dropdown
            for (int pos = 0; pos < toolStripItemCollection.Count; pos++)
            {
                id++;

                // Once the counter passes clickid, the target has been handled or skipped, so
                // every remaining level stops.
                if (id > clickid) return;

                if (id == clickid)
                {   
                    // A matching id on a separator or other non-menu item is consumed without any
                    // click.
                    if (toolStripItemCollection[pos] is ToolStripMenuItem tsItem)
                        tsItem.PerformClick();

                    return;
                }

                // drill into sub dropdown buttons
                if (toolStripItemCollection[pos] is ToolStripMenuItem tsiDropdrown && tsiDropdrown.DropDownItems != null)
                    ClickMenuItem(tsiDropdrown.DropDownItems, ref id, clickid);
            }
        }

        /// <summary>
        /// Writes one line per item as "dots for depth, text, id, state", using the same id order
        /// as ClickMenuItem. Other item kinds still advance the id but write nothing.
        /// </summary>
        private static void BuildTextMenus(ToolStripItemCollection toolStripItemCollection, ref StringBuilder stringBuilder, int depth, ref int id)
        {
            // Loop through this menu items dropdown
            for (int pos = 0; pos < toolStripItemCollection.Count; pos++)
            {
                id++;

                ToolStripItem tsItem = toolStripItemCollection[pos];

                if (toolStripItemCollection[pos] is ToolStripMenuItem tsiMenu)
                {
                    // State code: 0 is normal, 1 checked, 2 disabled, 3 checked and disabled.
                    int enable = 0;

                    if (tsiMenu.Checked && !tsiMenu.Enabled)
                            enable = 3;
                    else if (tsiMenu.Checked)   enable = 1;
                    else if (!tsiMenu.Enabled)  enable = 2;

                    // Commas in the text are escaped with a backslash because commas separate the
                    // fields. For example, a checked "Copy, paste" one level deep with id 5 gives
                    // ".Copy\, paste,5,1".
                    stringBuilder.Append(Strings.Repeat(".", depth) + tsiMenu.Text.Replace(",", @"\,") + "," + id + "," + enable + Environment.NewLine);

                    // drill into sub dropdown buttons
                    if (tsiMenu.DropDownItems != null)
                        BuildTextMenus(tsiMenu.DropDownItems, ref stringBuilder, depth+1, ref id);
                }
                else if (tsItem is ToolStripSeparator tsiSep)
                {
                    // Separators are written as "-" with state 0 at their depth.
                    stringBuilder.Append(Strings.Repeat(".", depth) + "-," + id + ",0" + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Decodes a string of 0/1 digits into bytes, reads them as UTF-8, and sends the result as
        /// a normal message to the current channel, query or chat window.
        /// </summary>
        internal static void Bin2Txt(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/bin2txt: " + Language.NotConnectedToAServer, line);
                return;
            }

            var formWindow = WindowControl.GetFormWindow(window);
            // Other window types are ignored silently, without an error.
            if (formWindow == null || (formWindow.WindowType != WindowType.Channel && formWindow.WindowType != WindowType.Private && formWindow.WindowType != WindowType.Chat))
                return;

            string message;
            if (param.Length > 1)
            {
                message = string.Join(" ", param, 1, param.Length - 1);
            }
            else
            {
                Scripting.Scripting.ShowScriptError(script, "/bin2txt: " + Language.InsufficientParameters, line);
                return;
            }

            // Spaces are removed first, so the bits may be grouped freely, for example "01001000
            // 01101001".
            byte[] bytes = Strings.GetBytesFromBinaryString(message.Replace(" ", string.Empty));
            string text = System.Text.Encoding.UTF8.GetString(bytes);

            // An empty decode is reported as non-binary input rather than sent.
            if (string.IsNullOrEmpty(text))
            {
                Scripting.Scripting.ShowScriptError(script, "/bin2txt: " + "Input was not binary", line);
                return;
            }

            // PreSendMsg can rewrite the text through its out parameter and returns the eat state
            // that SendMsg honours.
            EatData eat = SendMessages.PreSendMsg(formWindow.Server, formWindow.WindowName, text, "/bin2txt", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);

            SendMessages.SendMsg(text, formWindow.WindowName, (formWindow.Server != null) ? formWindow.Server.Nick : string.Empty,
                formWindow.Server, formWindow.Name, Utils.Enums.MessageType.MsgUser, quiet, false, true, eat);
        }

        /// <summary>
        /// Inverse of Bin2Txt: each UTF-8 byte of the message becomes eight binary digits, joined
        /// with no separators.
        /// </summary>
        internal static void Txt2Bin(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/txt2bin: " + Language.NotConnectedToAServer, line);
                return;
            }

            var formWindow = WindowControl.GetFormWindow(window);
            if (formWindow == null || (formWindow.WindowType != WindowType.Channel && formWindow.WindowType != WindowType.Private && formWindow.WindowType != WindowType.Chat))
                return;

            string message;
            if (param.Length > 1)
            {
                message = string.Join(" ", param, 1, param.Length - 1);
            }
            else
            {
                Scripting.Scripting.ShowScriptError(script, "/txt2bin: " + Language.InsufficientParameters, line);
                return;
            }

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(message);
            var text = new StringBuilder();

            // Convert.ToString(b, 2) drops leading zeros, so each byte is padded to 8 digits. For
            // example, "A" is byte 65, which gives "1000001" and is padded to "01000001".
            for (int i = 0; i < bytes.Length; i++)
                text.Append(Convert.ToString(bytes[i], 2).PadLeft(8, '0'));

            message = text.ToString();
            EatData eat = SendMessages.PreSendMsg(formWindow.Server, formWindow.WindowName, message, "/txt2bin", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out message);

            SendMessages.SendMsg(message, formWindow.WindowName, (formWindow.Server != null) ? formWindow.Server.Nick : string.Empty,
                formWindow.Server, formWindow.Name, Utils.Enums.MessageType.MsgUser, quiet, false, true, eat);
        }

        /// <summary>
        /// With no argument, it reports the server's current encoding. "-1" selects the system
        /// default encoding; any other value is read as a code page number, with the current code
        /// page passed as the fallback.
        /// </summary>
        internal static void Encoding(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            if (server == null)
                return;

            string newEncoding = param.Length > 1 ? param[1] : string.Empty;

            if (string.IsNullOrEmpty(newEncoding))
            {
                Scripting.Scripting.ClientMessage(string.Format(Language.CurrentEncoding0, server.Encoding.EncodingName), window, false, quiet);
            }
            else
            {
                var oldEncoding = server.Encoding;
                if (Strings.Compare(newEncoding, "-1", false))
                {
                    server.Encoding = System.Text.Encoding.Default;
                }
                else
                {
                    int codePage = Num.ToInt(newEncoding, oldEncoding.CodePage);
                    try
                    {
                        // GetEncoding throws for unknown or unsupported code pages, and that is
                        // reported as an unknown encoding, leaving the old one in place.
                        server.Encoding = System.Text.Encoding.GetEncoding(codePage);
                    }
                    catch (Exception)
                    {
                        Scripting.Scripting.ShowScriptError(script, "/encoding: " + Language.UnknownEncoding, line);
                        return;
                    }
                }

                // The change is announced and saved to the server entry only when the encoding
                // actually changed.
                if (!oldEncoding.Equals(server.Encoding))
                {
                    Scripting.Scripting.ClientMessage(string.Format(Language.EncodingChangedFrom0To1, oldEncoding.EncodingName, server.Encoding.EncodingName), window, false, quiet);
                    Servers.SaveQuickServer(window, false, quiet, UpdateServerItem.Encoding);
                }
            }
        }

        /// <summary>
        /// Sends a LIST request and, if the channel list window is enabled, creates or updates that
        /// window with the same filters. A leading "-n" keeps it minimised and unfocused.
        /// </summary>
        internal static void List(string[] param, Server server, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/list: " + Language.NotConnectedToAServer, line);
                return;
            }

            var silent = false;
            int pos = 1;
            if (pos < param.Length && Strings.Compare(param[pos], "-n",false))
            {
                silent = true;
                pos++;
            }

            if (QuickConnect.ShowChannelList)
            {
                // One channel list window is kept per server name, created on first use.
                if (!Options.Options.MainForm.ChannelList.ContainsKey(server.Name))
                    Options.Options.MainForm.ChannelList.Add(server.Name, new ChannelListForm(server, 1));

                if (!silent && Options.Options.MainForm.ChannelList[server.Name].WindowState == FormWindowState.Minimized)
                {
                    Options.Options.MainForm.ChannelList[server.Name].WindowState = FormWindowState.Normal;
                }
                else if (silent && Options.Options.MainForm.ChannelList[server.Name].WindowState != FormWindowState.Minimized)
                {
                    Options.Options.MainForm.ChannelList[server.Name].WindowState = FormWindowState.Minimized;
                }

                if(!silent)
                    Options.Options.MainForm.ChannelList[server.Name].Focus();
            }

            // The defaults give "LIST <10001" when no filter is given.
            int minusers = 0;
            int maxusers = 10000;
            string pattern = string.Empty;

            string channel = string.Empty;

            for (int i = pos; i < param.Length; i++)
            {
                // -min and -max are only taken when followed by an integer. Otherwise the word
                // falls through to the channel or pattern cases.
                if (Strings.Compare(param[i], "-min", true) && i + 1 < param.Length && Num.IsIntNumeric(param[i + 1]))
                {
                    i++;
                    //Min is actually greater than in LIST
                    minusers = Num.ToInt(param[i], 0) - 1;
                    if (Options.Options.MainForm.ChannelList.ContainsKey(server.Name))
                        Options.Options.MainForm.ChannelList[server.Name].SetMin(minusers);
                }
                else if (Strings.Compare(param[i], "-max", true) && i + 1 < param.Length && Num.IsIntNumeric(param[i + 1]))
                {
                    i++;
                    //Max is actually less than in LIST
                    maxusers = Num.ToInt(param[i], 0) + 1;
                    if (Options.Options.MainForm.ChannelList.ContainsKey(server.Name))
                        Options.Options.MainForm.ChannelList[server.Name].SetMax(maxusers);

                }
                else if (Tools.IsChan(server.ChannelPrefix, param[i]) && string.IsNullOrEmpty(channel))
                {
                    channel = param[i];
                    if (Options.Options.MainForm.ChannelList.ContainsKey(server.Name))
                        Options.Options.MainForm.ChannelList[server.Name].SetFilterText(channel);
                }
                else if(string.IsNullOrEmpty(pattern))
                {
                    // Only the first other word becomes the pattern, with user asterisks stripped
                    // and the word wrapped in wildcards: "foo" becomes "*foo*".
                    pattern = "*" + param[i].Replace("*", string.Empty) + "*";
                    if (Options.Options.MainForm.ChannelList.ContainsKey(server.Name))
                        Options.Options.MainForm.ChannelList[server.Name].SetFilterText(param[i].Replace("*", string.Empty));
                }
            }

            if (!string.IsNullOrEmpty(channel))
            {
                server.SendRaw("LIST " + channel, false, true);
            }
            else
            {
                string listcmd = string.Empty;
                // The ">" part is sent only when the adjusted minimum is above zero, so "-min 1"
                // gives 0 and adds no lower bound.
                if (minusers > 0) listcmd += ">" + minusers.ToString() + ",";
                // A negative max is raised to 1 before it is sent.
                if (maxusers < 0) maxusers = 1;
                listcmd += "<" + maxusers.ToString();
                if (!string.IsNullOrEmpty(pattern)) listcmd += "," + pattern;

                server.SendRaw("LIST " + listcmd, false, true);
            }
        }

        /// <summary>
        /// Runs a web search for the remaining words. -n picks the result number, -d asks for a
        /// definition, -s sets the HTTPS-ignoring option, -t names the target window and -p
        /// switches to the public form.
        /// </summary>
        internal static void Google(string[] param, string window, bool quiet, Script script, int line)
        {
            FormWindow formWindow = WindowControl.GetFormWindow(window);
            if (formWindow == null) return;
            if (param.Length <= 1)
            {
                Scripting.Scripting.ShowScriptError(script, param[0].ToLower() + ": " + Language.InsufficientParameters, line);
                return;
            }

            string tmpWindow = formWindow.WindowName;
            int choice = 1;
            string googlesearch = string.Empty;
            bool definition = false;
            bool ignoreHttps = false;

            for (int i = 1; i < param.Length; i++)
            {
                if (param[i].StartsWith("-n", StringComparison.OrdinalIgnoreCase))
                {
                    // "-n3" or "-n12" carries the number in the same word. Digits are scanned from
                    // index 2, so "-n12" gives 12. Otherwise, a following integer word like "-n 3"
                    // is used.
                    if (param[i].Length > 2 && Char.IsDigit(param[i][2]))
                    {
                        int digitPos = 3;
                        while (digitPos < param[i].Length && Char.IsDigit(param[i][digitPos])) digitPos++;
                        choice = Num.ToInt(param[i].Substring(2, digitPos - 2), -1);
                    }
                    else
                    {
                        if (i + 1 < param.Length && Num.IsIntNumeric(param[i + 1]))
                        {
                            i++;
                            choice = Num.ToInt(param[i], -1);
                        }
                    }
                }
                else if (Strings.Compare(param[i], "-d", true))
                {
                    definition = true;
                }
                else if (Strings.Compare(param[i], "-s", true))
                {
                    ignoreHttps = true;
                }
                else if (Strings.Compare(param[i], "-t", true))
                {
                    if (i + 1 < param.Length)
                    {
                        i++;
                        tmpWindow = param[i];
                    }
                }
                else if (Strings.Compare(param[i], "-p", true))
                {
                    // -p rewrites param[0], and the code below then checks for a server connection
                    // because the public form needs one.
                    param[0] = "/pgoogle";
                }
                else
                {
                    googlesearch += param[i] + " ";
                }
            }

            if (Strings.Compare(param[0], "/pgoogle", true))
            {
                if (formWindow.Server == null || !formWindow.Server.IsConnected)
                {
                    Scripting.Scripting.ShowScriptError(script, "/google: " + Language.NotConnectedToAServer, line);
                    return;
                }
            }

            // Any command name other than "/google" is passed as true, covering both /pgoogle and
            // a -p rewrite.
            GoogleSearch(formWindow, tmpWindow, googlesearch.Trim(), !Strings.Compare(param[0], "/google", true), choice, quiet, definition, ignoreHttps);
        }

        /// <summary>
        /// Usage is "/sleep seconds /command ...". The command text must start with "/" and runs
        /// once after the delay on a WinForms timer, so it executes on the UI thread.
        /// </summary>
        internal static void Sleep(string[] param, string window, Script script, int line)
        {
            if (param.Length < 3)
            {
                Scripting.Scripting.ShowScriptError(script, "/sleep: " + Language.InsufficientParameters, line);
                return;
            }

            if (!Num.IsNumeric(param[1]) || !param[2].StartsWith("/", StringComparison.Ordinal))
            {
                Scripting.Scripting.ShowScriptError(script, "/sleep: " + Language.InvalidParameters, line);
                return;
            }

            int delay = Num.ToInt(param[1], 0);

            // A delay of zero or less does nothing and reports no error.
            if (delay > 0)
            {
                string message = string.Join(" ", param, 2, param.Length - 2);

                Timer sleepCommands = new Timer();
                sleepCommands.Interval = delay * 1000;
                // The handler stops and disposes the timer after the first tick, so the command
                // fires only once.
                sleepCommands.Tick += (sender, e) =>
                {
                    Scripting.Scripting.ExecuteAlias(message, window, null, 0, false, false, false);
                    sleepCommands.Stop();
                    sleepCommands.Dispose();
                };
                sleepCommands.Start();
            }
        }

        /// <summary>
        /// Sends a fixed self-description as an action (emote) to the current channel or query.
        /// </summary>
        internal static void Advertise(Server server, string window, bool quiet, Script script, int line)
        {
            var formWindow = WindowControl.GetFormWindow(window);

            if (formWindow == null || (formWindow.WindowType != WindowType.Channel && formWindow.WindowType != WindowType.Private))
            {
                Scripting.Scripting.ShowScriptError(script, "/advertise: " + Language.YouAreNotOnAChannel, line);
                return;
            }

            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/advertise: " + Language.NotConnectedToAServer, line);
                return;
            }

            string message = "is using ZensaLix v" + Constants.FullVersion + ". Download latest at https://www.chatclient.example";

            EatData eat = SendMessages.PreSendMsg(formWindow.Server, formWindow.WindowName, message, "/advertise", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out message);
            SendMessages.SendMsg(message, formWindow.WindowName, (formWindow.Server != null) ? formWindow.Server.Nick : string.Empty,
                formWindow.Server, formWindow.Name, Utils.Enums.MessageType.MsgEmote, quiet, false, true, eat);
        }

        /// <summary>
        /// Sends the server's measured lag, rounded to whole milliseconds, as a message. It is also
        /// allowed while still connecting, not only once connected.
        /// </summary>
        internal static void Lag(Server server, string window, bool quiet, Script script, int line)
        {
            var formWindow = WindowControl.GetFormWindow(window);
            if (formWindow == null)
                return;

            if (formWindow.WindowType != WindowType.Channel && formWindow.WindowType != WindowType.Private
                && formWindow.WindowType != WindowType.Chat && formWindow.WindowType != WindowType.Custom)
                return;

            if (server == null || (!server.IsConnected && !server.IsConnecting))
            {
                Scripting.Scripting.ShowScriptError(script, "/lag: " + Language.NotConnectedToAServer, line);
                return;
            }


            string message = Options.Options.BoldiFyText(Language.Lag) + ": " + Convert.ToInt32(server.Lag.TotalMilliseconds).ToString() + " ms";

            EatData eat = SendMessages.PreSendMsg(formWindow.Server, formWindow.WindowName, message, "/lag", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out message);
            SendMessages.SendMsg(message, formWindow.WindowName, (formWindow.Server != null) ? formWindow.Server.Nick : string.Empty,
                formWindow.Server, formWindow.Name, Utils.Enums.MessageType.MsgUser, quiet, false, true, eat);
        }

        /// <summary>
        /// Starts an external program. Flags are h (hidden), n (minimised), p (start in the
        /// program's folder), a (run with the "runas" verb) and u (start unelevated when running as
        /// administrator).
        /// </summary>
        internal static void Run(string[] param, Script script, int line)
        {
            int pos = 1;
            bool minimized = false;
            bool folder = false;
            bool hidden = false;
            bool silence = false;
            bool unelevated = false;

            if (param.Length > pos && !string.IsNullOrEmpty(param[pos]) && param[pos][0] == '-')
            {
                for (int i = 0; i < param[pos].Length; i++)
                {
                    switch (param[pos][i])
                    {
                        case 'h':
                            hidden = true;
                            break;
                        case 'n':
                            minimized = true;
                            break;
                        case 'p':
                            folder = true;
                            break;
                        case 'a':
                            silence = true;
                            break;
                        case 'u':
                            unelevated = true;
                            break;
                    }
                }

                pos++;
            }

            if (pos >= param.Length)
            {
                Scripting.Scripting.ShowScriptError(script, "/run: " + Language.InsufficientParameters, line);
                return;
            }

            // The rest of the line is split with quoted groups kept together, then split again
            // into the program and its arguments.
            var p = Strings.SplitQuotes(string.Join(" ", param, pos, param.Length - pos), true);

            if (p.Count < 1)
            {
                Scripting.Scripting.ShowScriptError(script, "/run: " + Language.InsufficientParameters, line);
                return;
            }


            // Split the user input into the runner and the args
            string args = string.Empty;
            string runner = string.Empty;

            // Loop through and try find the runner and args from the input params, also try handle paths with a whole heap of args
            pos = 0;
            if (p.Count > 0)
            {
                // A quoted first token is taken as the full program path and everything after it
                // as the arguments.
                if (p[pos].StartsWith("\"", StringComparison.Ordinal) && p[pos].EndsWith("\"", StringComparison.Ordinal))
                {
                    // looks like the quotes were grouped leave as is
                    runner = Strings.NoQt(p[pos]);
                    args = string.Join(" ", p.ToArray(), 1, p.Count - 1);
                }
                else
                {
                    // Nothing was grouped together, run through and try to find the first grouping
                    bool found = false;
                    StringBuilder fullPath = new StringBuilder();
                    for (int i = 0; i < p.Count; i++)
                    {
                        // This test always reads the first token, which is unquoted on this
                        // branch.
                        if (p[pos].StartsWith("\"", StringComparison.Ordinal) && p[pos].EndsWith("\"", StringComparison.Ordinal))
                        {
                            runner = string.Join(" ", p.ToArray(), 0, pos);
                            args = string.Join(" ", p.ToArray(), pos, p.Count - pos);
                            break;
                        }

                        // Without quotes, the first i tokens are joined and looked up with
                        // FindExecutable. The first prefix that yields a path becomes the program
                        // and the rest the arguments, so a path containing spaces can be found.
                        string check = string.Join(" ", p.ToArray(), 0, i);
                        fullPath.Length = 0;

                        // Check if the file exists
                        NativeMethods.FindExecutable(check, Program.ConfDir, fullPath);
                        if (fullPath.Length > 0)
                        {
                            found = true;
                            runner = check;
                            args = string.Join(" ", p.ToArray(), i, p.Count - i);
                            break;
                        }
                    }

                    // Failed to find a file, assume first group is it
                    if (!found)
                        runner = string.Join(" ", p.ToArray(), 0, p.Count);
                }
            }

            try
            {
                ProcessStartInfo proc = new ProcessStartInfo(runner, args);

                if (hidden)
                    proc.WindowStyle = ProcessWindowStyle.Hidden;

                // Set after the hidden style, so -n wins when both h and n are given.
                if (minimized)
                    proc.WindowStyle = ProcessWindowStyle.Minimized;

                if (silence)
                    proc.Verb = "runas";

                // Attempt to set the CWD to a sensible place, first the AdiIRC directory
                proc.WorkingDirectory = Program.ConfDir;

                // And then try to get the passed params directory
                if (folder)
                {
                    // -p uses the program's own directory as the working directory when the path
                    // has one, and keeps the configuration directory otherwise.
                    string cwd = Path.GetDirectoryName(runner);
                    if (!string.IsNullOrEmpty(cwd))
                        proc.WorkingDirectory = cwd;
                }

                // Launch as process in users context
                if (unelevated && Tools.IsAdmin())
                    Unelevated.ExecuteProcessUnElevated(proc.FileName, proc.Arguments, proc.WorkingDirectory);
                else
                    // Launch as AdiIRC permission context
                    Process.Start(proc);
            }
            catch (Exception ex)
            {
                // Any failure from either launch path is logged with its message and reported to
                // the script as a file that could not be opened.
                Tools.SDebug(string.Format("/run: {0}", ex.Message));
                Scripting.Scripting.ShowScriptError(script, "/run: unable to open file '" + runner + "'", line);
            }
        }

        /// <summary>
        /// Plays the first match for the given words in the now-playing list, and reports no
        /// matches otherwise.
        /// </summary>
        internal static void Wselect(string[] param, Script script, int line)
        {
            if (!Options.Options.MainForm.NowPlaying.PlayFirstHit(String.Join(" ", param, 1, param.Length - 1)))
            {
                Scripting.Scripting.ShowScriptError(script, "/wselect: " + Language.NoMatchesFound, line);
            }
        }

        internal static void Wjump(string[] param, Script script, int line)
        {
            if (param.Length < 2)
            {
                Scripting.Scripting.ShowScriptError(script, "/wjump: " + Language.InsufficientParameters, line);
                return;
            }

            // Negative or non-numeric positions are rejected, assuming Num.ToInt returns -1 when
            // it cannot parse. Zero and above are passed to JumpTo.
            int jump = Num.ToInt(param[1], -1);
            if (jump <= -1)
            {
                Scripting.Scripting.ShowScriptError(script, "/wjump: " + string.Format(Language.NotAValidPosition0, param[1]), line);
                return;
            }

            Options.Options.MainForm.NowPlaying.JumpTo(jump);
        }
    }
}
