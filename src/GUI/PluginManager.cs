/*
 * Lists every .dll in the plugins folder under the run directory in a read-only grid. Name,
 * author, version and description come from the plugin host's loaded instance for that file; when
 * there is none, those cells are blank and the status reads unloaded. The constructor localizes
 * the headers and fills the grid. Installing copies a chosen .dll into that folder, asks the host
 * to load it, and then refills the grid. Closing clears the main form's reference to this window
 * so a new one can be opened later.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using ZensaLix.Types;

namespace ZensaLix.GUI
{
    public sealed class PluginManager : Form
    {
        /// <summary>
        /// Owner form: its PluginManager property is cleared on close, and its TopMost value is
        /// copied so this window stays in the same layer.
        /// </summary>
        private readonly MainForm mainForm;
        private TopPanel panel2;
        private DataGridView dataGridView1;
        private Panel panel1;
        private LinkLabel linkLabel1;
        private Button button3;
        private Button button2;
        private DataGridViewTextBoxColumn column5;
        private DataGridViewTextBoxColumn column4;
        private DataGridViewTextBoxColumn column1;
        private DataGridViewTextBoxColumn column2;
        private DataGridViewTextBoxColumn column3;
        private DataGridViewTextBoxColumn status;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// LoadPlugins must run after InitializeComponent, because it fills dataGridView1, which
        /// exists only once that call has built it.
        /// </summary>
        public PluginManager(MainForm mainForm)
        {
            this.mainForm = mainForm;
            InitializeComponent();
            Text = "AdiIRC - " + Language.Plugins;
            Icon = Properties.Resources.AdiIRC4;
            column5.HeaderText = Language.FileName;
            column4.HeaderText = Language.Name;
            column1.HeaderText = Language.Author;
            column2.HeaderText = Language.Version;
            status.HeaderText = Language.Status;
            column3.HeaderText = Language.Description;
            linkLabel1.Text = Language.GetMorePlugins;
            button3.Text = Language.InstallNew;
            button2.Text = Language.Close;
            TopMost = this.mainForm.TopMost;
            LoadPlugins();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Clearing the owner's reference before the base close lets the main form treat this
            // window as gone and create a fresh instance next time.
            mainForm.PluginManager = null;
            base.OnClosing(e); 
        }

        /// <summary>
        /// Compares file names only, not full paths, and case-sensitively. A host plugin loaded
        /// from any folder matches a listed file with the same name. Returns the first match, or
        /// null when none matches.
        /// </summary>
        private static AvailablePlugin FindPlugin(string fileName)
        {
            foreach (var ap in MainForm.PluginHost.AvailablePlugins)
            {
                if (Path.GetFileName(ap.AssemblyPath) == fileName)
                    return ap;
            }

            return null;
        }

        private static void LinkLabel1LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Tools.OpenLink("http://www.ircclient.example/plugins/");
        }

        private void LoadPlugins()
        {
            // Clearing first keeps repeated calls, such as the one after an install, from
            // duplicating rows. With no plugin host the grid is left empty.
            dataGridView1.Rows.Clear();
            if (MainForm.PluginHost == null)
                return;
            var plugins = Directory.GetFiles(MainForm.RunDir + Path.DirectorySeparatorChar + "plugins");
            foreach (var p in plugins)
            {
                // The extension test ignores case, so a file named PLUGIN.DLL is listed as well.
                if (p.EndsWith(".dll", StringComparison.CurrentCultureIgnoreCase))
                {
                    var fileName = Path.GetFileName(p);
                    var ap = FindPlugin(fileName);
                    // A row shows as loaded only when the host has an entry for the file and that
                    // entry has an instance. Values go in the column order file name, name,
                    // author, version, description, status, and each text cell gets a leading
                    // space.
                    if (ap != null && ap.Instance != null)
                        dataGridView1.Rows.Add(" " + fileName, " " + ap.Instance.Name, " " + ap.Instance.Author, " " + ap.Instance.Version, " " + ap.Instance.Description, Language.Loaded);
                    else
                        dataGridView1.Rows.Add(" " + fileName, " ", " ", " ", " ", Language.Unloaded);
                }
            }
        }

        private void Button2Click(object sender, EventArgs e)
        {
            Close();
        }

        private void Button3Click(object sender, EventArgs e)
        {
            // fileName stays empty unless the copy succeeds; the checks after the dialog use that
            // to decide whether anything is loaded.
            var fileName = string.Empty;
            var ofd = new OpenFileDialog
            {
                Title = Language.LocatePlugin,
                InitialDirectory = Environment.CurrentDirectory,
                Filter = Language.Plugin + " (*.dll)|*.dll",
                DefaultExt = ".dll",
                CheckFileExists = true,
                CheckPathExists = true,
                ValidateNames = true,
            };

            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    fileName = Path.GetFileName(ofd.FileName);
                    if (!Directory.Exists(MainForm.RunDir + Path.DirectorySeparatorChar + "plugins"))
                        Directory.CreateDirectory(MainForm.RunDir + Path.DirectorySeparatorChar + "plugins");
                    // File.Copy is called without overwrite, so it throws when a file of that name
                    // is already in the folder. The catch then shows the error and resets
                    // fileName, so no load is attempted.
                    File.Copy(ofd.FileName, MainForm.RunDir + Path.DirectorySeparatorChar + "plugins" + Path.DirectorySeparatorChar + fileName);
                }
                catch (Exception ex)
                {
                    RtlAwareMessageBox.Show(string.Format(Language.ThereWasAnErrorInstallingThePlugin0, ex.Message), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    fileName = string.Empty;
                }
            }

            ofd.Dispose();
            if (string.IsNullOrEmpty(fileName) || fileName.Length <= 0)
                return;

            // The host may not exist yet, so the main form is asked to create it. If it is still
            // null, the copied file stays on disk without being loaded.
            if (MainForm.PluginHost == null)
                mainForm.InitializePlugins();

            if (MainForm.PluginHost == null)
                return;

            var loaded = MainForm.PluginHost.LoadPlugin(MainForm.RunDir + Path.DirectorySeparatorChar + "plugins" + Path.DirectorySeparatorChar + fileName);
            // The grid is refreshed after LoadPlugin, so the new row shows its state after
            // the load.
            LoadPlugins();
            // When loaded is false, no message is shown here; the refreshed grid is all the user
            // sees.
            if (loaded)
                RtlAwareMessageBox.Show(Language.PluginWasInstalledAndLoaded, Language.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid disallows adding and deleting rows and selects whole rows one at a time. The
        /// bottom panel holds the link and both buttons, and the top panel is docked above the
        /// grid.
        /// </summary>
        private void InitializeComponent()
        {
            dataGridView1 = new DataGridView();
            column5 = new DataGridViewTextBoxColumn();
            column4 = new DataGridViewTextBoxColumn();
            column1 = new DataGridViewTextBoxColumn();
            column2 = new DataGridViewTextBoxColumn();
            column3 = new DataGridViewTextBoxColumn();
            status = new DataGridViewTextBoxColumn();
            panel1 = new Panel();
            linkLabel1 = new LinkLabel();
            button3 = new Button();
            button2 = new Button();
            panel2 = new TopPanel();
            ((System.ComponentModel.ISupportInitialize)dataGridView1).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // dataGridView1
            // 
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.BackgroundColor = Color.White;
            dataGridView1.BorderStyle = BorderStyle.None;
            dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.None;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.Columns.AddRange(new DataGridViewColumn[] { column5, column4, column1, column2, column3, status });
            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.EnableHeadersVisualStyles = false;
            dataGridView1.Location = new Point(0, 29);
            dataGridView1.MultiSelect = false;
            dataGridView1.Name = "dataGridView1";
            dataGridView1.ReadOnly = true;
            dataGridView1.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridView1.RowTemplate.Height = 18;
            dataGridView1.RowTemplate.Resizable = DataGridViewTriState.False;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.ShowCellErrors = false;
            dataGridView1.ShowEditingIcon = false;
            dataGridView1.ShowRowErrors = false;
            dataGridView1.Size = new Size(609, 240);
            dataGridView1.TabIndex = 5;
            // 
            // column5
            // 
            column5.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            column5.Name = "Column5";
            column5.ReadOnly = true;
            // 
            // column4
            // 
            column4.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            column4.Name = "Column4";
            column4.ReadOnly = true;
            // 
            // column1
            // 
            column1.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            column1.Name = "Column1";
            column1.ReadOnly = true;
            column1.Resizable = DataGridViewTriState.True;
            // 
            // column2
            // 
            column2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            column2.Name = "Column2";
            column2.ReadOnly = true;
            column2.Resizable = DataGridViewTriState.True;
            // 
            // column3
            // 
            column3.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            column3.Name = "Column3";
            column3.ReadOnly = true;
            // 
            // status
            // 
            status.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            status.Name = "Status";
            status.ReadOnly = true;
            // 
            // panel1
            // 
            panel1.Controls.Add(linkLabel1);
            panel1.Controls.Add(button3);
            panel1.Controls.Add(button2);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(0, 237);
            panel1.Name = "panel1";
            panel1.Size = new Size(609, 32);
            panel1.TabIndex = 6;
            // 
            // linkLabel1
            // 
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new Point(516, 10);
            linkLabel1.Name = "linkLabel1";
            linkLabel1.Size = new Size(86, 13);
            linkLabel1.TabIndex = 3;
            linkLabel1.TabStop = true;
            linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabel1LinkClicked);
            // 
            // button3
            // 
            button3.Location = new Point(5, 5);
            button3.Name = "button3";
            button3.Size = new Size(75, 23);
            button3.TabIndex = 2;
            button3.UseVisualStyleBackColor = true;
            button3.Click += new EventHandler(Button3Click);
            // 
            // button2
            // 
            button2.Location = new Point(83, 5);
            button2.Name = "button2";
            button2.Size = new Size(75, 23);
            button2.TabIndex = 1;
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(Button2Click);
            // 
            // panel2
            // 
            panel2.BackColor = Color.White;
            panel2.Dock = DockStyle.Top;
            panel2.Location = new Point(0, 0);
            panel2.Name = "panel2";
            panel2.Size = new Size(609, 29);
            panel2.TabIndex = 4;
            panel2.Tag = "Plugins";
            // 
            // PluginManager
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(609, 269);
            Controls.Add(panel1);
            Controls.Add(dataGridView1);
            Controls.Add(panel2);
            Name = "PluginManager";
            StartPosition = FormStartPosition.CenterScreen;
            ((System.ComponentModel.ISupportInitialize)dataGridView1).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
