/*
 * Processes a notice sent by the server itself. Both plugin hosts see it in turn, each given the
 * eat level left by the one before, and EatAll ends handling there. SNOTICE before-event scripts
 * whose pattern matches the text may then suppress display. If nothing ate it, the notice raises a
 * tip when enabled, goes into the dock's notice list and is printed. SNOTICE on-event scripts run
 * last in every case not stopped by EatAll.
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
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZensaLix.IRC.Client.Events
{
  using Scripting = ZensaLix.IRC.Scripting.Scripting;

  internal static class OnServerNotice
  {
    internal static void IRCCore_OnServerNotice(Server server, User user, string message, string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp, string messageTags)
    {
      var eat = EatData.EatNone;

      // The v2 host runs first, and its result seeds the legacy host, so the eat level afterwards
      // reflects both.
      eat = PluginHostv2.SendServerNotice(server.ServerWrapperv2, message, rawMessage, rawBytes, serverTime, MessageTags.MessageTagsArray(messageTags), eat);
      eat = PluginHost.SendServerNotice(server.ServerWrapper, message, eat);
      // If the eat level left by the hosts is EatAll, nothing further happens: no scripts and no
      // display.
      if (eat == EatData.EatAll) return;

      string mask = user.Mask;
      string lastScript = string.Empty;

      // message is converted once here. msg is a stripped copy only when control codes are
      // stripped globally or the "!@" ignore check for codes matches; stripd holds what StripAll
      // reports, which scripts see as $stripped.
      message = Other.Ansi2Mirc(message);
      int stripd = 0;
      string msg = ((Messages.StripControlCodes) || (IrcClient.CheckIgnore("!@", IgnoreFlags.Codes, server, string.Empty, message))) ? Strings.StripAll(message, out stripd) : message; //strip regardless of setting if ignored.
      if (Scripting.Events)
      {
        for (var i = 0; i < Scripting.OnBeforeEvents.Count; i++)
        {
          CoreScript p = Scripting.OnBeforeEvents[i];

          string accesslevel;
          if ((Strings.Compare(lastScript, p.FullPath, true)) || (p.TriggerParams == null) || (!Strings.Compare(p.TriggerParams[1], "SNOTICE", true)) || (!Grouping.CheckGroup(p)) || (!UserAccessLevels.CheckAccessLevel(p.TriggerParams[0], mask, out accesslevel))) continue;
          // Once a plugin or an earlier script has set any eat level, NotHalted entries are
          // skipped.
          if ((p.NotHalted) && (eat != EatData.EatNone)) continue;
          string mess = Scripting.EvalParameter(p.TriggerParams[2], p.FullPath, null, null, server, server.Name, msg, rawMessage, rawBytes);

          // The evaluated trigger text is the pattern: a regex when p.Regex is set, otherwise
          // built through the other constructor. A regex trigger is also stored as the shared
          // RegularExp.MetaRegexExt before matching.
          var reg = p.Regex ? new MetaRegexExt(mess) : new MetaRegexExt(mess, true);
          if (p.Regex) { RegularExp.MetaRegexExt = reg; }

          // Patterns are tested against the converted but unstripped message, so stripping msg
          // does not change what matches. Invalid patterns and zero matches skip the entry.
          if ((!reg.ValidRegex) || (reg.Matches(message).Count <= 0)) continue;
          lastScript = p.FullPath;

          var misc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                     {
                       {"$halted", (eat != 0 ? "$true" : "$false")},
                       {"$stripped", stripd.ToString()},
                       {"$ulevel", accesslevel},
                       {"$clevel", p.TriggerParams[0].TrimStart('+')},
                       {"$msgtags", messageTags}
                     };
          if (serverStamp) { misc.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString()); }

          bool eatScript = Scripting.OnBeforeEvent(new Script(p), "SNOTICE", user, null, server, server.Name, msg.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), msg.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), msg.Split(' '), misc, new List<ModesStruct>(), eat != 0);
          // A script can only turn EatNone into EatText. That is enough to suppress the display
          // block below, but it does not stop the on-event scripts.
          if ((eat == EatData.EatNone) && (eatScript)) { eat = EatData.EatText; }
        }
      }

      // Display runs only when neither the plugins nor the scripts set any eat level.
      if (eat == EatData.EatNone)
      {
        //Updating taskbar with notice if settings specify
        if ((TipsOptions.UseTips) && (TipsOptions.TipsList[TipsItem.OtherNotice] == 1))
        {
          Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Notice + Environment.NewLine + server.Network, string.Format(Language._0Notice1, user.Nick, Strings.StripAll(message)), Options.Options.GetOutputWin(EventName.SNotice, server.Name), TipsItem.OtherNotice, string.Empty, server);
        }

        var nmessage = Strings.StripAll(message);

        //Adding the message to the notice list
        var args = new[]{Strings.StripAll(Date.FormatTime(true, DockManager.TimeFormat, localTime.ToLocalTime())).Trim(' '),
                         server.Network,
                         user.Nick,
                         server.Nick,
                         nmessage};
        Options.Options.MainForm.DockManager.AddNoticeMessage(args, string.Empty, server.Network, Date.DateToUnixTime(localTime.ToLocalTime()));
        //Showing the message
        Messages.Insert(string.Empty, string.Empty, "-" + user.Nick + "-", msg, Options.Options.GetOutputWin(EventName.SNotice, server.Name), MessageType.MsgNotice, -1, localTime, EventName.Normal, false);
      }

      // Resetting lastScript lets a file that fired in the before pass fire again in the on-event
      // pass.
      lastScript = string.Empty;
      if (Scripting.Events)
      {
        for (var i = 0; i < Scripting.OnEvents.Count; i++)
        {
          var p = Scripting.OnEvents[i];

          string accesslevel;
          if ((Strings.Compare(lastScript, p.FullPath, true)) || (p.TriggerParams == null) || (!Strings.Compare(p.TriggerParams[1], "SNOTICE", true)) || (!Grouping.CheckGroup(p)) || (!UserAccessLevels.CheckAccessLevel(p.TriggerParams[0], mask, out accesslevel))) continue;
          // Once any eat level is set, entries marked NotHalted are skipped here as well.
          if ((p.NotHalted) && (eat != EatData.EatNone)) continue;
          string mess = Scripting.EvalParameter(p.TriggerParams[2], p.FullPath, null, null, server, server.Name, msg, rawMessage, rawBytes);

          var reg = p.Regex ? new MetaRegexExt(mess) : new MetaRegexExt(mess, true);
          if (p.Regex) { RegularExp.MetaRegexExt = reg; }

          if ((!reg.ValidRegex) || (reg.Matches(message).Count <= 0)) continue;
          lastScript = p.FullPath;

          var misc = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                     {
                       {"$halted", (eat != 0 ? "$true" : "$false")},
                       {"$stripped", stripd.ToString()},
                       {"$ulevel", accesslevel},
                       {"$msgtags", messageTags}
                     };
          if (serverStamp) { misc.Add("$msgstamp", ((long)Date.DateToUnixTime(serverTime)).ToString()); }

          // The event id follows the same rule as the other handlers. The user is passed but no
          // channel, and the window key is the server name.
          Scripting.OnEvent(new Script(p), "SNOTICE", Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.EventId, string.Empty, user, null, server, server.Name, msg.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), rawMessage.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), msg.Split(' '), rawMessage.Split(' '), rawBytes.Split(' '), msg.Split(' '), misc, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Calias>(), new List<ModesStruct>(), null, null, false, true, string.Empty, false,string.Empty);
        }
      }
    }
  }
}
