/*
 * Builds a scrolling page of fourteen check boxes for the monitor panel options: which kinds of
 * lines are monitored, which are saved and restored, and how the panels behave. The constructor
 * creates and lays out the boxes, then sets their localized text. The page keeps no state and
 * wires no handlers. Loading and saving the checked states is left to outside code, which reaches
 * each box through the read-only properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MonitorPanelsTabs
{
    /// <summary>
    /// Main page of the monitor panel options: what is monitored and what is saved.
    /// </summary>
    internal class MonitorPanelsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox servers;
        private CustomCheckBox channels;
        private CustomCheckBox privates;
        private CustomCheckBox notice;
        private CustomCheckBox highlights;
        private CustomCheckBox urls;
        private CustomCheckBox savePriv;
        private CustomCheckBox saveNotice;
        private CustomCheckBox saveHighlights;
        private CustomCheckBox saveUrls;
        private CustomCheckBox excludeActive;
        private CustomCheckBox ignoreDuplicate;
        private CustomCheckBox preferVertical;
        private CustomCheckBox showScrollbars;

        internal MonitorPanelsTab()
        {
            // Lets the page scroll when the fourteen auto-sized rows are taller than the visible
            // area.
            AutoScroll = true;
            InitializeComponent();

            // The texts must be set after InitializeComponent, because the boxes are null until it
            // creates them.
            servers.Text = Language.MonitorServers;
            channels.Text = Language.MonitorChannels;
            privates.Text = Language.MonitorPrivate;
            notice.Text = Language.MonitorNotice;
            highlights.Text = Language.MonitorHighlights;
            urls.Text = Language.MonitorUrls;
            savePriv.Text = Language.SaveAndRestorePrivate;
            saveNotice.Text = Language.SaveAndRestoreNotice;
            saveHighlights.Text = Language.SaveAndRestoreHighlights;
            saveUrls.Text = Language.SaveAndRestoreUrls;
            excludeActive.Text = Language.ExcludeActiveWindow;
            ignoreDuplicate.Text = Language.IgnoreDuplicateLines;
            preferVertical.Text = Language.PrioritizeTopToBottomPanels;
            showScrollbars.Text = Language.ShowScrollbar;
        }

        /// <summary>
        /// Each property returns the box itself and not its state, so callers read and set Checked
        /// on the control directly.
        /// </summary>
        internal CustomCheckBox Servers => servers;
        internal CustomCheckBox Channels => channels;
        internal CustomCheckBox Privates => privates;
        internal CustomCheckBox Notice => notice;
        internal CustomCheckBox Highlights => highlights;
        internal CustomCheckBox Urls => urls;
        internal CustomCheckBox SavePriv => savePriv;
        internal CustomCheckBox SaveNotice => saveNotice;
        internal CustomCheckBox SaveHighlights => saveHighlights;
        internal CustomCheckBox SaveUrls => saveUrls;
        internal CustomCheckBox ExcludeActive => excludeActive;
        internal CustomCheckBox IgnoreDuplicate => ignoreDuplicate;
        internal CustomCheckBox PreferVertical => preferVertical;
        internal CustomCheckBox ShowScrollbars => showScrollbars;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gives each box its own row, 0 to 13, spanning both columns. Row order matches TabIndex 0
        /// to 13, so the Tab key moves straight down the page. Changing a box's row without
        /// changing its TabIndex breaks that order.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            servers = new CustomCheckBox();
            channels = new CustomCheckBox();
            privates = new CustomCheckBox();
            notice = new CustomCheckBox();
            highlights = new CustomCheckBox();
            urls = new CustomCheckBox();
            savePriv = new CustomCheckBox();
            saveNotice = new CustomCheckBox();
            saveHighlights = new CustomCheckBox();
            saveUrls = new CustomCheckBox();
            excludeActive = new CustomCheckBox();
            ignoreDuplicate = new CustomCheckBox();
            preferVertical = new CustomCheckBox();
            showScrollbars = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(servers, 0, 0);
            tableLayoutPanel1.SetColumnSpan(servers, 2);
            tableLayoutPanel1.Controls.Add(channels, 0, 1);
            tableLayoutPanel1.SetColumnSpan(channels, 2);
            tableLayoutPanel1.Controls.Add(privates, 0, 2);
            tableLayoutPanel1.SetColumnSpan(privates, 2);
            tableLayoutPanel1.Controls.Add(notice, 0, 3);
            tableLayoutPanel1.SetColumnSpan(notice, 2);
            tableLayoutPanel1.Controls.Add(highlights, 0, 4);
            tableLayoutPanel1.SetColumnSpan(highlights, 2);
            tableLayoutPanel1.Controls.Add(urls, 0, 5);
            tableLayoutPanel1.SetColumnSpan(urls, 2);
            tableLayoutPanel1.Controls.Add(savePriv, 0, 6);
            tableLayoutPanel1.SetColumnSpan(savePriv, 2);
            tableLayoutPanel1.Controls.Add(saveNotice, 0, 7);
            tableLayoutPanel1.SetColumnSpan(saveNotice, 2);
            tableLayoutPanel1.Controls.Add(saveHighlights, 0, 8);
            tableLayoutPanel1.SetColumnSpan(saveHighlights, 2);
            tableLayoutPanel1.Controls.Add(saveUrls, 0, 9);
            tableLayoutPanel1.SetColumnSpan(saveUrls, 2);
            tableLayoutPanel1.Controls.Add(excludeActive, 0, 10);
            tableLayoutPanel1.SetColumnSpan(excludeActive, 2);
            tableLayoutPanel1.Controls.Add(ignoreDuplicate, 0, 11);
            tableLayoutPanel1.SetColumnSpan(ignoreDuplicate, 2);
            tableLayoutPanel1.Controls.Add(preferVertical, 0, 12);
            tableLayoutPanel1.SetColumnSpan(preferVertical, 2);
            tableLayoutPanel1.Controls.Add(showScrollbars, 0, 13);
            tableLayoutPanel1.SetColumnSpan(showScrollbars, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 14;
            tableLayoutPanel1.TabIndex = 0;

            servers.AutoSize = true;
            servers.Name = "servers";
            servers.TabIndex = 0;
            servers.UseVisualStyleBackColor = true;

            channels.AutoSize = true;
            channels.Name = "channels";
            channels.TabIndex = 1;
            channels.UseVisualStyleBackColor = true;

            privates.AutoSize = true;
            privates.Name = "privates";
            privates.TabIndex = 2;
            privates.UseVisualStyleBackColor = true;

            notice.AutoSize = true;
            notice.Name = "notice";
            notice.TabIndex = 3;
            notice.UseVisualStyleBackColor = true;

            highlights.AutoSize = true;
            highlights.Name = "highlights";
            highlights.TabIndex = 4;
            highlights.UseVisualStyleBackColor = true;

            urls.AutoSize = true;
            urls.Name = "urls";
            urls.TabIndex = 5;
            urls.UseVisualStyleBackColor = true;

            savePriv.AutoSize = true;
            savePriv.Name = "savePriv";
            savePriv.TabIndex = 6;
            savePriv.UseVisualStyleBackColor = true;

            saveNotice.AutoSize = true;
            saveNotice.Name = "saveNotice";
            saveNotice.TabIndex = 7;
            saveNotice.UseVisualStyleBackColor = true;

            saveHighlights.AutoSize = true;
            saveHighlights.Name = "saveHighlights";
            saveHighlights.TabIndex = 8;
            saveHighlights.UseVisualStyleBackColor = true;

            saveUrls.AutoSize = true;
            saveUrls.Name = "saveUrls";
            saveUrls.TabIndex = 9;
            saveUrls.UseVisualStyleBackColor = true;

            excludeActive.AutoSize = true;
            excludeActive.Name = "excludeActive";
            excludeActive.TabIndex = 10;
            excludeActive.UseVisualStyleBackColor = true;

            ignoreDuplicate.AutoSize = true;
            ignoreDuplicate.Name = "ignoreDuplicate";
            ignoreDuplicate.TabIndex = 11;
            ignoreDuplicate.UseVisualStyleBackColor = true;

            preferVertical.AutoSize = true;
            preferVertical.Name = "preferVertical";
            preferVertical.TabIndex = 12;
            preferVertical.UseVisualStyleBackColor = true;

            showScrollbars.AutoSize = true;
            showScrollbars.Name = "showScrollbars";
            showScrollbars.TabIndex = 13;
            showScrollbars.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "MonitorPanelsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
