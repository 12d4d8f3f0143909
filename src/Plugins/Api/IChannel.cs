using System.Collections;

namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// A channel as a plugin sees it.
    /// </summary>
    public interface IChannel
    {
        string Name { get; }
        string Topic { get; }
        IServer Server { get; }
        ICollection GetUsers { get; }
    }
}
