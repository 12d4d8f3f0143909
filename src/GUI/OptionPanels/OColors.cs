/*
 * Edits the client's color settings: two working tables, confRgbColors (numbered RGB colors) and
 * confColors (event IDs mapped to palette indexes), are filled by Reset from defaults or by
 * LoadCurrent from ColorOptions. InitColors shows them as a grid of label and swatch cells,
 * clicks, keys and a context menu change them, and Save writes them out as a "[Colors]" text
 * section. Each swatch cell's text is its prefix plus its number, such as "Color22" or
 * "EventColor18", and every edit handler parses that number back to find the table entry to
 * change. The code here writes no setting back to ColorOptions; edits stay in the two tables and
 * leave only through the text Save returns. The useRgbColors box chooses whether event rows show
 * RGB entries or palette-index entries, and toggling it rebuilds the grid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Color = System.Drawing.Color;

using ZensaLix.EventHandlers;

using ZensaLix.GUI.Controls;

using ZensaLix.IRC.Client;

using ZensaLix.Options;

namespace ZensaLix.GUI.OptionPanels
{
    /// <summary>
    /// Options panel
    /// </summary>
    sealed partial class OColors : OptionsControl
    {
        #region Private Variables

        /// <summary>
        /// When true, the next Reset fills the tables but skips building the grid, then clears
        /// itself, so only that one call is skipped.
        /// </summary>
        private bool blockFirstReset;

        /// <summary>
        /// Working copy of the RGB colors: an int key mapped to a boxed Color. Reset replaces it,
        /// LoadCurrent refreshes it in place, and InitColors, Copy and Save read it.
        /// </summary>
        private Hashtable confRgbColors = new Hashtable();
        /// <summary>
        /// Working copy of event colors: each event ID maps to an index into
        /// IRC.Client.Messages.OrgMessageColors, and that index is how a swatch's shown color is
        /// looked up.
        /// </summary>
        private System.Collections.Generic.Dictionary<EventNameColors, int> confColors = new System.Collections.Generic.Dictionary<EventNameColors, int>();

        #endregion
        #region Constructor

		/// <summary>
		/// Rebuilds the grid from the current tables when the box is toggled, because InitColors
		/// picks the Color or EventColor variant of each event row from Checked; no stored value
		/// changes here.
		/// </summary>
		private void UseRgbColorsOnCheckedChanged(object sender, EventArgs e)
		{
			InitColors();
		}
		
        /// <summary>
        /// Constructor
        /// </summary>
        internal OColors(bool blockReset)
        {
            InitializeComponent();
			Dock = System.Windows.Forms.DockStyle.Fill;
			this.Name = "panel2";

            // Set language
            groupBox6.Text = Language.Colors;

            // Gives the grid the panel's font so its text matches the rest of the panel.
            colorGrid.Font = Font;

            // A right click focuses the grid before the context menu's Opening handler inspects
            // SelectedItem.
            colorGrid.MouseDown += ColorGridOnMouseDown;
            // One menu instance is kept for the panel; its items are cleared and rebuilt on every
            // Opening.
            colorGrid.ContextMenuStrip = new CustomContextMenu();
            colorGrid.ContextMenuStrip.Opening += ContextMenuStripOnOpening;

            windowsThemeColors.Text = Language.OverrideWindowsThemeColors;
            useRgbColors.Text = Language.UseExtendedColorsForEvents;

            this.label1.Text = $"{Language.DarkMode}:";
            // Item order fixes the saved UseDarkMode value: 0 Automatic, 1 On, 2 Off. LoadCurrent
            // assigns the stored number back as SelectedIndex.
            this.useDarkMode.Items.Add(Language.Automatic);
            this.useDarkMode.Items.Add(Language.On);
            this.useDarkMode.Items.Add(Language.Off);
            this.useDarkMode.SelectedIndex = 0;

            // Mouse clicks and the Enter key both end up in ColorGridCellClick.
            colorGrid.CellClick += ColorGridCellClick;
            colorGrid.KeyDown += ColorGridOnKeyDown;
			
            // Set before the handler is attached, so this assignment cannot trigger InitColors;
            // Reset below does the first build.
            useRgbColors.Checked = true;
            useRgbColors.CheckedChanged += UseRgbColorsOnCheckedChanged;

            // Stored before Reset runs, because that call reads and clears the flag. With
            // blockReset true the grid stays empty until LoadCurrent, a later Reset or a toggle of
            // useRgbColors.
            this.blockFirstReset = blockReset;

            Reset();		
        }

        #endregion

        #region Properties

        internal override string Url
        {
            // Fixed identifier string returned for this panel.
            get { return "Colors_Options"; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Restores defaults: fresh tables are filled by ColorOptions.InitColors and
        /// InitEventColors, then the grid is rebuilt unless blockFirstReset is set. If useRgbColors
        /// was unchecked, the next line raises CheckedChanged and builds the grid once from the old
        /// tables before they are replaced; the later InitColors call then redraws it from the
        /// defaults.
        /// </summary>
        internal override void Reset()
        {
            useRgbColors.Checked = true;
            confRgbColors = new Hashtable();

            confColors = new System.Collections.Generic.Dictionary<EventNameColors, int>();

            ColorOptions.InitColors(confRgbColors);
            ColorOptions.InitEventColors(confColors, false);

            if (!blockFirstReset)
                InitColors();
            else
                blockFirstReset = false;

            // Reset also clears the theme override box; the dark mode selection is left as it is.
            windowsThemeColors.Checked = false;
        }

        /// <summary>
        /// Copies the live settings into the panel. The RGB loop walks keys 1 to Count of the table
        /// Reset left behind and replaces each with ColorOptions.Colors[index]. If the table is
        /// empty, nothing is copied.
        /// </summary>
        internal override void LoadCurrent()
        {
            // This may raise CheckedChanged and rebuild the grid from tables not yet loaded; the
            // InitColors call below redraws it afterwards.
            useRgbColors.Checked = ColorOptions.UseRgbColors;
            // Must be -1 or 0 to 2; the ComboBox throws for any other index.
            this.useDarkMode.SelectedIndex = ThemeColors.UseDarkMode;

            for (int index = 1; index < (confRgbColors.Count + 1); index++)
            {
                // When the key exists, Remove then Add overwrites the entry and leaves Count, and
                // so the loop bound, unchanged.
                if (confRgbColors.ContainsKey(index))
                    confRgbColors.Remove(index);
                Color color = (Color) ColorOptions.Colors[index];
                // Rebuilt from R, G and B only, so the alpha becomes 255: a stored color with
                // alpha 128 and RGB 10,20,30 becomes opaque 10,20,30.
                confRgbColors.Add(index, Color.FromArgb(color.R, color.G, color.B));
            }

            // Rebuilt from scratch so event IDs missing from ColorOptions.EventColors do not
            // linger from an earlier Reset.
            confColors = new System.Collections.Generic.Dictionary<EventNameColors, int>();

            foreach (EventNameColors key in ColorOptions.EventColors.Keys)
            {
                confColors.Add(key, ColorOptions.EventColors[key]);
            }

            InitColors();

            // Set last; no handler is attached to this box here, so it causes no rebuild.
            windowsThemeColors.Checked = Options.Options.WindowsThemeColors;
        }

        /// <summary>
        /// Serializes the working tables and the check and combo states into a "[Colors]" section
        /// of key=value lines, ended by an empty line. Example: RGB entry 5 holding 255,0,0 becomes
        /// "Color_5=255,0,0", and event ID 3 mapped to palette index 7 becomes "EventColor_3=7".
        /// </summary>
        internal override string Save()
        {
            var sb = new StringBuilder();

            sb.Append("[Colors]");
            sb.Append(Environment.NewLine);

            // Only keys 1 to Count are visited; entries keyed outside that range are not written.
            for (int index = 1; index < (confRgbColors.Count + 1); index++)
            {
                if (confRgbColors.ContainsKey(index))
                {
                    Color color = (Color)confRgbColors[index];
                    sb.Append("Color_");
                    sb.Append(index);
                    sb.Append('=');
                    sb.Append(color.R);
                    sb.Append(',');
                    sb.Append(color.G);
                    sb.Append(',');
                    sb.Append(color.B);
                    sb.Append(Environment.NewLine);
                }
            }

            // Event keys are written as the enum's integer value, in the dictionary's enumeration
            // order.
            foreach (EventNameColors key in confColors.Keys)
            {
                sb.Append("EventColor_" + ((int)key) + "=" + confColors[key]);
                sb.Append(Environment.NewLine);
            }

            sb.Append("CustomColors=");
            // CustomColors is not edited by this panel and passes through from Options.Options.
            // Exactly 16 fields are written, each followed by '¦': missing fields are left empty
            // and extra fields are dropped. So "a¦b" comes out as "a¦b" followed by 15 more
            // separators.
            var customColors = Options.Options.CustomColors.Split('¦');
            for (int i = 0; i < 16; i++)
            {
                if (i < customColors.Length)
                    sb.Append(customColors[i]);
                sb.Append('¦');
            }
			sb.Append(Environment.NewLine);
            
			sb.Append("WindowsThemeColors=");
            // A bool is appended as "True" or "False".
            sb.Append(windowsThemeColors.Checked);
            sb.Append(Environment.NewLine);

            sb.Append("UseRgbColors=");
            sb.Append(useRgbColors.Checked);
            sb.Append(Environment.NewLine);

            sb.Append("UseDarkMode=");
            // Written as the combo index, the same 0 to 2 scale that LoadCurrent assigns back to
            // SelectedIndex.
            sb.Append(useDarkMode.SelectedIndex.ToString());
            sb.Append(Environment.NewLine);

            // A blank line closes the section.
            sb.Append(Environment.NewLine);

            return sb.ToString();
        }

        #endregion

        #region Color grid

        /// <summary>
        /// Sets both BackColor and Color; BackColor is what ColorGridCellClick reads as the current
        /// color for the picker. Invalidate repaints the grid so the swatch updates at once.
        /// </summary>
        private void SetCellColor(ColorGridItem colorGridItem, Color color)
        {
            colorGridItem.BackColor = color;
            colorGridItem.Color = color;
            (colorGrid).Invalidate();
        }

        /// <summary>
        /// Keyboard shortcuts for the selected swatch: Delete resets it, Ctrl+C copies, Ctrl+V or
        /// Shift+Insert pastes, and Enter opens the picker as a click would. The guard admits only
        /// text starting with "Color" (ignoring case), so EventColor swatches and label cells get
        /// no shortcuts and their keys are left unhandled.
        /// </summary>
        private void ColorGridOnKeyDown(object sender, KeyEventArgs e)
        {
            if (colorGrid.SelectedItem == null || string.IsNullOrEmpty(colorGrid.SelectedItem.Text) ||
                !(colorGrid.SelectedItem.Text.StartsWith("Color", StringComparison.OrdinalIgnoreCase))) return;

            if (e.Modifiers == Keys.None && e.KeyCode == Keys.Delete)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                Delete();
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.C)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                Copy();
            }
            else if ((e.Modifiers == Keys.Control && e.KeyCode == Keys.V) || (e.Modifiers == Keys.Shift && e.KeyCode == Keys.Insert))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                Paste();
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Z)
            {
                // Ctrl+Z and Ctrl+Y are swallowed with no action, so the key press goes no
                // further.
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            else if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Y)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }
            else if (e.Modifiers == Keys.None && e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                // Fakes a click on the selected cell. The Point(0, 0) location would only matter
                // to the EventColor dialog, and the guard above never lets an EventColor cell
                // reach this point.
                ColorGridCellClick(colorGrid, new ColorGridItemClickedEventArgs(colorGrid.SelectedItem, colorGrid.SelectedRow, colorGrid.SelectedColumn, new Point(0, 0)));
            }
        }

        /// <summary>
        /// Clears and refills the grid from the two tables. Each AddColor call adds either four
        /// items (two label and swatch pairs) or one header item when the first number is -1. On
        /// event-related rows the ternaries pick the variant: with useRgbColors checked, the
        /// Messages Background swatch is RGB entry 22, shown as "Color22". Unchecked, it is event
        /// 18, shown as "EventColor18" and drawn from the palette index confColors holds for that
        /// event.
        /// </summary>
        private void InitColors()
        {
            colorGrid.Clear();

            AddColor(Language.Messages, -1, string.Empty, -1, "Color", "Color");
            AddColor(Language.Background, useRgbColors.Checked ? 22 : 18, Language.Normal, useRgbColors.Checked ? 17 : 0, useRgbColors.Checked ? "Color" : "EventColor", useRgbColors.Checked ? "Color" : "EventColor");
            AddColor(Language.Your, useRgbColors.Checked ? 31 : 5, Language.System, useRgbColors.Checked ? 18 : 1, useRgbColors.Checked ? "Color" : "EventColor", useRgbColors.Checked ? "Color" : "EventColor");
            AddColor(Language.Highlights, useRgbColors.Checked ? 19 : 2, Language.Action, useRgbColors.Checked ? 20 : 3, useRgbColors.Checked ? "Color" : "EventColor", useRgbColors.Checked ? "Color" : "EventColor");
            AddColor(Language.Ctcp, useRgbColors.Checked ? 21 : 4, Language.Joins, useRgbColors.Checked ? 43 : 9, useRgbColors.Checked ? "Color" : "EventColor", useRgbColors.Checked ? "Color" : "EventColor");
            AddColor(Language.Parts, useRgbColors.Checked ? 44 : 10, Language.Quit, useRgbColors.Checked ? 45 : 11, useRgbColors.Checked ? "Color" : "EventColor", useRgbColors.Checked ? "Color" : "EventColor");
            AddColor(Language.Topic, useRgbColors.Checked ? 46 : 12, Language.Mode, useRgbColors.Checked ? 47 : 13, useRgbColors.Checked ? "Color" : "EventColor", useRgbColors.Checked ? "Color" : "EventColor");
            AddColor(Language.Names, useRgbColors.Checked ? 48 : 14, Language.Whois, useRgbColors.Checked ? 49 : 15, useRgbColors.Checked ? "Color" : "EventColor", useRgbColors.Checked ? "Color" : "EventColor");
            AddColor(Language.Kick, useRgbColors.Checked ? 50 : 16, Language.ClientInfo, useRgbColors.Checked ? 38 : 8, useRgbColors.Checked ? "Color" : "EventColor", useRgbColors.Checked ? "Color" : "EventColor");
            AddColor(Language.Links, useRgbColors.Checked ? 35 : 6, Language.Notice, useRgbColors.Checked ? 37 : 7, useRgbColors.Checked ? "Color" : "EventColor", useRgbColors.Checked ? "Color" : "EventColor");
            AddColor(Language.Notify, useRgbColors.Checked ? 124 : 19, Language.Nick, useRgbColors.Checked ? 77 : 17, useRgbColors.Checked ? "Color" : "EventColor", useRgbColors.Checked ? "Color" : "EventColor");
            // These rows use RGB entries whatever useRgbColors says; only the calls written with
            // ternaries switch.
            AddColor(Language.Border, 76, Language.Lines, 125, "Color", "Color");
            AddColor(Language.UnreadLine, 78, Language.NickColumnDivider, 105, "Color", "Color");
            AddColor(Language.SelectedBackground, 120, Language.SelectedText, 121, "Color", "Color");
			AddColor(Language.HighlightNickSearchBackground, 131, Language.HighlightNickSearchText, 132, "Color", "Color");
            AddColor("Nick column left background", 133, string.Empty, -1, "Color", "Color");


            AddColor(Language.Menubar, -1, string.Empty, -1, "Color", "Color");
            AddColor(Language.Background, 83, Language.Text, 84, "Color", "Color");

            AddColor(Language.Toolbar, -1, string.Empty, -1, "Color", "Color");
            AddColor(Language.Background, 85, Language.Text, 86, "Color", "Color");

            AddColor(Language.Switchbar, -1, string.Empty, -1, "Color", "Color");
            AddColor(Language.Background, 82, Language.Inactive, 36, "Color", "Color");
            AddColor(Language.Normal, 23, Language.Message, 24, "Color", "Color");
            AddColor(Language.Highlights, 25, Language.System, 26, "Color", "Color");

            AddColor(Language.Statusbar, -1, string.Empty, -1, "Color", "Color");
            AddColor(Language.Background, 87, Language.Text, 88, "Color", "Color");
            AddColor(Language.LowPing, 91, Language.MediumPing, 92, "Color", "Color");
            AddColor(Language.HighPing, 93, Language.Away, 94, "Color", "Color");

            AddColor(Language.MonitorPanels, -1, string.Empty, -1, "Color", "Color");
            AddColor(Language.ColumnBackground, 127, Language.ColumnText, 128, "Color", "Color");
            AddColor(Language.Background, 89, Language.Text, 90, "Color", "Color");
            AddColor(Language.HighlightBackground, 129, Language.HighlightText, 130, "Color", "Color");

            AddColor(Language.Border, 126, "Tabs Background", 139, "Color", "Color");
            AddColor("Tabs Text", 140, "Selected Tab Background", 141, "Color", "Color");
            AddColor("Selected Tab Text", 142, string.Empty, -1, "Color", "Color");

            AddColor(Language.Editbox, -1, string.Empty, -1, "Color", "Color");
            AddColor(Language.Background, useRgbColors.Checked ? 29 : 24, Language.Text, useRgbColors.Checked ? 30 : 25, useRgbColors.Checked ? "Color" : "EventColor", useRgbColors.Checked ? "Color" : "EventColor");

            AddColor(Language.Topicbox, -1, string.Empty, -1, "Color", "Color");
            AddColor(Language.Background, 51, Language.Text, 52, "Color", "Color");
            AddColor(Language.Links, 53, string.Empty, -1, "Color", "Color");

            AddColor(Language.Nicklist, -1, string.Empty, -1, "Color", "Color");
            // Mixed rows: the first swatch follows useRgbColors, while the second always uses an
            // RGB entry.
            AddColor(Language.Background, useRgbColors.Checked ? 27 : 26, Language.Away, 79, useRgbColors.Checked ? "Color" : "EventColor", "Color");
            AddColor(Language.Normal, useRgbColors.Checked ? 28 : 27, Language.Your, 39, useRgbColors.Checked ? "Color" : "EventColor", "Color");
            AddColor(Language.PrefixVoice, 42, Language.Voice, 34, "Color", "Color");
            AddColor(Language.PrefixChannelHalfop, 41, Language.ChannelHalfop, 33, "Color", "Color");
            AddColor(Language.PrefixChannelOp, 40, Language.ChannelOp, 32, "Color", "Color");
            AddColor(Language.PrefixChannelAdmin, 95, Language.ChannelAdmin, 97, "Color", "Color");
            AddColor(Language.PrefixChannelOwner, 96, Language.ChannelOwner, 98, "Color", "Color");
            AddColor(Language.SelectedBackground, 122, Language.SelectedText, 123, "Color", "Color");

            AddColor("mIRC " + Language.Colors, -1, string.Empty, -1, "Color", "Color");
            // Labels follow the 0 to 15 numbering while the RGB keys start at 1, so the label
            // numbered n uses key n + 1.
            AddColor("0 White", 1, "1 Black", 2, "Color", "Color");
            AddColor("2 Blue", 3, "3 Green", 4, "Color", "Color");
            AddColor("4 Red", 5, "5 Brown", 6, "Color", "Color");
            AddColor("6 Purple", 7, "7 Orange", 8, "Color", "Color");
            AddColor("8 Yellow", 9, "9 Light Green", 10, "Color", "Color");
            AddColor("10 Cyan", 11, "11 Light Cyan", 12, "Color", "Color");
            AddColor("12 Light Blue", 13, "13 Pink", 14, "Color", "Color");
            AddColor("14 Grey", 15, "15 Light Grey", 16, "Color", "Color");

            AddColor(Language.Misc, -1, String.Empty, -1, "Color", "Color");
            AddColor(Language.TopPanel1, 55, Language.TopPanel2, 56, "Color", "Color");
            AddColor(Language.TopPanelText, 57, Language.MainBackground, 54, "Color", "Color");

            AddColor(Language.Treebar, -1, String.Empty, -1, "Color", "Color");
            AddColor(Language.Background, useRgbColors.Checked ? 58 : 28, Language.Server, 59, useRgbColors.Checked ? "Color" : "EventColor", "Color");
            AddColor(Language.Private, 60, Language.Tool, 61, "Color", "Color");
            AddColor(Language.Normal, useRgbColors.Checked ? 62 : 29, Language.Message, 63, useRgbColors.Checked ? "Color" : "EventColor", "Color");
            AddColor(Language.System, 64, Language.Highlights, 65, "Color", "Color");
            AddColor(Language.SelectedBackground, 66, Language.SelectedText, 67, "Color", "Color");
            AddColor(Language.Folder, 81, String.Empty, -1, "Color", "Color");

            AddColor(Language.TreebarNicklist, -1, String.Empty, -1, "Color", "Color");
            AddColor(Language.Normal, 69, Language.Your, 68, "Color", "Color");
            AddColor(Language.PrefixVoice, 75, Language.Voice, 72, "Color", "Color");
            AddColor(Language.PrefixChannelHalfop, 74, Language.ChannelHalfop, 71, "Color", "Color");
            AddColor(Language.PrefixChannelOp, 73, Language.ChannelOp, 70, "Color", "Color");
            AddColor(Language.PrefixChannelAdmin, 99, Language.ChannelAdmin, 101, "Color", "Color");
            AddColor(Language.PrefixChannelOwner, 100, Language.ChannelOwner, 102, "Color", "Color");
            AddColor(Language.Away, 80, String.Empty, -1, "Color", "Color");

            AddColor(Language.Tips, -1, String.Empty, -1, "Color", "Color");
            AddColor(Language.Background, 103, Language.Text, 104, "Color", "Color");

            AddColor(Language.EditScripts, -1, String.Empty, -1, "Color", "Color");
            AddColor(Language.Background, 106, Language.Text, 107, "Color", "Color");
            AddColor(Language.LineBackground, 117, Language.LineText, 118, "Color", "Color");
			AddColor("Line Selected Background", 135, "Line Selected Text", 136, "Color", "Color");
            AddColor(Language.LineBorder, 119, "Single line comment", 108, "Color", "Color");
            AddColor("Multiline comment", 109, "Keyword", 110, "Color", "Color");
            AddColor("Curly Brackets", 111, "Square Brackets", 134, "Color", "Color");
            AddColor("Parentheses", 112, "Variables", 113, "Color", "Color");
            AddColor("Identifiers", 114, "Goto label", 115, "Color", "Color");
            AddColor("Groups", 116, "Properties", 137, "Color", "Color");
            AddColor("Operators", 138, string.Empty, -1, "Color", "Color");

            colorGrid.RefreshLayout();
            colorGrid.Invalidate();
        }

        private void ColorGridOnMouseDown(object sender, MouseEventArgs e)
        {
            // Only the right button forces focus; left clicks are handled by the CellClick event.
            if (e.Button == MouseButtons.Right)
                colorGrid.Focus();
        }

        /// <summary>
        /// Appends grid items for one call. A swatch's text is prefix plus number. With the "Color"
        /// prefix its color comes from confRgbColors; otherwise it comes from OrgMessageColors at
        /// the palette index confColors stores for that event. Every number passed must already be
        /// a key of the matching table: unboxing the null of a missing Hashtable key or reading a
        /// missing Dictionary key throws.
        /// </summary>
        private void AddColor(string text1, int color1, string text2, int color2, string prefix, string prefix2)
        {
            if (color1 > -1)
            {
                if (color2 > -1)
                {
                    colorGrid.AddItem(text1, Color.Empty, Color.Empty, false);
                    if (Strings.Compare(prefix, "Color", true))
                    {
                        var bg = (Color)confRgbColors[color1];
                        colorGrid.AddItem(prefix + color1, bg, bg, false);
                    }
                    else
                    {
                        Color bg = IRC.Client.Messages.OrgMessageColors[confColors[(EventNameColors)color1]];
                        colorGrid.AddItem(prefix + color1, bg, bg, false);
                    }
                    colorGrid.AddItem(text2, Color.Empty, Color.Empty, false);
                    if (Strings.Compare(prefix2, "Color", true))
                    {
                        var bg = (Color)confRgbColors[color2];
                        colorGrid.AddItem(prefix2 + color2, bg, bg, false);
                    }
                    else
                    {
                        Color bg = IRC.Client.Messages.OrgMessageColors[confColors[(EventNameColors)color2]];
                        colorGrid.AddItem(prefix2 + color2, bg, bg, false);
                    }
                }
                else
                {
                    colorGrid.AddItem(text1, Color.Empty, Color.Empty, false);
                    if (Strings.Compare(prefix, "Color", true))
                    {
                        var bg = (Color)confRgbColors[color1];
                        colorGrid.AddItem(prefix + color1, bg, bg, false);
                    }
                    else
                    {
                        Color bg = IRC.Client.Messages.OrgMessageColors[confColors[(EventNameColors)color1]];
                        colorGrid.AddItem(prefix + color1, bg, bg, false);
                    }
                    // A single swatch is padded with two empty items, so every non-header call
                    // adds four items.
                    colorGrid.AddItem(string.Empty, Color.Empty, Color.Empty, false);
                    colorGrid.AddItem(string.Empty, Color.Empty, Color.Empty, false);
                }
            }
            else //Group Header
            {
                // Group header: one item with fixed colors and the last argument true, with no
                // swatch after it.
                colorGrid.AddItem(text1, Color.Black, Color.DarkGray, true);
            }
        }

        /// <summary>
        /// Opens a picker for the clicked swatch, writes the choice into the matching table and
        /// repaints the cell. Items without text are ignored, and any exception while reading the
        /// text also ends the click.
        /// </summary>
        private void ColorGridCellClick(object sender, ColorGridItemClickedEventArgs e)
        {
            if (e.ColorGridItem == null) return;
            // Only column 3, or column 1 with a row index of 0 or more, gets past this check;
            // AddColor places swatches second and fourth in each group of four items.
            if ((e.RowIndex <= -1 || e.ColumnIndex != 1) && (e.ColumnIndex != 3)) return;
            try
            {
                if (string.IsNullOrEmpty(e.ColorGridItem.Text)) return;
            }
            catch { return; }
            Color newColor = Color.Empty;
            int index;

            // "EventColor" does not start with "Color", so checking "Color" first cannot capture
            // EventColor cells.
            if (e.ColorGridItem.Text.StartsWith("Color", StringComparison.Ordinal))
            {
                Color curColor = e.ColorGridItem.BackColor;
                newColor = GlobalKeyDown.OpenColorDialog(MainForm.GetTopForm(Options.Options.MainForm.OptionsForm), curColor);
                // An Empty result counts as a cancel and leaves everything unchanged.
                if (newColor == Color.Empty) return;
                // Takes the digits after the five-letter prefix: "Color22" gives 22.
                index = Num.ToInt(e.ColorGridItem.Text.Substring(5, e.ColorGridItem.Text.Length - 5), 1);
                if (confRgbColors.ContainsKey(index))
                {
                    confRgbColors[index] = newColor;
                }
            }
            else if (e.ColorGridItem.Text.StartsWith("EventColor", StringComparison.Ordinal))
            {
                // Takes the digits after the ten-letter prefix: "EventColor18" gives 18.
                index = Num.ToInt(e.ColorGridItem.Text.Substring(10, e.ColorGridItem.Text.Length - 10), 1);
                using (var dialog = new ColorForm(true, confColors[(EventNameColors)index], useRgbColors.Checked))
                {
                    dialog.StartPosition = FormStartPosition.Manual;
                    // Opens the palette form at the click point, converted to screen coordinates
                    // through this panel.
                    dialog.Location = this.PointToScreen(e.Location);
                    // A result other than OK, or a SelectedColor of -1, counts as a cancel.
                    if (dialog.ShowDialog(this) != DialogResult.OK || dialog.SelectedColor == -1) return;
                    // The cell shows the palette color, while the table stores only its index.
                    newColor = IRC.Client.Messages.OrgMessageColors[dialog.SelectedColor];
                    if (confColors.ContainsKey((EventNameColors)index))
                    {
                        confColors[(EventNameColors)index] = dialog.SelectedColor;
                    }
                }
            }

            SetCellColor(e.ColorGridItem, newColor);
        }

        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            // Cancel is set first so every early return keeps the menu closed; it is cleared only
            // when the selected item is a Color or EventColor swatch. Unlike the keyboard path,
            // this one accepts EventColor cells and compares case-sensitively.
            e.Cancel = true;
            if (!this.Focused) this.Focus();
            (colorGrid.ContextMenuStrip).Items.Clear();
            if (colorGrid.SelectedItem == null) return;
            if (string.IsNullOrEmpty(colorGrid.SelectedItem.Text) ||
                (!(colorGrid.SelectedItem.Text.StartsWith("Color", StringComparison.Ordinal)) &&
                !(colorGrid.SelectedItem.Text.StartsWith("EventColor", StringComparison.Ordinal)))) return;

            e.Cancel = false;

            CustomMenuItem menuItem = new CustomMenuItem { Text = Language.Copy };
            menuItem.Click += (a, b) => Copy();
            (colorGrid.ContextMenuStrip).Items.Add(menuItem);
            menuItem = new CustomMenuItem { Text = Language.Paste };
            // Paste is enabled only when the clipboard holds text; if reading the clipboard
            // throws, the item keeps the Enabled value it started with.
            try { menuItem.Enabled = !string.IsNullOrEmpty(Clipboard.GetText(TextDataFormat.Text)); }
            catch { }
            menuItem.Click += (a, b) => Paste();
            (colorGrid.ContextMenuStrip).Items.Add(menuItem);
            menuItem = new CustomMenuItem { Text = Language.Reset };
            // The Reset entry runs Delete, which restores the default for this one swatch.
            menuItem.Click += (a, b) => Delete();
            (colorGrid.ContextMenuStrip).Items.Add(menuItem);
        }

        /// <summary>
        /// Puts the selected swatch's value on the clipboard: "R,G,B" for a Color swatch, such as
        /// "255,128,0", or the palette index as text for an EventColor swatch. Nothing is copied
        /// when the parsed number is not a key of its table.
        /// </summary>
        private void Copy()
        {
            if (colorGrid.SelectedItem == null || string.IsNullOrEmpty(colorGrid.SelectedItem.Text)) return;
            if (colorGrid.SelectedItem.Text.StartsWith("Color", StringComparison.Ordinal))
            {
                int index = Num.ToInt(colorGrid.SelectedItem.Text.Substring(5, colorGrid.SelectedItem.Text.Length - 5), -1);
                if (confRgbColors.ContainsKey(index))
                    ClipBoard.Copy(((Color)confRgbColors[index]).R + "," + ((Color)confRgbColors[index]).G + "," + ((Color)confRgbColors[index]).B, false);
            }
            else if (colorGrid.SelectedItem.Text.StartsWith("EventColor", StringComparison.Ordinal))
            {
                int index = Num.ToInt(colorGrid.SelectedItem.Text.Substring(10, colorGrid.SelectedItem.Text.Length - 10), 1);
                if (confColors.ContainsKey((EventNameColors)index))
                    ClipBoard.Copy(confColors[(EventNameColors)index].ToString(), false);
            }
        }

        /// <summary>
        /// Applies clipboard text to the selected swatch, then copies the stored value back to the
        /// clipboard. A failed clipboard read leaves text empty.
        /// </summary>
        private void Paste()
        {
            if (colorGrid.SelectedItem == null || string.IsNullOrEmpty(colorGrid.SelectedItem.Text)) return;
            string text = string.Empty;
            try { text = Clipboard.GetText(TextDataFormat.Text); }
            catch { }
            if (colorGrid.SelectedItem.Text.StartsWith("Color", StringComparison.Ordinal))
            {
                // An Empty result from Drawing.ExtractColor means the text was not accepted, and
                // nothing changes.
                Color newColor = Drawing.ExtractColor(text);
                if (newColor == Color.Empty) return;
                int index = Num.ToInt(colorGrid.SelectedItem.Text.Substring(5, colorGrid.SelectedItem.Text.Length - 5), -1);
                if (!confRgbColors.ContainsKey(index)) return;
                confRgbColors[index] = newColor;
                SetCellColor(colorGrid.SelectedItem, newColor);
                // Writes the stored value back in the same "R,G,B" form Copy produces.
                ClipBoard.Copy(((Color)confRgbColors[index]).R + "," + ((Color)confRgbColors[index]).G + "," + ((Color)confRgbColors[index]).B, false);
            }
            else if (colorGrid.SelectedItem.Text.StartsWith("EventColor", StringComparison.Ordinal))
            {
                int index2 = Num.ToInt(text, -1);
                // Only palette indexes 0 to 97 are accepted: "4" stores 4 and shows
                // OrgMessageColors[4], while "98" or "-1" is ignored.
                if (index2 <= -1 || index2 >= 98) return;
                int index = Num.ToInt(colorGrid.SelectedItem.Text.Substring(10, colorGrid.SelectedItem.Text.Length - 10), 1);
                if (!confColors.ContainsKey((EventNameColors)index)) return;
                confColors[(EventNameColors)index] = index2;
                SetCellColor(colorGrid.SelectedItem, IRC.Client.Messages.OrgMessageColors[index2]);
                ClipBoard.Copy(index2.ToString(), false);
            }
        }

        /// <summary>
        /// Restores the selected swatch to its default from ColorOptions.GetDefaultColor or
        /// GetDefaultEventColor, updating both the table and the cell. The Delete key, for Color
        /// swatches, and the context menu's Reset entry both call it.
        /// </summary>
        private void Delete()
        {
            if (colorGrid.SelectedItem == null || string.IsNullOrEmpty(colorGrid.SelectedItem.Text)) return;
            if (colorGrid.SelectedItem.Text.StartsWith("Color", StringComparison.Ordinal))
            {
                int index = Num.ToInt(colorGrid.SelectedItem.Text.Substring(5, colorGrid.SelectedItem.Text.Length - 5), -1);
                if (!confRgbColors.ContainsKey(index)) return;
                Color color = ColorOptions.GetDefaultColor(index);
                confRgbColors[index] = color;
                SetCellColor(colorGrid.SelectedItem, color);
            }
            else if (colorGrid.SelectedItem.Text.StartsWith("EventColor", StringComparison.Ordinal))
            {
                int index = Num.ToInt(colorGrid.SelectedItem.Text.Substring(10, colorGrid.SelectedItem.Text.Length - 10), 1);
                if (confColors.ContainsKey((EventNameColors)index))
                {
                    confColors[(EventNameColors)index] = ColorOptions.GetDefaultEventColor((EventNameColors)index);
                    // The cell is repainted from the restored default index through
                    // OrgMessageColors.
                    SetCellColor(colorGrid.SelectedItem, IRC.Client.Messages.OrgMessageColors[confColors[(EventNameColors)index]]);
                }
            }
        }

        #endregion
    }
}
