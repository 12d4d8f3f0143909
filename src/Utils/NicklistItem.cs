using System.Drawing;

namespace ZensaLix.Utils
{
    /// <summary>
    /// One line of text with the nick colour it is shown in: an mIRC colour number (-1 for none)
    /// or an RGB colour (Color.Empty for none). Used by /filter, sorted nick lists and saved
    /// buffers.
    /// </summary>
    internal sealed class NicklistItem
    {
        internal string Text { get; set; }

        internal int NickColor { get; set; }

        internal Color RgbNickColor { get; set; }
    }
}
