using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ActiveWinamp;
using ZensaLix.Utils;

namespace ZensaLix.MediaPlayers
{
    using Options = ZensaLix.Options.Options;

    /// <summary>
    /// Reads the playing song from Winamp through its ActiveWinamp plugin and searches and plays
    /// its playlist. Every member does nothing while no player is attached.
    /// </summary>
    internal sealed class WinampInfo
    {
        private ActiveWinamp.Application player;
        private Playlist playList;

        internal WinampInfo()
        {
            InitPlayer();
        }

        /// <summary>
        /// False until a player and its playlist are attached, and again after ApplicationExited.
        /// </summary>
        internal bool IsInit => player != null && playList != null;

        internal void InitPlayer()
        {
            player = new ActiveWinamp.Application();
            playList = player.Playlist;
            ChangedTrack();
        }

        /// <summary>
        /// Takes the title of the playlist entry being played, for streams whose title changes
        /// while the entry stays the same.
        /// </summary>
        internal void RefreshTitle()
        {
            if (!IsInit) return;
            Options.MainForm.NowPlaying.PlaylistPos = playList.Position;
            MediaItem mediaItem = playList[playList.Position];
            // If there is no item at that position, the previous full title stays.
            if (mediaItem != null)
                Options.MainForm.NowPlaying.FullTitle = mediaItem.WATitle;
        }

        internal void UpdatePos()
        {
            if (!IsInit) return;
            ChangedTrack();
        }

        /// <summary>
        /// Plays the first playlist entry whose title contains the text, case ignored.
        /// </summary>
        internal void PlayFirstHit(string what)
        {
            if (!IsInit) return;
            try
            {
                for (var i = 0; i < playList.Count; i++)
                {
                    if (playList[i].WATitle.IndexOf(what, StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        playList.Position = i;
                        player.Play();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.SDebug("Winamp PlayFirstHit: " + ex.Message);
            }
        }

        /// <summary>
        /// Keys are playlist positions, so a key can be passed straight to JumpTo. As with the
        /// other players, the search stops at hit number max, which is not added.
        /// </summary>
        internal Dictionary<int, string> Search(string what, int max)
        {
            var list = new Dictionary<int, string>();
            if (!IsInit) return list;
            try
            {
                var hits = 0;
                for (var i = 0; i < playList.Count; i++)
                {
                    if (playList[i].WATitle.IndexOf(what, StringComparison.OrdinalIgnoreCase) < 0) continue;
                    hits++;
                    if (hits >= max) break;
                    list.Add(i, playList[i].WATitle);
                }
            }
            catch (Exception ex)
            {
                Tools.SDebug("Winamp Search: " + ex.Message);
            }
            return list;
        }

        /// <summary>
        /// Drops the player and its playlist and clears the song details, so nothing shows as
        /// playing. A track of -1 marks that there is none.
        /// </summary>
        internal void ApplicationExited()
        {
            playList = null;
            player = null;
            var nowPlaying = Options.MainForm.NowPlaying;
            nowPlaying.PlaylistPos = 0;
            nowPlaying.FullTitle = string.Empty;
            nowPlaying.Title = string.Empty;
            nowPlaying.Artist = string.Empty;
            nowPlaying.Album = string.Empty;
            nowPlaying.Year = string.Empty;
            nowPlaying.Comment = string.Empty;
            nowPlaying.Track = -1;
            nowPlaying.Bitrate = 0;
            nowPlaying.Filesize = 0;
            nowPlaying.MpegVersion = string.Empty;
            nowPlaying.MpegLayer = string.Empty;
            nowPlaying.Mode = string.Empty;
            nowPlaying.Frequency = string.Empty;
            nowPlaying.Duration = 0;
            nowPlaying.Length = 0;
            nowPlaying.LastSong = string.Empty;
        }

        /// <summary>
        /// Copies the playlist entry being played into the now playing details.
        /// </summary>
        private void ChangedTrack()
        {
            var nowPlaying = Options.MainForm.NowPlaying;
            nowPlaying.PlaylistPos = playList.Position;
            MediaItem mediaItem = playList[playList.Position];
            if (mediaItem == null) return;

            // The MPEG details are read from the file on a background thread, once per new file,
            // so for a short time they can still belong to the previous track.
            if (nowPlaying.LastSong != mediaItem.Filename)
            {
                var file = mediaItem.Filename;
                new Thread(() =>
                    {
                        try
                        {
                            var mpeg = new Mpeg();
                            if (File.Exists(file)) mpeg.ReadMp3(file);
                            nowPlaying.Bitrate = mpeg.Bitrate;
                            nowPlaying.MpegVersion = mpeg.Version;
                            nowPlaying.MpegLayer = mpeg.Layer;
                            nowPlaying.Mode = mpeg.Mode;
                            nowPlaying.Frequency = mpeg.Frequency.ToString();
                            nowPlaying.Filesize = mpeg.FileSize;
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug("ChangedTrack: " + ex.Message);
                            nowPlaying.Bitrate = 0;
                            nowPlaying.MpegVersion = string.Empty;
                            nowPlaying.MpegLayer = string.Empty;
                            nowPlaying.Mode = string.Empty;
                            nowPlaying.Frequency = string.Empty;
                            nowPlaying.Filesize = 0;
                        }
                    })
                {
                    IsBackground = true,
                    Name = "ChangedTrack"
                }.Start();
            }

            // Winamp gives the length in seconds and the display wants milliseconds.
            nowPlaying.Length = mediaItem.Length * 1000;
            nowPlaying.Title = mediaItem.Title;
            nowPlaying.Artist = mediaItem.Artist;
            nowPlaying.Album = mediaItem.Album;
            nowPlaying.Comment = mediaItem.Comment;
            nowPlaying.Track = mediaItem.Track;
            nowPlaying.Genre = mediaItem.Genre;
            nowPlaying.LastSong = mediaItem.Filename;
            nowPlaying.Year = mediaItem.Year.ToString();
            nowPlaying.TotalTracks = playList.Count;
            nowPlaying.FullTitle = mediaItem.WATitle;
        }
    }
}
