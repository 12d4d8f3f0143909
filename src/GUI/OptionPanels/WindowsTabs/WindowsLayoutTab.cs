/*
 * Builds the window layout options page: five check boxes and one drop-down list, each on its own
 * row of a two-column table and spanning both columns. InitializeComponent creates the controls,
 * so it must run before the constructor sets captions and fills the list. The list is DropDownList
 * style, so only the two entries added here can be chosen. Other code reaches every control
 * through the read-only properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.WindowsTabs
{
    /// <summary>
    /// Page of the window layout options. RemoveSavedWindowsInterval index 0 removes saved
    /// windows unused for a year and 1 for a month.
    /// </summary>
    internal class WindowsLayoutTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox ircMaximized;
        private CustomCheckBox minimizeMdi;
        private CustomCheckBox saveMainWwin;
        private CustomCheckBox saveChannelWindows;
        private CustomCheckBox removeSavedWindows;
        private CustomComboBox removeSavedWindowsInterval;

        internal WindowsLayoutTab()
        {
            AutoScroll = true;
            InitializeComponent();

            ircMaximized.Text = Language.StartZensaLixWithMaximizedWindows;
            minimizeMdi.Text = Language.MinimizeWindowsWhenPressingXCloseButton;
            saveMainWwin.Text = Language.SaveAndRestoreMainwindowSizePosition;
            saveChannelWindows.Text = Language.SaveAndRestoreWindowSizePositions;
            removeSavedWindows.Text = Language.RemoveUnusedSavedWindows;
            // Item order fixes what each index means, so inserting or reordering entries would
            // shift the meaning of an index read elsewhere.
            removeSavedWindowsInterval.Items.Add("365 " + Language.Days);
            removeSavedWindowsInterval.Items.Add("31 " + Language.Days);
        }

        internal CustomCheckBox IrcMaximized => ircMaximized;
        internal CustomCheckBox MinimizeMdi => minimizeMdi;
        internal CustomCheckBox SaveMainWwin => saveMainWwin;
        internal CustomCheckBox SaveChannelWindows => saveChannelWindows;
        internal CustomCheckBox RemoveSavedWindows => removeSavedWindows;
        internal CustomComboBox RemoveSavedWindowsInterval => removeSavedWindowsInterval;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while the rows are placed and resumed at the end. RowCount 6 matches
        /// the rows 0 to 5 used, and TabIndex runs 0 to 5 in the same top-to-bottom order.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            ircMaximized = new CustomCheckBox();
            minimizeMdi = new CustomCheckBox();
            saveMainWwin = new CustomCheckBox();
            saveChannelWindows = new CustomCheckBox();
            removeSavedWindows = new CustomCheckBox();
            removeSavedWindowsInterval = new CustomComboBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(ircMaximized, 0, 0);
            tableLayoutPanel1.SetColumnSpan(ircMaximized, 2);
            tableLayoutPanel1.Controls.Add(minimizeMdi, 0, 1);
            tableLayoutPanel1.SetColumnSpan(minimizeMdi, 2);
            tableLayoutPanel1.Controls.Add(saveMainWwin, 0, 2);
            tableLayoutPanel1.SetColumnSpan(saveMainWwin, 2);
            tableLayoutPanel1.Controls.Add(saveChannelWindows, 0, 3);
            tableLayoutPanel1.SetColumnSpan(saveChannelWindows, 2);
            tableLayoutPanel1.Controls.Add(removeSavedWindows, 0, 4);
            tableLayoutPanel1.SetColumnSpan(removeSavedWindows, 2);
            tableLayoutPanel1.Controls.Add(removeSavedWindowsInterval, 0, 5);
            tableLayoutPanel1.SetColumnSpan(removeSavedWindowsInterval, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.TabIndex = 0;

            ircMaximized.AutoSize = true;
            ircMaximized.Name = "ircMaximized";
            ircMaximized.TabIndex = 0;
            ircMaximized.UseVisualStyleBackColor = true;

            minimizeMdi.AutoSize = true;
            minimizeMdi.Name = "minimizeMdi";
            minimizeMdi.TabIndex = 1;
            minimizeMdi.UseVisualStyleBackColor = true;

            saveMainWwin.AutoSize = true;
            saveMainWwin.Name = "saveMainWwin";
            saveMainWwin.TabIndex = 2;
            saveMainWwin.UseVisualStyleBackColor = true;

            saveChannelWindows.AutoSize = true;
            saveChannelWindows.Name = "saveChannelWindows";
            saveChannelWindows.TabIndex = 3;
            saveChannelWindows.UseVisualStyleBackColor = true;

            removeSavedWindows.AutoSize = true;
            removeSavedWindows.Name = "removeSavedWindows";
            removeSavedWindows.TabIndex = 4;
            removeSavedWindows.UseVisualStyleBackColor = true;

            removeSavedWindowsInterval.DropDownStyle = ComboBoxStyle.DropDownList;
            removeSavedWindowsInterval.FormattingEnabled = true;
            removeSavedWindowsInterval.Size = new Size(220, 21);
            removeSavedWindowsInterval.Name = "removeSavedWindowsInterval";
            removeSavedWindowsInterval.TabIndex = 5;

            Controls.Add(tableLayoutPanel1);
            Name = "WindowsLayoutTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
