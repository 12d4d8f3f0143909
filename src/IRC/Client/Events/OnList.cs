/*
 * Routes the lines of a channel LIST reply. Each line first goes through the plugin raw-data hook
 * and the raw-numeric scripts. It then either fills the server's channel list window, when one is
 * open, or is printed to the server window. The start line sets RecieveList and clears the window,
 * and the end line clears RecieveList and BlockList and finishes the window. While BlockList is
 * set, entries are neither added nor printed.
 */
using System;
using ZensaLix.GUI;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.ServerEventArgs;
using ZensaLix.Options;
using ZensaLix.Plugins;
using static ZensaLix.Plugins.PluginControl;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Client.Events
{
    internal static class OnList
    {
        internal static void IRCCore_OnList(Server server, User user, string channel,
            int users, string topic, ListType listType,
            string rawMessage, string rawBytes, DateTime localTime, DateTime serverTime, bool serverStamp,
            string messageTags)
        {
            var halted = EatData.EatNone;
            halted = PluginControl.PluginHost.GetData(server.ServerWrapper, rawMessage, halted);

            // Don't Dispatch if the event was halted
            if (halted == EatData.EatAll)
            {
                return;
            }
            var rawCommand = rawMessage.Split(' ');
            var numericRaw = IrcCore.GetMessage(rawMessage);
            // The second space-separated token of the raw line, the command or numeric, picks the
            // raw scripts to run, and their result replaces halted.
            halted = OnRaw.LoopOnRaw(rawCommand[1], halted, server, user,
                    numericRaw, rawMessage, rawBytes, localTime, serverTime, serverStamp, messageTags,
                    string.Empty, string.Empty);
            if (listType == ListType.ListStart)
            {
                server.RecieveList = true;

                // The list window is open
                if (Options.Options.MainForm.ChannelList.ContainsKey(server.Name))
                {
                    if (halted == EatData.EatNone && TipsOptions.UseTips &&
                        TipsOptions.TipsList[TipsItem.OtherList] == 1)
                        Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.ChannelList + Environment.NewLine + server.Network,
                            Language.ListingChannels, server.Name,
                            TipsItem.OtherList, string.Empty, server);

                    // Drops the previous results so the new listing starts empty.
                    Options.Options.MainForm.ChannelList[server.Name].Clear();
                }
            }
            // The flag is read before the end line resets it, so the end line of a blocked listing
            // is not printed either.
            var blocklist = server.BlockList;
            if (listType == ListType.ListEnd)
            {
                server.RecieveList = false;
                server.BlockList = false;
                // The list window is open
                if (Options.Options.MainForm.ChannelList.ContainsKey(server.Name))
                {
                    if (halted == EatData.EatNone && TipsOptions.UseTips &&
                        TipsOptions.TipsList[TipsItem.OtherList] == 1)
                        Options.Options.MainForm.ShowTip(TipsOptions.TipTimes, Language.ChannelList + Environment.NewLine + server.Network,
                            string.Format(Language.Listed0Channels,
                                Options.Options.MainForm.ChannelList[server.Name].Count()), server.Name,
                            TipsItem.OtherList, string.Empty, server);

                    Options.Options.MainForm.ChannelList[server.Name].EndList();
                }
            }
            // The start and end bookkeeping above still runs while blocked.
            if (blocklist)
                return;
            if (listType == ListType.ListLine)
            {
                if (Options.Options.MainForm.ChannelList.ContainsKey(server.Name))
                {
                    // With the window open, names that are not channels under this server's
                    // prefixes are dropped.
                    if (Tools.IsChan(server.ChannelPrefix, channel))
                    {
                        var modes = string.Empty;
                        // A topic opening with "[+" carries modes up to the first ']' found from
                        // index 2. For example, "[+nt] hi" gives modes "[+nt]" and topic " hi",
                        // with its leading space kept. Without a ']' the topic stays whole.
                        if (topic.StartsWith("[+", StringComparison.Ordinal))
                        {
                            var chanModeCloseIndex = topic.IndexOf(']', 2);
                            if (chanModeCloseIndex > -1)
                            {
                                chanModeCloseIndex++;
                                modes = topic.Substring(0, chanModeCloseIndex);
                                topic = topic.Substring(chanModeCloseIndex, topic.Length - chanModeCloseIndex);
                            }
                        }

                        Options.Options.MainForm.ChannelList[server.Name].Add(channel, users,
                            Strings.StripAll(modes), topic, true);
                    }
                }
                else
                {
                    // With no window open, the line is printed as channel, user count and topic.
                    if (halted == EatData.EatNone)
                        Messages.Insert(null, string.Empty,
                            string.Empty,
                            string.Format("{0} {1} {2}", channel, users, topic), server.Name, MessageType.MsgServer, -1, localTime);
                }
            }
            else
            {
                // Start and end lines print their text only when no list window is open and
                // nothing halted them.
                if (halted == EatData.EatNone && !Options.Options.MainForm.ChannelList.ContainsKey(server.Name))
                {
                    Messages.Insert(null, string.Empty,
                        string.Empty, topic, server.Name, MessageType.MsgServer, -1, localTime);
                }
            }
        }
    }
}
