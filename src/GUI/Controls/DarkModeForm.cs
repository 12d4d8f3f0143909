/*
 * A form base that asks ThemeColors to apply immersive dark mode to its window once a handle
 * exists. SetDarkModeColors sets the form's own colors, then walks all nested controls depth-first
 * and passes each to ThemeColors.SetControlColor.
 */
using System;
using System.Windows.Forms;
using ZensaLix.Options;

namespace ZensaLix.GUI.Controls {
    public class DarkModeForm : Form {

        public DarkModeForm() {
            // The handler runs on every handle creation, including recreation, so the window style
            // is reapplied each time.
            HandleCreated += OnHandleCreated;
        }
        private void OnHandleCreated(object sender, EventArgs e) {
            ThemeColors.UseImmersiveDarkMode(Handle, ThemeColors.DarkModeEnabled);
        }

        public void SetDarkModeColors() {
            BackColor = ThemeColors.Control;
            ForeColor = ThemeColors.ControlText;
            for (int i = 0; i < Controls.Count; i++) {
                RecursiveScanControls(Controls[i]);
            }
        }

        /// <summary>
        /// Each parent is colored before its children, to any nesting depth.
        /// </summary>
        private void RecursiveScanControls(Control control) {
            ThemeColors.SetControlColor(control);
            for (int i = 0; i < control.Controls.Count; i++) {
                    RecursiveScanControls(control.Controls[i]);
            }
        }
    }
}
