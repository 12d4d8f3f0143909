/*
 * Builds the page of scrolling options: a scrollbar mode list, a list for how far the mouse wheel
 * scrolls, and check boxes for the scroll icon and for scrolling while typing. InitializeComponent
 * creates and places the controls. The constructor then sets the texts and fills both lists. The
 * properties expose the controls so their selected index and checked state can be read and
 * written.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MessagesPanels
{
    /// <summary>
    /// Page of the scrolling options. ShowScrollbars index 0 shows the scrollbar, 1 hides it and 2
    /// hides it automatically.
    /// </summary>
    internal class MessagesScrollTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomComboBox showScrollbars;
        private Label showScrollbarsLabel;
        private CustomComboBox mouseScrollLines;
        private Label mouseScrollLinesLabel;
        private CustomCheckBox showScrollIcon;
        private CustomCheckBox autoScrollWhenTyping;

        internal MessagesScrollTab()
        {
            AutoScroll = true;
            InitializeComponent();

            showScrollbarsLabel.Text = string.Format("{0}:", Language.ShowScrollbar);
            // These three adds set the indexes 0, 1 and 2 that the class summary describes, so
            // their order must stay.
            showScrollbars.Items.Add(Language.Show);
            showScrollbars.Items.Add(Language.Hide);
            showScrollbars.Items.Add(Language.Autohide);
            mouseScrollLinesLabel.Text = string.Format("{0}:", Language.MouseWheelScrolls);
            // Index 0 uses the system setting; index n scrolls n lines.
            mouseScrollLines.Items.Add(Language.Default);
            // Adds "1" to "20", giving 21 items with Default at index 0, so the item at index 7
            // reads "7".
            for (int i = 1; i <= 20; i++)
            {
                mouseScrollLines.Items.Add(i.ToString());
            }
            showScrollIcon.Text = Language.ShowScrollIconWhenScrolledUp;
            autoScrollWhenTyping.Text = Language.ScrollMessagesWhenTyping;
        }

        internal CustomComboBox ShowScrollbars => showScrollbars;
        internal CustomComboBox MouseScrollLines => mouseScrollLines;
        internal CustomCheckBox ShowScrollIcon => showScrollIcon;
        internal CustomCheckBox AutoScrollWhenTyping => autoScrollWhenTyping;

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
            showScrollbars = new CustomComboBox();
            showScrollbarsLabel = new Label();
            mouseScrollLines = new CustomComboBox();
            mouseScrollLinesLabel = new Label();
            showScrollIcon = new CustomCheckBox();
            autoScrollWhenTyping = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(showScrollbarsLabel, 0, 0);
            tableLayoutPanel1.Controls.Add(showScrollbars, 1, 0);
            tableLayoutPanel1.Controls.Add(mouseScrollLinesLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(mouseScrollLines, 1, 1);
            tableLayoutPanel1.Controls.Add(showScrollIcon, 0, 2);
            tableLayoutPanel1.SetColumnSpan(showScrollIcon, 2);
            tableLayoutPanel1.Controls.Add(autoScrollWhenTyping, 0, 3);
            tableLayoutPanel1.SetColumnSpan(autoScrollWhenTyping, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 4;
            tableLayoutPanel1.TabIndex = 0;

            showScrollbarsLabel.Anchor = AnchorStyles.Left;
            showScrollbarsLabel.AutoSize = true;
            showScrollbarsLabel.Name = "showScrollbarsLabel";
            showScrollbarsLabel.TabIndex = 0;

            showScrollbars.DropDownStyle = ComboBoxStyle.DropDownList;
            showScrollbars.FormattingEnabled = true;
            showScrollbars.Size = new Size(220, 21);
            showScrollbars.Name = "showScrollbars";
            showScrollbars.TabIndex = 1;

            mouseScrollLinesLabel.Anchor = AnchorStyles.Left;
            mouseScrollLinesLabel.AutoSize = true;
            mouseScrollLinesLabel.Name = "mouseScrollLinesLabel";
            mouseScrollLinesLabel.TabIndex = 2;

            mouseScrollLines.DropDownStyle = ComboBoxStyle.DropDownList;
            mouseScrollLines.FormattingEnabled = true;
            mouseScrollLines.Size = new Size(220, 21);
            mouseScrollLines.Name = "mouseScrollLines";
            mouseScrollLines.TabIndex = 3;

            showScrollIcon.AutoSize = true;
            showScrollIcon.Name = "showScrollIcon";
            showScrollIcon.TabIndex = 4;
            showScrollIcon.UseVisualStyleBackColor = true;

            autoScrollWhenTyping.AutoSize = true;
            autoScrollWhenTyping.Name = "autoScrollWhenTyping";
            autoScrollWhenTyping.TabIndex = 5;
            autoScrollWhenTyping.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "MessagesScrollTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
