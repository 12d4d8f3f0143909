/*
 * Runs two chat commands that turn their arguments into an outgoing message and send it to a
 * target. Each command checks the server connection first and reports failures with
 * ShowScriptError, using the calling script and line. The message then goes to
 * SendMessages.PreSendMsg, which may rewrite the text through its out parameter and returns a flag
 * that is handed on to SendMessages.SendMsg. Ctcp sends to a nick or channel named in its
 * arguments. Np builds a now-playing line for the current window: it evaluates script identifiers
 * in it, then sends it as an action or a plain message.
 */
using System;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.MediaPlayers;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Plugins.ApiV2.Enumerators;

namespace ZensaLix.IRC.Commands {
    internal static partial class Commands {

        /// <summary>
        /// param[1] is the target and param[2] onward is the CTCP command with its arguments, so at
        /// least three entries are required. The command word is uppercased in place before the
        /// PING check.
        /// </summary>
        internal static void Ctcp(string[] param, Server server, string window, bool quiet, Script script, int line) {
            if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/ctcp: " + Language.NotConnectedToAServer, line);
                return;
            }

            if (param.Length < 3) {
                Scripting.Scripting.ShowScriptError(script, "/ctcp: " + Language.InsufficientParameters, line);
                return;
            }

            param[2] = param[2].ToUpperInvariant();
            string ctcpMsg;

            // For PING, any arguments after the command are dropped and replaced by whole
            // milliseconds since Sysinfo.UptimeDate, truncated by the long cast. For example, 90.5
            // seconds gives "PING 90500". Every other command is sent with its arguments rejoined
            // by single spaces.
            if (Strings.Compare(param[2], "ping", true)) {
                ctcpMsg = "PING " + ((long)(DateTime.Now - Sysinfo.UptimeDate).TotalMilliseconds);
            } else {
                ctcpMsg = string.Join(" ", param, 2, param.Length - 2);
            }

            // ctcpMsg is overwritten by the out argument, so SendMsg sends the text as returned by
            // PreSendMsg, not as built above. param[1] serves as both the target and the third
            // SendMsg argument.
            var eat = SendMessages.PreSendMsg(server, param[1], ctcpMsg, "/ctcp", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.NOTICE, out ctcpMsg);

            SendMessages.SendMsg(ctcpMsg, param[1], param[1], server, window, Utils.Enums.MessageType.MsgCtcp, quiet, false, true, eat);
        }

        internal static void Np(string[] param, Server server, string window, bool quiet, Script script, int line) {
            if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/np: " + Language.NotConnectedToAServer, line);
                return;
            }

            var win = WindowControl.GetFormWindow(window);
            // Silently does nothing in a Status window or when the window name is unknown, because
            // there is no chat to send to.
            if (win == null || win.WindowType == Utils.Enums.WindowType.Status) return;

            // Two separate preconditions: a player must have been chosen (MyMediaPlayer nonzero),
            // and the main form's NowPlaying must report it running.
            if (NowPlaying.MyMediaPlayer == 0) {
                Scripting.Scripting.ShowScriptError(script, "/np: " + Language.YouHaveNotChosenAMediaPlayer, line);
                return;
            }

            if (!Options.Options.MainForm.NowPlaying.IsRunning) {
                Scripting.Scripting.ShowScriptError(script, "/np: " + Language.YourMediaPlayerIsNotRunning, line);
                return;
            }

            string nowPlaying;
            // Any argument selects WinampMessage2. With none, WinampMessage1 is used, unless
            // random mode is on and the now-playing file has at least one non-comment line; in
            // that case one of those lines is picked at random.
            if (param.Length > 1) {
                nowPlaying = NowPlaying.WinampMessage2;
            } else {
                nowPlaying = NowPlaying.WinampMessage1;
                if (NowPlaying.UseRandomNowPlaying) {
                    var lines = Files.ReadFileNoComments(Scripting.Scripting.NowPlayingFile);
                    if (lines.Count > 0) {
                        nowPlaying = lines[Scripting.Classes.TextNumbers.Randgen.Next(0, lines.Count)];
                    }
                }
            }
            // Both placeholders become $1, so they are evaluated the same way as $1 against the
            // temporary script built below.
            nowPlaying = nowPlaying.Replace("$user", "$1");
            nowPlaying = nowPlaying.Replace("$nick", "$1");

            // The throwaway script supplies the context for identifier evaluation: the window's
            // channel, the user's own entry (null if their nick is not in Users), the server, the
            // window, and the arguments split on spaces. With no arguments, the three arrays each
            // hold one empty string.
            var s = new Script(new CoreScript(string.Empty));
            s.Channel = Scripting.Scripting.FindChannel(win);
            s.User = server.Users.ContainsKey(server.Nick) ? server.Users[server.Nick] : null;
            s.Server = server;
            s.Window = window;

            s.Message = string.Join(" ", param, 1, param.Length - 1).Split(new[] { ' ' });
            s.Messagex = string.Join(" ", param, 1, param.Length - 1).Split(new[] { ' ' });
            s.ParmMessagex = string.Join(" ", param, 1, param.Length - 1).Split(new[] { ' ' });

            var inputTokens = MetaIdentifiers.ParseIdentifiers(nowPlaying, false, false, null, 1);
            nowPlaying = Scripting.Scripting.ExecuteIdentifiersWrapper(s, 1, inputTokens);

            // From here on, the window's own server and names are used rather than the server
            // parameter. WinampStyle1 picks an emote over a normal user message.
            var eat = SendMessages.PreSendMsg(win.Server, win.WindowName, nowPlaying, "/np", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out nowPlaying);
            if (NowPlaying.WinampStyle1) {
                SendMessages.SendMsg(nowPlaying, win.WindowName, win.Server != null ? win.Server.Nick : string.Empty, win.Server, win.Name, Utils.Enums.MessageType.MsgEmote, quiet, false, true, eat);
            } else {
                SendMessages.SendMsg(nowPlaying, win.WindowName, win.Server != null ? win.Server.Nick : string.Empty, win.Server, win.Name, Utils.Enums.MessageType.MsgUser, quiet, false, true, eat);
            }
        }
    }
}
