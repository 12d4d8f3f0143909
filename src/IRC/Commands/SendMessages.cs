/*
 * Turns the /msg, /query, /say, /me, /describe and /notice commands into outgoing IRC PRIVMSG or
 * NOTICE lines, or lines on an active DCC chat. Each command handler checks the server and its
 * parameters, picks the target and the window that will show the local echo, then calls PreSendMsg
 * and passes its result to SendMsg. PreSendMsg must run first because it returns the text as
 * plugins rewrote it, plus the EatData that SendMsg uses to decide whether to show it, send it, or
 * drop it. SendMsg echoes each input line locally and cuts it into chunks that fit the server's
 * line length, measured in bytes of the output encoding.
 */
#region Usings

using System;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.DCC;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using Dcc = ZensaLix.IRC.DCC.Dcc;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

#endregion

namespace ZensaLix.IRC.Commands
{
    internal static class SendMessages
    {
        /// <summary>
        /// Gives both plugin hosts a chance to see, rewrite or suppress an outgoing message. The
        /// newer host runs first and its rewritten text is what the older host receives, so text2
        /// holds the result of both. The EatData each host returns is fed into the next call, and
        /// the final value is returned.
        /// </summary>
        internal static EatData PreSendMsg(Server server, string target, string text, string command, ZensaLix.Plugins.ApiV2.Enumerators.MessageType messageType, out string text2)
        {
            var eatData = EatData.EatNone;
            // The server is the fallback object for the older host, for example a channel name the
            // client has not joined.
            object targetObject = server;

            // For a joined channel, sending counts as activity, so our own idle time in that
            // channel is reset to now.
            if (Tools.IsChan(server.ChannelPrefix, target))
            {
                if (server.Channels.ContainsKey(target))
                {
                    targetObject = server.Channels[target];
                    if (server.Channels[target].Users.ContainsKey(server.Nick))
                    {
                        server.Channels[target].Users[server.Nick].IdleTime = DateTime.UtcNow;
                    }
                }
            }
            else
            {
                // For a non-channel target, the older host gets whatever FindUser returns for the
                // name.
                targetObject = server.FindUser(target);
            }

            eatData = Plugins.PluginControl.PluginHostv2.SendMessageSent(server.ServerWrapperv2, target, text, command, messageType, eatData, out text2);

            eatData = Plugins.PluginControl.PluginHost.SendUserMessage(server.ServerWrapper, targetObject, text2, eatData);
            
            return eatData;
        }

        /// <summary>
        /// Sends text to target, either through the server or, when dccChat is given, over that DCC
        /// chat. EatAll drops the message completely. Any other value except EatNone still sends
        /// it, but skips the local echo. nick and haveWin only shape the echo shown in the window.
        /// </summary>
        internal static void SendMsg(string text, string target, string nick, Server server, string window, MessageType messageType, bool quiet, bool notice,
            bool haveWin, EatData eatData, DccFile dccChat = null)
        {
            if (eatData == EatData.EatAll)
            {
                return;
            }
            // With echo-message, the server sends our own messages back to us, so the local echo
            // is turned off to avoid showing each line twice.
            if (server.UsingEchoMessage)
            {
                quiet = true;
            }

            if (server.Channels.ContainsKey(target) && server.Channels[target].Users.ContainsKey(server.Nick))
            {
                server.Channels[target].Users[server.Nick].IdleTime = DateTime.UtcNow;
            }

            // 151 is the assumed prefix size when our own user entry is unknown. A known prefix
            // length gets one more for notices. DCC lines carry no server prefix, so they get
            // zero.
            int prefixLength = 151;
            if (server.Users.ContainsKey(server.Nick))
                prefixLength = server.Users[server.Nick].PrefixLength + (notice ? 1 : 0);
            if (dccChat != null)
                prefixLength = 0;

            // Each line of the input is echoed and sent on its own. "\r\n" comes first in the
            // separator list so that a CRLF pair counts as one break and does not produce an extra
            // empty line.
            foreach (string msg in text.Split(new[] {"\r\n", "\r", "\n"}, StringSplitOptions.None))
            {
                // The echo appears only when no plugin claimed the message and the call is not
                // quiet.
                if (eatData == EatData.EatNone && !quiet)
                {

                    if (messageType == MessageType.MsgCtcp)
                    {
                        string[] dtxt = msg.Split(' ');
                        // The CTCP command word is uppercased and bolded, so "version now" shows
                        // as a bold "VERSION" followed by "now".
                        if (dtxt.Length != 0) dtxt[0] = (dtxt.Length != 0 ? dtxt[0].ToUpperInvariant() : string.Empty).BoldiFyText();
                        Messages.Insert(nick, string.Empty, string.Empty, string.Format(Language.SentCTCP0To1, string.Join(" ", dtxt), nick.BoldiFyText()), window, MessageType.MsgCtcp,
                                        timeStamp: DateTime.UtcNow);
                    }
                    else if (messageType == MessageType.MsgEmote && !haveWin)
                    {
                        Messages.Insert(nick, string.Empty, "-> *" + target + "*", msg, window, messageType, timeStamp: DateTime.UtcNow);
                    }
                    else if (messageType == MessageType.MsgNotice)
                    {
                        Messages.Insert(String.Empty, String.Empty, nick, msg, window, messageType, timeStamp: DateTime.UtcNow);
                    }
                    else
                    {
                        Messages.Insert(nick, string.Empty, string.Empty, msg, window, messageType, timeStamp: DateTime.UtcNow);
                    }
                }

                // DCC chat always uses UTF-8, while server traffic uses the encoding chosen for
                // that server.
                Encoding outputEncoding = dccChat != null ? System.Text.Encoding.UTF8 : server.Encoding;
                int maxChars;

                if (Messages.SplitMessages)
                {
                    // The byte budget per chunk is the server line length minus the prefix, the
                    // target, a newline and the extra framing for emotes or CTCP. Example:
                    // LineLength 512, prefixLength 60, target "#chan" and a two-character newline
                    // give 512 - (60 + 5 + 2) = 445 for a plain message, or 437 for an emote.
                    maxChars = server.LineLength -
                               (prefixLength + target.Length + Environment.NewLine.Length +
                                (messageType == MessageType.MsgEmote ? 8 : 0) +
                                (messageType == MessageType.MsgCtcp ? 2 : 0));
                }
                else
                {
                    // With splitting off, every input line goes out as a single chunk.
                    maxChars = Int32.MaxValue;
                }

                string remainder = msg;
                bool updated = false;
                // Each pass sends one chunk and removes it from remainder. The loop ends once
                // nothing is left.
                while (!updated)
                {
                    // The first guess is up to maxChars characters. Its size in bytes is then
                    // adjusted by the two loops below.
                    int chars = maxChars > remainder.Length ? remainder.Length : maxChars;
                    // The byte size of the whole remainder decides whether the word-boundary
                    // search below runs at all.
                    int byteCount = outputEncoding.GetByteCount(remainder);

                    string line = remainder.Substring(0, chars);
                    // An empty input line ends the loop without sending anything, so blank lines
                    // in the text are skipped on the wire.
                    if (string.IsNullOrEmpty(line))
                    {
                        break;
                    }
                    int byteLen = outputEncoding.GetByteCount(line);

                    // Adds one character at a time while the chunk is under the byte budget and
                    // more text remains.
                    while (byteLen < maxChars && line.Length < remainder.Length)
                    {
                        line = remainder.Substring(0, line.Length + 1);
                        byteLen = outputEncoding.GetByteCount(line);
                    }
                    // Drops characters from the end until the bytes fit. Example: 445 two-byte
                    // UTF-8 characters make 890 bytes, and the chunk shrinks to 222 characters, or
                    // 444 bytes.
                    while (byteLen > maxChars && line.Length > 0)
                    {
                        line = line.Substring(0, line.Length - 1);
                        byteLen = outputEncoding.GetByteCount(line);
                    }

                    // When the rest does not fit in one chunk, the code looks back over the last
                    // 20 characters for a space and cuts just after it, so a word is not split.
                    // Example: a chunk ending "hello wor" is cut to end at "hello ", and "wor"
                    // starts the next chunk. If there is no space, the hard cut stays.
                    if (byteCount > maxChars)
                    {
                        for (int i = (line.Length - 1); i > line.Length - 21; i--)
                        {
                            if (line[i] != ' ') continue;

                            line = line.Substring(0, i + 1);
                            break;
                        }
                    }
                    remainder = remainder.Substring(line.Length, remainder.Length - line.Length);

                    // On DCC an emote is framed as a CTCP ACTION between \x01 characters. Other
                    // types are written as plain lines.
                    if (dccChat != null)
                    {
                        if (messageType == MessageType.MsgEmote)
                        {
                            dccChat.WriteLine(string.Format("{0}ACTION {1} {2}", (char) 1, line, (char) 1));
                        }
                        else
                        {
                            dccChat.WriteLine(line);
                        }
                    }
                    else
                    {
                        // CTCP is checked before the notice flag, and the notice flag before the
                        // emote type. So a call with notice set always sends NOTICE, unless the
                        // type is CTCP.
                        if (messageType == MessageType.MsgCtcp)
                        {
                            server.SendRaw(string.Format("PRIVMSG {0} :{1}{2}{1}", target, (char) 1, line), true, true);
                        }
                        else if (notice)
                        {
                            server.SendRaw(string.Format("NOTICE {0} :{1}", target, line), true, true);
                        }
                        else if (messageType == MessageType.MsgEmote)
                        {
                            server.SendRaw(string.Format("PRIVMSG {0} :{1}ACTION {2}{3}", target, (char) 1, line, (char) 1), true, true);
                        }
                        else
                        {
                            server.SendRaw(string.Format("PRIVMSG {0} :{1}", target, line), true, true);
                        }
                    }

                    // The last chunk takes the remainder to zero length, which ends the loop.
                    if (remainder.Length == 0) updated = true;
                }
            }
        }

        /// <summary>
        /// /msg target text. param[0] is the command itself, so at least three entries are needed.
        /// Every branch sends to the same target. They differ only in where the echo appears and
        /// how it looks. DCC "=" targets are the only path that skips the plugins.
        /// </summary>
        internal static void Msg(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/msg: " + Language.NotConnectedToAServer, line);
                return;
            }
            if (param.Length < 3)
            {
                Scripting.Scripting.ShowScriptError(script, "/msg: " + Language.InsufficientParameters, line);
                return;
            }
            string target = param[1];
            // Everything after the target becomes the message, joined again with single spaces.
            string text = string.Join(" ", param, 2, param.Length - 2);
            if (string.IsNullOrEmpty(target.Trim(' ')) || string.IsNullOrEmpty(text))
            {
                Scripting.Scripting.ShowScriptError(script, "/msg: " + Language.InsufficientParameters, line);
                return;
            }
            // A comma-separated target list, or a target starting with one of the server's user
            // prefix characters, is echoed in the current window as "-> *target*" and does not
            // open a window.
            bool multi = target.Contains(",");
            bool isUser = false;

            foreach (var a in server.UserPrefix)
            {
                if (target.StartsWith(a.ToString(), StringComparison.Ordinal)) isUser = true;
            }

            if (multi || isUser)
            {
                var eatData = PreSendMsg(server, target, text, "/msg", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                SendMsg(text, target, "-> *" + target + "*", server, window, MessageType.MsgNotice, quiet, false, true, eatData, null);
                return;
            }
                
            // For a channel, the echo goes into the channel's window when one is open, using our
            // nick. Otherwise it goes into the current window in the "-> *target*" form.
            if (Tools.IsChan(server.ChannelPrefix, target))
            {
                if (WindowControl.CheckWindow(target + WindowControl.Seperator + server.Name))
                {                    
                    var eatData = PreSendMsg(server, target, text, "/msg", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                    SendMsg(text, target, server.Nick, server, target + WindowControl.Seperator + server.Name, MessageType.MsgUser, quiet, false, true, eatData, null);
                    return;
                }

                var eatData2 = PreSendMsg(server, target, text, "/msg", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                SendMsg(text, target, "-> *" + target + "*", server, window, MessageType.MsgNotice, quiet, false, true, eatData2, null);
                return;
            }
                
            // A target starting with "=" names a DCC chat window. The message goes over that
            // connection with EatNone, because no plugin step runs here.
            if (target.StartsWith("=", StringComparison.Ordinal))
            {
                FormWindow fwindow = WindowControl.GetFormWindow(target + WindowControl.Seperator + server.Name);
                if (fwindow == null)
                {
                    Scripting.Scripting.ShowScriptError(script, "/msg: " + Language.NoSuchNick, line);
                    return;
                }
                if (Dcc.Chats.ContainsKey(fwindow.DccId) && Dcc.Chats[fwindow.DccId].IsConnected)
                {
                    SendMsg(text, target, server.Nick, server,
                            target + WindowControl.Seperator + server.Name,
                            MessageType.MsgUser, quiet, false, true, EatData.EatNone, Dcc.Chats[fwindow.DccId]);
                    return;
                }
                Scripting.Scripting.ShowScriptError(script, "/msg: " + Language.DccChatIsNotActive, line);
                return;
            }

            if (WindowControl.CheckWindow("\u0002" + target + WindowControl.Seperator + server.Name))
            {
                var eatData = PreSendMsg(server, target, text, "/msg", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                SendMsg(text, target, server.Nick, server,
                        "\u0002" + target + WindowControl.Seperator + server.Name,
                        MessageType.MsgUser, quiet, false, true, eatData, null);
                return;
            }
            // With OpenWindowOnMsg set, a private window is created, the message is echoed there
            // and that window becomes selected. This branch only runs when quiet is false, so
            // passing false below changes nothing.
            if (WindowOptions.OpenWindowOnMsg && !quiet)
            {
                WindowControl.AddWindow("\u0002" + target, server.Name, string.Empty, true, WindowType.Private, string.Empty);
                var eatData = PreSendMsg(server, target, text, "/msg", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                SendMsg(text, target, server.Nick, server,
                        "\u0002" + target + WindowControl.Seperator + server.Name,
                        MessageType.MsgUser, false, false, true, eatData, null);
                
                WindowControl.SetSelectedWindow("\u0002" + param[1] + WindowControl.Seperator + server.Name);
                return;
            }
            // Fallback when there is no private window and none is opened: send, and echo "->
            // *target*" in the current window.
            var eatData3 = PreSendMsg(server, target, text, "/msg", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
            SendMsg(text, target, "-> *" + target + "*", server, window, MessageType.MsgNotice, quiet, false, true, eatData3, null);
        }

        /// <summary>
        /// /query [-flags] nick [text]. Opens or focuses a private window for nick and, if text
        /// follows, sends it there. A null server makes the call do nothing.
        /// </summary>
        internal static void Query(string[] param, Server server, bool quiet, string window, Script script, int line)
        {
            if (server == null) return;

            int pCount = 1;
            bool isMinimized = false;
            bool isMaximized = false;
            // A leading "-" argument is scanned letter by letter. 'n' means minimized and 'x'
            // means maximized, and other letters are ignored. So "/query -nx bob hi" sets both
            // flags, and the target becomes param[2].
            if (pCount < param.Length && !string.IsNullOrEmpty(param[pCount]) && param[pCount][0] == '-')
            {
                for (int i = 0; i < param[pCount].Length; i++)
                {
                    switch (param[pCount][i])
                    {
                        case 'n':
                            isMinimized = true;
                            break;
                        case 'x':
                            isMaximized = true;
                            break;
                    }
                }
                pCount++;
            }
            // A target is required after any flags. Missing or blank reports insufficient
            // parameters.
            if (pCount >= param.Length ||
                string.IsNullOrEmpty(param[pCount].Trim(' ')))
            {
                Scripting.Scripting.ShowScriptError(script, "/query: " + Language.InsufficientParameters, line);
                return;
            }
            string target = param[pCount];
            string windowTarget = "\u0002" + target + WindowControl.Seperator + server.Name;
            pCount++;            
            string text = string.Join(" ", param, pCount, param.Length - pCount);
            bool isChan = Tools.IsChan(server.ChannelPrefix, target);
            bool multi = target.Contains(",");

            // Channels cannot be queried, so they are rejected.
            if (isChan)
            {
                Scripting.Scripting.ClientMessage("/query: " + Language.InvalidParameters, window);
                return;
            }
            
            if (!multi)
            {
                FormWindow fwindow = WindowControl.FindWindow(target, server);
                if (fwindow == null)
                {
                    // "=" names only existing DCC chat windows. No window is created for one that
                    // is not found.
                    if (target.StartsWith("=", StringComparison.Ordinal))
                    {
                        Scripting.Scripting.ClientMessage("/query: " + Language.NoSuchNick, window);
                        return;
                    }

                    // The requested state is recorded in Options.WindowState before the window is
                    // created, unless an entry for the nick already exists. With both flags given,
                    // only Minimized is recorded.
                    if (isMinimized && !Options.Options.WindowState.ContainsKey(target))
                    {
                        Options.Options.WindowState.Add(target, FormWindowState.Minimized);
                    }
                    else if (isMaximized && !Options.Options.WindowState.ContainsKey(target))
                    {
                        Options.Options.WindowState.Add(target, FormWindowState.Maximized);
                    }

                    WindowControl.AddWindow("\u0002" + target, server.Name, string.Empty, true, WindowType.Private, string.Empty);
                    fwindow = WindowControl.GetFormWindow(windowTarget);
                    if (fwindow == null) return;
                }
                // A state flag sets the window's state, and minimized wins over maximized. Only
                // when no flag was given is the window selected.
                if (isMinimized || isMaximized)
                {
                    if (isMinimized)
                    {
                        fwindow.WindowState = FormWindowState.Minimized;
                    }
                    else
                    {
                        fwindow.WindowState = FormWindowState.Maximized;
                    }
                }
                else if (!WindowControl.SelectedWindow.Compare(fwindow.Name, true))
                {
                    WindowControl.SelectedWindow = fwindow.Name;
                }
            }
            // For a DCC chat window, any text goes straight over the chat. This path returns
            // whether or not text was given.
            if (!multi && target.StartsWith("=", StringComparison.Ordinal))
            {
                FormWindow fwindow = WindowControl.FindWindow(target, server);
                if (fwindow == null || fwindow.WindowType != WindowType.Chat)
                {
                    Scripting.Scripting.ClientMessage("/query: " + Language.NoSuchNick, window);
                }
                else
                {
                    if (Dcc.Chats.ContainsKey(fwindow.DccId) && Dcc.Chats[fwindow.DccId].IsConnected)
                    {
                        SendMsg(text, fwindow.WindowName,
                                fwindow.Server != null ? fwindow.Server.Nick : string.Empty,
                                fwindow.Server, fwindow.Name, MessageType.MsgUser, quiet, false, true, EatData.EatNone, Dcc.Chats[fwindow.DccId]);
                    }
                    else
                    {
                        Scripting.Scripting.ClientMessage("/query: " + Language.DccChatIsNotActive, window);
                    }
                }
                return;
            }
            // Without text the query only opens the window. With text, the message passes through
            // the plugins under the "/msg" label. It is echoed in the private window, or in the
            // current window when the target is a list.
            if (!string.IsNullOrEmpty(text))
            {
                if (!server.IsConnected)
                {
                    Scripting.Scripting.ShowScriptError(script, param[1] + ": " + Language.NotConnectedToAServer, line);
                    return;
                }
                var eatData = PreSendMsg(server, target, text, "/msg", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                SendMsg(text, target, server.Nick, server, multi ? window : windowTarget, multi ? MessageType.MsgNotice : MessageType.MsgUser, quiet, false, true, eatData, null);
            }
        }

        /// <summary>
        /// /say text. Sends to whatever the current window is connected to: its channel, its
        /// private nick, or its DCC chat. Any other window type is an error.
        /// </summary>
        internal static void Say(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/say: " + Language.NotConnectedToAServer, line);
                return;
            }
            FormWindow fwindow = WindowControl.GetFormWindow(window);
            if (fwindow == null) return;

            // All arguments after the command make up the text. Text made only of spaces is
            // rejected.
            string text = string.Join(" ", param, 1, param.Length - 1);
            if (string.IsNullOrEmpty(text.Trim(' ')))
            {
                Scripting.Scripting.ShowScriptError(script, "/say: " + Language.InsufficientParameters, line);
                return;
            }

            switch (fwindow.WindowType)
            {
                // Channel and private windows take the same path. The window's own name is the
                // target, and the echo goes into that same window.
                case WindowType.Channel:
                    {
                        var eatData = PreSendMsg(server, fwindow.WindowName, text, "/say", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                        SendMsg(text, fwindow.WindowName, server.Nick, server, window,
                            MessageType.MsgUser, quiet, false, true, eatData, null);
                        break;
                    }
                case WindowType.Private:
                    {
                        var eatData = PreSendMsg(server, fwindow.WindowName, text, "/say", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                        SendMsg(text, fwindow.WindowName, server.Nick, server, window,
                            MessageType.MsgUser, quiet, false, true, eatData, null);
                        break;
                    }
                case WindowType.Chat:
                    {
                        // A chat window sends only while its DCC connection is up. Here the plugin
                        // step uses the window's own server.
                        if (Dcc.Chats.ContainsKey(fwindow.DccId) && Dcc.Chats[fwindow.DccId].IsConnected)
                        {
                            var eatData = PreSendMsg(fwindow.Server, fwindow.WindowName, text, "/say", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                            SendMsg(text, fwindow.WindowName,
                                    fwindow.Server != null ? fwindow.Server.Nick : string.Empty,
                                    fwindow.Server, fwindow.Name,
                                    MessageType.MsgUser, quiet, false, true, eatData, Dcc.Chats[fwindow.DccId]);
                        }
                        else
                        {
                            Scripting.Scripting.ClientMessage("/say: " + Language.DccChatIsNotActive, window);
                        }
                        break;
                    }
                default:
                    Scripting.Scripting.ShowScriptError(script, "You are not on a channel", line);
                    break;
            }
        }

        /// <summary>
        /// /me text. Sends an emote, a CTCP ACTION, into the current window. The window must be a
        /// channel, private or DCC chat window. Error messages start with param[0], so they show
        /// the command as it was typed.
        /// </summary>
        internal static void Me(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, param[0] + ": " + Language.NotConnectedToAServer, line);
                return;
            }
            FormWindow fwindow = WindowControl.GetFormWindow(window);
            if (fwindow == null || (fwindow.WindowType != WindowType.Channel && fwindow.WindowType != WindowType.Private && fwindow.WindowType != WindowType.Chat))
            {
                Scripting.Scripting.ShowScriptError(script, param[0] + ": " + Language.InvalidWindow, line);
                return;
            }
            string text = string.Join(" ", param, 1, param.Length - 1);
            if (string.IsNullOrEmpty(text.Trim(' ')))
            {
                Scripting.Scripting.ShowScriptError(script, param[0] + ": " + Language.InsufficientParameters, line);
                return;
            }
            // DCC chat windows send the emote over the chat connection when it is active, and
            // report that it is inactive otherwise.
            if (fwindow.WindowType == WindowType.Chat)
            {
                if (Dcc.Chats.ContainsKey(fwindow.DccId) && Dcc.Chats[fwindow.DccId].IsConnected)
                {
                    var eatData = PreSendMsg(fwindow.Server, fwindow.WindowName, text, "/me", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                    SendMsg(text, fwindow.WindowName,
                            fwindow.Server != null ? fwindow.Server.Nick : string.Empty,
                            fwindow.Server, fwindow.Name,
                            MessageType.MsgEmote, quiet, false, true, eatData, Dcc.Chats[fwindow.DccId]);
                }
                else
                {
                    Scripting.Scripting.ClientMessage("/me: " + Language.DccChatIsNotActive, window);
                }
                return;
            }
            {
                // Channel and private windows send the ACTION through the server to the window's
                // target and echo it in that window.
                var eatData = PreSendMsg(fwindow.Server, fwindow.WindowName, text, "/me", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                SendMsg(text, fwindow.WindowName, server.Nick, server, fwindow.Name, MessageType.MsgEmote,
                    quiet, false, true, eatData, null);
            }
        }

        /// <summary>
        /// /describe target text. Sends an emote to a target other than the current window.
        /// param[1] is the target and everything from param[2] on is the text.
        /// </summary>
        internal static void Describe(string[] param, string window, bool quiet, Server server, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/describe: " + Language.NotConnectedToAServer, line);
                return;
            }
            // With only "/describe nick", joining from index 2 with a count of zero gives an empty
            // string, which is then rejected as insufficient parameters.
            string text = param.Length > 1 ? string.Join(" ", param, 2, param.Length - 2) : string.Empty;
            if (string.IsNullOrEmpty(text.Trim(' ')))
            {
                Scripting.Scripting.ShowScriptError(script, "/describe: " + Language.InsufficientParameters, line);
                return;
            }

            string shown = window;
            string nick = server.Nick;
            string target = param[1];

            bool multi = target.Contains(",");
            bool isUser = false;

            for (int i = 0; i < server.UserPrefix.Length; i++)
            {
                if (target.StartsWith(server.UserPrefix[i].ToString(), StringComparison.Ordinal)) isUser = true;
            }

            // Lists and prefixed targets pass haveWin as false, so SendMsg echoes the emote in the
            // current window as "-> *target*".
            if (multi || isUser)
            {
                var eatData = PreSendMsg(server, target, text, "/describe", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                SendMsg(text, target, target, server, window, MessageType.MsgEmote, quiet, false, false, eatData, null);
                return;
            }

            // DCC "=" targets must be open chat windows with an active connection. Otherwise a
            // message reports why nothing was sent.
            if (target.StartsWith("=", StringComparison.Ordinal))
            {
                FormWindow fwindow = WindowControl.GetFormWindow(target + WindowControl.Seperator + server.Name);
                if (fwindow == null)
                {
                    Scripting.Scripting.ClientMessage("/describe: " + Language.NoSuchNick, window);
                }
                else if (fwindow.WindowType == WindowType.Chat)
                {
                    if (Dcc.Chats.ContainsKey(fwindow.DccId) && Dcc.Chats[fwindow.DccId].IsConnected)
                    {
                        var eatData = PreSendMsg(fwindow.Server, fwindow.WindowName, text, "/describe", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
                        SendMsg(text, fwindow.WindowName,
                                fwindow.Server != null ? fwindow.Server.Nick : string.Empty,
                                fwindow.Server, fwindow.Name,
                                MessageType.MsgEmote, quiet, false, true, eatData, Dcc.Chats[fwindow.DccId]);
                    }
                    else
                    {
                        Scripting.Scripting.ClientMessage("/describe: " + Language.DccChatIsNotActive, window);
                    }
                }
                return;
            }

            // shown is the window that receives the echo and starts as the current one. openWin
            // goes false only when no private window exists and none is opened. SendMsg then uses
            // the "-> *target*" echo form.
            bool openWin = true;
            if (Tools.IsChan(server.ChannelPrefix, target))
            {
                // A channel echo moves to the channel's window only when that window is open.
                if (WindowControl.CheckWindow(target + WindowControl.Seperator + server.Name))
                {
                    shown = target + WindowControl.Seperator + server.Name;
                }
            }
            else
            {
                if (WindowControl.CheckWindow("\u0002" + target + WindowControl.Seperator + server.Name))
                {
                    shown = "\u0002" + target + WindowControl.Seperator + server.Name;
                }
                else if (WindowOptions.OpenWindowOnMsg && !quiet)
                {
                    shown = "\u0002" + target + WindowControl.Seperator + server.Name;
                    WindowControl.AddWindow("\u0002" + target, server.Name, string.Empty, true, WindowType.Private, string.Empty);
                    WindowControl.SetSelectedWindow("\u0002" + target + WindowControl.Seperator + server.Name);
                }
                else
                {
                    openWin = false;
                }
            }
            var eatData2 = PreSendMsg(server, target, text, "/describe", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out text);
            SendMsg(text, target, nick, server, shown, MessageType.MsgEmote, quiet, false, openWin, eatData2, null);
        }

        /// <summary>
        /// /notice target text. Always sends as a NOTICE, with the notice flag set and the plugin
        /// message type NOTICE. The echo in the current window reads "-&gt; -target-".
        /// </summary>
        internal static void Notice(string[] param, Server server, string window, bool quiet, Script script, int line)
        {
            if (server == null || !server.IsConnected)
            {
                Scripting.Scripting.ShowScriptError(script, "/notice: " + Language.NotConnectedToAServer, line);
                return;
            }
            // Needs the command, a target and at least one word of text. A blank target or empty
            // text is reported as insufficient parameters.
            if (param.Length < 3)
            {
                Scripting.Scripting.ShowScriptError(script, "/notice: " + Language.InsufficientParameters, line);
                return;
            }
            string target = param[1];
            string text = string.Join(" ", param, 2, param.Length - 2);
            if (string.IsNullOrEmpty(target.Trim(' ')) || string.IsNullOrEmpty(text))
            {
                Scripting.Scripting.ShowScriptError(script, "/notice: " + Language.InsufficientParameters, line);
                return;
            }
            var eatData = PreSendMsg(server, target, text, "/notice", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.NOTICE, out text);
            SendMsg(text, target, string.Format("-> -{0}-", param[1]), server, window, MessageType.MsgNotice,
                quiet, true, true, eatData, null);
        }
    }
}
