/*
 * Edits the tooltip text of three window types through one drop-down and one multi-line box.
 * ChannelTooltips, ServerTooltips and PrivateTooltips keep the texts. Picking a type first stores
 * the box into the type shown before and then loads the picked one, with shownType tracking which
 * type the box holds. The text on view reaches its property only when the selection changes again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.WindowsTabs
{
    /// <summary>
    /// Page of the tooltip of each window type.
    /// </summary>
    internal class WindowsTooltipsTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox windowTooltip;
        private Label windowTooltipLabel;
        private TextBoxFix windowTooltipText;
        /// <summary>
        /// Stays -1 until the first pick, so that pick loads without storing.
        /// </summary>
        private int shownType = -1;

        internal WindowsTooltipsTab()
        {
            AutoScroll = true;
            InitializeComponent();

            windowTooltipLabel.Text = string.Format("{0}:", Language.WindowTooltips);
            // This order defines indexes 0, 1 and 2 as the handler reads them.
            windowTooltip.Items.Add(Language.Channel);
            windowTooltip.Items.Add(Language.Server);
            windowTooltip.Items.Add(Language.Private);

            windowTooltip.SelectedIndexChanged += WindowTooltipOnSelectedIndexChanged;
        }

        internal CustomComboBox WindowTooltip => windowTooltip;
        internal TextBoxFix WindowTooltipText => windowTooltipText;

        /// <summary>
        /// Text of channel windows.
        /// </summary>
        internal string ChannelTooltips { get; set; }

        /// <summary>
        /// Text of server windows.
        /// </summary>
        internal string ServerTooltips { get; set; }

        /// <summary>
        /// Text of private windows.
        /// </summary>
        internal string PrivateTooltips { get; set; }

        /// <summary>
        /// Keeps the box text as the text of the window type shown so far, then shows the text of
        /// the picked type. Index 0 is channel, 1 server and 2 private windows.
        /// </summary>
        internal void WindowTooltipOnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Store step, using the old index: with shownType 2, PrivateTooltips takes the box
            // text.
            switch (shownType)
            {
                case 0:
                    ChannelTooltips = windowTooltipText.Text;
                    break;
                case 1:
                    ServerTooltips = windowTooltipText.Text;
                    break;
                case 2:
                    PrivateTooltips = windowTooltipText.Text;
                    break;
            }
            // Set only after storing; the reverse order would copy the old text into the new type.
            // An index of -1 loads nothing and keeps the box text.
            shownType = windowTooltip.SelectedIndex;
            switch (shownType)
            {
                case 0:
                    // A null value reads as empty.
                    windowTooltipText.Text = ChannelTooltips ?? string.Empty;
                    break;
                case 1:
                    windowTooltipText.Text = ServerTooltips ?? string.Empty;
                    break;
                case 2:
                    windowTooltipText.Text = PrivateTooltips ?? string.Empty;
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
        /// Row 0 holds the label and drop-down. Row 1 holds a multi-line box with no word wrap and
        /// both scroll bars, spanning both columns, so long tooltip lines scroll sideways instead
        /// of wrapping.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            windowTooltip = new CustomComboBox();
            windowTooltipLabel = new Label();
            windowTooltipText = new TextBoxFix();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(windowTooltipLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(windowTooltip, 1, 0);
            tableLayoutPanel1.Controls.Add(windowTooltipText, 0, 1);
            tableLayoutPanel1.SetColumnSpan(windowTooltipText, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.TabIndex = 0;

            windowTooltipLabel.Anchor = AnchorStyles.Left;
            windowTooltipLabel.AutoSize = true;
            windowTooltipLabel.Name = "windowTooltipLabel";
            windowTooltipLabel.TabIndex = 0;

            windowTooltip.DropDownStyle = ComboBoxStyle.DropDownList;
            windowTooltip.FormattingEnabled = true;
            windowTooltip.Size = new Size(220, 21);
            windowTooltip.Name = "windowTooltip";
            windowTooltip.TabIndex = 1;

            windowTooltipText.Multiline = true;
            windowTooltipText.ScrollBars = ScrollBars.Both;
            windowTooltipText.WordWrap = false;
            windowTooltipText.Size = new Size(360, 100);
            windowTooltipText.Name = "windowTooltipText";
            windowTooltipText.TabIndex = 2;

            Controls.Add(tableLayoutPanel1);
            Name = "WindowsTooltipsTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
