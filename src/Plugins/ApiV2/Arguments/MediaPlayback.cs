namespace ZensaLix.Plugins.ApiV2.Arguments.MediaPlayback
{
    /// <summary>
    /// Arguments of the MediaPlayerPlaybackStarted event.
    /// </summary>
    public class MediaPlayerPlaybackStartedArgs
    {
        public MediaPlayerPlaybackStartedArgs(string song)
        {
            this.Song = song;
        }

        public string Song { get; }
    }

    /// <summary>
    /// Arguments of the SoundPlayBackEnd event.
    /// </summary>
    public class SoundPlayBackEndArgs
    {
        public SoundPlayBackEndArgs(string filename)
        {
            this.Filename = filename;
        }

        public string Filename { get; }
    }

    /// <summary>
    /// Arguments of the SoundPlayBackMidiEnd event.
    /// </summary>
    public class SoundPlayBackMidiEndArgs
    {
        public SoundPlayBackMidiEndArgs(string filename)
        {
            this.Filename = filename;
        }

        public string Filename { get; }
    }

    /// <summary>
    /// Arguments of the SoundPlayBackMp3End event.
    /// </summary>
    public class SoundPlayBackMp3EndArgs
    {
        public SoundPlayBackMp3EndArgs(string filename)
        {
            this.Filename = filename;
        }

        public string Filename { get; }
    }

    /// <summary>
    /// Arguments of the SoundPlayBackWaveEnd event.
    /// </summary>
    public class SoundPlayBackWaveEndArgs
    {
        public SoundPlayBackWaveEndArgs(string filename)
        {
            this.Filename = filename;
        }

        public string Filename { get; }
    }
}
