/*
 * Handles a CTCP reply from another user. The reply goes to v2 plugins as a channel or private
 * message, and a PING reply becomes a round-trip time. A reply to an address-book query is routed
 * to the address book and not printed. After the legacy plugin call and the ignore check, the
 * CTCPREPLY before-events and events run over the same shared eat state, and the reply is printed
 * only if nothing ate it.
 */
namespace ZensaLix.IRC.Client.Events {
    using Options = ZensaLix.Options;
    using Scripting = ZensaLix.IRC.Scripting;
    using RegexExt = ZensaLix.Utils.RegexExt;
    using ZensaLix.GUI;
    using ZensaLix.IRC.Core;
    using ZensaLix.IRC.Core.Channel;
    using ZensaLix.IRC.Core.IRCv3;
    using static ZensaLix.IRC.Core.ModeParser;
    using ZensaLix.IRC.Scripting;
    using ZensaLix.IRC.Scripting.Classes;
    using ZensaLix.Options;
    using UserWrapper = ZensaLix.Plugins.InterfacesV2.UserWrapper;
    using static ZensaLix.Plugins.PluginControl;
    using ZensaLix.Utils;
    using Sysinfo = ZensaLix.Utils.Sysinfo;
    using static ZensaLix.Utils.Enums;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    internal static class OnCtcpReply {
      internal static void IRCCore_OnCtcpReply(Server server, Channel channel, User user, string command, string args, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags) {
        var htmpid = string.Empty;

        //** Plugins - start **
        var eat = EatData.EatNone;

        // A user missing from the channel's user list gets a temporary ChannelUser so the plugin
        // still receives a wrapper.
        if(channel != null) {
          eat = PluginHostv2.SendChannelCtcpReplyMessage(channel.ChannelWrapperv2, channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick].ChannelUserWrapperV2 : new ChannelUser(user, channel).ChannelUserWrapperV2, (command + " " + args).TrimEnd(' '), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eat);
        }
        else {
          eat = PluginHostv2.SendPrivateCtcpReplyMessage(server.ServerWrapperv2, new UserWrapper(user), (command + " " + args).TrimEnd(' '), rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eat);
        }
        //** Plugins - end **

        var ctcpRequestCommand = command + (args.Length > 0 ? " " + args : string.Empty);
        // This is the display text, replaced below for PING; pingType holds what the address book
        // receives.
        var wasPing = ctcpRequestCommand;
        var pingType = args.Length > 0 ? " " + args : string.Empty;
        if(Strings.Compare(command, "PING", true)) {
          // The PING argument is the echoed request time in milliseconds since Sysinfo.UptimeDate.
          // If it was sent at 120000 and the reply arrives at 120250, the text becomes "PING
          // 250ms". A value not above 0 leaves the text unchanged.
          var pingTime1 = Num.ToDouble(args, 0);
          if (pingTime1 > 0) {
            pingTime1 = (long)(DateTime.Now - Sysinfo.UptimeDate).TotalMilliseconds - pingTime1;
            wasPing = string.Format("PING {0}ms", pingTime1);
            pingType = pingTime1 + "ms";
          }
        }

        var uctcp = false;
        // Only the first reply after an address-book query is captured there; clearing the flag
        // returns later replies to normal handling, and uctcp stops this one from being printed.
        if(server.UctcpSent) {
          uctcp = true;
          server.UctcpSent = false;
          Abook.CtcpReply = pingType;
          if(Options.Options.MainForm.AddressBook != null) {Options.Options.MainForm.AddressBook.SetCtcp();}
        }

        //** Plugins - start **
        eat = PluginHost.SendUserNotice(server.ServerWrapper, server.FindUser(user.Nick).UserWrapper, ctcpRequestCommand, eat);
        //** Plugins - end **

        if(eat == EatData.EatAll || IrcClient.CheckIgnore(user.Mask, IgnoreFlags.Ctcp, server, channel != null ? channel.Name : string.Empty, ctcpRequestCommand)) { return; }
        var win = channel != null ? channel.Name + '¦' + server.Name : "\u0002" + user.Nick + "¦" + server.Name;
        // When that window is not open, the output window configured for CTCP events is used.
        if(!WindowControl.CheckWindow(win)) { win = Options.Options.GetOutputWin(EventName.Ctcp, server.Name); }

        var mask = user.Mask;
        if(Scripting.Scripting.Events) {
          for(int x = 0; x < Scripting.Scripting.OnBeforeEvents.Count; x++) {
            var e1 = Scripting.Scripting.OnBeforeEvents[x];
            // ReSharper disable once InvertIf
            if(!Strings.Compare(htmpid, e1.FullPath) && ((e1.TriggerParams != null) && Strings.Compare(e1.TriggerParams[1], "CTCPREPLY") && Grouping.CheckGroup(e1)) && UserAccessLevels.CheckAccessLevel(e1.TriggerParams[0], mask, out var userLevel)) {
              // NotHalted events are skipped once data is eaten, NotMe events skip our own
              // replies, and Me events accept only our own.
              if(e1.NotHalted && eat != EatData.EatNone) { continue; }
              if(e1.NotMe && Strings.Compare(user.Nick, server.Nick)) { continue; }
              if(e1.Me && !Strings.Compare(user.Nick, server.Nick)) { continue; }
              // The trigger pattern is evaluated as a script expression in this context before
              // matching, and the result is also exposed as $matchkey.
              var tmpmatch = Scripting.Scripting.EvalParameter(e1.TriggerParams[2], e1.FullPath, channel, user, server, win, ctcpRequestCommand, rawMessage, rawBytes);
              var tRegExp = e1.Regex ? new RegexExt.MetaRegexExt(tmpmatch) : new RegexExt.MetaRegexExt(tmpmatch, true);
              if(e1.Regex) { RegularExp.MetaRegexExt = tRegExp; }
              // The match runs against the command plus its arguments, for example "VERSION client
              // 1".
              if(!tRegExp.ValidRegex || tRegExp.Matches(ctcpRequestCommand).Count == 0) { continue; }
              htmpid = e1.FullPath;
              var special = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                { "$halted", eat != EatData.EatNone ? "$true" : "$false" },
                { "$ulevel", userLevel },
                { "$clevel", e1.TriggerParams[0].TrimStart('+') },
                { "$matchkey", tmpmatch },
                { "$msgtags", messageTags },
              };
              // $msgstamp is added only when the server supplied a timestamp, converted to Unix
              // time and truncated to a whole number.
              if(serverStamp) { special.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString()); }
              var matched = Scripting.Scripting.OnBeforeEvent(new Scripting.Script(e1), "CTCPREPLY", user, channel, server, win, ctcpRequestCommand.Split(new [] {" "}, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new [] {" "}, StringSplitOptions.RemoveEmptyEntries), ctcpRequestCommand.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), ctcpRequestCommand.Split(' '), special, new List<ModesStruct>(), eat != EatData.EatNone);
              // Only the first true result moves eat from EatNone to EatText.
              if(eat == EatData.EatNone & matched) { eat = EatData.EatText; }
            }
          }

          // Reset so the second loop deduplicates on its own.
          htmpid = string.Empty;
          // This loop repeats the before-event filters over OnEvents and can likewise move eat to
          // EatText.
          for(int x = 0; x < Scripting.Scripting.OnEvents.Count; x++) {
            var e1 = Scripting.Scripting.OnEvents[x];
            // ReSharper disable once InvertIf
            if(!Strings.Compare(htmpid, e1.FullPath) && ((e1.TriggerParams != null) && Strings.Compare(e1.TriggerParams[1], "CTCPREPLY") && Grouping.CheckGroup(e1)) && UserAccessLevels.CheckAccessLevel(e1.TriggerParams[0], mask, out var userLevel)) {
              if(e1.NotHalted && eat != EatData.EatNone) { continue; }
              if(e1.NotMe && Strings.Compare(user.Nick, server.Nick)) { continue; }
              if(e1.Me && !Strings.Compare(user.Nick, server.Nick)) { continue; }
              var tmpmatch = Scripting.Scripting.EvalParameter(e1.TriggerParams[2], e1.FullPath, channel, user, server, win, ctcpRequestCommand, rawMessage, rawBytes);
              var tRegExp = e1.Regex ? new RegexExt.MetaRegexExt(tmpmatch) : new RegexExt.MetaRegexExt(tmpmatch, true);
              if(e1.Regex) { RegularExp.MetaRegexExt = tRegExp; }
              if(!tRegExp.ValidRegex || tRegExp.Matches(ctcpRequestCommand).Count == 0) { continue; }
              htmpid = e1.FullPath;
              var special = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                { "$halted", eat != EatData.EatNone ? "$true" : "$false" },
                { "$ulevel", userLevel },
                { "$clevel", e1.TriggerParams[0].TrimStart('+') },
                { "$matchkey", tmpmatch },
                { "$msgtags", messageTags },
              };
              if(serverStamp) { special.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString()); }
              var matched = Scripting.Scripting.OnBeforeEvent(new Scripting.Script(e1), "CTCPREPLY", user, channel, server, win, ctcpRequestCommand.Split(new [] {" "}, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new [] {" "}, StringSplitOptions.RemoveEmptyEntries), ctcpRequestCommand.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), ctcpRequestCommand.Split(' '), special, new List<ModesStruct>(), eat != EatData.EatNone);
              if(eat == EatData.EatNone & matched) { eat = EatData.EatText; }
            }
          }
        }

        // Printed only when nothing ate the reply and it was not captured for the address book.
        if(eat == EatData.EatNone && !uctcp) {
          var command1 = Options.Options.BoldiFyText(wasPing) + '\u000F';
          var nick = Options.Options.BoldiFyText(user.Nick);
          Messages.Insert(user.Nick, string.Empty, string.Empty, string.Format(Language.CTCPReply0From1, command1, nick), win, MessageType.MsgCtcp, -1, localTime);
        }
      }
    }
}
