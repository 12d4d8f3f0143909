/*
 * Builds one editor window that serves several kinds of scripting content, such as slap,
 * now-playing and quit message lists, variables, users, nicklist buttons, aliases, scripts, menus
 * and plugin scripts, all chosen by the EditType passed in. The constructor maps that type to a
 * single backing file or to a script folder and a window title. It then creates the designer
 * controls, restores saved window settings and mirrors global Options values into the menu check
 * items. Finally it hides, disables or relabels menus and buttons so that each type shows only the
 * actions that fit it. The order matters: InitializeComponent must run before any control is
 * touched, and LoadItems runs only after the tree, menus and search box are configured.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Properties;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    internal sealed partial class EditForm : SavedWindow
    {
        /// <summary>
        /// Path of the single file being edited. It is set only for types backed by one file (Slap,
        /// NowPlaying, Quit, Vars, Users, NicklistButtons) and stays null for Command, Script, Menu
        /// and Plugins.
        /// </summary>
        private readonly string file;
        /// <summary>
        /// Localised name of the content being edited. It feeds the top panel caption through
        /// Language.Edit0 and stays empty if the EditType matches no case in the constructor.
        /// </summary>
        private readonly string title = string.Empty;
        /// <summary>
        /// Fixed for the window's lifetime. Almost every visibility and enablement decision in the
        /// constructor branches on it.
        /// </summary>
        private readonly Utils.Enums.EditType editType;
        private readonly PluginScriptEngine engine;
        private readonly CsList initFiles = new CsList();
        private readonly CsList history = new CsList();
        private readonly CsList unloadedScripts = new CsList();
        private readonly bool newEditor;
        /// <summary>
        /// Folder for scripts, defaulting to ConfDir\Scripts. The constructor replaces it with
        /// ConfDir\PluginScripts for the Plugins type, which a readonly field still allows.
        /// </summary>
        private readonly string scriptDir = Files.Combine(Program.ConfDir, "Scripts");
        /// <summary>
        /// One-shot timer. Its Tick handler clears timerString and stops itself, so each Start
        /// yields exactly one tick about three seconds later.
        /// </summary>
        private readonly Timer timer = new Timer();
        /// <summary>
        /// Shared tooltip used by the bracket-check button. It is shown on hover and cleared on
        /// mouse leave.
        /// </summary>
        private readonly ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Transient text that is reset to empty when the three-second timer fires, after which the
        /// title is rebuilt through UpdateTitle.
        /// </summary>
        private string timerString = string.Empty;
        private MetaCustomRichTextBox selectedItem;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomButton button1;
        private CustomButton button2;
        private TopPanel topPanel;
        private CustomMenuStrip menuStrip1;
        private CustomMenuItem fileMenuItem;
        private CustomMenuItem loadMenuItem;
        private CustomMenuItem reloadMenuItem;
        private CustomMenuItem saveMenuItem;
        private CustomMenuItem saveAllMenuItem;
        private CustomMenuItem recentMenuItem;
        private CustomMenuItem exitMenuItem;
        private CustomMenuItem restoreMenuItem;
        private CustomMenuItem newMenuItem;
        private CustomMenuItem saveAsMenuItem;
        private CustomMenuItem renameMenuItem;
        private CustomMenuItem ignoreMenuItem;
        private CustomMenuItem deleteTextMenuItem;
        private CustomMenuItem changeFontMenuItem;
        private CustomMenuItem helpMenuItem;
        private CustomMenuItem optionsMenuItem;
        private CustomMenuItem aliasMenuItem;
        private CustomMenuItem todoMenuItem;
        private CustomMenuItem editorsMenuItem;
        private CustomMenuItem popupMenuItem;
        private CustomMenuItem miscMenuItem;
        private CustomMenuItem scriptingWikiMenuItem;
        private CustomMenuItem mediaPlayerTagsMenuItem;
        private CustomMenuItem systemVariablesMenuItem;
        private CustomMenuItem checkBrackets;
        private CustomMenuItem initScriptsWarning;
        private CustomMenuItem saveScriptsWarning;
        private CustomMenuItem monitorFileChanges;
        private CustomMenuItem identifierWarning;
        private CustomMenuItem backupFilesOnSave;
        private CustomMenuItem bracketCheckOnExit;
        private CustomMenuItem findSelection;
        private CustomMenuItem cycleSearch;
        private CustomMenuItem showLineNumbers;
        private CustomMenuItem showIndentLines;
        private CustomMenuItem alwaysOnTop;
        private CustomMenuItem showOnDesktop;
        private CustomMenuItem externalEditor;
        private CustomMenuItem showScriptlist;
        private CustomMenuItem wordwrap;
        private CustomMenuItem smoothscroll;
        private CustomMenuItem showCloseIcons;
        private CustomMenuItem showCloseIconsOff;
        private CustomMenuItem showCloseIconsHover;
        private CustomMenuItem showCloseIconsAlways;
        private CustomMenuItem showCloseIconsActive;
        private CustomMenuItem syntaxHighlight;
        private CustomMenuItem showTopPanel;
        private CustomMenuItem unloadMenuItem;
        private CustomMenuItem unloadAllMenuItem;
        private CustomMenuItem unloadAllActiveMenuItem;
        private EditFormSearchBox searchBox;
        private CustomMenuItem viewMenuItem;
        private CustomMenuItem editMenuItem;
        private CustomMenuItem undoMenuItem;
        private CustomMenuItem redoMenuItem;
        private CustomMenuItem cutMenuItem;
        private CustomMenuItem copyMenuItem;
        private CustomMenuItem pasteMenuItem;
        private CustomMenuItem deleteMenuItem;
        private CustomMenuItem selectallMenuItem;
        private CustomMenuItem gotoMenuItem;
        private CustomMenuItem gotoCharMenuItem;
        private CustomMenuItem findMenuItem;
        private CustomMenuItem findAllMenuItem;
        private CustomMenuItem findnextMenuItem;
        private CustomMenuItem findprevMenuItem;
        private CustomMenuItem listenMenuItem;
        private CustomMenuItem ctcpMenuItem;
        private CustomMenuItem eventsMenuItem;
        private CustomMenuItem rawMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripSeparator toolStripSeparator11;
        private CustomButton button3;
        private CustomTreeview2 treeView1;
        private CustomSplitter splitContainer1;
        private Label label1;
        private Label label2;
        private IContainer components;

        /// <summary>
        /// newEditor is stored and later used to disable the word-wrap and smooth-scroll menu
        /// items. The engine is kept for later use by the form.
        /// </summary>
        internal EditForm(Utils.Enums.EditType editType, PluginScriptEngine engine, bool newEditor)
        {
            this.newEditor = newEditor;
            this.engine = engine;
            // Picks the backing file and title per type. Command, Script and Menu set only a title
            // because they work from a list of scripts rather than one file. An EditType outside
            // these cases leaves both file and title at their defaults.
            switch (editType)
            {
                case Utils.Enums.EditType.Slap:
                    // Slap
                    file = Scripting.SlapsFile;
                    title = Language.CustomSlaps;
                    break;
                case Utils.Enums.EditType.NowPlaying:
                    // Now Playing
                    file = Scripting.NowPlayingFile;
                    title = Language.CustomNowPlaying;
                    break;
                case Utils.Enums.EditType.Quit:
                    // Quit
                    file = Scripting.QuitFile;
                    title = Language.CustomQuitMessages;
                    break;
                case Utils.Enums.EditType.Command:
                    title = Language.CustomAliases;
                    break;
                case Utils.Enums.EditType.Script:
                    title = Language.Scripts;
                    break;
                case Utils.Enums.EditType.Menu:
                    title = Language.Menus;
                    break;
                case Utils.Enums.EditType.Vars:
                    // Runs before VarFile is assigned and long before LoadItems reads the items,
                    // so the variables are written out first and the editor opens the current file
                    // contents.
                    UserVariables.SaveVars(false, true);
                    file = Scripting.VarFile;
                    title = Language.Variables;
                    break;
                case Utils.Enums.EditType.Users:
                    file = Scripting.UsersFile;
                    title = Language.Users;
                    break;
                case Utils.Enums.EditType.NicklistButtons:
                    file = Scripting.NicklistFile;
                    title = Language.NicklistButtons;
                    break;
                case Utils.Enums.EditType.Plugins:
                    title = "Plugin Scripts";
                    // Plugins has no single file; it only moves scriptDir to the PluginScripts
                    // folder.
                    scriptDir = Path.Combine(Program.ConfDir, "PluginScripts");
                    break;
            }

            SavedWindowType = WindowTypeEnum.EditForm;
            this.editType = editType;
        
            // Every designer control referenced below is created here, so no control may be
            // touched before this call.
            InitializeComponent();

            searchBox.EditForm = this;
            menuStrip1.Renderer = Options.Options.GlobalRenderer;
            // When the menu strip takes focus, focus is handed straight back to the current text
            // box, if one exists, so typing keeps going to the editor.
            menuStrip1.GotFocus += (a, b) => CustomRichTextBox?.Focus();

            // 3000 ms means a message placed in timerString stays in the title for about three
            // seconds.
            timer.Interval = 3000;
            timer.Tick += (a, b) =>
            {
                timerString = string.Empty;
                timer.Stop();
                UpdateTitle();
            };

            // Only the code-like types (Script, Command, Menu, NicklistButtons) get the extra "{}"
            // button. Right alignment places it at the far end of the menu strip.
            if (this.editType == Utils.Enums.EditType.Script ||
                this.editType == Utils.Enums.EditType.Command ||
                this.editType == Utils.Enums.EditType.Menu ||
                this.editType == Utils.Enums.EditType.NicklistButtons)
            {
                var checkButton = new ToolStripBracketButton
                {
                    Text = "{}",
                    Alignment = ToolStripItemAlignment.Right,
                    AutoToolTip = false
                };
            
                checkButton.Click += CheckBracketsClick;
                checkButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
                // AutoToolTip is off, so the hint is shown by hand at the cursor position,
                // converted to form coordinates. For example, the text reads the CheckBrackets
                // label followed by the Ctrl+H key text in brackets.
                checkButton.MouseHover += (sender, args) =>
                {
                    toolTip.Show(Language.CheckBrackets + " (" + Resources.Ctrl_H + ")", this,
                        PointToClient(MousePosition));
                };
                // Leaving the button clears the form's tooltip text, but only while the tooltip is
                // active.
                checkButton.MouseLeave += (a, b) =>
                {
                    if (toolTip.Active)
                        toolTip.SetToolTip(this, string.Empty);
                };
                menuStrip1.Items.Add(checkButton);
            }

            Name = "\u0003editform|";

            // Restores the saved window state, passing the main form and the ScriptsDesktop flag.
            // This happens before Owner and ShowInTaskbar are decided below.
            LoadSettings(Options.Options.MainForm, Options.Options.ScriptsDesktop);

            // Only Script, Command and Plugins windows accept files dropped onto the form.
            if (this.editType == Utils.Enums.EditType.Script ||
                this.editType == Utils.Enums.EditType.Command ||
                this.editType == Utils.Enums.EditType.Plugins)
                AllowDrop = true;

            // When the editor is not meant to stand alone on the desktop, it becomes an owned
            // window of the main form. WinForms then keeps it above that form and minimises it
            // with it, so it is also hidden from the taskbar.
            if (!Options.Options.ScriptsDesktop)
            {
                Owner = Options.Options.MainForm;
                ShowInTaskbar = false;
            }

            // KeyPreview lets the form see key presses before the focused control does. Both
            // handlers run in the order they were attached: FormKeyDown first, then
            // GlobalKeyDown.Down.
            KeyPreview = true;
            Icon = Icons.MainIcon;
        
            this.KeyDown += FormKeyDown;
            this.KeyDown += GlobalKeyDown.Down;
            Shown += FormShown;
            // Close icons in the list follow the ShowCloseIcons option only for Script, Command
            // and Plugins; every other type gets mode 0.
            treeView1.ShowCloseIcon = (this.editType == Utils.Enums.EditType.Script ||
                                       this.editType == Utils.Enums.EditType.Command ||
                                       this.editType == Utils.Enums.EditType.Plugins)
                ? Options.Options.ShowCloseIcons
                : 0;
            treeView1.MultiSelect = (this.editType == Utils.Enums.EditType.Script ||
                                     this.editType == Utils.Enums.EditType.Command ||
                                     this.editType == Utils.Enums.EditType.Plugins);
            // The list is always shown flat. It is themed with the editor's background and text
            // colours rather than the general tree colours.
            treeView1.ShowMode = Utils.Enums.TreebarShowMode.Flat;
            // The list takes the script editor's text colours, ScriptsBackground and ScriptsText.
            treeView1.BackColor = ColorOptions.GetColor(ColorOptions.BuiltIn.ScriptsBackground);
            treeView1.ForeColor = ColorOptions.GetColor(ColorOptions.BuiltIn.ScriptsText);
            treeView1.AfterSelect += TreeView1OnAfterSelect;
            // The context menu starts with no items, and its Opening event is routed to
            // ContextMenuStripOnOpening.
            treeView1.ContextMenuStrip = new CustomContextMenu {};
            treeView1.ContextMenuStrip.Opening += ContextMenuStripOnOpening;
            // Each check item mirrors its current Options value when the window opens.
            initScriptsWarning.Checked = Options.Options.InitScriptsWarning;
            saveScriptsWarning.Checked = Options.Options.SaveScriptsWarning;
            monitorFileChanges.Checked = Options.Options.MonitorScripts;
            identifierWarning.Checked = Options.Options.IdentifierWarning;
            showLineNumbers.Checked = Options.Options.LineNumbers;
            showIndentLines.Checked = Options.Options.ShowIndentLines;
            // The indent-lines item is hidden even though its Enabled state is set further down
            // for Script.
            showIndentLines.Visible = false;
            alwaysOnTop.Checked = Options.Options.ScriptsAlwaysOnTop;
            showOnDesktop.Checked = Options.Options.ScriptsDesktop;
            backupFilesOnSave.Checked = Options.Options.BackupScriptsOnSave;
            bracketCheckOnExit.Checked = Options.Options.BracketCheckOnExit;
            findSelection.Checked = Options.Options.FindSelection;
            cycleSearch.Checked = Options.Options.CycleSearchResults;
            showScriptlist.Checked = Options.Options.ShowScriptList;
            syntaxHighlight.Checked = Options.Options.SyntaxHighlight;
            showTopPanel.Checked = Options.Options.ShowEditFormTop;

            // Recent files starts disabled here. ResetRecent is called later, but only for Script
            // and Command.
            recentMenuItem.Enabled = false;

            topPanel.Visible = Options.Options.ShowEditFormTop;
            // Focus arriving on the editor panel of the split container is handled by
            // Panel2OnGotFocus.
            splitContainer1.Panel2.GotFocus += Panel2OnGotFocus;
            // The splitter background follows the line-number option: the line-number background
            // when line numbers are on, otherwise a fixed light grey (233, 233, 233).
            splitContainer1.BackColor = Options.Options.LineNumbers
                ? ColorOptions.GetColor(ColorOptions.LineNumbers.Background)
                : Color.FromArgb(233, 233, 233);

            // Only the list-based types (Script, Menu, Command, Plugins) restore the saved
            // splitter position and honour ShowScriptList. All other types always collapse the
            // list panel, leaving just the editor.
            if (this.editType == Utils.Enums.EditType.Script || 
                this.editType == Utils.Enums.EditType.Menu ||
                this.editType == Utils.Enums.EditType.Command ||
                this.editType == Utils.Enums.EditType.Plugins)
            {
                // Any exception raised while applying the stored splitter distance is swallowed,
                // so a bad stored value never stops the window from opening.
                try
                {
                    splitContainer1.SplitterDistance = Options.Options.LastScriptSplit;
                    // ReSharper disable once EmptyGeneralCatchClause
                }
                catch
                {
                }

                splitContainer1.Panel1Collapsed = !Options.Options.ShowScriptList;
            }
            else
                splitContainer1.Panel1Collapsed = true;

            // Runs before LoadItems further down, so scheduled grouping writes are finished before
            // the script list is read.
            if (this.editType == Utils.Enums.EditType.Script)
                Grouping.RunScheduledWrites();

            // Script and Command lists allow keyboard handling, multi-selection, and dragging
            // nodes to reorder them or drop them in. MultiSelect is forced to true here whatever
            // the earlier assignment set.
            if (this.editType == Utils.Enums.EditType.Script || this.editType == Utils.Enums.EditType.Command)
            {
                treeView1.KeyDown += TreeView1OnKeyDown;
                treeView1.MultiSelect = true;
                treeView1.AllowDrop = true;
                treeView1.AllowMoveNodes = true;
                treeView1.DragDrop += TreeView1OnDragDrop;

                // A click on a node's close icon acts only on that node, wrapped in a one-element
                // array, not on the whole selection. A click that reports no node does nothing.
                treeView1.OnCloseIconClick += (sender, e) =>
                {
                    if (e.Node == null) return;
                    if (this.editType != Utils.Enums.EditType.Plugins)
                        Unload(new[] {e.Node});
                    else
                        DeleteMenuItemClick(this, EventArgs.Empty);
                };
                ResetRecent();
            }

            #region Langauge
            // These lines only set localised captions and the shortcut text shown beside each
            // item. ShortcutKeyDisplayString is display-only and does not bind any key.
            editMenuItem.Text = Language.Edit;
            viewMenuItem.Text = Language.View;
            undoMenuItem.Text = Language.Undo;
            undoMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_Z;
            redoMenuItem.Text = Language.Redo;
            redoMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_Y;
            cutMenuItem.Text = Language.Cut;
            cutMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_X;
            copyMenuItem.Text = Language.Copy;
            copyMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_C;
            pasteMenuItem.Text = Language.Paste;
            pasteMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_V;
            deleteTextMenuItem.Text = Language.Delete;
            deleteTextMenuItem.ShortcutKeyDisplayString = Resources.Del;
            deleteMenuItem.Text = Language.Delete;
            selectallMenuItem.Text = Language.SelectAll;
            selectallMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_A;
            gotoMenuItem.Text = Language.GoToLine;
            gotoMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_G;
            gotoCharMenuItem.Text = Language.GoToCharacter;
            gotoCharMenuItem.ShortcutKeyDisplayString = Resources.CtrlShiftG;
            findMenuItem.Text = Language.Find;
            findMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_F;
            findAllMenuItem.Text = Language.FindInFiles;
            findAllMenuItem.ShortcutKeyDisplayString = Resources.CtrlShiftF;
            findnextMenuItem.Text = Language.FindNext;
            findnextMenuItem.ShortcutKeyDisplayString = Resources.F3;
            findprevMenuItem.Text = Language.FindPrevious;
            findprevMenuItem.ShortcutKeyDisplayString = Resources.Shift_F3;

            fileMenuItem.Text = Language.File;
            reloadMenuItem.Text = Language.Reload;
            reloadMenuItem.ShortcutKeyDisplayString = Resources.F5;
            loadMenuItem.Text = Language.Load;
            loadMenuItem.ShortcutKeyDisplayString = Resources.CtrlL;
            unloadMenuItem.Text = Language.Unload;
            unloadMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_W;
            unloadAllMenuItem.Text = Language.UnloadAll;
            unloadAllMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_Shift_W;
            unloadAllActiveMenuItem.Text = Language.nloadAllButActive;
            unloadAllActiveMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_Alt_Shift_W;
            saveMenuItem.Text = Language.Save;
            saveMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_S;
            saveAsMenuItem.Text = Language.SaveAs;
            saveAsMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_Alt_S;
            renameMenuItem.Text = Language.Rename;
            ignoreMenuItem.Text = Language.Ignore;
            changeFontMenuItem.Text = Language.ChangeFont;
            exitMenuItem.Text = Language.Exit;
            restoreMenuItem.Text = Language.RestoreRecentClosedFile;
            restoreMenuItem.ShortcutKeyDisplayString = Resources.CtrlShiftT;
            exitMenuItem.ShortcutKeyDisplayString = Resources.Alt_Z;
            recentMenuItem.Text = Language.RecentFiles;

            helpMenuItem.Text = Language.Help;
            optionsMenuItem.Text = Language.Options;
            miscMenuItem.Text = Language.Misc;
            miscMenuItem.Visible = false;
            newMenuItem.Text = Language.New;
            newMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_N;
            scriptingWikiMenuItem.Text = Language.ScriptingWiki;
            mediaPlayerTagsMenuItem.Text = Language.MediaPlayerTags;
            systemVariablesMenuItem.Text = Language.SystemVariables;
            checkBrackets.Text = Language.CheckBrackets;
            checkBrackets.ShortcutKeyDisplayString = Resources.Ctrl_H;
            initScriptsWarning.Text = Language.InitializationsWarning;
            saveScriptsWarning.Text = Language.AsktoSaveFiles;
            monitorFileChanges.Text = Language.MonitorFileChanges;
            identifierWarning.Text = Language.IdentifierWarning;
            backupFilesOnSave.Text = Language.BackupFileonSave;
            bracketCheckOnExit.Text = Language.IndentFormatOnExit;
            findSelection.Text = Language.FindSelection;
            cycleSearch.Text = Language.CycleSearchResults;
            showLineNumbers.Text = Language.LineNumbers;
            showIndentLines.Text = "Use Indent Lines";
            // Indent lines can only be enabled in Script windows, although the item was hidden
            // above.
            showIndentLines.Enabled = this.editType == Utils.Enums.EditType.Script;
            alwaysOnTop.Text = Language.AlwaysOnTop;
            showOnDesktop.Text = Language.ShowOnDesktop;
            externalEditor.Text = Language.SetExternalEditor;
            showScriptlist.Text = Language.ShowScriptList;
            showScriptlist.ShortcutKeyDisplayString = Resources.Ctrl_Shift_R;
            listenMenuItem.Text = Language.Listen;
            ctcpMenuItem.Text = Language.Ctcps;
            eventsMenuItem.Text = Language.Events;
            rawMenuItem.Text = Language.Raw;
            saveAllMenuItem.Text = Language.SaveAll;
            saveAllMenuItem.ShortcutKeyDisplayString = Resources.Ctrl_Shift_S;
            syntaxHighlight.Text = Language.HighlightSyntax;
            // Syntax highlighting is offered only for the code-like types. The plain message
            // lists, variables, users and plugin scripts leave it disabled.
            syntaxHighlight.Enabled = (this.editType == Utils.Enums.EditType.Script ||
                                       this.editType == Utils.Enums.EditType.Command ||
                                       this.editType == Utils.Enums.EditType.Menu ||
                                       this.editType == Utils.Enums.EditType.NicklistButtons);
            smoothscroll.Text = Language.UseSmoothScrolling;
            smoothscroll.Checked = Options.Options.SmoothScroll;
            // Word wrap and smooth scrolling can be switched only in the older editor; when
            // newEditor is true both items are greyed out.
            smoothscroll.Enabled = !this.newEditor;
            showCloseIcons.Text = Language.CloseIcon;
            showCloseIconsOff.Text = Language.Off;
            showCloseIconsHover.Text = Language.OnHovering;
            showCloseIconsActive.Text = Language.Active;
            showCloseIconsAlways.Text = Language.Always;
            wordwrap.Checked = Options.Options.WordWrap;
            wordwrap.Text = Language.WordWrap;
            wordwrap.Enabled = !this.newEditor;
            aliasMenuItem.Text = Language.Alias;
            popupMenuItem.Text = Language.Popup;
            todoMenuItem.Text = "TODO";
            editorsMenuItem.Text = Language.Editors;
            showTopPanel.Text = Language.ShowTopPanel;
            button2.Text = Language.Close;
            button1.Text = Language.Save;
            button3.Text = Language.Reset;
            label1.Text = $"{Language.File}:";
            #endregion

            // An item with no drop-down entries has no submenu to open, so placeholder entries are
            // added. This shows the submenu arrow and lets the DropDownOpening handlers wired
            // below fire. The alias menu receives two placeholders, and the view menu gets one
            // with no handler attached here.
            viewMenuItem.DropDownItems.Add(string.Empty);
            aliasMenuItem.DropDownItems.Add(string.Empty);
            todoMenuItem.DropDownItems.Add(string.Empty);
            showCloseIcons.DropDownOpening += ShowCloseIconsOnDropDownOpening;
            listenMenuItem.DropDownOpening += ListenMenuItemOnDropDownOpening;
            aliasMenuItem.DropDownOpening += AliasMenuItemOnDropDownOpening;
            todoMenuItem.DropDownOpening += TodoMenuItemOnDropDownOpening;
            editorsMenuItem.DropDownOpening += EditorsMenuItemOnDropDownOpening;
            aliasMenuItem.DropDownItems.Add(new CustomMenuItem());
            popupMenuItem.DropDownOpening += PopupMenuItemOnDropDownOpening;
            popupMenuItem.DropDownItems.Add(new CustomMenuItem());

            // Loads the content only after all controls, menus and search settings above are in
            // place. UpdateTitle then reflects what was loaded.
            LoadItems();
            UpdateTitle();

            // The top panel keeps its caption in Tag, built from the Edit0 format with the title
            // chosen in the switch. For Users, for example, this inserts Language.Users into
            // Edit0.
            topPanel.Tag = string.Format(Language.Edit0, title);

            // The third button keeps its Reset caption for Command, Menu and NicklistButtons, and
            // becomes Refresh for Vars and Users. It is hidden for Script, Plugins, Slap,
            // NowPlaying and Quit.
            if (this.editType != Utils.Enums.EditType.Command &&
                this.editType != Utils.Enums.EditType.Menu &&
                this.editType != Utils.Enums.EditType.NicklistButtons)
            {
                if (this.editType == Utils.Enums.EditType.Vars || this.editType == Utils.Enums.EditType.Users)
                    button3.Text = Language.Refresh;
                else
                    button3.Visible = false;
            }

            viewMenuItem.Visible = this.editType == Utils.Enums.EditType.Script ||
                                   this.editType == Utils.Enums.EditType.Command ||
                                   this.editType == Utils.Enums.EditType.Menu;

            checkBrackets.Visible = this.editType == Utils.Enums.EditType.Script ||
                                    this.editType == Utils.Enums.EditType.Command ||
                                    this.editType == Utils.Enums.EditType.Menu ||
                                    this.editType == Utils.Enums.EditType.NicklistButtons;

            aliasMenuItem.Visible = this.editType == Utils.Enums.EditType.Script ||
                                    this.editType == Utils.Enums.EditType.Command;

            todoMenuItem.Visible = this.editType == Utils.Enums.EditType.Script;

            popupMenuItem.Visible = this.editType == Utils.Enums.EditType.Menu;

            // Save All is enabled only for the types that can hold several files at once.
            saveAllMenuItem.Enabled = (this.editType == Utils.Enums.EditType.Script ||
                                       this.editType == Utils.Enums.EditType.Command ||
                                       this.editType == Utils.Enums.EditType.Menu ||
                                       this.editType == Utils.Enums.EditType.Plugins);

            // Called once every control and menu item exists, so the dark-mode colours reach all
            // of them.
            SetDarkModeColors();

            // Script and Command search across all open items. Every other type loses New, Reload
            // and the three Unload actions.
            if (this.editType == Utils.Enums.EditType.Script ||
                this.editType == Utils.Enums.EditType.Command)
            {
                searchBox.All = true;
            }
            else
            {
                unloadAllMenuItem.Enabled = false;
                unloadAllActiveMenuItem.Enabled = false;
                unloadMenuItem.Enabled = false;
                newMenuItem.Enabled = false;
                reloadMenuItem.Enabled = false;

                // Plugins then gets New and all-item search back, while Reload and Unload stay
                // disabled.
                if (this.editType == Utils.Enums.EditType.Plugins)
                {
                    searchBox.All = true;
                    newMenuItem.Enabled = true;
                }
            }
        }
    }
}
