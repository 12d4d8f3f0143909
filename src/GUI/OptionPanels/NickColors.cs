/*
 * Builds a nick color settings panel from two tabs: one for per-mask color items and one for
 * random nick colors. Reset writes defaults, LoadCurrent reads from NicklistColors and
 * NicklistBox, and Save writes a [NickColors] section followed by a [Nicks] section with one line
 * per item. The random-color method combo box maps index 0 to None, 1 to Message and 2 to
 * Nicklist; LoadCurrent and RandomNickColorsMethod keep that mapping in both directions. Open lets
 * other code jump to the color entry for a given mask, adding one when none matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.GUI.OptionPanels.NickcolorsTabs;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using NickItemMethod = ZensaLix.Utils.Enums.NickItemMethod;

namespace ZensaLix.GUI.OptionPanels
{
    internal sealed class NickColors : OptionsControl
    {
        private IContainer components;
        private NewTabControl tabControl1;
        /// <summary>
        /// Read once when the panel is created; no control edits it, so Save writes back the value
        /// that was current at construction.
        /// </summary>
        private readonly int randomColorsBrightness = NicklistColors.RandomColorBrightness;
        private readonly RandomNickColorsTab randomNickColorsTab = new RandomNickColorsTab();
        private readonly NickColorsTab nickColorsTab = new NickColorsTab();

        public NickColors()
        {
            Dock = DockStyle.Fill;
            InitializeComponent();
            nickColorsTab.Text = Language.NickColors;
            randomNickColorsTab.Text = Language.RandomNickColors;
            tabControl1.Tabs.Add(nickColorsTab);
            tabControl1.Tabs.Add(randomNickColorsTab);
            Reset();
        }
          
        internal override string Url
        {
            get { return "Nick_Colors_Options"; }
        }

        /// <summary>
        /// Returns the tab's own list, not a copy, so callers see and change the panel's working
        /// items.
        /// </summary>
        internal List<NickItem> NickColorItems
        {
            get { return nickColorsTab.NickColorItems; }
        }

        internal bool UseNickColors
        {
            get { return nickColorsTab.UseNickColors.Checked; }
        }

        /// <summary>
        /// Turns the combo box index into an enum value: 0 gives None, 2 gives Nicklist, and
        /// anything else, including 1 or -1, gives Message.
        /// </summary>
        internal int RandomNickColorsMethod
        {
            get
            {
                switch (randomNickColorsTab.NickcolorMethod.SelectedIndex)
                {
                    case 0:
                        return (int)NickItemMethod.None;
                    case 2:
                        return (int)NickItemMethod.Nicklist;
                    default:
                        return (int)NickItemMethod.Message;
                }
            }
        }

        internal override void Reset()
        {
            nickColorsTab.NickColorItems.Clear();
            nickColorsTab.EntireLine.Checked = false;
            nickColorsTab.UseNickColors.Checked = true;
            nickColorsTab.ShowNickColors.Checked = false;
            randomNickColorsTab.UseRandomNickcolors.Checked = false;
            randomNickColorsTab.RgbColors.Checked = true;
            randomNickColorsTab.UseHostname.Checked = false;
            // Index 1 selects Message as the default method.
            randomNickColorsTab.NickcolorMethod.SelectedIndex = 1;
            nickColorsTab.UpdateItems(-1);
        }

        /// <summary>
        /// Clears the selection, then compares each item's mask with the given one through
        /// Strings.Compare. The first match is selected and opened for editing and the method
        /// returns; if nothing matches, a new entry is added with the mask filled in.
        /// </summary>
        internal void Open(string mask)
        {
            nickColorsTab.ListBox.ClearSelected();
            for (int i = 0; i < nickColorsTab.NickColorItems.Count; i++)
            {
                if (Strings.Compare(nickColorsTab.NickColorItems[i].Mask, mask, true))
                {
                    nickColorsTab.ListBox.SelectedIndex = i;
                    nickColorsTab.EditColor();
                    nickColorsTab.EditNickColor.Focus();
                    return;
                }
            }
            nickColorsTab.AddColor();
            nickColorsTab.EditNickColor.SetMask(mask);
            nickColorsTab.EditNickColor.Focus();
        }

        internal override void LoadCurrent()
        {
            nickColorsTab.EntireLine.Checked = NicklistColors.ColorEntireLine;
            nickColorsTab.UseNickColors.Checked = NicklistColors.UseNickColors;
            nickColorsTab.ShowNickColors.Checked = NicklistColors.ShowNickColors;
            randomNickColorsTab.UseRandomNickcolors.Checked = NicklistColors.UseRandomNickColors;
            randomNickColorsTab.RgbColors.Checked = NicklistColors.UseRgbRandomNickColors;
            randomNickColorsTab.UseHostname.Checked = NicklistBox.UseHostname;
            // Inverse of RandomNickColorsMethod: Message selects 1, Nicklist selects 2, and None
            // or any other value selects 0.
            switch (NicklistColors.NickItemsMethod)
            {
                case NickItemMethod.Message:
                    randomNickColorsTab.NickcolorMethod.SelectedIndex = 1;
                    break;
                case NickItemMethod.Nicklist:
                    randomNickColorsTab.NickcolorMethod.SelectedIndex = 2;
                    break;
                default:
                    randomNickColorsTab.NickcolorMethod.SelectedIndex = 0;
                    break;
            }

            nickColorsTab.NickColorItems.Clear();
            // The tab gets the list returned by CloneNickItems rather than
            // NicklistColors.NickColorItems itself.
            nickColorsTab.NickColorItems = NicklistColors.CloneNickItems(NicklistColors.NickColorItems);
            // Selects the first item when any exist, otherwise -1.
            nickColorsTab.UpdateItems((nickColorsTab.NickColorItems.Count > 0) ? 0 : -1);
        }

        internal override string Save()
        {
            var str = new System.Text.StringBuilder();
            str.Append("[NickColors]");
            str.Append(Environment.NewLine);

            str.Append("UseNickColors=");
            str.Append(nickColorsTab.UseNickColors.Checked);
            str.Append(Environment.NewLine);

            str.Append("NickColors=");
            str.Append(randomNickColorsTab.UseRandomNickcolors.Checked);
            str.Append(Environment.NewLine);

            str.Append("RgbNickColors=");
            str.Append(randomNickColorsTab.RgbColors.Checked);
            str.Append(Environment.NewLine);

            str.Append("RgbNickColorBrightness=");
            str.Append(randomColorsBrightness);
            str.Append(Environment.NewLine);

            str.Append("NickColorsMethod=");
            // Writes the enum's integer value obtained through the index mapping above.
            str.Append(RandomNickColorsMethod);
            str.Append(Environment.NewLine);

            str.Append("NickColorsEntireLine=");
            str.Append(nickColorsTab.EntireLine.Checked);
            str.Append(Environment.NewLine);

            str.Append("NickColorsMessages=");
            str.Append(nickColorsTab.ShowNickColors.Checked);
            str.Append(Environment.NewLine);

            str.Append("UseHostnameColors=");
            str.Append(randomNickColorsTab.UseHostname.Checked);
            str.Append(Environment.NewLine);

            str.Append(Environment.NewLine);
            str.Append("[Nicks]");
            str.Append(Environment.NewLine);

            // Items are keyed n0, n1 and so on by list position, each value built by
            // NicklistColors.BuildNickColorString.
            for (int i = 0; i < nickColorsTab.NickColorItems.Count; i++)
            {
                str.Append("n");
                str.Append(i);
                str.Append('=');
                str.Append(NicklistColors.BuildNickColorString(nickColorsTab.NickColorItems[i]));
                str.Append(Environment.NewLine);
            }

            str.Append(Environment.NewLine);
            return str.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the tab control over the whole panel, grouping the property changes between
        /// SuspendLayout and ResumeLayout(false).
        /// </summary>
        private void InitializeComponent()
        {
            tabControl1 = new NewTabControl();
            SuspendLayout();

            tabControl1.Dock = DockStyle.Fill;
            tabControl1.Location = new Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new Size(413, 191);
            tabControl1.TabIndex = 0;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl1);
            Margin = new Padding(6);
            Name = "NickColors";
            Size = new Size(413, 191);
            ResumeLayout(false);
        }
    }
}
