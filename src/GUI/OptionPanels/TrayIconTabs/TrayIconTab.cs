/*
 * Sets up the tray options tab as one column of five check boxes captioned from Language strings.
 * The always-in-tray box controls the hide-from-taskbar box, and that link is set up in the
 * constructor.
 */
namespace ZensaLix.GUI.OptionPanels.TrayIconTabs {
    using GUI.Controls.NewTabControl;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    internal class TrayIconTab : Tab {
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Controls.CustomCheckBox useTray;
        private Controls.CustomCheckBox trayClose;
        private Controls.CustomCheckBox traySingleClick;
        private Controls.CustomCheckBox minimizeTray;
        private Controls.CustomCheckBox hideTaskbar;

        internal TrayIconTab() {
            this.AutoScroll = true;
            this.InitializeComponent();
            this.trayClose.Text = Language.SendToTrayWhenPressingXCloseButton;
            this.minimizeTray.Text = Language.SendToTrayOnMinimize;
            this.useTray.Text = Language.AlwaysShowInTray;
            this.hideTaskbar.Text = Language.HideWindowInTaskbar;
            this.traySingleClick.Text = Language.Usesingleclicktorestore;

            // The handler is attached first and then called once by hand, so the starting state is
            // right before any click. Because useTray starts unchecked, hideTaskbar begins
            // disabled.
            this.useTray.CheckedChanged += this.UseTrayCheckedChanged;
            this.UseTrayCheckedChanged(this.useTray, EventArgs.Empty);
        }

        internal Controls.CustomCheckBox TrayClose => this.trayClose;
        internal Controls.CustomCheckBox MinimizeTray => this.minimizeTray;
        internal Controls.CustomCheckBox UseTray => this.useTray;
        internal Controls.CustomCheckBox HideTaskbar => this.hideTaskbar;
        internal Controls.CustomCheckBox TraySingleClick => this.traySingleClick;

        /// <summary>
        /// Keeps hideTaskbar enabled only while useTray is checked. Example: with useTray checked
        /// and hideTaskbar checked, unchecking useTray disables and clears hideTaskbar. Checking
        /// useTray again enables it but leaves it unchecked. This runs whenever Checked changes,
        /// including when other code sets it.
        /// </summary>
        private void UseTrayCheckedChanged(object sender, EventArgs e) {
            this.hideTaskbar.Enabled = this.useTray.Checked;
            if (!this.hideTaskbar.Enabled && this.hideTaskbar.Checked) {
                this.hideTaskbar.Checked = false;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The rows run, in order, use tray, hide taskbar, single click, minimize and close, and
        /// TabIndex 0 to 4 matches that order.
        /// </summary>
        private void InitializeComponent() {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.useTray = new Controls.CustomCheckBox();
            this.trayClose = new Controls.CustomCheckBox();
            this.traySingleClick = new Controls.CustomCheckBox();
            this.minimizeTray = new Controls.CustomCheckBox();
            this.hideTaskbar = new Controls.CustomCheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            this.tableLayoutPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.useTray, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.trayClose, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.traySingleClick, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.minimizeTray, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.hideTaskbar, 0, 1);
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(393, 102);
            this.tableLayoutPanel1.TabIndex = 0;

            this.useTray.AutoSize = true;
            this.useTray.Location = new Point(3, 3);
            this.useTray.Name = "useTray";
            this.useTray.Size = new Size(15, 14);
            this.useTray.TabIndex = 0;

            this.trayClose.AutoSize = true;
            this.trayClose.Location = new Point(3, 83);
            this.trayClose.Name = "trayClose";
            this.trayClose.Size = new Size(15, 14);
            this.trayClose.TabIndex = 4;
            this.trayClose.UseVisualStyleBackColor = true;

            this.traySingleClick.AutoSize = true;
            this.traySingleClick.Location = new Point(3, 43);
            this.traySingleClick.Name = "traySingleClick";
            this.traySingleClick.Size = new Size(15, 14);
            this.traySingleClick.TabIndex = 2;
            this.traySingleClick.UseVisualStyleBackColor = true;

            this.minimizeTray.AutoSize = true;
            this.minimizeTray.Location = new Point(3, 63);
            this.minimizeTray.Name = "minimizeTray";
            this.minimizeTray.Size = new Size(15, 14);
            this.minimizeTray.TabIndex = 3;

            this.hideTaskbar.AutoSize = true;
            this.hideTaskbar.Location = new Point(3, 23);
            this.hideTaskbar.Name = "hideTaskbar";
            this.hideTaskbar.Size = new Size(15, 14);
            this.hideTaskbar.TabIndex = 1;
            this.hideTaskbar.UseVisualStyleBackColor = true;

            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "TrayIconTab";
            this.Size = new Size(399, 111);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
