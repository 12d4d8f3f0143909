/*
 * Handles the client parting a channel. Plugins may eat it entirely. Otherwise an active channel
 * window is made inactive and, unless keep-open-on-part applies, removed. A window that stays has
 * its nick list and topic cleared, is marked parted and has its session log closed.
 */
using System;
using System.Linq;
using ZensaLix.GUI;
using static ZensaLix.Plugins.PluginControl;
using static ZensaLix.Utils.Enums;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.Channel;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnUserPart
    {
        internal static void IRCCore_OnUserPart(Server server, Channel channel, string partMessage)
        {
            var eatdata = EatData.EatNone;

            eatdata = PluginHost.SendUserPart(server.ServerWrapper, channel.ChannelWrapper, partMessage, eatdata);

            if (eatdata == EatData.EatAll) return;

            var windowTitle = String.Concat(channel.Name, "¦", server.Name);
            FormWindow fWin = WindowControl.GetFormWindow(windowTitle);
            // && binds tighter than ||, so the global setting alone is enough, while the window's
            // own flag counts only if the window exists.
            bool remain = General.KeepOpenPart || fWin != null && fWin.KeepOpenPart;
            if (WindowControl.IsActive(windowTitle))
            {
                WindowControl.ToggleActive(windowTitle);
                if (!remain)
                {
                    // Parted first, so closing the window sends no second PART.
                    fWin.ChannelStatus = ChannelStatus.Parted;
                    WindowControl.RemoveWindow(windowTitle);
                    return;
                }
            }

            // Reached when the window was not active or is kept open; fWin is null when no window
            // exists for the channel.
            if (fWin != null)
            {
                if (fWin.Nicklist != null)
                {
                    fWin.Nicklist.Clear();
                    ZensaLix.Options.Options.MainForm.DockManager.ClearNicklist(fWin);
                }
                if (fWin.TopicBox != null)
                    fWin.TopicBox.Text = string.Empty;

                fWin.ChannelStatus = ChannelStatus.Parted;
                if (Logging.UseSessions)
                    Logging.SessionClose(fWin);
            }
        }
    }
}
