using System;
using System.Collections.Generic;
using iTunesLib;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZensaLix
{
	public partial class ItunesInfo
	{
		private readonly NowPlaying nowPlaying;

		private iTunesAppClass player;
		private bool isRunning = true;

		public ItunesInfo(NowPlaying nowPlaying)
		{
			this.nowPlaying = nowPlaying;
		}

		public Boolean IsRunning
		{
			get { return isRunning; }
			set { isRunning = value; }
		}

		public iTunesAppClass Player
		{
			get { return player; }
			set { player = value; }
		}

		/// <summary>
		/// Close iTunes
		/// </summary>
		public void Close()
		{
			_Player_OnAboutToPromptUserToQuitEvent();
		}

		/// <summary>
		/// Play current lib
		/// </summary>
		public void Play()
		{
			if (player != null)
				player.Play();
		}

		/// <summary>
		/// Stop Playback
		/// </summary>
		public void Stop()
		{
			if (player != null)
				player.Stop();
		}

		/// <summary>
		/// Pause current playback
		/// </summary>
		public void Pause()
		{
			if (player != null)
				player.Pause();
		}

		/// <summary>
		/// Play next iTunes lib
		/// </summary>
		public void Next()
		{
			if (player != null)
				player.NextTrack();
		}

		/// <summary>
		/// Play previous iTunes lib
		/// </summary>
		public void Previous()
		{
			if (player != null)
				player.PreviousTrack();
		}

		/// <summary>
		/// Increase volume by 1
		/// </summary>
		public void VolUp()
		{
			if (player != null)
				player.SoundVolume++;
		}

		/// <summary>
		/// Decrease volume by 1
		/// </summary>
		public void VolDown()
		{
			if (player != null)
				player.SoundVolume--;
		}

		/// <summary>
		/// Forward
		/// </summary>
		public void Forward()
		{
			if (player != null)
				player.FastForward();
		}

		/// <summary>
		/// Rewind
		/// </summary>
		public void Rewind()
		{
			if (player != null)
				player.Rewind();
		}

		/// <summary>
		/// Jump to position in playlist
		/// </summary>
		/// <param name="position">position to jump to</param>
		public void JumpTo(int position)
		{
			if (player == null) return;
			// Tracks is indexed from 1 in the iTunes COM SDK, so valid positions run from 1 to
			// Count.
			if (position > 0 && position <= player.CurrentPlaylist.Tracks.Count)
				player.CurrentPlaylist.Tracks[position].Play();
		}

		/// <summary>
		/// Play First hit in library
		/// </summary>
		/// <param name="what">artist or track name</param>
		public bool PlayFirstHit(string what)
		{
			if (player != null)
			{
				IITTrackCollection iittc = player.CurrentPlaylist.Search(what, ITPlaylistSearchField.ITPlaylistSearchFieldAll);
				if (iittc != null)
				{
					// The iTunes collection is 1-based, so index 1 is the first hit.
					iittc[1].Play();
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// Search the Music Library
		/// </summary>
		/// <param name="what">artist or track name</param>
		public Dictionary<int, string> Search(string what, int max)
		{
			var tracks = new Dictionary<int, string>();
			if (player != null)
			{
				IITTrackCollection iittc = player.CurrentPlaylist.Search(what, ITPlaylistSearchField.ITPlaylistSearchFieldAll);
				if (iittc != null)
				{
					int count = iittc.Count;
					// Loops 1..count to fit the 1-based collection; with x >= max stopping it, at
					// most max-1 tracks are returned.
					for (int x = 1; x < count + 1; x++)
					{
						if (x >= max)
							break;
						// PlayOrderIndex is the key, so two hits with the same index would make
						// Add throw.
						tracks.Add(iittc[x].PlayOrderIndex, iittc[x].Artist + " - " + iittc[x].Name);
					}
				}
			}
			return tracks;
		}

		/// <summary>
		/// Update song information on track changed.
		/// </summary>
		/// <param name="track">Itunes Track Object</param>
		private void ChangedTrack(object track)
		{
			IITTrack iitt = (IITTrack)track;

			if (iitt == null) return;

			nowPlaying.PlaylistPos = iitt.trackID;
			IITFileOrCDTrack ifcd = iitt as IITFileOrCDTrack;
			// Only file or CD tracks carry bitrate, size and location; for other tracks these
			// fields keep their earlier values.
			if (ifcd != null && ifcd.Location != null)
			{
				nowPlaying.Bitrate = ifcd.BitRate;
				nowPlaying.Frequency = ifcd.SampleRate.ToString();
				nowPlaying.Time = ifcd.Time;
				nowPlaying.Filesize = ifcd.Size;
				nowPlaying.LastSong = ifcd.Location;
			}

			nowPlaying.Title = iitt.Name;
			nowPlaying.Artist = iitt.Artist;
			nowPlaying.Album = iitt.Album;
			nowPlaying.Comment = iitt.Comment;
			nowPlaying.Track = iitt.TrackNumber;
			nowPlaying.Genre = iitt.Genre;
			nowPlaying.Player = "Itunes";
			// Duration holds the current play position in seconds, while Length holds the track
			// length.
			nowPlaying.Duration = player.PlayerPosition;
			nowPlaying.Length = iitt.Duration;
			nowPlaying.TotalTracks = iitt.Playlist.Tracks.Count;
			nowPlaying.Year = iitt.Year.ToString();
			nowPlaying.FullTitle = iitt.Artist + " - " + iitt.Name;
			nowPlaying.PlayCount = iitt.PlayedCount;
			// iTunes exposes no MPEG details, so these are cleared to avoid showing values left
			// over from another player.
			nowPlaying.MpegVersion = string.Empty;
			nowPlaying.MpegLayer = string.Empty;
			nowPlaying.Mode = string.Empty;
		}

		private void ReleaseComComponent()
		{
			// The COM object is released first, then the player state is reset; the
			// collect-and-wait pair runs finalizers so the remaining references to iTunes are
			// dropped.
			Marshal.ReleaseComObject(player);
			nowPlaying.ResetPlayer();
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}
}
