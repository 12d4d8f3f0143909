/*
 * Drives a running iTunes instance through its COM automation object and mirrors the current
 * track's details into Options.MainForm.NowPlaying. The constructor creates the player and pushes
 * the playing track's metadata once. Callers then poll UpdatePos to refresh position, volume and
 * track data. Transport and volume commands check for a missing player and swallow COM exceptions,
 * so a failed command does nothing. Close hands cleanup to ReleaseComComponent through the quit
 * handler.
 */
using System;
using System.Collections.Generic;
using iTunesLib;

namespace ZensaLix.MediaPlayers {
    using Options = ZensaLix.Options.Options;

    internal sealed partial class ItunesInfo {
        /// <summary>
        /// Stays null until InitPlayer runs; every command checks it first and does nothing while
        /// it is null.
        /// </summary>
        private iTunesAppClass player;

        internal ItunesInfo() {
            InitPlayer();
        }

        internal void Close() {
            // Goes through the same path as the quit-prompt handler, so both ways of shutting down
            // release the COM object in one place.
            _Player_OnAboutToPromptUserToQuitEvent();
        }

        internal void Play() {
            if (player != null)
                try {
                    player.Play();
                } catch { }
        }

        internal void Stop() {
            if (player != null)
                try {
                player.Stop(); }
                catch { }
        }

        internal void Pause() {
            if (player != null)
                try {
                player.Pause(); }
                catch { }
        }

        internal void Next() {
            if (player != null)
                try {
                player.NextTrack(); }
                catch { }
        }

        internal void Previous() {
            if (player != null)
                try {
                player.PreviousTrack(); }
                catch { }
        }

        internal void VolUp() {
            if (player != null) {
                try {
                    // Changes volume one step at a time; if the new value is rejected, the
                    // exception is swallowed and the volume stays as it was.
                    player.SoundVolume = player.SoundVolume + 1;
                } catch { }
            }
        }

        internal void VolDown() {
            if (player != null) {
                try {
                    player.SoundVolume = player.SoundVolume - 1;
                } catch { }
            }
        }

        internal void Forward() {
            if (player != null)
                try {
                player.FastForward(); }
                catch { }
        }

        internal void Rewind() {
            if (player != null)
                try {
                player.Rewind(); }
                catch { }
        }

        internal void JumpTo(int position) {
            if (player == null) return;
            // Accepts a position equal to Count, which suits iTunes' 1-based track collections; an
            // out-of-range index is caught below.
            if (position <= player.CurrentPlaylist.Tracks.Count) {
                try {
                    player.CurrentPlaylist.Tracks[position].Play();
                } catch { }
            }
        }

        internal void PlayFirstHit(string what) {
            if (player == null) return;
            IITTrackCollection iTTrackCollection = player.CurrentPlaylist.Search(what, ITPlaylistSearchField.ITPlaylistSearchFieldAll);
            if (iTTrackCollection == null) return;

            try {
                // Index 1 is the first hit because the collection is 1-based, the same as the loop
                // in Search.
                iTTrackCollection[1].Play();
            } catch { }
        }

        /// <summary>
        /// Returns at most max-1 entries, because the loop breaks once i reaches max. For example,
        /// max=5 yields hits 1 to 4. Keys are the track's playlist Index minus one. Unlike the
        /// commands, this method has no try/catch, so COM errors reach the caller.
        /// </summary>
        internal Dictionary<int, string> Search(string what, int max) {
            var list = new Dictionary<int, string>();
            if (player != null && player.CurrentPlaylist != null) {
                IITTrackCollection iTTrackCollection = player.CurrentPlaylist.Search(what, ITPlaylistSearchField.ITPlaylistSearchFieldAll);
                if (iTTrackCollection != null) {
                    for (int i = 1; i < iTTrackCollection.Count + 1; i++) {
                        if (i >= max)
                            break;
                        list.Add(iTTrackCollection[i].Index - 1,
                                 string.Format("{0} - {1}", iTTrackCollection[i].Artist, iTTrackCollection[i].Name));
                    }
                }
            }
            return list;
        }

        internal void InitPlayer() {
            // Returns early if a player already exists, so calling it again does not create a
            // second COM object.
            if (player != null) return;
            player = new iTunesAppClass();
            // CurrentTrack can be null when nothing is loaded; ChangedTrack then returns without
            // touching NowPlaying.
            ChangedTrack(player.CurrentTrack);
        }

        internal void UpdatePos() {
            if (player == null) return;
            Options.MainForm.NowPlaying.Volume = player.SoundVolume;
            // Scaled by 1000, from iTunes' seconds to the milliseconds NowPlaying holds.
            Options.MainForm.NowPlaying.Duration = player.PlayerPosition * 1000;
            ChangedTrack(player.CurrentTrack);
        }
        #region EventHandlers

        #region iTunes_PlayerEvents

        private void _Player_OnAboutToPromptUserToQuitEvent() {
            ReleaseComComponent();
        }

        #endregion

        private void ChangedTrack(object track) {
            // A null object casts to null, so the check after it covers the case where no track is
            // current.
            var iTrack = (IITTrack)track;
            if (iTrack == null) return;
            var curTrack = iTrack as IITFileOrCDTrack;
            // File size, bitrate and location apply only to file or CD tracks that have a
            // Location; other tracks leave those fields as they were.
            if (curTrack != null) {
                if (curTrack.Location != null) {
                    Options.MainForm.NowPlaying.Bitrate = curTrack.BitRate;
                    Options.MainForm.NowPlaying.Frequency = curTrack.SampleRate.ToString();
                    Options.MainForm.NowPlaying.Time = curTrack.Time;
                    Options.MainForm.NowPlaying.Filesize = curTrack.Size;
                    Options.MainForm.NowPlaying.LastSong = curTrack.Location;
                }
            }
            // Maps iTunes' 0 to 100 rating onto 0 to 5 stars in steps of 20. For example, a rating
            // of 85 meets the 80 threshold and gives 4, while 19 gives 0.
            if (iTrack.Rating >= 100) {
                Options.MainForm.NowPlaying.Rating = 5;
            } else if (iTrack.Rating >= 80) {
                Options.MainForm.NowPlaying.Rating = 4;
            } else if (iTrack.Rating >= 60) {
                Options.MainForm.NowPlaying.Rating = 3;
            } else if (iTrack.Rating >= 40) {
                Options.MainForm.NowPlaying.Rating = 2;
            } else if (iTrack.Rating >= 20) {
                Options.MainForm.NowPlaying.Rating = 1;
            } else {
                Options.MainForm.NowPlaying.Rating = 0;
            }
            Options.MainForm.NowPlaying.Volume = player.SoundVolume;
            Options.MainForm.NowPlaying.PlaylistPos = iTrack.Index;
            Options.MainForm.NowPlaying.Title = iTrack.Name;
            Options.MainForm.NowPlaying.Artist = iTrack.Artist;
            Options.MainForm.NowPlaying.Album = iTrack.Album;
            Options.MainForm.NowPlaying.Comment = iTrack.Comment;
            Options.MainForm.NowPlaying.Track = iTrack.TrackNumber;
            Options.MainForm.NowPlaying.Genre = iTrack.Genre;
            Options.MainForm.NowPlaying.Duration = player.PlayerPosition * 1000;
            // Track duration is scaled by 1000 to milliseconds, the same as the position on the
            // line above.
            Options.MainForm.NowPlaying.Length = iTrack.Duration * 1000;
            Options.MainForm.NowPlaying.TotalTracks = iTrack.Playlist.Tracks.Count;
            Options.MainForm.NowPlaying.Year = iTrack.Year.ToString();
            Options.MainForm.NowPlaying.FullTitle = string.Format("{0} - {1}", iTrack.Artist, iTrack.Name);
            Options.MainForm.NowPlaying.PlayCount = iTrack.PlayedCount;
        }

        #endregion
    }
}
