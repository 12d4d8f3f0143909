/*
 * Pairs a sound file path, empty by default, with an integer play setting.
 */
namespace ZensaLix.IRC.Client
{
    internal sealed class SoundItem
    {
        private string file = string.Empty;
        private int play;

        internal int Play { get => play; set => play = value; }
        internal string File { get => file; set => file = value; }
    }
}
