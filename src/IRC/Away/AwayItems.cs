#region Using Directives

using System.Collections.Generic;
using ZensaLix.Utils;

#endregion

namespace ZensaLix.IRC.Away
{
    /// <summary>
    /// Away settings for one network. Items created by LoadAway are keyed by the network name given
    /// here.
    /// </summary>
    internal sealed class AwayItems
    {
        readonly List<string> awayCommands = new List<string>();
        readonly List<string> awayIgnores = new List<string>();
        readonly List<string> backCommands = new List<string>();
        string awayMessage = string.Empty;
        /// <summary>
        /// May contain "$nick", which ToggleAway replaces with the nick in use when going away.
        /// </summary>
        string awayNick = Properties.Resources.DefaultAwayNick;
        string backMessage = string.Empty;

        private readonly string network;
        /// <summary>
        /// Stays empty until the first away with ChangeNick on. While it is empty, coming back
        /// sends no NICK.
        /// </summary>
        string nick = string.Empty;
        bool showAwayChannels;
        bool showAwayPrivates;
        bool showAwayHighlights;
        bool showBackchannels;
        /// <summary>
        /// Defaults to true, so an item is used for its own network only after loading sets this to
        /// false.
        /// </summary>
        bool useGlobal = true;
        bool changeNick;

        /// <summary>
        /// Create new awayitem for network
        /// </summary>
        /// <param name="network">Network for item</param>
        internal AwayItems(string network)
        {
            // The network name is fixed after construction.
            this.network = network;
        }

        /// <summary>
        /// Get a list of AWAY commands for this network
        /// </summary>
        internal List<string> AwayCommands => awayCommands;

        /// <summary>
        /// Get a list of AWAY ignores for this network
        /// </summary>
        internal List<string> AwayIgnores => awayIgnores;

        /// <summary>
        /// Get a list of BACK commands for this network
        /// </summary>
        internal List<string> BackCommands => backCommands;

        /// <summary>
        /// Get network awaymessage belongs to 
        /// </summary>
        internal string Network => network;

        /// <summary>
        /// Get / Set the AWAY Nick to use
        /// </summary>
        internal string AwayNick
        {
            get => awayNick;
            set => awayNick = value;
        }

        /// <summary>
        /// Get / Set if we are to Show Away in Channels
        /// </summary>
        internal bool ShowAwayChannels
        {
            get => showAwayChannels;
            set => showAwayChannels = value;
        }

        /// <summary>
        /// Get / Set if we are to show the Away Message in Privates
        /// </summary>
        internal bool ShowAwayPrivates
        {
            get => showAwayPrivates;
            set => showAwayPrivates = value;
        }

        /// <summary>
        /// Get / Set if we are to Show Away in highlights
        /// </summary>
        internal bool ShowAwayHighlights
        {
            get => showAwayHighlights;
            set => showAwayHighlights = value;
        }

        /// <summary>
        /// Get / Set the AWAY message to use
        /// </summary>
        internal string AwayMessage
        {
            get => awayMessage;
            set => awayMessage = value;
        }

        /// <summary>
        /// Get / Set if we are to Show Back in channels
        /// </summary>
        internal bool ShowBackchannels
        {
            get => showBackchannels;
            set => showBackchannels = value;
        }

        /// <summary>
        /// Get / Set if to Change Nick On Away
        /// </summary>
        internal bool ChangeNick
        {
            get => changeNick;
            set => changeNick = value;
        }

        /// <summary>
        /// Get / Set the Back Message
        /// </summary>
        internal string BackMessage
        {
            get => backMessage;
            set => backMessage = value;
        }

        /// <summary>
        /// Get / Set the nick used before going away
        /// </summary>
        internal string Nick
        {
            get => nick;
            set => nick = value;
        }

        /// <summary>
        /// Get / Set if to Use the Global Away options
        /// </summary>
        internal bool UseGlobal
        {
            get => useGlobal;
            set => useGlobal = value;
        }

        /// <summary>
        /// Check if this network contains the passed in ignore
        /// </summary>
        /// <param name="text">Ignore to check for</param>
        /// <returns>True if this network contains the ignore</returns>
        internal bool ContainsIgnore(string text)
        {
            // Each ignore entry is tested against text with IsMatch, and the first hit returns
            // true. An empty list always gives false.
            for (var i = 0; i < awayIgnores.Count; i++)
                if (awayIgnores[i].IsMatch(text))
                    return true;

            return false;
        }
    }
}
