/*
 * Dispatches a raw channel mode change to plugins and scripts in one of two passes, chosen by
 * before. In the before pass, plugins are told first, and then each matching RAWMODE before-event
 * script may halt the change. In the other pass, matching on-event scripts just run. halted flows
 * through the plugins and scripts in turn and is returned to the caller, so a halt set early makes
 * later NotHalted scripts skip.
 */
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Commands;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.Utils.RegexExt;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZensaLix.IRC.Client.Events
{
  using Scripting = ZensaLix.IRC.Scripting.Scripting;

  internal static class OnRawMode
  {
    /// <summary>
    /// before selects the pass. halted is the state coming in, and the return value is the state
    /// going out. Only the before pass can change halted; the after pass hands it to scripts and
    /// returns it unchanged.
    /// </summary>
    internal static bool IRCCore_OnRawMode(bool before, bool halted, Server server, User user, Channel channel, string modes, string rawMessage, string rawBytes, DateTime localTime,
                                           DateTime serverTime, bool serverStamp, List<ModesStruct> modesStructs, string messageTags, bool isserver)
    {
      if (before)
      {
        // isserver means the mode came from a server rather than a channel member, so the plugin
        // gets only the nick. halted is replaced by the plugin's non-zero test rather than
        // combined with it.
        if (isserver)
        {
          halted = PluginHostv2.SendChannelServerRawMode(channel.ChannelWrapperv2, user.Nick, modes, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatAll : EatData.EatNone) != 0;
        }
        else
        {
          // A setter missing from the channel's user list still needs a wrapper, so a ChannelUser
          // is built just for this call and is not added to Users.
          var ircuser = channel.Users.ContainsKey(user.Nick) ? channel.Users[user.Nick] : new ChannelUser(user, channel);
          halted = PluginHostv2.SendChannelRawMode(channel.ChannelWrapperv2, ircuser.ChannelUserWrapperV2, modes, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatAll : EatData.EatNone) != 0;
        }
      }

      // actions is the "channel¦server" key handed to scripts as the window target.
      string actions = channel.Name + "¦" + server.Name; 
      string mask = user.Mask;
      string lastScript = string.Empty;
      if (before)
      {
        if (Scripting.Events)
        {
          for (int i = 0; i < Scripting.OnBeforeEvents.Count; i++)
          {
            CoreScript p = Scripting.OnBeforeEvents[i];

            string accesslevel;
            // An entry is skipped if it comes from the same file as the last script that fired,
            // has no trigger, is not RAWMODE, fails Grouping.CheckGroup, fails the access check of
            // TriggerParams[0] against the setter's mask, or is NotHalted while halted is set.
            if ((Strings.Compare(lastScript, p.FullPath, true)) || (p.TriggerParams == null) || (!Strings.Compare(p.TriggerParams[1], "RAWMODE", true)) || (!Grouping.CheckGroup(p)) || (!UserAccessLevels.CheckAccessLevel(p.TriggerParams[0], mask, out accesslevel)) || (p.NotHalted & halted)) continue;
            // Me and NotMe compare the setter's nick with our own nick on this server. OnlyOps
            // requires our nick to be in the channel with op status.
            if ((p.NotMe) && (Strings.Compare(user.Nick, server.Nick, true))) continue;
            if ((p.Me) && (!Strings.Compare(user.Nick, server.Nick, true))) continue;
            if ((p.OnlyOps) && ((!channel.Users.ContainsKey(server.Nick)) || (!channel.Users[server.Nick].IsOp))) continue;
            // TriggerParams[2] is evaluated into a window token, and the entry fires only if that
            // token matches this channel.
            string mess = Scripting.EvalParameter(p.TriggerParams[2], p.FullPath, channel, user, server, actions, modes, rawMessage, rawBytes);

            if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, mess, out var windowMatch)) continue;
            // The path is recorded only after every filter passes, which is what stops a second
            // entry from the same file firing for this event.
            lastScript = p.FullPath;

            // $clevel drops leading plus signs, so a trigger level of "+10" is reported as "10".
            var misc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                       {
                         {"$halted", halted ? "$true" : "$false"},
                         {"$ulevel", accesslevel},
                         {"$clevel", p.TriggerParams[0].TrimStart('+')},
                         {"$msgtags", messageTags}
                       };
            if (serverStamp) { misc.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString()); }

            bool eat = Scripting.OnBeforeEvent(new Script(p), "RAWMODE", user, channel, server, channel.Name + "¦" + server.Name, modes.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), modes.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), modes.Split(' '), misc, modesStructs, halted);
            // A script can raise the halt but never lower it; once it is set, later NotHalted
            // entries are filtered out by the check above.
            if (!halted & eat) { halted = true; }
          }
        }
      }
      else if ((!before) && (Scripting.Events))
      {
        for (var i = 0; i < Scripting.OnEvents.Count; i++)
        {
          var p = Scripting.OnEvents[i];

          if ((Strings.Compare(lastScript, p.FullPath, true)) || (p.TriggerParams == null) || (!Strings.Compare(p.TriggerParams[1], "RAWMODE", true)) || (!Grouping.CheckGroup(p)) || (!UserAccessLevels.CheckAccessLevel(p.TriggerParams[0], mask, out var accesslevel)) || (p.NotHalted & halted)) continue;
          if ((p.NotMe) && (Strings.Compare(user.Nick, server.Nick, true))) continue;
          if ((p.Me) && (!Strings.Compare(user.Nick, server.Nick, true))) continue;
          if ((p.OnlyOps) && ((!channel.Users.ContainsKey(server.Nick)) || (!channel.Users[server.Nick].IsOp))) continue;
          var mess = Scripting.EvalParameter(p.TriggerParams[2], p.FullPath, channel, user, server, actions, modes, rawMessage, rawBytes);

          if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, mess, out var windowMatch)) continue;
          lastScript = p.FullPath;

          var misc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                     {
                       {"$halted", halted ? "$true" : "$false"},
                       {"$ulevel", accesslevel},
                       {"$clevel", p.TriggerParams[0].TrimStart('+')},
                       {"$msgtags", messageTags}
                     };
          if (serverStamp) { misc.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString()); }

          // EventId is pre-incremented for each fired script, so 41 becomes 42, which is passed
          // and stored. When EventId equals long.MaxValue - 1, 0 is passed instead and the counter
          // is left as it is.
          Scripting.OnEvent(new Script(p), "RAWMODE", Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.EventId, string.Empty, user, channel, server, channel.Name + "¦" + server.Name, modes.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), modes.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), modes.Split(' '), misc, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), modesStructs, null, null, false, true, string.Empty, false,string.Empty);
        }
      }
      return halted;
    }
  }
}
