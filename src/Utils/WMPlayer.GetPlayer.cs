namespace ZensaLix.Utils
{
    using IRC.Scripting.Classes;

    internal partial class WMPlayer
    {
        /// <summary>
        /// The Windows Media Player object behind a player name of Sounds: "highlight" has its own,
        /// a name ending in 2 or 3 takes the second or third, any other the first. Each is created
        /// when first asked for.
        /// </summary>
        private WMPLib.WindowsMediaPlayer GetPlayer(string player)
        {
            if (Strings.Compare(player, "highlight"))
            {
                return highlights ?? (highlights = new WMPLib.WindowsMediaPlayer());
            }
            if (!string.IsNullOrEmpty(player) && player.EndsWith("2", System.StringComparison.Ordinal))
            {
                return player2 ?? (player2 = new WMPLib.WindowsMediaPlayer());
            }
            if (!string.IsNullOrEmpty(player) && player.EndsWith("3", System.StringComparison.Ordinal))
            {
                return player3 ?? (player3 = new WMPLib.WindowsMediaPlayer());
            }
            return player1 ?? (player1 = new WMPLib.WindowsMediaPlayer());
        }
    }
}
