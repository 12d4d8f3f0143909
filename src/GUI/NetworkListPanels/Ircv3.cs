/*
 * Builds a settings page of four labelled drop-down lists, one per IRCv3 feature, each a label in
 * column 0 and a combo in column 1 of a two-column table. The owning code reads and sets their
 * indexes through the read-only properties. The constructor must fill labels and items only after
 * InitializeComponent has created the controls, and gives every combo the same three entries
 * starting at index 0.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.NetworkListPanels
{
    /// <summary>
    /// Page of one network's IRCv3 choices. In each combo index 0 follows the global option, 1
    /// turns the feature on and 2 turns it off.
    /// </summary>
    internal class Ircv3 : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox ecooMessage;
        private Label ecooMessageLabel;
        private CustomComboBox sts;
        private Label stsLabel;
        private CustomComboBox saslError;
        private Label saslErrorLabel;
        private CustomComboBox serverTime;
        private Label serverTimeLabel;

        internal Ircv3()
        {
            AutoScroll = true;
            // Must come first: the labels and combo boxes only exist once InitializeComponent has
            // created them, so touching them earlier would throw a NullReferenceException.
            InitializeComponent();

            ecooMessageLabel.Text = string.Format("{0}:", Language.UseEchoMessageWhenAvailable);
            // The order of these three Add calls fixes the index meaning in the class summary;
            // reordering them changes what a stored index selects.
            ecooMessage.Items.Add(Language.Default);
            ecooMessage.Items.Add(Language.On);
            ecooMessage.Items.Add(Language.Off);
            stsLabel.Text = string.Format("{0}:", Language.UseSTSWhenAvailable);
            sts.Items.Add(Language.Default);
            sts.Items.Add(Language.On);
            sts.Items.Add(Language.Off);
            saslErrorLabel.Text = string.Format("{0}:", Language.DisconnectOnSaslError);
            saslError.Items.Add(Language.Default);
            saslError.Items.Add(Language.On);
            saslError.Items.Add(Language.Off);
            serverTimeLabel.Text = string.Format("{0}:", Language.UseServerTime);
            serverTime.Items.Add(Language.Default);
            serverTime.Items.Add(Language.On);
            serverTime.Items.Add(Language.Off);

            // Set only after the items exist, since setting an index on an empty combo throws
            // ArgumentOutOfRangeException. Every feature therefore starts at following the global
            // option unless changed later through the properties.
            ecooMessage.SelectedIndex = 0;
            sts.SelectedIndex = 0;
            saslError.SelectedIndex = 0;
            serverTime.SelectedIndex = 0;
        }

        /// <summary>
        /// The combos themselves are exposed, not their values, so the owner reads and writes
        /// SelectedIndex directly.
        /// </summary>
        internal CustomComboBox EcooMessage => ecooMessage;
        internal CustomComboBox Sts => sts;
        internal CustomComboBox SaslError => saslError;
        internal CustomComboBox ServerTime => serverTime;

        /// <summary>
        /// Managed children are released only when disposing is true, not on a finalizer call.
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
        /// Layout is suspended while the controls are created and placed, then resumed once at the
        /// end, so the table measures its four rows a single time.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            ecooMessage = new CustomComboBox();
            ecooMessageLabel = new Label();
            sts = new CustomComboBox();
            stsLabel = new Label();
            saslError = new CustomComboBox();
            saslErrorLabel = new Label();
            serverTime = new CustomComboBox();
            serverTimeLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(ecooMessageLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(ecooMessage, 1, 0);
            tableLayoutPanel1.Controls.Add(stsLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(sts, 1, 1);
            tableLayoutPanel1.Controls.Add(saslErrorLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(saslError, 1, 2);
            tableLayoutPanel1.Controls.Add(serverTimeLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(serverTime, 1, 3);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            ecooMessageLabel.Anchor = AnchorStyles.Left;
            ecooMessageLabel.AutoSize = true;
            ecooMessageLabel.Name = "ecooMessageLabel";
            ecooMessageLabel.TabIndex = 0;

            ecooMessage.DropDownStyle = ComboBoxStyle.DropDownList;
            ecooMessage.FormattingEnabled = true;
            ecooMessage.Size = new Size(220, 21);
            ecooMessage.Name = "ecooMessage";
            ecooMessage.TabIndex = 1;

            stsLabel.Anchor = AnchorStyles.Left;
            stsLabel.AutoSize = true;
            stsLabel.Name = "stsLabel";
            stsLabel.TabIndex = 2;

            sts.DropDownStyle = ComboBoxStyle.DropDownList;
            sts.FormattingEnabled = true;
            sts.Size = new Size(220, 21);
            sts.Name = "sts";
            sts.TabIndex = 3;

            saslErrorLabel.Anchor = AnchorStyles.Left;
            saslErrorLabel.AutoSize = true;
            saslErrorLabel.Name = "saslErrorLabel";
            saslErrorLabel.TabIndex = 4;

            saslError.DropDownStyle = ComboBoxStyle.DropDownList;
            saslError.FormattingEnabled = true;
            saslError.Size = new Size(220, 21);
            saslError.Name = "saslError";
            saslError.TabIndex = 5;

            serverTimeLabel.Anchor = AnchorStyles.Left;
            serverTimeLabel.AutoSize = true;
            serverTimeLabel.Name = "serverTimeLabel";
            serverTimeLabel.TabIndex = 6;

            serverTime.DropDownStyle = ComboBoxStyle.DropDownList;
            serverTime.FormattingEnabled = true;
            serverTime.Size = new Size(220, 21);
            serverTime.Name = "serverTime";
            serverTime.TabIndex = 7;

            Controls.Add(tableLayoutPanel1);
            Name = "Ircv3";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
