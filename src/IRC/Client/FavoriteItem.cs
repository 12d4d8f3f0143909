/*
 * Holds one favorite-channel entry as a plain settings record: channel, password, description,
 * folder, minimize and autojoin flags, plus a list of networks.
 */
using ZensaLix.Utils;

namespace ZensaLix.IRC.Client
{
    internal sealed class FavoriteItem
    {
        private string channel;
        private string passsword;
        private string description;
        /// <summary>
        /// Starts as an empty list so callers can add to it at once, but the setter may replace it,
        /// including with null.
        /// </summary>
        private CsList networks = new CsList();
        private string folder;
        private bool minimize;
        private bool autojoin;

        internal string Channel { get => channel; set => channel = value; }
        internal string Password { get => passsword; set => passsword = value; }
        internal string Description { get => description; set => description = value; }
        internal CsList Networks { get => networks; set => networks = value; }
        internal string Folder { get => folder; set => folder = value; }
        internal bool Minimize { get => minimize; set => minimize = value; }
        internal bool Autojoin { get => autojoin; set => autojoin = value; }
    }
}
