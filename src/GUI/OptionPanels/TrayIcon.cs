using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using ZensaLix.Options;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.TrayIconTabs;

namespace ZensaLix.GUI.OptionPanels {
    internal sealed class TrayIcon : OptionsControl {
        private IContainer components;
        private ZensaLix.GUI.Controls.NewTabControl.NewTabControl tabControl1;
        private readonly TrayIconTab trayIconTab = new TrayIconTab();

        internal TrayIcon() {
            Dock = DockStyle.Fill;
            InitializeComponent();

            trayIconTab.Text = Language.TrayIcon;

            tabControl1.Tabs.Add(trayIconTab);
            Name = "panel25";
        }

        internal override string Url {
            get { return "Tray_Icon_Options"; }
        }

        internal override void Reset() {
            trayIconTab.TrayClose.Checked      = false;
            trayIconTab.UseTray.Checked        = false;
            trayIconTab.MinimizeTray.Checked   = false;
            trayIconTab.HideTaskbar.Checked    = false;
            trayIconTab.TraySingleClick.Checked= false;
        }

        internal override void LoadCurrent() {
            trayIconTab.TrayClose.Checked       = TrayIconOptions.SendToTrayOnExit;
            trayIconTab.UseTray.Checked         = TrayIconOptions.UseTrayIcon;
            trayIconTab.MinimizeTray.Checked    = TrayIconOptions.MinimizeToTray;
            trayIconTab.HideTaskbar.Checked     = !Options.Options.MainForm.ShowInTaskbar;
            trayIconTab.TraySingleClick.Checked = TrayIconOptions.UseSingleClickTray;
        }

        internal override string Save() {
            StringBuilder save = new StringBuilder();
            save.Append("[TrayIcon]");
            save.Append(Environment.NewLine);
            save.Append("UseTray=");
            save.Append(trayIconTab.UseTray.Checked);
            save.Append(Environment.NewLine);
            save.Append("MinimizeTray=");
            save.Append(trayIconTab.MinimizeTray.Checked);
            save.Append(Environment.NewLine);
            save.Append("HideTaskbar=");
            save.Append(trayIconTab.HideTaskbar.Checked);
            save.Append(Environment.NewLine);
            save.Append("TrayClose=");
            save.Append(trayIconTab.TrayClose.Checked);
            save.Append(Environment.NewLine);
            save.Append("TraySingleClick=");
            save.Append(trayIconTab.TraySingleClick.Checked);
            save.Append(Environment.NewLine);
            save.Append(Environment.NewLine);
            return save.ToString();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            tabControl1 = new ZensaLix.GUI.Controls.NewTabControl.NewTabControl();
            SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new System.Drawing.Size(314, 166);
            tabControl1.TabIndex = 0;
            // 
            // TrayIcon
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new Padding(0);
            Name = "TrayIcon";
            Size = new System.Drawing.Size(314, 166);
            ResumeLayout(false);
        }
    }
}
