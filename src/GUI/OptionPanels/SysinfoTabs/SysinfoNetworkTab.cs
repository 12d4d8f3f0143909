/*
 * Builds an options tab with a caption and a list box for choosing a network adapter. The first
 * entry is a localized "disable" choice, followed by one entry per interface description returned
 * by Sysinfo.GetNetworkInterfaces. Other code reads and sets the choice through the Bw property.
 */
using System.ComponentModel;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels.SysinfoTabs {
    internal class SysinfoNetworkTab : Controls.NewTabControl.Tab {

        #region Fields (4) 

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel2;
        private Label label73;
        private Controls.CustomListBox bw;

        #endregion Fields 

        #region Constructors (1) 

        internal SysinfoNetworkTab() {
            AutoScroll = true;
            InitializeComponent();
            label73.Text = string.Format("{0}:", Language.ChooseNetworkAdaptor);
            bw.Items.Clear();
            // Index 0 is the disable entry, so interface ni[i] ends up at list index i + 1; an
            // interface listed fourth appears at index 4.
            bw.Items.Add(Language.Disable);
            var ni = Utils.Sysinfo.GetNetworkInterfaces();
            for (var i = 0; i < ni.Length; i++) {
                bw.Items.Add(ni[i].Description);
            }
        }

        #endregion Constructors 

        #region Properties (1) 

        /// <summary>
        /// Exposes the list box itself, so callers map the selected index back to an interface
        /// using the one-slot offset above.
        /// </summary>
        internal Controls.CustomListBox Bw { get { return bw; } }

        #endregion Properties 

        #region Methods (2) 

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            tableLayoutPanel2 = new TableLayoutPanel();
            label73 = new Label();
            bw = new Controls.CustomListBox();
            tableLayoutPanel2.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel2.AutoSize = true;
            tableLayoutPanel2.ColumnCount = 1;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.Controls.Add(label73, 0, 0);
            tableLayoutPanel2.Controls.Add(bw, 0, 1);
            tableLayoutPanel2.Location = new Point(3, 3);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 3;
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.Size = new Size(334, 121);
            tableLayoutPanel2.TabIndex = 0;
            // 
            // label73
            // 
            label73.Anchor = AnchorStyles.Left;
            label73.AutoSize = true;
            label73.Location = new Point(3, 0);
            label73.Name = "label73";
            label73.Size = new Size(0, 13);
            label73.TabIndex = 0;
            // 
            // bw
            // 
            bw.Dock = DockStyle.Fill;
            bw.FormattingEnabled = true;
            bw.Location = new Point(6, 19);
            bw.Margin = new Padding(6);
            bw.Name = "bw";
            tableLayoutPanel2.SetRowSpan(bw, 2);
            bw.Size = new Size(322, 96);
            bw.TabIndex = 1;
            // 
            // SysinfoNetworkTab
            // 
            Controls.Add(tableLayoutPanel2);
            Name = "SysinfoNetworkTab";
            Size = new Size(341, 127);
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion Methods 
    }
}
