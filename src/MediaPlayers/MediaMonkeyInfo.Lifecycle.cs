using SongsDB;

namespace ZensaLix.MediaPlayers
{
    internal sealed partial class MediaMonkeyInfo
    {
        /// <summary>
        /// Attaches to the running MediaMonkey once; later calls do nothing. The song details are
        /// read now and again each time MediaMonkey starts playing, and its shutdown releases it.
        /// </summary>
        internal void InitPlayer()
        {
            if (player != null)
            {
                return;
            }

            player = new SDBApplicationClass();
            player.OnShutdown += PlayerOnShutdown;
            player.OnPlay += ChangedITrack;
            ChangedITrack();
        }

        /// <summary>
        /// Releases MediaMonkey and drops the now playing players, so the caller's reference to
        /// this wrapper is the last one.
        /// </summary>
        internal void PlayerOnShutdown()
        {
            ReleaseComComponent();
            Options.Options.MainForm.NowPlaying.ResetPlayer();
        }
    }
}
