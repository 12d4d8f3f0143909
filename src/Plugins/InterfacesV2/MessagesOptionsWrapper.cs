/*
 * Exposes the message prefix, time format and timestamp settings to plugins as read-write
 * properties. Each property forwards straight to the shared Messages values, so a value set
 * through one instance is read back by every other instance.
 */
using ZensaLix.IRC.Client;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class MessagesOptionsWrapper : ZensaLix.Plugins.ApiV2.Interfaces.IMessagesOptions
    {
        public string PrefixUser
        {
            get => Messages.PrefixUser;
            set => Messages.PrefixUser = value;
        }

        public string PrefixCtcp
        {
            get => Messages.PrefixCtcp;
            set => Messages.PrefixCtcp = value;
        }

        public string PrefixEmote
        {
            get => Messages.PrefixEmote;
            set => Messages.PrefixEmote = value;
        }

        public string PrefixSys
        {
            get => Messages.PrefixSys;
            set => Messages.PrefixSys = value;
        }

        public string TimeFormat
        {
            get => Messages.TimeFormat;
            set => Messages.TimeFormat = value;
        }

        public bool UseTimestamp
        {
            get => Messages.UseTimestamp;
            set => Messages.UseTimestamp = value;
        }
    }
}
