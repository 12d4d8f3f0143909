/*
 * Handles window messages from other processes that pass text through a named shared memory
 * mapping: either running the text as typed input in a window, or evaluating it as identifiers and
 * writing the result back into the same mapping. The rest of the file holds main-form services.
 * These include disabling the main window while other forms block it, tray icon flashing and
 * tooltip text, and tip notifications shown as toasts or as stacked taskbar notifiers. They also
 * cover shutdown and restart, and building or reusing a Server and recording it in the server
 * history. Tool windows are kept in form fields and reused when they already exist, so each opens
 * only one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Toasts;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Identd;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.MediaPlayers;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using Shortcuts = ZensaLix.Options.Shortcuts;

namespace ZensaLix.GUI
{
    internal sealed partial class MainForm : DarkModeForm
    {
        /// <summary>
        /// Reads the text from the mapping up to the first zero byte, decodes and trims it, and
        /// hands it to InputEnter.Execute as if it were typed in formWindow. m.Result is set to 1
        /// only when that completes; any exception is logged and leaves Result unchanged. Example:
        /// WParam 10 has both bit 8 and bit 2 set, so the text is decoded as UTF-16 and sent with
        /// the ctrl-enter flag.
        /// </summary>
        internal static void ExternalMessage(FormWindow formWindow, ref Message m)
        {
            // With no target window the mapping is never opened and the message is left
            // unanswered.
            if (formWindow == null)
                return;
            var encoding = Encoding.ASCII;
            // Bit 8 of WParam selects UTF-16 (Encoding.Unicode); otherwise the bytes are decoded
            // as ASCII.
            if ((m.WParam.ToInt32() & 8) == 8)
                encoding = Encoding.Unicode;
            try
            {
                // The mapping name is a fixed prefix plus the decimal LParam when it is nonzero,
                // or the bare prefix when LParam is zero. OpenExisting throws when no such mapping
                // exists, which ends in the catch below.
                using (var mmf = MemoryMappedFile.OpenExisting("mIRC" + (m.LParam != IntPtr.Zero ? m.LParam.ToString() : string.Empty), MemoryMappedFileRights.ReadWrite))
                {
                    var allBytes = new List<byte>();
                    using (var s = mmf.CreateViewStream())
                    {
                        int len;
                        var buffer = new byte[4096];
                        // Copies the whole view in 4096-byte chunks, so the array holds the full
                        // view and not only the message.
                        while ((len = s.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            for (var i = 0; i < len; i++)
                                allBytes.Add(buffer[i]);
                        }
                        s.Position = 0;
                        var array = allBytes.ToArray();
                        var pos = array.Length;
                        for (var i = 0; i < array.Length; i++)
                        {
                            // The message ends at the first zero byte; with no zero byte the whole
                            // view is decoded.
                            if (array[i] != 0) continue;
                            pos = i;
                            break;
                        }
                        // Whitespace is trimmed first, then any CR and LF characters left at
                        // either end.
                        var msg = encoding.GetString(array, 0, pos).Trim().Trim('\r', '\n');
                        // Bit 2 of WParam is passed on as the ctrl-enter flag.
                        var ctrlEnter = (m.WParam.ToInt32() & 2) == 2;
                        var channel = Scripting.FindChannel(formWindow);
                        InputEnter.Execute(ctrlEnter, msg, formWindow, channel, true);
                        // A nonzero Result tells the sending process the message was handled.
                        m.Result = new IntPtr(1);
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.SDebug("ExternalMessage: " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike ExternalMessage, this one runs without a window. The first line of the mapped
        /// text is parsed as identifiers and evaluated in a fresh Script. The result is then
        /// written back over the same view, so the caller reads the answer from the mapping it
        /// supplied.
        /// </summary>
        internal static void ExternalEvaluate(FormWindow formWindow, ref Message m)
        {
            var encoding = Encoding.ASCII;
            if (m.LParam == new IntPtr(8))
                encoding = Encoding.Unicode;
            try
            {
                // Same mapping name rule as ExternalMessage: fixed prefix plus LParam when
                // nonzero.
                using (var mmf = MemoryMappedFile.OpenExisting("mIRC" + (m.LParam != IntPtr.Zero ? m.LParam.ToString() : string.Empty), MemoryMappedFileRights.ReadWrite))
                {
                    var allBytes = new List<byte>();
                    using (var s = mmf.CreateViewStream())
                    {
                        int len;
                        var buffer = new byte[4096];
                        while ((len = s.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            for (var i = 0; i < len; i++)
                                allBytes.Add(buffer[i]);
                        }
                        // The read loop left the stream at the end of the view; rewinding is
                        // required so the result written below starts at offset 0.
                        s.Position = 0;
                        var array = allBytes.ToArray();
                        var pos = array.Length;
                        for (var i = 0; i < array.Length; i++)
                        {
                            // Only the first line is evaluated: the scan stops at the first CR
                            // (13), LF (10) or NUL (0). With none found the whole view is used.
                            if (array[i] != 13 && array[i] != 10 && array[i] != 0) continue;
                            pos = i;
                            break;
                        }
                        var msg = encoding.GetString(array, 0, pos).Trim();
                        // The script gets an empty core script. When formWindow is null it gets an
                        // empty window name and a null server, so identifiers run without a window
                        // or connection context.
                        var script = new Script(new CoreScript(string.Empty))
                                         {
                                             Window = formWindow == null ? string.Empty : formWindow.Name,
                                             Server = formWindow == null ? null : formWindow.Server,
                                             Channel = Scripting.FindChannel(formWindow),
                                             BinaryVariables = Dlls.BinVars
                                         };
                        var tokens = MetaIdentifiers.ParseIdentifiers(msg, false, false, null, 1, false);
                        var data = Scripting.ExecuteIdentifiersWrapper(script, 1, tokens);
                        // The result is encoded with the same encoding that was used to read the
                        // request.
                        var dataBytes = encoding.GetBytes(data);
                        allBytes.Clear();
                        allBytes.AddRange(dataBytes);
                        // The output is padded with zeros or truncated to exactly the view length.
                        // The write therefore clears any leftover request bytes and never runs
                        // past the view. Example: a 4096-byte view and a 10-byte result give 10
                        // result bytes plus 4086 zeros. A result longer than the view is cut off
                        // with no terminating zero.
                        while (allBytes.Count < array.Length)
                            allBytes.Add(0);
                        while (allBytes.Count > array.Length)
                            allBytes.RemoveAt(allBytes.Count - 1);
                        s.Write(allBytes.ToArray(), 0, allBytes.Count);
                    }
                }
                // Set only after the mapping is closed and only when nothing threw.
                m.Result = new IntPtr(1);
            }
            catch (Exception ex)
            {
                Tools.SDebug("ExternalEvaluate: " + ex.Message);
            }
        }

        /// <summary>
        /// Flips the toolbar lock and persists it under Misc/LockBars as "True" or "False".
        /// </summary>
        internal static void ToggleBars(object sender, EventArgs e)
        {
            General.LockToolbars = !General.LockToolbars;
            Files.SaveConfig("Misc", "LockBars", General.LockToolbars.ToString());
        }

        /// <summary>
        /// Forms are tracked without duplicates. The main window is natively disabled whenever at
        /// least one blocking form is listed, so after an add it is always disabled.
        /// </summary>
        internal void AddBlockingForm(Form form)
        {
            if (!blockingForms.Contains(form))
                blockingForms.Add(form);
            NativeMethods.SetNativeEnabled(blockingForms.Count == 0, Handle);
        }

        /// <summary>
        /// The main window is enabled again only when the last blocking form is removed. Removing a
        /// form that is not listed just reapplies the current state.
        /// </summary>
        internal void RemoveBlockingForm(Form form)
        {
            if (blockingForms.Contains(form))
                blockingForms.Remove(form);
            NativeMethods.SetNativeEnabled(blockingForms.Count == 0, Handle);
        }

        /// <summary>
        /// The flashing timer runs while icon animation is on or any window is flashing, and stops
        /// only when neither holds. The loop returns at the first flashing window.
        /// </summary>
        internal void ToggleFlashingTimer()
        {
            if (animateIcon)
            {
                flashingTimer.Enabled = true;
                return;
            }
            foreach (var window in WindowControl.Windows)
            {
                if (!window.IsFlashing) continue;
                flashingTimer.Enabled = true;
                return;
            }
            flashingTimer.Enabled = false;
        }

        internal void UpdateNotifyIconText()
        {
            if (notifyIcon == null) return;
            // Keeps at most the first 63 characters of the title text, because NotifyIcon rejects
            // tooltip text longer than its limit.
            notifyIcon.Text = WindowOptions.TitlebarText.Length > 63 ? WindowOptions.TitlebarText.Substring(0, 63) : WindowOptions.TitlebarText;
        }

        /// <summary>
        /// Shows a tip for an event in the named window. delay is in seconds. No tip is shown while
        /// closing, when the app is focused and FocusedTips is on (CopyText tips are still shown),
        /// or when the mask is ignored for tips. Otherwise toasts are used when enabled. Failing
        /// that, taskbar notifiers are stacked upward from the working area's bottom, and a repeat
        /// title for the same window is merged into the newest one.
        /// </summary>
        internal void ShowTip(int delay, string title, string text, string window, Enums.TipsItem tipsItem, string mask, Server server)
        {
            if (IsClosing) return;
            var formWindow = WindowControl.GetFormWindow(window);
            // The ignore check gets the channel name only when the tip belongs to a channel
            // window; other windows pass an empty string.
            if ((AppActive && TipsOptions.FocusedTips && tipsItem != Enums.TipsItem.CopyText) || IrcClient.CheckIgnore(mask, Enums.IgnoreFlags.Tips, server, formWindow != null && formWindow.WindowType == Enums.WindowType.Channel ? formWindow.WindowName : string.Empty, string.Empty))
                return;
            // Toast arguments carry the connection id and window name as "server=...&window=...".
            // Server windows and tips without a window leave the window part empty, and tips
            // without a server leave the server part empty.
            if (ToastManager.UseToasts)
            {
                var serverId = string.Empty;
                var windowName = string.Empty;
                if (formWindow != null)
                {
                    if (formWindow.Server != null)
                        serverId = formWindow.Server.ConnectionId;
                    if (formWindow.WindowType != Enums.WindowType.Server)
                        windowName = formWindow.WindowName;
                }
                var request = new ToastRequest
                                  {
                                      ToastTitle = Strip(Strings.StripAll(title)),
                                      ToastBodyList = new[] { Strip(Strings.StripAll(text)) },
                                      ToastAudio = ToastAudio.Default,
                                      Arguments = "server=" + serverId + "&window=" + windowName,
                                      ToastLogoFilePath = ToastManager.GetIconPath()
                                  };
                ToastManager.ShowAsync(request);
                return;
            }
            // Tips with no window use id 0, which also takes part in the merge check below.
            var windowId = formWindow?.WindowId ?? 0;
            var workingArea = TipsOptions.GetWorkingArea();
            // Each open notifier shrinks the working area by its height plus a 4-pixel gap, so the
            // new one appears above them. Example: two 80-pixel notifiers reduce the height by
            // 168.
            foreach (TaskbarNotifier notifier in taskbarNotifiers)
                workingArea.Height -= (notifier.ActualHeight + 4);
            // If the newest notifier has the same title (case-insensitive) and window id, the text
            // is appended to it instead. This happens only while the combined line count stays at
            // 30 or less. Example: 25 shown lines plus 6 new ones makes 31, so a new notifier is
            // created instead.
            if (taskbarNotifiers.Count > 0 && Strings.Compare(taskbarNotifiers[taskbarNotifiers.Count - 1].OrgTitle, title, true) && taskbarNotifiers[taskbarNotifiers.Count - 1].WindowId == windowId)
            {
                int shownLineCount = taskbarNotifiers[taskbarNotifiers.Count - 1].Text.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Length;
                int newLineCount = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None).Length;
                if (shownLineCount + newLineCount <= 30)
                {
                    taskbarNotifiers[taskbarNotifiers.Count - 1].AddText(text, false);
                    return;
                }
            }
            var item = new TaskbarNotifier();
            taskbarNotifiers.Add(item);
            item.Show(title, text, delay * 1000, Files.IconToImage(Icons.MainIcon), windowId, formWindow?.Server, tipsItem, workingArea.Bottom - 5, workingArea);
            // When the queue limit is exceeded, only the oldest notifier is closed on each call.
            if (taskbarNotifiers.Count > TipsOptions.QueueTips)
            {
                taskbarNotifiers[0].Close();
            }
            // The fullscreen check timer is started once and left running across later tips.
            if (TipsOptions.FullscreenTips && !checkFullscreen.Enabled)
                checkFullscreen.Start();
        }

        /// <summary>
        /// Removes control characters 0x00 to 0x1F except LF (0x0A) and CR (0x0D), so line breaks
        /// survive in toast text. Tab (0x09) is removed too.
        /// </summary>
        private string Strip(string text)
        {
            return Regex.Replace(text, @"[\x00-\x09\x0B\x0C\x0E-\x1F]", string.Empty);
        }

        /// <summary>
        /// IsClosing is set first so that tip and other handlers that check it stop reacting while
        /// the connections drop. The order is: disconnect all with the quit message, then save
        /// settings, then exit.
        /// </summary>
        internal void ShutDown(string quit)
        {
            IsClosing = true;
            Options.Options.MainForm.IrcCore.DisconnectAll(true, quit);
            SaveOnExit();
            Application.Exit();
        }

        /// <summary>
        /// With ask set, a false result from CloseAllForms cancels the restart before anything
        /// changes. An empty fileName restarts the current executable through Application.Restart.
        /// Otherwise the named file under RunDir is started with the current arguments, and the app
        /// exits whether or not that start succeeded.
        /// </summary>
        internal void RestartZensaLix(string fileName, string quitmessage, bool ask)
        {
            if (ask && !CloseAllForms())
                return;

            Tools.SDebug("Restart: " + fileName + " - " + Application.ExecutablePath + " - " + RunDir);

            IsClosing = true;
            IsRestarting = true;
            if (ircCore != null)
                ircCore.DisconnectAll(true, quitmessage);
            SaveOnExit();
            if (string.IsNullOrEmpty(fileName))
            {
                try
                {
                    // Deleting the NTFS Zone.Identifier stream clears the downloaded-file mark
                    // before relaunch. Any failure, including a missing stream, is ignored.
                    NativeMethods.DeleteFile(Application.ExecutablePath + ":Zone.Identifier");
                }
                catch { }
                Application.Restart();
                Application.ExitThread();
                return;
            }
            // A non-empty fileName is resolved against RunDir before it is started.
            fileName = Files.Combine(RunDir, fileName);
            Tools.SDebug("Restart2: " + fileName);

            try
            {
                try
                {
                    NativeMethods.DeleteFile(fileName + ":Zone.Identifier");
                }
                catch { }
                Process.Start(fileName, Program.FormatArgs().Trim(' '));
            }
            catch (Exception e)
            {
                // A failed start is reported to the user, but the app still exits just below.
                RtlAwareBox.Show(string.Format(@"There was an error restarting ZensaLix ({0}) please try run ZensaLix again manually.", e.Message), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Application.Exit();
        }

        /// <summary>
        /// Shuts down like a restart, with an empty quit message. It then starts the update
        /// program, passing RunDir through Strings.Qt, then "-version" and the version, then the
        /// current arguments. Example: version 2.1 yields "&lt;RunDir via Qt&gt; -version 2.1
        /// &lt;args&gt;" with outer spaces trimmed.
        /// </summary>
        internal void RestartZensaLixForUpdate(string fileName, string version)
        {
            Tools.SDebug("UpdateRestart: " + fileName);

            IsClosing = true;
            IsRestarting = true;
            if (ircCore != null)
                ircCore.DisconnectAll(true, string.Empty);
            SaveOnExit();
            try
            {
                try
                {
                    NativeMethods.DeleteFile(fileName + ":Zone.Identifier");
                }
                catch { }
                Process.Start(fileName, (Strings.Qt(RunDir) + " -version " + version + " " + Program.FormatArgs()).Trim(' '));
            }
            catch (Exception e)
            {
                RtlAwareBox.Show(string.Format(@"There was an error starting the update program ({0})", e.Message), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Application.Exit();
        }

        /// <summary>
        /// Short overload that fills the remaining settings with defaults. These are SSL protocol
        /// -1, the global certificate, both IPv4 and IPv6 without IPv6 priority, and password
        /// login. There is no custom proxy, so the 1080 port is not applied. All auto triggers are
        /// on and auto-joined channels are not minimized.
        /// </summary>
        internal Server ConnectWrap(string connectionId, string nick, string nick2, string usernick, string fullname, string password, List<Networks.NetworkServer> servers, List<string> autoCommands, List<string> autoChannels, bool log, int encoding, string connectString, bool connect, bool minimize, string xdccCommand)
        {
            return ConnectWrap(connectionId, nick, nick2, usernick, fullname, password, servers, autoCommands, autoChannels, log, encoding, connectString, connect, minimize, -1, true, string.Empty, true, true, false, Enums.LoginMethod.Pass, string.Empty, string.Empty, false, 0, IRC.Core.Proxy.ProxyType.None, 1080, string.Empty, string.Empty, string.Empty, xdccCommand, true, true, true, true, false);
        }

        /// <summary>
        /// Configures a Server from the first entry in servers and the given settings, connects it
        /// when connect is true, and records it in the server history. Returns null for an empty
        /// server list or when no Server can be obtained. A known connectionId reuses that server
        /// and disconnects it if it is active. Otherwise a new id, server window and server are
        /// created.
        /// </summary>
        internal Server ConnectWrap(string connectionId, string nick, string nick2, string usernick, string fullname, string password, List<Networks.NetworkServer> servers, List<string> autoCommands, List<string> autoChannels, bool log, int encoding, string connectString, bool connect, bool minimize, int sslProtocol, bool useGlobalCertificate, string certificate, bool ipv4, bool ipv6, bool prioritizeIpv6, Enums.LoginMethod loginMethod, string loginPassword, string loginUsername, bool customproxy, int useProxy, IRC.Core.Proxy.ProxyType proxyProtocol, int proxyPort, string proxyHostname, string proxyUsername, string proxyPassword, string xdccCommand, bool triggerAutoCommands, bool triggerAutoJoin, bool triggerOnConnect, bool triggerChannelList, bool minimizeChannels)
        {
            if (servers.Count == 0)
            {
                return null;
            }
            // servers[0] supplies host, port, SSL, network and password, which is why an empty
            // list is rejected above.
            var host = servers[0].Hostname;
            Server server;
            if (!string.IsNullOrEmpty(connectionId) && ircCore.Servers.ContainsKey(connectionId))
            {
                server = ircCore.Servers[connectionId];
                // A reused server drops its cached favicon and its window icon is reset.
                if (Icons.FavIconList.ContainsKey(server.Name))
                {
                    Icons.FavIconList.Remove(server.Name);
                    Icons.SetIcon(WindowControl.GetFormWindow(server.Name));
                }
                if (server.IsConnected || server.IsConnecting || server.IsReconnecting)
                    server.Disconnect(false);
            }
            else
            {
                WindowControl.ConnectionId++;
                connectionId = WindowControl.ConnectionId.ToString();
                if (minimize)
                {
                    Options.Options.WindowState.Add("\u0001" + connectionId, FormWindowState.Minimized);
                }

                WindowControl.AddWindow(connectionId, connectionId, string.Empty, true, Enums.WindowType.Server, host, connect);
                connectionId = "\u0001" + connectionId;
                server = ircCore.GetServer(connectionId);
            }
            if (server == null)
            {
                return null;
            }
            var formWindow = WindowControl.GetFormWindow(connectionId);
            if (formWindow != null)
                formWindow.Server = server;
            // A blank nick becomes "Nick". A blank user name falls back to the ident nick, or to
            // "ZensaLix" when that is blank too.
            if (string.IsNullOrEmpty(nick.Trim(' ')))
            {
                nick = "Nick";
            }
            if (string.IsNullOrEmpty(usernick.Trim(' ')))
            {
                usernick = string.IsNullOrEmpty(Identd.IdentNick.Trim(' ')) ? "ZensaLix" : Identd.IdentNick;
            }

            // The server list is replaced wholesale, so a reused server keeps none of its earlier
            // entries.
            server.Servers.Clear();
            
            for (var index = 0; index < servers.Count; index++)
                server.Servers.Add(servers[index]);

            server.SentJoinChannels = false;
            server.ConnectionSuccess = false;
            server.ConnectString = connectString;
            server.Nick = nick;
            server.PrefNick = nick;
            server.PrefNick2 = nick2;
            server.UserNick = usernick;
            server.RealName = fullname;
            server.SslProtocol = sslProtocol;
            server.Host = servers[0].Hostname.ToLower();
            server.HostTarget = servers[0].Hostname.ToLower();
            server.NetworkLabel = string.Empty;
            IrcCore.SetNetworkName(string.Empty, server);
            server.NetworkFromServer = string.Empty;
            server.UseAutoCommands = triggerAutoCommands;
            server.SkipJoin = !triggerAutoJoin;
            server.TriggerOnConnect = triggerOnConnect;
            server.TriggerChannelList = triggerChannelList;
            
            // The network label falls back to the hostname, and the port is the first of the
            // entry's range. TLS is taken only when SSL is off, so at most one of the two is set.
            server.Network = !string.IsNullOrEmpty(servers[0].NetworkName) ? servers[0].NetworkName : servers[0].Hostname;
            server.Port = servers[0].PortRange[0];
            server.IsUsingSsl = servers[0].Ssl;
            server.IsUsingTls = !server.IsUsingSsl && servers[0].Tls;

            server.CustomCert = !useGlobalCertificate;
            server.ClientCertificate = certificate;

            server.Ipv4 = ipv4;
            server.Ipv6 = ipv6;
            server.PrioritizeIpv6 = prioritizeIpv6;

            server.LoginMethod = loginMethod;
            server.XdccCmmand = xdccCommand;

            // These per-server overrides are reset to 0 or empty on each call, so a reused server
            // starts from the global settings.
            server.UseRegainNick = 0;
            server.Usermode = string.Empty;
            server.BanType = string.Empty;
            server.UseGlobalQuitMessage = true;
            server.QuitMessage = string.Empty;
            server.PerServerPassword = servers[0].Password;
            server.UseEchoMessage = 0;
            server.UseSts = 0;
            server.UseSaslError = 0;
            server.UseServerTime = 0;
            server.UseTrackAway = 0;

            // Proxy fields are written only for a custom proxy.
            if (customproxy)
            {
                server.CustomProxy = true;
                server.UseProxy = useProxy;
                server.ProxyProtocol = proxyProtocol;
                server.ProxyHostname = proxyHostname;
                server.ProxyPort = proxyPort;
                server.ProxyUsername = proxyUsername;
                server.ProxyPassword = proxyPassword;
            }

            // When present, the connect string overrides the network name with the text between
            // the first '=' and the next '¦'. Example: "net=Foo¦x" gives "Foo"; a string without
            // '=' leaves the network unchanged.
            if (!string.IsNullOrEmpty(connectString))
            {
                var connect1 = connectString.Split('=');
                if (connect1.Length > 1)
                {
                    connect1 = connect1[1].Split('¦');
                    if (connect1.Length != 0)
                    {
                        server.Network = connect1[0];
                    }
                }
            }

            // The window tab, bar and title are refreshed after the network name is final.
            WindowControl.SetWindowTabText(server.Name, server.Network);
            WindowControl.SetBarText(formWindow, string.Empty);
            WindowControl.RefreshServerWindowTitle(formWindow);
            WindowControl.RefreshNick();
            WindowControl.RefreshServer();

            server.LoginPassword = loginPassword;
            server.LoginUsername = loginUsername;
            server.Password = password;
            // A code page is used only when it is above -1 and differs from the default; otherwise
            // the default encoding is kept. Example: -1 gives the default, while 65001 gives UTF-8
            // when the default is another code page.
            server.Encoding = encoding != ServerOptions.DefaultEncoding.CodePage && encoding > -1 ? Encoding.GetEncoding(encoding) : ServerOptions.DefaultEncoding;
            // The nick list holds five entries: the nick, then the second nick followed by its
            // variants with one, two and three underscores.
            server.NickList.Clear();
            server.NickList.Add(server.Nick);
            server.NickList.Add(server.PrefNick2);
            server.NickList.Add(server.PrefNick2 + "_");
            server.NickList.Add(server.PrefNick2 + "__");
            server.NickList.Add(server.PrefNick2 + "___");
            server.AutoChannels.Clear();
            // Channels are also joined with ',' and commands with '|' for the history record
            // below.
            var autoChannelBuilder = new StringBuilder();
            if (autoChannels != null)
            {
                for (var i = 0; i < autoChannels.Count; i++)
                {
                    // Each channel string is parsed into a channel entry that takes the
                    // minimizeChannels flag.
                    var chan = IrcClient.ParseChannel(autoChannels[i]);
                    chan.Minimize = minimizeChannels;
                    server.AutoChannels.Add(chan);
                    autoChannelBuilder.Append(autoChannels[i]);
                    if (i < autoChannels.Count - 1)
                        autoChannelBuilder.Append(',');
                }
            }
            server.AutoCommands.Clear();
            var autoCommandBuilder = new StringBuilder();
            if (autoCommands != null)
            {
                for (var i = 0; i < autoCommands.Count; i++)
                {
                    autoCommandBuilder.Append(autoCommands[i]);
                    if (i < autoCommands.Count - 1)
                        autoCommandBuilder.Append('|');
                    server.AutoCommands.Add(autoCommands[i]);
                }
            }

            // With auto-update on, the quick connect settings mirror this connection and are saved
            // at once.
            if (QuickConnect.AutoUpdate)
            {
                QuickConnect.ServerHost = server.HostTarget;
                QuickConnect.ServerPort = server.Port.ToString();
                QuickConnect.UserNick = server.UserNick;
                QuickConnect.RealName = server.RealName;
                QuickConnect.Nick = server.Nick;
                QuickConnect.AlternateNick = server.NickList[0];
                QuickConnect.Password = server.Password;
                QuickConnect.EnableSsl = server.IsUsingSsl;
                QuickConnect.Save();
            }

            // Without connect the server is configured but not started, and the history is left
            // unchanged.
            if (!connect) return server;
            ircCore.Connect(server.Name);
            // Removes only the first history record whose first field matches the host,
            // case-insensitively, so the new record replaces it instead of duplicating it.
            for (var i = 0; i < Options.Options.ServerHistory.Count; i++)
            {
                var tmp = Options.Options.ServerHistory[i].Split('¦');
                if (tmp.Length == 0 || !Strings.Compare(tmp[0], server.Host, true))
                    continue;
                Options.Options.ServerHistory.RemoveAt(i);
                break;
            }
            // Builds a 13-field record joined by '¦': host, port, nick, second nick, user name,
            // real name, password, channels, commands, encoding, SSL, TLS and SSL protocol.
            var sb = new StringBuilder();
            sb.Append(server.Host.ToLower().Trim());
            sb.Append('¦');
            sb.Append(server.Port);
            sb.Append('¦');
            sb.Append(nick);
            sb.Append('¦');
            sb.Append(nick2);
            sb.Append('¦');
            sb.Append(usernick);
            sb.Append('¦');
            sb.Append(fullname);
            sb.Append('¦');
            sb.Append(password);
            sb.Append('¦');
            sb.Append(autoChannelBuilder);
            sb.Append('¦');
            sb.Append(autoCommandBuilder);
            sb.Append('¦');
            sb.Append(encoding);
            sb.Append('¦');
            sb.Append(server.IsUsingSsl);
            sb.Append('¦');
            sb.Append(server.IsUsingTls);
            sb.Append('¦');
            sb.Append(sslProtocol);
            Options.Options.ServerHistory.Add(sb.ToString());
            // The history keeps at most 10 records by dropping the oldest. The in-memory list is
            // updated even when log is false; log only controls whether it is saved.
            if (Options.Options.ServerHistory.Count > 10)
            {
                Options.Options.ServerHistory.RemoveAt(0);
            }
            if (log)
            {
                Servers.SaveServerHistory();
            }

            return server;
        }

        /// <summary>
        /// Shows the detached-window hint with the current Ctrl+D key text once. It is skipped for
        /// windows still inside the MDI parent, and detachWarning is cleared after the first hint.
        /// </summary>
        internal void DetachWarning(FormWindow formWindow)
        {
            if (!detachWarning || formWindow.MdiParent != null)
                return;
            Scripting.ClientMessage(string.Format(Language.TheWindowIsNowDetached, Shortcuts.GetKeyText(Shortcuts.GlobalShortcuts[Shortcuts.GlobalShortcutsEnum.CtrlD])), formWindow.Name, true, false);
            detachWarning = false;
        }

        internal void ToggleTaskbar(bool notvisible)
        {
            // The property is written only when the wanted visibility differs from the current
            // one.
            if ((!notvisible) != ShowInTaskbar)
                ShowInTaskbar = !notvisible;
        }

        /// <summary>
        /// Creates the favorites window on first use. Later calls restore it from minimized and
        /// focus it, and ignore the server argument.
        /// </summary>
        internal void OpenFavorites(Server server)
        {
            if (favoriteList == null)
            {
                favoriteList = new FavoriteList(server);
                favoriteList.Show();
            }
            if (favoriteList.WindowState == FormWindowState.Minimized)
                favoriteList.WindowState = FormWindowState.Normal;
            favoriteList.Focus();
        }

        internal void OpenAddDictionaries(object sender, EventArgs e)
        {
            if (addDictionaries == null)
            {
                addDictionaries = new AddDictionaries();
                addDictionaries.Show();
                // A newly shown window returns here without the restore and focus steps.
                return;
            }
            if (addDictionaries.WindowState == FormWindowState.Minimized)
                addDictionaries.Restore();
            addDictionaries.Focus();
        }

        internal void OpenAddressBook(Server server, string window, string nick)
        {
            // Unlike the other windows, an already open address book is not focused; the call just
            // returns. A new one is owned by the topmost form.
            if (addressBook != null) return;
            addressBook = new AddressBook(server, window, nick);
            addressBook.Show(GetTopForm(this));
        }

        internal void OpenOptions(object sender, EventArgs e)
        {
            if (optionsForm == null)
            {
                optionsForm = new OptionsForm();
                optionsForm.Show();
                return;
            }
            if (optionsForm.WindowState == FormWindowState.Minimized)
                optionsForm.Restore();
            optionsForm.Focus();
        }

        internal void OpenThemeManager(object sender, EventArgs e)
        {
            if (themeManager == null)
            {
                themeManager = new ThemeManager();
                themeManager.Show();
            }
            if (themeManager.WindowState == FormWindowState.Minimized)
                themeManager.Restore();
            themeManager.Focus();
        }

        internal void OpenRawLog(object sender, EventArgs e)
        {
            if (rawLog == null)
            {
                // Opening the raw log is persisted as a setting. The log is bound to the server
                // window of the selected window.
                Files.SaveConfig("Misc", "OpenRawlog", "True");
                rawLog = new RawLog(WindowControl.FindServerWindow(WindowControl.SelectedWindow), false);
                rawLog.Show();
            }
            if (rawLog.WindowState == FormWindowState.Minimized)
                rawLog.Restore();
            rawLog.Focus();
        }

        internal void OpenScriptsDebug(object sender, EventArgs e)
        {
            if (scripts == null)
            {
                // The script debug view is the same RawLog type, created with the flag set to
                // true.
                scripts = new RawLog(WindowControl.FindServerWindow(WindowControl.SelectedWindow), true);
                scripts.Show();
            }
            if (scripts.WindowState == FormWindowState.Minimized)
                scripts.Restore();
            scripts.Focus();
        }

        internal void OpenNetworkList(object sender, EventArgs e)
        {
            if (networklist == null)
            {
                // The constructor reports a busy list through slIsBusy. In that case the instance
                // is discarded and nothing is shown, so a later call tries again.
                networklist = new NetworkList(out bool slIsBusy);
                if (slIsBusy)
                {
                    networklist = null;
                    return;
                }

                networklist.Show();
            }
            if (networklist.WindowState == FormWindowState.Minimized)
                networklist.Restore();
            networklist.Focus();
        }

        internal void OpenServerList(object sender, EventArgs e)
        {
            // With the new server list enabled, this opens the network list instead.
            if (ServerOptions.UseNewServerlist)
            {
                OpenNetworkList(sender, e);
                return;
            }

            if (serverList == null)
            {
                serverList = new ServerList();
                serverList.Show();
            }
            if (serverList.WindowState == FormWindowState.Minimized)
                serverList.Restore();
            serverList.Focus();
        }

        internal void OpenAliases(object sender, EventArgs e)
        {
            if (editAliases == null)
            {
                // The alias, script, menu and nicklist button editors follow the syntax highlight
                // option; the other editors are created with highlighting off.
                editAliases = new EditForm(Enums.EditType.Command, null, Options.Options.SyntaxHighlight);
                editAliases.Show();
            }
            if (editAliases.WindowState == FormWindowState.Minimized)
                editAliases.Restore();
            editAliases.Focus();
        }

        internal void OpenScripts(object sender, EventArgs e)
        {
            if (editScripts == null)
            {
                editScripts = new EditForm(Enums.EditType.Script, null, Options.Options.SyntaxHighlight);
                editScripts.Show();
            }
            if (editScripts.WindowState == FormWindowState.Minimized)
                editScripts.Restore();
            editScripts.Focus();
        }

        internal void OpenMenus(object sender, EventArgs e)
        {
            if (editMenus == null)
            {
                editMenus = new EditForm(Enums.EditType.Menu, null, Options.Options.SyntaxHighlight);
                editMenus.Show();
            }
            if (editMenus.WindowState == FormWindowState.Minimized)
                editMenus.Restore();
            editMenus.Focus();
        }

        internal void OpenVariables(object sender, EventArgs e)
        {
            if (editVars == null)
            {
                editVars = new EditForm(Enums.EditType.Vars, null, false);
                editVars.Show();
            }
            if (editVars.WindowState == FormWindowState.Minimized)
                editVars.Restore();
            editVars.Focus();
        }

        internal void OpenUsers(object sender, EventArgs e)
        {
            if (editUsers == null)
            {
                editUsers = new EditForm(Enums.EditType.Users, null, false);
                editUsers.Show();
            }
            if (editUsers.WindowState == FormWindowState.Minimized)
                editUsers.Restore();
            editUsers.Focus();
        }

        internal void OpenSlaps(object sender, EventArgs e)
        {
            if (editSlaps == null)
            {
                editSlaps = new EditForm(Enums.EditType.Slap, null, false);
                editSlaps.Show();
            }
            if (editSlaps.WindowState == FormWindowState.Minimized)
                editSlaps.Restore();
            editSlaps.Focus();
        }

        internal void OpenNowPlaying(object sender, EventArgs e)
        {
            if (editNp == null)
            {
                editNp = new EditForm(Enums.EditType.NowPlaying, null, false);
                editNp.Show();
            }
            if (editNp.WindowState == FormWindowState.Minimized)
                editNp.Restore();
            editNp.Focus();
        }

        internal void OpenQuits(object sender, EventArgs e)
        {
            if (editQuits == null)
            {
                editQuits = new EditForm(Enums.EditType.Quit, null, false);
                editQuits.Show();
            }
            if (editQuits.WindowState == FormWindowState.Minimized)
                editQuits.Restore();
            editQuits.Focus();
        }

        internal void OpenNicklistButtons(object sender, EventArgs e)
        {
            if (editNicklistButtons == null)
            {
                editNicklistButtons = new EditForm(Enums.EditType.NicklistButtons, null, Options.Options.SyntaxHighlight);
                editNicklistButtons.Show();
            }
            if (editNicklistButtons.WindowState == FormWindowState.Minimized)
                editNicklistButtons.Restore();
            editNicklistButtons.Focus();
        }
    }
}
