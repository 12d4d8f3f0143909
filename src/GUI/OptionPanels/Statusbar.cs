#region Using Directives
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.OptionPanels.StatusbarTabs;
using DockStyle = System.Windows.Forms.DockStyle;
#endregion

namespace ZensaLix.GUI.OptionPanels
{
    sealed internal class Statusbar : GUI.Controls.OptionsControl
    {
        private DockStyle statusbarDock = DockStyle.Bottom;
        private DockStyle fullscreenStatusbarDock = DockStyle.Bottom;

        private readonly StatusbarTab statusbarTab = new StatusbarTab();

        #region Constructor Code
        // Constructor
        internal Statusbar()
        {
            Dock = DockStyle.Fill;
            //Set the designer generated code up
            InitializeComponent();
            statusbarTab.Text = Language.Statusbar;
            tabControl1.Tabs.Add(statusbarTab);

            Name = "panel13";
            Reset();
        }
        #endregion

        #region Url Property
        // Need this so we know what url to load to get help
        internal override string Url { get => "Statusbar_Options"; }
        #endregion

        #region Reset() Code
        // Sets control back to defaults
        internal override void Reset()
        {
            statusbarTab.ShowStatusbar.Checked = true;
            statusbarTab.StatusInfo.Checked = true;
            statusbarTab.StatusServer.Checked = false;
            statusbarTab.StatusNick.Checked = true;
            statusbarTab.StatusLag.Checked = false;
            statusbarTab.StatusWinamp.Checked = false;
            statusbarTab.StatusProgress.Checked = false;
            statusbarTab.StatusBw.Checked = false;
            statusbarTab.SoundStatus.Checked = false;
            statusbarDock = DockStyle.Bottom;
            fullscreenStatusbarDock = DockStyle.Bottom;
            statusbarTab.AutoExpand.Checked = false;
        }
        #endregion

        #region LoadCurrent
        internal override void LoadCurrent()
        {
            statusbarTab.ShowStatusbar.Checked = GUI.Controls.Statusbar.ShowStatusbar;
            statusbarTab.StatusInfo.Checked = GUI.Controls.Statusbar.ShowInfo;
            statusbarTab.StatusServer.Checked = GUI.Controls.Statusbar.ShowServer;
            statusbarTab.StatusNick.Checked = GUI.Controls.Statusbar.ShowNick;
            statusbarTab.StatusLag.Checked = GUI.Controls.Statusbar.ShowLag;
            statusbarTab.StatusWinamp.Checked = GUI.Controls.Statusbar.ShowMediaplayer;
            statusbarTab.StatusProgress.Checked = GUI.Controls.Statusbar.ShowProgress;
            statusbarTab.StatusBw.Checked = GUI.Controls.Statusbar.ShowBw;
            statusbarTab.SoundStatus.Checked = GUI.Controls.Statusbar.ShowSound;
            statusbarDock = GUI.Controls.Statusbar.StatusbarDockStyle;
            fullscreenStatusbarDock = GUI.Controls.Statusbar.FullscreenStatusbarDockStyle;
            statusbarTab.AutoExpand.Checked = GUI.Controls.Statusbar.AutoExpand;
        }
        #endregion

        #region Save() Code
        // Saves current configuration
        internal override string Save()
        {
            StringBuilder strSave = new StringBuilder();
            strSave.Append("[Statusbar]");
            strSave.Append(Environment.NewLine);
            strSave.Append("Statusbar=");
            strSave.Append(statusbarTab.ShowStatusbar.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("StatusInfo=");
            strSave.Append(statusbarTab.StatusInfo.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("StatusServer=");
            strSave.Append(statusbarTab.StatusServer.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("StatusNick=");
            strSave.Append(statusbarTab.StatusNick.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("StatusLag=");
            strSave.Append(statusbarTab.StatusLag.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("StatusWinamp=");
            strSave.Append(statusbarTab.StatusWinamp.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("StatusBw=");
            strSave.Append(statusbarTab.StatusBw.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("HlSoundStatus=");
            strSave.Append(statusbarTab.SoundStatus.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("StatusProgress=");
            strSave.Append(statusbarTab.StatusProgress.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append("StatusbarDock=");
            strSave.Append(statusbarDock);
            strSave.Append(Environment.NewLine);
            strSave.Append("FullscreenStatusbar=");
            strSave.Append(fullscreenStatusbarDock);
            strSave.Append(Environment.NewLine);
            strSave.Append("StatusbarExpand=");
            strSave.Append(statusbarTab.AutoExpand.Checked);
            strSave.Append(Environment.NewLine);
            strSave.Append(Environment.NewLine);

            return strSave.ToString();
        }
        #endregion

        #region Designer Generated Code
        // ReSharper disable InconsistentNaming

        //Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        //Required component container for designer.
        private IContainer components;

        //Required method for Designer.
        /// <summary>
        /// This method is required - Do not edit the containents
        /// of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new ZensaLix.GUI.Controls.NewTabControl.NewTabControl();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Size = new System.Drawing.Size(300, 173);
            this.tabControl1.TabIndex = 0;
            // 
            // Statusbar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Statusbar";
            this.Size = new System.Drawing.Size(300, 173);
            this.ResumeLayout(false);

        }

        private ZensaLix.GUI.Controls.NewTabControl.NewTabControl tabControl1;
        #endregion

        // ReSharper restore InconsistentNaming
        #endregion
    }
}
