/*
 * Shows a grid of plugin files with their details and status, and buttons to load, unload and
 * install. LoadPlugins rebuilds the grid from the .dll files in the Plugins folder plus the paths
 * of plugins in both PluginControl lists, and stores each row's full path in its Tag. SelectedFile
 * reads that Tag, and UpdateButtons uses it to enable Load or Unload. Each button handler calls
 * PluginControl and then LoadPlugins, so the grid and buttons follow the new state. On close, the
 * window clears the main form's PluginManager reference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.Options;
using ZensaLix.Plugins;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    /// <summary>
    /// File > Plugins: lists the plugin files in the Plugins folder and the plugins loaded from
    /// elsewhere, with the details of the loaded ones. Plugins are loaded and unloaded through
    /// PluginControl; Install new copies a file into the Plugins folder and loads it.
    /// </summary>
    internal sealed class PluginManager : SavedWindow
    {
        private IContainer components;
        private TopPanel topPanel;
        private DataGridView dataGridView1;
        private DataGridViewTextBoxColumn fileColumn;
        private DataGridViewTextBoxColumn nameColumn;
        private DataGridViewTextBoxColumn authorColumn;
        private DataGridViewTextBoxColumn versionColumn;
        private DataGridViewTextBoxColumn descriptionColumn;
        private DataGridViewTextBoxColumn statusColumn;
        private Panel panel1;
        private CustomButton button1;
        private CustomButton button2;
        private CustomButton button3;
        private CustomButton button4;

        /// <summary>
        /// The Plugins subfolder of the configuration folder; installing creates it when missing.
        /// </summary>
        private static string PluginFolder => Files.Combine(Program.ConfDir, "Plugins");

        internal PluginManager()
        {
            InitializeComponent();

            SavedWindowType = WindowTypeEnum.PluginManager;
            Name = "\u0003plugins|";
            Icon = Icons.MainIcon;
            Text = Constants.AppTitleName + Language.Plugins;
            topPanel.Tag = Language.Plugins;
            fileColumn.HeaderText = Language.FileName;
            nameColumn.HeaderText = Language.Name;
            authorColumn.HeaderText = Language.Author;
            versionColumn.HeaderText = Language.Version;
            descriptionColumn.HeaderText = Language.Description;
            statusColumn.HeaderText = Language.Status;
            button1.Text = Language.Load;
            button2.Text = Language.Unload;
            button3.Text = Language.InstallNew;
            button4.Text = Language.Close;
            // KeyPreview lets the form see key presses before the focused control and passes them
            // to the shared GlobalKeyDown handler.
            KeyPreview = true;
            KeyDown += EventHandlers.GlobalKeyDown.Down;

            // Saved settings are applied before the grid is filled. The topmost flag is applied
            // only once the window is shown.
            LoadSettings(Options.Options.MainForm, Options.Options.PluginsDesktop);
            LoadPlugins();
            Shown += (sender, args) => { TopMost = Strings.CheckTopMost(Options.Options.MainForm); };

            SetDarkModeColors();

            // Unless PluginsDesktop is set, the main form owns the window and it stays out of the
            // taskbar, so it stays above the main form and minimizes with it.
            if (!Options.Options.PluginsDesktop)
            {
                Owner = Options.Options.MainForm;
                ShowInTaskbar = false;
            }
        }

        internal TopPanel TopPanel => topPanel;

        /// <summary>
        /// Fills the list again: every .dll in the Plugins folder and every loaded plugin file,
        /// each with the details of the plugins loaded from it.
        /// </summary>
        internal void LoadPlugins()
        {
            // Remembers the selected path so the same row can be selected again after the rows are
            // cleared and rebuilt.
            var selected = dataGridView1.SelectedRows.Count > 0 ? dataGridView1.SelectedRows[0].Tag as string : null;
            dataGridView1.Rows.Clear();

            var files = new List<string>();
            // A missing folder is no error; only loaded plugins are listed then.
            if (Directory.Exists(PluginFolder))
            {
                foreach (var file in Directory.GetFiles(PluginFolder, "*.dll"))
                    files.Add(file);
            }
            // Loaded plugins from outside the folder are listed too. A path already in the list,
            // as judged by Strings.Compare, is skipped, so each file enters this list once.
            foreach (var plugin in PluginControl.LoadedPlugins)
            {
                if (!files.Exists(f => Strings.Compare(f, plugin.AssemblyPath, true)))
                    files.Add(plugin.AssemblyPath);
            }
            foreach (var plugin in PluginControl.LoadedPluginsv2)
            {
                if (!files.Exists(f => Strings.Compare(f, plugin.AssemblyPath, true)))
                    files.Add(plugin.AssemblyPath);
            }

            // One file can give several rows, one for each plugin loaded from it across both
            // lists. For example, a .dll with two loaded plugins gives two Loaded rows with the
            // same Tag, and a file with none gives a single Unloaded row.
            foreach (var file in files)
            {
                var loaded = false;
                foreach (var plugin in PluginControl.LoadedPlugins)
                {
                    if (!Strings.Compare(plugin.AssemblyPath, file, true))
                        continue;
                    AddRow(file, plugin.Instance.Name, plugin.Instance.Author, plugin.Instance.Version, plugin.Instance.Description);
                    loaded = true;
                }
                // Entries of LoadedPluginsv2 expose their details under Plugin-prefixed names, so
                // they need their own loop.
                foreach (var plugin in PluginControl.LoadedPluginsv2)
                {
                    if (!Strings.Compare(plugin.AssemblyPath, file, true))
                        continue;
                    AddRow(file, plugin.Instance.PluginName, plugin.Instance.PluginAuthor, plugin.Instance.PluginVersion, plugin.Instance.PluginDescription);
                    loaded = true;
                }
                if (!loaded)
                {
                    var index = dataGridView1.Rows.Add(Path.GetFileName(file), string.Empty, string.Empty, string.Empty, string.Empty, Language.Unloaded);
                    dataGridView1.Rows[index].Tag = file;
                }
            }

            // Clears any selection made while rows were added, then selects the first row whose
            // Tag matches the remembered path. If none matches, no row is selected and both Load
            // and Unload end up disabled.
            dataGridView1.ClearSelection();
            for (var i = 0; i < dataGridView1.Rows.Count; i++)
            {
                if (selected != null && Strings.Compare(dataGridView1.Rows[i].Tag as string, selected, true))
                {
                    dataGridView1.Rows[i].Selected = true;
                    break;
                }
            }
            UpdateButtons();
        }

        private void AddRow(string file, string name, string author, string version, string description)
        {
            var index = dataGridView1.Rows.Add(Path.GetFileName(file), name, author, version, description, Language.Loaded);
            dataGridView1.Rows[index].Tag = file;
        }

        /// <summary>
        /// The full path in the selected row's Tag, or null with no selection; MultiSelect is off,
        /// so at most one row counts.
        /// </summary>
        private string SelectedFile => dataGridView1.SelectedRows.Count > 0 ? dataGridView1.SelectedRows[0].Tag as string : null;

        private void UpdateButtons()
        {
            var file = SelectedFile;
            // A file counts as loaded when FindPlugin returns an entry for it. Load is enabled
            // only for a selected file that is not loaded, and Unload only for a loaded one.
            var loaded = file != null && PluginControl.FindPlugin(file) != null;
            button1.Enabled = file != null && !loaded;
            button2.Enabled = loaded;
        }

        private void LoadClick(object sender, EventArgs e)
        {
            var file = SelectedFile;
            // Skips a file that FindPlugin already reports as loaded.
            if (file == null || PluginControl.FindPlugin(file) != null)
                return;
            PluginControl.LoadPluginFile(file);
            // LoadPlugins ends with UpdateButtons, so this refreshes both the status column and
            // the buttons.
            LoadPlugins();
        }

        private void UnloadClick(object sender, EventArgs e)
        {
            var file = SelectedFile;
            if (file == null)
                return;
            PluginControl.UnLoadPluginFile(file);
            LoadPlugins();
        }

        private void InstallClick(object sender, EventArgs e)
        {
            // A null or empty result stops the install.
            var source = Choose.SelectFile(this, Program.ConfDir, Language.Plugins, Language.Plugin + " (*.dll)|*.dll", null);
            if (string.IsNullOrEmpty(source))
                return;

            // The copy keeps the source file name, so a chosen Foo.dll becomes Foo.dll in the
            // Plugins folder.
            var target = Files.Combine(PluginFolder, Path.GetFileName(source));
            try
            {
                if (!Directory.Exists(PluginFolder))
                    Directory.CreateDirectory(PluginFolder);
                // The copy is skipped when the source already is the target. With overwrite false,
                // File.Copy throws if a file of that name exists, which lands in the catch.
                if (!Strings.Compare(source, target, true))
                    File.Copy(source, target, false);
            }
            catch (Exception ex)
            {
                // A failure while creating the folder or copying shows the message and ends the
                // install with nothing loaded.
                RtlAwareBox.Show(this, string.Format(Language.ThereWasAnErrorInstallingThePlugin0, ex.Message), Language.Error,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Loads only if no plugin from that path is loaded yet. The info box appears only when
            // LoadPluginFile returns true, and the grid is rebuilt either way.
            if (PluginControl.FindPlugin(target) == null && PluginControl.LoadPluginFile(target))
                RtlAwareBox.Show(this, Language.PluginWasInstalledAndLoaded, Language.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
            LoadPlugins();
        }

        private void CloseClick(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Options.Options.MainForm.PluginManager = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid is read-only, selects whole rows and one at a time, and gives the description
        /// column the spare width; each selection change reruns UpdateButtons. The grid is added
        /// before the docked panels, so it fills only the space they leave. Close is the
        /// CancelButton, so Escape closes the window, and it is anchored right to keep to the edge
        /// on resize.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            topPanel = new TopPanel();
            dataGridView1 = new DataGridView();
            fileColumn = new DataGridViewTextBoxColumn();
            nameColumn = new DataGridViewTextBoxColumn();
            authorColumn = new DataGridViewTextBoxColumn();
            versionColumn = new DataGridViewTextBoxColumn();
            descriptionColumn = new DataGridViewTextBoxColumn();
            statusColumn = new DataGridViewTextBoxColumn();
            panel1 = new Panel();
            button1 = new CustomButton();
            button2 = new CustomButton();
            button3 = new CustomButton();
            button4 = new CustomButton();
            ((ISupportInitialize)dataGridView1).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // topPanel
            // 
            topPanel.Dock = DockStyle.Top;
            topPanel.Location = new Point(0, 0);
            topPanel.Name = "topPanel";
            topPanel.Size = new Size(640, 30);
            topPanel.TabIndex = 0;
            // 
            // columns
            // 
            fileColumn.Name = "fileColumn";
            fileColumn.Width = 120;
            nameColumn.Name = "nameColumn";
            nameColumn.Width = 110;
            authorColumn.Name = "authorColumn";
            authorColumn.Width = 90;
            versionColumn.Name = "versionColumn";
            versionColumn.Width = 60;
            descriptionColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            descriptionColumn.Name = "descriptionColumn";
            statusColumn.Name = "statusColumn";
            statusColumn.Width = 70;
            // 
            // dataGridView1
            // 
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.AllowUserToResizeRows = false;
            dataGridView1.Columns.AddRange(new DataGridViewColumn[] { fileColumn, nameColumn, authorColumn, versionColumn, descriptionColumn, statusColumn });
            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.MultiSelect = false;
            dataGridView1.Name = "dataGridView1";
            dataGridView1.ReadOnly = true;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.TabIndex = 1;
            dataGridView1.SelectionChanged += (sender, args) => UpdateButtons();
            // 
            // panel1
            // 
            panel1.Controls.Add(button1);
            panel1.Controls.Add(button2);
            panel1.Controls.Add(button3);
            panel1.Controls.Add(button4);
            panel1.Dock = DockStyle.Bottom;
            panel1.Name = "panel1";
            panel1.Size = new Size(640, 35);
            panel1.TabIndex = 2;
            // 
            // buttons
            // 
            button1.Location = new Point(6, 6);
            button1.Name = "button1";
            button1.Size = new Size(90, 23);
            button1.TabIndex = 0;
            button1.Click += LoadClick;
            button2.Location = new Point(102, 6);
            button2.Name = "button2";
            button2.Size = new Size(90, 23);
            button2.TabIndex = 1;
            button2.Click += UnloadClick;
            button3.Location = new Point(198, 6);
            button3.Name = "button3";
            button3.Size = new Size(90, 23);
            button3.TabIndex = 2;
            button3.Click += InstallClick;
            button4.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button4.Location = new Point(544, 6);
            button4.Name = "button4";
            button4.Size = new Size(90, 23);
            button4.TabIndex = 3;
            button4.Click += CloseClick;
            // 
            // PluginManager
            // 
            CancelButton = button4;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(640, 300);
            Controls.Add(dataGridView1);
            Controls.Add(panel1);
            Controls.Add(topPanel);
            MinimumSize = new Size(400, 200);
            StartPosition = FormStartPosition.Manual;
            ((ISupportInitialize)dataGridView1).EndInit();
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
