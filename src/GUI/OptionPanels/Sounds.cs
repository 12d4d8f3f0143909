/*
 * Edits sound settings through four tabs: general sound switches, per-event sounds, beep settings
 * and per-file-type sound folders. Reset fills the tabs with defaults, LoadCurrent copies the
 * current sound options into them, and Save writes the tabs' state as a [Sounds] INI-style
 * section. The first three tabs are exposed through properties, and the first two are given this
 * panel when they are created. The beep include and exclude lists are kept only as joined strings
 * in two fields, which Reset and LoadCurrent set and Save writes unchanged.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;

using static ZensaLix.Utils.Enums;
using ZensaLix.IRC.Client;
using ZensaLix.GUI.Controls;

using ZensaLix.GUI.OptionPanels.SoundsTabs;

namespace ZensaLix.GUI.OptionPanels;

internal sealed class Sounds : OptionsControl {
  /// <summary>
  /// Left unassigned here because the constructor builds these tabs with this panel as an argument,
  /// which a field initializer cannot reference.
  /// </summary>
  private readonly SoundsTab soundsTab;
  private readonly SoundsEventsTab soundsEventsTab;
  private readonly SoundsBeepsTab soundsBeepsTab = new SoundsBeepsTab();
  private readonly SoundsFoldersTab soundsFoldersTab = new SoundsFoldersTab();

  private System.ComponentModel.IContainer components;
  private ZensaLix.GUI.Controls.NewTabControl.NewTabControl tabControl1;
  /// <summary>
  /// Hold the beeping exclude and include lists already joined with '¦', ready to be written as
  /// ExcludeBeep and IncludeBeep. Only Reset and LoadCurrent assign them in this class.
  /// </summary>
  private string excludeList = string.Empty;
  private string includeList = string.Empty;

  internal Sounds () {
    Dock = DockStyle.Fill;
    InitializeComponent ();

    // The tabs are created after InitializeComponent, so tabControl1 exists when they are added
    // below.
    soundsTab = new SoundsTab (this);
    soundsEventsTab = new SoundsEventsTab (this);

    soundsTab.Text = Language.Sounds;
    soundsEventsTab.Text = Language.Events;
    soundsBeepsTab.Text = Language.Beeps;
    soundsFoldersTab.Text = Language.Folders;

    tabControl1.Tabs.Add (soundsTab);
    tabControl1.Tabs.Add (soundsEventsTab);
    tabControl1.Tabs.Add (soundsBeepsTab);
    tabControl1.Tabs.Add (soundsFoldersTab);

    // Set after InitializeComponent, so it replaces the "Sounds" name assigned there.
    Name = "panel24";

    // Reset runs at construction so every tab holds default values before LoadCurrent is called.
    Reset ();
  }

  #region Public Properties
  internal override string Url {
    get {
      return "Sounds_Options";
    }
  }

  internal SoundsTab SoundsTab {
    get {
      return soundsTab;
    }
  }
  internal SoundsEventsTab SoundsEventsTab {
    get {
      return soundsEventsTab;
    }
  }
  internal SoundsBeepsTab SoundsBeepsTab {
    get {
      return soundsBeepsTab;
    }
  }
  #endregion

  #region Public Methods
  /// <summary>
  /// Rebuilds the event entries from the keys of Options.SoundOptions.SoundEvents, each with no
  /// file and a Play value of 0, so the tab lists the same events as the options. All five folder
  /// types default to the Sounds subfolder of Program.ConfDir.
  /// </summary>
  internal override void Reset () {
    excludeList = string.Empty;
    includeList = string.Empty;

    soundsTab.UseSounds.Checked = false;
    soundsTab.FocusedSound.Checked = false;
    soundsTab.PlayActiveWindows.Checked = false;
    soundsTab.MuteSounds.Checked = false;

    soundsEventsTab.ComboBox1.SelectedIndex = 0;
    soundsEventsTab.ComboBox2.SelectedIndex = 0;

    soundsEventsTab.TextBox1.Text = string.Empty;

    soundsEventsTab.SoundEvents.Clear ();

    foreach (SoundEvent item in Options.SoundOptions.SoundEvents.Keys) {
      SoundItem si = new SoundItem ();
      si.File = string.Empty;
      si.Play = 0;
      soundsEventsTab.SoundEvents.Add (item, si);
    }

    soundsBeepsTab.UseCustomBeep.Checked = false;
    soundsBeepsTab.CustomBeepFile.Text = string.Empty;

    soundsBeepsTab.Beeps.Value = 5;
    soundsBeepsTab.BeepsDelay.Value = 100;

    soundsFoldersTab.Folders.Clear ();
    soundsFoldersTab.Folders.Add ("Wave (*.wav)", System.IO.Path.Combine(Program.ConfDir, "Sounds"));
    soundsFoldersTab.Folders.Add ("Midi (*.mid)", System.IO.Path.Combine (Program.ConfDir, "Sounds"));
    soundsFoldersTab.Folders.Add ("Mp3 (*.mp3)", System.IO.Path.Combine (Program.ConfDir, "Sounds"));
    soundsFoldersTab.Folders.Add ("Wma (*.wma)", System.IO.Path.Combine (Program.ConfDir, "Sounds"));
    soundsFoldersTab.Folders.Add("Ogg (*.ogg)", System.IO.Path.Combine(Program.ConfDir, "Sounds"));

    // The folder text box is refreshed only when a folder is currently selected, and CurrentFolder
    // is used as the key into Folders.
    if (!string.IsNullOrEmpty (soundsFoldersTab.CurrentFolder)) {
      soundsFoldersTab.TextBoxFix1.Text = soundsFoldersTab.Folders [soundsFoldersTab.CurrentFolder];
    }
  }

  /// <summary>
  /// Reads the checkbox directly, so it reflects the tab's current state rather than the stored
  /// option.
  /// </summary>
  internal bool MuteSounds {
    get {
      return soundsTab.MuteSounds.Checked;
    }
  }
  internal override void LoadCurrent () {
    // The lists are joined with '¦' between items. For example, ["a", "b"] becomes "a¦b", and an
    // empty list gives an empty string.
    excludeList = string.Join ('¦'.ToString(), Options.SoundOptions.BeepingExcludeList.ToArray (), 0, Options.SoundOptions.BeepingExcludeList.Count);
    includeList = string.Join ('¦'.ToString(), Options.SoundOptions.BeepingIncludeList.ToArray (), 0, Options.SoundOptions.BeepingIncludeList.Count);

    soundsTab.UseSounds.Checked = Options.SoundOptions.UseSounds;
    soundsTab.FocusedSound.Checked = Options.SoundOptions.FocusedSound;
    soundsTab.PlayActiveWindows.Checked = Options.SoundOptions.PlayActiveWindows;
    soundsTab.MuteSounds.Checked = Options.SoundOptions.MuteSound;

    soundsEventsTab.SoundEvents.Clear ();

    // Each event is copied into a new SoundItem, so edits in the tab change these items and not
    // the option entries.
    foreach (SoundEvent item in Options.SoundOptions.SoundEvents.Keys) {
      SoundItem si = new SoundItem ();

      si.File = Options.SoundOptions.SoundEvents[item].File;
      si.Play = Options.SoundOptions.SoundEvents[item].Play;

      soundsEventsTab.SoundEvents.Add (item, si);
    }
    // Selects the first event and shows its values. The casts assume combo box index n corresponds
    // to SoundEvent value n, and that the Play value is a valid index in ComboBox2.
    soundsEventsTab.ComboBox1.SelectedIndex = 0;
    soundsEventsTab.ComboBox2.SelectedIndex = soundsEventsTab.SoundEvents [(SoundEvent)soundsEventsTab.ComboBox1.SelectedIndex].Play;
    soundsEventsTab.TextBox1.Text = soundsEventsTab.SoundEvents [(SoundEvent)soundsEventsTab.ComboBox1.SelectedIndex].File;

    soundsBeepsTab.UseCustomBeep.Checked = Options.SoundOptions.UseCustomBeep;
    soundsBeepsTab.CustomBeepFile.Text = Options.SoundOptions.CustomBeepFile;

    soundsBeepsTab.Beeps.Value = Options.SoundOptions.Beeps;
    soundsBeepsTab.BeepsDelay.Value = Options.SoundOptions.BeepDelay;

    soundsFoldersTab.Folders.Clear ();
    // The Options.SoundOptions.Folders keys are bare type names, while the tab keys are display
    // labels. Save recovers the bare name from the label's first word.
    soundsFoldersTab.Folders.Add ("Wave (*.wav)", Options.SoundOptions.Folders ["Wave"]);
    soundsFoldersTab.Folders.Add ("Midi (*.mid)", Options.SoundOptions.Folders ["Midi"]);
    soundsFoldersTab.Folders.Add ("Mp3 (*.mp3)", Options.SoundOptions.Folders ["Mp3"]);
    soundsFoldersTab.Folders.Add ("Wma (*.wma)", Options.SoundOptions.Folders ["Wma"]);
    soundsFoldersTab.Folders.Add ("Ogg (*.ogg)", Options.SoundOptions.Folders ["Ogg"]);

    if (!string.IsNullOrEmpty (soundsFoldersTab.CurrentFolder)) {
      soundsFoldersTab.TextBoxFix1.Text = soundsFoldersTab.Folders [soundsFoldersTab.CurrentFolder];
    }
  }

  /// <summary>
  /// SaveCurrentItem and SaveFolder run first so the event and folder being edited are stored in
  /// the tab's collections before those collections are read.
  /// </summary>
  internal override string Save () {
    soundsEventsTab.SaveCurrentItem ();
    soundsFoldersTab.SaveFolder ();

    StringBuilder sb = new StringBuilder ();
    sb.Append ("[Sounds]");
    sb.Append (Environment.NewLine);
    sb.Append ("UseSounds=");
    sb.Append (soundsTab.UseSounds.Checked);
    sb.Append (Environment.NewLine);
    sb.Append ("FocusedSounds=");
    sb.Append (soundsTab.FocusedSound.Checked);
    sb.Append (Environment.NewLine);
    sb.Append ("ActiveSounds=");
    sb.Append (soundsTab.PlayActiveWindows.Checked);
    sb.Append (Environment.NewLine);
    sb.Append ("UseCustomBeeps=");
    sb.Append (soundsBeepsTab.UseCustomBeep.Checked);
    sb.Append (Environment.NewLine);
    sb.Append ("CustomBeepsFile=");
    sb.Append (Utils.Files.ReplacePath (soundsBeepsTab.CustomBeepFile.Text));
    sb.Append (Environment.NewLine);
    sb.Append ("Beeps=");
    sb.Append (soundsBeepsTab.Beeps.Value);
    sb.Append (Environment.NewLine);
    sb.Append ("BeepsDelay=");
    sb.Append (soundsBeepsTab.BeepsDelay.Value);
    sb.Append (Environment.NewLine);
    sb.Append ("ExcludeBeep=");
    sb.Append (excludeList);
    sb.Append (Environment.NewLine);
    sb.Append ("IncludeBeep=");
    sb.Append (includeList);
    sb.Append (Environment.NewLine);
    // Only keys containing a space produce a line. For example, "Wave (*.wav)" splits to "Wave"
    // and is written as WaveFolder=path.
    foreach (string s in soundsFoldersTab.Folders.Keys) {
      string[] parts = s.Split (' ');
      if (parts.Length > 1) {
        sb.Append (parts [0] + "Folder=");
        sb.Append (Utils.Files.ReplacePath (soundsFoldersTab.Folders [s]));
        sb.Append (Environment.NewLine);
      }
    }
    // Each event key is Sounds_ plus its lowercased enum name. Play 1 writes 1, and Play 2 with a
    // file writes the path through Utils.Files.ReplacePath. Any other case, such as Play 0 or Play
    // 2 without a file, leaves the value empty.
    foreach (SoundEvent item in soundsEventsTab.SoundEvents.Keys) {
      sb.Append ("Sounds_" + item.ToString().ToLower() + "=");
      if (soundsEventsTab.SoundEvents [item].Play == 1) {
        sb.Append (1);
      }
      else if (soundsEventsTab.SoundEvents [item].Play == 2 && !string.IsNullOrEmpty (soundsEventsTab.SoundEvents [item].File)) {
        sb.Append (Utils.Files.ReplacePath (soundsEventsTab.SoundEvents [item].File));
      }
      sb.Append (Environment.NewLine);
    }
    sb.Append (Environment.NewLine);
    return sb.ToString ();
  }
  #endregion

  #region Windows Form Code

  /// <summary>
  /// On an explicit dispose, disposes the designer container when one exists, then defers to the
  /// base class.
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
  /// Creates tabControl1 docked to fill the panel, starting at the 413 by 172 design size.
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
            this.tabControl1.Size = new System.Drawing.Size(413, 172);
            this.tabControl1.TabIndex = 0;
            // 
            // Sounds
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "Sounds";
            this.Size = new System.Drawing.Size(413, 172);
            this.ResumeLayout(false);
  }

  #endregion
}
