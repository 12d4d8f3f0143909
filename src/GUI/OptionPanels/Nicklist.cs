/*
 * Builds the nicklist page of the options dialog by placing three tab pages in one tab control.
 * Reset fills their controls with defaults, LoadCurrent fills them from the live NicklistBox and
 * WindowOptions values, and Save turns the controls back into a [Nicklist] section of Key=Value
 * lines. Save reads the controls as they stand, so its output reflects whichever of Reset or
 * LoadCurrent ran last plus any edits made since. The autohide include and exclude lists and the
 * mouse drag setting have no control on these tabs; they are carried in fields and written out
 * exactly as they were captured.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.NicklistTabs;
using ZensaLix.Options;
using ZensaLix.Properties;

namespace ZensaLix.GUI.OptionPanels
{
    internal sealed class Nicklist : OptionsControl
    {
        private IContainer components;
        private ZensaLix.GUI.Controls.NewTabControl.NewTabControl tabControl1;

        /// <summary>
        /// The tab pages are created by their field initializers before the constructor body runs,
        /// so the constructor can set their captions and add them to the tab control.
        /// </summary>
        private readonly NicklistTab nicklistTab = new NicklistTab();
        private readonly NicklistUserCountTab nicklistUserCountTab = new NicklistUserCountTab();
        private readonly NicklistTooltipsTab nicklistTooltipsTab = new NicklistTooltipsTab();

        /// <summary>
        /// Read once when the panel is constructed, and no control on these tabs edits it, so Save
        /// writes back the value NicklistBox held at construction time.
        /// </summary>
        private readonly bool mouseDragSelect = NicklistBox.MouseDragSelect;

        /// <summary>
        /// Hold each autohide channel list as a single string joined with Constants.SepChar, so
        /// Save can write it unchanged; after Reset both are empty, so a save after Reset writes
        /// both keys with empty values.
        /// </summary>
        private string includeAutohide = string.Empty;
        private string excludeAutohide = string.Empty;

        internal Nicklist()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();

            // Captions come from the Language resources and are set before the pages are added to
            // the tab control.
            nicklistTab.Text = Language.Nicklist;
            nicklistUserCountTab.Text = Language.UserCount;
            nicklistTooltipsTab.Text = Language.Tooltips;

            // The pages are added in a fixed order, which is also the order they hold in the Tabs
            // collection.
            tabControl1.Tabs.Add(nicklistTab);
            tabControl1.Tabs.Add(nicklistUserCountTab);
            tabControl1.Tabs.Add(nicklistTooltipsTab);

            // InitializeComponent already set Name to "Nicklist"; this later assignment replaces
            // it, so the panel's final Name is "panel16".
            Name = "panel16";
            // Puts every control into its default state, so the panel holds valid values even if
            // LoadCurrent is never called.
            Reset();
        }

        internal override string Url => "Nicklist_Options"; 

        /// <summary>
        /// The defaults here are saved as they stand: Position index 0 is the Right entry in
        /// LoadCurrent's mapping, so a freshly reset panel saves NicklistPos=0 and
        /// NicklistSize=110.
        /// </summary>
        internal override void Reset()
        {
            includeAutohide = string.Empty;
            excludeAutohide = string.Empty;

            nicklistTab.NicklistSize.Value = 110;
            nicklistTab.Position.SelectedIndex = 0;
            nicklistTab.AutoHideInterval.Value = 800;
            nicklistTab.MultiSelect.Checked = false;
            nicklistTab.Sort.SelectedIndex = 0;
            nicklistTab.StripPrefix.Checked = false;
            nicklistTab.YourPrefix.Checked = true;
            nicklistTab.Buttons.Checked = false;
            nicklistTab.Autohide.Checked = false;
            nicklistTab.ColorPrefix.Checked = true;
            nicklistTab.Spacing.Value = 0;
            nicklistTab.LockNicklist.Checked = false;
            nicklistTab.ShowScrollbar.SelectedIndex = 0;
            nicklistTab.NicklistPrioHeight.Checked = false;

            nicklistUserCountTab.ShowUserCount.Checked = false;
            nicklistUserCountTab.UserCountText.Text = string.Empty;

            nicklistTooltipsTab.ShowTooltips.Checked = false;
            nicklistTooltipsTab.Tooltip.Text = "$1";
        }

        internal override void LoadCurrent()
        {
            // Joins the live lists with the separator character; for example, entries A and B
            // become A, then SepChar, then B, and an empty list becomes an empty string.
            excludeAutohide = string.Join(Constants.SepChar.ToString(), NicklistBox.ExcludeAutohide.ToArray());
            includeAutohide = string.Join(Constants.SepChar.ToString(), NicklistBox.IncludeAutohide.ToArray());
            nicklistTab.NicklistSize.Value = WindowOptions.NicklistSize;
            // Maps the position enum to combo indexes 0 for Right, 1 for Left and 2 for Off; any
            // other value matches no case, so the combo keeps the index it already had.
            switch (NicklistBox.NicklistDefaultPos)
            {
                case WindowOptions.NicklistPos.Right:
                    nicklistTab.Position.SelectedIndex = 0;
                    break;
                case WindowOptions.NicklistPos.Left:
                    nicklistTab.Position.SelectedIndex = 1;

                    break;
                case WindowOptions.NicklistPos.Off:
                    nicklistTab.Position.SelectedIndex = 2;
                    break;
            }
            nicklistTab.AutoHideInterval.Value = NicklistBox.AutoHideInterval;
            nicklistTab.MultiSelect.Checked = NicklistBox.NicklistMultiSelect;
            // Sort and ShowScrollbar take the stored integers directly as combo indexes, so each
            // stored value must be a valid item index for its combo.
            nicklistTab.Sort.SelectedIndex = NicklistBox.NicklistSort;
            nicklistTab.StripPrefix.Checked = NicklistBox.NicklistStripPrefix;
            nicklistTab.YourPrefix.Checked = NicklistBox.NicklistYouFollow;
            nicklistTab.Buttons.Checked = NicklistBox.NicklistShowButtons;
            nicklistTab.Autohide.Checked = NicklistBox.NicklistAutoHide;
            nicklistTab.ColorPrefix.Checked = NicklistBox.NicklistColorPrefix;
            nicklistTab.Spacing.Value = NicklistBox.ExtraHeight;
            nicklistTab.LockNicklist.Checked = NicklistBox.LockNicklist;
            nicklistTab.ShowScrollbar.SelectedIndex = NicklistBox.ShowScrollbar;
            nicklistTab.NicklistPrioHeight.Checked = NicklistBox.PrioritizeHeight;
            nicklistUserCountTab.ShowUserCount.Checked = NicklistBox.ShowUserCount;
            nicklistUserCountTab.UserCountText.Text = NicklistBox.UserCountText;
            nicklistTooltipsTab.ShowTooltips.Checked = NicklistBox.ShowTooltip;
            nicklistTooltipsTab.Tooltip.Text = NicklistBox.TooltipText;
        }

        /// <summary>
        /// Builds the section as "[Nicklist]" followed by one Key=Value line per setting.
        /// StringBuilder.Append writes checkboxes as True or False and combos as their selected
        /// index.
        /// </summary>
        internal override string Save()
        {
            var sb = new StringBuilder();

            var tooltip = string.Empty;
            // Only the first line of the tooltip box is kept, because each setting must occupy a
            // single line; for example, a box holding "first" and then "second" on the next line
            // saves as NicklistTooltip=first. A box with no lines saves an empty value.
            if (nicklistTooltipsTab.Tooltip.Lines != null && nicklistTooltipsTab.Tooltip.Lines.Length != 0)
            {
                tooltip = nicklistTooltipsTab.Tooltip.Lines[0];
            }

            sb.Append("[Nicklist]");
            sb.Append(Environment.NewLine);
            sb.Append("NicklistSort=");
            sb.Append(nicklistTab.Sort.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistStrip=");
            sb.Append(nicklistTab.StripPrefix.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistYourPre=");
            sb.Append(nicklistTab.YourPrefix.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistPos=");
            // Writes the raw index, in the same order that LoadCurrent uses: 0 for Right, 1 for
            // Left, 2 for Off.
            sb.Append(nicklistTab.Position.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistSize=");
            sb.Append(nicklistTab.NicklistSize.Value);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistMulti=");
            sb.Append(nicklistTab.MultiSelect.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistButtons=");
            sb.Append(nicklistTab.Buttons.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistShowScrollbar=");
            sb.Append(nicklistTab.ShowScrollbar.SelectedIndex);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistAutohide=");
            sb.Append(nicklistTab.Autohide.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistAutohideInterval=");
            sb.Append(nicklistTab.AutoHideInterval.Value);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistColorPrefix=");
            sb.Append(nicklistTab.ColorPrefix.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistShowTooltips=");
            sb.Append(nicklistTooltipsTab.ShowTooltips.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistTooltip=");
            sb.Append(tooltip);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistUserCount=");
            sb.Append(nicklistUserCountTab.UserCountText.Text);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistSpacing=");
            sb.Append(nicklistTab.Spacing.Value);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistLock=");
            sb.Append(nicklistTab.LockNicklist.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistShowUserCount=");
            sb.Append(nicklistUserCountTab.ShowUserCount.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistMouseDragSelect=");
            // Written from the value captured at construction, not from any control.
            sb.Append(mouseDragSelect);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistPrioHeight=");
            sb.Append(nicklistTab.NicklistPrioHeight.Checked);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistAutohideExclude=");
            // The joined lists from LoadCurrent are written as they are, or written empty after
            // Reset.
            sb.Append(excludeAutohide);
            sb.Append(Environment.NewLine);
            sb.Append("NicklistAutohideInclude=");
            sb.Append(includeAutohide);
            sb.Append(Environment.NewLine);
            // A second newline leaves an empty line after the section's last key.
            sb.Append(Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// Disposes the designer container only when called from Dispose() rather than from the
        /// finalizer, then lets the base class release the control and its children.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up the tab control inside SuspendLayout and ResumeLayout so that layout runs only
        /// once, after the tab control has been added and the panel has been sized.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl1 = new ZensaLix.GUI.Controls.NewTabControl.NewTabControl();
            SuspendLayout();

            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new Size(413, 212);
            tabControl1.TabIndex = 0;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new Padding(0);
            Name = "Nicklist";
            Size = new Size(413, 212);
            ResumeLayout(false);
        }
    }
}
