/*
 * Wraps a MediaMonkey SongsDB COM application object so the rest of the program can drive playback
 * and read track details. The constructor runs InitPlayer. Each command method then goes through
 * the player field's Player object and returns without effect while that field is null. Command
 * and search methods swallow every exception, so a failed COM call leaves the caller with no
 * change or an empty result. UpdatePos and ChangedITrack copy player values into
 * Options.Options.MainForm.NowPlaying, the shared object the rest of the program reads, and
 * ReleaseComComponent hands the COM reference back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ZensaLix.Options;
using SongsDB;

namespace ZensaLix.MediaPlayers
{
    internal sealed partial class MediaMonkeyInfo
    {
        /// <summary>
        /// COM application object that every method reads through; null means no player is
        /// available, and the command methods check for that before touching it.
        /// </summary>
        private SDBApplicationClass player;

        internal MediaMonkeyInfo()
        {
            // Runs InitPlayer before any other member can be called, so this is where the player
            // field gets its value.
            InitPlayer();
        }

        /// <summary>
        /// Each playback command below has the same shape: it skips when player is null, calls one
        /// Player member and discards any exception the COM call throws.
        /// </summary>
        internal void Play()
        {
            try
            {
                if (player != null)
                {
                    player.Player.Play();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal void Stop()
        {
            try
            {
                if (player != null)
                {
                    player.Player.Stop();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal void Pause()
        {
            try
            {
                if (player != null)
                {
                    player.Player.Pause();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal void Next()
        {
            try
            {
                if (player != null)
                {
                    player.Player.Next();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal void Previous()
        {
            try
            {
                if (player != null)
                {
                    player.Player.Previous();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal void VolUp()
        {
            try
            {
                if (player != null)
                {
                    // Volume is handled as a fraction, so each call raises it by 0.01, e.g. 0.50
                    // becomes 0.51; 1 / 100.0 is floating-point division, whereas 1 / 100 would be
                    // integer zero.
                    player.Player.Volume = player.Player.Volume + 1 / 100.0;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal void VolDown()
        {
            try
            {
                if (player != null)
                {
                    // Lowers volume by the same 0.01 step, e.g. 0.51 back to 0.50.
                    player.Player.Volume = player.Player.Volume - 1 / 100.0;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal void Forward()
        {
            try
            {
                if (player != null)
                {
                    var plr = player.Player;
                    // Moves the current song index ten entries forward in the playlist, e.g. index
                    // 3 becomes 13.
                    plr.CurrentSongIndex = plr.CurrentSongIndex + 10;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal void Rewind()
        {
            try
            {
                if (player != null)
                {
                    var plr = player.Player;
                    // Moves the current song index ten entries back, e.g. index 13 becomes 3.
                    plr.CurrentSongIndex = plr.CurrentSongIndex - 10;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal void JumpTo(int position)
        {
            try
            {
                if (player == null)
                {
                    return;
                }

                // Only the upper bound is checked: a position equal to or past the playlist count,
                // e.g. 5 in a five-song list, returns without changing the song.
                if (position >= player.Player.CurrentPlaylist.Count)
                {
                    return;
                }

                // The index is set before Play so that playback starts on the chosen entry.
                player.Player.CurrentSongIndex = position;
                player.Player.Play();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal void PlayFirstHit(string what)
        {
            try
            {
                if (player == null)
                {
                    return;
                }

                // Scans the current playlist in order for an entry whose artist name, title or
                // album name contains the text, ignoring case; an empty string matches the first
                // entry, since IndexOf finds it at 0.
                for (var x = 0; x < player.Player.CurrentPlaylist.Count; x++)
                {
                    if (player.Player.CurrentPlaylist[x].Artist.Name.IndexOf(what, StringComparison.OrdinalIgnoreCase) > -1
                        || player.Player.CurrentPlaylist[x].Title.IndexOf(what, StringComparison.OrdinalIgnoreCase) > -1
                        || player.Player.CurrentPlaylist[x].Album.Name.IndexOf(what, StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        player.Player.CurrentSongIndex = x;
                        player.Player.Play();
                        // The break stops at the first hit, so later matches are never considered.
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal Dictionary<int, string> Search(string what, int max)
        {
            // Created outside the try so the caller gets the entries collected so far, or an empty
            // dictionary, even when a COM call fails part way.
            var sResult = new Dictionary<int, string>();
            try
            {
                var nResult = 0;
                if (player != null)
                {
                    // Uses the same case-insensitive artist, title and album test as PlayFirstHit
                    // and keys each hit by its playlist index, which is the position JumpTo takes.
                    for (var x = 0; x < player.Player.CurrentPlaylist.Count; x++)
                    {
                        if (player.Player.CurrentPlaylist[x].Artist.Name.IndexOf(what, StringComparison.OrdinalIgnoreCase) > -1
                            || player.Player.CurrentPlaylist[x].Title.IndexOf(what, StringComparison.OrdinalIgnoreCase) > -1
                            || player.Player.CurrentPlaylist[x].Album.Name.IndexOf(what, StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            // The counter is raised before the check, and the loop ends as soon as
                            // it reaches max.
                            nResult = nResult + 1;
                            if (nResult >= max)
                            {
                                break;
                            }

                            // Keys are playlist indices, each visited once, so Add never meets a
                            // duplicate key.
                            sResult.Add(x, $"{player.Player.CurrentPlaylist[x].Artist.Name} - {player.Player.CurrentPlaylist[x].Title}");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return sResult;
        }

        internal void UpdatePos()
        {
            // Unlike the command methods, this has no try block, so a COM failure here reaches the
            // caller.
            if (player == null)
            {
                return;
            }

            // Converts the fractional volume to a percentage, e.g. 0.75 becomes 75; the cast
            // truncates any fraction.
            Options.Options.MainForm.NowPlaying.Volume = (int)(player.Player.Volume * 100);
            Options.Options.MainForm.NowPlaying.Duration = player.Player.PlaybackTime;
        }

        private void ReleaseComComponent()
        {
            // Decrements the runtime-callable wrapper's reference count on the COM object held in
            // player.
            Marshal.ReleaseComObject(player);
        }

        private void ChangedITrack()
        {
            // Returns when no song is current, leaving NowPlaying unchanged.
            if (player.Player.CurrentSong == null)
            {
                return;
            }

            // Maps the player's rating to whole stars in steps of 20: 100 or more gives 5, 75
            // falls to the 60 branch and gives 3, and anything under 20, including negatives,
            // gives 0.
            if (player.Player.CurrentSong.Rating >= 100)
            {
                Options.Options.MainForm.NowPlaying.Rating = 5;
            }
            else if (player.Player.CurrentSong.Rating >= 80)
            {
                Options.Options.MainForm.NowPlaying.Rating = 4;
            }
            else if (player.Player.CurrentSong.Rating >= 60)
            {
                Options.Options.MainForm.NowPlaying.Rating = 3;
            }
            else if (player.Player.CurrentSong.Rating >= 40)
            {
                Options.Options.MainForm.NowPlaying.Rating = 2;
            }
            else if (player.Player.CurrentSong.Rating >= 20)
            {
                Options.Options.MainForm.NowPlaying.Rating = 1;
            }
            else
            {
                Options.Options.MainForm.NowPlaying.Rating = 0;
            }

            Options.Options.MainForm.NowPlaying.Volume = (int)(player.Player.Volume * 100.0);
            Options.Options.MainForm.NowPlaying.PlaylistPos = player.Player.CurrentSongIndex;
            Options.Options.MainForm.NowPlaying.Filesize = (long)player.Player.CurrentSong.FileLength;
            Options.Options.MainForm.NowPlaying.Time = player.Player.CurrentSong.SongLengthString;
            Options.Options.MainForm.NowPlaying.Frequency = player.Player.CurrentSong.SampleRate.ToString();
            Options.Options.MainForm.NowPlaying.LastSong = player.Player.CurrentSong.Path;
            // Divided by 1000 so that, e.g., 320000 is stored as 320.
            Options.Options.MainForm.NowPlaying.Bitrate = player.Player.CurrentSong.Bitrate / 1000;
            Options.Options.MainForm.NowPlaying.Title = player.Player.CurrentSong.Title;
            Options.Options.MainForm.NowPlaying.Artist = player.Player.CurrentSong.Artist.Name;
            Options.Options.MainForm.NowPlaying.Album = player.Player.CurrentSong.Album.Name;
            Options.Options.MainForm.NowPlaying.Comment = player.Player.CurrentSong.Comment;
            Options.Options.MainForm.NowPlaying.Genre = player.Player.CurrentSong.Genre;
            Options.Options.MainForm.NowPlaying.Duration = player.Player.PlaybackTime;
            Options.Options.MainForm.NowPlaying.Length = player.Player.CurrentSong.SongLength;
            Options.Options.MainForm.NowPlaying.Track = player.Player.CurrentSong.TrackOrder;
            // TotalTracks comes from CurrentSongList on the application object, not from the
            // Player's CurrentPlaylist that the other methods search.
            Options.Options.MainForm.NowPlaying.TotalTracks = player.CurrentSongList.Count;
            Options.Options.MainForm.NowPlaying.Year = player.Player.CurrentSong.Year.ToString();
            // Built from the Artist and Title just stored, so it must stay after those two
            // assignments.
            Options.Options.MainForm.NowPlaying.FullTitle =
                $"{Options.Options.MainForm.NowPlaying.Artist} - {Options.Options.MainForm.NowPlaying.Title}";
            Options.Options.MainForm.NowPlaying.PlayCount = player.Player.CurrentSong.PlayCounter;
        }
    }
}
