/*
 * Describes a channel to v2 plugins: its topic, modes, users and mask lists, on top of what
 * IWindow gives, such as the editbox, text view and command methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// A channel window and its channel.
    /// </summary>
    public interface IChannel : IWindow
    {
        string Topic { get; }
        string TopicSetBy { get; }
        DateTime TopicSetAt { get; }
        bool IsModerated { get; }
        bool IsInviteOnly { get; }
        bool IsPrivate { get; }
        bool IsSecret { get; }
        bool OnlyOpsSetTopic { get; }
        bool NoExternalMsgs { get; }
        int ChannelLimit { get; }
        string ChannelPassword { get; }
        string ChannelModes { get; }
        /// <summary>
        /// Users come in two shapes: an untyped collection here and a typed list of IChannelUser
        /// below, which also carries each user's rank flags.
        /// </summary>
        ICollection GetUsers { get; }
        List<IChannelUser> Users { get; }
        Collection<IChannelMask> BanList { get; }
        Collection<IChannelMask> ExceptList { get; }
        Collection<IChannelMask> InviteList { get; }
        Collection<IChannelMask> QuietList { get; }
        SortedDictionary<string, string> ChannelModeArgs { get; }
    }
}
