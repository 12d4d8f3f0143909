/*
 * Edits icon settings through two tabs: a general tab holding a fixed list of 33 icon file paths
 * plus a favicon checkbox, and a nicklist tab holding a list of nick icon items plus a visibility
 * checkbox. Reset fills both tabs with blank defaults, LoadCurrent copies the current options into
 * them, and Save turns the tabs' state back into INI-style text with an [Icons] section and a
 * [NickListIcons] section. Reset, LoadCurrent and Save share slot numbers 0 to 32, so each index
 * means the same icon in Reset's list, LoadCurrent's assignments and Save's keys. The constructor
 * calls Reset, so the 33 slots exist before LoadCurrent indexes into them.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;

using ZensaLix.Utils;
using ZensaLix.Options;
using ZensaLix.GUI.Controls;

using ZensaLix.GUI.OptionPanels.IconsTabs;

namespace ZensaLix.GUI.OptionPanels;

internal sealed class OptionsIcons : OptionsControl {
  private System.ComponentModel.IContainer components;

  /// <summary>
  /// The two tab pages are created with the panel and live as long as it. The constructor adds them
  /// to tabControl1 in this order: icons first, nicklist second.
  /// </summary>
  private readonly IconsTab iconsTab = new IconsTab ();
  private readonly NicklistIconsTab nicklistIconsTab = new NicklistIconsTab ();
  private ZensaLix.GUI.Controls.NewTabControl.NewTabControl tabControl1;

  /// <summary>
  /// Dock is set before InitializeComponent. The tabs are added after it, because tabControl1 only
  /// exists once InitializeComponent has created it.
  /// </summary>
  internal OptionsIcons () {
    Dock = DockStyle.Fill;
    InitializeComponent ();

    iconsTab.Text = Language.Icons;
    nicklistIconsTab.Text = Language.Nicklist;

    tabControl1.Tabs.Add (iconsTab);
    tabControl1.Tabs.Add (nicklistIconsTab);

    // This assignment comes after InitializeComponent, so it replaces the "OptionsIcons" name set
    // there, and the panel ends up named "panel23".
    Name = "panel23";

    // Reset runs last so that the icon list already holds its 33 slots when LoadCurrent later
    // writes to indexes 0 to 32.
    Reset ();
  }

  #region Public Properties
  /// <summary>
  /// Constant identifier for this panel, independent of any tab state.
  /// </summary>
  internal override string Url {
    get {
      return "Icons_Options";
    }
  }
  #endregion

  #region Public Methods

  /// <summary>
  /// Passes the mask straight to the nicklist tab and leaves the general icons tab untouched.
  /// </summary>
  internal void Open(string mask) {
    nicklistIconsTab.Open(mask);
  }

  /// <summary>
  /// Clears and rebuilds the icon list rather than blanking existing entries. After Reset the list
  /// always has exactly 33 empty strings, whatever its earlier length.
  /// </summary>
  internal override void Reset () {
    iconsTab.Icons.Clear ();

    // The count of 33 matches the highest index, 32, used by LoadCurrent and Save. Adding an icon
    // means raising this count and adding a matching line in both of those methods.
    for (int i = 0; i < 33; i++) {
      iconsTab.Icons.Add (string.Empty);
    }

    // Selection goes back to the first entry of the icons combo box.
    iconsTab.ComboBox.SelectedIndex = 0;

    iconsTab.FavIcons.Checked = false;

    nicklistIconsTab.ShowNicklistIcons.Checked = false;
    nicklistIconsTab.NickIconList.Clear ();
    // Passes -1 because the nick icon list was just emptied and there is no item to select.
    // LoadCurrent passes 0 instead when it has items.
    nicklistIconsTab.UpdateItems (-1);
  }

  /// <summary>
  /// Only overwrites slots whose configured file exists on disk. A slot whose file is missing keeps
  /// its previous value, which is the empty string when Reset ran just before. For example, if only
  /// MainIconFile and DccFile exist, slots 0 and 20 get paths and the other 31 stay as they were.
  /// </summary>
  internal override void LoadCurrent () {
    if (Files.IsFile (ZensaLix.Options.Icons.MainIconFile)) {
      iconsTab.Icons [0] = ZensaLix.Options.Icons.MainIconFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.ServerConnectedFile)) {
      iconsTab.Icons [1] = ZensaLix.Options.Icons.ServerConnectedFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.ChannelIconFile)) {
      iconsTab.Icons [2] = ZensaLix.Options.Icons.ChannelIconFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.PrivIconFile)) {
      iconsTab.Icons [3] = ZensaLix.Options.Icons.PrivIconFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.ToolIconFile)) {
      iconsTab.Icons [4] = ZensaLix.Options.Icons.ToolIconFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.CustomIconFile)) {
      iconsTab.Icons [5] = ZensaLix.Options.Icons.CustomIconFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.FolderIconFile)) {
      iconsTab.Icons [6] = ZensaLix.Options.Icons.FolderIconFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.NotifyIconFile)) {
      iconsTab.Icons [7] = ZensaLix.Options.Icons.NotifyIconFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.MonitorIconFile)) {
      iconsTab.Icons [8] = ZensaLix.Options.Icons.MonitorIconFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.HighlightIconFile)) {
      iconsTab.Icons [9] = ZensaLix.Options.Icons.HighlightIconFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.TreebarArrowDownFile)) {
      iconsTab.Icons [10] = ZensaLix.Options.Icons.TreebarArrowDownFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.TreebarArrowRightFile)) {
      iconsTab.Icons [11] = ZensaLix.Options.Icons.TreebarArrowRightFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.ScrollToBottomFile)) {
      iconsTab.Icons [12] = ZensaLix.Options.Icons.ScrollToBottomFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.TreebarCloseIconFile)) {
      iconsTab.Icons [13] = ZensaLix.Options.Icons.TreebarCloseIconFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.LineMarkerIconFile)) {
      iconsTab.Icons [14] = ZensaLix.Options.Icons.LineMarkerIconFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.ConnectedFile)) {
      iconsTab.Icons [15] = ZensaLix.Options.Icons.ConnectedFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.ConnectingFile)) {
      iconsTab.Icons [16] = ZensaLix.Options.Icons.ConnectingFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.DisconnectedFile)) {
      iconsTab.Icons [17] = ZensaLix.Options.Icons.DisconnectedFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.ServerListFile)) {
      iconsTab.Icons [18] = ZensaLix.Options.Icons.ServerListFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.OptionsFile)) {
      iconsTab.Icons [19] = ZensaLix.Options.Icons.OptionsFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.DccFile)) {
      iconsTab.Icons [20] = ZensaLix.Options.Icons.DccFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.CascadeFile)) {
      iconsTab.Icons [21] = ZensaLix.Options.Icons.CascadeFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.TileHorizFile)) {
      iconsTab.Icons [22] = ZensaLix.Options.Icons.TileHorizFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.TileVertFile)) {
      iconsTab.Icons [23] = ZensaLix.Options.Icons.TileVertFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.WinampFile)) {
      iconsTab.Icons [24] = ZensaLix.Options.Icons.WinampFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.PreviousFile)) {
      iconsTab.Icons [25] = ZensaLix.Options.Icons.PreviousFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.PlayFile)) {
      iconsTab.Icons [26] = ZensaLix.Options.Icons.PlayFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.PauseFile)) {
      iconsTab.Icons [27] = ZensaLix.Options.Icons.PauseFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.StopFile)) {
      iconsTab.Icons [28] = ZensaLix.Options.Icons.StopFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.NextFile)) {
      iconsTab.Icons [29] = ZensaLix.Options.Icons.NextFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.NowPlayingFile)) {
      iconsTab.Icons [30] = ZensaLix.Options.Icons.NowPlayingFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.ChannelListFile)) {
      iconsTab.Icons [31] = ZensaLix.Options.Icons.ChannelListFile;
    }
    if (Files.IsFile (ZensaLix.Options.Icons.ScriptsEditorFile)) {
      iconsTab.Icons [32] = ZensaLix.Options.Icons.ScriptsEditorFile;
    }

    // Runs after all 33 slots are filled, so whatever LoadIcon reads from the tab already includes
    // the loaded paths.
    iconsTab.LoadIcon ();

    iconsTab.FavIcons.Checked = ZensaLix.Options.Icons.UseFavIcon;

    nicklistIconsTab.ShowNicklistIcons.Checked = ZensaLix.Options.NicklistIcons.ShowNicklistIcons;
    // The tab's list is replaced with the result of NicklistColors.CloneNickItems applied to the
    // option items, not with the option list object itself.
    nicklistIconsTab.NickIconList = NicklistColors.CloneNickItems (ZensaLix.Options.NicklistIcons.NickIconItems);
    // Selects the first item when any were loaded; otherwise it passes -1, as Reset does for an
    // empty list.
    nicklistIconsTab.UpdateItems (nicklistIconsTab.NickIconList.Count > 0 ? 0 : -1);
  }

  /// <summary>
  /// Builds the text in two sections separated by a blank line. [Icons] has one Key=path line per
  /// slot in index order 0 to 32, followed by the FavIcons and ShowNicklistIcons flags.
  /// [NickListIcons] has one line per nick icon item. Each slot's key here pairs with the option
  /// LoadCurrent reads into that same index.
  /// </summary>
  internal override string Save () {
    // Called before the Icons list is read, so whatever SaveIcon changes in the tab is included in
    // the saved text.
    iconsTab.SaveIcon ();

    StringBuilder icons = new StringBuilder ();
    icons.Append ("[Icons]");
    icons.Append (Environment.NewLine);
    icons.Append ("MainIcon=");
    // Every icon path goes through Files.ReplacePath before it is written. An untouched slot still
    // holds the empty string from Reset.
    icons.Append (Files.ReplacePath (iconsTab.Icons [0]));
    icons.Append (Environment.NewLine);
    icons.Append ("ServerIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [1]));
    icons.Append (Environment.NewLine);
    icons.Append ("ChannelIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [2]));
    icons.Append (Environment.NewLine);
    icons.Append ("PrivIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [3]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [4]));
    icons.Append (Environment.NewLine);
    icons.Append ("CustomIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [5]));
    icons.Append (Environment.NewLine);
    icons.Append ("FolderIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [6]));
    icons.Append (Environment.NewLine);
    icons.Append ("NotifyIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [7]));
    icons.Append (Environment.NewLine);
    icons.Append ("MonitorIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [8]));
    icons.Append (Environment.NewLine);
    icons.Append ("HighlightIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [9]));
    icons.Append (Environment.NewLine);
    icons.Append ("TreebarArrowDownIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [10]));
    icons.Append (Environment.NewLine);
    icons.Append ("TreebarArrowRightIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [11]));
    icons.Append (Environment.NewLine);
    icons.Append ("ScrollToBottomIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [12]));
    icons.Append (Environment.NewLine);
    icons.Append ("TreebarCloseIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [13]));
    icons.Append (Environment.NewLine);
    icons.Append ("LineMarkerIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [14]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarConnectedIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [15]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarConnectingIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [16]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarDisconnectedIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [17]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarServerlistIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [18]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarOptionsIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [19]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarDccIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [20]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarCascadeIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [21]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarTileHorizIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [22]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarTileVertIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [23]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarWinampIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [24]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarPrevIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [25]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarPlayIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [26]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarPauseIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [27]));
    icons.Append (Environment.NewLine);
    icons.Append ("toolbarstopIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [28]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarNextIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [29]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarNowPlayingIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [30]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarChannelListIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [31]));
    icons.Append (Environment.NewLine);
    icons.Append ("ToolbarScriptsEditorIcon=");
    icons.Append (Files.ReplacePath (iconsTab.Icons [32]));
    icons.Append (Environment.NewLine);
    icons.Append ("FavIcons=");
    // StringBuilder.Append of a bool writes "True" or "False".
    icons.Append (iconsTab.FavIcons.Checked);
    icons.Append (Environment.NewLine);
    icons.Append ("ShowNicklistIcons=");
    icons.Append (nicklistIconsTab.ShowNicklistIcons.Checked);
    icons.Append (Environment.NewLine);

    // The extra newline leaves a blank line between the [Icons] and [NickListIcons] sections.
    icons.Append (Environment.NewLine);

    icons.Append ("[NickListIcons]");
    icons.Append (Environment.NewLine);
    // Keys are numbered from zero by list position, so two items give the lines n0=... and n1=....
    // An empty list leaves the section header with no entries below it.
    for (int i = 0; i < nicklistIconsTab.NickIconList.Count; i++) {
      icons.Append ("n");
      icons.Append (i);
      icons.Append ('=');
      // Each item is turned into its value string by NicklistIcons.BuildNickIconString.
      icons.Append (NicklistIcons.BuildNickIconString (nicklistIconsTab.NickIconList [i]));
      icons.Append (Environment.NewLine);
    }

    // Ends the text with a blank line after the last section.
    icons.Append (Environment.NewLine);

    return icons.ToString ();
  }
  #endregion

  #region Windows Form Code

  /// <summary>
  /// On an explicit dispose, disposes the designer container when one exists, then lets the base
  /// class release the rest.
  /// </summary>
  protected override void Dispose (bool disposing) {
    if (disposing) {
      if (components != null) {
        components.Dispose ();
      }
    }
    base.Dispose (disposing);
  }

  /// <summary>
  /// Creates tabControl1 docked to fill the panel. The 413 by 177 size is the design-time size, and
  /// fill docking resizes the tab control along with the panel.
  /// </summary>
  private void InitializeComponent () {
            this.tabControl1 = new ZensaLix.GUI.Controls.NewTabControl.NewTabControl();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Size = new System.Drawing.Size(413, 177);
            this.tabControl1.TabIndex = 0;
            // 
            // OptionsIcons
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "OptionsIcons";
            this.Size = new System.Drawing.Size(413, 177);
            this.ResumeLayout(false);
  }

  #endregion
}
