using System.Collections;

namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// A user (nick) as a plugin sees it.
    /// </summary>
    public interface IUser
    {
        string Nick { get; }
        string Ident { get; }
        string Host { get; }
        string RealName { get; }
        int NickColor { get; }
        bool IsAway { get; }
        ICollection GetChannels { get; }
    }
}
