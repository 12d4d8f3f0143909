/*
 * Runs the options dialog. It lists option categories in a tree and creates each category's page
 * only when its node is first selected. Typing in the search box switches to a second tree. A
 * background thread fills that tree with categories whose title or search terms contain the text.
 * Each new page is loaded from the current settings, appended to panelOrder, and its Save output
 * is added to currentOptions as a baseline. Closing compares that baseline with fresh output to
 * decide whether to ask about saving. Saving reads config.ini, drops the sections owned by opened
 * pages and by the misc block, appends fresh page output and a regenerated misc block, writes the
 * file and reloads the options.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.IO.Compression;
using System.Threading;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Core.IRCv3;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Plugins;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.OptionPanels;
using ZensaLix.Options;
using ZensaLix.EventHandlers;
using Toolbar = ZensaLix.GUI.Controls.Toolbar;
using AutoUserControl = ZensaLix.Options.AutoUserControl;

namespace ZensaLix.GUI
{
    /// <summary>
    /// A saved window whose size and position are restored in the constructor through LoadSettings.
    /// The main form keeps one instance in its OptionsForm property. Both close paths set that
    /// property back to null, so the next request builds a fresh dialog with no pages loaded.
    /// </summary>
    internal sealed class OptionsForm : SavedWindow
    {
        /// <summary>
        /// One field per category page. Each stays null until LoadPanel creates it the first time
        /// its node is selected. Code that reads a page either calls LoadPanel first, as the reset
        /// and help handlers do, or checks for null. BuildConfigMisc does the null check and falls
        /// back to the value already in effect for pages that were never opened.
        /// </summary>
        private OptionPanels.Messages messages;
        private OptionPanels.Backgrounds backgrounds;
        private OptionPanels.OColors ocolors;
        private OptionPanels.Highlights highlights;
        private OptionPanels.MediaPlayer mediaplayer;
        private OptionPanels.Windows windows;
        private OptionPanels.Logging logging;
        private OptionPanels.General general;
        private OptionPanels.ServerOptions oserver;
        private OptionPanels.QuickConnect quickConnect;
        private OptionPanels.Sysinfo sysinfo;
        private OptionPanels.Statusbar statusbar;
        private OptionPanels.Dcc dcc;
        private OptionPanels.Nicklist nicklist;
        private OptionPanels.Away away;
        private OptionPanels.Treebar treebar;
        private OptionPanels.Events events;
        private OptionPanels.Proxy proxy;
        private OptionPanels.OptionsIcons optionsIcons;
        private OptionPanels.Sounds sounds;
        private OptionPanels.TrayIcon trayIcon;
        private OptionPanels.Links links;
        private OptionPanels.Ignore ignore;
        private OptionPanels.NickColors nickcolors;
        private OptionPanels.Tips tips;
        private OptionPanels.Switchbar switchbar;
        private OptionPanels.Emoticons emoticons;
        private OptionPanels.MonitorPanels monitorPanels;
        private OptionPanels.Notify notify;
        private OptionPanels.Mouse mouse;
        private OptionPanels.Fonts fonts;
        private OptionPanels.EditBox editBox;
        private OptionPanels.Shortcuts shortcuts;
        private OptionPanels.InlineImages inlineImages;
        private OptionPanels.TextEvents textEvents;
        private OptionPanels.TabColors tabColors;
        /// <summary>
        /// Set by reading the TextBox property and used by Filter: the next search run selects its
        /// first result. Every completed run clears it at the end, whether or not anything matched,
        /// so it acts once.
        /// </summary>
        private bool selectFirstMatch;
        /// <summary>
        /// Baseline for change detection: the Save output of every page, taken right after each was
        /// loaded, joined in creation order. OnClosing compares it with a fresh BuildCompareConfig,
        /// and SaveConfig replaces it after writing. It stays null while no page has been opened,
        /// and that suppresses the save prompt on close.
        /// </summary>
        private string currentOptions;
        /// <summary>
        /// Worker running Filter for the latest search text. A new keystroke aborts it before
        /// starting another, so results for an older text are not added to the list being rebuilt.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Toolbar layout strings written as TbItems and TbItemsRight into the Misc section.
        /// LoadConfig fills both from the main toolbar's left- and right-aligned items. InitToolbar
        /// replaces only the left string with a fixed default layout.
        /// </summary>
        private string toolBarItems;
        private string toolBarItemsRight;
        private CustomSplitContainer splitContainer1;
        /// <summary>
        /// The full category list. treeView2 fills the same space and holds only search results.
        /// TextBox1OnTextChanged keeps exactly one of the two visible, and every handler that reads
        /// the selection checks treeView2.Visible to know which tree is in use.
        /// </summary>
        private CustomTreeview2 treeView1;
        private CustomTreeview2 treeView2;
        /// <summary>
        /// Bottom button row, laid out as a one-row table in InitializeComponent.
        /// </summary>
        private TableLayoutPanel panel6;
        /// <summary>
        /// button4 is Save, button1 Reset all, button2 Reset and button3 Close; their handlers are
        /// wired in InitializeComponent and their captions set in Translate. LoadConfig and
        /// SaveConfig disable button3 while they run.
        /// </summary>
        private CustomButton button3;
        private CustomButton button1;
        private CustomButton button2;
        private CustomButton button4;
        private TopPanel topPanel;
        /// <summary>
        /// Search box whose text drives category filtering and is passed to the visible page so the
        /// page can mark its own matches.
        /// </summary>
        private TextBoxFix textBox1;
        private Panel panel;
        private Panel panel2;
        /// <summary>
        /// Status label in the last column of the button row; SaveClick sets it and the timer
        /// clears it.
        /// </summary>
        private Label label1;
        private IContainer components;
        private HelpButton helpButton1;
        /// <summary>
        /// Search terms per category, keyed by the same localized title that Translate gives each
        /// node, so Filter can find a node's terms from its Text. It is built once, on the first
        /// search of two or more characters, and kept for the life of the form.
        /// </summary>
        private readonly Dictionary<string, CsList> translatedText = new Dictionary<string, CsList>();
        /// <summary>
        /// Pages in the order they were created. BuildCompareConfig and BuildConfig both walk this
        /// list, so their output follows the same order as currentOptions. Comparing strings built
        /// in different orders would report changes that were never made.
        /// </summary>
        private readonly List<OptionsControl> panelOrder = new List<OptionsControl>();
        /// <summary>
        /// Placeholder shown on the right when no category is selected or the selected node has no
        /// page. Translate and ChangeNode find it among Panel2's controls by the key
        /// "DefaultPanel".
        /// </summary>
        private readonly DefaultPanel defaultPanel = new DefaultPanel();
        /// <summary>
        /// One-shot timer that clears the save status label three seconds after SaveClick sets it.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        internal OptionsForm()
        {
            // The controls must exist before anything below touches them, so this call comes
            // first.
            InitializeComponent();

            // The tick handler stops the timer before clearing the label, so the timer fires once
            // per Start. SaveClick stops and restarts it for each save, so a new message always
            // gets the full three seconds.
            timer.Interval = 3000;
            timer.Tick += delegate { timer.Stop(); label1.Text = string.Empty; };

            SavedWindowType = WindowTypeEnum.OptionsForm;
            // Replaces the form name that InitializeComponent assigned.
            Name = "\u0003options|";
            LoadSettings(Options.Options.MainForm, Options.Options.OptionsDesktop);
            // SplitContainer throws when SplitterDistance is outside the range its current size
            // allows, for example a saved width larger than the form. The exception is swallowed
            // and the designer default of 116 pixels stays.
            try
            {
                splitContainer1.SplitterDistance = Options.Options.LastOptionsSplit;
            }
            catch { }

            // Creates the category nodes and adds the placeholder page. This must run before the
            // remembered node is looked up below and before any search can copy nodes.
            Translate();
            Icon = Icons.MainIcon;
            DoubleBuffered = true;
            // With KeyPreview the form's KeyDown handlers run before the focused control sees the
            // key. That lets OnKeyDown claim Ctrl+S, the find and desktop shortcuts and F1
            // anywhere in the dialog. OnKeyDown is attached before GlobalKeyDown.Down, so it runs
            // first.
            KeyPreview = true;
            Closed += OnClosed;

            KeyDown += OnKeyDown;
            KeyDown += GlobalKeyDown.Down;
            Shown += OnShown;
            helpButton1.Click += HelpButton1Click;
            textBox1.FilterText = true;
            // Every change of the search text restarts filtering. The key handler only adds Ctrl+A
            // select-all to the box.
            textBox1.TextChanged += TextBox1OnTextChanged;
            textBox1.KeyDown += TextBox1OnKeyDown;

            // Both trees get the same flat display, a context menu of their own, and the same
            // Opening and AfterSelect handlers. A search result therefore behaves like a node in
            // the full list: selecting it loads and shows its page, and right-clicking offers
            // reset and help.
            treeView1.ShowMode = Utils.Enums.TreebarShowMode.Flat;
            treeView1.ContextMenuStrip = new CustomContextMenu();
            treeView1.ContextMenuStrip.Opening += ContextMenuStripOnOpening;
            treeView1.AfterSelect += ChangeNode;

            treeView2.ShowMode = Utils.Enums.TreebarShowMode.Flat;
            treeView2.ContextMenuStrip = new CustomContextMenu();
            treeView2.ContextMenuStrip.Opening += ContextMenuStripOnOpening;
            treeView2.AfterSelect += ChangeNode;

            // Records the main toolbar's current item layout, so that saving options writes the
            // toolbar back unchanged.
            LoadConfig();

            // Restores the last visited page. Node names are "panel" plus a number, so a stored
            // LastOptions of "7" selects the node named "panel7". The tab is restored only when
            // the node's Tag already holds a page, which is the case once the selection has run
            // ChangeNode and LoadPanel.
            if (treeView1.Nodes.ContainsKey("panel" + Options.Options.LastOptions))
            {
                treeView1.SelectedNode = treeView1.Nodes["panel" + Options.Options.LastOptions];
                OptionsControl panel = treeView1.SelectedNode.Tag as OptionsControl;
                if (panel != null)
                    panel.CurrentTab = Options.Options.LastOptionsTab;
            }

            // In windowed mode the main form owns the dialog. An owned form stays above its owner
            // and minimizes with it, and this one gets no taskbar button of its own. In desktop
            // mode it stays an independent top-level window.
            if (!Options.Options.OptionsDesktop)
            {
                Owner = Options.Options.MainForm;
                ShowInTaskbar = false;
            }

            SetDarkModeColors();
        }

        /// <summary>
        /// Clears the main form's reference whenever the dialog closes, by any path, so the next
        /// request creates a new form instead of reusing a disposed one.
        /// </summary>
        private static void OnClosed(object sender, EventArgs e)
        {
            Options.Options.MainForm.OptionsForm = null;
        }

        internal TopPanel TopPanel
        {
            get { return topPanel; }
        }

        internal PictureBox PictureBox
        {
            get
            {
                return defaultPanel.PictureBox;
            }
        }

        /// <summary>
        /// Reading this property has a side effect: it sets selectFirstMatch, so the next search
        /// run selects its first result. A caller that fetches the box to put text into it
        /// therefore gets the first matching page opened automatically.
        /// </summary>
        internal TextBoxFix TextBox
        {
            get
            {
                selectFirstMatch = true;
                return textBox1;
            }
        }

        internal string SearchText
        {
            get { return textBox1.Text; }
        }

        /// <summary>
        /// Write-only hint for Filter. The result whose title starts with this text, ignoring case,
        /// is selected in preference to the first result. The hint is cleared once used, and also
        /// at the end of a run that did not use it.
        /// </summary>
        private string matchSection = string.Empty;
        internal string MatchSection
        {
            set { matchSection = value; }
        }

        /// <summary>
        /// Selecting the Ignore node runs ChangeNode, which creates the page through LoadPanel.
        /// Only after that is the field set, so Open is called after the selection. The three
        /// methods below follow the same pattern for their pages.
        /// </summary>
        internal void OpenIgnore(string text)
        {
            SetSelectedTab(ZensaLix.Language.Ignore);
            ignore.Open(text);
        }

        internal void OpenHighlight(string text)
        {
            SetSelectedTab(ZensaLix.Language.Highlights);
            highlights.Open(text);
        }

        internal void OpenIcons(string text)
        {
            SetSelectedTab(ZensaLix.Language.Icons);
            optionsIcons.Open(text);
        }

        internal void OpenNickColors(string text)
        {
            SetSelectedTab(ZensaLix.Language.NickColors);
            nickcolors.Open(text);
        }

        /// <summary>
        /// Selects the first node, in the sorted display order, whose localized title starts with
        /// the given text, ignoring case. With "High" a title such as "Highlights" matches. When no
        /// title matches, the selection is left unchanged. It searches the full list only, even
        /// while search results are shown.
        /// </summary>
        internal void SetSelectedTab(string text)
        {
            for (int i = 0; i < treeView1.Nodes.Count; i++)
            {
                if (treeView1.Nodes[i].Text.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                {
                    treeView1.SelectedNode = treeView1.Nodes[i];
                    break;
                }
            }
        }
        
        internal Panel Panel2
        {
            get { return splitContainer1.Panel2; }
        }

        /// <summary>
        /// Composited painting double-buffers the form together with all its child controls. Hiding
        /// one page and showing another, or refreshing the trees during a search, then does not
        /// flicker.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                createParams.ExStyle |= 0x02000000;  // Turn on WS_EX_COMPOSITED
                return createParams;
            }
        }

        /// <summary>
        /// When the main form owns the dialog, the dialog reports itself as the main form's active
        /// form each time it gets focus.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (!Options.Options.OptionsDesktop)
                Options.Options.MainForm.ActivateForm = this;
        }

        /// <summary>
        /// Closing first offers to save changed options, then records the page, tab and splitter
        /// position in use. A Cancel answer stops the close before any of that is written.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // A highlight sound may still be playing, started from the Highlights page.
            Utils.Highlights.StopHighlightSound();

            // Changes are detected by comparing the trimmed fresh output of the loaded pages with
            // the trimmed baseline taken when each was loaded. With no page opened, currentOptions
            // is null and no prompt appears.
            string temp = BuildCompareConfig();
            if (!string.IsNullOrEmpty(currentOptions) && !Strings.Compare(temp.Trim(), currentOptions.Trim(), true))
            {
                DialogResult result = RtlAwareBox.Show(this, ZensaLix.Language.DoYouWantToSave, ZensaLix.Language.Warning, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

                // Cancel keeps the dialog open and also skips saving the last page and splitter
                // position below.
                if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }

                // Yes builds the full configuration and saves it through SaveConfig. If config.ini
                // could not be read, an error box is shown and nothing is saved. No continues
                // closing without saving the edits.
                if (result == DialogResult.Yes)
                {
                    bool readError;
                    string newConfig = BuildConfig(out readError);
                    if (readError)
                        RtlAwareBox.Show("There was an error saving the options", ZensaLix.Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        SaveConfig(newConfig, readError);
                }
            }

            // This part runs whether or not options were saved. The file is read again because
            // SaveConfig may have just rewritten it. Only the three Misc keys below change in that
            // fresh copy.
            Options.Options.LastOptionsSplit = splitContainer1.SplitterDistance;
            bool configReadError;
            List<string> configText = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out configReadError);
            // The page to remember comes from whichever tree is visible: the search results while
            // a filter is active, otherwise the full list. Both trees use the same node names, so
            // stripping "panel" from "panel25" stores "25". If the visible tree has no selection,
            // the previously stored values stay.
            if (treeView2.Visible)
            {
                if (treeView2.SelectedNode != null)
                {
                    Options.Options.LastOptions = treeView2.SelectedNode.Name.Replace("panel", string.Empty);
                    OptionsControl panel = treeView2.SelectedNode.Tag as OptionsControl;
                    if (panel != null)
                        Options.Options.LastOptionsTab = panel.CurrentTab;
                }
            }
            else if (treeView1.SelectedNode != null)
            {
                Options.Options.LastOptions = treeView1.SelectedNode.Name.Replace("panel", string.Empty);
                OptionsControl panel = treeView1.SelectedNode.Tag as OptionsControl;
                if (panel != null)
                    Options.Options.LastOptionsTab = panel.CurrentTab;
            }
            // Changes the line list read above and saves it as one text; the read-error flag from
            // that read is passed to Files.SaveConfig with it.
            Ini.WriteIni(configText, "Misc", "LastOptionsSplit", Options.Options.LastOptionsSplit.ToString());
            Ini.WriteIni(configText, "Misc", "LastOptions", Options.Options.LastOptions);
            Ini.WriteIni(configText, "Misc", "LastOptionsTab", Options.Options.LastOptionsTab.ToString());
            Files.SaveConfig(string.Join(Environment.NewLine, configText.ToArray()), configReadError);

            // Runs after the bookkeeping, so the base class closes with the values already
            // written.
            base.OnClosing(e);
        }

        /// <summary>
        /// Runs on every change of the search box. The visible page gets the new text first so its
        /// own matches update. The left side then switches between the full list and a freshly
        /// filled result list.
        /// </summary>
        private void TextBox1OnTextChanged(object sender, EventArgs e)
        {
            // Stops a filter run still working on the previous text, so it cannot add stale
            // results to the list that is about to be cleared.
            if (thread != null)
                thread.Abort();

            // Only visible pages get the text here; a hidden page receives it from ChangeNode when
            // it is shown.
            for (int index = 0; index < splitContainer1.Panel2.Controls.Count; index++)
            {
                if (splitContainer1.Panel2.Controls[index].Visible)
                {
                    OptionsControl temp = splitContainer1.Panel2.Controls[index] as OptionsControl;
                    if (temp != null) temp.Search(SearchText);
                }
            }

            // Fewer than two characters shows the full list again: typing "a" restores it, while
            // "ab" starts a filter. Visible pages are repainted so that marks from the previous
            // text are redrawn.
            if (textBox1.Text.Length < 2)
            {
                treeView1.Visible = true;
                treeView2.Visible = false;
                for (int index = 0; index < splitContainer1.Panel2.Controls.Count; index++)
                {
                    if (splitContainer1.Panel2.Controls[index].Visible)
                        splitContainer1.Panel2.Controls[index].Refresh();
                }
                return;
            }

            // The term map is built lazily, on the first search that actually filters.
            if (translatedText.Count == 0)
                BuildTranslatedText();

            // The handler is detached while the result list is cleared, so that clearing does not
            // run ChangeNode and hide the page currently shown. It is attached again before any
            // result is added.
            treeView2.AfterSelect -= ChangeNode;
            treeView2.Nodes.Clear();
            treeView2.AfterSelect += ChangeNode;

            // The result list is shown empty at once and fills as the worker finds matches.
            treeView1.Visible = false;
            treeView2.Visible = true;

            for (int index = 0; index < splitContainer1.Panel2.Controls.Count; index++)
            {
                if (splitContainer1.Panel2.Controls[index].Visible)
                    splitContainer1.Panel2.Controls[index].Refresh();
            }

            // Filtering runs on a background thread so typing stays responsive. IsBackground keeps
            // the thread from holding the process open at exit. Results reach treeView2 only
            // through Invoke.
            thread = new Thread(Filter);
            thread.IsBackground = true;
            thread.Name = "FilterOptions";
            thread.Start();
        }

        /// <summary>
        /// Gives the search box Ctrl+A select-all.
        /// </summary>
        private void TextBox1OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.A)
                textBox1.SelectAll();
        }
        
        /// <summary>
        /// Walks the full category list in display order and copies each matching node into the
        /// result list. A category matches when its title contains the search text or one of its
        /// search terms does, both compared ignoring case. The method runs on the worker thread,
        /// and every tree change goes through Invoke, which waits for the UI thread to apply it.
        /// </summary>
        private void Filter()
        {
            // Any exception ends the run quietly. That covers the abort raised when newer text
            // replaces this run, and Invoke failing after the form has closed.
            try
            {
                for (int i = 0; i < treeView1.Nodes.Count; i++)
                {
                    string name = treeView1.Nodes[i].Text;
                    if (name.IndexOf(textBox1.Text, StringComparison.OrdinalIgnoreCase) >= 0 || PanelContainsText(name, textBox1.Text))
                    {
                        // The copy keeps Name, so AddTreebarNodeTag can find it later, and shares
                        // Tag, so a page already created for the category is reused instead of
                        // built again.
                        TreebarNode node = new TreebarNode();
                        node.Name = treeView1.Nodes[i].Name;
                        node.Text = treeView1.Nodes[i].Text;
                        node.Tag = treeView1.Nodes[i].Tag;
                        Invoke(new MethodInvoker(() =>
                        {
                            splitContainer1.Panel2.Refresh();
                            treeView2.Nodes.Add(node);
                            // A node whose title starts with matchSection wins and clears both
                            // hints; otherwise, if selectFirstMatch is set, the first node added
                            // is selected. Example: with matchSection "Col", selectFirstMatch off,
                            // and results Backgrounds then Colors, Backgrounds is left unselected
                            // and Colors is selected.
                            if (!string.IsNullOrEmpty(matchSection) && node.Text.StartsWith(matchSection, StringComparison.OrdinalIgnoreCase))
                            {
                                treeView2.SelectedNode = node;
                                matchSection = string.Empty;
                                selectFirstMatch = false;
                            }
                            else if (selectFirstMatch)
                            {
                                treeView2.SelectedNode = node;
                                selectFirstMatch = false;
                            }
                        }));
                    }
                }

                // When a matchSection hint was given but no result title started with it, the
                // first result is selected instead and the hint is discarded. With no results,
                // nothing is selected.
                if (!string.IsNullOrEmpty(matchSection))
                {
                    matchSection = string.Empty;
                    if (treeView2.Nodes.Count > 0)
                    {
                        Invoke(new MethodInvoker(() =>
                        {
                            treeView2.SelectedNode = treeView2.Nodes[0];
                        }));
                    }
                }
                // A completed run always clears the one-shot flag, even when it found nothing.
                selectFirstMatch = false;
            }
            catch { }
        }

        /// <summary>
        /// Looks up the category's terms by its localized title and reports whether any term
        /// contains the text, ignoring case. A category with no entry in the map, such as the
        /// TabColors page, can only match by its title.
        /// </summary>
        private bool PanelContainsText(string name, string text)
        {
            if (!translatedText.ContainsKey(name))
                return false;

            CsList words = translatedText[name];
            for (int i = 0; i < words.Count; i++)
            {
                if (words[i].IndexOf(text, StringComparison.OrdinalIgnoreCase) > -1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Fills the term map with one list per category title. The keys must equal the Text that
        /// Translate gives each node, which is why both read the same Language properties.
        /// Dictionary.Add throws if two categories have the same title, and the caller runs this
        /// only while the map is empty. Terms overlap between categories, so a shared word lists
        /// every category that has it.
        /// </summary>
        private void BuildTranslatedText()
        {
            // Away terms. Generic terms such as Add and Remove appear in many lists, so searching
            // for their text lists many categories at once.
            translatedText.Add(ZensaLix.Language.Away, new CsList());
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.ShowDateTimeVariables);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.BackMessage);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.Remove);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.NotifyYouAreAwayIn);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.RunCommands);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.DisableAwayInChannelsUsers);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.AwayMessage);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.SettingsFor);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.MinutesIdle);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.Away);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.OnBack);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.OnAway);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.AutomaticallySetAwayAfter);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.AutomaticallySetBackWhenSendingMessages);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.ChangeNickTo);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.NotifyYouAreBackInChannels);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.HighlightedMessages);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.PrivateMessages);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.Channels);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.EnableAway);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.UseGlobalSettings);
            translatedText[ZensaLix.Language.Away].Add(ZensaLix.Language.OtherNetworks);

            // Backgrounds terms. Background also appears under Colors and Layout under Windows, so
            // searching either word lists both categories.
            translatedText.Add(ZensaLix.Language.Backgrounds, new CsList());
            translatedText[ZensaLix.Language.Backgrounds].Add(ZensaLix.Language.Backgrounds);
            translatedText[ZensaLix.Language.Backgrounds].Add(ZensaLix.Language.UseTransparentWindows);
            translatedText[ZensaLix.Language.Backgrounds].Add(ZensaLix.Language.UseTransparentMainWindow);
            translatedText[ZensaLix.Language.Backgrounds].Add(ZensaLix.Language.UseTransparentNicklist);
            translatedText[ZensaLix.Language.Backgrounds].Add(ZensaLix.Language.Browse);
            translatedText[ZensaLix.Language.Backgrounds].Add(ZensaLix.Language.File);
            translatedText[ZensaLix.Language.Backgrounds].Add(ZensaLix.Language.Layout);
            translatedText[ZensaLix.Language.Backgrounds].Add(ZensaLix.Language.Background);

            // Colors terms. This list repeats the titles of many other pages, among them Messages,
            // Highlights, Nicklist, Treebar, Switchbar, Statusbar and Tips. Searching for one of
            // those titles therefore lists Colors as well as the page itself.
            translatedText.Add(ZensaLix.Language.Colors, new CsList());
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Colors);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.OverrideWindowsThemeColors);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.UseExtendedColorsForEvents);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.DarkMode);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Messages);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Background);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Normal);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Your);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.System);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Highlights);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Action);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Ctcp);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Joins);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Parts);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Quit);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Topic);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Mode);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Names);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Whois);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Kick);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.ClientInfo);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Links);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Notice);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Notify);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Nick);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Border);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.UnreadLine);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.SelectedBackground);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.HighlightNickSearchBackground);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Menubar);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Toolbar);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Switchbar);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Statusbar);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.LowPing);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.HighPing);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.MonitorPanels);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.ColumnBackground);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.HighlightBackground);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Editbox);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Text);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Topicbox);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Nicklist);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.PrefixVoice);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.PrefixChannelHalfop);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.PrefixChannelOp);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.PrefixChannelAdmin);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.PrefixChannelOwner);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Misc);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.TopPanel1);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.TopPanelText);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Treebar);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Private);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Folder);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.TreebarNicklist);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Away);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Tips);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.EditScripts);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.LineBackground);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.LineBorder);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Copy);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Paste);
            translatedText[ZensaLix.Language.Colors].Add(ZensaLix.Language.Reset);

            // DCC terms. The list includes the Ignore string, so a search for the Ignore title
            // also lists this page, and Folder is shared with Colors and Sounds.
            translatedText.Add(ZensaLix.Language.Dcc, new CsList());
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Ignore);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.AutoAccept);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.IfFileExists);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.DccSyntaxNetworkNick);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Hosts);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.OnGetRequest);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.OnChatRequest);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.ShowProgressInTaskbar);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Browse);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.DownloadFolder);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.UseFastGet);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Buffer);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.PreventSleepFileTransfers);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.ChooseDownloadFolder);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Type);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Folder);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Down);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Up);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Delete);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Edit);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Method);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.FileType);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Remove);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.Reset);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.TurnIgnoreBackOnIn);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.mins);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.BindtoAdapterorIPaddress);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.PortrangeStart);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.PortrangeEnd);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.PrioritizeIPv6);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.UseFastSend);
            translatedText[ZensaLix.Language.Dcc].Add(ZensaLix.Language.UsePassiveSend);

            // Editbox terms. The Editbox string is also a Colors term, so a search for it lists
            // both pages.
            translatedText.Add(ZensaLix.Language.Editbox, new CsList());
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.Editbox);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.History);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.MaxHistory);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.SaveAndRestoreHistory);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.Clear);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.UseGlobalEditboxHistory);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.MinimumLines);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.ConfirmPasting);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.LinesOfText);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.UseKeysCycleHistory);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.AutocompleteCodeTags);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.SpellcheckColor);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.DisablescriptevaluationEditbox);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.Lines);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.ShowPasteSubmitMenu);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.TabcompleteSuffix);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.TabCompleteFirstWordSuffix);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.Tabcompleteorder);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.IncludeJoins);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.TabcompletePrefix);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.TabcompleteFirstWordPrefix);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.UseTabcomplete);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.TabcompleteVariables);
            translatedText[ZensaLix.Language.Editbox].Add(ZensaLix.Language.CycleNicksEmptyTabcomplete);

            // Emoticons terms. UseAnimatedGifs is shared with InlineImages and Exclude with
            // MonitorPanels, so those words list two pages each.
            translatedText.Add(ZensaLix.Language.Emoticons, new CsList());
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.Emoticons);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.Exclude);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.Edit);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.Remove);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.Browse);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.DisableEmoticonsFor);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.AlwaysUseEmoticonsFor);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.UseEmoticons);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.CaseInsensitive);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.OnlyReplaceWholeWords);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.UseEmoteForEmoteTrigger);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.UseRegexToMatchAPattern);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.Regex);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.UseAnimatedGifs);
            translatedText[ZensaLix.Language.Emoticons].Add(ZensaLix.Language.StretchHeightMatchLine);

            // Events terms. The list does not contain the Events title itself; the page still
            // matches it because Filter also checks the node title. Events appears as a term under
            // Logging, Messages, MonitorPanels and Sounds, so searching that title lists all of
            // them.
            translatedText.Add(ZensaLix.Language.Events, new CsList());
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Channel);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Private);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Other);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Joins);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Modes);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Topics);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Parts);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Motd);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Quits);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Nicks);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Kicks);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Notice);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Ctcps);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Names);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Wallops);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Notices);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Errors);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Whois);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Away);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.Invites);
            translatedText[ZensaLix.Language.Events].Add(ZensaLix.Language.PingPong);

            // The key is the FontsSize title used by the node, while the terms include the
            // separate Fonts and Font strings, so both spellings find the page.
            translatedText.Add(ZensaLix.Language.FontsSize, new CsList());
            translatedText[ZensaLix.Language.FontsSize].Add(ZensaLix.Language.Fonts);
            translatedText[ZensaLix.Language.FontsSize].Add(ZensaLix.Language.Font);
            translatedText[ZensaLix.Language.FontsSize].Add(ZensaLix.Language.Browse);
            translatedText[ZensaLix.Language.FontsSize].Add(ZensaLix.Language.NicklistFontWeight);
            translatedText[ZensaLix.Language.FontsSize].Add(ZensaLix.Language.TreebarFontWeight);
            translatedText[ZensaLix.Language.FontsSize].Add(ZensaLix.Language.LinksFontWeight);
            translatedText[ZensaLix.Language.FontsSize].Add(ZensaLix.Language.Italic);
            translatedText[ZensaLix.Language.FontsSize].Add(ZensaLix.Language.Bold);
            translatedText[ZensaLix.Language.FontsSize].Add(ZensaLix.Language.Underline);
            translatedText[ZensaLix.Language.FontsSize].Add(ZensaLix.Language.ThereWasAProblemCreatingTheFont);
            translatedText[ZensaLix.Language.FontsSize].Add(ZensaLix.Language.Error);

            // General terms. The list includes the Links title, so searching for it lists General
            // as well as Links; Channels_ is shared with QuickConnect.
            translatedText.Add(ZensaLix.Language.General, new CsList());
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.General);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.Invite);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.Links);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.Channels_);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.RejoinChannelsOnKick);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.KeepChannelsOpenOnKick);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.KeepChannelsOpenOnPart);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.RejoinChannelsOnReconnect);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.ConfirmClosingServerWindows);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.ConfirmClosingChannelWindows);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.ConfirmClosingPrivateWindows);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.ConfirmDisconnectingWhenClickingConnectIcon);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.ConfirmClosingZensaLixWhileConnectedToServer);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.JoinChannelsWhenInvited);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.Remove);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.IgnoreChannels);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.Checkassociationonstartup);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.AssociateZensaLixWithIrcLinks);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.WhenOpeningIrcLLinks);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.LockBars);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.GlobalShortcutToHideShowMainWindow);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.AdiIRCIsAlwaysOnTopOfOtherWindows);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.IncludeBetaVersions);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.CheckForUpdates);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.ChooseLanguage);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.DisableCTCPReply);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.AllowOnlyOneCopy);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.StartMinimized);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.StartwithWindows);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.Bordersize);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.HideChannelKey);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.DisableChannelEditControls);
            translatedText[ZensaLix.Language.General].Add(ZensaLix.Language.Pixels);

            // Highlights terms, keyed by the plural title but also containing the singular
            // Highlight string, so a search for either form finds the page.
            translatedText.Add(ZensaLix.Language.Highlights, new CsList());
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.Highlight);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.EditHighlight);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.Flash);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.Ignore);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.Edit);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.Delete);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.Up);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.Down);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.PrivateMessage);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.ChannelMessage);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.FlashIcons);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.Highlights);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.FlashText);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.FlashMainWindowTaskbarOn);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.IgnoreHighlightIfMore);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.NicksAreHighlighted);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.IgnoreHighlightsFromChannelsUsers);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.UseHighlight);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.HighlightEntireLine);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.EnableNoticeAlert);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.Enablesounds);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.EnableTips);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.OnlyPlaySoundsIfZensaLixIsNotFocused);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.PlayInActiveWindows);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.AnimateTrayiconOn);
            translatedText[ZensaLix.Language.Highlights].Add(ZensaLix.Language.WhoisOn);

            // Ignore terms. The Ignore string is also a term under DCC, Highlights, NickColors and
            // Icons, so searching the Ignore title lists five categories.
            translatedText.Add(ZensaLix.Language.Ignore, new CsList());
            translatedText[ZensaLix.Language.Ignore].Add(ZensaLix.Language.Ignore);
            translatedText[ZensaLix.Language.Ignore].Add(ZensaLix.Language.EnableIgnore);
            translatedText[ZensaLix.Language.Ignore].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.Ignore].Add(ZensaLix.Language.Edit);
            translatedText[ZensaLix.Language.Ignore].Add(ZensaLix.Language.Delete);
            translatedText[ZensaLix.Language.Ignore].Add(ZensaLix.Language.Up);
            translatedText[ZensaLix.Language.Ignore].Add(ZensaLix.Language.Down);
            translatedText[ZensaLix.Language.Ignore].Add(ZensaLix.Language.Sort);

            // Inline images terms. ClearCache also appears under Server, and Warning under
            // Logging.
            translatedText.Add(ZensaLix.Language.InlineImages, new CsList());
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.InlineImages);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.NeverFownloadFrom);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.DisableInlineImagesFor);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.Remove);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.AlwaysInlineImagesFor);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.UseInlineImages);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.UseAnimatedGifs);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.MaxFileSize);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.MaxFileCacheSize);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.MaxNumberOfLines);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.CacheFolder);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.ClearCache);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.Browse);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.UseProxy);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.UseWindowsTempFolder);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.Warning);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.ChooseDownloadFolder);
            translatedText[ZensaLix.Language.InlineImages].Add(ZensaLix.Language.DownloadFromLinks);

            // Links terms. Browse here, as in several other lists, makes a search for that word
            // list many pages.
            translatedText.Add(ZensaLix.Language.Links, new CsList());
            translatedText[ZensaLix.Language.Links].Add(ZensaLix.Language.Links);
            translatedText[ZensaLix.Language.Links].Add(ZensaLix.Language.Browse);
            translatedText[ZensaLix.Language.Links].Add(ZensaLix.Language.Browser);
            translatedText[ZensaLix.Language.Links].Add(ZensaLix.Language.OpenLinksIn);
            translatedText[ZensaLix.Language.Links].Add(ZensaLix.Language.OpenLinksWithSingleClick);
            translatedText[ZensaLix.Language.Links].Add(ZensaLix.Language.Showwarninglink);
            translatedText[ZensaLix.Language.Links].Add(ZensaLix.Language.CommandLine);
            translatedText[ZensaLix.Language.Links].Add(ZensaLix.Language.UseCustomLinkColor);
            translatedText[ZensaLix.Language.Links].Add(ZensaLix.Language.UseCustomLinkFontStyle);
            translatedText[ZensaLix.Language.Links].Add(ZensaLix.Language.UseCustomChannelLinkColor);
            translatedText[ZensaLix.Language.Links].Add(ZensaLix.Language.UseCustomChannelLinkFontStyle);

            // Logging terms. Several event words here, such as Joins, Parts and Quits, also appear
            // under MonitorPanels and Events, so those pages tend to match together.
            translatedText.Add(ZensaLix.Language.Logging, new CsList());
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Logging);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Restore);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Events);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Messages);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Joins);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Modes);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Parts);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Topics);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Quits);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Ctcps);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Kicks);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Nicks);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Remove);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Disableloggingforchannelsusers);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.UseServerTime);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.SeparateLogs);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Timeformat);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.UseTimestamp);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.MakeSeparateFolderForEachServer);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Browse);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.LogFolder);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.RotatedFilename);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.FileName);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.VariablesNetworkChannelCount);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.ShowDateTimeVariables);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.ChooseLogFolder);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Alwayslogchannelsusers);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.MessagesInPrivateWindows);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.RestoreLast);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.MessagesInChannelWindows);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.LockFiles);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.LogServers);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.StripMIRCTagsColorsBoldItalicUnderline);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.LogPrivatechat);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.LogChannels);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.UseLineColors);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.LogSessionStartClose);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.LogHiddenEvents);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.LogNickcolumnCharacter);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.LogLinkCharacter);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.EditLogsIn);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Editor);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.SplitLogFilesAt);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.TrimLogFilesTo);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.RemoveLogFilesOlderThan);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Days);
            translatedText[ZensaLix.Language.Logging].Add(ZensaLix.Language.Warning);

            // Media player terms. ShowRandomEditor is shared with Server, and Action with Colors.
            translatedText.Add(ZensaLix.Language.MediaPlayer, new CsList());
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.MediaPlayer);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.IsBouncingToSong);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.IsBouncingForUserToSong);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.ShowRandomEditor);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.UseRandomNowPlayingMessages);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.ShowMediaPlayerTags);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.ChooseMediaPlayer);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.Action);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.NowPlayingMessage2);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.NowPlayingMessage);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.Disable);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.MaxPlaylistSearchOutput);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.Browse);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.PathToPlaylist);
            translatedText[ZensaLix.Language.MediaPlayer].Add(ZensaLix.Language.PathToWinamp);

            // Messages terms. Tooltips also belongs to Nicklist and Windows, and Timestamp-related
            // and variable terms overlap with Logging and MonitorPanels.
            translatedText.Add(ZensaLix.Language.Messages, new CsList());
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Tooltips);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Timestamp);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Messages);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Prefix);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.NickColumn);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Events);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.LineMarker);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Scrollbars);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ShowShortJoins);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ShowUserAddressesInJoins);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.OnlyShowJoin);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Minutes);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Pixels);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.UseUnreadLineMarker);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.LineMarkerSize);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ShowLineMarkerIcon);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.UseSmallUnreadLineMarker);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.UseSeparateLeftDivider);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.NickColumnDivider);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.NickColumnWidth);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.NickColumnDividerWidth);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.UseNickColumn);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ExpandNickColumnLongNicks);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Emote);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Ctcp);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.User);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.System);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Variables);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ShowScrollIconWhenScrolledUp);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ScrollMessagesWhenTyping);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.MouseWheelScrolls);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Lines);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.HighlightMatchingLines);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.MakeCertainPartOfMessagesBold);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.StripMIRCTagsColorsBoldItalicUnderline);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.AutoCopySelectedTextToClipboard);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ShowEmptyLineBottom);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.IndentWrappedLinesWith);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ShowDayChangedMessage);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ShowNowTalkingRejoined);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.LineSpacing);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.LeftBorder);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.BottomBorder);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.IgnoreTimestamp);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.IgnoreNickForConsecutiveMessages);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.IgnoreTimestampsTime);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.SplitLongChannelPrivateMessages);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ShowLinesBetweenMessages);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.UseAlternativeTextRendering);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.StripMIRCTagsInTopicbox);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Maxbuffer);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Spacing);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ShowDateTimeVariables);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.Format);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.UseTimestamp);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.ShowTooltips);
            translatedText[ZensaLix.Language.Messages].Add(ZensaLix.Language.TooltipText);

            // MonitorPanels terms. Buffer is shared with DCC and ShowScrollbar with Nicklist.
            translatedText.Add(ZensaLix.Language.MonitorPanels, new CsList());
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.MonitorPanels);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Messages);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Buffer);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Events);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Exclude);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.TimestampFormat);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.ShowDateTimeVariables);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.ShowNickcolumn);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.ShowTimestamp);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.ShowNetwork);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.ServerMessages);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.ChannelMessage);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.ShowDayChangedMessage);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.ChannelBuffer);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.ServerBuffer);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.PrivateBuffer);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.NoticeBuffer);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.HighlightsBuffer);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.UrlBuffer);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Lines);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Joins);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Modes);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Parts);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Topics);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Quits);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Ctcps);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Kicks);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Nicks);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Delete);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.DontMonitorTheseChannelsNicks);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.NetworkChannelCanBeUsed);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.AlwaysMonitorTheseChannel);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.MonitorHighlights);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.MonitorNotice);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.MonitorPrivate);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.MonitorServers);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.MonitorChannels);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.MonitorUrls);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.SaveAndRestorePrivate);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.SaveAndRestoreNotice);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.SaveAndRestoreHighlights);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.SaveAndRestoreUrls);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.ExcludeActiveWindow);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.IgnoreDuplicateLines);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.PrioritizeTopToBottomPanels);
            translatedText[ZensaLix.Language.MonitorPanels].Add(ZensaLix.Language.ShowScrollbar);

            // Mouse terms. This list does not contain the Mouse title, but the Shortcuts list
            // does, so searching that title lists Shortcuts alongside Mouse.
            translatedText.Add(ZensaLix.Language.Mouse, new CsList());
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.Window);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.Nick);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.DragDrop);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.FileDroppedWith);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.CommandToPerformDragged);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.CommandToPerformNickname);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.Nicklist);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.NotifyList);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.Message);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.CommandToPerformWindow);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.Server);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.Private);
            translatedText[ZensaLix.Language.Mouse].Add(ZensaLix.Language.Channel);

            // NickColors terms. The mode and status words from Nomode to Idle are repeated under
            // Icons, so searching any of them lists both pages.
            translatedText.Add(ZensaLix.Language.NickColors, new CsList());
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.NickColors);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.RandomNickColors);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Edit);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Delete);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Up);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Down);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Enablenickcolors);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.ColorEntireLine);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.ColorNicksInMessages);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.NoAddress);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Auto);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Nomode);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Anymode);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Away);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Ignore);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Notify);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Op);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Voice);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Protect);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.AddressBook);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Idle);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.UseExtendedColorList);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.ColorBasedHostname);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.Method);
            translatedText[ZensaLix.Language.NickColors].Add(ZensaLix.Language.UseRandomNickColors);

            // Nicklist terms. Autohide and DelayAutohideFor are shared with Windows.
            translatedText.Add(ZensaLix.Language.Nicklist, new CsList());
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.Nicklist);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.UserCount);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.Tooltips);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.PrioritizeNicklist);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.SortBy);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.YourPrefixFollowsStatusColor);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.StripStatusPrefix);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.AllowSelectingMultipleNicks);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.Position);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.Size);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.ShowNicklistButtons);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.ShowScrollbar);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.Autohide);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.UseCustomPrefixColors);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.LineSpacing);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.LockNicklist);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.DelayAutohideFor);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.Pixels);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.TooltipText);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.ShowTooltips);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.ShowUserCount);
            translatedText[ZensaLix.Language.Nicklist].Add(ZensaLix.Language.UserCountText);

            // Notify terms. The Notify string also appears under Colors, NickColors, Icons and
            // Tips.
            translatedText.Add(ZensaLix.Language.Notify, new CsList());
            translatedText[ZensaLix.Language.Notify].Add(ZensaLix.Language.Notify);
            translatedText[ZensaLix.Language.Notify].Add(ZensaLix.Language.EnableNotify);
            translatedText[ZensaLix.Language.Notify].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.Notify].Add(ZensaLix.Language.Edit);
            translatedText[ZensaLix.Language.Notify].Add(ZensaLix.Language.Delete);
            translatedText[ZensaLix.Language.Notify].Add(ZensaLix.Language.Up);
            translatedText[ZensaLix.Language.Notify].Add(ZensaLix.Language.Down);
            translatedText[ZensaLix.Language.Notify].Add(ZensaLix.Language.ShowAddress);
            translatedText[ZensaLix.Language.Notify].Add(ZensaLix.Language.ShowTime);

            // Icons terms, keyed by the Icons title that OpenIcons also passes to SetSelectedTab.
            translatedText.Add(ZensaLix.Language.Icons, new CsList());
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Icons);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Nicklist);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Browse);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Icon);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.File);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Getfaviconfromserverwebsite);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.EnableNicklistIcons);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Edit);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Delete);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Up);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Down);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.AnyNick);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.NoAddress);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Nomode);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Anymode);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Away);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Ignore);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Notify);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Op);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Voice);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Protect);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.AddressBook);
            translatedText[ZensaLix.Language.Icons].Add(ZensaLix.Language.Idle);

            // Proxy terms. Username and Password also belong to QuickConnect.
            translatedText.Add(ZensaLix.Language.Proxy, new CsList());
            translatedText[ZensaLix.Language.Proxy].Add(ZensaLix.Language.Proxy);
            translatedText[ZensaLix.Language.Proxy].Add(ZensaLix.Language.Hostname);
            translatedText[ZensaLix.Language.Proxy].Add(ZensaLix.Language.Username);
            translatedText[ZensaLix.Language.Proxy].Add(ZensaLix.Language.Password);
            translatedText[ZensaLix.Language.Proxy].Add(ZensaLix.Language.Port);
            translatedText[ZensaLix.Language.Proxy].Add(ZensaLix.Language.Protocol);
            translatedText[ZensaLix.Language.Proxy].Add(ZensaLix.Language.Connection);

            // QuickConnect terms. Channels_ is shared with General, and Nick with several other
            // lists.
            translatedText.Add(ZensaLix.Language.QuickConnect, new CsList());
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.QuickConnect);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.UserInfo);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.ServerInfo);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Channels_);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Commands);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Username);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Fullname);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Jointhesechannels);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Remove);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.OpenAdvancedServerlist);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Runthesecommandsonconnect);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Port);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Host);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Is_SSL);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Password);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.ShowChannelListOnEmptyConnect);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.ShowChannelListOnList);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.EnableQuickConnect);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.UpdateQuickConnectSettings);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Alternative);
            translatedText[ZensaLix.Language.QuickConnect].Add(ZensaLix.Language.Nick);

            // Server terms, the longest list after Colors. UseServerTime is shared with Logging,
            // and System with Colors and Messages.
            translatedText.Add(ZensaLix.Language.Server, new CsList());
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Server);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Identd);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Certificates);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Reconnect);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.TrackAway);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.ClearCache);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.ClientCertificateFile);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.ClearApprovedCertificate);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.CreateNewCertificate);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.CertificatesPFXFormat);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.RemoteCertificate);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Browse);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.DdeDelay);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.ServiceName);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.CheckIfServiceName);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.EnableDdeServer);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.EnableOnlyWhenConnecting);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.ShowIdentdRequests);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.UseUsernameAsIdentNick);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.IdentPort);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.System);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.IdentNick);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.UseIdentd);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.UseEchoMessageWhenAvailable);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.DisconnectOnSaslError);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.UseSTSWhenAvailable);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.UseServerTime);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Times);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Retry);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.RetryFailedConnections);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.SecondsBeforeRetrying);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Wait);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.ReconnectOnServerDisconnect);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.ReconnectOnResumeFromSleep);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.ShowRandomEditor);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.DefaultBanType);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.DefaultPartMessage);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.UseRandomQuitMessage);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.DefaultQuitMessage);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.DefaultEncoding);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.UseUTF8Fallback);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.SendDelay);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Useserverlistgrouplabelsasnetworkname);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Trytoregainnick);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.UseNewServerlist);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.DefaultPort);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.SaveOpenServersOnExit);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.AlwaysRejoinAutoChannels);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.CloseChannelPrivateWindows);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.CloseServerlistWhenClicking);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.ServerlistConnectbutton);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.RegainNickEvery);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.seconds);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.AnyServersChannelsSet);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Info);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.Users);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.OnlyTrackAway);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.TrackUsersAwayStatus);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.IpAddress);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.DCCConnections);
            translatedText[ZensaLix.Language.Server].Add(ZensaLix.Language.IdentdServer);

            // Shortcuts terms, naming Treebar, Switchbar and Mouse, so searches for those titles
            // also list this page.
            translatedText.Add(ZensaLix.Language.Shortcuts, new CsList());
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Shortcuts);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Mouse);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.CustomShortcuts);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Command);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Name);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Treebar);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Switchbar);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Global);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Edit);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Remove);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Shortcut);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Context);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Delete);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Reset);
            translatedText[ZensaLix.Language.Shortcuts].Add(ZensaLix.Language.Unset);

            // Sounds terms. Enablesounds and the only-when-not-focused sound option are shared
            // with Highlights.
            translatedText.Add(ZensaLix.Language.Sounds, new CsList());
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.Sounds);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.Events);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.Beeps);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.Folders);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.Delay);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.BeepFile);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.UseCustomBeepFile);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.Browse);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.OnEvent);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.File);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.FileType);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.Folder);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.SelectFolder);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.Enablesounds);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.PlayMessageSoundsActiveWindow);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.OnlyPlaySoundsIfZensaLixIsNotFocused);
            translatedText[ZensaLix.Language.Sounds].Add(ZensaLix.Language.TemporaryMuteSounds);

            // Statusbar terms. Show is shared with Treebar.
            translatedText.Add(ZensaLix.Language.Statusbar, new CsList());
            translatedText[ZensaLix.Language.Statusbar].Add(ZensaLix.Language.Statusbar);
            translatedText[ZensaLix.Language.Statusbar].Add(ZensaLix.Language.ShowLag);
            translatedText[ZensaLix.Language.Statusbar].Add(ZensaLix.Language.ShowBandwidthUsage);
            translatedText[ZensaLix.Language.Statusbar].Add(ZensaLix.Language.ShowMediaPlayerSong);
            translatedText[ZensaLix.Language.Statusbar].Add(ZensaLix.Language.ShowNick);
            translatedText[ZensaLix.Language.Statusbar].Add(ZensaLix.Language.ShowInfo);
            translatedText[ZensaLix.Language.Statusbar].Add(ZensaLix.Language.EnableStatusbar);
            translatedText[ZensaLix.Language.Statusbar].Add(ZensaLix.Language.Show);
            translatedText[ZensaLix.Language.Statusbar].Add(ZensaLix.Language.ShowSoundSstatus);
            translatedText[ZensaLix.Language.Statusbar].Add(ZensaLix.Language.ShowServer);
            translatedText[ZensaLix.Language.Statusbar].Add(ZensaLix.Language.ExpandToMultipleLines);

            // Switchbar terms. ShowTooltips also appears under Nicklist and Treebar.
            translatedText.Add(ZensaLix.Language.Switchbar, new CsList());
            translatedText[ZensaLix.Language.Switchbar].Add(ZensaLix.Language.Switchbar);
            translatedText[ZensaLix.Language.Switchbar].Add(ZensaLix.Language.Pixels);
            translatedText[ZensaLix.Language.Switchbar].Add(ZensaLix.Language.Lines);
            translatedText[ZensaLix.Language.Switchbar].Add(ZensaLix.Language.ShowNickName);
            translatedText[ZensaLix.Language.Switchbar].Add(ZensaLix.Language.ShowNetworkName);
            translatedText[ZensaLix.Language.Switchbar].Add(ZensaLix.Language.Size);
            translatedText[ZensaLix.Language.Switchbar].Add(ZensaLix.Language._0WillFillTheSwitchbar);
            translatedText[ZensaLix.Language.Switchbar].Add(ZensaLix.Language.ShowIcons);
            translatedText[ZensaLix.Language.Switchbar].Add(ZensaLix.Language.ShowTooltips);
            translatedText[ZensaLix.Language.Switchbar].Add(ZensaLix.Language.MinimumSize);

            // Sysinfo terms, the shortest list.
            translatedText.Add(ZensaLix.Language.Sysinfo, new CsList());
            translatedText[ZensaLix.Language.Sysinfo].Add(ZensaLix.Language.Sysinfo);
            translatedText[ZensaLix.Language.Sysinfo].Add(ZensaLix.Language.NetworkAdapter);
            translatedText[ZensaLix.Language.Sysinfo].Add(ZensaLix.Language.ChooseNetworkAdaptor);
            translatedText[ZensaLix.Language.Sysinfo].Add(ZensaLix.Language.ShowSystemVariables);
            translatedText[ZensaLix.Language.Sysinfo].Add(ZensaLix.Language.ChangeSettingsFor);

            // Tips terms. Many are event words also listed under Colors, such as Kick, Quit,
            // Topic, Mode, Ctcp and Nick.
            translatedText.Add(ZensaLix.Language.Tips, new CsList());
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Tips);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Channel);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Private);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.OtherTips);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Notice);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Join);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Mode);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Message);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Part);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Topic);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Ctcp);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Kick);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Nick);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Quit);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.DccSend);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Invite);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Connect);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.DccGet);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Away);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Notify);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.DccChat);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.List);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.CopyText);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.EnableTips);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.UseWindowsToast);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.HideTipsWhenFullscreen);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.Queue);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.ShowFor);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.OnlyShowIfZensaLixIsNotFocused);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.AnimateTips);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.ShowOnMonitor);
            translatedText[ZensaLix.Language.Tips].Add(ZensaLix.Language.secs);

            // Tray icon terms.
            translatedText.Add(ZensaLix.Language.TrayIcon, new CsList());
            translatedText[ZensaLix.Language.TrayIcon].Add(ZensaLix.Language.TrayIcon);
            translatedText[ZensaLix.Language.TrayIcon].Add(ZensaLix.Language.SendToTrayWhenPressingXCloseButton);
            translatedText[ZensaLix.Language.TrayIcon].Add(ZensaLix.Language.SendToTrayOnMinimize);
            translatedText[ZensaLix.Language.TrayIcon].Add(ZensaLix.Language.AlwaysShowInTray);
            translatedText[ZensaLix.Language.TrayIcon].Add(ZensaLix.Language.HideWindowInTaskbar);
            translatedText[ZensaLix.Language.TrayIcon].Add(ZensaLix.Language.Usesingleclicktorestore);

            // Treebar terms. Because Nicklist is among them, searching that title also lists
            // Treebar, and NotifyList is shared with Mouse.
            translatedText.Add(ZensaLix.Language.Treebar, new CsList());
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.Treebar);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.UnreadCount);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.Nicklist);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.StripStatusPrefix);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.YourPrefixFollowsStatusColor);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowNicklist);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.NicklistFollowsSelectedChannel);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.NotifyList);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.LineSpacing);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.CloseIcon);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.Show);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowNetworkName);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowNickName);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.UseSystemMenu);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowWindowIcons);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowLeftToRightScrollbar);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowTopToBottomScrollbar);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.CollapseOtherServersExceptActive);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.UseFullWidthRightClick);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ExpandFoldersOnFocus);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowKeyboardShortcuts);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.UseFolders);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowCount);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowHighlightsOnCollapsedNetworks);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowArrowIcons);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowTooltips);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.Pixels);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.OnlyShowUnreadMessagesCount);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowUnreadCount);
            translatedText[ZensaLix.Language.Treebar].Add(ZensaLix.Language.ShowUnreadMessagesScroll);

            // Windows terms, the last list. There is no entry for the TabColors title, so that
            // page is found only by its name.
            translatedText.Add(ZensaLix.Language.Windows, new CsList());
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Windows);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Layout);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Order);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Topicbox);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Titles);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Tooltips);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.RemoveUnusedSavedWindows);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.SaveAndRestoreWindowSizePositions);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.MinimizeWindowsWhenPressingXCloseButton);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.SaveAndRestoreMainwindowSizePosition);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.StartZensaLixWithMaximizedWindows);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.SortServerWindowsByConnection);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.SortServerWindows);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.SortChannelPrivate);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Delete);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Down);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Up);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Add);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.WindowTypeOrName);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Alphabetically);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.AsTheyAppear);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.WindowTransparency);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.UndockedWindowTransparency);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.EnableSwitchbar);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.EnableToolbar);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.EnableMenubar);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.OpenNewWinOnPrivate);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.OpenNewWindowOnMsg);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.MinimizeServerChannelWindows);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.FormBorder);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.UndockedWindowBorder);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.TopicboxPadding);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.EditboxPadding);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.OpenNewWindowsOnDesktop);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.MinimizePrivateWindows);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.ToggleSearchboxWith);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.ShowTitlebar);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.ShowIconInMenubar);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.ShowWindowIconsMenubar);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.AutoTile);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.AllowClosingWindowsMiddle);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.HideTheSelectedWindow);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Pixels);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.WindowTitles);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.ShowVariables);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.MainWindowTitle);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.ChannelTitleVariables);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.WindowTooltips);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.DelayAutohideFor);
            translatedText[ZensaLix.Language.Windows].Add(ZensaLix.Language.Autohide);
        }

        /// <summary>
        /// Takes the topmost state from the main form once the dialog is visible. It then focuses
        /// the tree when a remembered page was restored, otherwise the Save button.
        /// </summary>
        private void OnShown(object sender, EventArgs e)
        {
            TopMost = Strings.CheckTopMost(Options.Options.MainForm);

            if (treeView1.Visible && treeView1.Nodes.ContainsKey("panel" + Options.Options.LastOptions))
                treeView1.Focus();
            else
                button4.Focus();
        }

        /// <summary>
        /// Form-wide keys, seen before the focused control because of KeyPreview. Handled and
        /// SuppressKeyPress keep the key from also reaching that control, so Ctrl+S does not type
        /// into a text box. The find and desktop shortcuts are read from the user's global shortcut
        /// table, so they follow remapping. Keys not claimed here go to KeyBindings with the global
        /// context.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.S)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                SaveClick(this, EventArgs.Empty);
                return;
            }

            if (Options.Shortcuts.GlobalShortcuts.ContainsKey(Options.Shortcuts.GlobalShortcutsEnum.CtrlF) &&
                Options.Shortcuts.GlobalShortcuts[Options.Shortcuts.GlobalShortcutsEnum.CtrlF] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                textBox1.Focus();
                return;
            }

            if (Options.Shortcuts.GlobalShortcuts.ContainsKey(Options.Shortcuts.GlobalShortcutsEnum.CtrlD) &&
                Options.Shortcuts.GlobalShortcuts[Options.Shortcuts.GlobalShortcutsEnum.CtrlD] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                ToggleDesktop();
                return;
            }

            // F1 counts only without modifiers, so other F1 combinations fall through to
            // KeyBindings.
            if (e.Modifiers == Keys.None && e.KeyCode == Keys.F1)
            {
                HelpButton1Click(this, EventArgs.Empty);
                return;
            }

            KeyBindings.Check(this, e, Options.Shortcuts.ShortcutContext.Global);
        }

        /// <summary>
        /// Rebuilds the tree menu each time it opens. The open is cancelled up front and allowed
        /// only once a selected node exists, so right-clicking with nothing selected shows no empty
        /// menu. Both items carry the node in Tag for their click handlers.
        /// </summary>
        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            ContextMenuStrip menu = sender as ContextMenuStrip;
            if (menu == null)
                return;
            CustomTreeview2 treeView = menu.SourceControl as CustomTreeview2;
            if (treeView == null)
                return;

            treeView.ContextMenuStrip.Items.Clear();

            if (treeView.SelectedNode == null)
                return;

            e.Cancel = false;
            CustomMenuItem menuItem = new CustomMenuItem();
            menuItem.Text = ZensaLix.Language.ResetThisPage + " (" + treeView.SelectedNode.Text + ")";
            menuItem.Click += CustomMenuItemOnClick;
            menuItem.Tag = treeView.SelectedNode;
            treeView.ContextMenuStrip.Items.Add(menuItem);

            menuItem = new CustomMenuItem();
            menuItem.Text = ZensaLix.Language.Help;
            menuItem.Click += HelpButton1Click;
            menuItem.Tag = treeView.SelectedNode;
            treeView.ContextMenuStrip.Items.Add(menuItem);
        }

        /// <summary>
        /// Resets one page from the tree menu after confirmation. LoadPanel creates the page first
        /// if it was never opened, so the node's Tag holds a page to reset.
        /// </summary>
        private void CustomMenuItemOnClick(object sender, EventArgs e)
        {
            CustomMenuItem item = (CustomMenuItem)sender;
            if (sender == null)
                return;
            TreebarNode node = item.Tag as TreebarNode;
            if (node == null)
                return;

            if (RtlAwareBox.Show(this, string.Format(ZensaLix.Language.AreYouSureResetAllOptions0, node.Text), ZensaLix.Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                return;

            LoadPanel(node);
            OptionsControl optionsControl = node.Tag as OptionsControl;
            if (optionsControl != null)
                optionsControl.Reset();
        }

        /// <summary>
        /// Adds the placeholder page, then one node per category with a localized title and a fixed
        /// name "panelN". The names are the stable keys used by LoadPanel, AddTreebarNodeTag and
        /// the remembered LastOptions value. The titles are what searching and SetSelectedTab match
        /// against, and what the term map is keyed by.
        /// </summary>
        private void Translate()
        {
            #region Panel
            splitContainer1.Panel2.Controls.Add(defaultPanel);

            TreebarNode node = new TreebarNode();
            node.Text = ZensaLix.Language.Messages;
            node.Name = "panel1";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Backgrounds;
            node.Name = "panel2";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Colors;
            node.Name = "panel3";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Highlights;
            node.Name = "panel4";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.MediaPlayer;
            node.Name = "panel5";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Windows;
            node.Name = "panel6";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Logging;
            node.Name = "panel7";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.General;
            node.Name = "panel8";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Server;
            node.Name = "panel10";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.QuickConnect;
            node.Name = "panel11";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Sysinfo;
            node.Name = "panel12";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Statusbar;
            node.Name = "panel13";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Dcc;
            node.Name = "panel14";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Nicklist;
            node.Name = "panel15";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Away;
            node.Name = "panel16";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Treebar;
            node.Name = "panel17";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Events;
            node.Name = "panel18";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Proxy;
            node.Name = "panel19";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Icons;
            node.Name = "panel20";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Sounds;
            node.Name = "panel21";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.TrayIcon;
            node.Name = "panel22";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Links;
            node.Name = "panel23";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Ignore;
            node.Name = "panel24";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.NickColors;
            node.Name = "panel25";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Tips;
            node.Name = "panel26";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Switchbar;
            node.Name = "panel27";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Emoticons;
            node.Name = "panel28";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.MonitorPanels;
            node.Name = "panel29";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Notify;
            node.Name = "panel30";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Mouse;
            node.Name = "panel31";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.FontsSize;
            node.Name = "panel32";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Editbox;
            node.Name = "panel33";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.Shortcuts;
            node.Name = "panel34";
            treeView1.Nodes.Add(node);
            
            node = new TreebarNode();
            node.Text = ZensaLix.Language.InlineImages;
            node.Name = "panel35";
            treeView1.Nodes.Add(node);

            node = new TreebarNode();
            node.Text = ZensaLix.Language.TabColors;
            node.Name = "panel37";
            treeView1.Nodes.Add(node);
            
            // Sorting orders the nodes by localized title, so display order does not follow the
            // numbers in the names and can differ between languages. Filter and SetSelectedTab
            // walk this sorted order.
            treeView1.Sorted = true;

            #endregion

            // The top panel paints its Tag as the header text; ChangeNode later appends the page
            // title.
            topPanel.Tag = ZensaLix.Language.Options;

            button4.Text = ZensaLix.Language.Save;
            button1.Text = ZensaLix.Language.ResetAll;
            button2.Text = ZensaLix.Language.Reset;
            button3.Text = ZensaLix.Language.Close;

            // Window caption: the application title followed by the localized Options text.
            Text = Constants.AppTitleName + ZensaLix.Language.Options;

            // Hides everything in the content area and shows only the placeholder until a page is
            // selected.
            for (int i = 0; i < splitContainer1.Panel2.Controls.Count; i++)
                splitContainer1.Panel2.Controls[i].Visible = false;

            splitContainer1.Panel2.Controls["DefaultPanel"].Visible = true;
        }

        /// <summary>
        /// Shared AfterSelect handler for both trees. It hides every page, makes sure the selected
        /// page exists, and shows it with the header set to "Options - " plus its title. It also
        /// passes the current search text so the page can mark matches. A null selection or a node
        /// without a page shows the placeholder and the plain header.
        /// </summary>
        private void ChangeNode(object sender, TreebarEventArgs e)
        {
            CustomTreeview2 treeView = sender as CustomTreeview2;
            if (treeView == null)
                return;
            
            for (int i = 0; i < splitContainer1.Panel2.Controls.Count; i++)
                splitContainer1.Panel2.Controls[i].Visible = false;

            // Runs after the hide loop, so a page created now is added to the content area and
            // then shown below like any other.
            LoadPanel(treeView.SelectedNode);

            if (treeView.SelectedNode != null && treeView.SelectedNode.Tag != null)
            {
                topPanel.Tag = Language.Options + " - " + treeView.SelectedNode.Text;
                topPanel.Invalidate();
                OptionsControl tempPanel = treeView.SelectedNode.Tag as OptionsControl;
                if (tempPanel != null)
                {
                    tempPanel.Visible = true;
                    tempPanel.Search(SearchText);
                    tempPanel.Invalidate();
                }
            }
            else
            {
                splitContainer1.Panel2.Controls["DefaultPanel"].Visible = true;
                topPanel.Tag = ZensaLix.Language.Options;
                topPanel.Invalidate();
            }
        }

        /// <summary>
        /// Maps a node name to its page field and creates the page the first time; for example
        /// "panel10" creates the ServerOptions page. A page that already exists is left as it is,
        /// so its unsaved edits survive switching between pages. A null node or a name with no case
        /// does nothing.
        /// </summary>
        private bool LoadPanel(TreebarNode treebarNode)
        {
            if (treebarNode == null)
                return false;

            switch (treebarNode.Name)
            {
                // Every case follows one pattern: construct the page only while its field is null,
                // then register it through AddTreebarNodeTag, which loads its values and records
                // its baseline.
                case "panel1":
                    if (messages == null)
                    {
                        messages = new OptionPanels.Messages();
                        AddTreebarNodeTag(treebarNode.Name, messages);
                    }
                    break;
                case "panel2":
                    if (backgrounds == null)
                    {
                        backgrounds = new OptionPanels.Backgrounds();
                        AddTreebarNodeTag(treebarNode.Name, backgrounds);
                    }
                    break;
                case "panel3":
                    if (ocolors == null)
                    {
                        // The Colors page is the only one built with a constructor argument.
                        ocolors = new OptionPanels.OColors(true);
                        AddTreebarNodeTag(treebarNode.Name, ocolors);
                    }
                    break;
                case "panel4":
                    if (highlights == null)
                    {
                        highlights = new OptionPanels.Highlights();
                        AddTreebarNodeTag(treebarNode.Name, highlights);
                    }
                    break;
                case "panel5":
                    if (mediaplayer == null)
                    {
                        mediaplayer = new OptionPanels.MediaPlayer();
                        AddTreebarNodeTag(treebarNode.Name, mediaplayer);
                    }
                    break;
                case "panel6":
                    if (windows == null)
                    {
                        windows = new OptionPanels.Windows();
                        AddTreebarNodeTag(treebarNode.Name, windows);
                    }
                    break;
                case "panel7":
                    if (logging == null)
                    {
                        logging = new OptionPanels.Logging();
                        AddTreebarNodeTag(treebarNode.Name, logging);
                    }
                    break;
                // The General page also feeds LockBars in the Misc section and the language-change
                // check in SaveConfig when it exists.
                case "panel8":
                    if (general == null)
                    {
                        general = new OptionPanels.General();
                        AddTreebarNodeTag(treebarNode.Name, general);
                    }
                    break;
                // panel10 is the server page; when it exists, BuildConfigMisc reads UseSts from
                // it.
                case "panel10":
                    if (oserver == null)
                    {
                        oserver = new OptionPanels.ServerOptions();
                        AddTreebarNodeTag(treebarNode.Name, oserver);
                    }
                    break;
                case "panel11":
                    if (quickConnect == null)
                    {
                        quickConnect = new OptionPanels.QuickConnect();
                        AddTreebarNodeTag(treebarNode.Name, quickConnect);
                    }
                    break;
                case "panel12":
                    if (sysinfo == null)
                    {
                        sysinfo = new OptionPanels.Sysinfo();
                        AddTreebarNodeTag(treebarNode.Name, sysinfo);
                    }
                    break;
                case "panel13":
                    if (statusbar == null)
                    {
                        statusbar = new OptionPanels.Statusbar();
                        AddTreebarNodeTag(treebarNode.Name, statusbar);
                    }
                    break;
                case "panel14":
                    if (dcc == null)
                    {
                        dcc = new OptionPanels.Dcc();
                        AddTreebarNodeTag(treebarNode.Name, dcc);
                    }
                    break;
                case "panel15":
                    if (nicklist == null)
                    {
                        nicklist = new OptionPanels.Nicklist();
                        AddTreebarNodeTag(treebarNode.Name, nicklist);
                    }
                    break;
                case "panel16":
                    if (away == null)
                    {
                        away = new OptionPanels.Away();
                        AddTreebarNodeTag(treebarNode.Name, away);
                    }
                    break;
                case "panel17":
                    if (treebar == null)
                    {
                        treebar = new OptionPanels.Treebar();
                        AddTreebarNodeTag(treebarNode.Name, treebar);
                    }
                    break;
                case "panel18":
                    if (events == null)
                    {
                        events = new OptionPanels.Events();
                        AddTreebarNodeTag(treebarNode.Name, events);
                    }
                    break;
                case "panel19":
                    if (proxy == null)
                    {
                        proxy = new OptionPanels.Proxy();
                        AddTreebarNodeTag(treebarNode.Name, proxy);
                    }
                    break;
                case "panel20":
                    if (optionsIcons == null)
                    {
                        optionsIcons = new OptionPanels.OptionsIcons();
                        AddTreebarNodeTag(treebarNode.Name, optionsIcons);
                    }
                    break;
                // The Sounds page also supplies the mute setting that SaveConfig copies after a
                // save.
                case "panel21":
                    if (sounds == null)
                    {
                        sounds = new OptionPanels.Sounds();
                        AddTreebarNodeTag(treebarNode.Name, sounds);
                    }
                    break;
                case "panel22":
                    if (trayIcon == null)
                    {
                        trayIcon = new OptionPanels.TrayIcon();
                        AddTreebarNodeTag(treebarNode.Name, trayIcon);
                    }
                    break;
                case "panel23":
                    if (links == null)
                    {
                        links = new OptionPanels.Links();
                        AddTreebarNodeTag(treebarNode.Name, links);
                    }
                    break;
                case "panel24":
                    if (ignore == null)
                    {
                        ignore = new OptionPanels.Ignore();
                        AddTreebarNodeTag(treebarNode.Name, ignore);
                    }
                    break;
                case "panel25":
                    if (nickcolors == null)
                    {
                        nickcolors = new OptionPanels.NickColors();
                        AddTreebarNodeTag(treebarNode.Name, nickcolors);
                    }
                    break;
                case "panel26":
                    if (tips == null)
                    {
                        tips = new OptionPanels.Tips();
                        AddTreebarNodeTag(treebarNode.Name, tips);
                    }
                    break;
                case "panel27":
                    if (switchbar == null)
                    {
                        switchbar = new OptionPanels.Switchbar();
                        AddTreebarNodeTag(treebarNode.Name, switchbar);
                    }
                    break;
                case "panel28":
                    if (emoticons == null)
                    {
                        emoticons = new OptionPanels.Emoticons();
                        AddTreebarNodeTag(treebarNode.Name, emoticons);
                    }
                    break;
                case "panel29":
                    if (monitorPanels == null)
                    {
                        monitorPanels = new OptionPanels.MonitorPanels();
                        AddTreebarNodeTag(treebarNode.Name, monitorPanels);
                    }
                    break;
                // When the Notify page exists, the three notify keys in the Misc section are taken
                // from it.
                case "panel30":
                    if (notify == null)
                    {
                        notify = new OptionPanels.Notify();
                        AddTreebarNodeTag(treebarNode.Name, notify);
                    }
                    break;
                case "panel31":
                    if (mouse == null)
                    {
                        mouse = new OptionPanels.Mouse();
                        AddTreebarNodeTag(treebarNode.Name, mouse);
                    }
                    break;
                case "panel32":
                    if (fonts == null)
                    {
                        fonts = new OptionPanels.Fonts();
                        AddTreebarNodeTag(treebarNode.Name, fonts);
                    }
                    break;
                case "panel33":
                    if (editBox == null)
                    {
                        editBox = new OptionPanels.EditBox();
                        AddTreebarNodeTag(treebarNode.Name, editBox);
                    }
                    break;
                case "panel34":
                    if (shortcuts == null)
                    {
                        shortcuts = new OptionPanels.Shortcuts();
                        AddTreebarNodeTag(treebarNode.Name, shortcuts);
                    }
                    break;
                case "panel35":
                    if (inlineImages == null)
                    {
                        inlineImages = new OptionPanels.InlineImages();
                        AddTreebarNodeTag(treebarNode.Name, inlineImages);
                    }
                    break;
                case "panel36":
                    if (textEvents == null)
                    {
                        textEvents = new OptionPanels.TextEvents();
                        AddTreebarNodeTag(treebarNode.Name, textEvents);
                    }
                    break;
                case "panel37":
                    if (tabColors == null)
                    {
                        tabColors = new OptionPanels.TabColors();
                        AddTreebarNodeTag(treebarNode.Name, tabColors);
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Registers a newly created page. It becomes the Tag of the node with that name in both
        /// trees, so the full list and a search result reach the same instance. It is then added to
        /// the content area and filled by LoadCurrent from the current settings.
        /// </summary>
        private void AddTreebarNodeTag(string name, OptionsControl optionsControl)
        {
            if (treeView1.Nodes.ContainsKey(name))
                treeView1.Nodes[name].Tag = optionsControl;
            if (treeView2 != null && treeView2.Nodes.ContainsKey(name))
                treeView2.Nodes[name].Tag = optionsControl;

            splitContainer1.Panel2.Controls.Add(optionsControl);

            optionsControl.LoadCurrent();

            // Save runs after LoadCurrent, so the baseline is the unchanged state and later edits
            // show up as differences on close. Appending keeps the baseline in creation order, the
            // same order BuildCompareConfig uses through panelOrder.
            currentOptions += optionsControl.Save();

            panelOrder.Add(optionsControl);
        }

        /// <summary>
        /// Replaces the left toolbar layout with a fixed default: a leading value, then item names,
        /// each followed by the separator ¦, including the last. The right-aligned string is not
        /// touched. ResetAllClick calls this so that the next save writes the default TbItems.
        /// </summary>
        private void InitToolbar()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("23");

            sb.Append('¦');
            sb.Append("tsb1");
            sb.Append('¦');
            sb.Append("tsb2");
            sb.Append('¦');
            sb.Append("tsb3");
            sb.Append('¦');
            sb.Append("tsb4");
            sb.Append('¦');
            sb.Append("tsb23");
            sb.Append('¦');
            sb.Append("tsb5");
            sb.Append('¦');
            sb.Append("tsb6");
            sb.Append('¦');
            sb.Append("tsb7");
            sb.Append('¦');
            sb.Append("tsb8");
            sb.Append('¦');
            sb.Append("tsb9");
            sb.Append('¦');
            sb.Append("tsb10");
            sb.Append('¦');
            sb.Append("tsb11");
            sb.Append('¦');
            sb.Append("tsb12");
            sb.Append('¦');
            sb.Append("tsb13");
            sb.Append('¦');
            sb.Append("tsb14");
            sb.Append('¦');
            sb.Append("tsb15");
            sb.Append('¦');
            sb.Append("tsb16");
            sb.Append('¦');
            sb.Append("tsb17");
            sb.Append('¦');

            toolBarItems = sb.ToString();
        }

        /// <summary>
        /// Reads the main toolbar and records the names of items whose names start with "tsb",
        /// ignoring case, into the left or right string by alignment. A separator follows an item
        /// unless it is the last item on the whole toolbar. With tsb1 and tsb2 on the left followed
        /// by an item of another name, the left string becomes "tsb1¦tsb2¦".
        /// </summary>
        private void LoadConfig()
        {
            button3.Enabled = false;
            for (int i = 0; i < Options.Options.MainForm.Toolbar.Items.Count; i++)
            {
                if (Options.Options.MainForm.Toolbar.Items[i].Name.StartsWith("tsb", StringComparison.OrdinalIgnoreCase))
                {
                    if (Options.Options.MainForm.Toolbar.Items[i].Alignment == ToolStripItemAlignment.Left)
                    {
                        toolBarItems += Options.Options.MainForm.Toolbar.Items[i].Name;
                        if (i < Options.Options.MainForm.Toolbar.Items.Count - 1)
                            toolBarItems += "¦";
                    }
                    else
                    {
                        toolBarItemsRight += Options.Options.MainForm.Toolbar.Items[i].Name;
                        if (i < Options.Options.MainForm.Toolbar.Items.Count - 1)
                            toolBarItemsRight += "¦";
                    }
                }
            }
            button3.Enabled = true;
        }

        /// <summary>
        /// Writes the whole configuration, then makes the program use it. The page text gets a line
        /// break if it lacks one, and the regenerated misc block follows. For page text "a" the
        /// file becomes "a", a newline, then the misc block; for empty text only the misc block is
        /// written. Close is disabled while saving.
        /// </summary>
        private void SaveConfig(string text, bool readError)
        {
            button3.Enabled = false;
            Files.SaveConfig(text + ((text.Length > 0 && !text.EndsWith(Environment.NewLine, StringComparison.Ordinal)) ? Environment.NewLine : string.Empty) + BuildConfigMisc(), readError);
            // After writing, the baseline becomes the state just saved, so closing without further
            // edits raises no prompt.
            currentOptions = BuildCompareConfig();

            // Delete old preference files
            string fileName = Files.Combine(Program.ConfDir, "ignore.ini");
            // Each legacy file is removed only if present, so repeated saves are harmless.
            if (File.Exists(fileName))
                File.Delete(fileName);

            fileName = Files.Combine(Program.ConfDir, "away.ini");
            if (File.Exists(fileName))
                File.Delete(fileName);

            fileName = Files.Combine(Program.ConfDir, "positions.ini");
            if (File.Exists(fileName))
                File.Delete(fileName);
            // End

            Options.Options.LoadConfig();
            // Options.LoadConfig above reloads everything from the file just written. The mute
            // state is then taken from the Sounds page if that page was opened.
            if (sounds != null)
                SoundOptions.MuteSound = sounds.MuteSounds;
            button3.Enabled = true;

            // Set focus to options form after clicking save
            if (!Focused)
            {
                // A minimized dialog is restored before focusing, so the focus lands on a visible
                // window.
                if (WindowState == FormWindowState.Minimized)
                    WindowState = FormWindowState.Normal;

                Focus();
            }
            // End

            if (general == null || !general.CheckLang) return;
            // A language change needs a restart. The check runs only when the General page was
            // opened and reports a change, and OK restarts the application.
            if (RtlAwareBox.Show(this, ZensaLix.Language.AdiIRCNeedsToBeRestartedToChangeLanguage, ZensaLix.Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                Options.Options.MainForm.RestartZensaLix(string.Empty, string.Empty, false);
        }

        /// <summary>
        /// Joins every loaded page's Save output in panelOrder order, the same order in which
        /// currentOptions was built, so pages without changes produce an identical string.
        /// </summary>
        private string BuildCompareConfig()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < panelOrder.Count; i++)
                sb.Append(panelOrder[i].Save());

            return sb.ToString();
        }

        /// <summary>
        /// Builds the new config.ini text. The current file is read as lines, and for each loaded
        /// page its own sections are removed and its fresh Save output is appended. Sections of
        /// pages never opened stay exactly as read. The sections rebuilt by BuildConfigMisc are
        /// then removed too; SaveConfig appends their new text after this result.
        /// </summary>
        private string BuildConfig(out bool readError)
        {
            StringBuilder sb = new StringBuilder();
            List<string> text = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out readError);
            for (int i = 0; i < panelOrder.Count; i++)
            {
                // Pages are compared by reference against the page fields. panelOrder holds only
                // created pages, so a field that is still null never matches. Each branch removes
                // the sections its page writes, so the new output replaces them instead of
                // duplicating them.
                if (panelOrder[i] == messages)
                {
                    Ini.RemIni(text, "Messages");
                    sb.Append(messages.Save());
                }
                else if (panelOrder[i] == events)
                {
                    Ini.RemIni(text, "Events");
                    sb.Append(events.Save());
                }
                else if (panelOrder[i] == mediaplayer)
                {
                    Ini.RemIni(text, "MediaPlayer");
                    sb.Append(mediaplayer.Save());
                }
                else if (panelOrder[i] == ocolors)
                {
                    Ini.RemIni(text, "Colors");
                    sb.Append(ocolors.Save());
                }
                else if (panelOrder[i] == highlights)
                {
                    // Highlights owns two sections, its settings and its item list, and both are
                    // dropped before the page output is added.
                    Ini.RemIni(text, "Highlight");
                    Ini.RemIni(text, "HighlightItems");
                    sb.Append(highlights.Save());
                }
                else if (panelOrder[i] == windows)
                {
                    Ini.RemIni(text, "Windows");
                    sb.Append(windows.Save());
                }
                else if (panelOrder[i] == logging)
                {
                    // Logging owns its settings section and the LogFiles section.
                    Ini.RemIni(text, "Logging");
                    Ini.RemIni(text, "LogFiles");
                    sb.Append(logging.Save());
                }
                else if (panelOrder[i] == general)
                {
                    Ini.RemIni(text, "General");
                    sb.Append(general.Save());
                }
                else if (panelOrder[i] == oserver)
                {
                    // The server page writes four sections, Server, Identd, Dde and Upnp, so all
                    // four are dropped even when only one of them changed.
                    Ini.RemIni(text, "Server");
                    Ini.RemIni(text, "Identd");
                    Ini.RemIni(text, "Dde");
                    Ini.RemIni(text, "Upnp");
                    sb.Append(oserver.Save());
                }
                else if (panelOrder[i] == sysinfo)
                {
                    Ini.RemIni(text, "Sysinfo");
                    sb.Append(sysinfo.Save());
                }
                else if (panelOrder[i] == statusbar)
                {
                    Ini.RemIni(text, "Statusbar");
                    sb.Append(statusbar.Save());
                }
                else if (panelOrder[i] == dcc)
                {
                    // DCC writes its main section plus DccAuto and DccFolders.
                    Ini.RemIni(text, "DCC");
                    Ini.RemIni(text, "DccAuto");
                    Ini.RemIni(text, "DccFolders");
                    sb.Append(dcc.Save());
                }
                else if (panelOrder[i] == nicklist)
                {
                    Ini.RemIni(text, "Nicklist");
                    sb.Append(nicklist.Save());
                }
                else if (panelOrder[i] == treebar)
                {
                    Ini.RemIni(text, "Treebar");
                    sb.Append(treebar.Save());
                }
                else if (panelOrder[i] == backgrounds)
                {
                    Ini.RemIni(text, "Backgrounds");
                    sb.Append(backgrounds.Save());
                }
                else if (panelOrder[i] == proxy)
                {
                    Ini.RemIni(text, "Proxy");
                    sb.Append(proxy.Save());
                }
                else if (panelOrder[i] == optionsIcons)
                {
                    // Icons owns Icons and NickListIcons.
                    Ini.RemIni(text, "Icons");
                    Ini.RemIni(text, "NickListIcons");
                    sb.Append(optionsIcons.Save());
                }
                else if (panelOrder[i] == sounds)
                {
                    Ini.RemIni(text, "Sounds");
                    sb.Append(sounds.Save());
                }
                else if (panelOrder[i] == trayIcon)
                {
                    Ini.RemIni(text, "TrayIcon");
                    sb.Append(trayIcon.Save());
                }
                else if (panelOrder[i] == links)
                {
                    Ini.RemIni(text, "Links");
                    sb.Append(links.Save());
                }
                else if (panelOrder[i] == ignore)
                {
                    Ini.RemIni(text, "Ignore");
                    sb.Append(ignore.Save());
                }
                else if (panelOrder[i] == nickcolors)
                {
                    // NickColors owns NickColors and Nicks.
                    Ini.RemIni(text, "NickColors");
                    Ini.RemIni(text, "Nicks");
                    sb.Append(nickcolors.Save());
                }
                else if (panelOrder[i] == tips)
                {
                    Ini.RemIni(text, "Tips");
                    sb.Append(tips.Save());
                }
                else if (panelOrder[i] == switchbar)
                {
                    Ini.RemIni(text, "Switchbar");
                    sb.Append(switchbar.Save());
                }
                else if (panelOrder[i] == emoticons)
                {
                    Ini.RemIni(text, "Emoticons");
                    sb.Append(emoticons.Save());
                }
                else if (panelOrder[i] == monitorPanels)
                {
                    Ini.RemIni(text, "Monitor");
                    sb.Append(monitorPanels.Save());
                }
                else if (panelOrder[i] == quickConnect)
                {
                    Ini.RemIni(text, "QuickConnect");
                    sb.Append(quickConnect.Save());
                }
                else if (panelOrder[i] == notify)
                {
                    Ini.RemIni(text, "Notify");
                    sb.Append(notify.Save());
                }
                else if (panelOrder[i] == mouse)
                {
                    // The mouse page has no section of its own name. It writes DoubleClicks and
                    // the two drag-and-drop sections, with and without Shift.
                    Ini.RemIni(text, "DoubleClicks");
                    Ini.RemIni(text, "DragDropNoShift");
                    Ini.RemIni(text, "DragDropShift");
                    sb.Append(mouse.Save());
                }
                else if (panelOrder[i] == fonts)
                {
                    Ini.RemIni(text, "Fonts");
                    sb.Append(fonts.Save());
                }
                else if (panelOrder[i] == editBox)
                {
                    Ini.RemIni(text, "Editbox");
                    sb.Append(editBox.Save());
                }
                else if (panelOrder[i] == shortcuts)
                {
                    // Shortcuts owns three sections: global, per-window and context shortcuts.
                    Ini.RemIni(text, "GlobalShortcuts");
                    Ini.RemIni(text, "Shortcuts");
                    Ini.RemIni(text, "ContextShortcuts");
                    sb.Append(shortcuts.Save());
                }
                else if (panelOrder[i] == inlineImages)
                {
                    Ini.RemIni(text, "InlineImages");
                    Ini.RemIni(text, "InlineImagesUrls");
                    sb.Append(inlineImages.Save());
                }
                else if (panelOrder[i] == away)
                {
                    // Away writes its settings and its per-item section.
                    Ini.RemIni(text, "Away");
                    Ini.RemIni(text, "AwayItems");
                    sb.Append(away.Save());
                }
                else if (panelOrder[i] == textEvents)
                {
                    Ini.RemIni(text, "TextEvents");
                    sb.Append(textEvents.Save());
                }
                else if (panelOrder[i] == tabColors)
                {
                    Ini.RemIni(text, "TabColors");
                    Ini.RemIni(text, "TabColorItems");
                    sb.Append(tabColors.Save());
                }
            }
            // Delete sections
            Ini.RemIni(text, "Misc");
            // These sections, Misc just above included, are never kept from the old file;
            // BuildConfigMisc regenerates each of them from live program state.
            Ini.RemIni(text, "SavedWindows");
            Ini.RemIni(text, "Docking");
            Ini.RemIni(text, "Scripts");
            Ini.RemIni(text, "Menus");
            Ini.RemIni(text, "Aliases");
            Ini.RemIni(text, "PluginScripts");
            Ini.RemIni(text, "LastScripts");
            Ini.RemIni(text, "LastAliases");
            Ini.RemIni(text, "LastPluginScripts");
            Ini.RemIni(text, "LastLogs");
            Ini.RemIni(text, "Plugins");
            Ini.RemIni(text, "Certs");
            Ini.RemIni(text, "Favorites");
            Ini.RemIni(text, "Sts");
            Ini.RemIni(text, "Play");
            // End

            // Write new config
            if (text.Count > 0 && !string.IsNullOrEmpty(text[text.Count - 1]))
                return string.Join(Environment.NewLine, text.ToArray()) + Environment.NewLine + Environment.NewLine + sb;

            // When the last kept line has text, the branch above adds a blank line between the old
            // sections and the page output. For lines "[Foo]" and "x=1" the result is "[Foo]",
            // "x=1", an empty line, then the page text. Here the file was empty or already ended
            // with a blank line, so the page text follows directly.
            return string.Join(Environment.NewLine, text.ToArray()) + sb;
        }

        /// <summary>
        /// Regenerates the sections no options page owns, from live program state. They cover saved
        /// window layouts, docking, loaded scripts, menus, aliases, plugin scripts, recent-file
        /// lists, plugins, certificates, STS entries, favorites, play presets and the Misc keys.
        /// List sections number their lines n0, n1 and so on, and each section ends with a blank
        /// line.
        /// </summary>
        private string BuildConfigMisc()
        {
            StringBuilder sb = new StringBuilder();

            // Every open window stores its current layout first, so the list below reflects the
            // windows as they are now.
            foreach (FormWindow window in WindowControl.Windows)
                WindowOptions.DoSave(window);

            sb.Append("[SavedWindows]");
            sb.Append(Environment.NewLine);
            int i = 0;
            // One line per saved window, fields separated by ¦ in the order key, state, height,
            // width, x, y, undocked, expanded, nicklist width, nicklist dock, topic, icon,
            // background and layout. A normal window 400 wide and 300 high at (10,20) starts
            // "n0=key¦normal¦300¦400¦10¦20¦". Any | in the key is written as ¦.
            foreach (string key in WindowOptions.SavedWindows.Keys)
            {
                WindowSettings window = WindowOptions.SavedWindows[key];
                sb.Append("n" + i + "=");
                sb.Append(key.Replace('|', '¦'));
                sb.Append('¦');
                sb.Append(window.FormWindowState.ToString().ToLower());
                sb.Append('¦');
                sb.Append(window.Size.Height);
                sb.Append('¦');
                sb.Append(window.Size.Width);
                sb.Append('¦');
                sb.Append(window.Location.X);
                sb.Append('¦');
                sb.Append(window.Location.Y);
                sb.Append('¦');
                sb.Append(window.IsUnDocked);
                sb.Append('¦');
                sb.Append(window.IsExpanded);
                sb.Append('¦');
                sb.Append(window.NicklistWidth);
                sb.Append('¦');
                // Default dock and background settings leave their fields empty but keep the
                // separators, so every line has the same number of fields.
                if (!window.DefaultDock) sb.Append((int)window.NicklistDock);
                sb.Append('¦');
                sb.Append((int)window.Topic);
                sb.Append('¦');
                sb.Append(Files.ReplacePath(window.Icon));
                sb.Append('¦');
                if (!window.DefaultBackground) sb.Append(Files.ReplacePath(window.Background));
                sb.Append('¦');
                if (!window.DefaultBackground) sb.Append(window.BackgroundLayout);
                sb.Append(Environment.NewLine);
                i++;
            }

            sb.Append(Environment.NewLine);

            sb.Append("[Docking]");
            sb.Append(Environment.NewLine);

            // Docking keys may repeat, so the pairs come from a list that allows duplicates and
            // are written in its order.
            Strings.ListDuplicates dockList = Options.Options.MainForm.DockManager.DockOptions();
            for (int j = 0; j < dockList.Count; j++)
            {
                sb.Append(dockList[j].Key);
                sb.Append('=');
                sb.Append(dockList[j].Value);
                sb.Append(Environment.NewLine);
            }

            sb.Append(Environment.NewLine);

            sb.Append("[Scripts]");
            sb.Append(Environment.NewLine);
            i = 0;
            // A script in the ignored set gets ",1" after its path.
            for (int j = 0; j < Scripting.LoadedScripts.Count; j++)
            {
                sb.Append("n");
                sb.Append(i);
                sb.Append('=');
                sb.Append(Files.ReplacePath(Scripting.LoadedScripts[j]));
                if (Scripting.IgnoredScripts.Contains(Scripting.LoadedScripts[j]))
                    sb.Append(",1");
                sb.Append(Environment.NewLine);
                i++;
            }

            sb.Append(Environment.NewLine);

            // All seven menu keys are always written, one per menu file.
            sb.Append("[Menus]");
            sb.Append(Environment.NewLine);
            sb.Append("StatusMenuFile=" + Files.ReplacePath(Scripting.StatusMenuFile));
            sb.Append(Environment.NewLine);
            sb.Append("ChannelMenuFile=" + Files.ReplacePath(Scripting.ChannelMenuFile));
            sb.Append(Environment.NewLine);
            sb.Append("QueryMenuFile=" + Files.ReplacePath(Scripting.QueryMenuFile));
            sb.Append(Environment.NewLine);
            sb.Append("NicklistMenuFile=" + Files.ReplacePath(Scripting.NicklistMenuFile));
            sb.Append(Environment.NewLine);
            sb.Append("MenubarMenuFile=" + Files.ReplacePath(Scripting.MenubarMenuFile));
            sb.Append(Environment.NewLine);
            sb.Append("ChannelLinkMenuFile=" + Files.ReplacePath(Scripting.ChannelLinkMenuFile));
            sb.Append(Environment.NewLine);
            sb.Append("LinkMenuFile=" + Files.ReplacePath(Scripting.LinkMenuFile));
            sb.Append(Environment.NewLine);

            sb.Append(Environment.NewLine);

            sb.Append("[Aliases]");
            sb.Append(Environment.NewLine);
            i = 0;
            for (int j = 0; j < Scripting.LoadedAliases.Count; j++)
            {
                sb.Append("n");
                sb.Append(i);
                sb.Append('=');
                sb.Append(Files.ReplacePath(Scripting.LoadedAliases[j]));
                sb.Append(Environment.NewLine);
                i++;
            }

            sb.Append(Environment.NewLine);

            sb.Append("[PluginScripts]");
            sb.Append(Environment.NewLine);
            i = 0;
            // The counter runs across all plugin keys, so scripts from two plugins number straight
            // through: n0 and n1 from the first, n2 from the second.
            foreach (string key in PluginControl.PluginHostv2.LoadedPluginScripts.Keys)
            {
                for (int j = 0; j < PluginControl.PluginHostv2.LoadedPluginScripts[key].Count; j++)
                {
                    sb.Append("n");
                    sb.Append(i);
                    sb.Append('=');
                    sb.Append(Files.ReplacePath(PluginControl.PluginHostv2.LoadedPluginScripts[key][j]));
                    sb.Append(Environment.NewLine);
                    i++;
                }
            }

            sb.Append(Environment.NewLine);

            // The three recent-file lists that follow each restart numbering at n0.
            sb.Append("[LastScripts]");
            sb.Append(Environment.NewLine);
            i = 0;
            for (int j = 0; j < Options.Options.LastScripts.Count; j++)
            {
                sb.Append("n");
                sb.Append(i);
                sb.Append('=');
                sb.Append(Files.ReplacePath(Options.Options.LastScripts[j]));
                sb.Append(Environment.NewLine);
                i++;
            }

            sb.Append(Environment.NewLine);

            sb.Append("[LastAliases]");
            sb.Append(Environment.NewLine);
            i = 0;
            for (int j = 0; j < Options.Options.LastAliases.Count; j++)
            {
                sb.Append("n");
                sb.Append(i);
                sb.Append('=');
                sb.Append(Files.ReplacePath(Options.Options.LastAliases[j]));
                sb.Append(Environment.NewLine);
                i++;
            }

            sb.Append(Environment.NewLine);

            sb.Append("[LastPluginScripts]");
            sb.Append(Environment.NewLine);
            i = 0;
            for (int j = 0; j < Options.Options.LastPluginScripts.Count; j++)
            {
                sb.Append("n");
                sb.Append(i);
                sb.Append('=');
                sb.Append(Files.ReplacePath(Options.Options.LastPluginScripts[j]));
                sb.Append(Environment.NewLine);
                i++;
            }

            sb.Append(Environment.NewLine);

            sb.Append("[LastLogs]");
            sb.Append(Environment.NewLine);
            // The log search histories are joined with ¦ on single lines; the log history then
            // follows as numbered lines.
            sb.Append("LastLogFiles=" + string.Join("¦", LogForm.LogFileHistory.ToArray()));
            sb.Append(Environment.NewLine);
            sb.Append("LastLogText=" + string.Join("¦", LogForm.LogTextHistory.ToArray()));
            sb.Append(Environment.NewLine);
            i = 0;
            for (int j = 0; j < LogForm.LogHistory.Count; j++)
            {
                sb.Append("n");
                sb.Append(i);
                sb.Append('=');
                sb.Append(Files.ReplacePath(LogForm.LogHistory[j]));
                sb.Append(Environment.NewLine);
                i++;
            }

            sb.Append(Environment.NewLine);

            sb.Append("[Plugins]");
            sb.Append(Environment.NewLine);
            i = 0;
            // Both plugin lists share one counter, so two plugins in the first list and one in the
            // second give n0, n1 and n2.
            for (int j = 0; j < PluginControl.LoadedPlugins.Count; j++)
            {
                sb.Append("n");
                sb.Append(i);
                sb.Append('=');
                sb.Append(PluginControl.LoadedPlugins[j].AssemblyPath);
                sb.Append(Environment.NewLine);
                i++;
            }
            for (int j = 0; j < PluginControl.LoadedPluginsv2.Count; j++)
            {
                sb.Append("n");
                sb.Append(i);
                sb.Append('=');
                sb.Append(PluginControl.LoadedPluginsv2[j].AssemblyPath);
                sb.Append(Environment.NewLine);
                i++;
            }

            sb.Append(Environment.NewLine);

            sb.Append("[Certs]");
            sb.Append(Environment.NewLine);
            i = 0;
            // Each certificate is written as its key, a comma and the stored value.
            foreach (string key in Options.ServerOptions.Certificates.Keys)
            {
                sb.Append("n");
                sb.Append(i);
                sb.Append('=');
                sb.Append(key);
                sb.Append(',');
                sb.Append(Options.ServerOptions.Certificates[key]);
                sb.Append(Environment.NewLine);
                i++;
            }

            sb.Append(Environment.NewLine);

            sb.Append("[Sts]");
            sb.Append(Environment.NewLine);
            i = 0;
            // Entries marked Session are skipped, and the counter advances only for written
            // entries, so the numbering has no gaps.
            foreach (string key in Sts.StsItems.Keys)
            {
                if (!Sts.StsItems[key].Session)
                {
                    sb.Append("n");
                    sb.Append(i);
                    sb.Append('=');
                    sb.Append(Sts.BuildSts(key));
                    sb.Append(Environment.NewLine);
                    i++;
                }
            }

            sb.Append(Environment.NewLine);

            sb.Append("[Favorites]");
            sb.Append(Environment.NewLine);
            i = 0;
            // One comma-separated line per favorite: channel, description, password, networks,
            // autojoin, minimize and folder. Description, network list and folder are quoted when
            // present, and the flags are "1" or empty. A channel "#chan" with no description, no
            // password, network "net1" and autojoin on becomes "#chan,,,"net1",1,,".
            for (int j = 0; j < FavoriteList.GlobalFavoriteList.Count; j++)
            {
                FavoriteItem channel = FavoriteList.GlobalFavoriteList[j];
                sb.Append("n" + i + "=");
                sb.Append(channel.Channel);
                sb.Append(',');
                if (!string.IsNullOrEmpty(channel.Description))
                    sb.Append("\"" + channel.Description + "\"");
                sb.Append(',');
                sb.Append(channel.Password);
                sb.Append(',');
                if (channel.Networks.Count > 0)
                    sb.Append("\"" + string.Join(",", channel.Networks.ToArray()) + "\"");
                sb.Append(',');
                sb.Append(channel.Autojoin ? "1" : "");
                sb.Append(',');
                sb.Append(channel.Minimize ? "1" : "");
                sb.Append(',');
                if (!string.IsNullOrEmpty(channel.Folder))
                    sb.Append("\"" + channel.Folder + "\"");
                sb.Append(Environment.NewLine);
                i++;
            }

            sb.Append(Environment.NewLine);

            sb.Append("[Play]");
            sb.Append(Environment.NewLine);
            i = 0;
            // One line per play preset, in the dictionary's value order, each built by
            // PlayFiles.BuildItem.
            foreach (PlayFiles.PlayFilePreset preset in PlayFiles.PlayFilePresets.Values)
            {
                sb.Append("n");
                sb.Append(i);
                sb.Append('=');
                sb.Append(PlayFiles.BuildItem(preset));
                sb.Append(Environment.NewLine);
                i++;
            }

            sb.Append(Environment.NewLine);

            // An extra blank line comes before Misc, on top of the one that ends the Play section.
            sb.Append(Environment.NewLine);
            sb.Append("[Misc]");
            sb.Append(Environment.NewLine);
            sb.Append("SearchEngine=");
            sb.Append(Options.Options.SearchEngine);
            sb.Append(Environment.NewLine);
            sb.Append("RemoteHostname=");
            sb.Append(Utils.Sysinfo.ExternalHost);
            sb.Append(Environment.NewLine);
            sb.Append("RemoteIpAddress=");
            sb.Append(Utils.Sysinfo.ExternalIp);
            sb.Append(Environment.NewLine);
            // AppName is written with an empty value.
            sb.Append("AppName=");
            sb.Append(Environment.NewLine);
            // A page-backed key takes the open page's current value when the page exists,
            // otherwise the value already in effect. A save therefore never replaces those keys
            // with values from a page that was never created.
            sb.Append("UseIgnore=");
            sb.Append(ignore != null ? ignore.UseIgnore : Options.Options.UseIgnore);
            sb.Append(Environment.NewLine);
            sb.Append("UseNotify=");
            sb.Append(notify != null ? notify.UseNotify : Utils.Notify.Enable);
            sb.Append(Environment.NewLine);
            sb.Append("NotifyShowAddress=");
            sb.Append(notify != null ? notify.ShowAddress : Utils.Notify.ShowAddress);
            sb.Append(Environment.NewLine);
            sb.Append("NotifyShowTime=");
            sb.Append(notify != null ? notify.ShowTime : Utils.Notify.ShowTime);
            sb.Append(Environment.NewLine);
            // Dock sides of the switchbar, menubar and toolbar, each for normal and fullscreen
            // layout.
            sb.Append("Dockbar=");
            sb.Append(GUI.Controls.Switchbar.SwitchbarDockside);
            sb.Append(Environment.NewLine);
            sb.Append("FullscreenSwitchbar=");
            sb.Append(GUI.Controls.Switchbar.FullscreenSwitchbarDockside);
            sb.Append(Environment.NewLine);
            sb.Append("DockMenu=");
            sb.Append(Menubar.MenubarDockside);
            sb.Append(Environment.NewLine);
            sb.Append("FullscreenMenubar=");
            sb.Append(Menubar.FullscreenMenubarDockside);
            sb.Append(Environment.NewLine);
            sb.Append("DockTool=");
            sb.Append(Toolbar.ToolbarDockside);
            sb.Append(Environment.NewLine);
            sb.Append("FullscreenToolbar=");
            sb.Append(Toolbar.FullscreenToolbarDockside);
            sb.Append(Environment.NewLine);
            // The toolbar strings captured by LoadConfig, or the default from InitToolbar after
            // Reset all.
            sb.Append("TbItems=");
            sb.Append(toolBarItems);
            sb.Append(Environment.NewLine);
            sb.Append("TbItemsRight=");
            sb.Append(toolBarItemsRight);
            sb.Append(Environment.NewLine);
            sb.Append("Version=");
            sb.Append(1698614330);
            sb.Append(Environment.NewLine);
            sb.Append("SkipThisVersion=");
            sb.Append(Options.Options.SkipThisVersion);
            sb.Append(Environment.NewLine);
            sb.Append("ChannelListSort=");
            sb.Append(Options.Options.ChannelListSort);
            sb.Append(Environment.NewLine);
            sb.Append("ChannelListColumns=");
            sb.Append(Options.Options.ChannelListColumns);
            sb.Append(Environment.NewLine);
            sb.Append("LogListSort=");
            sb.Append(Options.Options.LogListSort);
            sb.Append(Environment.NewLine);
            sb.Append("LogListColumns=");
            sb.Append(Options.Options.LogListColumns);
            sb.Append(Environment.NewLine);
            sb.Append("SearchListSort=");
            sb.Append(Options.Options.SearchListSort);
            sb.Append(Environment.NewLine);
            sb.Append("SearchListColumns=");
            sb.Append(Options.Options.SearchListColumns);
            sb.Append(Environment.NewLine);
            sb.Append("ChannelEditListSort=");
            sb.Append(Options.Options.ChannelEditListSort);
            sb.Append(Environment.NewLine);
            sb.Append("ChannelEditListColumns=");
            sb.Append(Options.Options.ChannelEditListColumns);
            sb.Append(Environment.NewLine);
            sb.Append("OpenRawlog=");
            sb.Append(Options.Options.AutoRawlog);
            sb.Append(Environment.NewLine);
            sb.Append("RawlogBuffer=");
            sb.Append(IrcCore.RawlogMaxBuffer);
            sb.Append(Environment.NewLine);
            sb.Append("RawlogTimestamp=");
            sb.Append(RawLog.RawlogTimestamp);
            sb.Append(Environment.NewLine);
            sb.Append("LastScript=");
            sb.Append(Files.ReplacePath(Options.Options.LastScript));
            sb.Append(Environment.NewLine);
            sb.Append("LastAlias=");
            sb.Append(Files.ReplacePath(Options.Options.LastAlias));
            sb.Append(Environment.NewLine);
            sb.Append("LastScriptScrollPos=");
            // Script and alias editor scroll positions are produced by the scripting classes at
            // save time.
            sb.Append(Scripts.SaveScriptsScrollPos());
            sb.Append(Environment.NewLine);
            sb.Append("LastEditScrollPos=");
            sb.Append(Options.Options.SaveEditScrollPos());
            sb.Append(Environment.NewLine);
            sb.Append("LastAliasScrollPos=");
            sb.Append(Scripts.SaveAliasScrollPos());
            sb.Append(Environment.NewLine);
            sb.Append("LastMenu=");
            sb.Append(Options.Options.LastScriptMenu);
            sb.Append(Environment.NewLine);
            sb.Append("LastScriptSplit=");
            sb.Append(Options.Options.LastScriptSplit);
            sb.Append(Environment.NewLine);
            sb.Append("UseSyntaxHighlight=");
            sb.Append(Options.Options.SyntaxHighlight);
            sb.Append(Environment.NewLine);
            sb.Append("WordWrap=");
            sb.Append(Options.Options.WordWrap);
            sb.Append(Environment.NewLine);
            sb.Append("SmoothScroll=");
            sb.Append(Options.Options.SmoothScroll);
            sb.Append(Environment.NewLine);
            sb.Append("ShowEditFormTop=");
            sb.Append(Options.Options.ShowEditFormTop);
            sb.Append(Environment.NewLine);
            sb.Append("LastThemeSplit=");
            sb.Append(Options.Options.LastThemeSplit);
            sb.Append(Environment.NewLine);
            sb.Append("LastOptionsSplit=");
            sb.Append(Options.Options.LastOptionsSplit);
            sb.Append(Environment.NewLine);
            sb.Append("LastServerSplit=");
            sb.Append(Options.Options.LastServerSplit);
            sb.Append(Environment.NewLine);
            sb.Append("LastRawlogSplit=");
            sb.Append(Options.Options.LastRawlogSplit);
            sb.Append(Environment.NewLine);
            sb.Append("LastNetworkSplit=");
            sb.Append(Options.Options.LastNetworkSplit);
            sb.Append(Environment.NewLine);
            sb.Append("LastNetwork=");
            sb.Append(Options.Options.LastNetwork);
            sb.Append(Environment.NewLine);
            sb.Append("LockBars=");
            // Lock state comes from the General page when it was opened.
            sb.Append((general != null ? general.LockBars : Options.General.LockToolbars));
            sb.Append(Environment.NewLine);
            sb.Append("OptionsDesktop=");
            sb.Append(Options.Options.OptionsDesktop);
            sb.Append(Environment.NewLine);
            sb.Append("InitScriptsWarning=");
            sb.Append(Options.Options.InitScriptsWarning);
            sb.Append(Environment.NewLine);
            sb.Append("SaveScriptsWarning=");
            sb.Append(Options.Options.SaveScriptsWarning);
            sb.Append(Environment.NewLine);
            sb.Append("ShowLinenumbers=");
            sb.Append(Options.Options.LineNumbers);
            sb.Append(Environment.NewLine);
            sb.Append("ShowIndentLines=");
            sb.Append(Options.Options.ShowIndentLines);
            sb.Append(Environment.NewLine);
            sb.Append("IdentifierWarning=");
            sb.Append(Options.Options.IdentifierWarning);
            sb.Append(Environment.NewLine);
            sb.Append("ScriptsAlwaysOnTop=");
            sb.Append(Options.Options.ScriptsAlwaysOnTop);
            sb.Append(Environment.NewLine);
            sb.Append("ShowOnDesktop=");
            sb.Append(Options.Options.BuildSaveShowDesktop());
            sb.Append(Environment.NewLine);
            sb.Append("ScriptsCtcp=");
            sb.Append(Scripting.Ctcp);
            sb.Append(Environment.NewLine);
            sb.Append("ScriptsEvents=");
            sb.Append(Scripting.Events);
            sb.Append(Environment.NewLine);
            sb.Append("ScriptsRaw=");
            sb.Append(Scripting.Raw);
            sb.Append(Environment.NewLine);
            sb.Append("BackupScripts=");
            sb.Append(Options.Options.BackupScriptsOnSave);
            sb.Append(Environment.NewLine);
            sb.Append("BracketCheckScripts=");
            sb.Append(Options.Options.BracketCheckOnExit);
            sb.Append(Environment.NewLine);
            sb.Append("FindSelection=");
            sb.Append(Options.Options.FindSelection);
            sb.Append(Environment.NewLine);
            sb.Append("CycleSearchResults=");
            sb.Append(Options.Options.CycleSearchResults);
            sb.Append(Environment.NewLine);
            sb.Append("ExternalEditor=");
            sb.Append(Options.Options.ExternalEditor);
            sb.Append(Environment.NewLine);
            sb.Append("ShowScriptList=");
            sb.Append(Options.Options.ShowScriptList);
            sb.Append(Environment.NewLine);
            sb.Append("MonitorScripts=");
            sb.Append(Options.Options.MonitorScripts);
            sb.Append(Environment.NewLine);
            sb.Append("ExcludeFlash=");
            // Each flash and tray-animation list is joined with ¦ over all of its elements.
            sb.Append(string.Join("¦", Options.Options.FlashingExcludeList.ToArray(), 0, Options.Options.FlashingExcludeList.Count));
            sb.Append(Environment.NewLine);
            sb.Append("IncludeFlash=");
            sb.Append(string.Join("¦", Options.Options.FlashingIncludeList.ToArray(), 0, Options.Options.FlashingIncludeList.Count));
            sb.Append(Environment.NewLine);
            sb.Append("ExcludeAnimateTray=");
            sb.Append(string.Join("¦", Options.Options.AnimateTrayExcludeList.ToArray(), 0, Options.Options.AnimateTrayExcludeList.Count));
            sb.Append(Environment.NewLine);
            sb.Append("IncludeAnimateTray=");
            sb.Append(string.Join("¦", Options.Options.AnimateTrayIncludeList.ToArray(), 0, Options.Options.AnimateTrayIncludeList.Count));
            sb.Append(Environment.NewLine);
            sb.Append("SpellCheck=");
            sb.Append(Options.Options.UseSpellCheck);
            sb.Append(Environment.NewLine);
            sb.Append("SpellCheckLang=");
            sb.Append(Options.Options.SpellCheckLang);
            sb.Append(Environment.NewLine);
            sb.Append("SpellCheckIgnoreNicks=");
            sb.Append(Options.Options.SpellCheckIgnoreNicks);
            sb.Append(Environment.NewLine);
            sb.Append("TitlebarText=");
            // The main window title comes from the Windows page when it was opened.
            sb.Append(windows != null ? windows.MainWindowTitle : WindowOptions.TitlebarText);
            sb.Append(Environment.NewLine);
            sb.Append("DefaultLevel=");
            sb.Append(UserAccessLevels.DefaultLevel);
            sb.Append(Environment.NewLine);
            sb.Append("OpenServerList=");
            sb.Append(Options.Options.OpenServerList);
            sb.Append(Environment.NewLine);
            sb.Append("ServerListFavorites=");
            sb.Append(Options.Options.ShowFavorites);
            sb.Append(Environment.NewLine);
            sb.Append("VarFile=");
            sb.Append(Files.ReplacePath(Scripting.VarFile));
            sb.Append(Environment.NewLine);
            sb.Append("UsersFile=");
            sb.Append(Files.ReplacePath(Scripting.UsersFile));
            sb.Append(Environment.NewLine);
            sb.Append("NicklistFile=");
            sb.Append(Files.ReplacePath(Scripting.NicklistFile));
            sb.Append(Environment.NewLine);
            sb.Append("UseXButtons=");
            sb.Append(Options.Options.UseXButtons);
            sb.Append(Environment.NewLine);
            sb.Append("SwapXButtons=");
            sb.Append(Options.Options.SwapXButtons);
            sb.Append(Environment.NewLine);
            sb.Append("EditFormShowCloseIcons=");
            sb.Append(Options.Options.ShowCloseIcons);
            sb.Append(Environment.NewLine);
            sb.Append("Theme=");
            sb.Append(Files.ReplacePath(Options.Options.Theme));
            sb.Append(Environment.NewLine);
            sb.Append("Scheme=");
            sb.Append(Options.Options.ThemeScheme);
            sb.Append(Environment.NewLine);
            sb.Append("UsePcre=");
            sb.Append(MetaRegexExt.UsePcre);
            sb.Append(Environment.NewLine);
            sb.Append("LastSearchText=");
            sb.Append(string.Join("¦", SearchForm.SearchTextHistory.ToArray()));
            sb.Append(Environment.NewLine);
            sb.Append("LastSearchWindow=");
            sb.Append(string.Join("¦", SearchForm.SearchWindowHistory.ToArray()));
            sb.Append(Environment.NewLine);
            sb.Append("UseAutoOpUsers=");
            sb.Append(AutoUserControl.UseAutoOpUsers);
            sb.Append(Environment.NewLine);
            sb.Append("UseAutoVoiceUsers=");
            sb.Append(AutoUserControl.UseAutoVoiceUsers);
            sb.Append(Environment.NewLine);
            sb.Append("UseAutoProtectUsers=");
            sb.Append(AutoUserControl.UseAutoProtectUsers);
            sb.Append(Environment.NewLine);
            sb.Append("RefreshMinTime=");
            sb.Append(IRC.Client.Messages.RefreshTime);
            sb.Append(Environment.NewLine);
            sb.Append("UseOldRtb=");
            sb.Append(Options.Options.UseOldRtb);
            sb.Append(Environment.NewLine);
            sb.Append("UseOldSoundApi=");
            // Stored inverted: the key records the old sound API as in use when UseWmp is off.
            sb.Append(!IRC.Scripting.Classes.Sounds.UseWmp);
            sb.Append(Environment.NewLine);
            sb.Append("FavoritesPopup=");
            sb.Append(FavoriteList.PopupFavorites);
            sb.Append(Environment.NewLine);
            sb.Append("FavoritesAutojoin=");
            sb.Append(FavoriteList.AutoJoinFavorites);
            sb.Append(Environment.NewLine);
            sb.Append("LastUpdateCheck=");
            // Written on every save as the current UTC time in Unix seconds.
            sb.Append((long)Date.DateToUnixTime(DateTime.UtcNow));
            sb.Append(Environment.NewLine);
            sb.Append("LastScriptSearch=");
            sb.Append(string.Join("¦", EditFormSearchBox.SearchHistory.ToArray()));
            sb.Append(Environment.NewLine);
            sb.Append("LastScriptSearchReplace=");
            sb.Append(string.Join("¦", EditFormSearchBox.ReplaceHistory.ToArray()));
            sb.Append(Environment.NewLine);
            sb.Append("UseSts=");
            // STS use comes from the server page when it was opened.
            sb.Append((oserver != null ? oserver.UseSts : Sts.UseSts));
            sb.Append(Environment.NewLine);
            sb.Append("LastControlTab=");
            sb.Append(Abook.LastControlTab);
            sb.Append(Environment.NewLine);
            // End

            return sb.ToString();
        }

        /// <summary>
        /// Saves from the button or from Ctrl+S. The status label is cleared and its timer stopped
        /// first, so an earlier message cannot disappear early. Afterwards the label shows success
        /// or an error, and the restarted timer clears it three seconds later. The read-error flag
        /// goes to SaveConfig with the text and also picks the message.
        /// </summary>
        private void SaveClick(object sender, EventArgs e)
        {
            timer.Stop();
            label1.Text = string.Empty;
            bool readError;
            string newConfig = BuildConfig(out readError);
            SaveConfig(newConfig, readError);
            if (readError)
            {
                label1.Text = "Error saving options";
                RtlAwareBox.Show("There was an error saving the options", ZensaLix.Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
                label1.Text = ZensaLix.Language.OptionsWasSaved;
            timer.Start();
        }

        /// <summary>
        /// Close runs OnClosing, which may ask about saving; the main form's reference is then
        /// cleared.
        /// </summary>
        private void CloseClick(object sender, EventArgs e)
        {
            Close();
            Options.Options.MainForm.OptionsForm = null;
        }

        /// <summary>
        /// After confirmation, every category in the full list is loaded so each page field is set,
        /// then every page is reset and the toolbar layout returns to its default. textEvents is
        /// checked for null because the loop creates only pages whose nodes exist in the full list.
        /// </summary>
        private void ResetAllClick(object sender, EventArgs e)
        {
            if (RtlAwareBox.Show(this, ZensaLix.Language.AreYouSureYouWantToResetAllOptions, ZensaLix.Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, true) != DialogResult.OK)
                return;

            for (int i = 0; i < treeView1.Nodes.Count; i++)
                LoadPanel(treeView1.Nodes[i]);

            away.Reset();
            backgrounds.Reset();
            ocolors.Reset();
            dcc.Reset();
            events.Reset();
            general.Reset();
            highlights.Reset();
            links.Reset();
            logging.Reset();
            InitToolbar();
            mediaplayer.Reset();
            messages.Reset();
            optionsIcons.Reset();
            proxy.Reset();
            quickConnect.Reset();
            oserver.Reset();
            treebar.Reset();
            sounds.Reset();
            statusbar.Reset();
            sysinfo.Reset();
            trayIcon.Reset();
            nicklist.Reset();
            windows.Reset();
            ignore.Reset();
            nickcolors.Reset();
            tips.Reset();
            switchbar.Reset();
            emoticons.Reset();
            monitorPanels.Reset();
            notify.Reset();
            mouse.Reset();
            fonts.Reset();
            editBox.Reset();
            shortcuts.Reset();
            inlineImages.Reset();
            tabColors.Reset();
            if (textEvents != null) textEvents.Reset();
        }

        /// <summary>
        /// Resets the page selected in the full list after confirmation, creating it first if
        /// needed.
        /// </summary>
        private void ResetClick(object sender, EventArgs e)
        {
            if (treeView1.SelectedNode == null)
                return;

            if (RtlAwareBox.Show(this, string.Format(ZensaLix.Language.AreYouSureResetAllOptions0, treeView1.SelectedNode.Text), ZensaLix.Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, true) != DialogResult.OK)
                return;

            LoadPanel(treeView1.SelectedNode);
            OptionsControl selectedPanel = treeView1.SelectedNode.Tag as OptionsControl;
            if (selectedPanel != null)
                selectedPanel.Reset();
        }

        /// <summary>
        /// Opens help for the selected page. The page's Url comes from the visible tree's
        /// selection, and "Options_Dialog" is used when there is none. With Shift held, the help
        /// page is opened as a web link; otherwise the help alias runs with underscores turned into
        /// spaces. For example "Options_Dialog" becomes "/!.help Options Dialog".
        /// </summary>
        private void HelpButton1Click(object sender, EventArgs e)
        {
            LoadPanel(treeView1.SelectedNode);

            string text = string.Empty;
            if (treeView2.Visible)
            {
                if (treeView2.SelectedNode != null && treeView2.SelectedNode.Tag != null)
                    text = ((OptionsControl)treeView2.SelectedNode.Tag).Url;
            }
            else if (treeView1.SelectedNode != null)
                text = ((OptionsControl)treeView1.SelectedNode.Tag).Url;

            if (String.IsNullOrEmpty(text))
                text = "Options_Dialog";


            if (ModifierKeys == Keys.Shift)
            {
                Files.OpenLink("https://help.example/wiki/" + text);
                return;
            }

            Scripting.ExecuteAlias("/!.help " + text.Replace("_", " "), WindowControl.SelectedWindow, null, 0, false, false, false);
        }
        
        /// <summary>
        /// Disposes the component container when there is one, then the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a header at the top, a padded centre holding the split container, and
        /// a button row at the bottom. The left side has the search box docked above two
        /// overlapping trees, the second hidden. The right side hosts the pages and scrolls. Panel1
        /// is fixed, so resizing widens only the page area. The table puts Save, Reset all, Reset,
        /// Close, help and the status label in columns 0 to 5.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OptionsForm));
            textBox1 = new ZensaLix.GUI.Controls.TextBoxFix();
            splitContainer1 = new ZensaLix.GUI.Controls.CustomSplitContainer();
            panel2 = new System.Windows.Forms.Panel();
            panel6 = new System.Windows.Forms.TableLayoutPanel();
            button2 = new ZensaLix.GUI.Controls.CustomButton();
            button4 = new ZensaLix.GUI.Controls.CustomButton();
            button1 = new ZensaLix.GUI.Controls.CustomButton();
            button3 = new ZensaLix.GUI.Controls.CustomButton();
            label1 = new System.Windows.Forms.Label();
            panel = new System.Windows.Forms.Panel();
            treeView1 = new ZensaLix.GUI.Controls.CustomTreeview2();
            treeView2 = new ZensaLix.GUI.Controls.CustomTreeview2();
            helpButton1 = new ZensaLix.GUI.Controls.HelpButton();
            topPanel = new ZensaLix.GUI.Controls.TopPanel();
            splitContainer1.Panel1.SuspendLayout();
            ((ISupportInitialize)(splitContainer1)).BeginInit();
            splitContainer1.SuspendLayout();
            panel2.SuspendLayout();
            panel6.SuspendLayout();
            panel.SuspendLayout();
            SuspendLayout();
            // 
            // textBox1
            // 
            textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            textBox1.Location = new System.Drawing.Point(0, 0);
            textBox1.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            textBox1.Name = "textBox1";
            textBox1.Size = new System.Drawing.Size(116, 20);
            textBox1.TabIndex = 0;
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            splitContainer1.Location = new System.Drawing.Point(15, 15);
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(treeView1);
            splitContainer1.Panel1.Controls.Add(treeView2);
            splitContainer1.Panel1.Controls.Add(panel2);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.AutoScroll = true;
            splitContainer1.Size = new System.Drawing.Size(560, 642);
            splitContainer1.SplitterDistance = 116;
            splitContainer1.SplitterWidth = 15;
            splitContainer1.TabIndex = 0;
            splitContainer1.TabStop = false;
            // 
            // treeView1
            // 
            treeView1.DrawBorder = true;
            treeView1.AccessibleName = "TreeView";
            treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            treeView1.Location = new System.Drawing.Point(0, 35);
            treeView1.Name = "treeView1";
            treeView1.Size = new System.Drawing.Size(116, 607);
            treeView1.TabIndex = 99;
            // 
            // treeView2
            // 
            treeView2.DrawBorder = true;
            treeView2.AccessibleName = "TreeView";
            treeView2.Dock = System.Windows.Forms.DockStyle.Fill;
            treeView2.Location = new System.Drawing.Point(0, 35);
            treeView2.Name = "treeView2";
            treeView2.Size = new System.Drawing.Size(116, 607);
            treeView2.TabIndex = 99;
            treeView2.Visible = false;
            // 
            // panel2
            // 
            panel2.Controls.Add(textBox1);
            panel2.Dock = System.Windows.Forms.DockStyle.Top;
            panel2.Location = new System.Drawing.Point(0, 0);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(116, 35);
            panel2.TabIndex = 9;
            // 
            // panel6
            // 
            panel6.AutoSize = true;
            panel6.ColumnCount = 6;
            panel6.ColumnStyles.Add(new ColumnStyle());
            panel6.ColumnStyles.Add(new ColumnStyle());
            panel6.ColumnStyles.Add(new ColumnStyle());
            panel6.ColumnStyles.Add(new ColumnStyle());
            panel6.ColumnStyles.Add(new ColumnStyle());
            panel6.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panel6.Controls.Add(helpButton1, 4, 0);
            panel6.Controls.Add(button2, 2, 0);
            panel6.Controls.Add(button4, 0, 0);
            panel6.Controls.Add(button1, 1, 0);
            panel6.Controls.Add(button3, 3, 0);
            panel6.Controls.Add(label1, 5, 0);
            panel6.RowCount = 1;
            panel6.RowStyles.Add(new RowStyle());
            panel6.Dock = DockStyle.Bottom;
            panel6.Location = new Point(0, 702);
            panel6.Name = "panel6";
            panel6.Size = new Size(590, 38);
            panel6.TabIndex = 2;
            // 
            // helpButton1
            // 
			helpButton1.Anchor = AnchorStyles.Left;
			helpButton1.AccessibleName = "Help";
			helpButton1.Cursor = Cursors.Hand;
            helpButton1.FlatStyle = FlatStyle.Flat;
            helpButton1.Location = new Point(319, 7);
            helpButton1.Margin = new Padding(0);
            helpButton1.Name = "helpButton1";
            helpButton1.Padding = new Padding(0, 0, 0, 2);
            helpButton1.Size = new Size(25, 25);
            helpButton1.TabIndex = 4;
            helpButton1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            button2.AutoSize = true;
            button2.Location = new Point(163, 7);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 3;
            button2.Click += ResetClick;
            // 
            // button4
            // 
            button4.AutoSize = true;
            button4.Location = new Point(3, 7);
            button4.Name = "button4";
            button4.Size = new Size(75, 23);
            button4.TabIndex = 0;
            button4.Click += SaveClick;
            // 
            // button1
            // 
            button1.AutoSize = true;
            button1.Location = new Point(84, 7);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 1;
            button1.Click += ResetAllClick;
            // 
            // button3
            // 
            button3.AutoSize = true;
            button3.Location = new Point(241, 7);
            button3.Name = "button3";
            button3.Size = new Size(75, 23);
            button3.TabIndex = 2;
            button3.Click += CloseClick;
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(347, 12);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(0, 13);
            label1.TabIndex = 5;
            // 
            // panel
            // 
            panel.Controls.Add(splitContainer1);
            panel.Dock = System.Windows.Forms.DockStyle.Fill;
            panel.Location = new System.Drawing.Point(0, 30);
            panel.Name = "panel";
            panel.Padding = new System.Windows.Forms.Padding(15);
            panel.Size = new System.Drawing.Size(590, 672);
            panel.TabIndex = 1;
            // 
            // topPanel
            // 
            topPanel.Dock = DockStyle.Top;
            topPanel.Location = new Point(0, 0);
            topPanel.Name = "topPanel";
            topPanel.Size = new Size(590, 30);
            topPanel.TabIndex = 0;
            // 
            // OptionsForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            ClientSize = new Size(900, 550);
            Controls.Add(panel);
            Controls.Add(topPanel);
            Controls.Add(panel6);
            Name = "OptionsForm";
            StartPosition = FormStartPosition.Manual;
            splitContainer1.Panel1.ResumeLayout(false);
            ((ISupportInitialize)(splitContainer1)).EndInit();
            splitContainer1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            panel6.ResumeLayout(false);
            panel6.PerformLayout();
            panel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
