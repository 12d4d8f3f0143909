/*
 * Holds the main window title box and one shared box for the titles of three window types, picked
 * through a drop-down of channel, server and private. ChannelTitle, ServerTitle and PrivateTitle
 * keep the texts. The selection-change handler first stores the box into the type it was showing
 * and then loads the picked type, and shownType records which type the box holds. The text of the
 * type on view reaches its property only when the selection changes again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.WindowsTabs
{
    /// <summary>
    /// Page of the main window title and the title of each window type.
    /// </summary>
    internal class WindowsTitlesTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TextBoxFix mainWindowTitle;
        private Label mainWindowTitleLabel;
        private CustomComboBox windowTitle;
        private Label windowTitleLabel;
        private TextBoxFix windowTitleText;
        /// <summary>
        /// -1 means the box holds no type yet, so the first selection change stores nothing and
        /// only loads.
        /// </summary>
        private int shownType = -1;

        internal WindowsTitlesTab()
        {
            AutoScroll = true;
            InitializeComponent();

            mainWindowTitleLabel.Text = string.Format("{0}:", Language.MainWindowTitle);
            windowTitleLabel.Text = string.Format("{0}:", Language.WindowTitles);
            // The order of these items sets the index meaning the handler relies on: 0 channel, 1
            // server, 2 private.
            windowTitle.Items.Add(Language.Channel);
            windowTitle.Items.Add(Language.Server);
            windowTitle.Items.Add(Language.Private);

            windowTitle.SelectedIndexChanged += WindowTitleOnSelectedIndexChanged;
        }

        internal TextBoxFix MainWindowTitle => mainWindowTitle;
        internal CustomComboBox WindowTitle => windowTitle;
        internal TextBoxFix WindowTitleText => windowTitleText;

        /// <summary>
        /// Text of channel windows.
        /// </summary>
        internal string ChannelTitle { get; set; }

        /// <summary>
        /// Text of server windows.
        /// </summary>
        internal string ServerTitle { get; set; }

        /// <summary>
        /// Text of private windows.
        /// </summary>
        internal string PrivateTitle { get; set; }

        /// <summary>
        /// Keeps the box text as the text of the window type shown so far, then shows the text of
        /// the picked type. Index 0 is channel, 1 server and 2 private windows.
        /// </summary>
        internal void WindowTitleOnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Store step, keyed on the type shown until now: with shownType 1 and the box reading
            // "abc", ServerTitle becomes "abc"; with -1 nothing is stored.
            switch (shownType)
            {
                case 0:
                    ChannelTitle = windowTitleText.Text;
                    break;
                case 1:
                    ServerTitle = windowTitleText.Text;
                    break;
                case 2:
                    PrivateTitle = windowTitleText.Text;
                    break;
            }
            // This must come after the store step, or the old box text would be written into the
            // newly picked type. A SelectedIndex of -1 matches no case below and leaves the box as
            // it is.
            shownType = windowTitle.SelectedIndex;
            switch (shownType)
            {
                case 0:
                    // A null title shows as an empty box.
                    windowTitleText.Text = ChannelTitle ?? string.Empty;
                    break;
                case 1:
                    windowTitleText.Text = ServerTitle ?? string.Empty;
                    break;
                case 2:
                    windowTitleText.Text = PrivateTitle ?? string.Empty;
                    break;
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
        /// Row 0 holds the main title label and box, row 1 the drop-down label and drop-down, and
        /// row 2 the shared title box spanning both columns.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            mainWindowTitle = new TextBoxFix();
            mainWindowTitleLabel = new Label();
            windowTitle = new CustomComboBox();
            windowTitleLabel = new Label();
            windowTitleText = new TextBoxFix();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(mainWindowTitleLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(mainWindowTitle, 1, 0);
            tableLayoutPanel1.Controls.Add(windowTitleLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(windowTitle, 1, 1);
            tableLayoutPanel1.Controls.Add(windowTitleText, 0, 2);
            tableLayoutPanel1.SetColumnSpan(windowTitleText, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            mainWindowTitleLabel.Anchor = AnchorStyles.Left;
            mainWindowTitleLabel.AutoSize = true;
            mainWindowTitleLabel.Name = "mainWindowTitleLabel";
            mainWindowTitleLabel.TabIndex = 0;

            mainWindowTitle.Size = new Size(260, 20);
            mainWindowTitle.Name = "mainWindowTitle";
            mainWindowTitle.TabIndex = 1;

            windowTitleLabel.Anchor = AnchorStyles.Left;
            windowTitleLabel.AutoSize = true;
            windowTitleLabel.Name = "windowTitleLabel";
            windowTitleLabel.TabIndex = 2;

            windowTitle.DropDownStyle = ComboBoxStyle.DropDownList;
            windowTitle.FormattingEnabled = true;
            windowTitle.Size = new Size(220, 21);
            windowTitle.Name = "windowTitle";
            windowTitle.TabIndex = 3;

            windowTitleText.Size = new Size(260, 20);
            windowTitleText.Name = "windowTitleText";
            windowTitleText.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "WindowsTitlesTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
