using System.Windows.Forms;

namespace ZensaLix.GUI.Controls {
    internal class CustomToolStripProgressBar : ToolStripControlHost {
        private readonly CustomProgressBar progressBar;

        /// <summary>
        /// Hosts a CustomProgressBar in a tool strip with a fixed minimum size. It forwards the
        /// range, value, stepping and paint mode; Minimum, Maximum and UserPaint are write-only.
        /// </summary>
        internal CustomToolStripProgressBar() : base(new CustomProgressBar()) {
            progressBar = Control as CustomProgressBar;
            Visible = true;
            Enabled = true;
            progressBar.AutoSize = false;
            progressBar.MinimumSize = progressBar.Size;
        }

        internal bool UserPaint {
            set {
                progressBar.UserPaint = value;
                // Invalidating makes a paint-mode switch show at once rather than at the next
                // repaint.
                Invalidate();
            }
        }

        internal int Minimum {
            set { progressBar.Minimum = value; }
        }

        internal int Maximum {
            set { progressBar.Maximum = value; }
        }

        internal int Value {
            get => progressBar.Value;
            set => progressBar.Value = value;
        }

        /// <summary>
        /// Advances the bar by its Step amount.
        /// </summary>
        internal void PerformStemp() {
            progressBar.PerformStep();
        }
    }
}
