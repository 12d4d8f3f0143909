/*
 * Draws tool strips with the system renderer but skips the outer border of themed strips that are
 * not drop-downs. The constructor decides once whether theming applies, using the Windows major
 * version and Application.RenderWithVisualStyles read through reflection. Both render overrides
 * then use that stored flag.
 */
using System.Reflection;
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls {
    internal sealed class ToolStripRenderer : ToolStripSystemRenderer {
        internal bool IsThemed {
            get { return isThemed; }
        }

        private readonly bool isThemed;

        internal ToolStripRenderer() {
            NativeMethods.Osversioninfoex osvi;

            osvi = new NativeMethods.Osversioninfoex();
            // Tries the larger structure size first and retries with the smaller one when the call
            // returns zero.
            osvi.DwosVersionInfoSize = 156;
            if (NativeMethods.GetVersionEX(ref osvi) == 0) {
                //Error do again with 148.
                osvi.DwosVersionInfoSize = 148;
                NativeMethods.GetVersionEX(ref osvi);
            }

            // Below major version 6, isThemed stays false.
            if (osvi.DWMajorVersion < 6) {
                return;
            }
            // The property is looked up by reflection; if it is absent, isThemed stays false.
            var info = typeof (Application).GetProperty("RenderWithVisualStyles");
            if (info == null) {
                return;
            }

            isThemed = (bool) info.GetValue(null, null);
        }

        /// <summary>
        /// Exceptions from the base background painter are swallowed so that painting goes on.
        /// </summary>
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e) {
            try {
                base.OnRenderToolStripBackground(e);
            } catch { }
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) {
            if (isThemed && !(e.ToolStrip is ToolStripDropDown)) {
                return;
            }
            base.OnRenderToolStripBorder(e);
        }

    }
}
