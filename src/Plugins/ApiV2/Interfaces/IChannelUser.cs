/*
 * Adds a user's standing in one channel to IUser: rank flags, join and idle times, and an RGB nick
 * color string beside IUser's numeric NickColor.
 */
using System;

namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// A user in a channel.
    /// </summary>
    public interface IChannelUser : IUser
    {
        bool IsOperator { get; }
        bool IsPOperator { get; }
        bool IsOwner { get; }
        bool HasVoice { get; }
        bool IsHalfOperator { get; }
        DateTime IdleTime { get; }
        DateTime Joined { get; }
        bool HasSpoken { get; }
        string RgbNickColor { get; }
    }
}
