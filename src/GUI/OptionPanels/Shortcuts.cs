/*
 * Options panel for keyboard, mouse and custom shortcuts, each shown in a DataTable-backed tab and
 * written out as INI-style text. Reset and LoadCurrent both refill the keyboard and mouse tables
 * through InitShortcuts and InitMouseShortcuts, from the default dictionaries or from
 * Options.Shortcuts; custom shortcuts come only from Options.Shortcuts.CustomShortcuts. The two
 * default dictionaries are handed to Options.Shortcuts by Reset and read by Save and the font
 * helpers, which skip or bold entries depending on whether they match their default.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels.ShortcutsTabs;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI.OptionPanels {
    sealed partial class Shortcuts : OptionsControl {
        private readonly ShortcutsTab _shortcutsTab;
        private readonly MouseShortcutsTab _mouseShortcutsTab;
        private readonly CustomShortcutsTab _customShortcutsTab;

        /// <summary>
        /// Save and ChangeCellFont index this directly by each row's enum value, so a DataTable1
        /// row whose value has no entry here throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Options.Shortcuts.GlobalShortcutsEnum, Keys> _defaultShortcuts = new Dictionary<Options.Shortcuts.GlobalShortcutsEnum, Keys>();
        /// <summary>
        /// Same role for the mouse table, DataTable3, used by Save and ChangeMouseCellFont.
        /// </summary>
        private readonly Dictionary<Options.Shortcuts.MouseShortcutsEnum, Options.Shortcuts.MouseKeyTypes> _defaultMouseShortcuts = new Dictionary<Options.Shortcuts.MouseShortcutsEnum, Options.Shortcuts.MouseKeyTypes>();


        internal Shortcuts() {
            Dock = DockStyle.Fill;

            InitializeComponent();

            _shortcutsTab = new ShortcutsTab(this);
            _mouseShortcutsTab = new MouseShortcutsTab(this);
            _customShortcutsTab = new CustomShortcutsTab(this);

            _shortcutsTab.Text = Language.Shortcuts;
            _mouseShortcutsTab.Text = Language.Mouse;
            _customShortcutsTab.Text = Language.CustomShortcuts;

            tabControl1.Tabs.Add(_shortcutsTab);
            tabControl1.Tabs.Add(_mouseShortcutsTab);
            tabControl1.Tabs.Add(_customShortcutsTab);

            // Runs here so the tables and the default dictionaries are set up before Save or the
            // font helpers read them.
            Reset();
        }

        internal DataGridView DataGridView2 { get { return _customShortcutsTab.DataGridView2; } }

        internal DataTable DataTable1 { get { return _shortcutsTab.DataTable1; } }

        internal DataTable DataTable2 { get { return _customShortcutsTab.DataTable2; } }

        internal Dictionary<Options.Shortcuts.GlobalShortcutsEnum, Keys> DefaultShortcuts { get { return _defaultShortcuts; } }

        internal Dictionary<Options.Shortcuts.MouseShortcutsEnum, Options.Shortcuts.MouseKeyTypes> DefaultMouseShortcuts { get { return _defaultMouseShortcuts; } }

        internal override string Url { get { return "Shortcuts_Options"; } }

        internal override void Reset() {
            // The grid is built from the same dictionary just passed to
            // Options.Shortcuts.InitShortcuts, so right after a reset every row equals its default
            // and nothing shows as changed.
            ZensaLix.Options.Shortcuts.InitShortcuts(_defaultShortcuts);
            InitShortcuts(_defaultShortcuts);

            ZensaLix.Options.Shortcuts.InitMouseShortcuts(_defaultMouseShortcuts);
            InitMouseShortcuts(_defaultMouseShortcuts);
            // Custom shortcuts have no defaults, so resetting only empties their table.
            _customShortcutsTab.DataTable2.Clear();
        }

        internal override void LoadCurrent() {
            InitShortcuts(ZensaLix.Options.Shortcuts.GlobalShortcuts);
            InitMouseShortcuts(ZensaLix.Options.Shortcuts.MouseShortcuts);
            _customShortcutsTab.DataTable2.Clear();
            for (int i = 0; i < ZensaLix.Options.Shortcuts.CustomShortcuts.Count; i++) {
                var cShort = ZensaLix.Options.Shortcuts.CustomShortcuts[i];
                // Row columns are command, raw Keys, display text, context as an int and context
                // name; Save reads the command through the Language.Command column and the context
                // through "ContextVal".
                _customShortcutsTab.DataTable2.Rows.Add(cShort.Command, cShort.Keys, Options.Shortcuts.GetKeyText(cShort.Keys), (int)cShort.ShortcutContext, cShort.ShortcutContext.ToString());
            }
        }

        internal override string Save() {
            var sb = new StringBuilder();

            sb.Append("[GlobalShortcuts]");
            sb.Append(Environment.NewLine);

            int count = 0;
            // Iterates Rows rather than the sorted DefaultView, and n-numbers count only written
            // rows: if just the second of three rows differs from its default, it is written as
            // n0.
            foreach (DataRow row in _shortcutsTab.DataTable1.Rows) {
                var type = (Options.Shortcuts.GlobalShortcutsEnum)row["NameEnum"];
                var keys = (Keys)row["ShortcutVal"];

                // Don't save default shortcuts
                if (_defaultShortcuts[type] == keys)
                    continue;

                // Line format is n<index>=<enum int>¦<Keys int>.
                sb.Append("n" + count + "=" + (int)type + "¦" + (int)keys);
                sb.Append(Environment.NewLine);
                count++;
            }

            sb.Append(Environment.NewLine);

            sb.Append("[Shortcuts]");
            sb.Append(Environment.NewLine);
            count = 0;
            // Every custom row is written, with no default comparison, as n<index>=<command>¦<Keys
            // int>¦<context int>.
            foreach (DataRow row in _customShortcutsTab.DataTable2.Rows) {
                var tCommand = row[Language.Command].ToString();
                var tKeys = (Keys)row["ShortcutVal"];
                var tPos = Num.ToInt(row["ContextVal"].ToString());
                sb.Append("n" + count + "=" + tCommand + "¦" + (int)tKeys + "¦" + tPos);
                sb.Append(Environment.NewLine);
                count++;
            }

            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);

            sb.Append("[ContextShortcuts]");
            sb.Append(Environment.NewLine);
            count = 0;

            // Mouse entries follow the same skip-if-default rule, with numbering restarting at
            // zero.
            foreach (DataRow row in _mouseShortcutsTab.DataTable3.Rows) {
                var type = (Options.Shortcuts.MouseShortcutsEnum)row["NameEnum"];
                var keytype = (Options.Shortcuts.MouseKeyTypes)row["ShortcutVal"];

                // Don't save default shortcuts
                if (_defaultMouseShortcuts[type] == keytype)
                    continue;

                sb.Append("n" + count + "=" + (int)type + "¦" + (int)keytype);
                sb.Append(Environment.NewLine);
                count++;
            }

            sb.Append(Environment.NewLine);

            return sb.ToString();
        }

        private void InitShortcuts(Dictionary<Options.Shortcuts.GlobalShortcutsEnum, Keys> shortcuts) {
            _shortcutsTab.DataTable1.Rows.Clear();

            foreach (Options.Shortcuts.GlobalShortcutsEnum gs in shortcuts.Keys) {
                // Column order is enum value, display name, Keys value and key text; Save and the
                // font helpers read the enum and key by the names "NameEnum" and "ShortcutVal".
                _shortcutsTab.DataTable1.Rows.Add(gs, ZensaLix.Options.Shortcuts.GetText(gs),
                    shortcuts[gs], Options.Shortcuts.GetKeyText(shortcuts[gs]));
            }

            // The sort applies to the view only, so the grid lists rows by name while Rows keeps
            // the order they were added in.
            _shortcutsTab.DataTable1.DefaultView.Sort = Language.Name + " ASC";
        }

        private void InitMouseShortcuts(Dictionary<Options.Shortcuts.MouseShortcutsEnum, Options.Shortcuts.MouseKeyTypes> shortcuts) {
            _mouseShortcutsTab.DataTable3.Clear();
            foreach (Options.Shortcuts.MouseShortcutsEnum gs in shortcuts.Keys) {
                // The fifth column is the area label from GetMouse, chosen by the enum's integer
                // value.
                _mouseShortcutsTab.DataTable3.Rows.Add(gs, MouseShortcutsTab.GetLang(gs),
                    shortcuts[gs], Options.Shortcuts.MouseKeysToText(shortcuts[gs]), GetMouse((int)gs));
            }
            _mouseShortcutsTab.DataTable3.DefaultView.Sort = Language.Name + " ASC";
        }

        /// <summary>
        /// Builds a new Font from the grid's font name and size; bold forces Bold, otherwise the
        /// grid's own style is kept.
        /// </summary>
        internal void ChangeCellFont(DataGridView dataGridView, DataGridViewCell cell, bool bold) {
            cell.Style.Font = new Font(dataGridView.Font.Name, dataGridView.Font.Size,
                bold ? FontStyle.Bold : dataGridView.Font.Style);
        }

        internal void ChangeCellFont(DataGridView dataGridView, DataGridViewRow row) {
            // Returns without change for a null row or one not bound to a DataRowView.
            if (row == null) return;
            var rowView = row.DataBoundItem as DataRowView;
            if (rowView == null) return;

            var type = (Options.Shortcuts.GlobalShortcutsEnum)rowView["NameEnum"];
            var keys = (Keys)rowView["ShortcutVal"];

            // Cell 1 is bold when the shortcut differs from its default and goes back to the
            // grid's style when it matches.
            ChangeCellFont(dataGridView, row.Cells[1], _defaultShortcuts[type] != keys);
        }

        internal void ChangeMouseCellFont(DataGridView dataGridView, DataGridViewRow row) {
            if (row == null) return;
            var rowView = row.DataBoundItem as DataRowView;
            if (rowView == null) return;

            var type = (Options.Shortcuts.MouseShortcutsEnum)rowView["NameEnum"];
            var keys = (Options.Shortcuts.MouseKeyTypes)rowView["ShortcutVal"];

            ChangeCellFont(dataGridView, row.Cells[1], _defaultMouseShortcuts[type] != keys);
        }

        /// <summary>
        /// Maps a mouse shortcut's enum value to an area label by range: 0 to 7 gives Treebar, 8 to
        /// 15 Switchbar, and anything else, such as 16 or a negative value, Global.
        /// </summary>
        private static string GetMouse(int pos) {
            if (pos >= 0 && pos <= 7) return Language.Treebar;
            if (pos >= 8 && pos <= 15) return Language.Switchbar;
            return Language.Global;
        }
    }
}
