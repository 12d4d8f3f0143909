/*
 * Builds the page of unread line marker options: a check box to turn the marker on, a size field
 * in pixels, and check boxes for the icon and a small marker. InitializeComponent creates the
 * controls and places them in a two column table. The constructor then fills in their texts. The
 * properties hand out the controls themselves, so reads and writes go straight to them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MessagesPanels
{
    /// <summary>
    /// Page of the unread line marker options.
    /// </summary>
    internal class MessagesLineMarkerTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useUnreadLine;
        private CustomNumeric markerSize;
        private Label markerSizeLabel;
        private CustomCheckBox showLineMarkerIcon;
        private CustomCheckBox smallUnreadLine;

        internal MessagesLineMarkerTab()
        {
            AutoScroll = true;
            // Must come before the text assignments below, because each field is null until this
            // call creates its control.
            InitializeComponent();

            useUnreadLine.Text = Language.UseUnreadLineMarker;
            markerSizeLabel.Text = string.Format("{0}:", Language.LineMarkerSize);
            markerSize.Suffix = " " + Language.Pixels;
            showLineMarkerIcon.Text = Language.ShowLineMarkerIcon;
            smallUnreadLine.Text = Language.UseSmallUnreadLineMarker;
        }

        internal CustomCheckBox UseUnreadLine => useUnreadLine;
        internal CustomNumeric MarkerSize => markerSize;
        internal CustomCheckBox ShowLineMarkerIcon => showLineMarkerIcon;
        internal CustomCheckBox SmallUnreadLine => smallUnreadLine;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useUnreadLine = new CustomCheckBox();
            markerSize = new CustomNumeric();
            markerSizeLabel = new Label();
            showLineMarkerIcon = new CustomCheckBox();
            smallUnreadLine = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useUnreadLine, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useUnreadLine, 2);
            tableLayoutPanel1.Controls.Add(markerSizeLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(markerSize, 1, 1);
            tableLayoutPanel1.Controls.Add(showLineMarkerIcon, 0, 2);
            tableLayoutPanel1.SetColumnSpan(showLineMarkerIcon, 2);
            tableLayoutPanel1.Controls.Add(smallUnreadLine, 0, 3);
            tableLayoutPanel1.SetColumnSpan(smallUnreadLine, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            useUnreadLine.AutoSize = true;
            useUnreadLine.Name = "useUnreadLine";
            useUnreadLine.TabIndex = 0;
            useUnreadLine.UseVisualStyleBackColor = true;

            markerSizeLabel.Anchor = AnchorStyles.Left;
            markerSizeLabel.AutoSize = true;
            markerSizeLabel.Name = "markerSizeLabel";
            markerSizeLabel.TabIndex = 1;

            markerSize.Maximum = 2147483647;
            markerSize.Minimum = 0;
            markerSize.Size = new Size(90, 20);
            markerSize.Name = "markerSize";
            markerSize.TabIndex = 2;

            showLineMarkerIcon.AutoSize = true;
            showLineMarkerIcon.Name = "showLineMarkerIcon";
            showLineMarkerIcon.TabIndex = 3;
            showLineMarkerIcon.UseVisualStyleBackColor = true;

            smallUnreadLine.AutoSize = true;
            smallUnreadLine.Name = "smallUnreadLine";
            smallUnreadLine.TabIndex = 4;
            smallUnreadLine.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "MessagesLineMarkerTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
