/*
 * Prints a channel's current mode string as reported in a server reply. The raw line first goes
 * through the plugin raw-data hook and the raw-numeric scripts. The channel window title is
 * refreshed before the halt check, so it updates even when the line is suppressed. A full plugin
 * halt skips that refresh too.
 */
using System;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnModes
    {
        internal static void IRCCore_OnModes(Server server, User user, string channelName, string modes,
            string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp,
            string messageTags)
        {
            if (Options.Options.MainForm == null || MainForm.IsClosing)
            {
                return;
            }
            var halted = EatData.EatNone;
            halted = PluginControl.PluginHost.GetData(server.ServerWrapper, rawMessage, halted);

            // Don't Dispatch if the event was halted
            if (halted == EatData.EatAll)
            {
                return;
            }
            var rawCommand = rawMessage.Split(' ');
            var numericRaw = IrcCore.GetMessage(rawMessage);
            // The second token of the raw line, the command or numeric, selects the raw scripts,
            // and their result replaces halted.
            halted = OnRaw.LoopOnRaw(rawCommand[1], halted, server, user,
                numericRaw, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags,
                string.Empty, string.Empty);
            var windowIndentifierName = channelName + "¦" + server.Name;
            WindowControl.RefreshChannelWindowTitle(WindowControl.GetFormWindow(windowIndentifierName));
            // Any halt, text-only included, suppresses the printed line.
            if (halted != EatData.EatNone)
                return;
            // For a channel we are not in, eventPos is forced to 1 so the line goes to the server
            // window instead of a missing channel window.
            var eventPos = server.Channels.ContainsKey(channelName)
                ? WindowOptions.ShowEvent(EventName.Mode, channelName, server.Network)
                : 1;
            var formattedChannel = Options.Options.BoldiFyText(channelName);
            var formattedModes = Options.Options.BoldiFyText(modes);
            // ReSharper disable once AssignNullToNotNullAttribute
            Messages.Insert(null, string.Empty, null,
                string.Format(Language.HasModes1, formattedChannel, formattedModes),
                eventPos == 1 ? server.Name : windowIndentifierName,
                MessageType.MsgServer | MessageType.MsgNoHighlight,
                ColorOptions.GetEventColor(EventNameColors.Mode), localTime, EventName.Mode, eventPos == 2);
        }
    }
}
