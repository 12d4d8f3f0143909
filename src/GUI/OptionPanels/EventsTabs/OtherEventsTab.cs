/*
 * Builds an options page of eleven label-and-combo rows, one per event, laid out in a two-column
 * table. The constructor first runs InitializeComponent to create and place the controls, then
 * sets each label's text and the combo's choices from Language, so the item order and index
 * meaning are fixed there. The combos are handed out through read-only properties, and the owning
 * panel reads and sets their selections; nothing in this class selects an item.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.EventsTabs
{
    /// <summary>
    /// Page of the events options: one combo per event picks the window its messages go to.
    /// Index 0 is the active window and 1 the server window; Away also has 2, hide. Motd and
    /// PingPong are shown in the server window at 0 and hidden at 1.
    /// </summary>
    internal class OtherEventsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox eventAway;
        private Label eventAwayLabel;
        private CustomComboBox eventInvites;
        private Label eventInvitesLabel;
        private CustomComboBox eventWhois;
        private Label eventWhoisLabel;
        private CustomComboBox eventErrors;
        private Label eventErrorsLabel;
        private CustomComboBox eventQuery;
        private Label eventQueryLabel;
        private CustomComboBox eventWallops;
        private Label eventWallopsLabel;
        private CustomComboBox eventMotd;
        private Label eventMotdLabel;
        private CustomComboBox eventServerNotices;
        private Label eventServerNoticesLabel;
        private CustomComboBox eventServerCtcp;
        private Label eventServerCtcpLabel;
        private CustomComboBox eventPingPong;
        private Label eventPingPongLabel;
        private CustomComboBox eventUsermodes;
        private Label eventUsermodesLabel;

        internal OtherEventsTab()
        {
            // The table sizes itself to its rows, so when the eleven rows outgrow the 420x300 page
            // the page scrolls instead of clipping them.
            AutoScroll = true;
            // Must come before the lines below: it creates the labels and combos they fill, and
            // until then those fields are null.
            InitializeComponent();

            // The texts come from Language at run time, not from InitializeComponent; the format
            // only appends a colon, so a text X shows as "X:".
            eventAwayLabel.Text = string.Format("{0}:", Language.Away);
            // The position of each Add is the index the owner stores, so reordering or inserting
            // items changes the meaning of saved values.
            eventAway.Items.Add(Language.ActiveWindow);
            eventAway.Items.Add(Language.StatusWindow);
            eventAway.Items.Add(Language.Hide);
            eventInvitesLabel.Text = string.Format("{0}:", Language.Invites);
            eventInvites.Items.Add(Language.ActiveWindow);
            eventInvites.Items.Add(Language.StatusWindow);
            eventWhoisLabel.Text = string.Format("{0}:", Language.Whois);
            eventWhois.Items.Add(Language.ActiveWindow);
            eventWhois.Items.Add(Language.StatusWindow);
            eventErrorsLabel.Text = string.Format("{0}:", Language.Errors);
            eventErrors.Items.Add(Language.ActiveWindow);
            eventErrors.Items.Add(Language.StatusWindow);
            eventQueryLabel.Text = string.Format("{0}:", Language.Query);
            eventQuery.Items.Add(Language.ActiveWindow);
            eventQuery.Items.Add(Language.StatusWindow);
            eventWallopsLabel.Text = string.Format("{0}:", Language.Wallops);
            eventWallops.Items.Add(Language.ActiveWindow);
            eventWallops.Items.Add(Language.StatusWindow);
            // This row and PingPong start with the server window, so the same index means
            // different windows on different rows and callers must map them per row.
            eventMotdLabel.Text = string.Format("{0}:", Language.Motd);
            eventMotd.Items.Add(Language.StatusWindow);
            eventMotd.Items.Add(Language.Hide);
            eventServerNoticesLabel.Text = string.Format("{0}:", Language.ServerNotices);
            eventServerNotices.Items.Add(Language.ActiveWindow);
            eventServerNotices.Items.Add(Language.StatusWindow);
            eventServerCtcpLabel.Text = string.Format("{0}:", Language.Ctcps);
            eventServerCtcp.Items.Add(Language.ActiveWindow);
            eventServerCtcp.Items.Add(Language.StatusWindow);
            eventPingPongLabel.Text = string.Format("{0}:", Language.PingPong);
            eventPingPong.Items.Add(Language.StatusWindow);
            eventPingPong.Items.Add(Language.Hide);
            eventUsermodesLabel.Text = string.Format("{0}:", Language.UserMode);
            eventUsermodes.Items.Add(Language.ActiveWindow);
            eventUsermodes.Items.Add(Language.StatusWindow);
        }

        /// <summary>
        /// Each property returns the live combo, so changes the owner makes show on the page at
        /// once.
        /// </summary>
        internal CustomComboBox EventAway => eventAway;
        internal CustomComboBox EventInvites => eventInvites;
        internal CustomComboBox EventWhois => eventWhois;
        internal CustomComboBox EventErrors => eventErrors;
        internal CustomComboBox EventQuery => eventQuery;
        internal CustomComboBox EventWallops => eventWallops;
        internal CustomComboBox EventMotd => eventMotd;
        internal CustomComboBox EventServerNotices => eventServerNotices;
        internal CustomComboBox EventServerCtcp => eventServerCtcp;
        internal CustomComboBox EventPingPong => eventPingPong;
        internal CustomComboBox EventUsermodes => eventUsermodes;

        /// <summary>
        /// components is disposed only on an explicit Dispose (disposing true) and only if it was
        /// set; the base call always runs.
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
        /// Creates every control, then places each pair in one table row, label in column 0 and
        /// combo in column 1. Layout is suspended while they are added and performed once at the
        /// end. Tab order runs label then combo down the rows, 0 to 21. The DropDownList style lets
        /// the user pick only a listed item, never type one.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            eventAway = new CustomComboBox();
            eventAwayLabel = new Label();
            eventInvites = new CustomComboBox();
            eventInvitesLabel = new Label();
            eventWhois = new CustomComboBox();
            eventWhoisLabel = new Label();
            eventErrors = new CustomComboBox();
            eventErrorsLabel = new Label();
            eventQuery = new CustomComboBox();
            eventQueryLabel = new Label();
            eventWallops = new CustomComboBox();
            eventWallopsLabel = new Label();
            eventMotd = new CustomComboBox();
            eventMotdLabel = new Label();
            eventServerNotices = new CustomComboBox();
            eventServerNoticesLabel = new Label();
            eventServerCtcp = new CustomComboBox();
            eventServerCtcpLabel = new Label();
            eventPingPong = new CustomComboBox();
            eventPingPongLabel = new Label();
            eventUsermodes = new CustomComboBox();
            eventUsermodesLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(eventAwayLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(eventAway, 1, 0);
            tableLayoutPanel1.Controls.Add(eventInvitesLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(eventInvites, 1, 1);
            tableLayoutPanel1.Controls.Add(eventWhoisLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(eventWhois, 1, 2);
            tableLayoutPanel1.Controls.Add(eventErrorsLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(eventErrors, 1, 3);
            tableLayoutPanel1.Controls.Add(eventQueryLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(eventQuery, 1, 4);
            tableLayoutPanel1.Controls.Add(eventWallopsLabel, 0, 5);
            tableLayoutPanel1.Controls.Add(eventWallops, 1, 5);
            tableLayoutPanel1.Controls.Add(eventMotdLabel, 0, 6);
            tableLayoutPanel1.Controls.Add(eventMotd, 1, 6);
            tableLayoutPanel1.Controls.Add(eventServerNoticesLabel, 0, 7);
            tableLayoutPanel1.Controls.Add(eventServerNotices, 1, 7);
            tableLayoutPanel1.Controls.Add(eventServerCtcpLabel, 0, 8);
            tableLayoutPanel1.Controls.Add(eventServerCtcp, 1, 8);
            tableLayoutPanel1.Controls.Add(eventPingPongLabel, 0, 9);
            tableLayoutPanel1.Controls.Add(eventPingPong, 1, 9);
            tableLayoutPanel1.Controls.Add(eventUsermodesLabel, 0, 10);
            tableLayoutPanel1.Controls.Add(eventUsermodes, 1, 10);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 11;
            tableLayoutPanel1.TabIndex = 0;

            eventAwayLabel.Anchor = AnchorStyles.Left;
            eventAwayLabel.AutoSize = true;
            eventAwayLabel.Name = "eventAwayLabel";
            eventAwayLabel.TabIndex = 0;

            eventAway.DropDownStyle = ComboBoxStyle.DropDownList;
            eventAway.FormattingEnabled = true;
            eventAway.Size = new Size(220, 21);
            eventAway.Name = "eventAway";
            eventAway.TabIndex = 1;

            eventInvitesLabel.Anchor = AnchorStyles.Left;
            eventInvitesLabel.AutoSize = true;
            eventInvitesLabel.Name = "eventInvitesLabel";
            eventInvitesLabel.TabIndex = 2;

            eventInvites.DropDownStyle = ComboBoxStyle.DropDownList;
            eventInvites.FormattingEnabled = true;
            eventInvites.Size = new Size(220, 21);
            eventInvites.Name = "eventInvites";
            eventInvites.TabIndex = 3;

            eventWhoisLabel.Anchor = AnchorStyles.Left;
            eventWhoisLabel.AutoSize = true;
            eventWhoisLabel.Name = "eventWhoisLabel";
            eventWhoisLabel.TabIndex = 4;

            eventWhois.DropDownStyle = ComboBoxStyle.DropDownList;
            eventWhois.FormattingEnabled = true;
            eventWhois.Size = new Size(220, 21);
            eventWhois.Name = "eventWhois";
            eventWhois.TabIndex = 5;

            eventErrorsLabel.Anchor = AnchorStyles.Left;
            eventErrorsLabel.AutoSize = true;
            eventErrorsLabel.Name = "eventErrorsLabel";
            eventErrorsLabel.TabIndex = 6;

            eventErrors.DropDownStyle = ComboBoxStyle.DropDownList;
            eventErrors.FormattingEnabled = true;
            eventErrors.Size = new Size(220, 21);
            eventErrors.Name = "eventErrors";
            eventErrors.TabIndex = 7;

            eventQueryLabel.Anchor = AnchorStyles.Left;
            eventQueryLabel.AutoSize = true;
            eventQueryLabel.Name = "eventQueryLabel";
            eventQueryLabel.TabIndex = 8;

            eventQuery.DropDownStyle = ComboBoxStyle.DropDownList;
            eventQuery.FormattingEnabled = true;
            eventQuery.Size = new Size(220, 21);
            eventQuery.Name = "eventQuery";
            eventQuery.TabIndex = 9;

            eventWallopsLabel.Anchor = AnchorStyles.Left;
            eventWallopsLabel.AutoSize = true;
            eventWallopsLabel.Name = "eventWallopsLabel";
            eventWallopsLabel.TabIndex = 10;

            eventWallops.DropDownStyle = ComboBoxStyle.DropDownList;
            eventWallops.FormattingEnabled = true;
            eventWallops.Size = new Size(220, 21);
            eventWallops.Name = "eventWallops";
            eventWallops.TabIndex = 11;

            eventMotdLabel.Anchor = AnchorStyles.Left;
            eventMotdLabel.AutoSize = true;
            eventMotdLabel.Name = "eventMotdLabel";
            eventMotdLabel.TabIndex = 12;

            eventMotd.DropDownStyle = ComboBoxStyle.DropDownList;
            eventMotd.FormattingEnabled = true;
            eventMotd.Size = new Size(220, 21);
            eventMotd.Name = "eventMotd";
            eventMotd.TabIndex = 13;

            eventServerNoticesLabel.Anchor = AnchorStyles.Left;
            eventServerNoticesLabel.AutoSize = true;
            eventServerNoticesLabel.Name = "eventServerNoticesLabel";
            eventServerNoticesLabel.TabIndex = 14;

            eventServerNotices.DropDownStyle = ComboBoxStyle.DropDownList;
            eventServerNotices.FormattingEnabled = true;
            eventServerNotices.Size = new Size(220, 21);
            eventServerNotices.Name = "eventServerNotices";
            eventServerNotices.TabIndex = 15;

            eventServerCtcpLabel.Anchor = AnchorStyles.Left;
            eventServerCtcpLabel.AutoSize = true;
            eventServerCtcpLabel.Name = "eventServerCtcpLabel";
            eventServerCtcpLabel.TabIndex = 16;

            eventServerCtcp.DropDownStyle = ComboBoxStyle.DropDownList;
            eventServerCtcp.FormattingEnabled = true;
            eventServerCtcp.Size = new Size(220, 21);
            eventServerCtcp.Name = "eventServerCtcp";
            eventServerCtcp.TabIndex = 17;

            eventPingPongLabel.Anchor = AnchorStyles.Left;
            eventPingPongLabel.AutoSize = true;
            eventPingPongLabel.Name = "eventPingPongLabel";
            eventPingPongLabel.TabIndex = 18;

            eventPingPong.DropDownStyle = ComboBoxStyle.DropDownList;
            eventPingPong.FormattingEnabled = true;
            eventPingPong.Size = new Size(220, 21);
            eventPingPong.Name = "eventPingPong";
            eventPingPong.TabIndex = 19;

            eventUsermodesLabel.Anchor = AnchorStyles.Left;
            eventUsermodesLabel.AutoSize = true;
            eventUsermodesLabel.Name = "eventUsermodesLabel";
            eventUsermodesLabel.TabIndex = 20;

            eventUsermodes.DropDownStyle = ComboBoxStyle.DropDownList;
            eventUsermodes.FormattingEnabled = true;
            eventUsermodes.Size = new Size(220, 21);
            eventUsermodes.Name = "eventUsermodes";
            eventUsermodes.TabIndex = 21;

            Controls.Add(tableLayoutPanel1);
            Name = "OtherEventsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
