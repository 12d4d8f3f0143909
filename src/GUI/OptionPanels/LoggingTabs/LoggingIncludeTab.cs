/*
 * Builds the options page that edits a list of always-logged channels and users: an editable list
 * box, a label above it and Add and Remove buttons below. Button clicks change the list's items
 * directly, and the owning panel loads and reads the entries through the LoggingInclude property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.LoggingTabs
{
    /// <summary>
    /// Page of the channels and users that are always logged.
    /// </summary>
    internal class LoggingIncludeTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomEditListBox loggingInclude;
        private Label loggingIncludeLabel;
        private FlowLayoutPanel loggingIncludeButtons;
        private CustomButton loggingIncludeAdd;
        private CustomButton loggingIncludeRemove;

        internal LoggingIncludeTab()
        {
            AutoScroll = true;
            // Must run first, because the lines after it set texts and handlers on controls it
            // creates.
            InitializeComponent();

            loggingIncludeLabel.Text = string.Format("{0}:", Language.Alwayslogchannelsusers);
            loggingIncludeAdd.Text = Language.Add;
            loggingIncludeAdd.Click += LoggingIncludeAddClick;
            loggingIncludeRemove.Text = Language.Remove;
            loggingIncludeRemove.Click += LoggingIncludeRemoveClick;
        }

        internal CustomEditListBox LoggingInclude => loggingInclude;

        /// <summary>
        /// Adds the typed text once; blank text and an entry already in the list are skipped.
        /// </summary>
        private void LoggingIncludeAddClick(object sender, EventArgs e)
        {
            // Input is trimmed before both the blank check and the duplicate check, so ' #a ' and
            // '#a' count as one entry.
            string text = loggingInclude.Text.Trim();
            if (text.Length == 0 || loggingInclude.Items.Contains(text))
            {
                return;
            }
            loggingInclude.Items.Add(text);
            // Clearing follows a successful add only; skipped input stays for the user to correct.
            loggingInclude.Text = string.Empty;
        }

        private void LoggingIncludeRemoveClick(object sender, EventArgs e)
        {
            // Removes only the selected entry; with no selection the index is -1 and the click
            // does nothing.
            if (loggingInclude.SelectedIndex > -1)
            {
                loggingInclude.Items.RemoveAt(loggingInclude.SelectedIndex);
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

        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            loggingInclude = new CustomEditListBox();
            loggingIncludeLabel = new Label();
            loggingIncludeButtons = new FlowLayoutPanel();
            loggingIncludeAdd = new CustomButton();
            loggingIncludeRemove = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(loggingIncludeLabel, 0, 0);
            tableLayoutPanel1.SetColumnSpan(loggingIncludeLabel, 2);
            tableLayoutPanel1.Controls.Add(loggingInclude, 0, 1);
            tableLayoutPanel1.SetColumnSpan(loggingInclude, 2);
            tableLayoutPanel1.Controls.Add(loggingIncludeButtons, 0, 2);
            tableLayoutPanel1.SetColumnSpan(loggingIncludeButtons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            loggingIncludeLabel.Anchor = AnchorStyles.Left;
            loggingIncludeLabel.AutoSize = true;
            loggingIncludeLabel.Name = "loggingIncludeLabel";
            loggingIncludeLabel.TabIndex = 0;

            loggingInclude.Size = new Size(260, 120);
            loggingInclude.Name = "loggingInclude";
            loggingInclude.TabIndex = 1;

            loggingIncludeAdd.AutoSize = true;
            loggingIncludeAdd.Name = "loggingIncludeAdd";
            loggingIncludeAdd.TabIndex = 2;
            loggingIncludeAdd.UseVisualStyleBackColor = true;

            loggingIncludeRemove.AutoSize = true;
            loggingIncludeRemove.Name = "loggingIncludeRemove";
            loggingIncludeRemove.TabIndex = 3;
            loggingIncludeRemove.UseVisualStyleBackColor = true;

            loggingIncludeButtons.AutoSize = true;
            loggingIncludeButtons.Controls.Add(loggingIncludeAdd);
            loggingIncludeButtons.Controls.Add(loggingIncludeRemove);
            loggingIncludeButtons.Name = "loggingIncludeButtons";
            loggingIncludeButtons.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "LoggingIncludeTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
