/*
 * Keeps one Server object per server window name and connects those connections to the main form.
 * Add builds a Server from the global Options and hooks its lookup, connect, read, write,
 * disconnect, lag and channel-list events to handlers here, with read lines going straight to the
 * input parser. Remove unhooks those handlers and disposes the server. Connect, Disconnect,
 * SendRaw and the getters look the name up in the dictionary and do nothing, or return a default,
 * when it is missing. Once a network name is known, SetNetworkName joins auto-join and cached
 * channels, flushes buffered log lines and restores the saved window layout. Most toolbar, status
 * bar and message updates go through mainForm.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AdiIRC.API;
using ZensaLix.GUI;
using AdiIRC.Properties;

namespace ZensaLix
{
    /// <summary>
    /// Uses the dispose pattern with a finalizer. Only an explicit Dispose disconnects the servers;
    /// the finalizer path does nothing.
    /// </summary>
    public class ServerControl : IDisposable
    {
        #region Events

        /// <summary>
        /// Raised only through the protected OnChannelListChanged method below. Channel-list
        /// changes reported by a Server go to ToggleChannelList, not to this event.
        /// </summary>
        public event EventHandler<ChannelListChangedEventArgs> ChannelListChanged;
        /// <summary>
        /// Raised only through the protected OnReadLine method. Server read lines are routed to the
        /// input parser in Add and do not pass through this event.
        /// </summary>
        public event EventHandler<ReadLineEventArgs> ReadLine;
        /// <summary>
        /// Raised by the protected OnWriteLine(WriteLineEventArgs) overload. This is a different
        /// method from the private OnWriteLine(object, WriteLineEventArgs) that handles Server
        /// write events.
        /// </summary>
        public event EventHandler<WriteLineEventArgs> WriteLine;

        #endregion

        #region Properties

        // Collection of servers
        public Dictionary<string, Server> Servers
        {
            // Returns the live dictionary itself, not a copy. Entries added or removed through it
            // skip the event hooking and unhooking that Add and Remove perform.
            get { return servers; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The form supplies window lookup, the toolbar, the status bar, the message output, the
        /// raw log and the Invoke target for UI updates.
        /// </summary>
        private readonly MainForm mainForm;
        /// <summary>
        /// Keys are server window names and use the default case-sensitive comparer.
        /// ConnectionChanged, SetNetworkName and OnLagChanged compare the selected window name
        /// against a server name ignoring case.
        /// </summary>
        private readonly Dictionary<string, Server> servers = new Dictionary<string, Server>();

        #endregion

        #region Constructor

        /// <summary>
        /// No servers exist until Add is called.
        /// </summary>
        public ServerControl(MainForm mainForm)
        {
            this.mainForm = mainForm;
        }

        /// <summary>
        /// Calls Dispose(false), which skips the disconnect branch, so finalization does not touch
        /// the servers.
        /// </summary>
        ~ServerControl()
        {
            Dispose(false);
        }

        #endregion

        #region Server Methods

        // Get a server based on window name
        public Server GetServer(string window)
        {
            // Returns null for an unknown window instead of throwing.
            if (!servers.ContainsKey(window)) return null;
            else
            {
                return servers[window];
            }
        }

        // Adds a new server
        public void Add(string window)
        {
            // If a server with this name already exists, it is disconnected without sending QUIT
            // and removed before the new one takes its key, so servers.Add at the end cannot fail
            // on a duplicate key.
            if (servers.ContainsKey(window))
            {
                Disconnect(window, false, string.Empty);
                servers.Remove(window);
            }
            var server = new Server(window);
            // Each text option falls back to a fixed default when it is empty or only whitespace.
            // The check trims the option, but the untrimmed value is what gets stored: "  bob " is
            // kept with its spaces, while "   " becomes "Nick". Trim is called on the option
            // directly.
            server.Nick = !string.IsNullOrEmpty(Options.Nick.Trim()) ? Options.Nick : "Nick";
            server.PrefNick = !string.IsNullOrEmpty(Options.Nick.Trim()) ? Options.Nick : "Nick";
            // The second preferred nick comes from the alternate-nick option and uses its own
            // default, "Nick2".
            server.PrefNick2 = !string.IsNullOrEmpty(Options.AlternateNick.Trim()) ? Options.AlternateNick : "Nick2";
            server.RealName = !string.IsNullOrEmpty(Options.RealName.Trim()) ? Options.RealName : "RealName";
            server.UserNick = !string.IsNullOrEmpty(Options.UserNick.Trim()) ? Options.UserNick : "UserNick";
            // Retry and reconnect settings are copied from Options once, at creation. Later
            // changes to Options do not reach existing servers.
            server.AutoRetry = Options.AutoRetry;
            server.AutoRetrys = Options.AutoRetrys;
            server.AutoRetryDel = Options.AutoRetryTime;
            server.AutoReconnect = Options.AutoReconnect;
            // GetExternalIp reads back this per-server copy.
            server.ExternalIp = Options.ExternalIp;

            // Add handlers for the server lookup, connecting and connected
            server.OnLookingUp += OnLookingUp;
            // The connecting and connected handlers both end by refreshing the toolbar connect
            // button through ConnectionChanged.
            server.OnConnecting += OnConnecting;
            server.OnConnected += OnConnected;

            // Add handlers for the read, write events
            server.OnReadLine += mainForm.InputControl.ParseInput;
            // Resolves to the private handler overload, which forwards the line to plugins and to
            // the raw log.
            server.OnWriteLine += OnWriteLine;
            server.OnDisconnect += OnDisconnect;
            server.OnLagChanged += OnLagChanged;
            // The static ToggleChannelList stores the visibility setting in Options; it is not
            // tied to any one server.
            server.OnChannelListChanged += ToggleChannelList;
           
            // Add the server to the servers collection
            servers.Add(window, server);
        }

        // Remove a server
        public void Remove(string window)
        {
            // Each handler attached in Add is detached before the server is disposed, so the
            // disposed server no longer calls back into this object.
            if (servers.ContainsKey(window))
            {
                Server server = servers[window];

                // Remove handlers for the server lookup, connecting and connected
                server.OnLookingUp -= OnLookingUp;
                server.OnConnecting -= OnConnecting;
                server.OnConnected -= OnConnected;

                // Remove handlers for the read, write events
                server.OnReadLine -= mainForm.InputControl.ParseInput;
                server.OnWriteLine -= OnWriteLine;
                server.OnDisconnect -= OnDisconnect;
                server.OnLagChanged -= OnLagChanged;
                server.OnChannelListChanged -= ToggleChannelList;
                server.Dispose();

            }
            // Runs even when the key is absent; Dictionary.Remove then returns false and does
            // nothing.
            servers.Remove(window);        
        }

        // Connects a server
        public void Connect(string serverName)
        {
            // Unknown names are logged through Tools.SDebug and ignored.
            if (!servers.ContainsKey(serverName))
            {
                Tools.SDebug("Connect - server missing");
                return;
            }
            Server server = servers[serverName];
            // A connection that is live, still connecting or reconnecting is dropped first, so
            // Connect always starts a new attempt.
            if (server.IsConnected || server.IsConnecting || server.IsReconnecting)
                server.Disconnect(false);
            server.Connect();
        }

        // Disconnects a server
        public void Disconnect(string serverName, bool quit, string quitMsg)
        {
            // Does nothing for an unknown name.
            if (!servers.ContainsKey(serverName)) return;
            Server server = servers[serverName];
            // Also covers a null value stored under the key.
            if (server == null) return;
            // With quit set, only a QUIT line carrying the message is sent, and IsQutting and the
            // QuitSent time are recorded. The connection is not closed by this call. Without quit,
            // the connection is dropped at once with no QUIT.
            if (quit)
            {
                server.SendRaw("QUIT :" + quitMsg);
                server.IsQutting = true;
                server.QuitSent = DateTime.Now;
            }
            else server.Disconnect(false);
        }

        // disconnect all
        public void DisconnectAll(bool quit, string quitMsg)
        {
            // Does the same per-server work as Disconnect for every entry, but without the null
            // check.
            foreach (string serverName in servers.Keys)
            {
                Server server = servers[serverName];
                if (quit)
                {
                    server.SendRaw("QUIT :" + quitMsg);
                    server.IsQutting = true;
                    server.QuitSent = DateTime.Now;
                }
                else server.Disconnect(false);
            }
        }

        // Reconnects a server
        public void Reconnect(string serverName)
        {
            // Same body as Connect, except that an unknown name returns without logging.
            if (!servers.ContainsKey(serverName)) return;
            Server server = servers[serverName];
            if (server.IsConnected || server.IsConnecting || server.IsReconnecting)
                server.Disconnect(false);
            server.Connect();
        }

        // Is a server connected?
        public bool IsConnected(string serverName)
        {
            // "Connected" here also includes connecting and reconnecting, so a server in the
            // middle of a retry reports true.
            if (servers.ContainsKey(serverName))
            {
                Server server = servers[serverName];
                if (server.IsConnected || server.IsConnecting || server.IsReconnecting)
                    return true;
                else
                    return false;
            }
            return false;
        }

        // Send data to a server
        public void SendRaw(string msg, string serverName)
        {
            // Messages for an unknown name are dropped without any notice.
            if (!servers.ContainsKey(serverName)) return;
            Server server = servers[serverName];
            server.SendRaw(msg);
        }

        // Gets the external IP assigned to the specified server
        public string GetExternalIp(string serverName)
        {
            // For an unknown server, falls back to the global ExternalIp option, the same value
            // Add copies into new servers.
            if (servers.ContainsKey(serverName))
            {
                Server server = servers[serverName];
                return server.ExternalIp;
            }
            return Options.ExternalIp;
        }

        // Applies connection changes to the gui
        public void ConnectionChanged(string serverName, bool checkWin)
        {
            // Sets the toolbar connect button's tooltip and image to match the server state. With
            // checkWin true, the update happens only when this server owns the selected window;
            // with false, it always happens.
            try
            {
                string selectedWindow = mainForm.WindowControl.SelectedWindow;
                // Channel windows are named "channel¦server". For example, "#chat¦irc1" splits
                // into two parts and leaves "irc1", while a plain server window name stays as it
                // is.
                string[] splitName = selectedWindow.Split('¦');
                if (splitName.Length == 2)
                    selectedWindow = splitName[1];
                // The name comparison ignores case, so "IRC1" matches "irc1".
                if (!checkWin || String.Compare(selectedWindow, serverName, true) == 0)
                {
                    if (servers.ContainsKey(serverName))
                    {
                        Server server = servers[serverName];
                        if (server != null)
                        {
                            // A live, connecting or reconnecting server shows the Disconnect
                            // action. An idle server, or a name not in the dictionary (below),
                            // shows Connect.
                            if (server.IsConnected || server.IsConnecting || server.IsReconnecting)
                            {
                                // Skips the Invoke once the form is shutting down.
                                if (mainForm != null && !MainForm.Isclosing)
                                {
                                    mainForm.Invoke(
                                        (MethodInvoker) delegate
                                        {
                                            mainForm.ToolBar.Tsb1.ToolTipText = Language.Disconnect;
                                            mainForm.ToolBar.Tsb1.Image = Resources.disconnect;
                                        });
                                }
                            }
                            else
                            {
                                if (mainForm != null && !MainForm.Isclosing)
                                    mainForm.Invoke(
                                        (MethodInvoker) delegate
                                        {
                                            mainForm.ToolBar.Tsb1.ToolTipText = Language.Connect;
                                            mainForm.ToolBar.Tsb1.Image = Resources.connect;
                                        });
                            }
                        }
                    }
                    else
                    {
                        if (mainForm != null && !MainForm.Isclosing)
                            mainForm.Invoke(
                                (MethodInvoker) delegate
                                {
                                    mainForm.ToolBar.Tsb1.ToolTipText = Language.Connect;
                                    mainForm.ToolBar.Tsb1.Image = Resources.connect;
                                });
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception raised in the method, including one from Invoke, is logged and
                // swallowed.
                Tools.SDebug("ConnectionChanged: " + e.Message);
            }
        }

        // Disposes server control
        public void Dispose()
        {
            // Disconnects all servers, then suppresses the finalizer, which has nothing left to
            // do.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Sets the network for a server
        public void SetNetworkName(string server1, string name)
        {
            // Does nothing for an unknown server. The name is stored first, because the password
            // lookups below build their keys from server.Network.
            if (!servers.ContainsKey(server1)) return;
            Server server = servers[server1];
            // Set the network field
            server.Network = name;
            string s = server.Window;
            // Counts the join commands issued: one per auto-join entry, plus one for the batched
            // cached-channel JOIN. Individual JOINs sent with a saved password do not add to it. A
            // count of zero lets the channel list open at the end.
            int i = 0;
            // Join our auto-join channels
            if (server.AutoChannels.Count > 0)
            {
                i += server.AutoChannels.Count;
                // Sleep is in seconds, so Sleep 5 gives a 5000 ms interval. The tick handler stops
                // and disposes its own timer, so the join runs once.
                if (server.Sleep > 0)
                {
                    var sleepJoin = new Timer();
                    sleepJoin.Interval = server.Sleep*1000;
                    sleepJoin.Tick += (a, b) =>
                    {
                        // Looks the server up again by name, so nothing is sent if it was removed
                        // during the delay.
                        AutoLoadChannels(server1);
                        sleepJoin.Stop();
                        sleepJoin.Dispose();
                    };
                    sleepJoin.Start();
                }
                else AutoLoadChannels(server1);
            }

            // Join previously opened channels that were cached
            string tempJoinChans = string.Empty;
            // Reopens this server's cached channel windows, named "channel¦server". A channel with
            // a saved password under the lowercased "network¦channel" key is joined on its own
            // with that key. The rest are batched: "#a¦irc1" and "#b¦irc1" without passwords give
            // "JOIN :#a,#b".
            foreach (string window in mainForm.WindowControl.Windows.Keys)
            {
                string[] sp = window.Split('¦');
                if (sp.Length == 2 && String.Compare(server1, sp[1], true) == 0)
                {
                    if (Options.ChannelPasswords.ContainsKey(server.Network.ToLower() + '¦' + sp[0].ToLower()))
                    {
                        var pass = Options.ChannelPasswords[server.Network.ToLower() + '¦' + sp[0].ToLower()];
                        SendRaw("JOIN " + sp[0] + " " + pass, s);
                    }
                    else tempJoinChans += sp[0] + ",";
                }
            }
            // Drops the trailing comma left by the loop.
            if (tempJoinChans.EndsWith(",")) tempJoinChans = tempJoinChans.Substring(0, tempJoinChans.Length - 1);
            if (!string.IsNullOrEmpty(tempJoinChans.Trim()))
            {
                i += 1;
                SendRaw("JOIN :" + tempJoinChans, s);
            }
            // Log lines buffered before the network name was known are written now, using the name
            // for both Logline arguments. The buffer is then cleared so each line is written once.
            if (!string.IsNullOrEmpty(name) && server.LogBuffer.Count > 0)
            {
                for (int j = 0; j < server.LogBuffer.Count; j++)
                    mainForm.Tools.Logline(server.LogBuffer[j], name, name);
                server.LogBuffer.Clear();
            }

            //apply saved window sizes
            mainForm.Invoke(
                (MethodInvoker)
                delegate
                {
                    // A saved layout entry is keyed by the lowercased network name plus "|". Its
                    // value is "state|height|width|x|y" with an optional sixth detached flag, for
                    // example "normal|400|600|10|20|true". A field that does not parse becomes -1
                    // through Tools.ToInt.
                    FormWindow fw = mainForm.WindowControl.GetFormWindow(server1);
                    if (fw != null && name != null && Options.SaveChannels &&
                        Options.SavedWindows.ContainsKey(name.ToLower() + "|"))
                    {
                        var info = Options.SavedWindows[name.ToLower() + "|"];
                        var param = info.Split('|');
                        int x = Tools.ToInt(param[3], -1);
                        int y = Tools.ToInt(param[4], -1);
                        int width = Tools.ToInt(param[2], -1);
                        int height = Tools.ToInt(param[1], -1);
                        // Set size and location
                        fw.Size = new Size(width, height);
                        fw.RealHeight = height;
                        fw.RealWidth = width;
                        fw.Location = new Point(x, y);
                        fw.RealLocation = new Point(x, y);
                        // "normal" and "maximized" set WindowState. "minimized" uses a native
                        // ShowWindow call on the handle instead. Any other state value leaves the
                        // window state unchanged.
                        switch (param[0])
                        {
                                // Normal
                            case "normal":
                                fw.WindowState = FormWindowState.Normal;
                                break;
                                // Minimized
                            case "minimized":
                                NativeMethods.ShowWindow(fw.Handle, 0);
                                break;
                                // Maximized
                            case "maximized":
                                fw.WindowState = FormWindowState.Maximized;
                                break;
                        }
                        // A sixth field equal to "true", ignoring case, takes the window out of
                        // the MDI parent and shows it in the taskbar. Otherwise the window stays a
                        // child of mainForm.
                        if (param.Length > 5 && String.Compare(param[5], "true", true) == 0)
                        {
                            fw.MdiParent = null;
                            fw.ShowInTaskbar = true;
                        }
                        else
                        {
                            fw.MdiParent = mainForm;
                        }
                    }
                });

            // Open chanlist
            if (i == 0 && string.IsNullOrEmpty(server.Password) && Options.ShowChannelListStart)
            {
                // Reached only when no join was counted, the server has no password and the
                // start-up channel list option is on. An existing list of type 0 is closed and
                // rebuilt; a list of any other type is only focused.
                if (server.ChannelList == null)
                    server.ChannelList = new ChannelList(server, 0);
                else
                {
                    if (server.ChannelList.ChannelType == 0)
                    {
                        server.ChannelList.Close();
                        server.ChannelList = new ChannelList(server, 0);
                    }
                    else server.ChannelList.Focus();
                }
            }
        }

        // Gets the nework name for the specified server
        public string GetNetworkName(string server1)
        {
            // Returns null for an unknown server, and also before SetNetworkName has stored a
            // name.
            if (servers.ContainsKey(server1))
            {
                Server server = servers[server1];
                return server.Network;
            }
            return null;
        }

        // Gets the user prefix for a server
        public char[] GetPrefix(string window)
        {
            // Accepts a server window or a "channel¦server" name and uses the server part:
            // "#x¦irc1" resolves to "irc1". An empty name or an unknown server gets "+%@".
            if (string.IsNullOrEmpty(window)) return "+%@".ToCharArray();
            var sp = window.Split('¦');
            string s = sp.Length > 1 ? sp[1] : sp[0];
            if (servers.ContainsKey(s))
            {
                var server = servers[s];
                return server.UserPrefix.ToCharArray();
            }
            return "+%@".ToCharArray();
        }

        // Gets the channel prefix for a server
        public string GetChanPrefix(string window)
        {
            // Resolves the name the same way as GetPrefix. An empty name or an unknown server gets
            // "#".
            if (string.IsNullOrEmpty(window)) return "#";
            var sp = window.Split('¦');
            string s = sp.Length > 1 ? sp[1] : sp[0];
            if (servers.ContainsKey(s))
            {
                var server = servers[s];
                return server.ChannelPrefix;
            }
            return "#";
        }

        // Updates lag on the statusbar
        public void LagChanged(string server)
        {
            // Returns early when there is no form, the form is closing, the status bar is off, or
            // the lag label is hidden.
            if (mainForm == null) return;
            if (MainForm.Isclosing) return;
            if (!Options.ShowStatusBar || !mainForm.StatusBar.ToolStripStatusLabel3.Visible) return;
            if (servers.ContainsKey(server))
            {
                Server s = servers[server];
                // The label color follows fixed thresholds: over 150 ms is red, over 75 ms is
                // orange, anything else is green. A lag of 100 ms shows orange with the text
                // "<Lag> 100 ms"; Convert.ToInt32 rounds the milliseconds.
                if (s != null)
                    mainForm.Invoke(
                        (MethodInvoker)
                        delegate
                        {
                            // Update server lag toolbox on status bar
                            if (s.Lag.TotalMilliseconds > 150)
                                mainForm.StatusBar.ToolStripStatusLabel3.ForeColor = Color.Red;
                            else if (s.Lag.TotalMilliseconds > 75)
                                mainForm.StatusBar.ToolStripStatusLabel3.ForeColor = Color.Orange;
                            else mainForm.StatusBar.ToolStripStatusLabel3.ForeColor = Color.Green;

                            mainForm.StatusBar.ToolStripStatusLabel3.Text = Language.Lag + " " +
                                                                            Convert.ToInt32(s.Lag.TotalMilliseconds) +
                                                                            " ms";
                            mainForm.StatusBar.ToolStripStatusLabel3.ToolTipText = Language.Lag + " " +
                                                                                   Convert.ToInt32(s.Lag.
                                                                                                       TotalMilliseconds) +
                                                                                   " ms";
                        });
                else
                {
                    // These error fallbacks write to the label directly, without going through
                    // Invoke.
                    mainForm.StatusBar.ToolStripStatusLabel3.Text = Language.Lag + " 0 ms (err)";
                    mainForm.StatusBar.ToolStripStatusLabel3.ToolTipText = Language.Lag + " 0 ms";
                }
            }
            else
            {
                mainForm.StatusBar.ToolStripStatusLabel3.Text = Language.Lag + " 0 ms (err)";
                mainForm.StatusBar.ToolStripStatusLabel3.ToolTipText = Language.Lag + " 0 ms";
            }
        }

        #endregion

        #region Protected Methods

        // Fired when the show channel list setting changes
        protected virtual void OnChannelListChanged(ChannelListChangedEventArgs e)
        {
            // Copies nothing; it checks for subscribers and raises the event with this object as
            // the sender.
            if (ChannelListChanged != null)
                ChannelListChanged(this, e);
        }

        /// <summary>
        /// The event is raised only when at least one subscriber is attached.
        /// </summary>
        protected virtual void OnReadLine(ReadLineEventArgs e)
        {
            if (ReadLine != null)
                ReadLine(this, e);
        }

        protected virtual void OnWriteLine(WriteLineEventArgs e)
        {
            if (WriteLine != null)
                WriteLine(this, e);
        }

        /// <summary>
        /// Disconnects without sending QUIT. The servers stay in the dictionary and are not
        /// disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disconnect all servers
                DisconnectAll(false, string.Empty);
            }
        }

        #endregion

        #region Private Methods

        // Toggles the show chan channel setting
        private static void ToggleChannelList(object sender, ChannelListChangedEventArgs e)
        {
            // Both branches set ShowChannelList in memory. IsJoin only decides which setting is
            // persisted: "CONF_chanliststart" or "CONF_chanlist".
            if (e.IsJoin)
            {
                Options.ShowChannelList = e.Visible;
                Options.ToggleOption("CONF_chanliststart", e.Visible.ToString(), string.Empty, string.Empty);
            }
            else
            {
                Options.ShowChannelList = e.Visible;
                Options.ToggleOption("CONF_chanlist", e.Visible.ToString(), string.Empty, string.Empty);
            }
        }

        // Updates the lag display when the selected server's lag changes
        private void OnLagChanged(object sender, EventArgs e)
        {
            // Reacts only when the sender owns the selected window, compared without the channel
            // part and ignoring case. This keeps the status bar showing the visible server's lag.
            Server server = (Server) sender;
            if (server == null) return;
            string window = mainForm.WindowControl.SelectedWindow;
            string[] split = window.Split('¦');
            if (split.Length == 2) window = split[1];
            if (String.Compare(window, server.Window, true) == 0) LagChanged(server.Window);
        }

        #endregion

        #region Auto join-channel methods

        /// <summary>
        /// Auto-join entries are either "channel" or "channel key". For a keyed entry, the key is
        /// stored or overwritten in Options.ChannelPasswords under the lowercased "network¦channel"
        /// and the channel is joined on its own. Plain entries are batched. For example, ["#a k",
        /// "#b", "#c"] sends "JOIN #a k" and then "JOIN #b,#c". Only the first two words of an
        /// entry are used.
        /// </summary>
        private void AutoLoadChannels(string server1)
        {
            if (!servers.ContainsKey(server1)) return;
            Server s = servers[server1];
            string window = s.Window;
            string temp = string.Empty;
            for (int i = 0; i < s.AutoChannels.Count; i++)
            {
                var info = s.AutoChannels[i].Trim().Split(' ');
                if (info.Length > 1)
                {
                    // Channel needs a password
                    if (!string.IsNullOrEmpty(info[0].Trim()))
                    {
                        if (!Options.ChannelPasswords.ContainsKey(s.Network.ToLower() + '¦' + info[0].ToLower()))
                            Options.ChannelPasswords.Add(s.Network.ToLower() + '¦' + info[0].ToLower(), info[1]);
                        else
                            Options.ChannelPasswords[s.Network.ToLower() + '¦' + info[0].ToLower()] = info[1];
                        SendRaw("JOIN " + info[0] + " " + info[1], window); // Send the JOIN
                    }
                }
                else
                {
                    // Channel doesn't need password
                    if (!string.IsNullOrEmpty(s.AutoChannels[i].Trim()))
                        temp += s.AutoChannels[i].Trim() + ",";
                }
            }
            // Cleans up the batch: collapses one level of doubled commas, removes the trailing
            // comma and never sends a lone ",".
            temp = temp.Trim().Replace(",,", ",");
            if (temp.EndsWith(","))
                temp = temp.Substring(0, temp.Length - 1);
            if (!string.IsNullOrEmpty(temp.Trim()) && temp.Trim() != ",")
                SendRaw("JOIN " + temp.Trim(), window);
            // Clearing the list means a later SetNetworkName call will not join these channels
            // again.
            s.AutoChannels.Clear();
        }

        #endregion

        #region Server Events

        // Reports that the server is being connected to
        private void OnConnecting(object sender, EventArgs e)
        {
            // Returns when there is no sender or form. Plugins are notified first; a plugin
            // exception is shown in a message box and does not stop the rest. A "connecting to
            // host, IP and port" line is then written to the server window, and the toolbar is
            // refreshed if this server is selected.
            Server server = (Server) sender;
            if (server == null || mainForm == null) return;

            // Tell plugins we are connecting to the server
            if (MainForm.PluginHost != null)
            {
                try
                {
                    MainForm.PluginHost.SendConnect(server);
                }
                catch (Exception ex)
                {
                    RtlAwareMessageBox.Show(string.Format(Language.Plugin0CausedAnError1, ex.Source, ex.GetBaseException()), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            mainForm.Invoke((MethodInvoker) delegate
                                                {
                                                    mainForm.Messages.Insert(null,
                                                                             string.Format(Language.ConnectingTo01Port2,
                                                                                           server.Host,
                                                                                           server.HostIP,
                                                                                           server.Port),
                                                                             server.Window, 5, false, -1, DateTime.Now);
                                                });
            ConnectionChanged(server.Window, true);
        }

        // Reports that the host is being looked up
        private void OnLookingUp(object sender, EventArgs e)
        {
            // Writes a "looking up host" line to the server window, through Invoke.
            Server server = (Server) sender;
            if (server != null && mainForm != null)
                mainForm.Invoke((MethodInvoker) delegate
                                                    {
                                                        mainForm.Messages.Insert(null,
                                                                                 string.Format(Language.LookingUp0,
                                                                                               server.Host), server.Window,
                                                                                 5, false, -1, DateTime.Now);
                                                    });
        }

        /// <summary>
        /// Sends IRC registration as soon as the socket connects: PASS when a password is set, then
        /// USER with the user nick and real name, then NICK. The PASS line has to come before the
        /// other two.
        /// </summary>
        private void OnConnected(object sender, EventArgs e)
        {
            Tools.SDebug("OnConnected running");
            Server server = (Server) sender;
            if (server != null)
            {
                Tools.SDebug("OnConnected server = ok");
                // Send PASS
                if (!string.IsNullOrEmpty(server.Password))
                    server.SendRaw("PASS " + server.Password);
                server.SendRaw("USER " + server.UserNick + " 2 3 :" + server.RealName);
                server.SendRaw("NICK " + server.Nick); // Send NICK 
                // Refreshes the toolbar only if this server is the selected window.
                ConnectionChanged(server.Window, true);
                Tools.SDebug("OnConnected server = ok, sent login info");
            }
            else Tools.SDebug("OnConnected server = not ok");
        }

        // Handles the disconnection
        private void OnDisconnect(object sender, EventArgs e)
        {
            // Skipped entirely while the form is closing. Plugins are notified first, with the
            // same message-box handling for plugin errors as on connect.
            Server server = (Server) sender;
            if (server == null || mainForm == null || MainForm.Isclosing) return;

            // Tell plugins we have been disconnected from the server
            if (MainForm.PluginHost != null)
            {
                try
                {
                    MainForm.PluginHost.SendDisconnect(server);
                }
                catch (Exception ex)
                {
                    RtlAwareMessageBox.Show(string.Format(Language.Plugin0CausedAnError1, ex.Source, ex.GetBaseException()), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Copies the window name into a local so the Invoke delegate below uses it.
            string server1 = server.Window;
            mainForm.Invoke((MethodInvoker) delegate
                                                {
                                                    mainForm.Messages.Insert(null, Language.Disconnected, server1, 5,
                                                                             false, -1, DateTime.Now);
                                                });

            // Posts "Disconnected" to every "channel¦server" window of this server. This match is
            // case-sensitive, unlike the selected-window checks elsewhere. Channel windows are
            // also passed to ToggleActive.
            foreach (string window in mainForm.WindowControl.Windows.Keys)
            {
                var sp = window.Split('¦');
                if (sp.Length == 2 && sp[1] == server1)
                {
                    // Fresh locals in each iteration give each Invoke delegate its own window name
                    // and parts.
                    string[] param = sp;
                    string s = window;
                    mainForm.Invoke((MethodInvoker) delegate
                                            {
                                                if (Tools.IsChan(param[0]))
                                                    mainForm.WindowControl.ToggleActive(s);
                                                mainForm.Messages.Insert(null, Language.Disconnected, s, 5, false, -1,
                                                                         DateTime.Now);
                                            });
                }
            }
            // Refreshes the toolbar only if this server is the selected window.
            ConnectionChanged(server.Window, true);
        }

        // Reports data sent to the server to plugins and the raw log
        private void OnWriteLine(object sender, WriteLineEventArgs e)
        {
            // Tell plugins we sent data to the server
            if (MainForm.PluginHost != null)
            {
                // Every line written to a server is passed to plugins, then added to the raw log
                // marked as outgoing, provided the raw log exists and the line is not empty.
                try
                {
                    MainForm.PluginHost.SendData(e.Server, e.Line);
                }
                catch (Exception ex)
                {
                    // A plugin error is shown to the user, and the raw log step still runs
                    // afterwards.
                    RtlAwareMessageBox.Show(string.Format(Language.Plugin0CausedAnError1, ex.Source, ex.GetBaseException()), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Add plain logging
            if (mainForm != null && mainForm.RawLog != null && !string.IsNullOrEmpty(e.Line))
                mainForm.RawLog.Invoke(
                    (MethodInvoker) delegate { mainForm.RawLog.AddLine(e.Server.Window, e.Line, true); });
        }
        #endregion
    }
}
