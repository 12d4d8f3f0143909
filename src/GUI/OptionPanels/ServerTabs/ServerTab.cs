/*
 * Builds the main scrolling page of server options: twenty-five controls in a seventeen-row,
 * two-column table, handed to the caller through read-only properties. Most controls only carry
 * values that the caller loads and saves. The encoding combo is the exception: the constructor
 * binds it to code-page pairs and copies a user's pick into InitialIndex as a string.
 * ConfirmConnect gets its three items in a fixed order, and that order gives each stored index its
 * meaning.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using System.Collections.Generic;
using System.Text;

namespace ZensaLix.GUI.OptionPanels.ServerTabs
{
    /// <summary>
    /// Main page of the server options. ConfirmConnect index 0 asks, 1 connects in the current
    /// window and 2 in a new window. DefaultEncoding holds code pages as values, -1 for the system
    /// default; InitialIndex is the code page that is saved.
    /// </summary>
    internal class ServerTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox confirmConnect;
        private Label confirmConnectLabel;
        private CustomCheckBox closeServerlistConnect;
        private CustomCheckBox newServerlist;
        private CustomCheckBox serverListGroupLabels;
        private TextBoxFix defaultPort;
        private Label defaultPortLabel;
        private TextBoxFix quitMsg;
        private Label quitMsgLabel;
        private CustomCheckBox randomQuit;
        private TextBoxFix partMsg;
        private Label partMsgLabel;
        private TextBoxFix defaultBan;
        private Label defaultBanLabel;
        private CustomComboBox defaultEncoding;
        private Label defaultEncodingLabel;
        private CustomCheckBox useUtf8Fallback;
        private CustomNumeric sendDelay;
        private Label sendDelayLabel;
        private CustomCheckBox regainNick;
        private CustomNumeric regainNickSecs;
        private Label regainNickSecsLabel;
        private CustomCheckBox saveServers;
        private CustomCheckBox alwaysAutoJoin;
        private CustomCheckBox closeWindowsDisconnect;

        internal ServerTab()
        {
            AutoScroll = true;
            InitializeComponent();

            confirmConnectLabel.Text = string.Format("{0}:", Language.ServerlistConnectbutton);
            // The middle item is a literal, while the other two come from Language. Moving any of
            // the three changes what a stored index selects.
            confirmConnect.Items.Add(Language.Ask);
            confirmConnect.Items.Add("Use the current window");
            confirmConnect.Items.Add(Language.ConnectInNewWindow);
            closeServerlistConnect.Text = Language.CloseServerlistWhenClicking;
            newServerlist.Text = Language.UseNewServerlist;
            serverListGroupLabels.Text = Language.Useserverlistgrouplabelsasnetworkname;
            defaultPortLabel.Text = string.Format("{0}:", Language.DefaultPort);
            quitMsgLabel.Text = string.Format("{0}:", Language.DefaultQuitMessage);
            randomQuit.Text = Language.UseRandomQuitMessage;
            partMsgLabel.Text = string.Format("{0}:", Language.DefaultPartMessage);
            defaultBanLabel.Text = string.Format("{0}:", Language.DefaultBanType);
            defaultEncodingLabel.Text = string.Format("{0}:", Language.DefaultEncoding);
            useUtf8Fallback.Text = Language.UseUTF8Fallback;
            sendDelayLabel.Text = string.Format("{0}:", Language.SendDelay);
            // The send delay is shown in milliseconds, while RegainNickSecs below is in seconds.
            sendDelay.Suffix = " ms";
            regainNick.Text = Language.Trytoregainnick;
            regainNickSecsLabel.Text = string.Format("{0}:", Language.RegainNickEvery);
            regainNickSecs.Suffix = " " + Language.seconds;
            saveServers.Text = Language.SaveOpenServersOnExit;
            alwaysAutoJoin.Text = Language.AlwaysRejoinAutoChannels;
            closeWindowsDisconnect.Text = Language.CloseChannelPrivateWindows;

            // A binding context of its own lets SelectedValue work before the page is on a form.
            var encodings = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(-1, Language.Default) };
            // Each encoding that Encoding.GetEncodings reports adds its code page as the key and
            // its display name as the text. All of them come after the -1 entry, so the default
            // always heads the list.
            foreach (EncodingInfo info in Encoding.GetEncodings())
            {
                encodings.Add(new KeyValuePair<int, string>(info.CodePage, info.DisplayName));
            }
            defaultEncoding.BindingContext = new BindingContext();
            // These name the KeyValuePair properties, so the list shows display names and
            // SelectedValue returns the int code page.
            defaultEncoding.DisplayMember = "Value";
            defaultEncoding.ValueMember = "Key";
            // Binding a non-empty list moves the combo to its first item, the -1 entry.
            // SelectionChangeCommitted does not fire for this.
            defaultEncoding.DataSource = encodings;
            // SelectionChangeCommitted fires for user picks, not for code that sets SelectedValue.
            // Loading a code page into the combo from code therefore leaves InitialIndex
            // untouched. Example: picking the entry with code page 65001 stores "65001".
            defaultEncoding.SelectionChangeCommitted += (a, b) => InitialIndex = defaultEncoding.SelectedValue.ToString();
        }

        internal CustomComboBox ConfirmConnect => confirmConnect;
        internal CustomCheckBox CloseServerlistConnect => closeServerlistConnect;
        internal CustomCheckBox NewServerlist => newServerlist;
        internal CustomCheckBox ServerListGroupLabels => serverListGroupLabels;
        internal TextBoxFix DefaultPort => defaultPort;
        internal TextBoxFix QuitMsg => quitMsg;
        internal CustomCheckBox RandomQuit => randomQuit;
        internal TextBoxFix PartMsg => partMsg;
        internal TextBoxFix DefaultBan => defaultBan;
        internal CustomComboBox DefaultEncoding => defaultEncoding;
        internal CustomCheckBox UseUtf8Fallback => useUtf8Fallback;
        internal CustomNumeric SendDelay => sendDelay;
        internal CustomCheckBox RegainNick => regainNick;
        internal CustomNumeric RegainNickSecs => regainNickSecs;
        internal CustomCheckBox SaveServers => saveServers;
        internal CustomCheckBox AlwaysAutoJoin => alwaysAutoJoin;
        internal CustomCheckBox CloseWindowsDisconnect => closeWindowsDisconnect;

        /// <summary>
        /// Code page saved as the default encoding; a pick in the combo updates it.
        /// </summary>
        internal string InitialIndex { get; set; } = "-1";

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rows alternate between check boxes spanning both columns and pairs of a left-anchored
        /// label and its input. TabIndex runs from 0 to 24 in row order. The default port is a
        /// plain text box, so its content arrives as text, not a number. Both numerics accept 0 to
        /// int.MaxValue.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            confirmConnect = new CustomComboBox();
            confirmConnectLabel = new Label();
            closeServerlistConnect = new CustomCheckBox();
            newServerlist = new CustomCheckBox();
            serverListGroupLabels = new CustomCheckBox();
            defaultPort = new TextBoxFix();
            defaultPortLabel = new Label();
            quitMsg = new TextBoxFix();
            quitMsgLabel = new Label();
            randomQuit = new CustomCheckBox();
            partMsg = new TextBoxFix();
            partMsgLabel = new Label();
            defaultBan = new TextBoxFix();
            defaultBanLabel = new Label();
            defaultEncoding = new CustomComboBox();
            defaultEncodingLabel = new Label();
            useUtf8Fallback = new CustomCheckBox();
            sendDelay = new CustomNumeric();
            sendDelayLabel = new Label();
            regainNick = new CustomCheckBox();
            regainNickSecs = new CustomNumeric();
            regainNickSecsLabel = new Label();
            saveServers = new CustomCheckBox();
            alwaysAutoJoin = new CustomCheckBox();
            closeWindowsDisconnect = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(confirmConnectLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(confirmConnect, 1, 0);
            tableLayoutPanel1.Controls.Add(closeServerlistConnect, 0, 1);
            tableLayoutPanel1.SetColumnSpan(closeServerlistConnect, 2);
            tableLayoutPanel1.Controls.Add(newServerlist, 0, 2);
            tableLayoutPanel1.SetColumnSpan(newServerlist, 2);
            tableLayoutPanel1.Controls.Add(serverListGroupLabels, 0, 3);
            tableLayoutPanel1.SetColumnSpan(serverListGroupLabels, 2);
            tableLayoutPanel1.Controls.Add(defaultPortLabel, 0, 4);
            tableLayoutPanel1.Controls.Add(defaultPort, 1, 4);
            tableLayoutPanel1.Controls.Add(quitMsgLabel, 0, 5);
            tableLayoutPanel1.Controls.Add(quitMsg, 1, 5);
            tableLayoutPanel1.Controls.Add(randomQuit, 0, 6);
            tableLayoutPanel1.SetColumnSpan(randomQuit, 2);
            tableLayoutPanel1.Controls.Add(partMsgLabel, 0, 7);
            tableLayoutPanel1.Controls.Add(partMsg, 1, 7);
            tableLayoutPanel1.Controls.Add(defaultBanLabel, 0, 8);
            tableLayoutPanel1.Controls.Add(defaultBan, 1, 8);
            tableLayoutPanel1.Controls.Add(defaultEncodingLabel, 0, 9);
            tableLayoutPanel1.Controls.Add(defaultEncoding, 1, 9);
            tableLayoutPanel1.Controls.Add(useUtf8Fallback, 0, 10);
            tableLayoutPanel1.SetColumnSpan(useUtf8Fallback, 2);
            tableLayoutPanel1.Controls.Add(sendDelayLabel, 0, 11);
            tableLayoutPanel1.Controls.Add(sendDelay, 1, 11);
            tableLayoutPanel1.Controls.Add(regainNick, 0, 12);
            tableLayoutPanel1.SetColumnSpan(regainNick, 2);
            tableLayoutPanel1.Controls.Add(regainNickSecsLabel, 0, 13);
            tableLayoutPanel1.Controls.Add(regainNickSecs, 1, 13);
            tableLayoutPanel1.Controls.Add(saveServers, 0, 14);
            tableLayoutPanel1.SetColumnSpan(saveServers, 2);
            tableLayoutPanel1.Controls.Add(alwaysAutoJoin, 0, 15);
            tableLayoutPanel1.SetColumnSpan(alwaysAutoJoin, 2);
            tableLayoutPanel1.Controls.Add(closeWindowsDisconnect, 0, 16);
            tableLayoutPanel1.SetColumnSpan(closeWindowsDisconnect, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 17;
            tableLayoutPanel1.TabIndex = 0;

            confirmConnectLabel.Anchor = AnchorStyles.Left;
            confirmConnectLabel.AutoSize = true;
            confirmConnectLabel.Name = "confirmConnectLabel";
            confirmConnectLabel.TabIndex = 0;

            confirmConnect.DropDownStyle = ComboBoxStyle.DropDownList;
            confirmConnect.FormattingEnabled = true;
            confirmConnect.Size = new Size(220, 21);
            confirmConnect.Name = "confirmConnect";
            confirmConnect.TabIndex = 1;

            closeServerlistConnect.AutoSize = true;
            closeServerlistConnect.Name = "closeServerlistConnect";
            closeServerlistConnect.TabIndex = 2;
            closeServerlistConnect.UseVisualStyleBackColor = true;

            newServerlist.AutoSize = true;
            newServerlist.Name = "newServerlist";
            newServerlist.TabIndex = 3;
            newServerlist.UseVisualStyleBackColor = true;

            serverListGroupLabels.AutoSize = true;
            serverListGroupLabels.Name = "serverListGroupLabels";
            serverListGroupLabels.TabIndex = 4;
            serverListGroupLabels.UseVisualStyleBackColor = true;

            defaultPortLabel.Anchor = AnchorStyles.Left;
            defaultPortLabel.AutoSize = true;
            defaultPortLabel.Name = "defaultPortLabel";
            defaultPortLabel.TabIndex = 5;

            defaultPort.Size = new Size(260, 20);
            defaultPort.Name = "defaultPort";
            defaultPort.TabIndex = 6;

            quitMsgLabel.Anchor = AnchorStyles.Left;
            quitMsgLabel.AutoSize = true;
            quitMsgLabel.Name = "quitMsgLabel";
            quitMsgLabel.TabIndex = 7;

            quitMsg.Size = new Size(260, 20);
            quitMsg.Name = "quitMsg";
            quitMsg.TabIndex = 8;

            randomQuit.AutoSize = true;
            randomQuit.Name = "randomQuit";
            randomQuit.TabIndex = 9;
            randomQuit.UseVisualStyleBackColor = true;

            partMsgLabel.Anchor = AnchorStyles.Left;
            partMsgLabel.AutoSize = true;
            partMsgLabel.Name = "partMsgLabel";
            partMsgLabel.TabIndex = 10;

            partMsg.Size = new Size(260, 20);
            partMsg.Name = "partMsg";
            partMsg.TabIndex = 11;

            defaultBanLabel.Anchor = AnchorStyles.Left;
            defaultBanLabel.AutoSize = true;
            defaultBanLabel.Name = "defaultBanLabel";
            defaultBanLabel.TabIndex = 12;

            defaultBan.Size = new Size(260, 20);
            defaultBan.Name = "defaultBan";
            defaultBan.TabIndex = 13;

            defaultEncodingLabel.Anchor = AnchorStyles.Left;
            defaultEncodingLabel.AutoSize = true;
            defaultEncodingLabel.Name = "defaultEncodingLabel";
            defaultEncodingLabel.TabIndex = 14;

            defaultEncoding.DropDownStyle = ComboBoxStyle.DropDownList;
            defaultEncoding.Size = new Size(260, 21);
            defaultEncoding.Name = "defaultEncoding";
            defaultEncoding.TabIndex = 15;

            useUtf8Fallback.AutoSize = true;
            useUtf8Fallback.Name = "useUtf8Fallback";
            useUtf8Fallback.TabIndex = 16;
            useUtf8Fallback.UseVisualStyleBackColor = true;

            sendDelayLabel.Anchor = AnchorStyles.Left;
            sendDelayLabel.AutoSize = true;
            sendDelayLabel.Name = "sendDelayLabel";
            sendDelayLabel.TabIndex = 17;

            sendDelay.Maximum = 2147483647;
            sendDelay.Minimum = 0;
            sendDelay.Size = new Size(90, 20);
            sendDelay.Name = "sendDelay";
            sendDelay.TabIndex = 18;

            regainNick.AutoSize = true;
            regainNick.Name = "regainNick";
            regainNick.TabIndex = 19;
            regainNick.UseVisualStyleBackColor = true;

            regainNickSecsLabel.Anchor = AnchorStyles.Left;
            regainNickSecsLabel.AutoSize = true;
            regainNickSecsLabel.Name = "regainNickSecsLabel";
            regainNickSecsLabel.TabIndex = 20;

            regainNickSecs.Maximum = 2147483647;
            regainNickSecs.Minimum = 0;
            regainNickSecs.Size = new Size(90, 20);
            regainNickSecs.Name = "regainNickSecs";
            regainNickSecs.TabIndex = 21;

            saveServers.AutoSize = true;
            saveServers.Name = "saveServers";
            saveServers.TabIndex = 22;
            saveServers.UseVisualStyleBackColor = true;

            alwaysAutoJoin.AutoSize = true;
            alwaysAutoJoin.Name = "alwaysAutoJoin";
            alwaysAutoJoin.TabIndex = 23;
            alwaysAutoJoin.UseVisualStyleBackColor = true;

            closeWindowsDisconnect.AutoSize = true;
            closeWindowsDisconnect.Name = "closeWindowsDisconnect";
            closeWindowsDisconnect.TabIndex = 24;
            closeWindowsDisconnect.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "ServerTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
