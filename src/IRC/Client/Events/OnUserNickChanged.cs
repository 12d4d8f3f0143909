/*
 * Applies a change of the client's own nick. Plugins may eat it entirely; otherwise the server
 * window's bar and all titles are updated. Unless the text was eaten, a tip (when enabled) and a
 * "your nick is now" line follow.
 */
using System;
using ZensaLix.GUI;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using static ZensaLix.Plugins.PluginControl;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnUserNickChanged
    {
        internal static void IRCCore_OnUserNickChanged(Server server, string newNick, DateTime localTime, DateTime serverTime, string messageTags)
        {
            var eatdata = EatData.EatNone;
            eatdata = PluginHost.SendUserNick(server.ServerWrapper, newNick, eatdata);


            if (eatdata == EatData.EatAll) return;

            // These updates run even when plugins returned EatText, so the displayed nicks stay
            // correct while only the notice is hidden.
            WindowControl.SetBarText(WindowControl.GetFormWindow(server.Name), newNick);
            WindowControl.RefreshAllWindowTitles();
            WindowControl.RefreshNick();

            if (eatdata == EatData.EatText) return;

            // A tip needs both the global switch on and the ChannelNick entry set to 1.
            if (TipsOptions.UseTips && TipsOptions.TipsList[TipsItem.ChannelNick] == 1)
                Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.Nick + Environment.NewLine + server.Network,
                    String.Format(Language.YourNicknameIsNow0, newNick), server.Name, TipsItem.ChannelNick, string.Empty, server);

            var boldNick = Options.Options.BoldiFyText(newNick);
            Messages.Insert(null, String.Empty, String.Empty, String.Format(Language.YourNickIsNow0, boldNick), server.Name, MessageType.MsgServer,
                ColorOptions.GetEventColor(EventNameColors.Nick), localTime);
        }
    }
}
