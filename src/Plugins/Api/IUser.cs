/*
 * Describes one user to a plugin: identity, channel status flags, activity times and nick colour.
 */
using System;
using System.Collections;

namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// A user (nick) as a plugin sees it.
    /// </summary>
    public interface IUser
    {
        string Nick { get; }
        IWindow Window { get; }
        string Ident { get; }
        string Host { get; }
        string RealName { get; }
        /// <summary>
        /// Status levels are separate bools rather than one value; nothing in this interface ranks
        /// them.
        /// </summary>
        bool IsOperator { get; }
        bool IsPOperator { get; }
        bool IsOwner { get; }
        bool HasVoice { get; }
        bool IsHalfOperator { get; }
        bool IsAway { get; }
        /// <summary>
        /// IdleTime is a DateTime, as on IServer.
        /// </summary>
        DateTime IdleTime { get; }
        DateTime Joined { get; }
        bool HasSpoken { get; }
        int NickColor { get; }
        string RgbNickColor { get; }
        ICollection GetChannels { get; }
        IEditbox Editbox { get; }
    }
}
