/*
 * Lets plugins read and change the client's message display settings (line prefixes, time format
 * and whether timestamps are shown) through IMessagesOptions. It holds no state of its own: every
 * property forwards to the static members of Messages, so a plugin's set applies client-wide at
 * once.
 */
using ZensaLix.IRC.Client;
using ZensaLix.Plugins.Api;

namespace ZensaLix.Plugins.Interfaces
{
    public class MessagesOptions : IMessagesOptions
    {
        public string PrefixUser { get { return Messages.PrefixUser; } set { Messages.PrefixUser = value; } }

        public string PrefixCtcp { get { return Messages.PrefixCtcp; } set { Messages.PrefixCtcp = value; } }

        public string PrefixEmote { get { return Messages.PrefixEmote; } set { Messages.PrefixEmote = value; } }

        public string PrefixSys { get { return Messages.PrefixSys; } set { Messages.PrefixSys = value; } }

        public string TimeFormat { get { return Messages.TimeFormat; } set { Messages.TimeFormat = value; } }
        
        public bool UseTimestamp { get { return Messages.UseTimestamp; } set { Messages.UseTimestamp = value; } }
    }
}
