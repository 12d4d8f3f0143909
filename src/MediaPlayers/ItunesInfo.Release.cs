using System;
using System.Runtime.InteropServices;

namespace ZensaLix.MediaPlayers {
    using Options = ZensaLix.Options.Options;

    internal sealed partial class ItunesInfo {
        /// <summary>
        /// Releases the iTunes COM object and drops the now playing players; collecting and
        /// waiting for finalizers lets the remaining references to iTunes go.
        /// </summary>
        private void ReleaseComComponent() {
            Marshal.ReleaseComObject(player);
            Options.MainForm.NowPlaying.ResetPlayer();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
