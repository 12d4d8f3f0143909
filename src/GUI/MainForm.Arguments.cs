/*
 * Turns argument text holding IRC and XDCC links into server connections, channel joins and XDCC
 * requests, and also covers raw-line debug output, an "on top" entry in the window's system menu,
 * disposal and building the tray icon menu. LoadFromArgs parses each link into host, port, SSL/TLS
 * choice, channel, channel password and an optional XDCC command. It first tries servers already
 * held in ircCore.Servers, then resolves the host against saved and default network names, and
 * then hands the result to ConnectWrap or a LinkRequest dialog. CreateMenu and RemoveMenu both
 * locate the system menu entry through the Mymenu2 id, so one entry and one separator exist at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.ServerEventArgs;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    internal sealed partial class MainForm : DarkModeForm
    {
        #region Variables

		/// <summary>
		/// Element 0 of the command line arguments, which is the program's own path or name rather
		/// than a user argument.
		/// </summary>
		internal static readonly string CommandPath = Environment.GetCommandLineArgs()[0];
		/// <summary>
		/// Directory of the running executable, fixed once when the type is first used.
		/// </summary>
		internal static readonly string RunDir = Application.StartupPath;
		internal static List<string> RunCmdStart = new List<string>();

		#endregion

        /// <summary>
        /// Returns the server from the last link that reached the non-interactive ConnectWrap call,
        /// or null when connect is true, when no link needed a new connection, or when a new link
        /// was routed through the dialog.
        /// </summary>
        private Server LoadFromArgs(String args1, bool connect)
        {
            Server sendServer = null;

            // Trailing NUL characters are cut before the text is split into separate arguments.
            List<String> commands = Utils.Strings.SplitQuotes(args1.TrimEnd('\0'), false);
            foreach (String args in commands)
            {
                if (args.StartsWith("irc://", StringComparison.OrdinalIgnoreCase) || args.StartsWith("ircs://", StringComparison.OrdinalIgnoreCase) ||
                    args.StartsWith("irc6://", StringComparison.OrdinalIgnoreCase) || args.StartsWith("ircs6://", StringComparison.OrdinalIgnoreCase) ||
                    args.StartsWith("xdcc://", StringComparison.OrdinalIgnoreCase))
                {
                    var link = args;
                    // Only the text before the first space counts as the link; anything after it
                    // is dropped.
                    var tokens = link.Split(new[] { ' ' });
                    if (tokens.Length >= 1)
                    {
                        link = tokens[0];
                    }

                    String hostStr = link.Substring(link.IndexOf("//", StringComparison.Ordinal) + 2);
                    var xdccCommand = string.Empty;
                    if (link.StartsWith("xdcc://", StringComparison.OrdinalIgnoreCase))
                    {
                        var parts = hostStr.Split(new[] { '/' });
                        // An XDCC link needs at least six slash-separated fields, otherwise it is
                        // skipped without effect.
                        if (parts.Length < 6) continue;

                        for (int i = 0; i < parts.Length; i++)
                        {
                            // CR, LF and NUL are removed so the fields cannot split the raw
                            // PRIVMSG line built below into more than one line.
                            parts[i] = parts[i].Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\0", string.Empty); ;
                        }

                        // Field 3 is the message target and field 4 the pack; with
                        // "x/h:6667/c/Bot/5/f" this gives "PRIVMSG Bot :xdcc send 5", cut to at
                        // most 512 characters.
                        xdccCommand = Utils.Strings.SafeSubstring(@"PRIVMSG " + parts[3] + " :xdcc send " + parts[4], 0, 512);
                        // The XDCC link is rewritten into the plain "host:port/channel" form, here
                        // "h:6667/c", so the parsing below serves both link kinds.
                        hostStr = parts[1] + @"/" + parts[2];
                    }

                    String[] hostOptions = hostStr.Split('/');
                    // Splitting on ':' gives the host and, if present, the port text; only the
                    // first segment after the host is read as the port.
                    String[] hostWithPort = hostOptions[0].Split(':');
                    String host = hostWithPort[0];
                    String channel = String.Empty, chanPass = String.Empty, networkName = String.Empty;
                    Boolean ssl = false, tls = false, forcePort = false;

                    //verify host and port numbers
                    if (hostWithPort.Length > 1)
                    {
                        // A leading "+" on the port selects SSL and a leading "*" selects TLS, and
                        // the marker is stripped so "+6697" becomes "6697".
                        if (hostWithPort[1].StartsWith("+", StringComparison.Ordinal))
                        {
                            hostWithPort[1] = hostWithPort[1].Substring(1);
                            ssl = true;
                        }
                        else if (hostWithPort[1].StartsWith("*", StringComparison.Ordinal))
                        {
                            hostWithPort[1] = hostWithPort[1].Substring(1);
                            tls = true;
                        }
                    }
                    int port = ServerOptions.DefaultPortInt;
                    // hasPortText records that the link gave any port text at all, even a non-numeric
                    // one. A saved or default network then keeps this port and these SSL/TLS
                    // choices.
                    bool hasPortText = false;
                    if (hostWithPort.Length > 1)
                    {
                        hasPortText = true;
                        if (hostWithPort[1].StartsWith("+", StringComparison.Ordinal))
                        {
                            if (hostWithPort[1].Substring(1).IsIntNumeric())
                            {
                                ssl = true;
                                port = hostWithPort[1].Substring(1).ToInt(ServerOptions.DefaultPortInt);
                            }
                        }
                        else if (hostWithPort[1].StartsWith("+", StringComparison.Ordinal))
                        {
                            if (hostWithPort[1].Substring(1).IsIntNumeric())
                            {
                                tls = true;
                                port = hostWithPort[1].Substring(1).ToInt(ServerOptions.DefaultPortInt);
                            }
                        }
                        else if (hostWithPort[1].IsIntNumeric())
                        {
                            // Port text that is not a whole number leaves port at the default
                            // while hasPortText is still set.
                            port = hostWithPort[1].ToInt(ServerOptions.DefaultPortInt);
                        }
                    }

                    if (hostOptions.Length > 1)
                    {
                        channel = hostOptions[1];
                        // The first segment after the host is the channel, and text after '?' is
                        // its password; for "c?k" the channel is "c" and the password "k", both
                        // trimmed.
                        String[] channelWithPass = hostOptions[1].Split('?');
                        if (channelWithPass.Length > 1)
                        {
                            channel = channelWithPass[0].Trim();
                            chanPass = channelWithPass[1].Trim();
                        }
                    }

                    // Removing CR, LF and NUL keeps channel and password from adding extra lines
                    // to the raw JOIN sent below.
                    channel = channel.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\0", string.Empty);
                    chanPass = chanPass.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("\0", string.Empty);

                    if (!String.IsNullOrEmpty(host))
                    {
                        Boolean isServerConnected = false;

                        // A known server matches when its Host or HostTarget equals the host,
                        // ignoring case, and its port is equal; the loop does not stop at a match,
                        // so every matching server is handled.
                        foreach (var server in ircCore.Servers.Values)
                        {
                            if (server != null && (Utils.Strings.Compare(server.Host, host, true) || Utils.Strings.Compare(server.HostTarget, host, true)) &&
                                server.Port == port)
                            {
                                // A disconnected match gets the XDCC command and an auto-join
                                // channel stored and then connects, leaving the join and request
                                // to that connection.
                                if (!server.IsConnected)
                                {
                                    server.XdccCmmand = xdccCommand;
                                    if (!String.IsNullOrEmpty(channel))
                                    {
                                        server.AutoChannels.Add(new Networks.NetworkChannel
                                        {
                                            Name = channel,
                                            Password = chanPass,
                                            AutoJoin = true
                                        });
                                    }
                                    server.Connect();
                                }
                                else
                                {
                                    if (!String.IsNullOrEmpty(channel))
                                    {
                                        // If the name does not start with one of the server's
                                        // channel prefixes, "#" is added, so "c" is joined as
                                        // "#c".
                                        if (!Tools.IsChan(server.ChannelPrefix, channel))
                                        {
                                            channel = "#" + channel;
                                        }
                                        server.SendRaw("JOIN " + channel + (chanPass.Length > 0 ? " " + chanPass : String.Empty), false, true);
                                    }

                                    if (!string.IsNullOrEmpty(xdccCommand))
                                    {
                                        server.SendRaw(xdccCommand, false, true);
                                    }
                                }
                                // This flag means a known server matched, not that one is
                                // connected, and it stops any new connection for this link.
                                isServerConnected = true;
                            }
                        }

                        if (!isServerConnected)
                        {
                            // Saved networks are searched only when the networks file exists; a
                            // matching network name is replaced by the hostname of that network's
                            // first server.
                            if (File.Exists(Networks.NetworksFile))
                            {
                                //Check saved network list
                                for (int i = 0; i < Networks.SavedNetworks.Count; i++)
                                {
                                    if (Utils.Strings.Compare(host, Networks.SavedNetworks[i].Name, true) && Networks.SavedNetworks[i].Servers.Count > 0)
                                    {
                                        isServerConnected = true;
                                        host = Networks.SavedNetworks[i].Servers[0].Hostname;
                                        networkName = Networks.SavedNetworks[i].Servers[0].NetworkName;
                                        // With port text in the link, only the hostname and
                                        // network name come from the network, and the parsed port
                                        // and SSL/TLS choice stay.
                                        if (hasPortText)
                                        {
                                            break;
                                        }
                                        ssl = Networks.SavedNetworks[i].Servers[0].Ssl;
                                        tls = Networks.SavedNetworks[i].Servers[0].Tls;
                                        port = Networks.SavedNetworks[i].Servers[0].PortRange[0];
                                        break;
                                    }
                                }
                            }

                            // The default network list is searched only when no saved network
                            // matched.
                            if (!isServerConnected)
                            {
                                //Check default networks list
                                var network = Networks.DefaultNetworks();
                                for (int i = 0; i < network.Count; i++)
                                {
                                    if (Utils.Strings.Compare(host, network[i].Name, true) && network[i].Servers.Count > 0)
                                    {
                                        host = network[i].Servers[0].Hostname;
                                        networkName = network[i].Servers[0].NetworkName;
                                        if (hasPortText)
                                        {
                                            break;
                                        }
                                        ssl = network[i].Servers[0].Ssl;
                                        tls = network[i].Servers[0].Tls;
                                        port = network[i].Servers[0].PortRange[0];
                                        break;
                                    }
                                }
                            }

                            // The single auto-join entry holds the channel and, after a space, its
                            // password, for example "c k".
                            List<string> l = new List<string>();
                            if (!string.IsNullOrEmpty(channel))
                                l.Add(channel + (chanPass.Length > 0 ? " " + chanPass : String.Empty));

                            // Hostname is lowercased and trimmed, and the port is held as text.
                            var items = new Networks.NetworkServer
                            {
                                Hostname = host.ToLower().Trim(),
                                Ports = port.ToString(Thread.CurrentThread.CurrentCulture),
                                Ssl = (link.StartsWith(@"ircs://", StringComparison.OrdinalIgnoreCase) || link.StartsWith("ircs6://", StringComparison.OrdinalIgnoreCase)) | ssl,
                                Tls = tls,
                                NetworkName = networkName
                            };
                            String tlsString = items.Ports;
                            if (items.Ssl)
                            {
                                tlsString = "+" + items.Ports;
                            }
                            else if (items.Tls)
                            {
                                tlsString = "*" + items.Ports;
                            }

                            List<Networks.NetworkServer> connectHosts = new List<Networks.NetworkServer>(); ;
                            connectHosts.Add(items);

                            // Returning here ends the whole loop, so later links in the same
                            // argument text are not processed.
                            if (connect)
                            {
                                if (linkRequest != null)
                                {
                                    //already displaying a link request, cant use commandline url for now...
                                    return null;
                                }

                                RealMainFormToggleDisplay(true, false);
                                Activate();
                                var connectAction = string.Empty;

                                // The OpenIrcUrl option picks between asking the user, connecting
                                // in the selected window's server, or connecting as a new server;
                                // values other than 0 and 1 keep an empty connectAction.
                                switch (General.OpenIrcUrl)
                                {
                                    // The dialog receives the "host:+port" text, the XDCC command,
                                    // the server entry and the channel list, and the connection is
                                    // left to it.
                                    case 0:
                                        linkRequest = new LinkRequest(host + ":" + tlsString, xdccCommand, connectHosts, l);
                                        linkRequest.Show(GetTopForm(this));
                                        return null;
                                    // The name of the server behind the selected window becomes
                                    // connectAction; it stays empty if no window or server is
                                    // found.
                                    case 1:
                                        var fw = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
                                        if (fw != null && fw.Server != null)
                                        {
                                            connectAction = fw.Server.Name;
                                        }
                                        break;
                                }

                                ConnectWrap(connectAction, QuickConnect.Nick, QuickConnect.AlternateNick, QuickConnect.UserNick, QuickConnect.RealName,
                                    QuickConnect.Password, connectHosts, new List<string>(), l, true, ServerOptions.DefaultEncoding.CodePage,
                                    string.Empty, connect,
                                    false, xdccCommand);
                                return null;
                            }
                            // Without connect, each new link overwrites sendServer, so the caller
                            // receives the server from the last one.
                            sendServer = ConnectWrap(string.Empty, QuickConnect.Nick, QuickConnect.AlternateNick, QuickConnect.UserNick,
                                    QuickConnect.RealName, QuickConnect.Password, connectHosts, new List<String>(), l, true,
                                    ServerOptions.DefaultEncoding.CodePage, string.Empty, connect, false, xdccCommand);
                        }
                    }
                }
            }

            // Reached when no new connection returned early, so the main window is still shown and
            // brought forward after links were sent to known servers.
            if (connect)
            {
                RealMainFormToggleDisplay(true, false);

                Activate();
            }

            return sendServer;
        }

        /// <summary>
        /// The window state at load time is kept in loadWindowState.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            loadWindowState = WindowState;
        }

        //for debugging server incoming raw data
        private void IrcCoreOnOnReadLine(object sender, ReadLineEventArgs e)
        {
            // When raised off the UI thread the handler runs itself again on the UI thread through
            // a blocking Invoke and returns, so WriteDebug always runs on the UI thread.
            if (InvokeRequired)
            {
                Invoke((MethodInvoker) delegate { IrcCoreOnOnReadLine(sender, e); });
                return;
            }

            // Incoming lines are marked with "<- ".
            WriteDebug(e.Server, @"<- " + e.Line, false);
        }

        //for debugging server outgoing raw data
        private void IrcCoreOnOnWriteLine(object sender, WriteLineEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker) delegate { IrcCoreOnOnWriteLine(sender, e); });
                return;
            }

            // Outgoing lines are marked with "-> " and the server's host name before the line.
            WriteDebug(e.Server, @"-> " + e.Server.HostFromServ + @" " + e.Line, true);
        }

        #region Menu

        private void CreateMenu()
        {
            // Removing first keeps repeated calls from adding a second "on top" entry and
            // separator.
            RemoveMenu();

            // GetSystemMenu with false returns the window's current system menu to be changed in
            // place.
            IntPtr hSysMenu = NativeMethods.GetSystemMenu(Handle, false);
            // MF_CHECKED shows the tick when the window is topmost.
            uint onTopFlags = (uint)NativeMethods.MenuFlags.MF_BYPOSITION;
            if (Strings.CheckTopMost(this)) onTopFlags |= (uint)NativeMethods.MenuFlags.MF_CHECKED;
            NativeMethods.InsertMenu(hSysMenu, 0, onTopFlags, Mymenu2, Language.OnTop);

            // A separator right after the entry at position 0.
            NativeMethods.InsertMenu(hSysMenu, 1, (uint)(NativeMethods.MenuFlags.MF_SEPARATOR | NativeMethods.MenuFlags.MF_BYPOSITION), 0, String.Empty);
        }

        private void RemoveMenu()
        {
            IntPtr hSysMenu = NativeMethods.GetSystemMenu(Handle, false);

            int cnt = 0;
            int delete = -1;

            // Positions are read one by one until the entry with id Mymenu2 is found, a read fails
            // past the last item, or 100 positions have been checked.
            while (cnt < 100)
            {
                NativeMethods.MENUITEMINFO info = new NativeMethods.MENUITEMINFO(NativeMethods.MIIM.ID | NativeMethods.MIIM.STRING);

                if (!NativeMethods.GetMenuItemInfo(hSysMenu, (uint) cnt, true, info))
                {
                    break;
                }

                // Only the item id is compared, so a changed menu text does not stop the entry
                // from being found.
                if (info.wID == Mymenu2)
                {
                    delete = cnt;
                    break;
                }

                cnt++;
            }

            if (delete > -1)
            {
                // The first call removes the entry and the separator slides into its position, so
                // the second call removes the separator.
                NativeMethods.RemoveMenu(hSysMenu, (uint) delete, (uint)(NativeMethods.MenuFlags.MF_BYPOSITION | NativeMethods.MenuFlags.MF_REMOVE));
                NativeMethods.RemoveMenu(hSysMenu, (uint) delete, (uint)(NativeMethods.MenuFlags.MF_BYPOSITION | NativeMethods.MenuFlags.MF_REMOVE));
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// The components container is disposed first, then CleanUp runs only for disposing calls,
        /// and the base form is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            if (disposing)
            {
                CleanUp();
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Builds the tray icon and its context menu and binds each item to its handler, with the
        /// Away item holding a submenu for SetBack and SetAway, and sets the form up as a centered
        /// 1366 by 768 MDI container that accepts dropped data, suspending layout until every item
        /// is set.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenuStrip = new CustomContextMenu();
			this.customMenuItem5 = new CustomMenuItem();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.customMenuItem1 = new CustomMenuItem();
			this.customMenuItem7 = new CustomMenuItem();
			this.customMenuItem3 = new CustomMenuItem();
			this.customMenuItem6 = new CustomMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.customMenuItem4 = new CustomMenuItem();
			this.toolStripSeparator3 = new ToolStripSeparator();
			this.customMenuItem8 = new CustomMenuItem();
			this.customMenuItem9 = new CustomMenuItem();
			this.customMenuItem10 = new CustomMenuItem();
			this.customMenuItem11 = new CustomMenuItem();
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.toolStripContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// notifyIcon
			// 
			this.notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
			this.notifyIcon.Tag = "";
			this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIconOnClick);
			this.notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIconOnDoubleClick);
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenu1OnPopup);
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.customMenuItem5,
            this.toolStripSeparator2,
            this.customMenuItem1,
            this.customMenuItem7,
            this.customMenuItem3,
            this.customMenuItem6,
            this.customMenuItem9,
            this.toolStripSeparator1,
            this.customMenuItem4,
            this.toolStripSeparator3,
            this.customMenuItem8});
			// 
			// customMenuItem5
			// 
			this.customMenuItem5.Text = Language.ShowHide;
			this.customMenuItem5.Click += new System.EventHandler(this.MainFormToggleDisplay);
			// 
			// customMenuItem1
			// 
			this.customMenuItem1.Text = Language.ServerList;
			this.customMenuItem1.Click += new System.EventHandler(this.OpenServerList);
			// 
			// customMenuItem7
			// 
			this.customMenuItem7.Text = Language.Options;
			this.customMenuItem7.Click += new System.EventHandler(this.OpenOptions);
			// 
			// customMenuItem3
			// 
			this.customMenuItem3.Text = Language.EditAliases;
			this.customMenuItem3.Click += new System.EventHandler(this.OpenAliases);
			// 
			// customMenuItem6
			// 
			this.customMenuItem6.Text = Language.EditScripts;
			this.customMenuItem6.Click += new System.EventHandler(this.OpenScripts);
			// 
			// customMenuItem4
			// 
			this.customMenuItem4.Name = "Windows";
			this.customMenuItem4.Text = Language.Windows;
			// 
			// customMenuItem8
			// 
			this.customMenuItem8.Text = Language.Exit;
			this.customMenuItem8.Click += new System.EventHandler(this.MainFormExit);
			// 
			// customMenuItem9
			// 
			this.customMenuItem9.Text = Language.Away;
			this.customMenuItem9.DropDownItems.Add(this.customMenuItem10);
			this.customMenuItem9.DropDownItems.Add(this.customMenuItem11);
			// 
			// customMenuItem10
			// 
			this.customMenuItem10.Text = Language.Online;
			this.customMenuItem10.Click += new System.EventHandler(this.SetBack);
			// 
			// customMenuItem11
			// 
			this.customMenuItem11.Text = Language.Away;
			this.customMenuItem11.Click += new System.EventHandler(this.SetAway);
			// 
			// toolStripContainer1
			// 
			// 
			// toolStripContainer1.ContentPanel
			// 
			this.toolStripContainer1.ContentPanel.Enabled = false;
			this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(290, 178);
			this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.Size = new System.Drawing.Size(290, 203);
			this.toolStripContainer1.TabIndex = 10;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// MainForm
			// 
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Name = "MainForm";
			this.AllowDrop = true;
			this.Size = new System.Drawing.Size(1366, 768);
			this.IsMdiContainer = true;
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
