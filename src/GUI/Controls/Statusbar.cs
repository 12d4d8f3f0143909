/*
 * Builds and runs the main window's status strip: fixed labels for info, nick, server, lag, sound
 * state, media player and bandwidth, a transfer progress bar, and any script-defined labels
 * registered in the shared CustomItems table. Visibility, font and dock settings live in static
 * fields, so they belong to the type rather than the instance, and Files.SaveConfig writes them
 * out whenever a menu action changes them. The right-click menu is rebuilt on every opening from
 * the item under the cursor, and most of its actions go through Scripting.ExecuteAlias as if the
 * user had typed the command. Tooltips come from one ToolTip bound to the strip instead of
 * per-item tips, and focus gained from a click is passed on to the edit box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Commands;
using ZensaLix.IRC.Scripting;
using ZensaLix.MediaPlayers;
using ZensaLix.Options;
using Shortcuts = ZensaLix.Options.Shortcuts;
using ZensaLix.Utils;

namespace ZensaLix.GUI.Controls
{
    internal sealed class Statusbar : StatusStrip
    {
        /// <summary>
        /// Script-defined labels keyed by name, ignoring case. When the menu opens, it checks the
        /// right-clicked label's Name against this table to choose between the label's own popup
        /// menu and the built-in menu.
        /// </summary>
        internal static readonly System.Collections.Generic.Dictionary<string, StatusLabel> CustomItems = new System.Collections.Generic.Dictionary<string, StatusLabel>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Current font name, size and style. SetFont compares a newly parsed font against these
        /// three to decide whether the strip's Font must be rebuilt, and ChangeFont seeds its
        /// dialog with them.
        /// </summary>
        internal static string StatusbarFont = "Segoe UI";
        internal static int StatusbarFontSize = 9;
        internal static FontStyle StatusbarFontStyle = FontStyle.Regular;
        /// <summary>
        /// Read only in the constructor. True gives a single row that overflows, and false lets
        /// items wrap in Flow layout, so changing it later does not re-layout a strip that already
        /// exists.
        /// </summary>
        internal static bool AutoExpand;
        /// <summary>
        /// Per-label visibility flags that ToggleVisible flips. Each flag is saved under the string
        /// Tag of its menu entry.
        /// </summary>
        internal static bool ShowInfo = true;
        internal static bool ShowNick = true;
        internal static bool ShowServer;
        internal static bool ShowLag;
        internal static bool ShowProgress;
        internal static bool ShowBw;
        internal static bool ShowSound;
        /// <summary>
        /// Windowed and fullscreen mode each keep their own show flag and dock side. The Meta
        /// properties below pick the pair that matches the main form's current mode.
        /// </summary>
        internal static bool ShowStatusbar = true;
        internal static bool FullscreenShowStatusbar;
        internal static DockStyle StatusbarDockStyle = DockStyle.Bottom;
        internal static DockStyle FullscreenStatusbarDockStyle = DockStyle.Bottom;

        /// <summary>
        /// Dock side in effect right now. The position menu reads it both to tick the current side
        /// and to ignore a click on the side already in use.
        /// </summary>
        internal static DockStyle MetaStatusbarDockStyle => Options.Options.MainForm.FullScreen ? FullscreenStatusbarDockStyle : StatusbarDockStyle;

        internal static bool MetaShowStatusbar => Options.Options.MainForm.FullScreen ? FullscreenShowStatusbar : ShowStatusbar;

        private static bool showMediaPlayer;
        internal static bool ShowMediaplayer
        {
            get { return showMediaPlayer; }
            // Clears the label only on a change from true to false, so turning the player display
            // off empties its text and tooltip once. Setting true, or false again, leaves the text
            // alone. Because the property is static, it reaches the label through
            // MainForm.Statusbar rather than through this instance.
            set
            {
                var wasShown = showMediaPlayer;
                showMediaPlayer = value;
                if (wasShown && !showMediaPlayer)
                {
                    Options.Options.MainForm.Statusbar.MediaPlayerLabel.Text = string.Empty;
                    Options.Options.MainForm.Statusbar.MediaPlayerLabel.ToolTipText = string.Empty;
                }
            }
        }

        /// <summary>
        /// Built-in items. The read-only properties further down expose them to the rest of the
        /// client.
        /// </summary>
        private readonly StatusLabel infoLabel;
        private readonly StatusLabel serverLabel;
        private readonly StatusLabel nickLabel;
        private readonly StatusLabel lagLabel;
        private readonly StatusLabel mediaPlayerLabel;
        private readonly StatusLabel muteLabel;
        private readonly StatusLabel bandwidthLabel;
        private readonly CustomToolStripProgressBar toolStripProgress;
        /// <summary>
        /// One tooltip attached to the whole strip replaces the item tooltips, which are switched
        /// off through ShowItemToolTips and, per item, through AutoToolTip.
        /// </summary>
        private readonly ToolTip toolTip = new ToolTip();
        private ToolStripItem lastToolTipItem;
        /// <summary>
        /// While true, ToggleMute prints a notice after each toggle. It is cleared the first time
        /// sounds end up unmuted, so no notice appears after that.
        /// </summary>
        private bool muteWarning = true;

        /// <summary>
        /// Creates every built-in item, sets its look and double-click action, and adds it to Items
        /// only after the add and remove hooks are in place. Server, lag, mute, bandwidth and
        /// progress start hidden, while info, nick and media player start visible.
        /// </summary>
        internal Statusbar()
        {
            // statusbar
            BackColor = SystemColors.Control;

            // construct controls
            infoLabel = new StatusLabel();
            nickLabel = new StatusLabel();
            serverLabel = new StatusLabel();
            lagLabel = new StatusLabel();
            mediaPlayerLabel = new StatusLabel();
            bandwidthLabel = new StatusLabel();
            muteLabel = new StatusLabel();
            toolStripProgress = new CustomToolStripProgressBar();

            // setup context menu
            ContextMenuStrip = new CustomContextMenu();
            // The opening handler clears and refills this menu each time, so the checked entries
            // match the state at the moment of the right-click.
            ContextMenuStrip.Opening += ContextMenuStripOnOpening;

            BackgroundImageLayout = ImageLayout.Tile;
            CanOverflow = true;
            // Chosen once from the static AutoExpand value.
            LayoutStyle = AutoExpand
                ? ToolStripLayoutStyle.HorizontalStackWithOverflow
                : ToolStripLayoutStyle.Flow;

            infoLabel.BorderSides = ToolStripStatusLabelBorderSides.Right;
            infoLabel.BorderStyle = Border3DStyle.Flat;
            infoLabel.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            infoLabel.Size = new Size(4, 19);
            infoLabel.BackColor = Color.Transparent;
            // These names are compared against the CustomItems keys when the menu opens, so a
            // custom entry registered under one of them would give this built-in label the custom
            // menu.
            InfoLabel.Name = "_info";

            serverLabel.BorderSides = ToolStripStatusLabelBorderSides.Right;
            serverLabel.BorderStyle = Border3DStyle.Flat;
            serverLabel.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            serverLabel.Size = new Size(4, 19);
            serverLabel.DoubleClickEnabled = true;
            serverLabel.Visible = false;
            serverLabel.BackColor = Color.Transparent;
            serverLabel.Name = "_status";

            nickLabel.BorderSides = ToolStripStatusLabelBorderSides.Right;
            nickLabel.BorderStyle = Border3DStyle.Flat;
            nickLabel.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            nickLabel.Size = new Size(4, 19);
            nickLabel.ToolTipText = Language.ClickToChangeNick;
            nickLabel.DoubleClickEnabled = true;
            nickLabel.DoubleClick += StatusChangeUserNick;
            nickLabel.BackColor = Color.Transparent;
            nickLabel.Name = "_nick";

            lagLabel.BorderSides = ToolStripStatusLabelBorderSides.Right;
            lagLabel.BorderStyle = Border3DStyle.Flat;
            lagLabel.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            lagLabel.Size = new Size(61, 19);
            lagLabel.Text = $"{Language.Lag}: {Properties.Resources._0ms}";
            lagLabel.ForeColor = Color.Green;
            lagLabel.Visible = false;
            lagLabel.DoubleClickEnabled = true;
            // Double-click runs the /lag alias in the selected window, just as typing it would.
            lagLabel.DoubleClick += (a, b) => Scripting.ExecuteAlias("/lag", WindowControl.SelectedWindow, null);
            lagLabel.BackColor = Color.Transparent;
            lagLabel.Name = "_lag";

            muteLabel.BorderSides = ToolStripStatusLabelBorderSides.Right;
            muteLabel.BorderStyle = Border3DStyle.Flat;
            muteLabel.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            muteLabel.Size = new Size(61, 19);
            // Initial text uses the Mute0 template filled with the upper-cased Off word, before
            // any toggle has happened.
            muteLabel.Text = string.Format(Language.Mute0, Language.Off.ToUpper());
            muteLabel.Visible = false;
            muteLabel.DoubleClickEnabled = true;
            // Double-click shares ToggleMute with any other caller, including its one-time notice.
            muteLabel.DoubleClick += ToggleMute;
            muteLabel.BackColor = Color.Transparent;
            muteLabel.Name = "_mute";

            mediaPlayerLabel.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            mediaPlayerLabel.Size = new Size(269, 19);
            // Spring lets this label take the strip's spare width in the horizontal-with-overflow
            // layout, which pushes the items added after it toward the far edge.
            mediaPlayerLabel.Spring = true;
            mediaPlayerLabel.DoubleClickEnabled = true;
            // Double-click sends /np only while the label has text, as checked in ShowNowplaying.
            mediaPlayerLabel.DoubleClick += ShowNowplaying;
            mediaPlayerLabel.BackColor = Color.Transparent;
            mediaPlayerLabel.Name = "_mediaplayer";

            // This AutoSize value is overridden a few lines below: SetBandwidthText with empty
            // text turns AutoSize off and fixes the width at 180.
            bandwidthLabel.AutoSize = true;
            bandwidthLabel.BorderSides = ToolStripStatusLabelBorderSides.Left | ToolStripStatusLabelBorderSides.Right;
            bandwidthLabel.BorderStyle = Border3DStyle.Flat;
            bandwidthLabel.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            bandwidthLabel.Size = new Size(180, 19);
            bandwidthLabel.Visible = false;
            bandwidthLabel.DoubleClickEnabled = true;
            bandwidthLabel.DoubleClick += (a, b) => Scripting.ExecuteAlias("/bw", WindowControl.SelectedWindow, null);
            SetBandwidthText(string.Empty);
            bandwidthLabel.BackColor = Color.Transparent;
            bandwidthLabel.Name = "_bandwidth";

            toolStripProgress.Visible = false;
            // Progress values outside 0..100 are out of range for this bar.
            toolStripProgress.Minimum = 0;
            toolStripProgress.Maximum = 100;
            toolStripProgress.Name = "_progress";

            // misc
            ItemAdded += OnItemAdded;
            // Hooked before the AddRange below, so every built-in item also passes through
            // OnItemAdded and gets the hover handlers; items added later, such as custom labels,
            // go through the same path.
            ItemRemoved += OnItemRemoved;

            // Add controls to statusbar
            Items.AddRange(new ToolStripItem[] {
                infoLabel,
                nickLabel,
                serverLabel,
                lagLabel,
                muteLabel,
                mediaPlayerLabel,
                bandwidthLabel,
                toolStripProgress
            });

            // Statusbar
            Location = new Point(0, 252);
            Name = "Statusbar";
            // Turned off so that the strip's own ToolTip, fed by the hover handlers, is the only
            // tooltip shown.
            ShowItemToolTips = false;
            Size = new Size(292, 24);
        }

        /// <summary>
        /// Undoes the hookups from OnItemAdded so a removed item no longer drives the shared
        /// tooltip. Separators are skipped here too, because they never received the handlers.
        /// </summary>
        private void OnItemRemoved(object sender, ToolStripItemEventArgs e)
        {
            if (e.Item == null || e.Item is ToolStripSeparator)
                return;

            e.Item.MouseHover -= OnToolStripItemMouseHover;
            e.Item.MouseLeave -= OnToolStripItemMouseLeave;
        }

        /// <summary>
        /// Each non-separator item gets AutoToolTip turned off and the hover and leave pair that
        /// feeds the strip-level tooltip.
        /// </summary>
        private void OnItemAdded(object sender, ToolStripItemEventArgs e)
        {
            if (e.Item == null || e.Item is ToolStripSeparator)
                return;

            e.Item.AutoToolTip = false;
            e.Item.MouseHover += OnToolStripItemMouseHover;
            e.Item.MouseLeave += OnToolStripItemMouseLeave;
        }

        /// <summary>
        /// Shows the item's ToolTipText, or its Text when ToolTipText is empty, on the strip's
        /// ToolTip. It skips the SetToolTip call when the text already shown compares equal.
        /// </summary>
        private void OnToolStripItemMouseHover(object sender, EventArgs e)
        {
            if (!(sender is ToolStripItem item))
                return;
            var toolTipText = !string.IsNullOrEmpty(item.ToolTipText) ? item.ToolTipText : item.Text;
            if (!Strings.Compare(toolTipText, toolTip.GetToolTip(this), true))
                toolTip.SetToolTip(this, toolTipText);
        }

        /// <summary>
        /// Leaving any item clears the strip's tooltip. The emptiness check avoids a SetToolTip
        /// call when nothing is shown.
        /// </summary>
        private void OnToolStripItemMouseLeave(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(toolTip.GetToolTip(this)))
                toolTip.SetToolTip(this, string.Empty);
        }

        /// <summary>
        /// Hit-tests the displayed items in order and returns the first whose bounds, stretched
        /// across the strip's full thickness, contain the point. It returns null when no item
        /// matches. Example: on a horizontal strip 24 high, an item at Y=2 with height 19 is
        /// widened to Y=0, height 24, so a point at Y=1 still hits it.
        /// </summary>
        public ToolStripItem GetItemAt2(Point point)
        {
            for (var i = 0; i < DisplayedItems.Count; i++)
                if (DisplayedItems[i] != null)
                {
                    var r = DisplayedItems[i].Bounds;
                    if (Orientation == Orientation.Horizontal)
                    {
                        r.Y = 0;
                        r.Height = ClientSize.Height;
                    }
                    else
                    {
                        r.X = 0;
                        r.Width = ClientSize.Width;
                    }
                    // The edges are inclusive, so a point exactly on the shared edge of two
                    // adjacent items returns the earlier one in DisplayedItems.
                    if (point.X >= r.X && point.X <= r.X + r.Width
                        && point.Y >= r.Y && point.Y <= r.Y + r.Height)
                        return DisplayedItems[i];
                }
            return null;
        }

        internal StatusLabel InfoLabel => infoLabel;

        internal StatusLabel NickLabel => nickLabel;

        internal StatusLabel Serverlabel => serverLabel;

        internal StatusLabel LagLabel => lagLabel;

        internal StatusLabel MediaPlayerLabel => mediaPlayerLabel;

        internal StatusLabel MuteLabel => muteLabel;

        internal StatusLabel BandwidthLabel => bandwidthLabel;

        internal CustomToolStripProgressBar ToolStripProgressBar => toolStripProgress;

        /// <summary>
        /// Writes only the flag for the current mode, applies it to Visible at once, and saves it.
        /// The windowed flag is saved under the key "Statusbar" and the fullscreen one under its
        /// own name.
        /// </summary>
        internal void ToggleStatusbar(bool show)
        {
            if (Options.Options.MainForm.FullScreen)
            {
                FullscreenShowStatusbar = show;
                Visible = FullscreenShowStatusbar;
                Files.SaveConfig(nameof(Statusbar), nameof(FullscreenShowStatusbar), FullscreenShowStatusbar.ToString());
            }
            else
            {
                ShowStatusbar = show;
                Visible = ShowStatusbar;
                Files.SaveConfig(nameof(Statusbar), nameof(Statusbar), ShowStatusbar.ToString());
            }
        }

        /// <summary>
        /// Parses the font string, stores its parts in the static fields, and rebuilds Font only
        /// when something changed or during the first load.
        /// </summary>
        internal void SetFont(string font)
        {
            var fontItem = Fonts.ParseFont(font);
            // Despite its name, allSame is true when the name, size or style differs from the
            // stored value. Example: stored Segoe UI 9 Regular and a parsed Segoe UI 10 Regular
            // give true, so the Font is rebuilt.
            var allSame = !Strings.Compare(fontItem.Name, StatusbarFont, false) || fontItem.Size != StatusbarFontSize ||
                          fontItem.FontStyle != StatusbarFontStyle;
            StatusbarFont = fontItem.Name;
            StatusbarFontSize = fontItem.Size;
            StatusbarFontStyle = fontItem.FontStyle;
            // Identical settings outside the first load return here, after the statics were
            // reassigned to the same values.
            if (!allSame && !Options.Options.FirstLoad) return;
            try
            {
                Font = new Font(StatusbarFont, StatusbarFontSize, StatusbarFontStyle);
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// Sends /mute with "off" when sounds are currently muted and "on" otherwise, through
        /// Commands.Mute in the selected window. While muteWarning is set, it then prints a notice
        /// that includes the mute shortcut.
        /// </summary>
        internal void ToggleMute(object sender, EventArgs e)
        {
            var aliasParams = new[] {
                "/mute",
                SoundOptions.MuteSound ? "off" : "on"
            };
            Commands.Mute(aliasParams, true, WindowControl.SelectedWindow);
            if (!muteWarning)
                return;
            // Uses the user's binding for the Ctrl+Shift+R global shortcut when one exists;
            // otherwise it names the default key text.
            var shortcut = Shortcuts.GlobalShortcuts.ContainsKey(Shortcuts.GlobalShortcutsEnum.CtrlShiftR)
                ? Shortcuts.GetKeyText(Shortcuts.GlobalShortcuts[Shortcuts.GlobalShortcutsEnum.CtrlShiftR]) : "Ctrl+Shift+R";
            // MuteSound is read after the command has run, so the notice describes the state that
            // results from this toggle.
            Scripting.ClientMessage(string.Format(SoundOptions.MuteSound ? Language.SoundsAreNow : Language.SoundsAreNoLonger,shortcut), WindowControl.SelectedWindow, false,false);
            // The notice stops after the first call that leaves sounds unmuted.
            if (!SoundOptions.MuteSound)
                muteWarning = false;
        }

        /// <summary>
        /// Non-empty text lets the label size itself to fit. Empty text turns AutoSize off and pins
        /// the width at 180, so the blank label keeps a stable size instead of shrinking.
        /// </summary>
        internal void SetBandwidthText(string text)
        {
            bandwidthLabel.Text = text;
            bandwidthLabel.AutoSize = !string.IsNullOrEmpty(text);
            if (string.IsNullOrEmpty(text))
                bandwidthLabel.Width = 180;
        }

        /// <summary>
        /// Takes focus on mouse activation when the strip can accept it. OnGotFocus then hands
        /// focus to the edit box.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WindowsMessages.WM_MOUSEACTIVATE && CanFocus && !Focused)
                Focus();
            // Any exception thrown while erasing the background is swallowed, and the message is
            // not passed to the base handler a second time.
            if (m.Msg == WindowsMessages.WM_ERASEBKGND)
            {
                try { base.WndProc(ref m); } catch (Exception) { }
                return;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// The strip never keeps focus. Whatever focuses it, the edit box receives focus right
        /// after.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            WindowControl.FocusEditbox();
        }

        /// <summary>
        /// Needs a selected window with a server. It opens a modal prompt filled with the current
        /// nick and sends /nick with PopupString only when the dialog returns OK and that string is
        /// non-empty.
        /// </summary>
        private static void StatusChangeUserNick(object sender, EventArgs e)
        {
            var win = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (win == null || win.Server == null)
                return;
            var p = new Popup(Options.Options.MainForm, Language.ChangeUsernick, Language.ChangeUsernick, win.Server.Nick, "e", new System.Collections.Generic.List<string>());
            // The popup is stored in MainForm.Popup, and the using block disposes it after the
            // dialog closes.
            MainForm.Popup = p;
            using (MainForm.Popup)
            {
                if (MainForm.Popup.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) != DialogResult.OK)
                    return;
            }
            if (Options.Options.MainForm.PopupString.Length <= 0) return;
            Scripting.ExecuteAlias("/nick " + Options.Options.MainForm.PopupString, WindowControl.SelectedWindow,
                null);
        }

        /// <summary>
        /// Handles the player entries, whose Tag holds the player number, with 0 meaning disabled.
        /// The exact type check ignores subclasses of CustomMenuItem.
        /// </summary>
        private static void ChangeMediaPlayer(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(CustomMenuItem))
            {
                var item = sender as CustomMenuItem;
                if (item == null)
                    return;
                try
                {
                    // A failure in ChangePlayer is only logged, and the choice is still saved and
                    // applied below.
                    Options.Options.MainForm.NowPlaying.ChangePlayer((int)item.Tag);
                }
                catch (Exception ex)
                { Tools.SDebug("ChangeMediaPlayer: " + ex.Message); }
                Files.SaveConfig("MediaPlayer", "MediaPlayer", item.Tag.ToString());
                NowPlaying.MyMediaPlayer = (int) item.Tag;
                NowPlaying.MetaDetectMediaPlayer();
                // Any nonzero choice shows the player label. Choosing 0 hides it, and the
                // ShowMediaplayer setter also blanks the label's text. The value is saved under
                // the same key as the Show Media Player toggle.
                ShowMediaplayer = (int) item.Tag > 0;
                Files.SaveConfig(nameof(Statusbar), "StatusWinamp", ShowMediaplayer.ToString());
            }
            // Runs for every sender, so the toolbar's player icons are refreshed even when the
            // type check above fails.
            Options.Options.MainForm.Toolbar.SetMediaPlayerIcons();
        }

        /// <summary>
        /// Opens the font dialog modelessly over the top form, passing Segoe UI 9 Regular as
        /// defaults and the current statics as the starting selection.
        /// </summary>
        private static void ChangeFont(object sender, EventArgs e)
        {
            var font = new CustomFontDialog(MainForm.GetTopForm(Options.Options.MainForm), null, CustomFontDialog.FontDialogType.Statusbar, true, false, "Segoe UI", 9, FontStyle.Regular, StatusbarFont, StatusbarFontSize, StatusbarFontStyle);
            font.Show(MainForm.GetTopForm(Options.Options.MainForm));
        }

        /// <summary>
        /// Rebuilds the whole menu for the item under the cursor. Custom labels get their own menu;
        /// otherwise the menu holds background, position, font, item-specific entries for the
        /// player or bandwidth label, and the Show toggles.
        /// </summary>
        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            e.Cancel = false;
            // Finds the item under the cursor with the base GetItemAt, after converting the screen
            // position to client coordinates.
            var item = GetItemAt(PointToClient(MousePosition));
            // Returns before the Clear below, so building the custom menu is left entirely to
            // Menus.GetCustomStatusbar and the label's Popup.
            if (item is StatusLabel sl && CustomItems.ContainsKey(sl.Name))
            {
                Menus.GetCustomStatusbar(ContextMenuStrip, sl.Popup);
                return;
            }
            ContextMenuStrip.Items.Clear();

            var background = new CustomMenuItem { Text = Language.Background };
            var backgroundSelect = new CustomMenuItem { Text = Language.Select };
            backgroundSelect.Click += (a, b) =>
            {
                // Only an existing file is accepted. The command keeps the current layout by
                // passing its layout character after -y.
                var f = Choose.SelectFile(MainForm.GetTopForm(Options.Options.MainForm), Backgrounds.StatusbarFile, "5");
                if (string.IsNullOrEmpty(f) || !System.IO.File.Exists(f))
                    return;
                Scripting.ExecuteAlias("/background -y" + Backgrounds.GetLayoutChar(BackgroundImageLayout) + " " + Strings.Qt(f), WindowControl.SelectedWindow, null);
            };
            background.DropDownItems.Add(backgroundSelect);

            backgroundSelect = new CustomMenuItem { Text = Language.None };
            // Every background action is a /background -y command. The letter after -y selects
            // clearing or a layout, and each layout entry is ticked when it matches
            // BackgroundImageLayout.
            backgroundSelect.Click += (a, b) => Scripting.ExecuteAlias("/background -yx", WindowControl.SelectedWindow, null);
            background.DropDownItems.Add(backgroundSelect);

            background.DropDownItems.Add(new ToolStripSeparator());
            var backgroundCenter = new CustomMenuItem
            {
                Text = Language.Center, Checked = BackgroundImageLayout == ImageLayout.Center
            };
            backgroundCenter.Click += (a, b) => Scripting.ExecuteAlias("/background -yc", WindowControl.SelectedWindow, null);
            var backgroundStretched = new CustomMenuItem
            {
                Text = Language.Stretch, Checked = BackgroundImageLayout == ImageLayout.Stretch
            };
            backgroundStretched.Click += (a, b) => Scripting.ExecuteAlias("/background -yr", WindowControl.SelectedWindow, null);
            var backgroundTile = new CustomMenuItem
            {
                Text = Language.Tile, Checked = BackgroundImageLayout == ImageLayout.Tile
            };
            backgroundTile.Click += (a, b) => Scripting.ExecuteAlias("/background -yt", WindowControl.SelectedWindow, null);
            var backgroundZoom = new CustomMenuItem { Text = Language.Zoom, Checked = BackgroundImageLayout == ImageLayout.Zoom };
            backgroundZoom.Click += (a, b) => Scripting.ExecuteAlias("/background -yf", WindowControl.SelectedWindow, null);
            var backgroundLayoutNone = new CustomMenuItem { Text = Language.None, Checked = BackgroundImageLayout == ImageLayout.None };
            backgroundLayoutNone.Click += (a, b) => Scripting.ExecuteAlias("/background -yn", WindowControl.SelectedWindow, null);

            background.DropDownItems.AddRange(new ToolStripItem[] { backgroundCenter, backgroundStretched, backgroundTile, backgroundZoom, backgroundLayoutNone });
            ContextMenuStrip.Items.Add(background);

            var position = new CustomMenuItem { Text = Language.Position };
            var positionTop = new CustomMenuItem { Text = Language.Top, Checked = MetaStatusbarDockStyle == DockStyle.Top };
            // Each position entry follows the same steps: ignore the side already in use, record
            // the side for the current mode under StatusbarDock or FullscreenStatusbar, move the
            // strip into that side's ToolStripPanel, then size it from the first displayed item.
            positionTop.Click += (a, b) =>
            {
                if (MetaStatusbarDockStyle == DockStyle.Top)
                    return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenStatusbarDockStyle = DockStyle.Top;
                    Files.SaveConfig(nameof(Statusbar), "FullscreenStatusbar",
                        FullscreenStatusbarDockStyle.ToString());
                }
                else
                {
                    StatusbarDockStyle = DockStyle.Top;
                    Files.SaveConfig(nameof(Statusbar), "StatusbarDock", StatusbarDockStyle.ToString());
                }
                Options.Options.MainForm.ToolStripPanelTop.Join(this, 0, 0);
                // Top and bottom take the first item's preferred height, and left and right take
                // its preferred width. With no displayed item the size falls back to 50.
                Height = DisplayedItems.Count > 0 ? DisplayedItems[0].GetPreferredSize(new Size(0, 0)).Height : 50;
            };
            position.DropDownItems.Add(positionTop);
            var positionLeft = new CustomMenuItem { Text = Language.Left, Checked = MetaStatusbarDockStyle == DockStyle.Left };
            positionLeft.Click += (a, b) =>
            {
                if (MetaStatusbarDockStyle == DockStyle.Left)
                    return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenStatusbarDockStyle = DockStyle.Left;
                    Files.SaveConfig(nameof(Statusbar), "FullscreenStatusbar",
                        FullscreenStatusbarDockStyle.ToString());
                }
                else
                {
                    StatusbarDockStyle = DockStyle.Left;
                    Files.SaveConfig(nameof(Statusbar), "StatusbarDock", StatusbarDockStyle.ToString());
                }
                Options.Options.MainForm.ToolStripPanelLeft.Join(this, 0, 0);
                Width = DisplayedItems.Count > 0 ? DisplayedItems[0].GetPreferredSize(new Size(0, 0)).Width : 50;
            };
            position.DropDownItems.Add(positionLeft);
            var positionBottom = new CustomMenuItem { Text = Language.Bottom, Checked = MetaStatusbarDockStyle == DockStyle.Bottom };
            positionBottom.Click += (a, b) =>
            {
                if (MetaStatusbarDockStyle == DockStyle.Bottom)
                    return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenStatusbarDockStyle = DockStyle.Bottom;
                    Files.SaveConfig(nameof(Statusbar), "FullscreenStatusbar",
                        FullscreenStatusbarDockStyle.ToString());
                }
                else
                {
                    StatusbarDockStyle = DockStyle.Bottom;
                    Files.SaveConfig(nameof(Statusbar), "StatusbarDock", StatusbarDockStyle.ToString());
                }
                // Joining at the bottom panel's current height places the strip after rows already
                // in that panel.
                Options.Options.MainForm.ToolStripPanelBottom.Join(this, 0,
                    Options.Options.MainForm.ToolStripPanelBottom.Height);
                Height = DisplayedItems.Count > 0 ? DisplayedItems[0].GetPreferredSize(new Size(0, 0)).Height : 50;
            };
            position.DropDownItems.Add(positionBottom);
            var positionRight = new CustomMenuItem { Text = Language.Right, Checked = MetaStatusbarDockStyle == DockStyle.Right };
            positionRight.Click += (a, b) =>
            {
                if (MetaStatusbarDockStyle == DockStyle.Right)
                    return;
                if (Options.Options.MainForm.FullScreen)
                {
                    FullscreenStatusbarDockStyle = DockStyle.Right;
                    Files.SaveConfig(nameof(Statusbar), "FullscreenStatusbar",
                        FullscreenStatusbarDockStyle.ToString());
                }
                else
                {
                    StatusbarDockStyle = DockStyle.Right;
                    Files.SaveConfig(nameof(Statusbar), "StatusbarDock", StatusbarDockStyle.ToString());
                }
                Options.Options.MainForm.ToolStripPanelRight.Join(this,
                    Options.Options.MainForm.ToolStripPanelBottom.Width, 0);
                Width = DisplayedItems.Count > 0 ? DisplayedItems[0].GetPreferredSize(new Size(0, 0)).Width : 50;
            };
            position.DropDownItems.Add(positionRight);
            ContextMenuStrip.Items.Add(position);
            ContextMenuStrip.Items.Add(new ToolStripSeparator());

            var changeFont = new CustomMenuItem { Text = Language.ChangeFont };
            changeFont.Click += ChangeFont;
            ContextMenuStrip.Items.Add(changeFont);
            ContextMenuStrip.Items.Add(new ToolStripSeparator());

            // Only a right-click on the media player label adds the player list. Each entry's Tag
            // is its player number, and the entry is ticked when it equals
            // NowPlaying.MyMediaPlayer.
            if (item is ToolStripStatusLabel && item == mediaPlayerLabel)
            {
                var tsl = (ToolStripStatusLabel)item;
                var mediaPlayer = new CustomMenuItem
                {
                    Text = Language.MediaPlayer
                };
                var mediaPlayerWinamp = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "Winamp"),
                    Tag = 1
                };
                mediaPlayerWinamp.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 1)
                    mediaPlayerWinamp.Checked = true;
                var mediaPlayerTidal = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "Tidal"),
                    Tag = 2
                };
                mediaPlayerTidal.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 2)
                    mediaPlayerTidal.Checked = true;
                var mediaPlayerQCDPlayer = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "QCDPlayer"),
                    Tag = 3
                };
                mediaPlayerQCDPlayer.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 3)
                    mediaPlayerQCDPlayer.Checked = true;
                var mediaPlayerItunes = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "iTunes"),
                    Tag = 4
                };
                mediaPlayerItunes.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 4)
                    mediaPlayerItunes.Checked = true;
                var mediaPlayerMusikCube = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "MusikCube"),
                    Tag = 5
                };
                mediaPlayerMusikCube.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 5)
                    mediaPlayerMusikCube.Checked = true;
                var mediaPlayerMediaMonkey = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "MediaMonkey"),
                    Tag = 6
                };
                mediaPlayerMediaMonkey.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 6)
                    mediaPlayerMediaMonkey.Checked = true;
                var mediaPlayerXmplay = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "XMPlay"),
                    Tag = 7
                };
                mediaPlayerXmplay.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 7)
                    mediaPlayerXmplay.Checked = true;
                var mediaPlayerFoobar2000 = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "foobar2000"),
                    Tag = 8
                };
                mediaPlayerFoobar2000.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 8)
                    mediaPlayerFoobar2000.Checked = true;
                var mediaPlayerSpotify = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "Spotify"),
                    Tag = 9
                };
                mediaPlayerSpotify.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 9)
                    mediaPlayerSpotify.Checked = true;
                var mediaPlayerVlc = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "VLC Media Player"),
                    Tag = 10
                };
                mediaPlayerVlc.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 10)
                    mediaPlayerVlc.Checked = true;
                var mediaPlayerMpc = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "Media Player Classic"),
                    Tag = 11
                };
                mediaPlayerMpc.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 11)
                    mediaPlayerMpc.Checked = true;
                var mediaPlayerMusicBee = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "MusicBee"),
                    Tag = 12
                };
                mediaPlayerMusicBee.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 12)
                    mediaPlayerMusicBee.Checked = true;
                var mediaPlayerPotPlayer = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "PotPlayer"),
                    Tag = 13
                };
                mediaPlayerPotPlayer.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 13)
                    mediaPlayerPotPlayer.Checked = true;
                var mediaPlayerSmPlayer = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "SMPlayer"),
                    Tag = 14
                };
                mediaPlayerSmPlayer.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 14)
                    mediaPlayerSmPlayer.Checked = true;
                var mediaPlayerAimp = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "AIMP"),
                    Tag = 15
                };
                mediaPlayerAimp.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 15)
                    mediaPlayerAimp.Checked = true;
                var mediaPlayerBomi = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "bomi"),
                    Tag = 16
                };
                mediaPlayerBomi.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 16)
                    mediaPlayerBomi.Checked = true;
                var mediaPlayerMpv = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "mpv"),
                    Tag = 17
                };
                mediaPlayerMpv.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 17)
                    mediaPlayerMpv.Checked = true;
                var mediaPlayerMixxx = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "Mixxx"),
                    Tag = 19
                };
                mediaPlayerMixxx.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 19)
                    mediaPlayerMixxx.Checked = true;
                var mediaPlayerAudacious = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = string.Format(Language.Show0, "Audacious"),
                    Tag = 20
                };
                mediaPlayerAudacious.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 20)
                    mediaPlayerAudacious.Checked = true;
                // Disable carries Tag 0, so ChangeMediaPlayer hides the player label when it is
                // chosen.
                var mediaPlayerDisable = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = Language.Disable,
                    Tag = 0
                };
                mediaPlayerDisable.Click += ChangeMediaPlayer;
                if (NowPlaying.MyMediaPlayer == 0)
                    mediaPlayerDisable.Checked = true;

                mediaPlayer.DropDownItems.AddRange(new ToolStripItem[] { mediaPlayerWinamp, mediaPlayerTidal, mediaPlayerQCDPlayer, mediaPlayerItunes,
                    mediaPlayerMusikCube, mediaPlayerMediaMonkey, mediaPlayerXmplay, mediaPlayerFoobar2000, mediaPlayerSpotify, mediaPlayerVlc,
                    mediaPlayerMpc, mediaPlayerMusicBee, mediaPlayerPotPlayer, mediaPlayerSmPlayer, mediaPlayerAimp, mediaPlayerBomi,
                    mediaPlayerMpv, mediaPlayerMixxx, mediaPlayerAudacious, mediaPlayerDisable });
                ContextMenuStrip.Items.Add(mediaPlayer);
                ContextMenuStrip.Items.Add(new ToolStripSeparator());
            }
            else if (item is ToolStripStatusLabel && item == bandwidthLabel)
            {
                var tsl = (ToolStripStatusLabel)item;
                // One entry per interface description, ticked when that description matches the
                // saved Sysinfo.NetworkAdaptor.
                var interfaces = Sysinfo.GetNetworkInterfaces();
                for (var i = 0; i < interfaces.Length; i++)
                {
                    var bw = new CustomMenuItem
                    {
                        Name = tsl.Name,
                        Text = interfaces[i].Description,
                        Checked = Strings.Compare(interfaces[i].Description, ZensaLix.Utils.Sysinfo.NetworkAdaptor, true)
                    };
                    bw.Click += ChangeNetwork;
                    ContextMenuStrip.Items.Add(bw);
                }
                var bwDisable = new CustomMenuItem
                {
                    Name = tsl.Name,
                    Text = Language.Disable,
                    Checked = Strings.Compare(Language.Disable, ZensaLix.Utils.Sysinfo.NetworkAdaptor, true) ||
                              string.IsNullOrEmpty(ZensaLix.Utils.Sysinfo.NetworkAdaptor)
                };
                bwDisable.Click += ChangeNetwork;
                ContextMenuStrip.Items.Add(bwDisable);
                ContextMenuStrip.Items.Add(new ToolStripSeparator());
            }

            // The Show toggles use their Tag both as the switch key in ToggleVisible and as the
            // config key it saves under. Each is ticked from the live label visibility, except the
            // media player entry, which reads ShowMediaplayer.
            var unhide = new CustomMenuItem
            {
                Text = string.Format(Language.Show0, Language.Info),
                Tag = "StatusInfo",
                Checked = infoLabel.Visible
            };
            unhide.Click += ToggleVisible;
            ContextMenuStrip.Items.Add(unhide);
            unhide = new CustomMenuItem
            {
                Text = string.Format(Language.Show0, Language.Nick),
                Tag = "StatusNick",
                Checked = nickLabel.Visible
            };
            unhide.Click += ToggleVisible;
            ContextMenuStrip.Items.Add(unhide);
            unhide = new CustomMenuItem
            {
                Text = string.Format(Language.Show0, Language.Server),
                Tag = "StatusServer",
                Checked = serverLabel.Visible
            };
            unhide.Click += ToggleVisible;
            ContextMenuStrip.Items.Add(unhide);
            unhide = new CustomMenuItem
            {
                Text = string.Format(Language.Show0, Language.Lag),
                Tag = "StatusLag",
                Checked = lagLabel.Visible
            };
            unhide.Click += ToggleVisible;
            ContextMenuStrip.Items.Add(unhide);
            unhide = new CustomMenuItem
            {
                Text = string.Format(Language.Show0, Language.Soundstatus),
                Tag = "HlSoundStatus",
                Checked = muteLabel.Visible
            };
            unhide.Click += ToggleVisible;
            ContextMenuStrip.Items.Add(unhide);
            unhide = new CustomMenuItem
            {
                Text = string.Format(Language.Show0, Language.MediaPlayer),
                Tag = "StatusWinamp",
                Checked = ShowMediaplayer
            };
            unhide.Click += ToggleVisible;
            ContextMenuStrip.Items.Add(unhide);
            unhide = new CustomMenuItem
            {
                Text = string.Format(Language.Show0, Language.Bandwidth),
                Tag = "StatusBw",
                Checked = bandwidthLabel.Visible
            };
            unhide.Click += ToggleVisible;
            ContextMenuStrip.Items.Add(unhide);
            unhide = new CustomMenuItem
            {
                Text = string.Format(Language.Show0, Language.DCCTransfers),
                Tag = "StatusProgress",
                Checked = toolStripProgress.Visible
            };
            unhide.Click += ToggleVisible;
            ContextMenuStrip.Items.Add(unhide);
        }

        /// <summary>
        /// Sends /np only while the player label has text.
        /// </summary>
        private void ShowNowplaying(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(mediaPlayerLabel.Text))
                Scripting.ExecuteAlias("/np", WindowControl.SelectedWindow, null);
        }

        /// <summary>
        /// Flips the static flag matching the entry's Tag, compared in lower case, and applies it
        /// to the label's Visible. The media player case only flips ShowMediaplayer, whose setter
        /// clears the text when it turns off.
        /// </summary>
        private void ToggleVisible(object sender, EventArgs e)
        {
            if(sender.GetType() != typeof(CustomMenuItem))
                return;
            var item = (CustomMenuItem)sender;
            // Entries without a Tag are ignored.
            if (string.IsNullOrEmpty((string)item.Tag))
                return;
            switch (item.Tag.ToString().ToLowerInvariant())
            {
                case "statusinfo":
                    ShowInfo = !ShowInfo;
                    infoLabel.Visible = ShowInfo;
                    break;
                case "statuslag":
                    ShowLag = !ShowLag;
                    lagLabel.Visible = ShowLag;
                    break;
                case "statusserver":
                    ShowServer = !ShowServer;
                    serverLabel.Visible = ShowServer;
                    break;
                case "statusnick":
                    ShowNick = !ShowNick;
                    nickLabel.Visible = ShowNick;
                    break;
                case "statuswinamp":
                    ShowMediaplayer = !ShowMediaplayer;
                    break;
                case "statusbw":
                    ShowBw = !ShowBw;
                    bandwidthLabel.Visible = ShowBw;
                    break;
                case "hlsoundstatus":
                    ShowSound = !ShowSound;
                    muteLabel.Visible = ShowSound;
                    break;
                case "statusprogress":
                    ShowProgress = !ShowProgress;
                    toolStripProgress.Visible = ShowProgress;
                    break;
            }
            // Saves the negation of the entry's Checked value, which came from the label's
            // visibility when the menu was built, under the Tag as written.
            Files.SaveConfig(nameof(Statusbar), (string)item.Tag, (!item.Checked).ToString());
        }

        /// <summary>
        /// Switches the bandwidth source to the clicked entry's text and saves it under Sysinfo/Bw.
        /// Entries with empty text are ignored.
        /// </summary>
        private void ChangeNetwork(object sender, EventArgs e)
        {
            if (sender.GetType() != typeof(CustomMenuItem))
                return;
            if (!(sender is CustomMenuItem item) || string.IsNullOrEmpty(item.Text))
                return;
            // Blanks the label first, which pins it at 180 wide until text for the new adapter is
            // set.
            SetBandwidthText(string.Empty);
            Sysinfo.NetworkAdaptor = item.Text;
            Files.SaveConfig(nameof(Sysinfo), "Bw", Sysinfo.NetworkAdaptor);
        }
    }
}
