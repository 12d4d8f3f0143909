// Stand-in for SongsDB, the interop library of MediaMonkey's COM server for Windows. MediaMonkey
// does not exist here, so creating the application object fails as it does on a machine without
// MediaMonkey: no player is running. Only the members the program calls
// (MediaPlayers/MediaMonkeyInfo*.cs).

using System.Runtime.InteropServices;

namespace SongsDB
{
    internal delegate void ISDBApplicationEvents_OnShutdownEventHandler();

    internal delegate void ISDBApplicationEvents_OnPlayEventHandler();

    internal interface SDBArtist
    {
        string Name { get; }
    }

    internal interface SDBAlbum
    {
        string Name { get; }
    }

    internal interface SDBSongData
    {
        string Title { get; }

        SDBArtist Artist { get; }

        SDBAlbum Album { get; }

        string Comment { get; }

        string Genre { get; }

        string Path { get; }

        int Rating { get; }

        int FileLength { get; }

        int SongLength { get; }

        string SongLengthString { get; }

        int SampleRate { get; }

        int Bitrate { get; }

        int TrackOrder { get; }

        int Year { get; }

        int PlayCounter { get; }
    }

    internal interface SDBSongList
    {
        int Count { get; }

        SDBSongData this[int index] { get; }
    }

    internal interface SDBPlayer
    {
        /// <summary>
        /// From 0 to 1.
        /// </summary>
        double Volume { get; set; }

        int CurrentSongIndex { get; set; }

        SDBSongList CurrentPlaylist { get; }

        SDBSongData CurrentSong { get; }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        int PlaybackTime { get; }

        void Play();

        void Stop();

        void Pause();

        void Next();

        void Previous();
    }

    internal class SDBApplicationClass
    {
        /// <summary>
        /// Fails like COM does when the MediaMonkey class is not registered.
        /// </summary>
        internal SDBApplicationClass()
        {
            throw new COMException("MediaMonkey is not installed.", unchecked((int)0x80040154));
        }

        internal event ISDBApplicationEvents_OnShutdownEventHandler OnShutdown;

        internal event ISDBApplicationEvents_OnPlayEventHandler OnPlay;

        internal SDBPlayer Player { get; }

        internal SDBSongList CurrentSongList { get; }
    }
}
