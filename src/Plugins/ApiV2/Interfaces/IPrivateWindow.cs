using System.Collections;

namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// A private (query) window and its user.
    /// </summary>
    public interface IPrivateWindow : IWindow
    {
        string Nick { get; }
        string Ident { get; }
        string Host { get; }
        string RealName { get; }
        bool IsAway { get; }
        ICollection GetChannels { get; }
    }
}
