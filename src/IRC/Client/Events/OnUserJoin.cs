/*
 * Prepares a channel window on a join once the v1 plugin host has not returned EatAll. A missing
 * window is created, marked Joined, and no rejoin notice is printed. An existing window is
 * cleared, has its keep-open-on-part flag reset, is marked Joined, starts a logging session, is
 * made active, and shows a rejoin notice. That notice is hidden when the plugin ate the event or
 * ShowJoined is off.
 */
using System;
using System.Linq;
using System.Timers;
using static ZensaLix.Utils.Enums;
using ZensaLix.GUI;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ChannelStatus = ZensaLix.Utils.Enums.ChannelStatus;
using EatData = ZensaLix.Utils.Enums.EatData;
using Logging = ZensaLix.Utils.Logging;
using Channel = ZensaLix.IRC.Core.Channel.Channel;
using Server = ZensaLix.IRC.Core.Server;
using Strings = ZensaLix.Utils.Strings;

namespace ZensaLix.IRC.Client.Events
{
    using Scripting = ZensaLix.IRC.Scripting.Scripting;

    static internal class OnUserJoin
    {
        /// <summary>
        /// Event fired when User Joins Channel
        /// </summary>
        /// <param name="server">Server this event came from</param>
        /// <param name="channel">The Channel this event is on</param>
        internal static void IRCCore_OnUserJoin(Server server, Channel channel)
        {
            var eatMessage = EatData.EatNone;

            // call Plugin Host
            eatMessage = PluginControl.PluginHost.SendUserJoin(server.ServerWrapper, channel.ChannelWrapper, eatMessage);

            // Only EatAll stops the window work; a lesser eat value just hides the notice at the
            // end.
            if (eatMessage == EatData.EatAll)
                return;

            var window = channel.Name + "¦" + server.Name;
            var channelName = Options.Options.BoldiFyText(channel.Name);

            var selectedWindow = WindowControl.GetFormWindow(window);
            WindowControl.ClearChannel(selectedWindow);

            // A newly created window gets only the Joined status; the clearing, logging and notice
            // steps below apply to an existing window.
            if (selectedWindow == null)
            {
                WindowControl.AddWindow(channel.Name, server.Name, string.Empty, true, WindowType.Channel, string.Empty);
                selectedWindow = WindowControl.GetFormWindow(window);
                // This returns if the window still cannot be found after AddWindow.
                if (selectedWindow == null) return;
                selectedWindow.ChannelStatus = ChannelStatus.Joined;
                return;
            }

            selectedWindow.KeepOpenPart = false;
            selectedWindow.ChannelStatus = ChannelStatus.Joined;

            // A new logging session starts each time an existing window is rejoined.
            Logging.SessionStart(selectedWindow);

            if (!WindowControl.IsActive(window))
                WindowControl.ToggleActive(window);

            // The last argument is true when a plugin ate the event or ShowJoined is off, and that
            // hides the notice.
            Scripting.ClientMessage(String.Format(Language.Rejoined0, channelName), window, false, eatMessage != EatData.EatNone || !Messages.ShowJoined);
        }
    }
}
