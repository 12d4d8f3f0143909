/*
 * Builds the Winamp settings page as three label-and-control rows: two path text boxes and a count
 * box limited to 0 to 2147483647. The constructor sets the label texts once InitializeComponent
 * has created the labels, and the three read-only properties expose the input controls, not the
 * labels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MediaPlayerTabs
{
    /// <summary>
    /// Page of the Winamp paths and the playlist search limit.
    /// </summary>
    internal class WinampTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix winampPath;
        private Label winampPathLabel;
        private TextBoxFix winampM3uPath;
        private Label winampM3uPathLabel;
        private CustomNumeric winampPlMax;
        private Label winampPlMaxLabel;

        internal WinampTab()
        {
            AutoScroll = true;
            InitializeComponent();

            winampPathLabel.Text = string.Format("{0}:", Language.PathToWinamp);
            winampM3uPathLabel.Text = string.Format("{0}:", Language.PathToPlaylist);
            winampPlMaxLabel.Text = string.Format("{0}:", Language.MaxPlaylistSearchOutput);
        }

        internal TextBoxFix WinampPath => winampPath;
        internal TextBoxFix WinampM3uPath => winampM3uPath;
        internal CustomNumeric WinampPlMax => winampPlMax;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Labels go in column 0 anchored left and inputs in column 1, with TabIndex 0 to 5 in row
        /// order, so tabbing moves down the page.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            winampPath = new TextBoxFix();
            winampPathLabel = new Label();
            winampM3uPath = new TextBoxFix();
            winampM3uPathLabel = new Label();
            winampPlMax = new CustomNumeric();
            winampPlMaxLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(winampPathLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(winampPath, 1, 0);
            tableLayoutPanel1.Controls.Add(winampM3uPathLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(winampM3uPath, 1, 1);
            tableLayoutPanel1.Controls.Add(winampPlMaxLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(winampPlMax, 1, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            winampPathLabel.Anchor = AnchorStyles.Left;
            winampPathLabel.AutoSize = true;
            winampPathLabel.Name = "winampPathLabel";
            winampPathLabel.TabIndex = 0;

            winampPath.Size = new Size(260, 20);
            winampPath.Name = "winampPath";
            winampPath.TabIndex = 1;

            winampM3uPathLabel.Anchor = AnchorStyles.Left;
            winampM3uPathLabel.AutoSize = true;
            winampM3uPathLabel.Name = "winampM3uPathLabel";
            winampM3uPathLabel.TabIndex = 2;

            winampM3uPath.Size = new Size(260, 20);
            winampM3uPath.Name = "winampM3uPath";
            winampM3uPath.TabIndex = 3;

            winampPlMaxLabel.Anchor = AnchorStyles.Left;
            winampPlMaxLabel.AutoSize = true;
            winampPlMaxLabel.Name = "winampPlMaxLabel";
            winampPlMaxLabel.TabIndex = 4;

            winampPlMax.Maximum = 2147483647;
            winampPlMax.Minimum = 0;
            winampPlMax.Size = new Size(90, 20);
            winampPlMax.Name = "winampPlMax";
            winampPlMax.TabIndex = 5;

            Controls.Add(tableLayoutPanel1);
            Name = "WinampTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
