// Stand-in for WMPLib, the interop library of Windows Media Player's COM control. Windows Media
// Player does not exist here, so creating the player fails as it does on a machine without it,
// and the program then plays sounds without it. Only the members the program calls
// (Utils/WMPlayer*.cs).

using System.Runtime.InteropServices;

namespace WMPLib
{
    internal enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3
    }

    internal interface IWMPControls
    {
        /// <summary>
        /// In seconds.
        /// </summary>
        double currentPosition { get; set; }

        void play();

        void pause();

        void stop();
    }

    internal interface IWMPSettings
    {
        bool mute { get; set; }

        int volume { get; set; }
    }

    internal interface IWMPMedia
    {
        /// <summary>
        /// In seconds.
        /// </summary>
        double duration { get; }
    }

    internal class WindowsMediaPlayer
    {
        /// <summary>
        /// Fails like COM does when the Windows Media Player class is not registered.
        /// </summary>
        internal WindowsMediaPlayer()
        {
            throw new COMException("Windows Media Player is not installed.", unchecked((int)0x80040154));
        }

        internal string URL { get; set; }

        internal WMPPlayState playState { get; }

        internal IWMPControls controls { get; }

        internal IWMPSettings settings { get; }

        internal IWMPMedia currentMedia { get; }
    }
}
