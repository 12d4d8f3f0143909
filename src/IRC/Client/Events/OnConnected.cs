/*
 * Runs the start of IRC registration once a socket connects, with LOGON script hooks around it. It
 * moves to the UI thread and starts log sessions for this server's private windows. It then runs
 * LOGON before-events, where any handler that reports a match sets eat to EatText. When nothing
 * has eaten it shows the connect tip and sends CAP, PASS, NICK and USER. ConnectionChanged then
 * runs in every case, and last come the LOGON after-events, which see the final eat state through
 * $halted and their NotHalted flag.
 */
namespace ZensaLix.IRC.Client.Events {
    using Options = ZensaLix.Options;
    using Scripting = ZensaLix.IRC.Scripting;
    using RegexExt = ZensaLix.Utils.RegexExt;
    using ZensaLix.GUI;
    using ZensaLix.IRC.Core;
    using ZensaLix.IRC.Scripting;
    using ZensaLix.IRC.Scripting.Classes;
    using ZensaLix.Options;
    using ZensaLix.Utils;
    using static ZensaLix.Utils.Enums;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    internal static class OnConnected {
      internal static void IRCCore_OnConnected(object sender, EventArgs e) {

        // Stops when there is no main form or it is closing, before any Invoke is attempted.
        if(Options.Options.MainForm == null || MainForm.IsClosing) { return; }

        // Join to main thread
        if(Options.Options.MainForm.InvokeRequired) {
          // Invoke blocks until the UI-thread call finishes; the return keeps the body from
          // running twice.
          Options.Options.MainForm.Invoke((MethodInvoker)delegate {
            IRCCore_OnConnected(sender, e);
          });
          return;
        }

        // A sender that is not a Server makes this cast throw; only null returns below.
        var server = (Server)sender;
        if(server == null) { return; }

        // Shared suppression state: set by a before-event and then read by the registration block,
        // the $halted value and the after-event loop.
        var eat = EatData.EatNone;

        // Private windows opened during an earlier connection to this server get a fresh log
        // session.
        if(Logging.UseSessions) {foreach (var fw in WindowControl.Windows) {if (fw.WindowType == WindowType.Private && fw.Server == server) { Logging.SessionStart(fw); }}}

        // Access levels are checked against our own nick with wildcard user and host.
        var host = server.Nick + "!*@*";
        // Holds the FullPath of the last event fired; an event with the same FullPath is skipped.
        var htmpid = string.Empty;

        if(Scripting.Scripting.Events) {
          for(int x = 0; x < Scripting.Scripting.OnBeforeEvents.Count; x++) {
            var e1 = Scripting.Scripting.OnBeforeEvents[x];
            // ReSharper disable InvertIf
            if(!Strings.Compare(htmpid, e1.FullPath) && (e1.TriggerParams != null) && Strings.Compare(e1.TriggerParams[1], "LOGON") && Grouping.CheckGroup(e1)) {
              if(!UserAccessLevels.CheckAccessLevel(e1.TriggerParams[0], host, out var userLevel)) { continue; }
              // Events flagged NotHalted are passed over once an earlier before-event has eaten
              // the data.
              if(!e1.NotHalted || eat == EatData.EatNone) {
                // TriggerParams[2] is the pattern matched against the network name; non-regex
                // events build the matcher through the two-argument form.
                var re = e1.Regex ? new RegexExt.MetaRegexExt(e1.TriggerParams[2]) : new RegexExt.MetaRegexExt(e1.TriggerParams[2], true);
                // Regex matchers are published to the shared RegularExp.MetaRegexExt before the
                // script runs, and each later regex event overwrites it.
                if(e1.Regex) { RegularExp.MetaRegexExt = re; }
                if(re.ValidRegex && re.Matches(server.Network).Count != 0) {
                  htmpid = e1.FullPath;
                  var special = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    { "$halted", eat != EatData.EatNone ? "$true" : "$false" },
                    { "$ulevel", userLevel },
                    { "$clevel", e1.TriggerParams[0].TrimStart('+') },
                  };
                  // The last argument tells the script whether the data was already eaten.
                  var matched = Scripting.Scripting.OnBeforeEvent(
                    new Scripting.Script(e1), "LOGON", null, null, server, server.Name,
                    new string[0], new string[0],
                    new string[0], new string[0],
                    new string[0], new string[0],
                    special, 
                    new List<IRC.Core.ModeParser.ModesStruct>(), eat != EatData.EatNone);
                  // Only the first before-event to return true moves eat from EatNone to EatText;
                  // later results cannot change it.
                  if(eat == EatData.EatNone & matched) { eat = EatData.EatText; }
                }
              }
            }// ReSharper restore InvertIf
          }
        }

        // When a before-event has eaten, the handshake lines below are not sent by the client.
        if(eat == EatData.EatNone) {
          if(TipsOptions.UseTips && (TipsOptions.TipsList[TipsItem.OtherConnect] == 1)) { Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Connect + Environment.NewLine + server.Network, string.Format(Language.YouHaveConnected, server.Network, server.Nick), server.Name, TipsItem.OtherConnect, string.Empty, server); }

          // Capability negotiation is started only on non-TLS connections, after the flag and both
          // capability lists are reset.
          if(!server.IsUsingTls) {
            server.CapSent = true;
            server.CapsRequested.Clear();
            server.CapsAvailable.Clear();
            // Version 302 of CAP LS is requested.
            server.SendRaw("CAP LS 302");
          }

          // A per-server password takes precedence over the general one. PASS has to come before
          // NICK and USER in IRC registration.
          if(!string.IsNullOrEmpty(server.PerServerPassword)) { server.SendRaw("PASS " + server.PerServerPassword); }
          else if(!string.IsNullOrEmpty(server.Password)) { server.SendRaw("PASS " + server.Password); }

          // A real name that is empty or only spaces falls back to the nick. Trim(' ') removes
          // spaces only, so tabs still count as content.
          var realName = string.IsNullOrEmpty(server.RealName.Trim(' ')) ? server.Nick : server.RealName;
          server.SendRaw(string.Format("NICK {0}", server.Nick));
          // USER takes the username, mode 0 and an unused '*', followed by the real name after
          // ':', which may contain spaces.
          server.SendRaw(string.Format("USER {0} 0 * :{1}", server.UserNick, realName));
        }

        // Runs whether or not registration was suppressed.
        IrcClient.ConnectionChanged(server);

        if(!Scripting.Scripting.Events) { return; }

        // Reset so deduplication in the after-event loop is independent of the before-event loop.
        htmpid = string.Empty;

        for(int x = 0; x < Scripting.Scripting.OnEvents.Count; x++) {
          var e1 = Scripting.Scripting.OnEvents[x];
          // ReSharper disable once InvertIf
          if(!Strings.Compare(htmpid, e1.FullPath) && ((e1.TriggerParams != null) && Strings.Compare(e1.TriggerParams[1], "LOGON") && Grouping.CheckGroup(e1)) && UserAccessLevels.CheckAccessLevel(e1.TriggerParams[0], host, out var userLevel)) {
            // Same rule as the before stage: NotHalted events are skipped once anything has eaten.
            if(e1.NotHalted && eat != EatData.EatNone) { continue; }
            var re = e1.Regex ? new RegexExt.MetaRegexExt(e1.TriggerParams[2]) : new RegexExt.MetaRegexExt(e1.TriggerParams[2], true);
            if(e1.Regex) { RegularExp.MetaRegexExt = re; }
            // An invalid pattern or no match against the network name skips the event.
            if(!re.ValidRegex || re.Matches(server.Network).Count == 0) { continue; }
            htmpid = e1.FullPath;
            var special = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
              { "$halted", eat != EatData.EatNone ? "$true" : "$false" },
              { "$ulevel", userLevel },
              { "$clevel", e1.TriggerParams[0].TrimStart('+') },
            };
            var script = new Scripting.Script(e1);
            // The id stops advancing at long.MaxValue - 1, and every later event gets 0.
            var eventId = Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0;
            Scripting.Scripting.OnEvent(script, "LOGON", eventId, string.Empty,
              null, null, server, server.Name, new string[0], new string[0], new string[0],
              new string[0], new string[0], new string[0], special, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<ModeParser.ModesStruct>());
          }
        }
      }
    }
}
