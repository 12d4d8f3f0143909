/*
 * Builds a page of eight checkboxes, four for server messages and four for channel messages, plus
 * a text box for the timestamp format. Each checkbox label is made at run time from a section name
 * and an option name. The properties hand every control to other code, which loads and stores the
 * values. InitializeComponent must run before the constructor sets those texts.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MonitorPanelsTabs
{
    /// <summary>
    /// Page of what the server and channel message panels show.
    /// </summary>
    internal class MonitorPanelMessagesTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox serverTimestamp;
        private CustomCheckBox serverNetwork;
        private CustomCheckBox serverNickcolumn;
        private CustomCheckBox serverDayChanged;
        private CustomCheckBox channelTimestamp;
        private CustomCheckBox channelNetwork;
        private CustomCheckBox channelNickcolumn;
        private CustomCheckBox channelDayChanged;
        private TextBoxFix timeFormat;
        private Label timeFormatLabel;

        internal MonitorPanelMessagesTab()
        {
            AutoScroll = true;
            InitializeComponent();

            // Each label is the localized section name, then " - ", then the localized option
            // text, which gives one label for each section and option pair.
            serverTimestamp.Text = Language.ServerMessages + " - " + Language.ShowTimestamp;
            serverNetwork.Text = Language.ServerMessages + " - " + Language.ShowNetwork;
            serverNickcolumn.Text = Language.ServerMessages + " - " + Language.ShowNickcolumn;
            serverDayChanged.Text = Language.ServerMessages + " - " + Language.ShowDayChangedMessage;
            channelTimestamp.Text = Language.ChannelMessage + " - " + Language.ShowTimestamp;
            channelNetwork.Text = Language.ChannelMessage + " - " + Language.ShowNetwork;
            channelNickcolumn.Text = Language.ChannelMessage + " - " + Language.ShowNickcolumn;
            channelDayChanged.Text = Language.ChannelMessage + " - " + Language.ShowDayChangedMessage;
            timeFormatLabel.Text = string.Format("{0}:", Language.TimestampFormat);
        }

        internal CustomCheckBox ServerTimestamp => serverTimestamp;
        internal CustomCheckBox ServerNetwork => serverNetwork;
        internal CustomCheckBox ServerNickcolumn => serverNickcolumn;
        internal CustomCheckBox ServerDayChanged => serverDayChanged;
        internal CustomCheckBox ChannelTimestamp => channelTimestamp;
        internal CustomCheckBox ChannelNetwork => channelNetwork;
        internal CustomCheckBox ChannelNickcolumn => channelNickcolumn;
        internal CustomCheckBox ChannelDayChanged => channelDayChanged;
        internal TextBoxFix TimeFormat => timeFormat;

        /// <summary>
        /// The components container is disposed only when disposing is true; the base call then
        /// disposes the control itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows 0 to 7 each hold one checkbox across both columns, with the server options first.
        /// Row 8 puts the format label beside its text box, and TabIndex 0 to 9 follows that order.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            serverTimestamp = new CustomCheckBox();
            serverNetwork = new CustomCheckBox();
            serverNickcolumn = new CustomCheckBox();
            serverDayChanged = new CustomCheckBox();
            channelTimestamp = new CustomCheckBox();
            channelNetwork = new CustomCheckBox();
            channelNickcolumn = new CustomCheckBox();
            channelDayChanged = new CustomCheckBox();
            timeFormat = new TextBoxFix();
            timeFormatLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(serverTimestamp, 0, 0);
            tableLayoutPanel1.SetColumnSpan(serverTimestamp, 2);
            tableLayoutPanel1.Controls.Add(serverNetwork, 0, 1);
            tableLayoutPanel1.SetColumnSpan(serverNetwork, 2);
            tableLayoutPanel1.Controls.Add(serverNickcolumn, 0, 2);
            tableLayoutPanel1.SetColumnSpan(serverNickcolumn, 2);
            tableLayoutPanel1.Controls.Add(serverDayChanged, 0, 3);
            tableLayoutPanel1.SetColumnSpan(serverDayChanged, 2);
            tableLayoutPanel1.Controls.Add(channelTimestamp, 0, 4);
            tableLayoutPanel1.SetColumnSpan(channelTimestamp, 2);
            tableLayoutPanel1.Controls.Add(channelNetwork, 0, 5);
            tableLayoutPanel1.SetColumnSpan(channelNetwork, 2);
            tableLayoutPanel1.Controls.Add(channelNickcolumn, 0, 6);
            tableLayoutPanel1.SetColumnSpan(channelNickcolumn, 2);
            tableLayoutPanel1.Controls.Add(channelDayChanged, 0, 7);
            tableLayoutPanel1.SetColumnSpan(channelDayChanged, 2);
            tableLayoutPanel1.Controls.Add(timeFormatLabel, 0, 8);
            tableLayoutPanel1.Controls.Add(timeFormat, 1, 8);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 9;
            tableLayoutPanel1.TabIndex = 0;

            serverTimestamp.AutoSize = true;
            serverTimestamp.Name = "serverTimestamp";
            serverTimestamp.TabIndex = 0;
            serverTimestamp.UseVisualStyleBackColor = true;

            serverNetwork.AutoSize = true;
            serverNetwork.Name = "serverNetwork";
            serverNetwork.TabIndex = 1;
            serverNetwork.UseVisualStyleBackColor = true;

            serverNickcolumn.AutoSize = true;
            serverNickcolumn.Name = "serverNickcolumn";
            serverNickcolumn.TabIndex = 2;
            serverNickcolumn.UseVisualStyleBackColor = true;

            serverDayChanged.AutoSize = true;
            serverDayChanged.Name = "serverDayChanged";
            serverDayChanged.TabIndex = 3;
            serverDayChanged.UseVisualStyleBackColor = true;

            channelTimestamp.AutoSize = true;
            channelTimestamp.Name = "channelTimestamp";
            channelTimestamp.TabIndex = 4;
            channelTimestamp.UseVisualStyleBackColor = true;

            channelNetwork.AutoSize = true;
            channelNetwork.Name = "channelNetwork";
            channelNetwork.TabIndex = 5;
            channelNetwork.UseVisualStyleBackColor = true;

            channelNickcolumn.AutoSize = true;
            channelNickcolumn.Name = "channelNickcolumn";
            channelNickcolumn.TabIndex = 6;
            channelNickcolumn.UseVisualStyleBackColor = true;

            channelDayChanged.AutoSize = true;
            channelDayChanged.Name = "channelDayChanged";
            channelDayChanged.TabIndex = 7;
            channelDayChanged.UseVisualStyleBackColor = true;

            timeFormatLabel.Anchor = AnchorStyles.Left;
            timeFormatLabel.AutoSize = true;
            timeFormatLabel.Name = "timeFormatLabel";
            timeFormatLabel.TabIndex = 8;

            timeFormat.Size = new Size(260, 20);
            timeFormat.Name = "timeFormat";
            timeFormat.TabIndex = 9;

            Controls.Add(tableLayoutPanel1);
            Name = "MonitorPanelMessagesTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
