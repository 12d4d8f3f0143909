/*
 * Builds a page where the user keeps a list of channels and nicks to leave out of monitoring: a
 * label, an editable list box, and Add and Remove buttons in a flow panel. The constructor wires
 * the buttons to the two click handlers, which change only the list's items. Other code reads the
 * list through the ExcludeMonitor property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.MonitorPanelsTabs
{
    /// <summary>
    /// Page of the channels and nicks that are never monitored.
    /// </summary>
    internal class MonitorPanelsExcludeTab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomEditListBox excludeMonitor;
        private Label excludeMonitorLabel;
        private FlowLayoutPanel excludeMonitorButtons;
        private CustomButton excludeMonitorAdd;
        private CustomButton excludeMonitorRemove;

        internal MonitorPanelsExcludeTab()
        {
            AutoScroll = true;
            InitializeComponent();

            excludeMonitorLabel.Text = string.Format("{0}:", Language.DontMonitorTheseChannelsNicks);
            excludeMonitorAdd.Text = Language.Add;
            excludeMonitorAdd.Click += ExcludeMonitorAddClick;
            excludeMonitorRemove.Text = Language.Remove;
            excludeMonitorRemove.Click += ExcludeMonitorRemoveClick;
        }

        internal CustomEditListBox ExcludeMonitor => excludeMonitor;

        /// <summary>
        /// Adds the typed text once; blank text and an entry already in the list are skipped.
        /// </summary>
        private void ExcludeMonitorAddClick(object sender, EventArgs e)
        {
            // Trimming first stores "  #chan " as "#chan", and text made only of spaces counts as
            // blank. When the add is skipped, the typed text stays in the box.
            string text = excludeMonitor.Text.Trim();
            if (text.Length == 0 || excludeMonitor.Items.Contains(text))
            {
                return;
            }
            excludeMonitor.Items.Add(text);
            excludeMonitor.Text = string.Empty;
        }

        private void ExcludeMonitorRemoveClick(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so a click then changes nothing;
            // otherwise only the selected entry is removed.
            if (excludeMonitor.SelectedIndex > -1)
            {
                excludeMonitor.Items.RemoveAt(excludeMonitor.SelectedIndex);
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
            excludeMonitor = new CustomEditListBox();
            excludeMonitorLabel = new Label();
            excludeMonitorButtons = new FlowLayoutPanel();
            excludeMonitorAdd = new CustomButton();
            excludeMonitorRemove = new CustomButton();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(excludeMonitorLabel, 0, 0);
            tableLayoutPanel1.SetColumnSpan(excludeMonitorLabel, 2);
            tableLayoutPanel1.Controls.Add(excludeMonitor, 0, 1);
            tableLayoutPanel1.SetColumnSpan(excludeMonitor, 2);
            tableLayoutPanel1.Controls.Add(excludeMonitorButtons, 0, 2);
            tableLayoutPanel1.SetColumnSpan(excludeMonitorButtons, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.TabIndex = 0;

            excludeMonitorLabel.Anchor = AnchorStyles.Left;
            excludeMonitorLabel.AutoSize = true;
            excludeMonitorLabel.Name = "excludeMonitorLabel";
            excludeMonitorLabel.TabIndex = 0;

            excludeMonitor.Size = new Size(260, 120);
            excludeMonitor.Name = "excludeMonitor";
            excludeMonitor.TabIndex = 1;

            excludeMonitorAdd.AutoSize = true;
            excludeMonitorAdd.Name = "excludeMonitorAdd";
            excludeMonitorAdd.TabIndex = 2;
            excludeMonitorAdd.UseVisualStyleBackColor = true;

            excludeMonitorRemove.AutoSize = true;
            excludeMonitorRemove.Name = "excludeMonitorRemove";
            excludeMonitorRemove.TabIndex = 3;
            excludeMonitorRemove.UseVisualStyleBackColor = true;

            excludeMonitorButtons.AutoSize = true;
            excludeMonitorButtons.Controls.Add(excludeMonitorAdd);
            excludeMonitorButtons.Controls.Add(excludeMonitorRemove);
            excludeMonitorButtons.Name = "excludeMonitorButtons";
            excludeMonitorButtons.TabIndex = 4;

            Controls.Add(tableLayoutPanel1);
            Name = "MonitorPanelsExcludeTab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
