/*
 * Mirrors the state of a Winamp player into a shared NowPlaying object. RefreshTitle copies only
 * the title of the current playlist entry. ChangedTrack copies the entry's tags at once and fills
 * the MPEG stream details from a background thread. ApplicationExited drops the player and
 * playlist and resets the track fields, and ChangedStatus updates the flag read through IsRunning.
 */
#region Using Directives

using System;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using ActiveWinamp;
using Microsoft.Win32;
using ZensaLix;

#endregion

namespace ZensaLix
{
        public partial class WinampInfo
        {
                public Playlist Playlist {
                        get { return playList; }
                }
        
                /// <summary>
                /// nowPlaying is stored before InitPlayer runs, so anything InitPlayer triggers can
                /// already write to it; InitPlayer is called only while no player is set.
                /// </summary>
                public WinampInfo(NowPlaying nowPlaying)
                {
                        this.nowPlaying = nowPlaying;
                        if (player == null)
                                InitPlayer();
                }

                public bool IsRunning {
                        get { return isRunning; }
                }

                public void RefreshTitle()
                {
                        // Returns quietly when no NowPlaying or playlist is set, for example after
                        // ApplicationExited cleared playList. A null entry at that position leaves
                        // FullTitle unchanged.
                        if (nowPlaying == null || playList == null) return;
                        nowPlaying.PlaylistPos = playList.Position;
                        MediaItem mi = playList[nowPlaying.PlaylistPos];
                        if (mi != null) {
                                nowPlaying.FullTitle = mi.WATitle;
                        }
                }
		
                private void ChangedTrack()
                {
                        // The position is stored first and then used as the index, so both refer
                        // to the same entry.
                        nowPlaying.PlaylistPos = playList.Position;
                        MediaItem mi = playList[nowPlaying.PlaylistPos];

                        // File reading runs on a background thread so the caller is not held up,
                        // and IsBackground lets the process exit without waiting for it. Both this
                        // thread and the lines after Start write nowPlaying, so which writes land
                        // first is not fixed. When the file is missing, ReadMp3 is skipped and the
                        // values of a fresh Mpeg are copied unchanged. Any exception resets the
                        // stream fields to zero or empty.
                        new Thread(() =>
                                {
                                        try {
                                                Mpeg mpegData = new Mpeg();
                                                if (File.Exists(mi.Filename)) mpegData.ReadMp3(mi.Filename);
                                                nowPlaying.Bitrate = mpegData.Bitrate;
                                                nowPlaying.MpegVersion = mpegData.Version;
                                                nowPlaying.MpegLayer = mpegData.Layer;
                                                nowPlaying.Mode = mpegData.Mode;
                                                nowPlaying.Frequency = mpegData.Frequency.ToString();
                                                nowPlaying.Filesize = mpegData.FileSize;
                                        }
                                        catch (Exception e)
                                        {
                                                Tools.SDebug("ChangedTrack: " + e.Message);
                                                nowPlaying.Bitrate = 0;
                                                nowPlaying.MpegVersion = String.Empty;
                                                nowPlaying.MpegLayer = String.Empty;
                                                nowPlaying.Mode = String.Empty;
                                                nowPlaying.Frequency = String.Empty;
                                                nowPlaying.Filesize = 0;
                                        }
                                })
                        {
                                IsBackground = true,
                                Name = "ChangedTrack"
                        }.Start();
			
			// These tag fields come straight from the media item and are set without waiting for
			// the thread.
			nowPlaying.Length = mi.Length;
			nowPlaying.Title = mi.Title;
                        nowPlaying.Artist = mi.Artist;
                        nowPlaying.Album = mi.Album;
                        nowPlaying.Comment = mi.Comment;
                        nowPlaying.Track = mi.Track;
                        nowPlaying.Genre = mi.Genre;
                        nowPlaying.Player = "Winamp";
                        nowPlaying.LastSong = mi.Filename;
                        nowPlaying.Year = mi.Year.ToString();
                        nowPlaying.FullTitle = mi.WATitle;
                }
		
        	private void ApplicationExited()
                {
			// With playList cleared, RefreshTitle returns early until a new playlist is set.
			playList = null;
			player = null;
			isRunning = false;
                        nowPlaying.PlaylistPos = 0;
			nowPlaying.FullTitle = String.Empty;
			nowPlaying.Title = String.Empty;
			nowPlaying.Artist = String.Empty;
			nowPlaying.Album = String.Empty;
                        nowPlaying.Year = String.Empty;
			nowPlaying.Comment = String.Empty;
			// Track is reset to -1 rather than 0, and Player below is set to "None".
			nowPlaying.Track = -1;
                        nowPlaying.Bitrate = 0;
                        nowPlaying.Filesize = 0;
                        nowPlaying.MpegVersion = String.Empty;
                        nowPlaying.MpegLayer = String.Empty;
                        nowPlaying.Mode = String.Empty;
                        nowPlaying.Frequency = String.Empty;
                        nowPlaying.Duration = 0;
			nowPlaying.Length = 0;
			nowPlaying.Player = "None";
			nowPlaying.LastSong = String.Empty;
		}
		
		private void ChangedStatus()
                {
			// True only when PlayState equals 1; any other value marks the player as not running.
			isRunning = player.PlayState == 1;
		}

                /// <summary>
                /// Set once in the constructor; every method here writes into this shared object.
                /// </summary>
                readonly NowPlaying nowPlaying;
                bool isRunning;
                ActiveWinamp.Application player;
                Playlist playList;
        }
}
