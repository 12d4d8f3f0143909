// Stand-in for iTunesLib, the interop library of Apple iTunes' COM server for Windows. iTunes does
// not exist here, so creating the application object fails as it does on a machine without
// iTunes: no player is running. Only the members the program calls (MediaPlayers/ItunesInfo.cs).

using System.Runtime.InteropServices;

namespace iTunesLib
{
    internal enum ITPlaylistSearchField
    {
        ITPlaylistSearchFieldAll = 0
    }

    internal interface IITTrack
    {
        int Index { get; }

        string Name { get; }

        string Artist { get; }

        string Album { get; }

        string Comment { get; }

        string Genre { get; }

        int TrackNumber { get; }

        int Rating { get; }

        int Duration { get; }

        int Year { get; }

        int PlayedCount { get; }

        IITPlaylist Playlist { get; }

        void Play();
    }

    internal interface IITFileOrCDTrack : IITTrack
    {
        string Location { get; }

        int BitRate { get; }

        int SampleRate { get; }

        string Time { get; }

        int Size { get; }
    }

    /// <summary>
    /// A one-based list of tracks.
    /// </summary>
    internal interface IITTrackCollection
    {
        int Count { get; }

        IITTrack this[int index] { get; }
    }

    internal interface IITPlaylist
    {
        IITTrackCollection Tracks { get; }

        IITTrackCollection Search(string searchText, ITPlaylistSearchField searchFields);
    }

    internal class iTunesAppClass
    {
        /// <summary>
        /// Fails like COM does when the iTunes class is not registered.
        /// </summary>
        internal iTunesAppClass()
        {
            throw new COMException("iTunes is not installed.", unchecked((int)0x80040154));
        }

        internal int SoundVolume { get; set; }

        internal int PlayerPosition { get; set; }

        internal IITTrack CurrentTrack { get; }

        internal IITPlaylist CurrentPlaylist { get; }

        internal void Play()
        {
        }

        internal void Stop()
        {
        }

        internal void Pause()
        {
        }

        internal void NextTrack()
        {
        }

        internal void PreviousTrack()
        {
        }

        internal void FastForward()
        {
        }

        internal void Rewind()
        {
        }
    }
}
