/*
 * Options panel with one tab that edits a list of tab color items and an on/off switch, loaded
 * from Options.TabColors by LoadCurrent and written as INI-style text by Save.
 */
using System;
using System.Text;
using ZensaLix;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.TabColorsTabs;
using ZensaLix.Options;

namespace ZensaLix.GUI.OptionPanels {
	internal sealed partial class TabColors : OptionsControl {
		readonly TabColorsTab _tabColorsTab = new TabColorsTab();

		internal TabColors() {
			Dock = System.Windows.Forms.DockStyle.Fill;

			InitializeComponent();

			_tabColorsTab.Text = Language.TabColors;
			tabControl1.Tabs.Add(_tabColorsTab);

			Name = "panel37";

			Reset();
		}

		internal override string Url { get { return "Tab_Colors_Options"; } }

		internal override void Reset() {
			_tabColorsTab.TabColorItems.Clear();
			_tabColorsTab.UseTabColors.Checked = true;
			// -1 is the index passed for an empty list; LoadCurrent passes 0 instead when at least
			// one item exists.
			_tabColorsTab.UpdateItems(-1);
		}

		internal override void LoadCurrent() {
            _tabColorsTab.UseTabColors.Checked = ZensaLix.Options.TabColors.UseTabColors;
			_tabColorsTab.TabColorItems.Clear();
			// Assigns the list returned by CloneTabColorItems in place of the tab's current list.
			_tabColorsTab.TabColorItems = ZensaLix.Options.TabColors.CloneTabColorItems(ZensaLix.Options.TabColors.TabColorsList);
			_tabColorsTab.UpdateItems(_tabColorsTab.TabColorItems.Count > 0 ? 0 : -1);
		}

		internal override string Save() {
			var sb = new StringBuilder();

            sb.Append("[TabColors]");
            sb.Append(Environment.NewLine);
            sb.Append("UseTabColors=" + _tabColorsTab.UseTabColors.Checked.ToString());
            sb.Append(Environment.NewLine); sb.Append(Environment.NewLine);

			sb.Append("[TabColorItems]");
			sb.Append(Environment.NewLine);

			// Each item becomes n<i>=<BuildTabColorString result>, numbered from 0 in list order.
			for (int i = 0; i < _tabColorsTab.TabColorItems.Count; i++) {
				sb.Append("n"); sb.Append(i); sb.Append('=');
				sb.Append(ZensaLix.Options.TabColors.BuildTabColorString(_tabColorsTab.TabColorItems[i]));
				sb.Append(Environment.NewLine);
			}

			sb.Append(Environment.NewLine);

			return sb.ToString();
		}
	}
}
