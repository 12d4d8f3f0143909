using ZensaLix.GUI.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    sealed partial class EditForm : SavedWindow
    {
        /// <summary>
        /// Docking runs in reverse add order, so splitContainer1 fills what remains.
        /// </summary>
        private void InitializeComponent()
        {
            this.treeView1 = new CustomTreeview2();
            this.searchBox = new EditFormSearchBox();
            this.deleteTextMenuItem = new CustomMenuItem();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.button3 = new CustomButton();
            this.button2 = new CustomButton();
            this.button1 = new CustomButton();
            this.menuStrip1 = new CustomMenuStrip();
            this.fileMenuItem = new CustomMenuItem();
            this.newMenuItem = new CustomMenuItem();
            this.loadMenuItem = new CustomMenuItem();
            this.reloadMenuItem = new CustomMenuItem();
            this.unloadMenuItem = new CustomMenuItem();
            this.unloadAllMenuItem = new CustomMenuItem();
            this.unloadAllActiveMenuItem = new CustomMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.saveMenuItem = new CustomMenuItem();
            this.saveAsMenuItem = new CustomMenuItem();
            this.saveAllMenuItem = new CustomMenuItem();
            this.renameMenuItem = new CustomMenuItem();
            this.ignoreMenuItem = new CustomMenuItem();
            this.deleteMenuItem = new CustomMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.changeFontMenuItem = new CustomMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.recentMenuItem = new CustomMenuItem();
            this.restoreMenuItem = new CustomMenuItem();
            this.exitMenuItem = new CustomMenuItem();
            this.editMenuItem = new CustomMenuItem();
            this.viewMenuItem = new CustomMenuItem();
            this.undoMenuItem = new CustomMenuItem();
            this.redoMenuItem = new CustomMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.cutMenuItem = new CustomMenuItem();
            this.copyMenuItem = new CustomMenuItem();
            this.pasteMenuItem = new CustomMenuItem();
            this.selectallMenuItem = new CustomMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.gotoMenuItem = new CustomMenuItem();
            this.gotoCharMenuItem = new CustomMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.findMenuItem = new CustomMenuItem();
            this.findAllMenuItem = new CustomMenuItem();
            this.findnextMenuItem = new CustomMenuItem();
            this.findprevMenuItem = new CustomMenuItem();
            this.helpMenuItem = new CustomMenuItem();
            this.optionsMenuItem = new CustomMenuItem();
            this.aliasMenuItem = new CustomMenuItem();
            this.todoMenuItem = new CustomMenuItem();
            this.editorsMenuItem = new CustomMenuItem();
            this.popupMenuItem = new CustomMenuItem();
            this.miscMenuItem = new CustomMenuItem();
            this.scriptingWikiMenuItem = new CustomMenuItem();
            this.mediaPlayerTagsMenuItem = new CustomMenuItem();
            this.systemVariablesMenuItem = new CustomMenuItem();
            this.checkBrackets = new CustomMenuItem();
            this.initScriptsWarning = new CustomMenuItem();
            this.saveScriptsWarning = new CustomMenuItem();
            this.monitorFileChanges = new CustomMenuItem();
            this.identifierWarning = new CustomMenuItem();
            this.backupFilesOnSave = new CustomMenuItem();
            this.bracketCheckOnExit = new CustomMenuItem();
            this.findSelection = new CustomMenuItem();
            this.cycleSearch = new CustomMenuItem();
            this.showLineNumbers = new CustomMenuItem();
            this.showIndentLines = new CustomMenuItem();
            this.alwaysOnTop = new CustomMenuItem();
            this.showOnDesktop = new CustomMenuItem();
            this.externalEditor = new CustomMenuItem();
            this.showScriptlist = new CustomMenuItem();
            this.wordwrap = new CustomMenuItem();
            this.smoothscroll = new CustomMenuItem();
            this.showCloseIcons = new CustomMenuItem();
            this.showCloseIconsOff = new CustomMenuItem();

            this.showCloseIconsHover = new CustomMenuItem();

            this.showCloseIconsActive = new CustomMenuItem();

            this.showCloseIconsAlways = new CustomMenuItem();

            this.syntaxHighlight = new CustomMenuItem();
            this.showTopPanel = new CustomMenuItem();
            this.listenMenuItem = new CustomMenuItem();
            this.ctcpMenuItem = new CustomMenuItem();
            this.eventsMenuItem = new CustomMenuItem();
            this.rawMenuItem = new CustomMenuItem();
            this.topPanel = new TopPanel();
            this.splitContainer1 = new CustomSplitter();
            this.label2 = new Label();
            this.searchBox.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(100, 449);
            this.treeView1.TabIndex = 0;
            this.treeView1.BorderStyle = BorderStyle.None;



            // 
            // searchBox
            // 
            this.searchBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.searchBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.searchBox.Location = new System.Drawing.Point(0, 502);
            this.searchBox.Name = "searchBox";
            this.searchBox.Size = new System.Drawing.Size(400, 55);
            this.searchBox.TabIndex = 1;
            this.searchBox.Visible = false;
            // 
            // deleteTextMenuItem
            // 
            this.deleteTextMenuItem.Name = "deleteTextMenuItem";
            this.deleteTextMenuItem.Size = new System.Drawing.Size(67, 22);
            this.deleteTextMenuItem.Click += new System.EventHandler(this.DeleteTextClick);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 5;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.button1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.button3, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.button2, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.label2, 4, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 230);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(284, 31);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // button3
            // 
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 22);
            this.button3.TabIndex = 1;
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.ResetClick);
            this.button3.Anchor = AnchorStyles.None;
            // 
            // button2
            // 
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 22);
            this.button2.TabIndex = 2;
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.CloseForm);
            this.button2.Anchor = AnchorStyles.None;
            // 
            // button1
            // 
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 22);
            this.button1.TabIndex = 0;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.SaveMenuItemClick);
            button1.Anchor = AnchorStyles.None;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileMenuItem,
            this.editMenuItem,
            this.viewMenuItem,
            this.aliasMenuItem,
            this.todoMenuItem,
            this.editorsMenuItem,
            this.popupMenuItem,
            this.optionsMenuItem,
            this.listenMenuItem,
            this.miscMenuItem,
            this.helpMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Padding = new System.Windows.Forms.Padding(0);
            this.menuStrip1.Size = new System.Drawing.Size(700, 24);
            this.menuStrip1.TabIndex = 7;
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newMenuItem,
            this.loadMenuItem,
            this.reloadMenuItem,
            this.unloadMenuItem,
            this.unloadAllMenuItem,
            this.unloadAllActiveMenuItem,
            this.toolStripSeparator1,
            this.saveMenuItem,
            this.saveAsMenuItem,
            this.saveAllMenuItem,
            this.renameMenuItem,
            this.ignoreMenuItem,
            this.deleteMenuItem,
            this.toolStripSeparator2,
            this.changeFontMenuItem,
            this.toolStripSeparator9,
            this.recentMenuItem,
            this.toolStripSeparator3,
            this.restoreMenuItem,
            this.toolStripSeparator11,
            this.exitMenuItem});
            this.fileMenuItem.Name = "fileMenuItem";
            this.fileMenuItem.Size = new System.Drawing.Size(12, 24);
            this.fileMenuItem.DropDownOpening += new System.EventHandler(this.FileMenuItemOnOpening);
            // 
            // newMenuItem
            // 
            this.newMenuItem.Name = "newMenuItem";
            this.newMenuItem.Size = new System.Drawing.Size(67, 22);
            this.newMenuItem.Click += new System.EventHandler(this.NewMenuItemClick);
            // 
            // loadMenuItem
            // 
            this.loadMenuItem.Name = "loadMenuItem";
            this.loadMenuItem.Size = new System.Drawing.Size(67, 22);
            this.loadMenuItem.Click += new System.EventHandler(this.LoadMenuItemClick);
            // 
            // reloadMenuItem
            // 
            this.reloadMenuItem.Name = "reloadMenuItem";
            this.reloadMenuItem.Size = new System.Drawing.Size(67, 22);
            this.reloadMenuItem.Click += new System.EventHandler(this.ReLoadMenuItemClick);
            // 
            // unloadMenuItem
            // 
            this.unloadMenuItem.Name = "unloadMenuItem";
            this.unloadMenuItem.Size = new System.Drawing.Size(67, 22);
            this.unloadMenuItem.Click += new System.EventHandler(this.UnloadMenuItemOnClick);
            // 
            // unloadAllMenuItem
            // 
            this.unloadAllMenuItem.Name = "unloadAllMenuItem";
            this.unloadAllMenuItem.Size = new System.Drawing.Size(67, 22);
            this.unloadAllMenuItem.Click += new System.EventHandler(this.UnloadAllClick);
            // 
            // unloadAllActiveMenuItem
            // 
            this.unloadAllActiveMenuItem.Name = "unloadAllActiveMenuItem";
            this.unloadAllActiveMenuItem.Size = new System.Drawing.Size(67, 22);
            this.unloadAllActiveMenuItem.Click += new System.EventHandler(this.UnloadAllActiveClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(64, 6);
            // 
            // saveMenuItem
            // 
            this.saveMenuItem.Name = "saveMenuItem";
            this.saveMenuItem.Size = new System.Drawing.Size(67, 22);
            this.saveMenuItem.Click += new System.EventHandler(this.SaveMenuItemClick);
            // 
            // saveAsMenuItem
            // 
            this.saveAsMenuItem.Name = "saveAsMenuItem";
            this.saveAsMenuItem.Size = new System.Drawing.Size(67, 22);
            this.saveAsMenuItem.Click += new System.EventHandler(this.SaveAsMenuItemClick);
            // 
            // saveAllMenuItem
            // 
            this.saveAllMenuItem.Name = "saveAllMenuItem";
            this.saveAllMenuItem.Size = new System.Drawing.Size(67, 22);
            this.saveAllMenuItem.Click += new System.EventHandler(this.SaveAllMenuItemOnClick);
            // 
            // renameMenuItem
            // 
            this.renameMenuItem.Name = "renameMenuItem";
            this.renameMenuItem.Size = new System.Drawing.Size(67, 22);
            this.renameMenuItem.Click += new System.EventHandler(this.RenameMenuItemClick);
            // 
            // ignoreMenuItem
            // 
            this.ignoreMenuItem.Name = "ignoreMenuItem";
            this.ignoreMenuItem.Size = new System.Drawing.Size(67, 22);
            this.ignoreMenuItem.Click += new System.EventHandler(this.IgnoreMenuItemOnClick);
            // 
            // deleteMenuItem
            // 
            this.deleteMenuItem.Name = "deleteMenuItem";
            this.deleteMenuItem.Size = new System.Drawing.Size(67, 22);
            this.deleteMenuItem.Click += new System.EventHandler(this.DeleteMenuItemClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(64, 6);
            // 
            // changeFontMenuItem
            // 
            this.changeFontMenuItem.Name = "changeFontMenuItem";
            this.changeFontMenuItem.Size = new System.Drawing.Size(67, 22);
            this.changeFontMenuItem.Click += new System.EventHandler(this.ChangeFontMenuItemClick);
            // 
            // recentMenuItem
            // 
            this.recentMenuItem.Name = "recentMenuItem";
            this.recentMenuItem.Size = new System.Drawing.Size(67, 22);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(64, 6);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(64, 6);
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Name = "exitMenuItem";
            this.exitMenuItem.Size = new System.Drawing.Size(67, 22);
            this.exitMenuItem.Click += new System.EventHandler(this.ExitMenuItemClick);
            // 
            // restoreMenuItem
            // 
            this.restoreMenuItem.Name = "restoreMenuItem";
            this.restoreMenuItem.Size = new System.Drawing.Size(67, 22);
            this.restoreMenuItem.Click += new System.EventHandler(this.RestoreMenuItemClick);
            // 
            // editMenuItem
            // 
            this.editMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.undoMenuItem,
            this.redoMenuItem,
            this.toolStripSeparator4,
            this.cutMenuItem,
            this.copyMenuItem,
            this.pasteMenuItem,
            this.deleteTextMenuItem,
            this.selectallMenuItem,
            this.toolStripSeparator5,
            this.gotoMenuItem,
            this.gotoCharMenuItem,
            this.toolStripSeparator6,
            this.findMenuItem,
            this.findAllMenuItem,
            this.findnextMenuItem,
            this.findprevMenuItem});
            this.editMenuItem.Name = "editMenuItem";
            this.editMenuItem.Size = new System.Drawing.Size(12, 24);
            this.editMenuItem.DropDownOpening += new System.EventHandler(this.EditMenuItemOnOpening);
            // 
            // viewMenuItem
            // 
            this.viewMenuItem.Name = "viewMenuItem";
            this.viewMenuItem.Size = new System.Drawing.Size(67, 22);
            this.viewMenuItem.DropDownOpening += new System.EventHandler(this.ViewMenuItemOnOpening);
            // 
            // undoMenuItem
            // 
            this.undoMenuItem.Name = "undoMenuItem";
            this.undoMenuItem.Size = new System.Drawing.Size(67, 22);
            this.undoMenuItem.Click += new System.EventHandler(this.UndoMenuItemClick);
            // 
            // redoMenuItem
            // 
            this.redoMenuItem.Name = "redoMenuItem";
            this.redoMenuItem.Size = new System.Drawing.Size(67, 22);
            this.redoMenuItem.Click += new System.EventHandler(this.RedoMenuItemClick);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(64, 6);
            // 
            // cutMenuItem
            // 
            this.cutMenuItem.Name = "cutMenuItem";
            this.cutMenuItem.Size = new System.Drawing.Size(67, 22);
            this.cutMenuItem.Click += new System.EventHandler(this.CutMenuItemClick);
            // 
            // copyMenuItem
            // 
            this.copyMenuItem.Name = "copyMenuItem";
            this.copyMenuItem.Size = new System.Drawing.Size(67, 22);
            this.copyMenuItem.Click += new System.EventHandler(this.CopyMenuItemClick);
            // 
            // pasteMenuItem
            // 
            this.pasteMenuItem.Name = "pasteMenuItem";
            this.pasteMenuItem.Size = new System.Drawing.Size(67, 22);
            this.pasteMenuItem.Click += new System.EventHandler(this.PasteMenuItemClick);
            // 
            // selectallMenuItem
            // 
            this.selectallMenuItem.Name = "selectallMenuItem";
            this.selectallMenuItem.Size = new System.Drawing.Size(67, 22);
            this.selectallMenuItem.Click += new System.EventHandler(this.SelectallMenuItemClick);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(64, 6);
            // 
            // gotoMenuItem
            // 
            this.gotoMenuItem.Name = "gotoMenuItem";
            this.gotoMenuItem.Size = new System.Drawing.Size(67, 22);
            this.gotoMenuItem.Click += new System.EventHandler(this.GotoMenuItemClick);
            // 
            // gotoCharMenuItem
            // 
            this.gotoCharMenuItem.Name = "gotoCharMenuItem";
            this.gotoCharMenuItem.Size = new System.Drawing.Size(67, 22);
            this.gotoCharMenuItem.Click += new System.EventHandler(this.GotoCharMenuItemClick);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(64, 6);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(64, 6);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(64, 6);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(64, 6);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(64, 6);
            // 
            // findMenuItem
            // 
            this.findMenuItem.Name = "findMenuItem";
            this.findMenuItem.Size = new System.Drawing.Size(67, 22);
            this.findMenuItem.Click += new System.EventHandler(this.FindClick);
            // 
            // findAllMenuItem
            // 
            this.findAllMenuItem.Name = "findAllMenuItem";
            this.findAllMenuItem.Size = new System.Drawing.Size(67, 22);
            this.findAllMenuItem.Click += new System.EventHandler(this.FindAllClick);
            // 
            // findnextMenuItem
            // 
            this.findnextMenuItem.Name = "findnextMenuItem";
            this.findnextMenuItem.Size = new System.Drawing.Size(67, 22);
            this.findnextMenuItem.Click += new System.EventHandler(this.FindnextClick);
            // 
            // findprevMenuItem
            // 
            this.findprevMenuItem.Name = "findprevMenuItem";
            this.findprevMenuItem.Size = new System.Drawing.Size(67, 22);
            this.findprevMenuItem.Click += new System.EventHandler(this.FindprevClick);
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.scriptingWikiMenuItem,
            this.mediaPlayerTagsMenuItem,
            this.systemVariablesMenuItem});
            this.helpMenuItem.Name = "helpMenuItem";
            this.helpMenuItem.Size = new System.Drawing.Size(12, 24);
            // 
            // aliasMenuItem
            // 
            this.aliasMenuItem.Name = "aliasMenuItem";
            this.aliasMenuItem.Size = new System.Drawing.Size(12, 24);
            // 
            // todoMenuItem
            // 
            this.todoMenuItem.Name = "todoMenuItem";
            this.todoMenuItem.Size = new System.Drawing.Size(12, 24);
            // 
            // editorsMenuItem
            // 
            this.editorsMenuItem.Name = "editorsMenuItem";
            this.editorsMenuItem.Size = new System.Drawing.Size(12, 24);
            // 
            // popupMenuItem
            // 
            this.popupMenuItem.Name = "popupMenuItem";
            this.popupMenuItem.Size = new System.Drawing.Size(12, 24);
            // 
            // optionsMenuItem
            // 
            this.optionsMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.initScriptsWarning,
            this.saveScriptsWarning,
            this.monitorFileChanges,
            this.backupFilesOnSave,
            this.bracketCheckOnExit,
            this.findSelection,
            this.cycleSearch,
            this.showLineNumbers,
            this.toolStripSeparator7,
            this.identifierWarning,
            this.toolStripSeparator8,
            this.alwaysOnTop,
            this.showOnDesktop,            
            this.toolStripSeparator10,
            this.externalEditor,
            this.showScriptlist,
            this.showTopPanel,
            this.wordwrap,
            this.smoothscroll,
            this.syntaxHighlight,
            this.showIndentLines,
            this.showCloseIcons});
            this.optionsMenuItem.Name = "optionsMenuItem";
            this.optionsMenuItem.Size = new System.Drawing.Size(12, 24);
            // 
            // miscMenuItem
            // 
            this.miscMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.checkBrackets});
            this.miscMenuItem.Name = "miscMenuItem";
            this.miscMenuItem.Size = new System.Drawing.Size(12, 24);

            // 
            // listenMenuItem
            // 
            this.listenMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ctcpMenuItem,
            this.eventsMenuItem,
            this.rawMenuItem});
            this.listenMenuItem.Name = "listenMenuItem";
            this.listenMenuItem.Size = new System.Drawing.Size(12, 24);
            // 
            // ctcpMenuItem
            // 
            this.ctcpMenuItem.Name = "ctcpMenuItem";
            this.ctcpMenuItem.Size = new System.Drawing.Size(67, 22);
            this.ctcpMenuItem.Click += new System.EventHandler(this.CtcpClick);
            // 
            // eventsMenuItem
            // 
            this.eventsMenuItem.Name = "eventsMenuItem";
            this.eventsMenuItem.Size = new System.Drawing.Size(67, 22);
            this.eventsMenuItem.Click += new System.EventHandler(this.EventClick);
            // 
            // rawMenuItem
            // 
            this.rawMenuItem.Name = "rawMenuItem";
            this.rawMenuItem.Size = new System.Drawing.Size(67, 22);
            this.rawMenuItem.Click += new System.EventHandler(this.RawClick);
            // 
            // scriptingWikiMenuItem
            // 
            this.scriptingWikiMenuItem.Name = "scriptingWikiMenuItem";
            this.scriptingWikiMenuItem.Size = new System.Drawing.Size(67, 22);
            this.scriptingWikiMenuItem.Click += new System.EventHandler(this.ScriptingWikiClick);
            // 
            // mediaPlayerTagsMenuItem
            // 
            this.mediaPlayerTagsMenuItem.Name = "mediaPlayerTagsMenuItem";
            this.mediaPlayerTagsMenuItem.Size = new System.Drawing.Size(67, 22);
            this.mediaPlayerTagsMenuItem.Click += new System.EventHandler(this.MediaPlayerTagsClick);
            // 
            // systemVariablesMenuItem
            // 
            this.systemVariablesMenuItem.Name = "systemVariablesMenuItem";
            this.systemVariablesMenuItem.Size = new System.Drawing.Size(67, 22);
            this.systemVariablesMenuItem.Click += new System.EventHandler(this.SystemVariablesClick);
            // 
            // initScriptsWarning
            // 
            this.initScriptsWarning.Name = "initScriptsWarning";
            this.initScriptsWarning.Size = new System.Drawing.Size(67, 22);
            this.initScriptsWarning.Click += new System.EventHandler(this.InitScriptsWarningClick);
            // 
            // saveScriptsWarning
            // 
            this.saveScriptsWarning.Name = "saveScriptsWarning";
            this.saveScriptsWarning.Size = new System.Drawing.Size(67, 22);
            this.saveScriptsWarning.Click += new System.EventHandler(this.SaveScriptsWarningClick);
            // 
            // monitorFileChanges
            // 
            this.monitorFileChanges.Name = "monitorFileChanges";
            this.monitorFileChanges.Size = new System.Drawing.Size(67, 22);
            this.monitorFileChanges.Click += new System.EventHandler(this.MonitorFileChangesOnClick);
            // 
            // identifierWarning
            // 
            this.identifierWarning.Name = "identifierWarning";
            this.identifierWarning.Size = new System.Drawing.Size(67, 22);
            this.identifierWarning.Click += new System.EventHandler(this.IdentifierWarningClick);
            // 
            // backupFilesOnSave
            // 
            this.backupFilesOnSave.Name = "backupFilesOnSave";
            this.backupFilesOnSave.Size = new System.Drawing.Size(67, 22);
            this.backupFilesOnSave.Click += new System.EventHandler(this.BackupFilesOnSaveClick);
            // 
            // bracketCheckOnExit
            // 
            this.bracketCheckOnExit.Name = "bracketCheckOnExit";
            this.bracketCheckOnExit.Size = new System.Drawing.Size(67, 22);
            this.bracketCheckOnExit.Click += new System.EventHandler(this.BracketCheckOnExitClick);
            // 
            // findSelection
            // 
            this.findSelection.Name = "findSelection";
            this.findSelection.Size = new System.Drawing.Size(67, 22);
            this.findSelection.Click += new System.EventHandler(this.FindSelectionClick);
            // 
            // cycleSearch
            // 
            this.cycleSearch.Name = "cycleSearch";
            this.cycleSearch.Size = new System.Drawing.Size(67, 22);
            this.cycleSearch.Click += new System.EventHandler(this.CycleSearchOnClick);
            // 
            // showLineNumbers
            // 
            this.showLineNumbers.Name = "showLineNumbers";
            this.showLineNumbers.Size = new System.Drawing.Size(67, 22);
            this.showLineNumbers.Click += new System.EventHandler(this.LineNumbersClick);
            // 
            // showIndentLines
            // 
            this.showIndentLines.Name = "showIndentLines";
            this.showIndentLines.Size = new System.Drawing.Size(67, 22);
            this.showIndentLines.Click += new System.EventHandler(this.ShowIndentLinesClick);
            // 
            // alwaysOnTop
            // 
            this.alwaysOnTop.Name = "alwaysOnTop";
            this.alwaysOnTop.Size = new System.Drawing.Size(67, 22);
            this.alwaysOnTop.Click += new System.EventHandler(this.AlwaysOnTopClick);
            // 
            // showOnDesktop
            // 
            this.showOnDesktop.Name = "showOnDesktop";
            this.showOnDesktop.Size = new System.Drawing.Size(67, 22);
            this.showOnDesktop.Click += new System.EventHandler(this.ShowOnDesktopClick);

            // 
            // externalEditor
            // 
            this.externalEditor.Name = "externalEditor";
            this.externalEditor.Size = new System.Drawing.Size(67, 22);
            this.externalEditor.Click += new System.EventHandler(this.ExternalEditorOnClick);
            // 
            // showScriptlist
            // 
            this.showScriptlist.Name = "showScriptlist";
            this.showScriptlist.Size = new System.Drawing.Size(67, 22);
            this.showScriptlist.Click += new System.EventHandler(this.ShowScriptlistOnClick);
            // 
            // syntaxHighlight
            // 
            this.syntaxHighlight.Name = "syntaxHighlight";
            this.syntaxHighlight.Size = new System.Drawing.Size(67, 22);
            this.syntaxHighlight.Click += new System.EventHandler(this.SyntaxHighlightOnClick);
            // 
            // wordwrap
            // 
            this.wordwrap.Name = "wordwrap";
            this.wordwrap.Size = new System.Drawing.Size(67, 22);
            this.wordwrap.Click += new System.EventHandler(this.WordWrapOnClick);
            // 
            // smoothscroll
            // 
            this.smoothscroll.Name = "smoothscroll";
            this.smoothscroll.Size = new System.Drawing.Size(67, 22);
            this.smoothscroll.Click += new System.EventHandler(this.SmoothScrollOnClick);
            // 
            // showCloseIconsOff
            // 
            showCloseIconsOff.Name = "showCloseIconsOff";
            showCloseIconsOff.Size = new System.Drawing.Size(67, 22);
            showCloseIconsOff.Click += ShowCloseIconsOffOnClick;
            // 
            // showCloseIconsHover
            // 
            showCloseIconsHover.Name = "showCloseIconsHover";
            showCloseIconsHover.Size = new System.Drawing.Size(67, 22);
            showCloseIconsHover.Click += ShowCloseIconsHoverOnClick;
            // 
            // showCloseIconsActive
            // 
            showCloseIconsActive.Name = "showCloseIconsActive";
            showCloseIconsActive.Size = new System.Drawing.Size(67, 22);
            showCloseIconsActive.Click += ShowCloseIconsActiveOnClick;
            // 
            // showCloseIconsAlways
            // 
            showCloseIconsAlways.Name = "showCloseIconsAlways";
            showCloseIconsAlways.Size = new System.Drawing.Size(67, 22);
            showCloseIconsAlways.Click += ShowCloseIconsAlwaysOnClick;
            // 
            // showCloseIcons
            // 
            this.showCloseIcons.Name = "showCloseIcons";
            this.showCloseIcons.Size = new System.Drawing.Size(67, 22);
            this.showCloseIcons.DropDownItems.AddRange(new CustomMenuItem[] { showCloseIconsOff, showCloseIconsHover, showCloseIconsActive, showCloseIconsAlways });
            // 
            // showTopPanel
            // 
            this.showTopPanel.Name = "showTopPanel";
            this.showTopPanel.Size = new System.Drawing.Size(67, 22);
            this.showTopPanel.Click += new System.EventHandler(this.ShowTopPanelOnClick);
            // 
            // checkBrackets
            // 
            this.checkBrackets.Name = "checkBrackets";
            this.checkBrackets.Size = new System.Drawing.Size(67, 22);
            this.checkBrackets.Click += new System.EventHandler(this.CheckBracketsClick);
            // 
            // topPanel
            // 
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 24);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(700, 29);
            this.topPanel.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 53);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Size = new System.Drawing.Size(700, 449);
            this.splitContainer1.SplitterDistance = 100;
            this.splitContainer1.TabIndex = 6;
            this.splitContainer1.Panel1.Controls.Add(this.treeView1);
            // 
            // label1
            // 
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(20, 13);
            this.label1.TabIndex = 4;
            this.label1.Anchor = AnchorStyles.Left;
            this.label1.AutoSize = true;
            // 
            // label2
            // 
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 13);
            this.label2.TabIndex = 11;
            this.label2.AutoSize = true;
            this.label2.Anchor = AnchorStyles.Left;
            // 
            // EditForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(700, 580);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.topPanel);            
            this.Controls.Add(this.searchBox);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.menuStrip1);
            this.DoubleBuffered = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "EditForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.searchBox.ResumeLayout(false);
            this.searchBox.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


    }
}
