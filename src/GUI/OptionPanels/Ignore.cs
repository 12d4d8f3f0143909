using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.IgnoreTabs;
using ZensaLix.IRC.Client;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels
{
    /// <summary>
    /// Options page for the ignore list. Save writes the [Ignore] section in the form
    /// Options.SaveIgnore writes; the enable switch is written by the options form as UseIgnore.
    /// </summary>
    internal sealed class Ignore : OptionsControl
    {
        private IContainer components;
        private Controls.NewTabControl.NewTabControl tabControl1;
        private readonly IgnoreTab ignoreTab = new IgnoreTab();

        internal Ignore()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();
            ignoreTab.Text = Language.Ignore;
            tabControl1.Tabs.Add(ignoreTab);
            Name = "panel24";
            Reset();
        }

        internal override string Url
        {
            get { return "Ignore_Options"; }
        }

        /// <summary>
        /// Reads the live checkbox, not the stored option.
        /// </summary>
        internal bool UseIgnore
        {
            get { return ignoreTab.UseIgnore.Checked; }
        }

        /// <summary>
        /// The mask is passed straight to the ignore tab.
        /// </summary>
        internal void Open(string mask)
        {
            ignoreTab.Open(mask);
        }

        internal override void Reset()
        {
            ignoreTab.UseIgnore.Checked = true;
            ignoreTab.IgnoreItems.Clear();
            ignoreTab.UpdateItems(-1);
        }

        internal override void LoadCurrent()
        {
            ignoreTab.UseIgnore.Checked = Options.Options.UseIgnore;
            ignoreTab.IgnoreItems.Clear();
            for (int i = 0; i < Options.Options.IgnoreList.Count; i++)
            {
                IgnoreItem item = Options.Options.IgnoreList[i];
                // Each stored item is copied, so edits made on the page reach the stored list only
                // when the options are saved and reloaded.
                var ignoreItem = new IgnoreItem
                {
                    IgnoreFlags = item.IgnoreFlags,
                    Mask = item.Mask,
                    Network = item.Network,
                    AutoRemove = item.AutoRemove,
                    UnsetAfter = item.UnsetAfter,
                    UnsetAt = item.UnsetAt,
                    CaseSensetive = item.CaseSensetive,
                    Regex = item.Regex,
                    MatchText = item.MatchText,
                    Note = item.Note
                };
                ignoreItem.Channels.AddRange(item.Channels.ToArray());
                ignoreTab.IgnoreItems.Add(ignoreItem);
            }
            ignoreTab.UpdateItems(ignoreTab.IgnoreItems.Count > 0 ? 0 : -1);
        }

        internal override string Save()
        {
            var sb = new StringBuilder();
            sb.Append("[Ignore]");
            sb.Append(Environment.NewLine);
            // One line per item, n0 to n(count-1), with the fields in the order LoadIgnore reads:
            // flags, mask, network, auto remove, seconds, unset time in Unix seconds, channels,
            // case, regex, match text and note.
            for (int i = 0; i < ignoreTab.IgnoreItems.Count; i++)
            {
                IgnoreItem item = ignoreTab.IgnoreItems[i];
                sb.Append("n" + i + "=");
                sb.Append(((int)item.IgnoreFlags).ToString() + '¦' + item.Mask + "¦" + item.Network + "¦" + item.AutoRemove + "¦" + item.UnsetAfter + "¦" + Math.Round(Date.DateToUnixTime(item.UnsetAt)) + "¦" + string.Join(",", item.Channels.ToArray()) + "¦" + item.CaseSensetive + "¦" + item.Regex + "¦" + item.MatchText + "¦" + item.Note);
                sb.Append(Environment.NewLine);
            }
            sb.Append(Environment.NewLine);
            return sb.ToString();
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
            tabControl1 = new Controls.NewTabControl.NewTabControl();
            SuspendLayout();

            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new Size(413, 206);
            tabControl1.TabIndex = 0;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new Padding(0);
            Name = "Ignore";
            Size = new Size(413, 206);
            ResumeLayout(false);
        }
    }
}
