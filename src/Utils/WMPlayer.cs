/*
 * Plays media through Windows Media Player instances picked by a player name string. Each method
 * resolves the name through GetPlayer and then drives that instance's controls, settings or play
 * state. Play checks the file extension against a fixed list and applies the mute flag or volume
 * stored for that name in Sounds. It then optionally seeks, starts playback and records the name
 * in Sounds.Players.
 */
namespace ZensaLix.Utils
{
    using IRC.Scripting.Classes;
    using System.Collections.Generic;
    using System.IO;

    internal partial class WMPlayer
    {
        private WMPLib.WindowsMediaPlayer player1;
        private WMPLib.WindowsMediaPlayer player2;
        private WMPLib.WindowsMediaPlayer player3;
        private WMPLib.WindowsMediaPlayer highlights;

        internal void Resume(string player)
        {
            GetPlayer(player).controls.play();
        }

        internal void Pause(string player)
        {
            GetPlayer(player).controls.pause();
        }

        internal void Stop(string player)
        {
            GetPlayer(player).controls.stop();
        }

        internal void ToggleMute(string player, bool mute)
        {
            GetPlayer(player).settings.mute = mute;
        }

        /// <summary>
        /// Returns false without loading anything when the extension is not in the list or cannot
        /// be read. Any exception while loading, applying volume, seeking or starting is also
        /// caught and reported as false, so callers only see the bool.
        /// </summary>
        internal bool Play(string file, string type, int pos, string player, bool highlight)
        {
            var mediaPlayer = GetPlayer(player);

            try
            {
                var extensions = new List<string>
                {
                    ".mp3", ".asf", ".wma", ".wma", ".wmv", ".wm", ".asx", ".wax", ".wvx", ".wmx", ".wpl", ".dvr-ms",
                    ".avi", ".mpg", ".mpeg", ".m1v", ".mp2", ".mp4", ".mpa", ".mpe", ".mid", ".midi", ".rmi", ".aif",
                    ".aifc", ".aiff", ".wav", ".wave", ".cda", ".mov", ".m4a", ".m4v", ".mp4v", ".3g2", ".3gp2", ".3gp",
                    ".3gpp", ".aac", ".adt", ".adts", ".m2ts", ".flac", ".ogg"
                };

                try
                {
                    // ToLowerInvariant makes ".MP3" match ".mp3". A file with no extension yields
                    // an empty string, which is not in the list, so the method returns false.
                    var extension = Path.GetExtension(file).ToLowerInvariant();
                    if (!extensions.Contains(extension))
                        return false;
                }
                catch
                {
                    return false;
                }

                // The URL is set before mute, volume and position, so those settings apply to the
                // newly loaded media.
                mediaPlayer.URL = file;

                // A muted player gets no volume applied; otherwise the stored song volume, already
                // converted by Sounds.GetVolume when it was set, is applied.
                if (Sounds.Mute.ContainsKey(player) && Sounds.Mute[player])
                {
                    mediaPlayer.settings.mute = true;
                }
                else
                {
                    // The stored value goes through ToString and back through Num.ToInt. With no
                    // entry for this player, the literal "1000" is parsed instead.
                    var volume = Sounds.SongVolumes.ContainsKey(player) ? Sounds.SongVolumes[player].ToString() : "1000";
                    mediaPlayer.settings.mute = false;
                    mediaPlayer.settings.volume = Num.ToInt(volume, 0);
                }

                // Any negative pos keeps the default start. Zero or more sets currentPosition,
                // which Windows Media Player measures in seconds.
                if (pos > -1)
                    mediaPlayer.controls.currentPosition = pos;

                mediaPlayer.controls.play();
                // The name is only added after play() returns, so a failed start leaves
                // Sounds.Players unchanged.
                Sounds.Players.Add(player);
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal void SetVolume(string player, int volume)
        {
            GetPlayer(player).settings.volume = volume;
        }

        internal void DoSeek(string player, int pos)
        {
            GetPlayer(player).controls.currentPosition = pos;
        }

        internal bool IsPaused(string player)
        {
            return GetPlayer(player).playState == WMPLib.WMPPlayState.wmppsPaused;
        }

        internal string Length(string player)
        {
            // The cast truncates the fractional duration, e.g. 183.7 seconds is reported as "183".
            return ((int)GetPlayer(player).currentMedia.duration).ToString();
        }

        internal string Position(string player)
        {
            // Truncates like Length, so a position of 42.9 seconds reads as "42".
            return ((int)GetPlayer(player).controls.currentPosition).ToString();
        }

        internal bool IsPlaying(string player)
        {
            return GetPlayer(player).playState == WMPLib.WMPPlayState.wmppsPlaying;
        }
    }
}
