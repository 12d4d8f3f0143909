// Stand-in for ActiveWinamp, the interop library of Winamp's ActiveWinamp COM plugin
// (gen_activewa.dll). Winamp does not exist here, so creating the application object fails as it
// does on a machine without Winamp: no player is running. Only the members the program calls
// (MediaPlayers/WinampInfo.cs).

using System.Runtime.InteropServices;

namespace ActiveWinamp
{
    internal interface MediaItem
    {
        string Filename { get; }

        string Title { get; }

        string Artist { get; }

        string Album { get; }

        string Comment { get; }

        string Genre { get; }

        int Track { get; }

        int Year { get; }

        /// <summary>
        /// In seconds.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// The title as Winamp shows it in its playlist.
        /// </summary>
        string WATitle { get; }
    }

    internal interface Playlist
    {
        int Count { get; }

        int Position { get; set; }

        MediaItem this[int index] { get; }
    }

    internal class Application
    {
        /// <summary>
        /// Fails like COM does when the ActiveWinamp class is not registered.
        /// </summary>
        internal Application()
        {
            throw new COMException("Winamp is not installed.", unchecked((int)0x80040154));
        }

        internal Playlist Playlist { get; }

        internal void Play()
        {
        }
    }
}
