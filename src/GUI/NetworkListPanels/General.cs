/*
 * Tab page for a network's nick, alternative nicks, user and real names, password, text encoding
 * and connection check boxes. Controls are exposed through read-only properties for the owning
 * code to load and save. The page itself handles only adding and removing alternative nicks and
 * tracking the chosen encoding in InitialIndex.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using System.Collections.Generic;

namespace ZensaLix.GUI.NetworkListPanels
{
    /// <summary>
    /// Page of one network's identity: nicks, names, password and encoding, and how its server
    /// window connects and shows.
    /// </summary>
    internal class General : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix nick;
        private Label nickLabel;
        private CustomEditListBox altNicks;
        private Label altNicksLabel;
        private FlowLayoutPanel altNicksButtons;
        private CustomButton altNicksAdd;
        private CustomButton altNicksRemove;
        private TextBoxFix username;
        private Label usernameLabel;
        private TextBoxFix fullname;
        private Label fullnameLabel;
        private TextBoxFix password;
        private Label passwordLabel;
        private CustomComboBox encoding;
        private Label encodingLabel;
        private CustomCheckBox autoConnectStartup;
        private CustomCheckBox minimizeServer;
        private CustomCheckBox ipv6;
        private CustomCheckBox useNetworkLabel;

        internal General()
        {
            // AutoScroll lets the twelve-row grid scroll when the tab is smaller than its content.
            AutoScroll = true;
            InitializeComponent();

            nickLabel.Text = string.Format("{0}:", Language.Nick);
            altNicksLabel.Text = string.Format("{0}:", Language.AlternativeNicks);
            altNicksAdd.Text = Language.Add;
            altNicksAdd.Click += AltNicksAddClick;
            altNicksRemove.Text = Language.Remove;
            altNicksRemove.Click += AltNicksRemoveClick;
            usernameLabel.Text = string.Format("{0}:", Language.Username);
            fullnameLabel.Text = string.Format("{0}:", Language.Fullname);
            passwordLabel.Text = string.Format("{0}:", Language.Password);
            encodingLabel.Text = string.Format("{0}:", Language.Encoding);
            autoConnectStartup.Text = Language.AutomaticallyConnectToThisServer;
            minimizeServer.Text = Language.MinimizeTheServerWindow;
            ipv6.Text = Language.PrioritizeIPv6;
            useNetworkLabel.Text = Language.Useserverlistgrouplabelsasnetworkname;

            // Items carry the code page as value. A binding context of its own lets SelectedValue
            // work before the page is on a form.
            var encodings = new List<KeyValuePair<int, string>>();
            // Every encoding the runtime lists becomes one item, keyed by code page, with its
            // display name shown.
            foreach (System.Text.EncodingInfo info in System.Text.Encoding.GetEncodings())
            {
                encodings.Add(new KeyValuePair<int, string>(info.CodePage, info.DisplayName));
            }
            encoding.BindingContext = new BindingContext();
            encoding.DisplayMember = "Value";
            encoding.ValueMember = "Key";
            // DataSource is set after DisplayMember and ValueMember, so the items bind with the
            // right display and value fields from the start.
            encoding.DataSource = encodings;
            // SelectionChangeCommitted fires on user picks, not when code sets the selection, so
            // programmatic changes leave InitialIndex as it was. Picking the item whose code page
            // is 1252 sets it to "1252".
            encoding.SelectionChangeCommitted += (a, b) => InitialIndex = encoding.SelectedValue.ToString();
        }

        internal TextBoxFix Nick => nick;
        internal CustomEditListBox AltNicks => altNicks;
        internal TextBoxFix Username => username;
        internal TextBoxFix Fullname => fullname;
        internal TextBoxFix Password => password;
        internal CustomComboBox Encoding => encoding;
        internal CustomCheckBox AutoConnectStartup => autoConnectStartup;
        internal CustomCheckBox MinimizeServer => minimizeServer;
        internal CustomCheckBox IPv6 => ipv6;
        internal CustomCheckBox UseNetworkLabel => useNetworkLabel;

        /// <summary>
        /// Code page saved as the network's encoding; a pick in the combo updates it.
        /// </summary>
        internal string InitialIndex { get; set; } = "-1";

        /// <summary>
        /// Adds the typed text once; blank text and an entry already in the list are skipped.
        /// </summary>
        private void AltNicksAddClick(object sender, EventArgs e)
        {
            // Trimming first means " alt " is stored and matched as "alt", and spaces alone add
            // nothing.
            string text = altNicks.Text.Trim();
            if (text.Length == 0 || altNicks.Items.Contains(text))
            {
                return;
            }
            altNicks.Items.Add(text);
            // The box is cleared only after a successful add, so rejected text stays for the user
            // to edit.
            altNicks.Text = string.Empty;
        }

        private void AltNicksRemoveClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, which makes Remove do nothing.
            if (altNicks.SelectedIndex > -1)
            {
                altNicks.Items.RemoveAt(altNicks.SelectedIndex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Labels sit in column 0 beside their inputs, while the nick list, its buttons and the
        /// four check boxes span both columns. Tab order follows the rows from top to bottom.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            nick = new TextBoxFix();
            nickLabel = new Label();
            altNicks = new CustomEditListBox();
            altNicksLabel = new Label();
            altNicksButtons = new FlowLayoutPanel();
            altNicksAdd = new CustomButton();
            altNicksRemove = new CustomButton();
            username = new TextBoxFix();
            usernameLabel = new Label();
            fullname = new TextBoxFix();
            fullnameLabel = new Label();
            password = new TextBoxFix();
            passwordLabel = new Label();
            encoding = new CustomComboBox();
            encodingLabel = new Label();
            autoConnectStartup = new CustomCheckBox();
            minimizeServer = new CustomCheckBox();
            ipv6 = new CustomCheckBox();
            useNetworkLabel = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(nickLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(nick, 1, 0);
            tableLayoutPanel1.Controls.Add(altNicksLabel, 0, 1);
            tableLayoutPanel1.SetColumnSpan(altNicksLabel, 2);
            tableLayoutPanel1.Controls.Add(altNicks, 0, 2);
            tableLayoutPanel1.SetColumnSpan(altNicks, 2);
            tableLayoutPanel1.Controls.Add(altNicksButtons, 0, 3);
            tableLayoutPanel1.SetColumnSpan(altNicksButtons, 2);
            tableLayoutPanel1.Controls.Add(usernameLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(username, 1, 4);
            tableLayoutPanel1.Controls.Add(fullnameLabel, 0, 5);
            tableLayoutPanel1.Controls.Add(fullname, 1, 5);
            tableLayoutPanel1.Controls.Add(passwordLabel, 0, 6);
            tableLayoutPanel1.Controls.Add(password, 1, 6);
            tableLayoutPanel1.Controls.Add(encodingLabel, 0, 7);
            tableLayoutPanel1.Controls.Add(encoding, 1, 7);
            tableLayoutPanel1.Controls.Add(autoConnectStartup, 0, 8);
            tableLayoutPanel1.SetColumnSpan(autoConnectStartup, 2);
            tableLayoutPanel1.Controls.Add(minimizeServer, 0, 9);
            tableLayoutPanel1.SetColumnSpan(minimizeServer, 2);
            tableLayoutPanel1.Controls.Add(ipv6, 0, 10);
            tableLayoutPanel1.SetColumnSpan(ipv6, 2);
            tableLayoutPanel1.Controls.Add(useNetworkLabel, 0, 11);
            tableLayoutPanel1.SetColumnSpan(useNetworkLabel, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 12;
            tableLayoutPanel1.TabIndex = 0;

            nickLabel.Anchor = AnchorStyles.Left;
            nickLabel.AutoSize = true;
            nickLabel.Name = "nickLabel";
            nickLabel.TabIndex = 0;

            nick.Size = new Size(260, 20);
            nick.Name = "nick";
            nick.TabIndex = 1;

            altNicksLabel.Anchor = AnchorStyles.Left;
            altNicksLabel.AutoSize = true;
            altNicksLabel.Name = "altNicksLabel";
            altNicksLabel.TabIndex = 2;

            altNicks.Size = new Size(260, 80);
            altNicks.Name = "altNicks";
            altNicks.TabIndex = 3;

            altNicksAdd.AutoSize = true;
            altNicksAdd.Name = "altNicksAdd";
            altNicksAdd.TabIndex = 4;
            altNicksAdd.UseVisualStyleBackColor = true;

            altNicksRemove.AutoSize = true;
            altNicksRemove.Name = "altNicksRemove";
            altNicksRemove.TabIndex = 5;
            altNicksRemove.UseVisualStyleBackColor = true;

            altNicksButtons.AutoSize = true;
            altNicksButtons.Controls.Add(altNicksAdd);
            altNicksButtons.Controls.Add(altNicksRemove);
            altNicksButtons.Name = "altNicksButtons";
            altNicksButtons.TabIndex = 6;

            usernameLabel.Anchor = AnchorStyles.Left;
            usernameLabel.AutoSize = true;
            usernameLabel.Name = "usernameLabel";
            usernameLabel.TabIndex = 7;

            username.Size = new Size(260, 20);
            username.Name = "username";
            username.TabIndex = 8;

            fullnameLabel.Anchor = AnchorStyles.Left;
            fullnameLabel.AutoSize = true;
            fullnameLabel.Name = "fullnameLabel";
            fullnameLabel.TabIndex = 9;

            fullname.Size = new Size(260, 20);
            fullname.Name = "fullname";
            fullname.TabIndex = 10;

            passwordLabel.Anchor = AnchorStyles.Left;
            passwordLabel.AutoSize = true;
            passwordLabel.Name = "passwordLabel";
            passwordLabel.TabIndex = 11;

            password.Size = new Size(260, 20);
            password.UseSystemPasswordChar = true;
            password.Name = "password";
            password.TabIndex = 12;

            encodingLabel.Anchor = AnchorStyles.Left;
            encodingLabel.AutoSize = true;
            encodingLabel.Name = "encodingLabel";
            encodingLabel.TabIndex = 13;

            encoding.DropDownStyle = ComboBoxStyle.DropDownList;
            encoding.Size = new Size(260, 21);
            encoding.Name = "encoding";
            encoding.TabIndex = 14;

            autoConnectStartup.AutoSize = true;
            autoConnectStartup.Name = "autoConnectStartup";
            autoConnectStartup.TabIndex = 15;
            autoConnectStartup.UseVisualStyleBackColor = true;

            minimizeServer.AutoSize = true;
            minimizeServer.Name = "minimizeServer";
            minimizeServer.TabIndex = 16;
            minimizeServer.UseVisualStyleBackColor = true;

            ipv6.AutoSize = true;
            ipv6.Name = "ipv6";
            ipv6.TabIndex = 17;
            ipv6.UseVisualStyleBackColor = true;

            useNetworkLabel.AutoSize = true;
            useNetworkLabel.Name = "useNetworkLabel";
            useNetworkLabel.TabIndex = 18;
            useNetworkLabel.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "General";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
