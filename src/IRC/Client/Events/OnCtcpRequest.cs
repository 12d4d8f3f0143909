/*
 * Handles an incoming CTCP request sent privately or in a channel. Plugins see it first, then the
 * ignore and control-code rules apply, then the on-CTCP scripts run, and finally the request is
 * displayed and VERSION, TIME and PING are answered. The ref parameters eatData and dccFolder are
 * outputs: eatData records how far plugins or scripts halted the event, and dccFolder returns a
 * download folder that a script set through the dcc hash entry. Each stage reads the eatData left
 * by the one before it, so the order of plugin calls, script loop and display checks matters. The
 * ignore flag only stops display and replies; plugins and scripts still run.
 */
using System;
using System.Collections.Generic;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.DCC;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.Plugins;
using UserWrapper = ZensaLix.Plugins.InterfacesV2.UserWrapper;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using User = ZensaLix.IRC.Core.User;


namespace ZensaLix.IRC.Client.Events
{
    using Scripting = ZensaLix.IRC.Scripting.Scripting;

    static class OnCtcpRequest
    {
        internal static void IRCCore_OnCtcpRequest(Server server, Channel channel, User user, string command, string args,
                string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags, bool ignore, bool isServer,
                ref EatData eatData, ref string dccFolder) {
            //Change this to eatnone since plugins returning eatall is now bypassing scriptnotify events and on ctcp events.
            eatData = EatData.EatNone;
            // Cleared up front so the caller gets an empty folder unless a script supplies one
            // through the dcc hash entry below.
            dccFolder = string.Empty;
            if (channel != null)
            {
                // For channel requests, plugins get the sender's ChannelUser from the channel
                // list, or a temporary one built from the User when the nick is not listed. The
                // text is command plus args with trailing spaces trimmed, so empty args give just
                // the command.
                eatData = PluginHostv2.SendChannelCtcpMessage(channel.ChannelWrapperv2,
                    (channel.Users.ContainsKey(user.Nick)
                        ? channel.Users[user.Nick]
                        : new ChannelUser(user, channel)).ChannelUserWrapperV2,
                    (command + " " + args).TrimEnd(' '),
                    rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eatData);
            }
            else
            {
                eatData = PluginHostv2.SendPrivateCtcpMessage(server.ServerWrapperv2,
                    new UserWrapper(user), (command + " " + args).TrimEnd(' '), rawMessage, rawBytes,
                    serverTime, MessageTags.MessageTagsArray(messageTags), eatData);
            }
            // The older plugin interface runs after the v2 one and receives its result, so either
            // interface can raise the eat level.
            eatData = PluginHost.GetData(server.ServerWrapper, rawMessage, eatData);
            // Used below only to build the prefixed sender name for channel requests.
            var userPrefix = IrcCore.GetChannelPrefix(rawMessage, server);
            // The default window key joins the channel and server names with ¦ for channel
            // requests, or is the server name alone for private ones. It is later remapped by the
            // output-window options.
            var currentWindow = (channel != null ? channel.Name + "¦" + server.Name : server.Name);
            var stripped = 0;
            var msg = args.Length > 0 ? $"{command} {args}" : command;
            // Codes are stripped when the global option is on or when the sender is code-ignored.
            // The value written to stripped is passed to scripts as $stripped.
            if (Messages.StripControlCodes ||
                IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Codes, server, channel != null ? channel.Name : string.Empty, msg))
            {
                msg = Strings.StripAll(msg, out stripped);
            }//strip codes before ctcp event so we can view all the control chars, beep, etc
            // EatAll from a plugin, or a CTCP ignore, ends processing before scripts, display and
            // replies. The ignore check sees msg after any stripping.
            if (eatData == EatData.EatAll || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Ctcp, server, channel != null ? channel.Name : string.Empty, msg))
            {
                return;
            }
            // Script triggers are evaluated only when Scripting.Ctcp is set.
            if (Scripting.Ctcp)
            {
                var dccData = string.Empty;

                // For a DCC request, the second space-separated word of args is taken as the file
                // name and joined to its download folder to give $filename. For example, args
                // "SEND report.txt ..." yields the folder chosen for report.txt plus the cleaned
                // name.
                if (Strings.Compare(command, "DCC"))
                {
                    var ctcp = args.Split(' ');
                    if (ctcp.Length > 1)
                    {
                        dccData = Files.Combine(DccFolders.GetFolder(ctcp[1], user.Nick),
                            Logging.FixLogChars(ctcp[1]));
                    }
                }

                // Holds the path of the script whose trigger fired most recently; a later trigger
                // from that same path is skipped.
                var triggeredCommand = string.Empty;

                for (var i = 0; i < Scripting.OnCtcp.Count; i++)
                {
                    //Now check for the scripted triggers
                    var script = Scripting.OnCtcp[i];
                    if (Strings.Compare(triggeredCommand, script.FullPath)) { continue; }//if this scripts trigger has already fired
                    // NotHalted triggers run only while nothing has eaten the event, and earlier
                    // scripts in this loop can change that.
                    if (script.NotHalted && eatData != EatData.EatNone) { continue; }
                    if (!Grouping.CheckGroup(script)) { continue; }

                    // NotMe triggers skip requests whose sender nick equals the client's own nick
                    // on this server, and Me triggers fire only for those.
                    if (script.NotMe && Strings.Compare(user.Nick, server.Nick))
                    {
                        continue;
                    }
                    if (script.Me && !Strings.Compare(user.Nick, server.Nick))
                    {
                        continue;
                    }

                    // The second trigger parameter is the match text, evaluated with the event's
                    // identifiers. With the Regex flag it is used as a regular expression;
                    // otherwise the other MetaRegexExt constructor is used.
                    var eval = Scripting.EvalParameter(script.TriggerParams[1], script.FullPath, channel, user, server,
                        server.Name, msg, rawMessage, rawBytes);
                    var isMatch = script.Regex ? new MetaRegexExt(eval) : new MetaRegexExt(eval, true);

                    if (script.Regex)
                    {
                        // Only regex triggers replace the shared RegularExp.MetaRegexExt;
                        // non-regex matches leave the previous value in place.
                        RegularExp.MetaRegexExt = isMatch;
                    }

                    // An invalid pattern counts as no match.
                    if (!isMatch.ValidRegex || isMatch.Matches(msg).Count == 0) { continue; }

                    // The third parameter is the window filter. Channel events test it against the
                    // channel name, and private events test it against the nick.
                    var window = Scripting.EvalParameter(script.TriggerParams[2], script.FullPath, channel, user, server,
                        channel != null ? channel.Name + "¦" + server.Name : "\x0002" + user.Nick + "¦" + server.Name, msg, rawMessage, rawBytes
                        );

                    if (channel != null)
                    {
                        if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, window, out string tok)) continue;
                    }
                    else
                    {
                        if (!Tokens.IsWindowTok(WindowType.Private, user.Nick, window, out string toke)) continue;
                    }

                    // The path is recorded only after every filter has passed.
                    triggeredCommand = script.FullPath;

                    // $halted tells the script whether a plugin or an earlier script already ate
                    // the event.
                    var hash = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                        { "$halted", eatData != EatData.EatNone ? "$true" : "$false" },
                        { "$stripped", stripped.ToString() },
                        { "$matchkey", eval },
                        { "$msgtags", messageTags },
                        { "$filename", dccData }
                    };

                    // The dcc key exists only for DCC SEND. Scripts may overwrite it, and its
                    // value is read back after the script runs.
                    if (msg.StartsWith("DCC SEND ", StringComparison.OrdinalIgnoreCase))
                    {
                        hash.Add("dcc", "$true");
                    }

                    if (serverStamp )
                    {
                        // $msgstamp is the server time in whole Unix seconds, added only when the
                        // message carried a server timestamp.
                        hash.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString());
                    }
                    
                    // The script runs here, and a true result means it halted the event.
                    var halt = Scripting.OnBeforeEvent(new Script(script), "CTCP", user, channel, server,
                        currentWindow, msg.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                        rawMessage.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries),
                        msg.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), msg.Split(' '), hash,
                        new List<ModesStruct>(), eatData != EatData.EatNone);

                    // A halt raises EatNone to EatText. That stops the display below and skips any
                    // NotHalted triggers that follow in the loop.
                    if (eatData == EatData.EatNone && halt) eatData = EatData.EatText;

                    // If a script sets dcc to $false, the DCC send is suppressed like a halt. Any
                    // value other than $true is taken, unquoted, as the download folder returned
                    // through dccFolder; $true leaves the folder empty.
                    if (hash.ContainsKey("dcc"))
                    {
                        if (Strings.Compare(hash["dcc"], "$false"))
                        {
                            eatData = EatData.EatText;
                        }
                        else
                        {
                            dccFolder = !Strings.Compare(hash["dcc"], "$true") ? Strings.NoQt(hash["dcc"]) : string.Empty;
                        }
                    }
                }
            }

            if (eatData > 0 || ignore) { return; }//halt the raw message

            if (channel != null)
            {
                // Output windows are remapped by event type: channel CTCP, server CTCP or private
                // CTCP.
                currentWindow = Options.Options.GetOutputWin(EventName.CCtcp, currentWindow);
            }
            else
            {
                currentWindow = isServer
                    ? Options.Options.GetOutputWin(EventName.SCtcp, currentWindow)
                    : Options.Options.GetOutputWin(EventName.Ctcp, currentWindow);
            }


            //Show tips on the user update 1.8.3K
            if (channel != null)
            {
                if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.ChannelCtcp] == 1)
                {
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes,
                        Language.ChannelCtcp + Environment.NewLine + server.Network,
                        string.Format(Language._0On1Sends2, user.Nick, channel.Name, msg),
                        channel.Name + "¦" + server.Name, TipsItem.ChannelCtcp, user.Mask, server
                        );
                }
            }
            else
            {
                if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.PrivateCtcp] == 1)
                {
                    Options.Options.MainForm.ShowTip(TipsOptions.TipTimes,
                        Language.PrivateCtcp + Environment.NewLine + server.Network,
                        string.Format(Language._0Sends1, user.Nick, msg),
                        currentWindow, TipsItem.PrivateCtcp, user.Mask, server
                        );
                }
            }

            // A channel request from a user with a known prefix shows as
            // ChannelNick:prefix+channel, for example bob, @ and #chat give bob:@#chat. Otherwise
            // only the nick is shown.
            var from = !String.IsNullOrEmpty(userPrefix) && channel != null
                ? (channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick].ChannelNick : user.Nick) +
                  ":" + userPrefix + channel.Name
                : user.Nick;
            var displayFrom = Options.Options.BoldiFyText(from);
            var displayCommand = Options.Options.BoldiFyText(command.ToUpperInvariant());


            // Only VERSION, TIME and PING are answered, unless CTCP replies are disabled, and each
            // reply is sent after its display line.
            switch (command.ToLowerInvariant())
            {
                case "version":
                    Messages.Insert(from, string.Empty, string.Empty,
                        String.Format(Language.CTCP0From1, displayCommand, displayFrom),
                        currentWindow, MessageType.MsgCtcp, -1, localTime);
                    // Replies go through the .ctcpreply alias in the current window, and VERSION
                    // reports the client name with its full version constant.
                    if (!General.DisableCtcp)
                        Scripting.ExecuteAlias("/.ctcpreply " + user.Nick + " VERSION ZensaLix " + Constants.FullVersion, currentWindow);
                    break;
                case "time":
                    Messages.Insert(from, string.Empty, string.Empty,
                        String.Format(Language.CTCP0From1, displayCommand, displayFrom),
                        currentWindow, MessageType.MsgCtcp, -1, localTime);
                    if (!General.DisableCtcp)
                        Scripting.ExecuteAlias("/.ctcpreply " + user.Nick + " TIME " + Date.FixTime("%ddd %mmm %dd %HH:%ii:%ss %yyyy", DateTime.Now), currentWindow);
                    break;
                case "ping":
                    Messages.Insert(from, string.Empty, string.Empty,
                        String.Format(Language.CTCP0From1, displayCommand, displayFrom),
                        currentWindow, MessageType.MsgCtcp, -1, localTime);
                    // PING echoes msg back, so the peer's arguments return as received unless
                    // control codes were stripped from them.
                    if (!General.DisableCtcp)
                        Scripting.ExecuteAlias("/.ctcpreply " + user.Nick + " " + msg, currentWindow);
                    break;
                default:
                    // Commands that get no reply are shown uppercased with their trimmed
                    // arguments.
                    Messages.Insert(from, string.Empty, string.Empty,
                        String.Format(Language.CTCP0From1,
                            Options.Options.BoldiFyText(command.ToUpperInvariant() + " " + args.Trim(' ')), displayFrom),
                        currentWindow, MessageType.MsgCtcp, -1, localTime);
                    break;
            }
        }
    }
}
