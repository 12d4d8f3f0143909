/*
 * Implements script and input-line commands that search a media player playlist, change identity
 * settings, send grouped messages, clear away status and fire custom-window mouse events. Each
 * command takes the raw word array, where param[0] is the command itself and the arguments start
 * at index 1. Failures go through ShowScriptError with the calling script and line, and the quiet
 * flag suppresses local output. The identity commands share one persistence rule: a server with
 * neither a connect string nor a network label updates the QuickConnect defaults, while any other
 * server saves its own server entry and also updates QuickConnect only when AutoUpdate is on.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.Utils;
using ZensaLix.IRC.Away;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Scripting;
using ZensaLix.MediaPlayers;
using ZensaLix.Options;
using System.Collections.Generic;
using System.Linq;
using static ZensaLix.Utils.Enums;
using EventName = ZensaLix.Utils.Enums.EventName;

namespace ZensaLix.IRC.Commands
{
    internal static partial class Commands
    {
        #region Client Commands

        /// <summary>
        /// Lists playlist entries that contain every search term, with each term wrapped in \x02
        /// bold codes. The source depends on NowPlaying.MyMediaPlayer: 1 reads the M3U file line by
        /// line, 4 and 6 delegate to NowPlaying.Search, and any other value prints nothing, not
        /// even an error.
        /// </summary>
        internal static void Wsearch(string[] param, string window, bool quiet, Script script, int line)
        {
            switch (NowPlaying.MyMediaPlayer)
            {
                case 1: // Winamp
                    // A missing playlist file is reported as an error and nothing is searched.
                    if (File.Exists(NowPlaying.WinampM3U))
                    {
                        // counter numbers the entries by counting non-"#" lines, counter1 counts
                        // printed matches, and noeot is set after a "#" info line matches so that
                        // the path line that follows is skipped rather than reported a second
                        // time.
                        var counter = 0;
                        var counter1 = 0;
                        var noeot = false;
                        using (var sr2 = new StreamReader(NowPlaying.WinampM3U))
                        {
                            while (sr2.Peek() >= 0)
                            {
                                var line2 = sr2.ReadLine();
                                // Only the "#extm3u" header line is excluded here. Every other
                                // line is processed, and a blank line counts as an entry because
                                // it does not start with "#".
                                if (line2 != null && !Strings.Compare(line2, "#extm3u", true))
                                {
                                    // The cap is tested before each line, so at most
                                    // WinampPlaylistMax matches are printed; with a cap of zero
                                    // nothing prints and the no-matches error follows.
                                    if (counter1 >= NowPlaying.WinampPlaylistMax) break;
                                    var isEXTINF = false;
                                    // A path line is cut down to its file name without extension,
                                    // e.g. "C:\Music\Artist - Song.mp3" becomes "Artist - Song". A
                                    // line with no backslash is kept whole, extension included,
                                    // because the extension is only stripped inside that branch.
                                    if (!line2.StartsWith("#", StringComparison.Ordinal))
                                    {
                                        // counter is incremented even for a path line that noeot
                                        // will skip, so entry numbers stay in step with the file.
                                        counter++;
                                        var z = line2.LastIndexOf("\\", StringComparison.Ordinal);
                                        if (z > -1)
                                        {
                                            z++;
                                            line2 = line2.Substring(z, line2.Length - z);
                                            z = line2.LastIndexOf(".", StringComparison.Ordinal);
                                            if (z > -1) line2 = line2.Substring(0, z);
                                        }
                                    }
                                    else
                                    {
                                        // Any "#" line is treated as an info line and reduced to
                                        // the text after its first comma, e.g. "#EXTINF:215,Artist
                                        // - Song" becomes "Artist - Song"; without a comma the
                                        // whole line is searched.
                                        isEXTINF = true;
                                        var x = line2.IndexOf(",", StringComparison.Ordinal);
                                        if (x > -1)
                                        {
                                            x++;
                                            line2 = line2.Substring(x, line2.Length - x);
                                        }
                                    }
                                    if (!noeot)
                                    {
                                        // counterX counts how many terms occur, ignoring case.
                                        // With no terms at all, counterX 0 equals param.Length -
                                        // 1, so every entry matches up to the cap.
                                        var counterX = 0;
                                        for (var i = 1; i < param.Length; i++)
                                        {
                                            if (line2.IndexOf(param[i], StringComparison.OrdinalIgnoreCase) > -1)
                                            {
                                                counterX++;
                                                // Regex.Escape makes the term literal, and "$0"
                                                // reinserts each matched text in its original case
                                                // between bold codes. Later terms are searched in
                                                // this already-marked text.
                                                line2 = System.Text.RegularExpressions.Regex.Replace(line2, System.Text.RegularExpressions.Regex.Escape(param[i]), "\x02$0\x02", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                            }
                                        }
                                        if (counterX == param.Length - 1)
                                        {
                                            counter1++;
                                            // An info line sits before its own path line, which
                                            // has not been counted yet, hence counter + 1. For the
                                            // first entry counter is still 0, so it prints as #:1,
                                            // and the skipped path line then raises counter to 1.
                                            if (isEXTINF)
                                            {
                                                noeot = true;
                                                Scripting.Scripting.ClientMessage(String.Format("{0} {1}#:{2}{3} : {4}", Language.Found, '\x02', counter + 1, '\x02', line2), window, false, quiet);
                                            }

                                            else
                                                Scripting.Scripting.ClientMessage(String.Format("{0} {1}#:{2}{3} : {4}", Language.Found, '\x02', counter, '\x02', line2), window, false, quiet);
                                        }
                                    }
                                    else
                                    {
                                        // This is the path line belonging to an info line that
                                        // already matched; it is skipped and the flag is cleared
                                        // so later entries are tested again.
                                        noeot = false;
                                    }
                                }
                            }
                        }

                        // counter1 stays 0 when no line matched or the cap was zero.
                        if (counter1 == 0)
                            Scripting.Scripting.ShowScriptError(script, "/wsearch: " + Language.NoMatchesFound, line);
                    }
                    else
                        Scripting.Scripting.ShowScriptError(script, "/wsearch: " + Language.NoM3uPlaylistFound, line);
                    break;
                case 4: // iTunes
                case 6: // MediaMonkey (SongsDB)
                    // The terms are rejoined with single spaces. Each returned key is printed as
                    // the entry number next to its text.
                    var search = Options.Options.MainForm.NowPlaying.Search(String.Join(" ", param, 1, param.Length - 1));
                    foreach (var i in search.Keys)
                    {
                        Scripting.Scripting.ClientMessage(String.Format("{0} {1}#:{2}{3}: {4}", Language.Found, '\x02', i, '\x02', search[i]), window, false, quiet);
                    }
                    // An empty result set is reported in the same way as an empty playlist scan.
                    if (search.Keys.Count == 0)
                        Scripting.Scripting.ShowScriptError(script, "/wsearch: " + Language.NoMatchesFound, line);
                    break;
            }
        }

        /// <summary>
        /// Opens the update window, or restores and focuses the one that already exists. When force
        /// is true, beta updates are also switched on and saved first. This method never switches
        /// them off.
        /// </summary>
        internal static void Update(bool force)
        {
            if (force)
            {
                // Only a change is written, so repeated forced calls do not rewrite the config.
                if (!General.AutoBetaUpdate)
                {
                    General.AutoBetaUpdate = true;
                    Files.SaveConfig("General", "BetaUpdate", "True");
                }
            }

            // Only one UpdateForm is kept on MainForm. A minimized one is restored before Focus so
            // that it becomes visible.
            if (Options.Options.MainForm.UpdateForm == null)
            {
                Options.Options.MainForm.UpdateForm = new UpdateForm(UpdateForm.UpdateType.Update, false, false, String.Empty, String.Empty, string.Empty, new List<string>(), 0L);
                Options.Options.MainForm.UpdateForm.Show();
            }
            else
            {
                if (Options.Options.MainForm.UpdateForm.WindowState == FormWindowState.Minimized)
                    Options.Options.MainForm.UpdateForm.WindowState = FormWindowState.Normal;
                Options.Options.MainForm.UpdateForm.Focus();
            }

        }

        internal static void Emailaddr(string[] param, string window, bool quiet, Core.Server server, Script script, int line)
        {
            if (server == null) return;
            var emailaddr = String.Join(" ", param, 1, param.Length - 1).Trim();
            if (String.IsNullOrEmpty(emailaddr))
            {
                Scripting.Scripting.ShowScriptError(script, "/emailaddr: " + Language.InsufficientParameters, line);
                return;
            }
            var pos1 = emailaddr.IndexOf("@", StringComparison.Ordinal);
            if (pos1 > -1) emailaddr = emailaddr.Substring(0, pos1);
            // The name is rebuilt into a "/usernick" word array because Usernick reads its
            // argument from param index 1 onward.
            Usernick(("/usernick " + emailaddr).Split(' '), window, quiet, server, script, line);
        }
        /// <summary>
        /// Stores the user name on the server and persists it under the shared rule. Nothing is
        /// sent to the server, so a live connection keeps its current value.
        /// </summary>
        internal static void Usernick(string[] param, string window, bool quiet, Core.Server server, Script script, int line)
        {
            if (server == null) return;
            var Usernick = String.Join(" ", param, 1, param.Length - 1).Trim();
            if (String.IsNullOrEmpty(Usernick))
            {
                Scripting.Scripting.ShowScriptError(script, "/usernick: " + Language.InsufficientParameters, line);
                return;
            }

            server.UserNick = Usernick;

            // No connect string and no network label marks a quick-connect server, whose values
            // live only in the QuickConnect section of the config.
            if (String.IsNullOrEmpty(server.ConnectString) && String.IsNullOrEmpty(server.NetworkLabel))
            {
                QuickConnect.UserNick = Usernick;
                Files.SaveConfig("QuickConnect", "Usernick", QuickConnect.UserNick);
            }
            else
            {
                if (QuickConnect.AutoUpdate)
                {
                    QuickConnect.UserNick = Usernick;
                    Files.SaveConfig("QuickConnect", "Usernick", QuickConnect.UserNick);
                }
                // The UpdateServerItem argument selects which field of the stored server entry is
                // rewritten, here the user name.
                Servers.SaveQuickServer(window, false, true, UpdateServerItem.Usernick);
            }
            Scripting.Scripting.ClientMessage(String.Format(Language.YourUsernickIsNow0, Usernick), window, false, quiet);
        }

        /// <summary>
        /// Sets the real name. With no argument it prints the current value instead of reporting an
        /// error. Only spaces are trimmed here, unlike the Trim() used by the other identity
        /// commands.
        /// </summary>
        internal static void Fullname(string[] param, string window, bool quiet, Core.Server server, Script script, int line)
        {
            if (server == null) return;
            var fullname = String.Join(" ", param, 1, param.Length - 1).Trim(' ');
            if (String.IsNullOrEmpty(fullname))
            {
                Scripting.Scripting.ClientMessage(String.Format("Fullname: " + server.RealName), window, false, quiet);
                return;
            }

            server.RealName = fullname;
            // Only servers flagged HasSetName get the change live through SETNAME. On other
            // servers it is stored and takes effect on a later connect.
            if (server.HasSetName)
                server.SendRaw("SETNAME :" + fullname, false, true);

            if (String.IsNullOrEmpty(server.ConnectString) && String.IsNullOrEmpty(server.NetworkLabel))
            {
                QuickConnect.RealName = fullname;
                Files.SaveConfig("QuickConnect", "Realname", QuickConnect.RealName);
            }
            else
            {
                if (QuickConnect.AutoUpdate)
                {
                    QuickConnect.RealName = fullname;
                    Files.SaveConfig("QuickConnect", "Realname", QuickConnect.RealName);
                }
                Servers.SaveQuickServer(window, false, true, UpdateServerItem.RealName);
            }
            Scripting.Scripting.ClientMessage(String.Format(Language.YourRealnameIsNow0, fullname), window, false, quiet);
        }

        /// <summary>
        /// Stores and persists the alternate nickname under the shared rule. Nothing is sent to the
        /// server.
        /// </summary>
        internal static void Anick(string[] param, string window, bool quiet, Core.Server server, Script script, int line)
        {
            if (server == null) return;
            var prefNick2 = String.Join(" ", param, 1, param.Length - 1).Trim();
            if (String.IsNullOrEmpty(prefNick2))
            {
                Scripting.Scripting.ShowScriptError(script, "/anick: " + Language.InsufficientParameters, line);
                return;
            }
            server.PrefNick2 = prefNick2;
            if (String.IsNullOrEmpty(server.ConnectString) && String.IsNullOrEmpty(server.NetworkLabel))
            {
                QuickConnect.AlternateNick = prefNick2;
                Files.SaveConfig("QuickConnect", "Nick2", QuickConnect.AlternateNick);
            }
            else
            {
                if (QuickConnect.AutoUpdate)
                {
                    QuickConnect.AlternateNick = prefNick2;
                    Files.SaveConfig("QuickConnect", "Nick2", QuickConnect.AlternateNick);
                }
                
                Servers.SaveQuickServer(window, false, true, UpdateServerItem.AltNick);
            }
            Scripting.Scripting.ClientMessage(String.Format(Language.YourAlternateNicknameIsNow0, prefNick2), window, false, quiet);

        }

        /// <summary>
        /// Sets the main nickname. When disconnected it also becomes the current Nick and the
        /// window titles and nick display are refreshed. When connected a NICK command is sent, and
        /// the local Nick is not changed here.
        /// </summary>
        internal static void Mnick(string[] param, string window, bool quiet, Core.Server server, Script script, int line)
        {
            if (server == null) return;
            var prefNick = String.Join(" ", param, 1, param.Length - 1).Trim();
            if (String.IsNullOrEmpty(prefNick))
            {
                Scripting.Scripting.ShowScriptError(script, "/mnick: " + Language.InsufficientParameters, line);
                return;
            }
            server.PrefNick = prefNick;

            if (String.IsNullOrEmpty(server.ConnectString) && String.IsNullOrEmpty(server.NetworkLabel))
            {
                QuickConnect.Nick = prefNick;
                Files.SaveConfig("QuickConnect", "Nick", QuickConnect.Nick);
            }
            else
            {
                if (QuickConnect.AutoUpdate)
                {
                    QuickConnect.Nick = prefNick;
                    Files.SaveConfig("QuickConnect", "Nick", QuickConnect.Nick);
                }

                Servers.SaveQuickServer(window, false, true, UpdateServerItem.Nick);
            }
            if (!server.IsConnected)
            {
                server.Nick = prefNick;
                server.PrefNick = prefNick;

                Scripting.Scripting.ClientMessage(String.Format(Language.YourMainNicknameIsNow0, prefNick), window, false, quiet);
                WindowControl.RefreshAllWindowTitles();
                WindowControl.RefreshNick();

            }
            else
            {
                server.PrefNick = prefNick;
                // UseRegainNick 1 forces RegainNick on and 0 follows the global
                // IrcCore.RegainNick. Any other value, e.g. 2, gives (global && false) || false,
                // which is off.
                server.RegainNick = ((IrcCore.RegainNick && server.UseRegainNick == 0) || server.UseRegainNick == 1);
                server.SendRaw(String.Format("NICK :{0}", prefNick), false, true);
            }
        }
        /// <summary>
        /// Sends "NICK name" to every connected server, using only param[1] and ignoring any
        /// further words. Nothing is persisted, and a single word (the command alone) is an error.
        /// </summary>
        internal static void AllNick(string[] param, Script script, int line)
        {
            if (param.Length == 1)
            {
                Scripting.Scripting.ShowScriptError(script, "/allnick: " + Language.InsufficientParameters, line);
                return;
            }

            foreach (var server in Options.Options.MainForm.IrcCore.Servers.Values.Where(s => s.IsConnected))
                server.SendRaw(String.Format("NICK {0}", param[1]), false, true);

        }
        /// <summary>
        /// Sends one emote to every channel window of this server in a single call, with a
        /// comma-separated target list. The local echo is inserted per window before PreSendMsg
        /// runs, so it shows the text as typed rather than any rewritten text.
        /// </summary>
        internal static void Ame(string[] param, Core.Server server, string window, bool quiet, Script script, int line)
        {

            if ((server == null) || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/ame: " + Language.NotConnectedToAServer, line);
                return;
            }

            // With no arguments the join covers zero elements and gives an empty string, which the
            // next check rejects.
            var msg = String.Join(" ", param, 1, param.Length - 1);

            if (String.IsNullOrEmpty(msg))
            {
                Scripting.Scripting.ShowScriptError(script, "/ame: " + Language.InsufficientParameters, line);
                return;
            }

            var builder = new System.Text.StringBuilder();

            // Windows are matched by reference to this exact server object, so channels of other
            // connections are never included.
            foreach (FormWindow client in WindowControl.Windows.Where(w => (w.WindowType == WindowType.Channel && object.ReferenceEquals(w.Server, server))))
            {
                builder.Append(client.WindowName);
                builder.Append(',');
                if (!quiet)
                    Messages.Insert(server.Nick, string.Empty, string.Empty, msg, client.Name, MessageType.MsgEmote, -1, DateTime.UtcNow);
            }

            // An empty builder means no channel window matched, so nothing has been echoed and
            // nothing is sent.
            if (builder.Length == 0)
            {
                Scripting.Scripting.ShowScriptError(script, "/ame: no channel windows open", line);
                return;
            }

            // Only the trailing comma is removed, e.g. "#a,#b," becomes "#a,#b".
            var channels = builder.ToString().TrimEnd(',');
            // PreSendMsg returns data for SendMsg and may replace msg through its out parameter;
            // SendMsg then uses the replaced text.
            var data = SendMessages.PreSendMsg(server, channels, msg, "/ame", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out msg);
            SendMessages.SendMsg(msg, channels, server.Nick, server, window, MessageType.MsgEmote, true, false, true, data, null);
        }

        /// <summary>
        /// Same flow as Ame, but sends a plain message and echoes it as MsgUser.
        /// </summary>
        internal static void Amsg(string[] param, Core.Server server, string window, bool quiet, Script script, int line)
        {
            if ((server == null) || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/amsg: " + Language.NotConnectedToAServer, line);
                return;
            }

            var msg = String.Join(" ", param, 1, param.Length - 1);

            if (String.IsNullOrEmpty(msg))
            {
                Scripting.Scripting.ShowScriptError(script, "/amsg: " + Language.InsufficientParameters, line);
                return;
            }

            var builder = new System.Text.StringBuilder();

            foreach (FormWindow client in WindowControl.Windows.Where(w => (w.WindowType == WindowType.Channel && object.ReferenceEquals(w.Server, server))))
            {
                builder.Append(client.WindowName);
                builder.Append(',');
                if (!quiet)
                    Messages.Insert(server.Nick, string.Empty, string.Empty, msg, client.Name, MessageType.MsgUser, -1, DateTime.UtcNow);
            }

            if (builder.Length == 0)
            {
                Scripting.Scripting.ShowScriptError(script, "/amsg: no channel windows open", line);
                return;
            }

            var channels = builder.ToString().TrimEnd(',');
            var data = SendMessages.PreSendMsg(server, channels, msg, "/amsg", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out msg);
            SendMessages.SendMsg(msg, channels, server.Nick, server, window, MessageType.MsgUser, true, false, true, data, null);
        }

        /// <summary>
        /// Sends a notice to the other operators of a channel. The channel is the current window,
        /// unless the command runs from a status or private window, or from a channel window with
        /// text that Tools.IsChan accepts; in those cases param[1] names the channel and the rest
        /// is the message.
        /// </summary>
        internal static void Onotice(string[] param, Core.Server server, string window, bool quiet, Script script, int line)
        {
            if ((server == null) || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/onotice: " + Language.NotConnectedToAServer, line);
                return;
            }

            var tmpwin = WindowControl.GetFormWindow(window);

            // An unknown window ends the command silently, before the argument count is checked.
            if (tmpwin == null)
                return;

            if (param.Length < 2)
            {
                Scripting.Scripting.ShowScriptError(script, "/onotice: " + Language.InsufficientParameters, line);
                return;
            }

            var msg = String.Join(" ", param, 1, param.Length - 1);
            var channelName = tmpwin.WindowName;

            if (tmpwin.WindowType == WindowType.Status || tmpwin.WindowType == WindowType.Private || (tmpwin.WindowType == WindowType.Channel && Tools.IsChan(tmpwin.Server.ChannelPrefix, msg)))
            {
                // e.g. "/onotice #room hi all" from a status window gives channel "#room" and
                // message "hi all". With only the channel given, the join covers zero words and
                // the message is empty.
                msg = String.Join(" ", param, 2, param.Length - 2);
                channelName = param[1];
            }

            // Channels are keyed by name and server name joined with "¦".
            var tmpchan = WindowControl.GetChannel(channelName + "¦" + server.Name);

            if (tmpchan == null)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format("/onotice: " + Language.YouAreNotInThisChannel0, channelName), line);
                return;
            }

            // The sender must be listed in the channel and be IsOp; otherwise nothing is sent.
            if (!tmpchan.Users.ContainsKey(server.Nick) || !tmpchan.Users[server.Nick].IsOp)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format("/onotice: " + Language.MustBeAnOpOn0, channelName), line);
                return;
            }
            var ops = new List<string>();
            foreach (var key in tmpchan.Users.Keys)
            {
                var u = tmpchan.Users[key];
                // Other operators are collected, skipping null entries and the sender's own nick.
                // Even when the "@#channel" form is used below, at least one other operator is
                // required.
                if (u == null || !u.IsOperator || Strings.Compare(u.Nick, server.Nick, true)) continue;
                ops.Add(u.Nick);
            }
            if (ops.Count == 0)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format("/onotice: " + Language.NoOperatorsFoundIn0, channelName), line);
                return;
            }
            // If the server's StatusMsg contains "@", a single notice goes to "@#channel".
            // Otherwise the target is the comma-joined nick list, e.g. "nick1,nick2".
            var nick = "@" + tmpchan.Name;
            if (!server.StatusMsg.Contains("@"))
                nick = String.Join(",", ops.ToArray());

            var data = SendMessages.PreSendMsg(server, nick, msg, "/onotice", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.NOTICE, out msg);
            SendMessages.SendMsg(msg, nick, server.Nick, server, window, MessageType.MsgNotice, true, true, true, data, null);
            // The echo comes after sending, so it shows the text as returned by PreSendMsg,
            // labelled "-> Ops #channel:".
            if (!quiet)
                Messages.Insert(string.Empty, string.Empty, "-> Ops " + tmpchan.Name + ":", msg, window, MessageType.MsgNotice, -1, DateTime.UtcNow, EventName.Normal, false);

        }

        /// <summary>
        /// Same flow as Onotice but sends a PRIVMSG, shown locally as MsgUser, while the "-&gt;
        /// Ops" echo is still inserted as a notice line.
        /// </summary>
        internal static void Omsg(string[] param, Core.Server server, string window, bool quiet, Script script, int line)
        {
            if ((server == null) || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/omsg: " + Language.NotConnectedToAServer, line);
                return;
            }

            var tmpwin = WindowControl.GetFormWindow(window);

            if (tmpwin == null)
                return;

            if (param.Length < 2)
            {
                Scripting.Scripting.ShowScriptError(script, "/omsg: " + Language.InsufficientParameters, line);
                return;
            }

            var msg = String.Join(" ", param, 1, param.Length - 1);
            var channelName = tmpwin.WindowName;
            
            if (tmpwin.WindowType == WindowType.Status || tmpwin.WindowType == WindowType.Private || (tmpwin.WindowType == WindowType.Channel && Tools.IsChan(tmpwin.Server.ChannelPrefix, msg)))
            {
                msg = String.Join(" ", param, 2, param.Length - 2);
                channelName = param[1];
            }

            var tmpchan = WindowControl.GetChannel(channelName + "¦" + server.Name);

            if (tmpchan == null)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format("/omsg: " + Language.YouAreNotInThisChannel0, channelName), line);
                return;
            }

            if (!tmpchan.Users.ContainsKey(server.Nick) || !tmpchan.Users[server.Nick].IsOp)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format("/omsg: " + Language.MustBeAnOpOn0, channelName), line);
                return;
            }

            var ops = new List<string>();
            foreach (var key in tmpchan.Users.Keys)
            {
                var u = tmpchan.Users[key];
                if (u == null || !u.IsOperator || Strings.Compare(u.Nick, server.Nick, true)) continue;
                ops.Add(u.Nick);
            }
            if (ops.Count == 0)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format(Language.NoOperatorsFoundIn0, channelName), line);
                return;
            }
            var nick = "@" + tmpchan.Name;
            if (!server.StatusMsg.Contains("@"))
                nick = String.Join(",", ops.ToArray());

            var data = SendMessages.PreSendMsg(server, nick, msg, "/omsg", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out msg);
            SendMessages.SendMsg(msg, nick, server.Nick, server, window, MessageType.MsgUser, true, false, true, data, null);
            if (!quiet)
                Messages.Insert(string.Empty, string.Empty, String.Format("-> Ops {0}:", tmpchan.Name), msg, window, MessageType.MsgNotice, -1, DateTime.UtcNow, EventName.Normal, false);

        }

        /// <summary>
        /// Same flow as Onotice, but for voiced users. The sender needs HasVoice, recipients are
        /// the other users with HasVoice, and the "+#channel" target is used when StatusMsg
        /// contains "+".
        /// </summary>
        internal static void Vnotice(string[] param, Core.Server server, string window, bool quiet, Script script, int line)
        {
            if ((server == null) || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/vnotice: " + Language.NotConnectedToAServer, line);
                return;
            }

            var tmpwin = WindowControl.GetFormWindow(window);

            if (tmpwin == null)
                return;

            if (param.Length < 2)
            {
                Scripting.Scripting.ShowScriptError(script, "/vnotice: " + Language.InsufficientParameters, line);
                return;
            }

            var msg = String.Join(" ", param, 1, param.Length - 1);
            var channelName = tmpwin.WindowName;


            if (tmpwin.WindowType == WindowType.Status || tmpwin.WindowType == WindowType.Private || (tmpwin.WindowType == WindowType.Channel && Tools.IsChan(tmpwin.Server.ChannelPrefix, msg)))
            {
                msg = String.Join(" ", param, 2, param.Length - 2);
                channelName = param[1];
            }

            var tmpchan = WindowControl.GetChannel(channelName + "¦" + server.Name);

            if (tmpchan == null)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format("/vnotice: " + Language.YouAreNotInThisChannel0, channelName), line);
                return;
            }

            if (!tmpchan.Users.ContainsKey(server.Nick) || !tmpchan.Users[server.Nick].HasVoice)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format("/vnotice: must be voiced on {0}", channelName), line);
                return;
            }

            var voice = new List<string>();
            foreach (var key in tmpchan.Users.Keys)
            {
                var u = tmpchan.Users[key];
                if (u == null || !u.HasVoice || Strings.Compare(u.Nick, server.Nick, true)) continue;
                voice.Add(u.Nick);
            }
            if (voice.Count == 0)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format("/vnotice: no other voiced users found on ({0})", channelName), line);
                return;
            }
            // e.g. with StatusMsg containing "+", a notice to "#room" is addressed to "+#room";
            // otherwise it goes to the voiced nicks joined with commas.
            var nick = "+" + tmpchan.Name;
            if (!server.StatusMsg.Contains("+"))
                nick = String.Join(",", voice.ToArray());

            var data = SendMessages.PreSendMsg(server, nick, msg, "/vnotice", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.NOTICE, out msg);
            SendMessages.SendMsg(msg, nick, server.Nick, server, window, MessageType.MsgNotice, true, true, true, data, null);
            if (!quiet)
                Messages.Insert(string.Empty, string.Empty, "-> Voice " + tmpchan.Name + ":", msg, window, MessageType.MsgNotice, -1, DateTime.UtcNow, EventName.Normal, false);

        }

        /// <summary>
        /// Same voiced-user flow as Vnotice, but sends a PRIVMSG and echoes it with the "-&gt;
        /// Voice" label.
        /// </summary>
        internal static void Vmsg(string[] param, Core.Server server, string window, bool quiet, Script script, int line)
        {
            if ((server == null) || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/vmsg: " + Language.NotConnectedToAServer, line);
                return;
            }

            var tmpwin = WindowControl.GetFormWindow(window);
            
            if (tmpwin == null)
                return;

            if (param.Length < 2)
            {
                Scripting.Scripting.ShowScriptError(script, "/vmsg: "+Language.InsufficientParameters, line);
                return;
            }

            var msg = String.Join(" ", param, 1, param.Length - 1);
            var channelName = tmpwin.WindowName;

            if (tmpwin.WindowType == WindowType.Status || tmpwin.WindowType == WindowType.Private || (tmpwin.WindowType == WindowType.Channel && Tools.IsChan(tmpwin.Server.ChannelPrefix, msg)))
            {
                msg = String.Join(" ", param, 2, param.Length - 2);
                channelName = param[1];
            }

            var tmpchan = WindowControl.GetChannel(channelName + "¦" + server.Name);

            if (tmpchan == null)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format("/vmsg: " + Language.YouAreNotInThisChannel0, channelName), line);
                return;
            }

            if (!tmpchan.Users.ContainsKey(server.Nick) || !tmpchan.Users[server.Nick].HasVoice)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format("/vmsg: must be voiced on {0}", channelName), line);
                return;
            }
            var voice = new List<string>();
            foreach (var key in tmpchan.Users.Keys)
            {
                var u = tmpchan.Users[key];
                if (u == null || !u.HasVoice || Strings.Compare(u.Nick, server.Nick, true)) continue;
                voice.Add(u.Nick);
            }
            if (voice.Count == 0)
            {
                Scripting.Scripting.ShowScriptError(script, string.Format("/vmsg: no other voiced users found on ({0})", channelName), line);
                return;
            }
            var nick = "+" + tmpchan.Name;
            if (!server.StatusMsg.Contains("+"))
                nick = String.Join(",", voice.ToArray());
            var data = SendMessages.PreSendMsg(server, nick, msg, "/vmsg", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out msg);
            SendMessages.SendMsg(msg, nick, server.Nick, server, window, MessageType.MsgUser, true, false, true, data, null);
            if (!quiet)
                Messages.Insert(string.Empty, string.Empty, string.Format("-> Voice {0}:", tmpchan.Name), msg, window, MessageType.MsgNotice, -1, DateTime.UtcNow, EventName.Normal, false);

        }

        /// <summary>
        /// Clears away status. This server must be connected even when the away system acts on
        /// other servers.
        /// </summary>
        internal static void Back(Core.Server server, Script script, int line)
        {
            if ((server == null) || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/back: " + Language.NotConnectedToAServer, line);
                return;
            }

            // With the away system on, every server flagged Away is toggled back, not only this
            // one. Otherwise a bare AWAY, which in IRC removes the away mark, is sent only to this
            // server and only if it reports HasAway.
            if (IRC.Away.Away.UseAway)
            {
                foreach (var srv in Options.Options.MainForm.IrcCore.Servers.Values.Where(s => s.Away))
                {
                    IRC.Away.Away.ToggleAway(srv, false, String.Empty);
                }
            }
            else if (server.HasAway)
                server.SendRaw("AWAY", false, true);
        }

        /// <summary>
        /// Fires a mouse event on a custom window. The arguments are window, action, button, x and
        /// y, so param must hold at least six words: j + 4 &gt;= param.Length rejects any shorter
        /// array.
        /// </summary>
        internal static void Mouse(string[] param, Core.Server server, Script script, int line)
        {
            var j = 1;
            if (j + 4 >= param.Length)
            {
                Scripting.Scripting.ShowScriptError(script, "/mouse: " + Language.InsufficientParameters, line);
                return;
            }
            var window = param[j];
            j++;
            var formWindow = WindowControl.GetFormWindow(window);
            // Only windows of WindowType.Custom accept mouse events. An unknown name is rejected
            // the same way.
            if (formWindow == null || formWindow.WindowType != WindowType.Custom)
            {
                Scripting.Scripting.ShowScriptError(script, "/mouse: " + Language.InvalidParameters, line);
                return;
            }

            
            // Each number is pulled out with ExtractNumber and falls back to 0 when it cannot be
            // converted.
            var action = Num.ToInt(Num.ExtractNumber(param[j]), 0);
            j++;
            var mouseButton = Num.ToInt(Num.ExtractNumber(param[j]), 0);
            j++;
            var controlX = Num.ToInt(Num.ExtractNumber(param[j]), 0);
            j++;
            var controlY = Num.ToInt(Num.ExtractNumber(param[j]), 0);
            // MouseTriggered blocks re-entry: a /mouse issued from inside the mouse event it
            // triggers is ignored until OnMouse returns and the flag is cleared.
            if (!MouseTriggered)
            {
                MouseTriggered = true;
                // The action number is cast directly to CustomEventsEnum.
                Scripting.Scripting.OnMouse((Scripting.Scripting.CustomEventsEnum)action, formWindow, String.Empty, false, true, mouseButton, controlX, controlY);
                MouseTriggered = false;
            }
        }
        #endregion Client Commands
    }
}
