/*
 * Builds an options page with a checkbox for tooltips and a multi-line text box for the tooltip
 * text. The checkbox, label and text box sit in three rows that each span both table columns.
 * Other code reads and writes the values through the two properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MessagesPanels
{
    /// <summary>
    /// Page of the message tooltip options; the first line of the text is the tooltip.
    /// </summary>
    internal class MessagesTooltipTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useTooltips;
        private TextBoxFix tooltip;
        private Label tooltipLabel;

        internal MessagesTooltipTab()
        {
            AutoScroll = true;
            InitializeComponent();

            useTooltips.Text = Language.ShowTooltips;
            tooltipLabel.Text = string.Format("{0}:", Language.TooltipText);
        }

        internal CustomCheckBox UseTooltips => useTooltips;
        internal TextBoxFix Tooltip => tooltip;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The text box scrolls both ways and does not wrap, so each typed line stays on one line
        /// however long it is.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useTooltips = new CustomCheckBox();
            tooltip = new TextBoxFix();
            tooltipLabel = new Label();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useTooltips, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useTooltips, 2);
            tableLayoutPanel1.Controls.Add(tooltipLabel, 0, 1);
            tableLayoutPanel1.SetColumnSpan(tooltipLabel, 2);
            tableLayoutPanel1.Controls.Add(tooltip, 0, 2);
            tableLayoutPanel1.SetColumnSpan(tooltip, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            useTooltips.AutoSize = true;
            useTooltips.Name = "useTooltips";
            useTooltips.TabIndex = 0;
            useTooltips.UseVisualStyleBackColor = true;

            tooltipLabel.Anchor = AnchorStyles.Left;
            tooltipLabel.AutoSize = true;
            tooltipLabel.Name = "tooltipLabel";
            tooltipLabel.TabIndex = 1;

            tooltip.Multiline = true;
            tooltip.ScrollBars = ScrollBars.Both;
            tooltip.WordWrap = false;
            tooltip.Size = new Size(360, 100);
            tooltip.Name = "tooltip";
            tooltip.TabIndex = 2;

            Controls.Add(tableLayoutPanel1);
            Name = "MessagesTooltipTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
