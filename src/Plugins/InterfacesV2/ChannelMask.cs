/*
 * Plain data holder for a channel mask, recording when and by whom it was set.
 */
using ZensaLix.Plugins.ApiV2.Interfaces;
using System;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class ChannelMask : IChannelMask
    {
        public string Mask { get; set; }

        public DateTime SetAt { get; set; }

        public string SetBy { get; set; }
    }
}
