/*
 * Handles a channel mode change made by the server, in one of three passes. With before set,
 * plugins and then SERVERMODE before-event scripts may halt it, and the halt state is returned at
 * once. With showMessage set, the channel title and channel edit form are refreshed and, unless
 * the change is halted, a "sets mode" line is written, coloured when a +b overlaps a ban already
 * listed. Otherwise SERVERMODE on-event scripts run. Each pass returns, so one call performs only
 * one of them.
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
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZensaLix.IRC.Client.Events
{
  using Scripting = ZensaLix.IRC.Scripting.Scripting;

  internal static class OnServerMode
  {
    /// <summary>
    /// before takes precedence over showMessage, and the script pass runs only when both are false.
    /// halted can change only in the before pass.
    /// </summary>
    internal static bool IRCCore_OnServerMode(bool before, bool showMessage, bool halted, Server server, User user, Channel channel, string modes, string rawMessage, string rawBytes,
                                              DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags, List<ModesStruct> modesStructs)
    {
      if (before)
      {
        // The plugin's non-zero test replaces halted rather than adding to it.
        halted = PluginHostv2.SendChannelServerMode(channel.ChannelWrapperv2, user.Nick, modes, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), halted ? EatData.EatAll : EatData.EatNone) != 0;
      }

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
            // Entries are skipped if they come from the same file as the last fired script, have
            // no trigger, are not SERVERMODE, fail the group or access check, or are NotHalted
            // while halted is set. Unlike the raw mode handler, there is no Me, NotMe or OnlyOps
            // filter.
            if ((Strings.Compare(lastScript, p.FullPath, true)) || (p.TriggerParams == null) || (!Strings.Compare(p.TriggerParams[1], "SERVERMODE", true)) || (!Grouping.CheckGroup(p)) || (!UserAccessLevels.CheckAccessLevel(p.TriggerParams[0], mask, out accesslevel)) || (p.NotHalted & halted)) continue;
            // The before pass evaluates the window parameter with no user, while the script pass
            // further down passes the user here and none to OnEvent.
            string mess = Scripting.EvalParameter(p.TriggerParams[2], p.FullPath, channel, null, server, actions, modes, rawMessage, rawBytes);

            string windowMatch;
            if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, mess, out windowMatch)) continue;
            lastScript = p.FullPath;

            var misc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                       {
                         {"$halted", halted ? "$true" : "$false"},
                         {"$ulevel", accesslevel},
                         {"$clevel", p.TriggerParams[0].TrimStart('+')}
                       };
            if (serverStamp) { misc.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString()); }

            bool eat = Scripting.OnBeforeEvent(new Script(p), "SERVERMODE", user, channel, server, channel.Name + "¦" + server.Name, modes.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), modes.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), modes.Split(' '), misc, modesStructs, halted);
            // Scripts can set the halt but never clear it.
            if (!halted & eat) { halted = true; }
          }
        }

        return halted;
      }

      // This pass only updates the display; no scripts run in it.
      if (showMessage)
      {
        //Refreshing channel window title
        WindowControl.RefreshChannelWindowTitle(WindowControl.GetFormWindow(actions));

        //Refreshing Channels list
        if (Options.Options.MainForm.ChannelEditForm != null)
          Options.Options.MainForm.ChannelEditForm.RefreshChannel();

        // eventWin decides where the line goes: 1 sends it to the server window, 2 is handed to
        // Messages.Insert as its last argument, and any other value uses the channel window named
        // by actions.
        var eventWin = WindowOptions.ShowEvent(EventName.Mode, channel.Name, server.Network);

        //Notifying the user about the mode change
        if (!halted)
        {
          string checkban = modes.Split(' ')[0];
          var ban = false;
          // The overlap check applies only to a single "+b mask" change, meaning exactly two
          // space-separated parts with +b first. Something like "+bb a b" or "+o nick" leaves ban
          // false.
          if ((modes.Split(' ').Length == 2) && (Strings.Compare(checkban, "+b", false)))
          {
            for (var i = 0; i < channel.BanList.Count; i++)
            {
              if (Strings.Compare(channel.BanList[i].Mask, modes.Split(' ')[1], false)) continue; //full match, dont check
              var nmask = channel.BanList[i].Mask.Replace("*", "TEST");
              if (!new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(modes.Split(' ')[1]).Replace(@"\*", ".*"), RegexOptions.IgnoreCase).Match(nmask).Success)
              {
                // If the listed mask does not fall under the new one, the reverse is tried: the
                // new mask's stars become TEST and the listed mask serves as the pattern.
                nmask = modes.Split(' ')[1].Replace("*", "TEST");
                if (!new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(channel.BanList[i].Mask).Replace(@"\*", ".*"), RegexOptions.IgnoreCase).Match(nmask).Success) continue;
              }
              ban = true;
              break;
            }
          }
          var nick = Options.Options.BoldiFyText(user.Nick);
          // An overlapping ban is prefixed with the mIRC colour control character followed by 24,
          // ahead of the bolded mode text.
          var mode = ban ? $@"{'\u0003'}24{Options.Options.BoldiFyText(modes)}" : Options.Options.BoldiFyText(modes);
          Messages.Insert(null, string.Empty, null, string.Format(Language.SetsMode1, nick, mode), eventWin == 1 ? server.Name : actions, MessageType.MsgServer, ColorOptions.GetEventColor(EventNameColors.Mode), localTime, EventName.Mode, eventWin == 2);
        }

        return halted;
      }

      // Reached only when before and showMessage are both false.
      if (Scripting.Events)
      {
        for (var i = 0; i < Scripting.OnEvents.Count; i++)
        {
          var p = Scripting.OnEvents[i];

          string accesslevel;
          if ((Strings.Compare(lastScript, p.FullPath, true)) || (p.TriggerParams == null) || (!Strings.Compare(p.TriggerParams[1], "SERVERMODE", true)) || (!Grouping.CheckGroup(p)) || (!UserAccessLevels.CheckAccessLevel(p.TriggerParams[0], mask, out accesslevel)) || (p.NotHalted & halted)) continue;
          string mess = Scripting.EvalParameter(p.TriggerParams[2], p.FullPath, channel, user, server, actions, modes, rawMessage, rawBytes);

          string windowMatch;
          if (!Tokens.IsWindowTok(WindowType.Channel, channel.Name, mess, out windowMatch)) continue;
          lastScript = p.FullPath;

          var misc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                     {
                       {"$halted", halted ? "$true" : "$false"},
                       {"$ulevel", accesslevel},
                       {"$clevel", p.TriggerParams[0].TrimStart('+')}
                     };
          if (serverStamp) { misc.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString()); }

          // The event id follows the same rule as the raw mode handler: pre-increment, or 0
          // without incrementing once EventId equals long.MaxValue - 1.
          Scripting.OnEvent(new Script(p), "SERVERMODE", Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.EventId, string.Empty,null, channel, server, channel.Name + "¦" + server.Name, modes.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), modes.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), modes.Split(' '), misc, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), modesStructs, null, null, false, true, string.Empty, false, string.Empty);
        }
      }

      return halted;
    }
  }
}
