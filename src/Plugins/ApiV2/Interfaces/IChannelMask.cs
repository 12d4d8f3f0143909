using System;

namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// An entry of a channel ban, except, invite or quiet list.
    /// </summary>
    public interface IChannelMask
    {
        string Mask { get; set; }
        DateTime SetAt { get; set; }
        string SetBy { get; set; }
    }
}
