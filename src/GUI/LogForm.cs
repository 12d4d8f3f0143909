/*
 * Searches a chosen folder, and optionally its subfolders, for files whose names match a wildcard
 * or regex pattern. When search text is given, it keeps only files whose contents match a second
 * pattern, and lists the hits in a sortable grid. Search builds both MetaRegexExt patterns on the
 * UI thread, then starts a background thread running SearchFolder, which passes every row and
 * status change back through Invoke. The foldersize total is shared between that thread and
 * DeleteClick. The view, edit, rename, delete, merge and open-folder actions rebuild each path
 * from the folder box plus the row's first two cells. The static histories and column widths are
 * written to config.ini on closing, while the sort order is saved whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Properties;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;
using Shortcuts = ZensaLix.Options.Shortcuts;

namespace ZensaLix.GUI
{
    /// <summary>
    /// LogForm
    /// </summary>
    internal sealed class LogForm : SavedWindow
    {
        /// <summary>
        /// Static folder history that outlives any one LogForm; OnClosing stores it under keys n0,
        /// n1, … in the LastLogs section.
        /// </summary>
        internal static readonly System.Collections.Generic.List<string> LogHistory = new();
        /// <summary>
        /// Static file-name pattern history, stored on close as one value joined with '¦'.
        /// </summary>
        internal static readonly System.Collections.Generic.List<string> LogFileHistory = new();
        /// <summary>
        /// Static search-text history, stored on close as one value joined with '¦'.
        /// </summary>
        internal static readonly System.Collections.Generic.List<string> LogTextHistory = new();

        /// <summary>
        /// Viewer created on the first view and then refilled by later views instead of opening a
        /// new window.
        /// </summary>
        private ViewLogForm viewLogForm;
        /// <summary>
        /// Background search thread; Search and OnClosing abort the previous one, so at most one of
        /// them is running after each call.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Byte total of the listed files: added to on the search thread, reduced in DeleteClick,
        /// and shown by UpdateStatus.
        /// </summary>
        private long foldersize;
        /// <summary>
        /// Built in Search and read by SearchFolder; if building throws, the exception is swallowed
        /// and the field keeps its earlier value.
        /// </summary>
        private MetaRegexExt fileNameMetaRegexExt;
        /// <summary>
        /// Content pattern built in Search; only consulted by SearchFolder when hasText is true.
        /// </summary>
        private MetaRegexExt textMetaRegexExt;
        /// <summary>
        /// Whether the text box held anything when the search started; when false, every
        /// name-matched file is listed without being opened.
        /// </summary>
        private bool hasText;

        /// <summary>
        /// exludesub is assigned straight to checkBox1, and SearchFolder recurses only when that
        /// box is checked, so passing true turns subfolder search on.
        /// </summary>
        internal LogForm(string searchFolder, string searchFile, string searchText, bool exludesub, bool regex, bool exact,
            bool fileRegex, bool fileExact)
        {
            InitializeComponent();

            // Passes the grid's current font as a single string of name, size and integer style
            // joined by commas.
            dataGridView1.CreateFont(dataGridView1.Font.Name + "," + dataGridView1.Font.Size + "," + (int)dataGridView1.Font.Style);

            SavedWindowType = WindowTypeEnum.LogForm;
            Name = "\u0003logs|";

            Shown += delegate (object sender, EventArgs args)
            {
                // TopMost is recomputed from the main form each time the window is shown.
                TopMost = Strings.CheckTopMost(Options.Options.MainForm);
            };

            KeyDown += GlobalKeyDown.Down;

            label1.Text = string.Format("{0}:", Language.Folder);
            button1.Text = Language.Choose;
            checkBox1.Text = Language.SearchSubfolders;
            label2.Text = string.Format("{0}:", Language.SearchFor);
            useFilenameExact.Text = Language.ExactMatch;
            useFilenameRegex.Text = Language.Regex;
            button2.Text = Language.Search;
            button3.Text = Language.View;
            button5.Text = Language.Rename;
            button6.Text = Language.Delete;
            button7.Text = Language.Close;
            button8.Text = Language.Merge;
            label3.Text = string.Format("{0}:", Language.FileName);
            comboBox3.Text = Resources._log;
            button4.Text = Language.Edit;
            useTextRegex.Text = Language.Regex;
            useTextExact.Text = Language.ExactMatch;

            dataGridView1.MultiSelect = true;

            #region Set up combobox options

            // Add custom menu with clear option
            comboBox1.CustomMenu();
            // Each opening appends a separator and a Clear All item; clearing empties the static
            // history and then reseeds the dropdown with the log folder.
            comboBox1.ContextMenuStrip.Opening += delegate
            {
                comboBox1.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                CustomMenuItem clearItem = new CustomMenuItem { Text = Language.ClearAll };
                clearItem.Click += delegate
                {
                    LogHistory.Clear();
                    // Reset and re-add the last folder
                    comboBox1.Items.Clear();
                    comboBox1.SetDefaultDropDown(LogHistory, Utils.Logging.LogFolder);
                };
                comboBox1.ContextMenuStrip.Items.Add(clearItem);
            };

            // Add custom menu with clear option
            comboBox3.CustomMenu();
            comboBox3.ContextMenuStrip.Opening += delegate
            {
                comboBox3.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                CustomMenuItem clearItem = new CustomMenuItem { Text = Language.ClearAll };
                clearItem.Click += delegate
                {
                    LogFileHistory.Clear();
                    // Reset and re-add the last search
                    comboBox3.Items.Clear();
                    // After clearing, the file-name dropdown falls back to the Resources._log
                    // default.
                    comboBox3.SetDefaultDropDown(LogFileHistory, Resources._log);
                };
                comboBox3.ContextMenuStrip.Items.Add(clearItem);
            };


            // Add custom menu with clear option
            comboBox2.CustomMenu();
            comboBox2.ContextMenuStrip.Opening += delegate
            {
                comboBox2.ContextMenuStrip.Items.Add(new ToolStripSeparator());
                CustomMenuItem clearItem = new CustomMenuItem { Text = Language.ClearAll };
                clearItem.Click += delegate
                {
                    LogTextHistory.Clear();
                    // Reset and re-add the last search
                    comboBox2.Items.Clear();
                    // After clearing, the text dropdown is reseeded with an empty default.
                    comboBox2.SetDefaultDropDown(LogTextHistory, string.Empty);
                };
                comboBox2.ContextMenuStrip.Items.Add(clearItem);
            };
            #endregion


            // Dropdowns are filled from history first, so the caller's values inserted below at
            // index 0 sit above every history entry.
            comboBox1.SetDefaultDropDown(LogHistory, Utils.Logging.LogFolder);
            comboBox3.SetDefaultDropDown(LogFileHistory, Resources._log);
            comboBox2.SetDefaultDropDown(LogTextHistory, string.Empty);

            // Add search data
            if (!string.IsNullOrEmpty(searchFolder))
            {
                comboBox1.Items.Insert(0, searchFolder);
            }

            if (!string.IsNullOrEmpty(searchFile))
            {
                comboBox3.Items.Insert(0, searchFile);
            }

            if (!string.IsNullOrEmpty(searchText))
            {
                comboBox2.Items.Insert(0, searchText);
            }

            Icon = Icons.MainIcon;
            Text = Constants.AppTitleName + Language.Logs;

            MouseWheel += LogFormMouseWheel;
            dataGridView1.SelectionChanged += DataGridView1SelectionChanged;
            dataGridView1.KeyDown += DataGridView1OnKeyDown;
            // Double-clicking a row goes through the same handler as the View button.
            dataGridView1.MouseDoubleClick += Button3Click;
            useTextRegex.Checked = regex;
            useTextExact.Checked = exact;
            useFilenameRegex.Checked = fileRegex;
            useFilenameExact.Checked = fileExact;
            checkBox1.Checked = exludesub;

            dataGridView1.ContextMenuStrip = new CustomContextMenu();
            dataGridView1.ContextMenuStrip.Opening += ContextMenuStripOnOpening;

            // Get last columns width/name
            string[] columnNames = Options.Options.LogListColumns.Split(',');

            // Add columns
            CustomDataGrid.CustomColumn col = new(dataGridView1);
            col.Text = Language.File;
            col.Name = "file";
            // Saved widths are used only when exactly four values are stored, matching the four
            // columns added here; with any other count the hard-coded value is used.
            col.Width = columnNames.Length == 4 ? Num.ToInt(columnNames[0], -1) : -1;
            col.AutoExpand = true;
            dataGridView1.AddColumn(col);

            col = new CustomDataGrid.CustomColumn(dataGridView1);
            col.Text = Language.Folder;
            col.Name = "folder";
            col.Width = columnNames.Length == 4 ? Num.ToInt(columnNames[1], -1) : -1;
            col.AutoExpand = true;
            dataGridView1.AddColumn(col);

            col = new CustomDataGrid.CustomColumn(dataGridView1);
            col.Text = Language.Size;
            col.Name = "size";
            col.Width = columnNames.Length == 4 ? Num.ToInt(columnNames[2], 70) : 70;
            // Numeric columns are sorted by the numeric key passed to AddRow (the byte length)
            // rather than by the readable size text.
            col.Numeric = true;
            dataGridView1.AddColumn(col);

            col = new CustomDataGrid.CustomColumn(dataGridView1);
            col.Text = Language.DateModified;
            col.Name = "date";
            col.Width = columnNames.Length == 4 ? Num.ToInt(columnNames[3], -1) : -1;
            col.AutoExpand = true;
            // Date sorting uses the Unix-time key given to AddRow, not the localized date string.
            col.Numeric = true;
            dataGridView1.AddColumn(col);

            // Set sorted column
            string[] columnSortInfo = Options.Options.LogListSort.Split(' ');
            if (columnSortInfo.Length == 2)
            {
                CustomDataGrid.CustomColumn column = dataGridView1.GetColumnByName(columnSortInfo[0]);
                if (column != null)
                {
                    dataGridView1.SortedColumn = column;
                }

                dataGridView1.SortAscending = Strings.Compare(columnSortInfo[1], "ASC", true);
            }

            // Subscribed only after the saved sort is restored, so applying it here never goes
            // through the save handler.
            dataGridView1.SortedChanged += DataGridView1Sorted;

            // Initial status shows only the readable size, which is zero at this point.
            UpdateStatus(false, string.Empty);
            LoadSettings(Options.Options.MainForm, Options.Options.LogsDesktop);
            SetDarkModeColors();

            // Unless LogsDesktop is set, the window is owned by the main form and kept off the
            // taskbar.
            if (!Options.Options.LogsDesktop)
            {
                Owner = Options.Options.MainForm;
                ShowInTaskbar = false;
            }
        }

        #region Properties
        internal ViewLogForm ViewLogForm
        {
            get { return viewLogForm; }
            set { viewLogForm = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Moves the selection one row down and reruns the view handler so the viewer shows that
        /// file; nothing happens on the last row.
        /// </summary>
        internal void NextLog()
        {
            // Move to next log file if possible and re-open the screen
            if (dataGridView1.Rows.Count > 1 && dataGridView1.SelectedIndex + 1 < dataGridView1.Rows.Count)
            {
                dataGridView1.SelectedRow = dataGridView1.Rows[dataGridView1.SelectedIndex + 1];
                Button3Click(dataGridView1, EventArgs.Empty);
            }
        }

        internal void PreviousLog()
        {
            // Move to previous log file if possible and re-open the screen
            if (dataGridView1.Rows.Count > 1 && dataGridView1.SelectedIndex - 1 > -1)
            {
                dataGridView1.SelectedRow = dataGridView1.Rows[dataGridView1.SelectedIndex - 1];
                Button3Click(dataGridView1, EventArgs.Empty);
            }
        }
        #endregion

        #region Overrides
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams parms = base.CreateParams;
                // WS_EX_COMPOSITED paints the window and its children double-buffered, which cuts
                // flicker while the grid fills.
                parms.ExStyle |= 0x02000000; // Turn on WS_EX_COMPOSITED
                return parms;
            }
        }

        /// <summary>
        /// Focus goes to the text box and Refresh paints the form before Search runs; Search runs
        /// even with no arguments, using whatever the boxes hold.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            comboBox2.Focus();
            Refresh();

            // Do a search if there are args
            Search();
        }

        /// <summary>
        /// On close, any running search thread is aborted, then the LastLogs section is rebuilt
        /// from the three histories and the column widths are stored under Misc before the whole
        /// config is saved.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (thread != null)
            {
                thread.Abort();
            }

            bool readError;
            List<string> lines = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out readError);
            // The section is removed before writing, so folder keys from an earlier, longer
            // history are not carried over.
            Ini.RemIni(lines, "LastLogs");
            Ini.WriteIni(lines, "LastLogs", "LastLogFiles", string.Join('¦'.ToString(), LogFileHistory.ToArray()));
            Ini.WriteIni(lines, "LastLogs", "LastLogText", string.Join('¦'.ToString(), LogTextHistory.ToArray()));
            int n = 0;
            foreach (string s in LogHistory)
            {
                // Each folder goes through Files.ReplacePath before it is stored.
                Ini.WriteIni(lines, "LastLogs", "n" + n, Files.ReplacePath(s));
                n++;
            }

            StringBuilder sb = new();
            // Widths are joined with commas and the trailing comma is trimmed, e.g. 120,200,70,150
            // becomes "120,200,70,150", the four-part form the constructor reads back.
            for (int i = 0; i < dataGridView1.Columns.Count; i++)
            {
                sb.Append(dataGridView1.Columns[i].Width);
                sb.Append(',');
            }
            Options.Options.LogListColumns = sb.ToString().TrimEnd(',');
            Ini.WriteIni(lines, "Misc", "LoglistColumns", Options.Options.LogListColumns);

        // readError from the read above is handed to SaveConfig together with the rejoined lines.
        Files.SaveConfig(string.Join(Environment.NewLine, lines.ToArray()), readError);
            // Clears the main form's reference so a later request creates a new LogForm.
            Options.Options.MainForm.LogForm = null;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The CtrlD global shortcut, when configured and pressed, toggles desktop mode; every
            // other key goes to the global key bindings, and the base handler runs in both cases.
            if (Shortcuts.GlobalShortcuts.ContainsKey(Shortcuts.GlobalShortcutsEnum.CtrlD) && Shortcuts.GlobalShortcuts[Shortcuts.GlobalShortcutsEnum.CtrlD] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                ToggleDesktop();
            }
            else
            {
                KeyBindings.Check(this, e, Shortcuts.ShortcutContext.Global);
            }
            base.OnKeyDown(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region EventHandlers
        private void DataGridView1Sorted(object sender, EventArgs e)
        {
            // Stored as, e.g., "size Asc" and saved immediately, in the form the constructor
            // parses.
            Options.Options.LogListSort = string.Format("{0} {1}", dataGridView1.SortedColumn.Name, dataGridView1.SortAscending ? "Asc" : "Desc");
            Files.SaveConfig("Misc", "LoglistSort", Options.Options.LogListSort);
        }

        private void DataGridView1OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter views the selected log and Delete removes the selection; both suppress the key
            // press so the grid does not also act on the key.
            if (e.Modifiers == Keys.None && e.KeyCode == Keys.Return)
            {
                // View the selected log
                e.Handled = true;
                e.SuppressKeyPress = true;
                Button3Click(this, EventArgs.Empty);
            }

            if (e.Modifiers == Keys.None && e.KeyCode == Keys.Delete)
            {
                // Delete the selected logs
                e.Handled = true;
                e.SuppressKeyPress = true;
                DeleteClick(dataGridView1, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The menu is rebuilt on every opening so enabled states follow the current selection:
        /// View, Edit, Rename and Open Folder need exactly one row, Delete and Invert need at least
        /// one, and Select All needs any rows.
        /// </summary>
        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            e.Cancel = false;
            dataGridView1.ContextMenuStrip.Items.Clear();

            List<ToolStripItem> items = new();

            // Add menu items
            CustomMenuItem item = new CustomMenuItem { Text = Language.View };
            item.Click += Button3Click;
            item.Enabled = dataGridView1.SelectedRows.Count == 1;
            items.Add(item);

            item = new CustomMenuItem { Text = Language.Edit };
            item.Click += Button4Click;
            item.Enabled = dataGridView1.SelectedRows.Count == 1;
            items.Add(item);

            item = new CustomMenuItem { Text = Language.Rename };
            item.Click += Button5Click;
            item.Enabled = dataGridView1.SelectedRows.Count == 1;
            items.Add(item);

            item = new CustomMenuItem { Text = Language.Delete };
            item.Click += DeleteClick;
            item.Enabled = dataGridView1.SelectedRows.Count > 0;
            items.Add(item);

            items.Add(new ToolStripSeparator());

            item = new CustomMenuItem { Text = Language.SelectAll };
            item.Click += delegate
            {
                dataGridView1.SelectAll();
            };
            item.Enabled = dataGridView1.Rows.Count > 0;
            items.Add(item);

            item = new CustomMenuItem
            {
                Enabled = dataGridView1.SelectedRows.Count > 0,
                Text = Language.InvertSelection
            };
            item.Click += delegate { dataGridView1.InvertSelection(); };
            items.Add(item);

            items.Add(new ToolStripSeparator());

            item = new CustomMenuItem
            {
                Text = Language.OpenFolder,
                Enabled = dataGridView1.SelectedRows.Count == 1
            };
            item.Click += OpenFolderClick;
            items.Add(item);
            dataGridView1.ContextMenuStrip.Items.AddRange(items.ToArray());
        }

        private void OpenFolderClick(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRow == null) return;
            // Cell 0 is the file name and cell 1 the folder relative to the search root; the root
            // is taken from the folder box's current text, so paths are correct only while it
            // still holds the searched folder.
            string file = dataGridView1.SelectedRow.Cells[0].Text;
            string curr = dataGridView1.SelectedRow.Cells[1].Text;
            string curFile = Files.Combine(comboBox1.Text, curr, file);
            // Any doubled backslash left by the join is collapsed before the existence check.
            curFile = curFile.Replace(@"\\", @"\");
            try
            {
                // Explorer's /select argument opens the containing folder with the file
                // highlighted; any failure to start it is swallowed.
                if (File.Exists(curFile)) Process.Start("Explorer", "/select,\"" + curFile + "\""); // Open explorer with file selected
            }
            catch
            {
            }
        }

        /// <summary>
        /// Update the current status
        /// </summary>
        /// <param name="searching">Is the search currently in progress</param>
        /// <param name="file"></param>
        private void UpdateStatus(bool searching, string file)
        {
            // While searching, the trailing "..." of the localized text is removed, the current
            // path is appended and "..." is added back, all after the readable byte total.
            if (searching)
            {
                file = Files.ReplacePath(file);
                string srch = Language.Searching;
                if (!string.IsNullOrEmpty(file)) srch = srch.Replace("...", string.Empty) + " " + file + "...";
                label4.Text = string.Format("{0} {1}", Strings.BytesToReadable(foldersize, false, true), srch);
            }
            else
            {
                label4.Text = Strings.BytesToReadable(foldersize, false, true);
            }
        }

        /// <summary>
        /// Order matters: history is updated from the boxes, the grid and total are reset, the old
        /// thread is aborted, and both patterns are built before the new thread starts reading
        /// them.
        /// </summary>
        private void Search()
        {
            UpdateLogHistory();

            // Reset
            foldersize = 0;
            dataGridView1.ClearRows();
            if (thread != null) thread.Abort();
            UpdateStatus(true, string.Empty);

            #region Create Regex

            // An empty file box becomes ".*" in regex mode or "*" otherwise. Wildcard text is
            // escaped and \* turned into .*, so "*.log" becomes ^.*\.log$. The anchors force a
            // whole-name match, and i is added unless Exact is checked. Construction errors are
            // swallowed.
            try
            {
                string txt = string.IsNullOrEmpty(comboBox3.Text) ? (useFilenameRegex.Checked ? ".*" : "*") : comboBox3.Text;
                fileNameMetaRegexExt = useFilenameRegex.Checked
                    ? new MetaRegexExt(@"/(*UTF8)^" + txt + @"$/s" + (useFilenameExact.Checked ? string.Empty : @"i"))
                    : new MetaRegexExt(@"/(*UTF8)^" + Regex.Escape(txt).Replace(@"\*", ".*") + @"$/s" +
                                       (useFilenameExact.Checked ? string.Empty : @"i"));
            }
            catch (Exception)
            {
                // Ignored
            }

            // Determine search Regex
            if (!useTextRegex.Checked)
            {
                // Handle * wildcard in normal searches
                if (comboBox2.Text.IndexOf('*') > -1)
                {
                    // Match string on a per line basis for * wildcard
                    string str = @"/(*UTF8)^" + Regex.Escape(comboBox2.Text).Replace(@"\*", ".*") + @"$/m" +
                                 (useTextExact.Checked ? string.Empty : @"i");

                    // Match items followed by a space, and end of string wildcards
                    str = str.Replace(@"&\ ", @"[^ ]+\ ");
                    // After escaping, "&" before an escaped space or at the end becomes one run of
                    // non-spaces, so "* joined &" becomes ^.*\ joined\ [^ ]+$ and matches a whole
                    // line.
                    str = str.Replace(@"&$", @"[^ ]+$");
                    // "?" becomes a single-character wildcard, but only on this branch; without a
                    // '*' in the text, '?' is matched literally.
                    str = str.Replace(@"\?", ".");
                    textMetaRegexExt = new MetaRegexExt(str);
                }
                else
                {
                    // Without '*', the escaped text may match anywhere in the file, with no
                    // anchors.
                    textMetaRegexExt = new MetaRegexExt(@"/(*UTF8)" + Regex.Escape(comboBox2.Text) + @"/m" +
                                                        (useTextExact.Checked ? string.Empty : "i"));
                }
            }
            else
            {
                // Match on per line basis
                try
                {
                    // In regex mode the user's pattern is anchored with ^ and $ under /m, so it
                    // must match a whole line; "join" finds nothing in "x joined" unless it is
                    // written ".*join.*".
                    textMetaRegexExt = new MetaRegexExt(@"/(*UTF8)^" + comboBox2.Text + @"$/m" +
                                                        (useTextExact.Checked ? string.Empty : "i"));
                }
                catch (Exception)
                {
                    // Ignored
                }
            }

            #endregion

            // The text flag and folder are captured here, so the thread works from the values at
            // the moment the search started.
            hasText = comboBox2.Text.Length > 0;
            string folder = comboBox1.Text;
            // A background thread, so an unfinished search does not keep the process alive.
            thread = new Thread(() => SearchFolder(folder, true))
            {
                IsBackground = true, Name = "LogForm"
            };
            thread.Start();
            button2.Enabled = true;
        }

        /// <summary>
        /// Recursively search log folder
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="toplevel"></param>
        private void SearchFolder(string folder, bool toplevel)
        {
            // Walks one folder's files, then its subfolders depth-first; if the folder is missing
            // the status is reset to idle and nothing is listed.
            if (!Directory.Exists(folder))
            {
                // Folder does not exist
                Invoke((MethodInvoker)delegate { UpdateStatus(false, string.Empty); });
                return;
            }

            try
            {
                // Files are visited in the order returned by Files.SortedFiles.
                string[] files = Files.SortedFiles(folder);
                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo fileInfo = new(files[i]);
                    if (!fileNameMetaRegexExt.IsMatch(fileInfo.Name))
                    {
                        // An invalid name pattern matches nothing, so the file loop stops instead
                        // of testing every remaining name.
                        if (!fileNameMetaRegexExt.ValidRegex) break; // The whole search is invalid
                        continue;
                    }

                    // Search text in file
                    if (hasText)
                    {
                        Invoke((MethodInvoker)delegate { UpdateStatus(true, fileInfo.FullName); });
                        bool isMatch = false;
                        try
                        {
                            // The whole file is read as UTF-8, with a byte-order mark still
                            // honoured, and matched in one IsMatch call; any read error leaves
                            // isMatch false and the file is skipped.
                            using (FileStream fs = File.Open(files[i], FileMode.Open, FileAccess.Read, FileShare.Read))
                            // Allow other programs to open it while we read
                            using (StreamReader streamReader = new(fs, Encoding.UTF8, true, 65536))
                            {
                                string data = streamReader.ReadToEnd();
                                isMatch = textMetaRegexExt.IsMatch(data);
                                if (!fileNameMetaRegexExt.ValidRegex) break; // The whole search is invalid
                            }
                        }
                        catch
                        {
                            // ignored
                        }

                        // Send result to DataGridView
                        if (isMatch)
                        {
                            // The total is added to on this worker thread before the row is
                            // posted.
                            foldersize += fileInfo.Length;
                            Invoke((MethodInvoker)delegate
                            {
                                // The second cell strips the search root, e.g. root C:\logs and
                                // folder C:\logs\irc give \irc, while top-level files get an empty
                                // folder cell.
                                string[] row =
                                {
                                    fileInfo.Name,
                                    folder.Replace(comboBox1.Text, string.Empty),
                                    Strings.BytesToReadable(fileInfo.Length, false, true),
                                    fileInfo.LastWriteTime.ToString()
                                };

                                // Columns 2 and 3 receive numeric sort keys: the byte length and
                                // the last-write time as Unix time.
                                dataGridView1.AddRow(row, 2, fileInfo.Length, 3, (long)Date.DateToUnixTime(fileInfo.LastWriteTime));
                                UpdateStatus(true, fileInfo.FullName);
                            });
                        }
                    }
                    else
                    {
                        // With no search text, every file whose name matches is listed without
                        // being opened.
                        foldersize += fileInfo.Length;
                        Invoke((MethodInvoker)delegate
                        {
                            string[] row =
                            {
                                fileInfo.Name,
                                folder.Replace(comboBox1.Text, string.Empty),
                                Strings.BytesToReadable(fileInfo.Length, false, true),
                                fileInfo.LastWriteTime.ToString()
                            };

                            dataGridView1.AddRow(row, 2, fileInfo.Length, 3, (long)Date.DateToUnixTime(fileInfo.LastWriteTime));
                            UpdateStatus(true, fileInfo.FullName);
                        });
                    }
                }
            }
            catch
            {
                // Stop an exception taking down the app when opening a folder the user doesn't have permissions for
            }

            // With subfolder search off, only the starting folder is scanned, and the top-level
            // call returns the status to idle.
            if (!checkBox1.Checked)
            {
                if (toplevel) Invoke((MethodInvoker)delegate { UpdateStatus(false, string.Empty); });
                return;
            }

            try
            {
                // Get all folders in directory
                string[] subs = Files.SortedDirs(folder, string.Empty);
                for (int i = 0; i < subs.Length; i++)
                {
                    SearchFolder(subs[i], false);
                    if (!fileNameMetaRegexExt.ValidRegex) break; // The whole search is invalid
                }
            }
            catch
            {
                // Stop an exception taking down the app when opening a folder the user doesn't have permissions for
            }

            // Only the outermost call resets the status, so nested calls do not show idle partway
            // through a search.
            if (toplevel) Invoke((MethodInvoker)delegate { UpdateStatus(false, string.Empty); });
        }

        /// <summary>
        /// Updates the history dropdown lists
        /// </summary>
        private void UpdateLogHistory()
        {
            // Update comboBox1 item lists
            comboBox1.UpdateHistory(LogHistory, comboBox1.Text.Trim());
            // Update comboBox3 item lists
            comboBox3.UpdateHistory(LogFileHistory, comboBox3.Text.Trim());
            // Update comboBox2 item lists
            comboBox2.UpdateHistory(LogTextHistory, comboBox2.Text.Trim());
        }

        private void DataGridView1SelectionChanged(object sender, EventArgs e)
        {
            // Merge needs at least two selected rows, Delete at least one, and View, Rename and
            // Edit exactly one.
            button3.Enabled = dataGridView1.SelectedRows.Count == 1;
            button5.Enabled = dataGridView1.SelectedRows.Count == 1;
            button6.Enabled = dataGridView1.SelectedRows.Count > 0;
            button4.Enabled = dataGridView1.SelectedRows.Count == 1;
            button8.Enabled = dataGridView1.SelectedRows.Count > 1;
        }

        /// <summary>
        /// Wheel events on the form are passed to the grid: positive Delta scrolls up, negative
        /// down, and zero or an empty grid does nothing.
        /// </summary>
        private void LogFormMouseWheel(object sender, MouseEventArgs e)
        {
            // Scroll data view if it has items
            if (dataGridView1.Rows.Count > 0)
            {
                if (e.Delta > 0)
                {
                    dataGridView1.MouseScrollUp();
                }
                else if (e.Delta < 0)
                {
                    dataGridView1.MouseScrollDown();
                }
            }
        }
        #endregion

        #region Button events

        private void Button1Click(object sender, EventArgs e)
        {
            // The picker starts in the folder box's path, or in Program.ConfDir when that is empty
            // or missing; choosing a folder only sets the text and starts no search.
            string text = comboBox1.Text.Trim();
            using (CustomFolderBrowserDialog folderDialog = new())
            {
                folderDialog.Title = Language.ChooseLogFolder;
                if (string.IsNullOrEmpty(text))
                {
                    text = Program.ConfDir;
                }
                else if (!Directory.Exists(text))
                {
                    text = Program.ConfDir;
                }

                folderDialog.InitialFolder = text;
                folderDialog.DefaultFolder = Program.ConfDir;
                if (folderDialog.ShowDialog(MainForm.GetTopForm(this)) == DialogResult.OK)
                {
                    comboBox1.Text = folderDialog.SelectedFolder;
                }
            }
        }

        /// <summary>
        /// Rebuilds the selected file's path, reuses or creates the viewer (restoring it if
        /// minimized), and passes the search text so the viewer can mark matches.
        /// </summary>
        private void Button3Click(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRow == null) return;
            CustomDataGrid.CustomRow row = dataGridView1.SelectedRow;
            string file = row.Cells[0].Text;
            string curr = row.Cells[1].Text;
            string curFile = Files.Combine(comboBox1.Text, curr, file);

            bool open = viewLogForm != null;
            if (!open) viewLogForm = new ViewLogForm();
            else if (viewLogForm.WindowState == FormWindowState.Minimized) viewLogForm.Restore();

            var txt = comboBox2.Text;
            // Regex mode is also turned on whenever the text contains '*', because the wildcard is
            // converted below, e.g. "err*" becomes "err.*".
            var regex = useTextRegex.Checked || txt.IndexOf("*", StringComparison.Ordinal) > -1;

            // Handle * wildcard in normal searches
            if (!useTextRegex.Checked && txt.IndexOf("*", StringComparison.Ordinal) > -1)
            {
                txt = Regex.Escape(txt).Replace(@"\*", ".*");

                // Match items followed by a space, and end of string wildcards
                txt = txt.Replace(@"&\ ", @"[^ ]+\ ");
                txt = txt.Replace(@"&$", @"[^ ]+$");
                txt = txt.Replace(@"\?", ".");
            }

            // Passes the Exact setting through as given, along with the translated text and regex
            // flag.
            viewLogForm.ShowLog(curFile, txt, regex, useTextExact.Checked, -1);
            // A new viewer is shown; an existing one is only brought to the front.
            if (!open) viewLogForm.Show();
            else viewLogForm.Activate();
        }

        private void Button2Click(object sender, EventArgs e)
        {
            Search();
        }

        /// <summary>
        /// Renames the first selected file within its own folder to the name typed in the popup,
        /// then searches again so the grid reflects the disk.
        /// </summary>
        private void Button5Click(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRows.Count <= 0) return;
            var file = dataGridView1.SelectedRows[0].Cells[0].Text;
            var folder = dataGridView1.SelectedRows[0].Cells[1].Text;

            // The popup is stored in MainForm.Popup and disposed by the using block; the typed
            // name is read back from the main form's PopupString.
            using (MainForm.Popup = new Popup(this, Language.Rename, Language.Rename, file, "e", new List<string>()))
            {
                // Ensure file can be renamed before doing anything
                if (MainForm.Popup.ShowDialog(MainForm.GetTopForm(this)) != DialogResult.OK) return;
                // Cancel or empty means we didn't type anything
                if (string.IsNullOrEmpty(Options.Options.MainForm.PopupString) &&
                    !Strings.Compare(Options.Options.MainForm.PopupString, file, false)) return;
                var source = Files.Combine(comboBox1.Text, folder, file);
                var dest = Files.Combine(comboBox1.Text, folder, Options.Options.MainForm.PopupString);
                try
                {
                    // Failures such as an existing target name are logged and reported, and the
                    // search below still runs.
                    File.Move(source, dest);
                }
                catch (Exception ex) {
                    Tools.SDebug($"Rename log: {ex.Message}");
                    RtlAwareBox.Show(this, string.Format(Language.ErrorRenameFile, ex.Message), Language.Error,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Search();
            }
        }

        /// <summary>
        /// After confirmation, each selected file is moved to the recycle bin and its byte length
        /// (the column-2 numeric key) is taken off the total.
        /// </summary>
        private void DeleteClick(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRows.Count <= 0) return;
            if (RtlAwareBox.Show(this, Language.Areyousureyouwanttodeletetheselectedfiles, Language.Delete, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
            for (int i = 0, l = dataGridView1.SelectedRows.Count; i < l; i++)
            {
                var file = dataGridView1.SelectedRows[i].Cells[0].Text;
                var folder = dataGridView1.SelectedRows[i].Cells[1].Text;
                FileOperation.MoveToRecycleBin(Files.Combine(comboBox1.Text, folder, file));
                foldersize -= dataGridView1.SelectedRows[i].Cells[2].Numeric;
            }

            // Remove row data
            CustomDataGrid.CustomRow[] items = new CustomDataGrid.CustomRow[dataGridView1.SelectedRows.Count];
            // Rows are copied into an array first, because removing them changes SelectedRows
            // while it is being walked.
            dataGridView1.SelectedRows.CopyTo(items);
            foreach (CustomDataGrid.CustomRow row in items) dataGridView1.RemoveRow(row);
            UpdateStatus(false, string.Empty);
        }

        private void Button7Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the first selected row's file in the configured external editor.
        /// </summary>
        private void Button4Click(object sender, EventArgs e)
        {
            // Open the selected log in the external editor
            if (dataGridView1.SelectedRows.Count <= 0) return;
            var file = dataGridView1.SelectedRows[0].Cells[0].Text;
            var folder = dataGridView1.SelectedRows[0].Cells[1].Text;
            Files.OpenExternalLogEditor(Files.Combine(comboBox1.Text, folder, file));
        }

        /// <summary>
        /// Collects the full path of every selected row, reverses the order, hands the list to
        /// MergeFiles, and searches again if the dialog returns OK.
        /// </summary>
        private void Button8Click(object sender, EventArgs e)
        {
            // Merge selected log files
            string[] files = new string[dataGridView1.SelectedRows.Count];
            for (int i = 0; i < dataGridView1.SelectedRows.Count; i++)
            {
                var file = dataGridView1.SelectedRows[i].Cells[0].Text;
                var folder = dataGridView1.SelectedRows[i].Cells[1].Text;
                files[i] = Files.Combine(comboBox1.Text, folder, file);
            }

            Array.Reverse(files);
            using (MergeFiles merge = new(files))
            {
                if (merge.ShowDialog(MainForm.GetTopForm(this)) == DialogResult.OK)
                {
                    Search();
                }
            }
        }

        /// <summary>
        /// Shift-click opens the online help page in a browser; a plain click runs the help alias
        /// with "Logs Dialog" in the current window.
        /// </summary>
        private void HelpButton1OnClick(object sender, EventArgs e)
        {
            if (ModifierKeys == Keys.Shift)
            {
                // Launch wiki in browser
                Files.OpenLink("https://dev.example/projects/chatclient/wiki/Logs_Dialog");
            }
            else
            {
                // Launch internal help
                Scripting.ExecuteAlias("/!.help " + @"Logs_Dialog".Replace("_", " "), WindowControl.SelectedWindow, null, 0, false, false, false);
            }
        }
        #endregion

        #region Designer

        private IContainer components;
        private Label label1;
        private CustomComboBox comboBox1;
        private CustomButton button1;
        private CustomCheckBox checkBox1;
        private Label label2;
        private CustomComboBox comboBox2;
        private CustomButton button2;
        private CustomDataGrid dataGridView1;
        private CustomButton button3;
        private CustomButton button5;
        private CustomButton button6;
        private CustomButton button7;
        private Label label3;
        private CustomComboBox comboBox3;
        private CustomButton button4;
        private CustomCheckBox useTextRegex;
        private Label label4;
        private CustomButton button8;
        private CustomCheckBox useTextExact;
        private TableLayoutPanel tableLayoutPanel2;
        private HelpButton helpButton1;
        private TableLayoutPanel tableLayoutPanel3;
        private CustomCheckBox useFilenameExact;
        private CustomCheckBox useFilenameRegex;

        /// <summary>
        /// Builds the layout: checkBox1 starts checked but the constructor overwrites it, and the
        /// selection buttons start disabled. AcceptButton makes Enter search, CancelButton makes
        /// Escape close, and KeyPreview lets OnKeyDown see keys before the child controls.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            button1 = new CustomButton();
            checkBox1 = new CustomCheckBox();
            label2 = new Label();
            button2 = new CustomButton();
            button3 = new CustomButton();
            button5 = new CustomButton();
            button6 = new CustomButton();
            button7 = new CustomButton();
            label3 = new Label();
            button4 = new CustomButton();
            useTextRegex = new CustomCheckBox();
            label4 = new Label();
            button8 = new CustomButton();
            comboBox3 = new CustomComboBox();
            comboBox2 = new CustomComboBox();
            comboBox1 = new CustomComboBox();
            useTextExact = new CustomCheckBox();
            tableLayoutPanel2 = new TableLayoutPanel();
            tableLayoutPanel3 = new TableLayoutPanel();
            useFilenameExact = new CustomCheckBox();
            useFilenameRegex = new CustomCheckBox();
            helpButton1 = new HelpButton();
            dataGridView1 = new CustomDataGrid();
            tableLayoutPanel2.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            SuspendLayout();

            // label1
            label1.Anchor = AnchorStyles.Left;
            label1.AutoSize = true;
            label1.Location = new Point(3, 0);
            label1.Name = "label1";
            label1.Size = new Size(0, 13);
            label1.TabIndex = 0;

            // button1
            button1.Location = new Point(353, 3);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 2;
            button1.UseVisualStyleBackColor = true;
            button1.Click += Button1Click;

            // checkBox1
            checkBox1.AutoSize = true;
            checkBox1.Checked = true;
            checkBox1.CheckState = CheckState.Checked;
            checkBox1.Location = new Point(9, 32);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(15, 14);
            checkBox1.TabIndex = 3;
            checkBox1.UseVisualStyleBackColor = true;

            // label2
            label2.Anchor = AnchorStyles.Left;
            label2.AutoSize = true;
            label2.Location = new Point(3, 76);
            label2.Name = "label2";
            label2.Size = new Size(0, 13);
            label2.TabIndex = 8;

            // button2
            button2.Location = new Point(353, 79);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 10;
            button2.UseVisualStyleBackColor = true;
            button2.Click += Button2Click;

            // button3
            button3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button3.Enabled = false;
            button3.Location = new Point(572, 132);
            button3.Name = "button3";
            button3.Size = new Size(75, 23);
            button3.TabIndex = 2;
            button3.UseVisualStyleBackColor = true;
            button3.Click += Button3Click;

            // button5
            button5.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button5.Enabled = false;
            button5.Location = new Point(572, 219);
            button5.Name = "button5";
            button5.Size = new Size(75, 23);
            button5.TabIndex = 5;
            button5.UseVisualStyleBackColor = true;
            button5.Click += Button5Click;

            // button6
            button6.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button6.Enabled = false;
            button6.Location = new Point(572, 248);
            button6.Name = "button6";
            button6.Size = new Size(75, 23);
            button6.TabIndex = 6;
            button6.UseVisualStyleBackColor = true;
            button6.Click += DeleteClick;

            // button7
            button7.DialogResult = DialogResult.Cancel;
            button7.Location = new Point(3, 3);
            button7.Name = "button7";
            button7.Size = new Size(75, 23);
            button7.TabIndex = 0;
            button7.UseVisualStyleBackColor = true;
            button7.Click += Button7Click;

            // label3
            label3.Anchor = AnchorStyles.Left;
            label3.AutoSize = true;
            label3.Location = new Point(3, 49);
            label3.Name = "label3";
            label3.Size = new Size(0, 13);
            label3.TabIndex = 4;

            // button4
            button4.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button4.Enabled = false;
            button4.Location = new Point(572, 161);
            button4.Name = "button4";
            button4.Size = new Size(75, 23);
            button4.TabIndex = 3;
            button4.UseVisualStyleBackColor = true;
            button4.Click += Button4Click;

            // useTextRegex
            useTextRegex.AutoSize = true;
            useTextRegex.Location = new Point(531, 79);
            useTextRegex.Name = "useTextRegex";
            useTextRegex.Size = new Size(15, 14);
            useTextRegex.TabIndex = 12;
            useTextRegex.UseVisualStyleBackColor = true;

            // label4
            label4.Anchor = AnchorStyles.Left;
            label4.AutoSize = true;
            label4.Location = new Point(109, 8);
            label4.Name = "label4";
            label4.Size = new Size(0, 13);
            label4.TabIndex = 2;

            // button8
            button8.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button8.Enabled = false;
            button8.Location = new Point(572, 190);
            button8.Name = "button8";
            button8.Size = new Size(75, 23);
            button8.TabIndex = 4;
            button8.UseVisualStyleBackColor = true;
            button8.Click += Button8Click;

            // comboBox3
            comboBox3.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            comboBox3.AutoCompleteSource = AutoCompleteSource.ListItems;
            comboBox3.Dock = DockStyle.Fill;
            comboBox3.Location = new Point(9, 52);
            comboBox3.Name = "comboBox3";
            comboBox3.Size = new Size(338, 21);
            comboBox3.TabIndex = 5;

            // comboBox2
            comboBox2.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            comboBox2.AutoCompleteSource = AutoCompleteSource.ListItems;
            comboBox2.Dock = DockStyle.Fill;
            comboBox2.Location = new Point(9, 79);
            comboBox2.Name = "comboBox2";
            comboBox2.Size = new Size(338, 21);
            comboBox2.TabIndex = 9;

            // comboBox1
            comboBox1.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            comboBox1.AutoCompleteSource = AutoCompleteSource.ListItems;
            comboBox1.Dock = DockStyle.Fill;
            comboBox1.Location = new Point(9, 3);
            comboBox1.Name = "comboBox1";
            comboBox1.Size = new Size(338, 21);
            comboBox1.TabIndex = 1;

            // useTextExact
            useTextExact.AutoSize = true;
            useTextExact.Location = new Point(434, 79);
            useTextExact.Name = "useTextExact";
            useTextExact.Size = new Size(91, 17);
            useTextExact.TabIndex = 11;
            useTextExact.Text = "useTextExact";
            useTextExact.UseVisualStyleBackColor = true;

            // tableLayoutPanel2
            tableLayoutPanel2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            tableLayoutPanel2.ColumnCount = 3;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.Controls.Add(label4, 2, 0);
            tableLayoutPanel2.Controls.Add(helpButton1, 1, 0);
            tableLayoutPanel2.Controls.Add(button7, 0, 0);
            tableLayoutPanel2.Location = new Point(16, 337);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new RowStyle());
            tableLayoutPanel2.Size = new Size(549, 25);
            tableLayoutPanel2.TabIndex = 7;

            // helpButton1
            helpButton1.Cursor = Cursors.Hand;
            helpButton1.FlatAppearance.BorderSize = 0;
            helpButton1.FlatAppearance.CheckedBackColor = Color.Transparent;
            helpButton1.FlatAppearance.MouseDownBackColor = Color.Transparent;
            helpButton1.FlatAppearance.MouseOverBackColor = Color.Transparent;
            helpButton1.FlatStyle = FlatStyle.Flat;
            helpButton1.Location = new Point(81, 0);
            helpButton1.Margin = new Padding(0);
            helpButton1.Name = "helpButton1";
            helpButton1.Padding = new Padding(0, 0, 0, 2);
            helpButton1.Size = new Size(25, 25);
            helpButton1.TabIndex = 1;
            helpButton1.UseVisualStyleBackColor = true;
            helpButton1.Click += HelpButton1OnClick;

            // tableLayoutPanel3
            tableLayoutPanel3.ColumnCount = 5;
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel3.Controls.Add(useTextRegex, 4, 3);
            tableLayoutPanel3.Controls.Add(label1, 0, 0);
            tableLayoutPanel3.Controls.Add(useTextExact, 3, 3);
            tableLayoutPanel3.Controls.Add(label3, 0, 2);
            tableLayoutPanel3.Controls.Add(label2, 0, 3);
            tableLayoutPanel3.Controls.Add(comboBox1, 1, 0);
            tableLayoutPanel3.Controls.Add(checkBox1, 1, 1);
            tableLayoutPanel3.Controls.Add(comboBox3, 1, 2);
            tableLayoutPanel3.Controls.Add(comboBox2, 1, 3);
            tableLayoutPanel3.Controls.Add(button1, 2, 0);
            tableLayoutPanel3.Controls.Add(button2, 2, 3);
            tableLayoutPanel3.Controls.Add(useFilenameExact, 3, 2);
            tableLayoutPanel3.Controls.Add(useFilenameRegex, 4, 2);
            tableLayoutPanel3.Location = new Point(16, 12);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 4;
            tableLayoutPanel3.RowStyles.Add(new RowStyle());
            tableLayoutPanel3.RowStyles.Add(new RowStyle());
            tableLayoutPanel3.RowStyles.Add(new RowStyle());
            tableLayoutPanel3.RowStyles.Add(new RowStyle());
            tableLayoutPanel3.Size = new Size(549, 107);
            tableLayoutPanel3.TabIndex = 0;

            // useFilenameExact
            useFilenameExact.AutoSize = true;
            useFilenameExact.Location = new Point(434, 52);
            useFilenameExact.Name = "useFilenameExact";
            useFilenameExact.Size = new Size(15, 14);
            useFilenameExact.TabIndex = 6;
            useFilenameExact.UseVisualStyleBackColor = true;

            // useFilenameRegex
            useFilenameRegex.AutoSize = true;
            useFilenameRegex.Location = new Point(531, 52);
            useFilenameRegex.Name = "useFilenameRegex";
            useFilenameRegex.Size = new Size(15, 14);
            useFilenameRegex.TabIndex = 7;
            useFilenameRegex.UseVisualStyleBackColor = true;

            // dataGridView1
            dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView1.Location = new Point(16, 133);
            dataGridView1.Name = "dataGridView1";
            dataGridView1.Size = new Size(549, 196);
            dataGridView1.TabIndex = 1;

            // LogForm
            AcceptButton = button2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = button7;
            ClientSize = new Size(653, 368);
            Controls.Add(tableLayoutPanel3);
            Controls.Add(tableLayoutPanel2);
            Controls.Add(button8);
            Controls.Add(button4);
            Controls.Add(button6);
            Controls.Add(button5);
            Controls.Add(button3);
            Controls.Add(dataGridView1);
            KeyPreview = true;
            Name = "LogForm";
            StartPosition = FormStartPosition.Manual;
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            tableLayoutPanel3.ResumeLayout(false);
            tableLayoutPanel3.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
