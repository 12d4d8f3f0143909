/*
 * Reacts to a server connection dropping by moving onto the UI thread, then clearing that server's
 * script timers, play queues and, if the option is set, its associated windows. A connection that
 * never succeeded stops there with only a status message. Otherwise v2 plugins and "before
 * DISCONNECT" script events can suppress the default tip and sound. Every channel, private and
 * console window of the server is then marked disconnected, with channels cleared and set to
 * parted. Finally the connection state is refreshed and "on DISCONNECT" script events run.
 */
using ZensaLix.GUI;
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
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using Timer = System.Threading.Timer;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnDisconnect
    {
        #region IRCCore OnDisconnect

        internal static void IRCCore_OnDisconnect(object sender, EventArgs e)
        {
            // Everything below touches forms, so nothing runs while there is no main form or it is
            // shutting down.
            if (ZensaLix.Options.Options.MainForm == null || MainForm.IsClosing)
                return;

            // Invoke on the main thread
            if (ZensaLix.Options.Options.MainForm.InvokeRequired)
            {
                // Invoke blocks until this same method has run on the UI thread, and the return
                // keeps the body from also running on the calling thread.
                ZensaLix.Options.Options.MainForm.Invoke(new MethodInvoker(() => IRCCore_OnDisconnect(sender, e)));
                return;
            }

            // A null sender passes this cast and is caught by the next check, but a sender of any
            // other type makes the cast throw.
            var s = (IRC.Core.Server)sender;

            if (s == null)
                return;

            ScriptTimers.RemoveServerTimers(s, true);

            if (ServerOptions.CloseWindowsDisconnect)
            {
                var fw = WindowControl.GetFormWindow(s.Name);
                fw?.CloseAssociatedWindows();
            }

            PlayFiles.ClearPlays(s);

            // Plugins, notify cleanup, script events and per-window handling are skipped here, so
            // only the connection state and a Disconnected line in the server window change.
            if (!s.ConnectionSuccess)
            {
                IrcClient.ConnectionChanged(s);
                Scripting.Scripting.ClientMessage(Language.Disconnected, s.Name, false, false);
                return;
            }

            // Only the v2 plugin result can suppress output, because the result of the legacy
            // SendDisconnect call on the next line is discarded.
            var eatText = EatData.EatNone;
            eatText = PluginHostv2.SendDisconnect(s.ServerWrapperv2, eatText);
            PluginHost.SendDisconnect(s.ServerWrapper);

            Notify.RemoveServer(s);

            // A disconnect has no remote user, so access levels are checked against the own nick
            // with a wildcard user and host.
            var initiator = s.Nick + "!*@*";
            var lastEvent = string.Empty;

            if (Scripting.Scripting.Events)
            {
                // Events whose FullPath equals the last event that ran are skipped, so several
                // consecutive DISCONNECT handlers from one script run only once. TriggerParams[0]
                // holds the level and TriggerParams[1] holds the event name. NotHalted events are
                // skipped once output is suppressed.
                for (var i = 0; i < Scripting.Scripting.OnBeforeEvents.Count; i++)
                {
                    var evt = Scripting.Scripting.OnBeforeEvents[i];

                    if (Strings.Compare(lastEvent, evt.FullPath, true))
                        continue;

                    if (evt.TriggerParams == null || !Strings.Compare(evt.TriggerParams[1], "DISCONNECT", true))
                        continue;

                    if (!Grouping.CheckGroup(evt))
                        continue;

                    if (!UserAccessLevels.CheckAccessLevel(evt.TriggerParams[0], initiator, out var userLevelEvent))
                        continue;

                    if (evt.NotHalted && eatText != EatData.EatNone)
                        continue;

                    lastEvent = evt.FullPath;
                    // The level is exposed without its leading plus signs, so a trigger level of
                    // "+5" gives $clevel "5".
                    var hashTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        {"$halted", eatText != EatData.EatNone ? "$true" : "$false"},
                        {"$server", s.HostFromServ},
                        {"$ulevel", userLevelEvent},
                        {"$clevel", evt.TriggerParams[0].TrimStart('+')}
                    };

                    // The own user object is passed only when the server's user list holds the own
                    // nick; otherwise null is passed. The server host is handed over as several
                    // token arrays.
                    var result = Scripting.Scripting.OnBeforeEvent(new Script(evt), "DISCONNECT", s.Users.ContainsKey(s.Nick) ? s.Users[s.Nick] : null, null, s, s.Name, s.HostFromServ.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), Array.Empty<string>(), s.HostFromServ.Split(' '), Array.Empty<string>(), Array.Empty<string>(), s.HostFromServ.Split(' '),
                                   hashTable, new List<IRC.Core.ModeParser.ModesStruct>(), eatText != EatData.EatNone);
                    // The first before-event that returns true suppresses the default output, and
                    // later events then see $halted as "$true".
                    if (eatText == EatData.EatNone && result)
                        eatText = EatData.EatText;
                }
            }

            if (eatText == EatData.EatNone)
            {
                // The tip appears only when tips are enabled and the OtherConnect tip entry is set
                // to 1.
                if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.OtherConnect] == 1)
                    ZensaLix.Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Disconnect + Environment.NewLine + s.Network, string.Format(Language._0YouHaveDisconnected,
                                     s.Nick, s.Network), s.Name, TipsItem.OtherConnect, string.Empty, s);

                Highlights.PlayEventSound(SoundEvent.Disconnect);
            }

            // Windows of other servers are skipped by comparing the Server reference, and other
            // window types are left untouched.
            foreach (var fw in WindowControl.Windows)
            {
                if (fw.WindowType != WindowType.Channel && fw.WindowType != WindowType.Private && fw.WindowType != WindowType.Console)
                    continue;

                if (fw.Server != s)
                    continue;

                if (fw.WindowType == WindowType.Channel)
                {
                    // Each channel is deactivated, its contents cleared and its status set to
                    // Parted. An open channel edit form for that window is closed so it does not
                    // keep editing a parted channel.
                    WindowControl.ToggleActive(fw.Name);
                    WindowControl.ClearChannel(fw);
                    fw.ChannelStatus = ChannelStatus.Parted;

                    if (ZensaLix.Options.Options.MainForm.ChannelEditForm != null && ZensaLix.Options.Options.MainForm.ChannelEditForm.FormWindow == fw)
                        ZensaLix.Options.Options.MainForm.ChannelEditForm.Close();
                }

                // The Disconnected line is written even when output is suppressed, with the
                // suppression state passed as the last argument.
                Scripting.Scripting.ClientMessage(Language.Disconnected, fw.Name, false, eatText != EatData.EatNone);
                if (ZensaLix.Utils.Logging.UseSessions)
                    ZensaLix.Utils.Logging.SessionClose(fw);
            }

            // The connection state is refreshed only after the windows have been updated, and the
            // on-events that follow run only when scripting events are enabled.
            IrcClient.ConnectionChanged(s);
            if (!Scripting.Scripting.Events)
                return;

            lastEvent = string.Empty;
            // Unlike the before-loop, this loop does not skip NotHalted events, and it adds $nick
            // for the script.
            for (var i = 0; i < Scripting.Scripting.OnEvents.Count; i++)
            {
                var evt = Scripting.Scripting.OnEvents[i];
                if (Strings.Compare(lastEvent, evt.FullPath, true))
                    continue;
                if (evt.TriggerParams == null || !Strings.Compare(evt.TriggerParams[1], "DISCONNECT", true))
                    continue;
                if (!Grouping.CheckGroup(evt))
                    continue;
                if (!UserAccessLevels.CheckAccessLevel(evt.TriggerParams[0], initiator, out var userLevelEvent))
                    continue;

                lastEvent = evt.FullPath;
                var hashTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    {"$halted", eatText != EatData.EatNone ? "$true" : "$false"},
                    {"$server", s.HostFromServ},
                    {"$ulevel", userLevelEvent},
                    {"$clevel", evt.TriggerParams[0].TrimStart('+')},
                    {"$nick", s.Nick}
                };

                // EventId is incremented and the new value passed, except when it already equals
                // long.MaxValue - 1. In that case 0 is passed and EventId is left unchanged.
                Scripting.Scripting.OnEvent(new Script(evt), "DISCONNECT", Scripting.Scripting.EventId != long.MaxValue - 1 ? ++Scripting.Scripting.EventId : 0, string.Empty,
                                  s.Users.ContainsKey(s.Nick) ? s.Users[s.Nick] : null, null, s, s.Name, s.HostFromServ.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries), Array.Empty<string>(), s.HostFromServ.Split(' '), Array.Empty<string>(), Array.Empty<string>(), s.HostFromServ.Split(' '), hashTable,
                                  new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), new List<Scripting.Scripting.Calias>(), new List<IRC.Core.ModeParser.ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
            }
        }

        #endregion 
    }
}
