/*
 * Builds a scrolling page of identd options in a two-column table and exposes the controls
 * themselves through read-only properties, so the caller loads and saves settings by working on
 * the controls. The constructor creates the controls first and then fills in their texts. It wires
 * no handlers, so no box enables or disables another.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.ServerTabs
{
    /// <summary>
    /// Page of the identd server options.
    /// </summary>
    internal class ServerIdentdTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useident;
        private TextBoxFix identNick;
        private Label identNickLabel;
        private CustomCheckBox identUseUsername;
        private TextBoxFix identSys;
        private Label identSysLabel;
        private CustomNumeric identPort;
        private Label identPortLabel;
        private CustomCheckBox identWhileConnecting;
        private CustomCheckBox showIdentdRequests;

        internal ServerIdentdTab()
        {
            AutoScroll = true;
            InitializeComponent();

            useident.Text = Language.UseIdentd;
            // Input labels get a trailing colon through string.Format, so a text "Port" shows as
            // "Port:". Check box texts are used unchanged.
            identNickLabel.Text = string.Format("{0}:", Language.IdentNick);
            identUseUsername.Text = Language.UseUsernameAsIdentNick;
            identSysLabel.Text = string.Format("{0}:", Language.System);
            identPortLabel.Text = string.Format("{0}:", Language.IdentPort);
            identWhileConnecting.Text = Language.EnableOnlyWhenConnecting;
            showIdentdRequests.Text = Language.ShowIdentdRequests;
        }

        internal CustomCheckBox Useident => useident;
        internal TextBoxFix IdentNick => identNick;
        internal CustomCheckBox IdentUseUsername => identUseUsername;
        internal TextBoxFix IdentSys => identSys;
        internal CustomNumeric IdentPort => identPort;
        internal CustomCheckBox IdentWhileConnecting => identWhileConnecting;
        internal CustomCheckBox ShowIdentdRequests => showIdentdRequests;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Check boxes fill rows 0, 2, 5 and 6 and span both columns. Rows 1, 3 and 4 each pair a
        /// left-anchored label with its input, and TabIndex follows row order. The port numeric is
        /// limited to 0 through 65535, the TCP port range.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useident = new CustomCheckBox();
            identNick = new TextBoxFix();
            identNickLabel = new Label();
            identUseUsername = new CustomCheckBox();
            identSys = new TextBoxFix();
            identSysLabel = new Label();
            identPort = new CustomNumeric();
            identPortLabel = new Label();
            identWhileConnecting = new CustomCheckBox();
            showIdentdRequests = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useident, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useident, 2);
            tableLayoutPanel1.Controls.Add(identNickLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(identNick, 1, 1);
            tableLayoutPanel1.Controls.Add(identUseUsername, 0, 2);
            tableLayoutPanel1.SetColumnSpan(identUseUsername, 2);
            tableLayoutPanel1.Controls.Add(identSysLabel, 0, 3);
            tableLayoutPanel1.Controls.Add(identSys, 1, 3);
            tableLayoutPanel1.Controls.Add(identPortLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(identPort, 1, 4);
            tableLayoutPanel1.Controls.Add(identWhileConnecting, 0, 5);
            tableLayoutPanel1.SetColumnSpan(identWhileConnecting, 2);
            tableLayoutPanel1.Controls.Add(showIdentdRequests, 0, 6);
            tableLayoutPanel1.SetColumnSpan(showIdentdRequests, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 7;
            tableLayoutPanel1.TabIndex = 0;

            useident.AutoSize = true;
            useident.Name = "useident";
            useident.TabIndex = 0;
            useident.UseVisualStyleBackColor = true;

            identNickLabel.Anchor = AnchorStyles.Left;
            identNickLabel.AutoSize = true;
            identNickLabel.Name = "identNickLabel";
            identNickLabel.TabIndex = 1;

            identNick.Size = new Size(260, 20);
            identNick.Name = "identNick";
            identNick.TabIndex = 2;

            identUseUsername.AutoSize = true;
            identUseUsername.Name = "identUseUsername";
            identUseUsername.TabIndex = 3;
            identUseUsername.UseVisualStyleBackColor = true;

            identSysLabel.Anchor = AnchorStyles.Left;
            identSysLabel.AutoSize = true;
            identSysLabel.Name = "identSysLabel";
            identSysLabel.TabIndex = 4;

            identSys.Size = new Size(260, 20);
            identSys.Name = "identSys";
            identSys.TabIndex = 5;

            identPortLabel.Anchor = AnchorStyles.Left;
            identPortLabel.AutoSize = true;
            identPortLabel.Name = "identPortLabel";
            identPortLabel.TabIndex = 6;

            identPort.Maximum = 65535;
            identPort.Minimum = 0;
            identPort.Size = new Size(90, 20);
            identPort.Name = "identPort";
            identPort.TabIndex = 7;

            identWhileConnecting.AutoSize = true;
            identWhileConnecting.Name = "identWhileConnecting";
            identWhileConnecting.TabIndex = 8;
            identWhileConnecting.UseVisualStyleBackColor = true;

            showIdentdRequests.AutoSize = true;
            showIdentdRequests.Name = "showIdentdRequests";
            showIdentdRequests.TabIndex = 9;
            showIdentdRequests.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "ServerIdentdTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
