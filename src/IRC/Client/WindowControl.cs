using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;

namespace ZensaLix.IRC.Client
{
    /// <summary>
    /// The registry of the open windows. Each FormWindow is known by its Name: "\u0001id" for a
    /// server window, "#chan¦server" for a channel, "\u0002nick¦server" for a query, "=nick¦server"
    /// for a DCC chat and "@name" for a custom window, where server is the server window's name.
    /// Names are compared ignoring case. It also keeps the selected window and brings the
    /// switchbar, treebar, statusbar and toolbar in line with it.
    /// </summary>
    internal static class WindowControl
    {
        /// <summary>
        /// Joins a window name and its server's name, as in "#chan¦\u00011".
        /// </summary>
        internal const char Seperator = '¦';

        /// <summary>
        /// Every new window takes the next number; the counter is raised before it is read.
        /// </summary>
        internal static int WindowId;

        /// <summary>
        /// Every new server window takes the next number as its connection id.
        /// </summary>
        internal static int ConnectionId;

        /// <summary>
        /// The open windows in the order they were opened.
        /// </summary>
        internal static readonly List<FormWindow> Windows = new List<FormWindow>();

        private static string selectedWindow = string.Empty;

        #region Lookup

        /// <summary>
        /// The window with this name, or null.
        /// </summary>
        internal static FormWindow GetFormWindow(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            for (int i = 0; i < Windows.Count; i++)
            {
                if (string.Equals(Windows[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return Windows[i];
            }
            return null;
        }

        internal static bool CheckWindow(string name)
        {
            return GetFormWindow(name) != null;
        }

        internal static bool ContainsWindow(string name)
        {
            return GetFormWindow(name) != null;
        }

        /// <summary>
        /// Finds a window the way commands name it: its full name, "@name", a channel or query on
        /// this server, "=nick" for a DCC chat, or "Status Window" (the name $active gives a
        /// status window) for the server's own window. Returns null when none matches.
        /// </summary>
        internal static FormWindow FindWindow(string target, Server server)
        {
            if (string.IsNullOrEmpty(target))
                return null;
            if (server != null && Strings.Compare(target, "Status Window", true))
                return GetFormWindow(server.Name);
            FormWindow formWindow = GetFormWindow(target);
            if (formWindow != null || server == null)
                return formWindow;
            return GetFormWindow(target + Seperator + server.Name) ?? GetFormWindow("\u0002" + target + Seperator + server.Name);
        }

        internal static FormWindow FindFormWindowById(int id)
        {
            foreach (FormWindow formWindow in Windows)
            {
                if (formWindow.WindowId == id)
                    return formWindow;
            }
            return null;
        }

        /// <summary>
        /// The name of the window with this id, or an empty string.
        /// </summary>
        internal static string FindWindowById(int id)
        {
            FormWindow formWindow = FindFormWindowById(id);
            return formWindow != null ? formWindow.Name : string.Empty;
        }

        /// <summary>
        /// The server window of the window's server, or null.
        /// </summary>
        internal static FormWindow FindServerWindow(string window)
        {
            FormWindow formWindow = GetFormWindow(window);
            if (formWindow == null || formWindow.Server == null)
                return null;
            return GetFormWindow(formWindow.Server.Name);
        }

        /// <summary>
        /// The name of the server window a link should use: the one of the window's server, else
        /// the first server window, else an empty string.
        /// </summary>
        internal static string FindTargetServerWindow(string window)
        {
            FormWindow serverWindow = FindServerWindow(window);
            if (serverWindow != null)
                return serverWindow.Name;
            foreach (FormWindow formWindow in Windows)
            {
                if (formWindow.WindowType == WindowType.Server)
                    return formWindow.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// The window client text for this name goes to, or an empty string when it is not open.
        /// </summary>
        internal static string FindTargetWindow(string window)
        {
            FormWindow formWindow = GetFormWindow(window);
            return formWindow != null ? formWindow.Name : string.Empty;
        }

        /// <summary>
        /// The channel a channel window shows, or null.
        /// </summary>
        internal static Channel GetChannel(string window)
        {
            return GetChannel(GetFormWindow(window));
        }

        internal static Channel GetChannel(FormWindow formWindow)
        {
            if (formWindow == null || formWindow.Server == null || formWindow.WindowType != WindowType.Channel)
                return null;
            return formWindow.Server.Channels.ContainsKey(formWindow.WindowName) ? formWindow.Server.Channels[formWindow.WindowName] : null;
        }

        /// <summary>
        /// The other side of a query or DCC chat window, or null.
        /// </summary>
        internal static User GetUser(FormWindow formWindow)
        {
            if (formWindow == null || formWindow.Server == null)
                return null;
            string nick;
            if (formWindow.WindowType == WindowType.Private)
                nick = formWindow.WindowName;
            else if (formWindow.WindowType == WindowType.Chat)
                nick = formWindow.WindowName.TrimStart('=');
            else
                return null;
            return formWindow.Server.Users.ContainsKey(nick) ? formWindow.Server.Users[nick] : null;
        }

        internal static NicklistBox GetListBox(string window)
        {
            FormWindow formWindow = GetFormWindow(window);
            return formWindow != null ? formWindow.Nicklist : null;
        }

        internal static TopicBox GetTopicTextBox(string window)
        {
            FormWindow formWindow = GetFormWindow(window);
            return formWindow != null ? formWindow.TopicBox : null;
        }

        /// <summary>
        /// Position of the window's button among the shown switchbar buttons, or -1 when it has
        /// none.
        /// </summary>
        internal static int GetSwitchbarIndex(string window)
        {
            int index = 0;
            foreach (ToolStripItem item in Options.Options.MainForm.Switchbar.Items)
            {
                if (!(item is SwitchbarButton) || !item.Available)
                    continue;
                if (string.Equals(item.Name, window, StringComparison.OrdinalIgnoreCase))
                    return index;
                index++;
            }
            return -1;
        }

        #endregion

        #region Creating and removing windows

        /// <summary>
        /// Opens a window unless it is open already. For a server window, name is the connection
        /// id; the window becomes "\u0001" + name and its server is created in IrcCore. Other
        /// windows become name + "¦" + server. A state queued in Options.WindowState and the
        /// window's saved settings are applied before it is shown. focus selects the new window.
        /// host is what a new server window shows until its network is known. connect tells that
        /// the caller connects the new server at once; the connection itself is the caller's.
        /// </summary>
        internal static void AddWindow(string name, string server, string windowText, bool focus, WindowType windowType, string host, bool connect = false)
        {
            string windowName = windowType == WindowType.Server ? "\u0001" + name : name + Seperator + server;
            FormWindow formWindow = GetFormWindow(windowName);
            if (formWindow != null)
            {
                if (focus)
                    SetSelectedWindow(formWindow.Name);
                return;
            }

            var ircCore = Options.Options.MainForm.IrcCore;
            if (windowType == WindowType.Server)
                ircCore.Add(windowName);
            Server ircServer = ircCore.GetServer(windowType == WindowType.Server ? windowName : server);

            // A query window is "\u0002nick" in its name and "nick" on screen. A server window
            // shows its host until the network is known.
            string displayName = windowType == WindowType.Private ? name.TrimStart('\u0002') : name;
            if (windowType == WindowType.Server && !string.IsNullOrEmpty(host))
                displayName = host;

            formWindow = new FormWindow(windowName, windowType, displayName, ircServer);
            if (!string.IsNullOrEmpty(windowText))
                formWindow.CustomWindowText = windowText;

            string previous = SelectedWindow;
            RegisterWindow(formWindow);

            // Saved settings use "network|" for a server window and "network|name" otherwise.
            string key = windowType == WindowType.Server
                ? (ircServer != null ? ircServer.Network : string.Empty) + "|"
                : (ircServer != null ? ircServer.Network : string.Empty) + "|" + displayName;
            LoadWindow(key.ToLower(), formWindow);

            // A queued state is keyed by the server window's name, or by the bare channel or
            // nick, and is used once.
            string stateKey = windowType == WindowType.Server ? windowName : displayName;
            if (Options.Options.WindowState.ContainsKey(stateKey))
            {
                formWindow.WindowState = Options.Options.WindowState[stateKey];
                Options.Options.WindowState.Remove(stateKey);
            }

            formWindow.Show();
            WindowOptions.DoAutoArrange(formWindow);

            switch (windowType)
            {
                case WindowType.Server:
                    RefreshServerWindowTitle(formWindow);
                    break;
                case WindowType.Channel:
                    RefreshChannelWindowTitle(formWindow);
                    break;
                case WindowType.Private:
                case WindowType.Chat:
                    RefreshPrivWindowTitle(formWindow);
                    break;
            }

            // Showing an MDI child activates it, so without focus the previous window is made
            // the active one again.
            FormWindow previousWindow = GetFormWindow(previous);
            if (!focus && previousWindow != null && previousWindow != formWindow)
                formWindow = previousWindow;
            if (formWindow.IsMdiChild)
                formWindow.Activate();
            SetSelectedGlobally(formWindow.Name);
        }

        /// <summary>
        /// Gives the window its id and MDI parent, adds it to the list, the bars and the plugins'
        /// view.
        /// </summary>
        private static void RegisterWindow(FormWindow formWindow)
        {
            WindowId++;
            formWindow.WindowId = WindowId;
            Windows.Add(formWindow);
            formWindow.MdiParent = Options.Options.MainForm;
            PluginControl.PluginHostv2.SendWindowOpen(formWindow.WindowWrapperv2);
            AddDock(formWindow, true, true);
        }

        /// <summary>
        /// Opens, or finds, the DCC chat window "=nick" on the server of the given window or server
        /// name. Returns null when there is no such server.
        /// </summary>
        internal static FormWindow OpenUserTab(string window, string nick, bool focus)
        {
            FormWindow formWindow = GetFormWindow(window);
            Server server = formWindow != null && formWindow.Server != null
                ? formWindow.Server
                : Options.Options.MainForm.IrcCore.GetServer(window);
            if (server == null || string.IsNullOrEmpty(nick))
                return null;
            AddWindow("=" + nick, server.Name, string.Empty, focus, WindowType.Chat, string.Empty);
            return GetFormWindow("=" + nick + Seperator + server.Name);
        }

        /// <summary>
        /// Closes the window without asking. Closing takes it out of the list and the bars.
        /// </summary>
        internal static void RemoveWindow(string name)
        {
            FormWindow formWindow = GetFormWindow(name);
            if (formWindow == null)
                return;
            formWindow.DisableWarning = true;
            formWindow.Close();
        }

        /// <summary>
        /// Gives the window a new name, keeping its switchbar button, treebar node and selection.
        /// </summary>
        internal static void Rename(string oldName, string newName)
        {
            FormWindow formWindow = GetFormWindow(oldName);
            if (formWindow == null || string.IsNullOrEmpty(newName))
                return;
            var treebarNode = Options.Options.MainForm.DockManager.Treebar.FindNode(formWindow.Name, formWindow.Server);
            ToolStripItem button = Options.Options.MainForm.Switchbar.Items[formWindow.Name];
            formWindow.Name = newName;
            if (treebarNode != null)
                treebarNode.Name = newName;
            if (button != null)
                button.Name = newName;
            if (string.Equals(selectedWindow, oldName, StringComparison.OrdinalIgnoreCase))
                selectedWindow = newName;
            int highlighted = Options.Options.HighlightedWindows.IndexOf(oldName);
            if (highlighted > -1)
                Options.Options.HighlightedWindows[highlighted] = newName;
        }

        /// <summary>
        /// Shows a new display name on the window, its switchbar button and treebar node, and
        /// sorts both again.
        /// </summary>
        internal static void SetWindowTabText(string name, string text)
        {
            FormWindow formWindow = GetFormWindow(name);
            if (formWindow == null || string.IsNullOrEmpty(text))
                return;
            formWindow.WindowName = text;
            Options.Options.MainForm.Switchbar.Remove(formWindow);
            Options.Options.MainForm.Switchbar.Add(formWindow);
            Options.Options.MainForm.DockManager.Treebar.ResortNode(formWindow);
            SetBarText(formWindow, string.Empty);
            Options.Options.MainForm.Switchbar.ChangeFocus(SelectedWindow);
        }

        #endregion

        #region Switchbar and treebar

        /// <summary>
        /// Adds the window's treebar node and switchbar button. A server window keeps its node while
        /// it is re-docked, since the node holds its children.
        /// </summary>
        internal static void AddDock(FormWindow formWindow, bool treebar, bool switchbar)
        {
            if (formWindow == null)
                return;
            if (switchbar)
                Options.Options.MainForm.Switchbar.Add(formWindow);
            if (treebar)
                Options.Options.MainForm.DockManager.Treebar.Add(formWindow, false);
            SetWindowForeColor(formWindow);
        }

        internal static void RemoveDock(FormWindow formWindow, bool treebar)
        {
            if (formWindow == null)
                return;
            Options.Options.MainForm.Switchbar.Remove(formWindow);
            if (treebar)
                Options.Options.MainForm.DockManager.Treebar.RemoveNode(formWindow, true);
        }

        /// <summary>
        /// The switchbar and treebar text of the window. A server window shows its nick after the
        /// network when the bar is set to; an empty nick takes the server's current one.
        /// </summary>
        internal static void SetBarText(FormWindow formWindow, string nick)
        {
            if (formWindow == null)
                return;
            if (string.IsNullOrEmpty(nick) && formWindow.Server != null)
                nick = formWindow.Server.Nick;
            bool isServer = formWindow.WindowType == WindowType.Server && formWindow.Server != null;

            ToolStripItem button = Options.Options.MainForm.Switchbar.Items[formWindow.Name];
            if (button != null)
            {
                string text = formWindow.HidePrefix && formWindow.WindowName.Length > 0 ? formWindow.WindowName.Substring(1) : formWindow.WindowName;
                if (isServer)
                {
                    if (GUI.Controls.Switchbar.Network && !string.IsNullOrEmpty(formWindow.Server.Network))
                        text = formWindow.Server.Network;
                    if (GUI.Controls.Switchbar.Nick && !string.IsNullOrEmpty(nick))
                        text += " (" + nick + ")";
                }
                button.Text = text.Replace("&", "&&");
            }

            var treebar = Options.Options.MainForm.DockManager.Treebar;
            var treebarNode = treebar.FindNode(formWindow.Name, formWindow.Server);
            if (treebarNode != null)
            {
                string suffix = isServer && GUI.Controls.Treebar.Nick && !string.IsNullOrEmpty(nick) ? " (" + nick + ")" : string.Empty;
                treebar.ChangeText(formWindow, formWindow.GetWindowText(treebarNode.Collapsed, suffix));
            }
        }

        /// <summary>
        /// Colours the window's switchbar button and treebar node after its activity. A parted
        /// channel without activity is shown as inactive.
        /// </summary>
        internal static void SetWindowForeColor(FormWindow formWindow)
        {
            if (formWindow == null || Options.Options.MainForm == null)
                return;
            ToolStripItem button = Options.Options.MainForm.Switchbar.Items[formWindow.Name];
            if (button != null)
            {
                switch (formWindow.WindowColor)
                {
                    case WindowColorEnum.System:
                        button.ForeColor = ColorOptions.GetColor(26);
                        break;
                    case WindowColorEnum.Message:
                        button.ForeColor = ColorOptions.GetColor(24);
                        break;
                    case WindowColorEnum.Highlight:
                        button.ForeColor = ColorOptions.GetColor(25);
                        break;
                    default:
                        button.ForeColor = formWindow.WindowType == WindowType.Channel && !formWindow.IsEnabled
                            ? ColorOptions.GetColor(36)
                            : ColorOptions.GetColor(23);
                        break;
                }
            }

            Options.Options.MainForm.DockManager.Treebar.SetColor(GetTreebarColor(formWindow), formWindow);
            if (formWindow.WindowType != WindowType.Server && formWindow.Server != null && GUI.Controls.Treebar.UseServerColor)
                UpdateServerCount(GetFormWindow(formWindow.Server.Name));
        }

        /// <summary>
        /// The treebar colour of the window: its activity colour, or else the colour of its type.
        /// </summary>
        internal static Color GetTreebarColor(FormWindow formWindow)
        {
            if (formWindow == null)
                return ColorOptions.GetRealEventColor(EventNameColors.TreebarText, 62);
            return GetTreebarColor(formWindow.WindowColor, formWindow.WindowType);
        }

        internal static Color GetTreebarColor(WindowColorEnum windowColor, WindowType windowType)
        {
            switch (windowColor)
            {
                case WindowColorEnum.System:
                    return ColorOptions.GetColor(64);
                case WindowColorEnum.Message:
                    return ColorOptions.GetColor(63);
                case WindowColorEnum.Highlight:
                    return ColorOptions.GetColor(65);
            }
            switch (windowType)
            {
                case WindowType.Server:
                    return ColorOptions.GetColor(59);
                case WindowType.Private:
                case WindowType.Chat:
                    return ColorOptions.GetColor(60);
                case WindowType.Tool:
                    return ColorOptions.GetColor(61);
                default:
                    return ColorOptions.GetRealEventColor(EventNameColors.TreebarText, 62);
            }
        }

        /// <summary>
        /// A collapsed server node shows the strongest activity of its server's windows and their
        /// unread count; an expanded one shows its own.
        /// </summary>
        internal static void UpdateServerCount(FormWindow serverWindow)
        {
            if (serverWindow == null || serverWindow.Server == null)
                return;
            var treebar = Options.Options.MainForm.DockManager.Treebar;
            var treebarNode = treebar.FindNode(serverWindow.Name, serverWindow.Server);
            if (treebarNode == null)
                return;
            WindowColorEnum colorState = serverWindow.WindowColor;
            if (treebarNode.Collapsed)
            {
                foreach (FormWindow formWindow in Windows)
                {
                    if (formWindow.Server == serverWindow.Server && formWindow.WindowColor > colorState)
                        colorState = formWindow.WindowColor;
                }
            }
            treebar.SetColor(GetTreebarColor(colorState, WindowType.Server), serverWindow);
            treebar.ChangeText(serverWindow, serverWindow.GetWindowText(treebarNode.Collapsed, string.Empty));
        }

        /// <summary>
        /// The window's title, shown as the tooltip of its button and node.
        /// </summary>
        internal static string GetWindowTitleText(FormWindow formWindow)
        {
            return formWindow != null ? formWindow.Text : string.Empty;
        }

        /// <summary>
        /// Handles the window and treebar menu entries; the entry's Tag says what to do and its
        /// Name which window it is for.
        /// </summary>
        internal static void ParseDockMenu(object sender, EventArgs e)
        {
            var item = sender as ToolStripItem;
            if (item == null || !(item.Tag is string))
                return;
            string action = (string)item.Tag;
            var treebar = Options.Options.MainForm.DockManager.Treebar;

            if (action == "expandall" || action == "collapsall")
            {
                for (int i = 0; i < treebar.Nodes.Count; i++)
                {
                    if (action == "expandall")
                        treebar.Nodes[i].ExpandAll();
                    else
                        treebar.Nodes[i].CollapseAll();
                }
                treebar.Invalidate();
                return;
            }

            FormWindow formWindow = GetFormWindow(item.Name);
            if (formWindow == null)
                return;
            // Logging entries use the bare name or "network:name" for one network only.
            string networkWindow = (formWindow.Server != null ? formWindow.Server.Network : string.Empty) + ":" + formWindow.WindowName;

            switch (action)
            {
                case "rejoin":
                    Scripting.Scripting.ExecuteAlias(formWindow.IsEnabled ? "/hop" : "/join " + formWindow.WindowName, formWindow.Name, null, 0, false, false, false);
                    break;
                case "logdefault":
                    Logging.Ignore(formWindow.WindowName, false, false);
                    Logging.Ignore(networkWindow, false, false);
                    break;
                case "on":
                    Logging.Ignore(formWindow.WindowName, false, true);
                    break;
                case "off":
                    Logging.Ignore(formWindow.WindowName, true, false);
                    break;
                case "serveron":
                    Logging.Ignore(networkWindow, false, true);
                    break;
                case "serveroff":
                    Logging.Ignore(networkWindow, true, false);
                    break;
                case "logview":
                    Commands.Commands.ViewLog(new[] { "/viewlog", formWindow.LogFile }, null, 0);
                    break;
                case "logclear":
                    // The open log file is released before it is emptied.
                    Logging.UnlockFile(formWindow);
                    try
                    {
                        File.WriteAllText(formWindow.LogFile, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        Tools.SDebug("Clear log: " + ex.Message);
                    }
                    break;
                case "dock":
                    AttachDetachWindow(formWindow.Name, formWindow.MdiParent == null);
                    Options.Options.MainForm.DetachWarning(formWindow);
                    break;
                case "ontop":
                    if (formWindow.MdiParent == null)
                        formWindow.TopMost = !formWindow.TopMost;
                    break;
                case "clearquerys":
                    foreach (FormWindow query in new List<FormWindow>(Windows))
                    {
                        if (query.Server == formWindow.Server && query.WindowType == WindowType.Private)
                            RemoveWindow(query.Name);
                    }
                    break;
                case "restore":
                    formWindow.Show();
                    formWindow.WindowState = FormWindowState.Normal;
                    ActivateWindow(formWindow, true);
                    break;
                case "minimize":
                    formWindow.WindowState = FormWindowState.Minimized;
                    break;
                case "maximize":
                    formWindow.Show();
                    formWindow.WindowState = FormWindowState.Maximized;
                    ActivateWindow(formWindow, true);
                    break;
                case "prev":
                    SetSelectedWindow(formWindow.Name);
                    ActivateNextChild(false, true, false, false, false, false);
                    break;
                case "next":
                    SetSelectedWindow(formWindow.Name);
                    ActivateNextChild(true, true, false, false, false, false);
                    break;
                case "close":
                    formWindow.Close();
                    break;
            }
        }

        #endregion

        #region Selection

        /// <summary>
        /// The name of the selected window. Setting it activates that window.
        /// </summary>
        internal static string SelectedWindow
        {
            get
            {
                if (CheckWindow(selectedWindow))
                    return selectedWindow;
                // The selected window was closed: the active MDI child, else the first window.
                if (Options.Options.MainForm != null && Options.Options.MainForm.ActiveMdiChild is FormWindow active && Windows.Contains(active))
                    return active.Name;
                return Windows.Count > 0 ? Windows[0].Name : string.Empty;
            }
            set { SetSelectedWindow(value); }
        }

        /// <summary>
        /// Activates the window and makes it the selected one.
        /// </summary>
        internal static void SetSelectedWindow(string name)
        {
            FormWindow formWindow = GetFormWindow(name);
            if (formWindow == null)
                return;
            ActivateWindow(formWindow, true);
        }

        /// <summary>
        /// Activates the window with this 1-based position among the shown switchbar buttons.
        /// </summary>
        internal static void SetSelectedWin(int number)
        {
            if (number < 1)
                return;
            int count = 0;
            foreach (ToolStripItem item in Options.Options.MainForm.Switchbar.Items)
            {
                if (!(item is SwitchbarButton) || !item.Available)
                    continue;
                count++;
                if (count == number)
                {
                    SetSelectedWindow(item.Name);
                    return;
                }
            }
        }

        /// <summary>
        /// Records the window as selected without activating it, and updates the bars: the
        /// switchbar button, the treebar node, the nick, server and lag labels and the connect
        /// button.
        /// </summary>
        internal static void SetSelectedGlobally(string name)
        {
            FormWindow formWindow = GetFormWindow(name);
            if (formWindow == null)
                return;
            selectedWindow = formWindow.Name;
            Options.Options.MainForm.Switchbar.ChangeFocus(formWindow.Name);
            Options.Options.MainForm.DockManager.Treebar.ChangeFocus(formWindow);
            RefreshNick();
            RefreshServer();
            RefreshLag(formWindow.Server);
            RefreshConnection(formWindow.Server);
        }

        /// <summary>
        /// Brings the window up, with restore also out of the minimized state, and makes it the
        /// selected one. A docked window needs the main window shown; callers do that first.
        /// </summary>
        internal static void ActivateWindow(FormWindow formWindow, bool restore)
        {
            if (formWindow == null || formWindow.IsDisposed)
                return;
            if (!formWindow.Visible)
                formWindow.Show();
            if (restore && formWindow.WindowState == FormWindowState.Minimized)
                formWindow.WindowState = formWindow.LastWindowState;
            formWindow.Activate();
            SetSelectedGlobally(formWindow.Name);
        }

        /// <summary>
        /// Activates the next or previous window in switchbar order that passes the filters:
        /// minimized windows, only channels, only queries, only windows with activity, only
        /// windows with unread messages.
        /// </summary>
        internal static void ActivateNextChild(bool next, bool minimized, bool channels, bool queries, bool unread, bool messages)
        {
            var order = new List<FormWindow>();
            foreach (ToolStripItem item in Options.Options.MainForm.Switchbar.Items)
            {
                FormWindow formWindow = item is SwitchbarButton ? GetFormWindow(item.Name) : null;
                if (formWindow != null)
                    order.Add(formWindow);
            }
            if (order.Count == 0)
                return;

            int start = order.IndexOf(GetFormWindow(SelectedWindow));
            for (int i = 1; i <= order.Count; i++)
            {
                int index = start < 0 ? (next ? i - 1 : order.Count - i) : ((start + (next ? i : -i)) % order.Count + order.Count) % order.Count;
                FormWindow formWindow = order[index];
                if (!minimized && formWindow.WindowState == FormWindowState.Minimized)
                    continue;
                if (channels && formWindow.WindowType != WindowType.Channel)
                    continue;
                if (queries && formWindow.WindowType != WindowType.Private && formWindow.WindowType != WindowType.Chat)
                    continue;
                if (unread && formWindow.WindowColor == WindowColorEnum.Normal)
                    continue;
                if (messages && formWindow.WindowColor < WindowColorEnum.Message)
                    continue;
                if (index != start)
                    SetSelectedWindow(formWindow.Name);
                return;
            }
        }

        /// <summary>
        /// Activates the next or previous MDI child in activation order, the order of the MDI
        /// area's controls with the active one first.
        /// </summary>
        internal static void ActivateNextCycleChild(bool next, bool minimized)
        {
            var order = new List<FormWindow>();
            foreach (Control control in Options.Options.MainForm.MdiClient.Controls)
            {
                var formWindow = control as FormWindow;
                if (formWindow != null && Windows.Contains(formWindow))
                    order.Add(formWindow);
            }
            for (int i = 1; i < order.Count; i++)
            {
                FormWindow formWindow = order[next ? i : order.Count - i];
                if (!minimized && formWindow.WindowState == FormWindowState.Minimized)
                    continue;
                SetSelectedWindow(formWindow.Name);
                return;
            }
        }

        /// <summary>
        /// Moves the keyboard focus on from one of the window's boxes: 0 from the nicklist to the
        /// editbox, 1 from the editbox back to the nicklist or message view, 2 from the find bar
        /// and 3 from the nicklist back to the message view.
        /// </summary>
        internal static void FocusNext(FormWindow formWindow, int from)
        {
            if (formWindow == null)
                return;
            Control target;
            switch (from)
            {
                case 0:
                    target = formWindow.Editbox;
                    break;
                case 1:
                    target = formWindow.Nicklist != null && formWindow.Nicklist.Visible ? (Control)formWindow.Nicklist : formWindow.TextView;
                    break;
                default:
                    target = formWindow.TextView;
                    break;
            }
            if (target != null && target.CanFocus)
                target.Focus();
        }

        internal static void FocusEditbox()
        {
            FormWindow formWindow = GetFormWindow(SelectedWindow);
            if (formWindow != null && formWindow.Editbox != null && formWindow.Editbox.CanFocus)
                formWindow.Editbox.Focus();
        }

        /// <summary>
        /// Sizes the editbox to its text again when the window gets the focus.
        /// </summary>
        internal static void ResetMultiline(FormWindow formWindow)
        {
            if (formWindow != null && formWindow.Editbox != null)
                formWindow.Editbox.ResizeByText();
        }

        #endregion

        #region Docking and placement

        /// <summary>
        /// Puts a window into the MDI area, or takes it out onto the desktop, where it gets the
        /// undocked opacity.
        /// </summary>
        internal static void AttachDetachWindow(string name, bool attach)
        {
            FormWindow formWindow = GetFormWindow(name);
            if (formWindow == null)
                return;
            if (attach)
            {
                if (formWindow.MdiParent != null)
                    return;
                formWindow.TopMost = false;
                formWindow.Opacity = 1;
                SetMdiParent(formWindow);
                formWindow.Show();
                SetSelectedWindow(formWindow.Name);
            }
            else
            {
                if (formWindow.MdiParent == null)
                    return;
                Point location = formWindow.PointToScreen(Point.Empty);
                formWindow.MdiParent = null;
                formWindow.Location = location;
                formWindow.Opacity = (100f - WindowOptions.UndockedTransparency * 5) / 100;
                if (formWindow.TopLevel)
                {
                    formWindow.Show();
                    formWindow.Activate();
                }
            }
        }

        internal static void SetMdiParent(Form form)
        {
            if (form == null || form.MdiParent == Options.Options.MainForm)
                return;
            form.TopMost = false;
            form.MdiParent = Options.Options.MainForm;
        }

        /// <summary>
        /// The client area of the MDI container, where docked windows are placed.
        /// </summary>
        internal static Rectangle GetMdiClientRect()
        {
            return new Rectangle(Point.Empty, Options.Options.MainForm.MdiClient.ClientSize);
        }

        /// <summary>
        /// Moves and sizes the form through the window manager, so the form's own size limits do
        /// not apply.
        /// </summary>
        internal static void SetNativeSize(Form form, int x, int y, int width, int height, bool repaint)
        {
            if (form == null || form.IsDisposed)
                return;
            NativeMethods.MoveWindow(form.Handle, x, y, width, height, repaint);
        }

        /// <summary>
        /// Where a dialog opens: its saved location when that is on a screen, else centred on the
        /// owner, or on the screen when the owner is not shown.
        /// </summary>
        internal static Point GetStartLocation(Form owner, Form form, Point startLocation, bool showOnDesktop)
        {
            if (startLocation != Point.Empty)
            {
                var saved = new Rectangle(startLocation, form.Size);
                foreach (Screen screen in Screen.AllScreens)
                {
                    if (screen.WorkingArea.IntersectsWith(saved))
                        return startLocation;
                }
            }

            Rectangle area = owner is MainForm ? Options.Options.MainForm.RealBounds : owner.Bounds;
            Rectangle workingArea = Screen.GetWorkingArea(area);
            if (showOnDesktop || !owner.Visible || owner.WindowState == FormWindowState.Minimized)
                area = workingArea;
            var location = new Point(area.X + (area.Width - form.Width) / 2, area.Y + (area.Height - form.Height) / 2);
            location.X = Math.Max(workingArea.X, Math.Min(location.X, workingArea.Right - form.Width));
            location.Y = Math.Max(workingArea.Y, Math.Min(location.Y, workingArea.Bottom - form.Height));
            return location;
        }

        /// <summary>
        /// Applies the saved settings under key ("network|" or "network|window", lower case) to the
        /// window: state, bounds, docking, nicklist, topic box, icon, background, font, buffer,
        /// timestamps and spell check language.
        /// </summary>
        internal static void LoadWindow(string key, Form form)
        {
            var formWindow = form as FormWindow;
            if (formWindow == null || string.IsNullOrEmpty(key) || !WindowOptions.SavedWindows.ContainsKey(key))
                return;
            WindowSettings windowSettings = WindowOptions.SavedWindows[key];
            windowSettings.LastUsed = DateTime.UtcNow;

            if (windowSettings.Size.Width > 0 && windowSettings.Size.Height > 0)
                formWindow.Size = windowSettings.Size;
            if (windowSettings.Location != Point.Empty)
            {
                formWindow.StartPosition = FormStartPosition.Manual;
                formWindow.Location = windowSettings.Location;
            }
            formWindow.WindowState = windowSettings.FormWindowState;
            if (windowSettings.IsUnDocked && formWindow.MdiParent != null)
                AttachDetachWindow(formWindow.Name, false);

            if (formWindow.Nicklist != null)
            {
                formWindow.Nicklist.Width = windowSettings.NicklistWidth;
                if (!windowSettings.DefaultDock)
                {
                    formWindow.Nicklist.DefaultDock = false;
                    formWindow.Nicklist.Off = windowSettings.NicklistDock == WindowOptions.NicklistPos.Off;
                    formWindow.Nicklist.Dock = windowSettings.NicklistDock == WindowOptions.NicklistPos.Left ? DockStyle.Left : DockStyle.Right;
                    formWindow.Nicklist.Width = windowSettings.NicklistWidth;
                    formWindow.Nicklist.Visible = !formWindow.Nicklist.Off && !formWindow.Nicklist.AutoHide;
                }
            }

            if (formWindow.TopicBox != null && windowSettings.Topic != VisibilityStyle.Default)
            {
                formWindow.TopicBox.DefaultVisibility = false;
                formWindow.TopicBox.VisibilityStyle = windowSettings.Topic;
            }

            Icons.LoadIcon(formWindow, key);

            if (!windowSettings.DefaultBackground && File.Exists(windowSettings.Background))
            {
                try
                {
                    formWindow.BackgroundImage = Files.ImageFromFile(windowSettings.Background);
                    formWindow.BackgroundImageLayout = windowSettings.BackgroundLayout;
                    formWindow.CustomBackgroundFile = windowSettings.Background;
                    formWindow.CustomBackground = true;
                }
                catch (Exception ex)
                {
                    Tools.SDebug("LoadWindow: " + ex.Message);
                }
            }

            if (formWindow.TextView != null)
            {
                if (!string.IsNullOrEmpty(windowSettings.Font))
                {
                    formWindow.TextView.UseCustomFont = true;
                    formWindow.TextView.CreateFont(windowSettings.Font, windowSettings.FontSize, windowSettings.FontStyle);
                }
                if (windowSettings.Buffer > -1)
                {
                    formWindow.TextView.UseCustomBuffer = true;
                    formWindow.TextView.MaxBuffer = windowSettings.Buffer;
                }
            }

            formWindow.UseTimestamp = windowSettings.UseTimestamp;
            if (formWindow.Editbox != null && !string.IsNullOrEmpty(windowSettings.Language))
                formWindow.SpellCheckLanguage = windowSettings.Language;
        }

        #endregion

        #region Activity and state

        /// <summary>
        /// Marks the window read: no activity colour, no unread count, no flashing.
        /// </summary>
        internal static void ResetWindow(FormWindow formWindow)
        {
            if (formWindow == null)
                return;
            formWindow.WindowColor = WindowColorEnum.Normal;
            formWindow.UnreadMessages = 0;
            formWindow.IsFlashing = false;
            Options.Options.HighlightedWindows.Remove(formWindow.Name);
        }

        /// <summary>
        /// Whether some window has activity.
        /// </summary>
        internal static bool UnreadServers()
        {
            foreach (FormWindow formWindow in Windows)
            {
                if (formWindow.WindowColor != WindowColorEnum.Normal || formWindow.UnreadMessages > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Whether some window of the selected window's server has activity.
        /// </summary>
        internal static bool UnreadServer()
        {
            FormWindow selected = GetFormWindow(SelectedWindow);
            if (selected == null || selected.Server == null)
                return false;
            foreach (FormWindow formWindow in Windows)
            {
                if (formWindow.Server == selected.Server && (formWindow.WindowColor != WindowColorEnum.Normal || formWindow.UnreadMessages > 0))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Whether the window is enabled: a joined channel, or any other window that was not
        /// switched off.
        /// </summary>
        internal static bool IsActive(string name)
        {
            FormWindow formWindow = GetFormWindow(name);
            return formWindow != null && formWindow.IsEnabled;
        }

        internal static void ToggleActive(string name)
        {
            FormWindow formWindow = GetFormWindow(name);
            if (formWindow == null)
                return;
            formWindow.IsEnabled = !formWindow.IsEnabled;
            SetWindowForeColor(formWindow);
        }

        /// <summary>
        /// Empties a channel window's nicklists and topic box.
        /// </summary>
        internal static void ClearChannel(FormWindow formWindow)
        {
            if (formWindow == null)
                return;
            if (formWindow.Nicklist != null)
            {
                formWindow.Nicklist.Clear();
                Options.Options.MainForm.DockManager.ClearNicklist(formWindow);
            }
            Options.Options.MainForm.DockManager.Treebar.ClearUsers(formWindow.Name);
            if (formWindow.TopicBox != null)
                formWindow.TopicBox.Text = string.Empty;
        }

        /// <summary>
        /// Takes a nick off the channel window's nicklist and its treebar node.
        /// </summary>
        internal static void RemoveUser(string window, string nick)
        {
            FormWindow formWindow = GetFormWindow(window);
            if (formWindow == null || string.IsNullOrEmpty(nick))
                return;
            if (formWindow.Nicklist != null)
            {
                formWindow.Nicklist.RemoveNick(nick);
                Options.Options.MainForm.DockManager.RemoveNick(nick, formWindow);
            }
            Options.Options.MainForm.DockManager.Treebar.RemoveUser(formWindow.Name, nick);
        }

        /// <summary>
        /// Shows the channel's topic in its window's topic box. Does nothing without a channel or
        /// window.
        /// </summary>
        internal static void TopicChanged(Channel channel)
        {
            if (channel == null || channel.Server == null)
                return;
            TopicChanged(channel.Topic, GetFormWindow(channel.Name + Seperator + channel.Server.Name));
        }

        internal static void TopicChanged(string topic, FormWindow formWindow)
        {
            if (formWindow == null || formWindow.TopicBox == null)
                return;
            formWindow.TopicBox.Text = topic ?? string.Empty;
        }

        #endregion

        #region Titles and bars

        internal static void RefreshAllWindowTitles()
        {
            foreach (FormWindow formWindow in Windows)
                RefreshWindowTitle(formWindow);
        }

        internal static void RefreshAllWindowTitlesByServer(string server)
        {
            foreach (FormWindow formWindow in Windows)
            {
                if (formWindow.Server != null && string.Equals(formWindow.Server.Name, server, StringComparison.OrdinalIgnoreCase))
                    RefreshWindowTitle(formWindow);
            }
        }

        private static void RefreshWindowTitle(FormWindow formWindow)
        {
            switch (formWindow.WindowType)
            {
                case WindowType.Server:
                    RefreshServerWindowTitle(formWindow);
                    break;
                case WindowType.Channel:
                    RefreshChannelWindowTitle(formWindow);
                    break;
                case WindowType.Private:
                case WindowType.Chat:
                    RefreshPrivWindowTitle(formWindow);
                    break;
            }
        }

        /// <summary>
        /// Sets the title from WindowOptions.ChannelTitleText: $chan, $usercount, $chanmodes and
        /// $topic, besides the server variables.
        /// </summary>
        internal static void RefreshChannelWindowTitle(FormWindow formWindow)
        {
            if (formWindow == null || formWindow.WindowType != WindowType.Channel)
                return;
            Channel channel = GetChannel(formWindow);
            string title = WindowOptions.ChannelTitleText
                .Replace("$usercount", channel != null ? channel.Users.Count.ToString() : "0")
                .Replace("$chanmodes", channel != null ? channel.ChannelModes : string.Empty);
            SetTitle(formWindow, title, channel != null ? Strings.StripAll(channel.Topic) : string.Empty);
        }

        /// <summary>
        /// Sets a query or chat window's title from WindowOptions.PrivTitleText.
        /// </summary>
        internal static void RefreshPrivWindowTitle(FormWindow formWindow)
        {
            if (formWindow == null || (formWindow.WindowType != WindowType.Private && formWindow.WindowType != WindowType.Chat))
                return;
            SetTitle(formWindow, WindowOptions.PrivTitleText);
        }

        /// <summary>
        /// Sets a server window's title from WindowOptions.ServerTitleText.
        /// </summary>
        internal static void RefreshServerWindowTitle(FormWindow formWindow)
        {
            if (formWindow == null || formWindow.WindowType != WindowType.Server)
                return;
            SetTitle(formWindow, WindowOptions.ServerTitleText);
        }

        /// <summary>
        /// Fills in the variables every title has: $chan (the window), $network, $serveruptime,
        /// $server, $port, $nick, $usermodes and $lag, and last $topic, so a topic's own text is
        /// left as it is.
        /// </summary>
        private static void SetTitle(FormWindow formWindow, string title, string topic = "")
        {
            Server server = formWindow.Server;
            bool connected = server != null && server.IsConnected;
            title = title
                .Replace("$chan", formWindow.WindowText)
                .Replace("$network", server != null && !string.IsNullOrEmpty(server.Network) ? server.Network : Language.StatusWindow)
                .Replace("$serveruptime", connected ? Date.SecondsToReadable((DateTime.UtcNow - server.ConnectedAt).TotalSeconds) : string.Empty)
                .Replace("$server", server != null && !string.IsNullOrEmpty(server.Host) ? server.Host : Language.NotConnected)
                .Replace("$port", server != null ? server.Port.ToString() : string.Empty)
                .Replace("$nick", server != null ? server.Nick : string.Empty)
                .Replace("$usermodes", server != null && !string.IsNullOrEmpty(server.UserModes) ? "+" + server.SortedUserModes : string.Empty)
                .Replace("$lag", connected ? (int)server.Lag.TotalMilliseconds + "ms" : string.Empty)
                .Replace("$topic", topic);
            if (formWindow.Text != title)
                formWindow.Text = title;
        }

        /// <summary>
        /// Shows the selected window's nick and user modes on the statusbar.
        /// </summary>
        internal static void RefreshNick()
        {
            FormWindow formWindow = GetFormWindow(SelectedWindow);
            Server server = formWindow != null ? formWindow.Server : null;
            var nickLabel = Options.Options.MainForm.Statusbar.NickLabel;
            if (server == null)
            {
                nickLabel.Text = string.Empty;
                return;
            }
            nickLabel.Text = !string.IsNullOrEmpty(server.UserModes) ? string.Format("{0} (+{1})", server.Nick, server.SortedUserModes) : server.Nick;
            nickLabel.ForeColor = server.Away ? ColorOptions.GetColor(94) : Options.Options.MainForm.Statusbar.ForeColor;
        }

        /// <summary>
        /// Shows the selected window's server on the statusbar, and the number of connected
        /// servers and joined channels.
        /// </summary>
        internal static void RefreshServer()
        {
            FormWindow formWindow = GetFormWindow(SelectedWindow);
            Server server = formWindow != null ? formWindow.Server : null;
            var statusbar = Options.Options.MainForm.Statusbar;
            statusbar.Serverlabel.Text = server != null && server.IsConnected
                ? string.Format("{0}:{1}", server.Host, server.Port)
                : Language.NotConnected;

            int servers = 0;
            int channels = 0;
            foreach (Server s in Options.Options.MainForm.IrcCore.Servers.Values)
            {
                if (!s.IsConnected)
                    continue;
                servers++;
                channels += s.Channels.Count;
            }
            statusbar.InfoLabel.Text = string.Format(Language.ConnectedTo0ServersAnd1Channels, servers, channels);
        }

        /// <summary>
        /// Shows the lag of the selected window's server on the statusbar, coloured by how high it
        /// is, and refreshes the server's titles when they show $lag.
        /// </summary>
        internal static void RefreshLag(Server server)
        {
            if (server == null)
                return;
            if (Options.Options.UpdateTitleLag)
                RefreshAllWindowTitlesByServer(server.Name);
            FormWindow selected = GetFormWindow(SelectedWindow);
            if (selected == null || selected.Server != server)
                return;
            var lagLabel = Options.Options.MainForm.Statusbar.LagLabel;
            int lag = server.IsConnected ? (int)server.Lag.TotalMilliseconds : 0;
            lagLabel.Text = string.Format("{0}: {1}ms", Language.Lag, lag);
            lagLabel.ForeColor = lag < 1000 ? ColorOptions.GetColor(91) : lag < 5000 ? ColorOptions.GetColor(92) : ColorOptions.GetColor(93);
        }

        /// <summary>
        /// Shows the toolbar's connect, connecting or connected button for the server.
        /// </summary>
        internal static void RefreshConnection(Server server)
        {
            var toolbar = Options.Options.MainForm.Toolbar;
            // The toolbar's own SetDefaults calls this before MainForm holds it; those defaults
            // already show the connect button.
            if (toolbar == null) return;
            bool connected = server != null && server.IsConnected;
            bool connecting = server != null && !connected && (server.IsConnecting || server.IsReconnecting);
            toolbar.Tsb1.Visible = !connected && !connecting;
            toolbar.Tsb26.Visible = connecting;
            toolbar.Tsb27.Visible = connected;
        }

        #endregion
    }
}
