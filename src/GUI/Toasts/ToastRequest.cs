using System.Collections.Generic;

namespace ZensaLix.GUI.Toasts
{
    /// <summary>
    /// What one toast shows: a title, body lines, a logo and a sound. Arguments come back to the
    /// program when the toast is clicked.
    /// </summary>
    internal sealed class ToastRequest
    {
        internal string ToastTitle { get; set; } = string.Empty;

        internal IList<string> ToastBodyList { get; set; } = new string[0];

        internal ToastAudio ToastAudio { get; set; } = ToastAudio.Default;

        /// <summary>
        /// Query-string style arguments, e.g. "server=1&amp;window=#chan".
        /// </summary>
        internal string Arguments { get; set; } = string.Empty;

        internal string ToastLogoFilePath { get; set; } = string.Empty;
    }
}
