/*
 * Provides an options tab with controls for the edit box history settings, exposed read-only to
 * the owner, and a button that wipes stored history. Clearing calls ClearHistory on every window
 * in WindowControl.Windows, then deletes the subfolders and files directly under the Cache/History
 * folder in Program.ConfDir. CheckHistory counts what remains there and enables the button only
 * when something does; it runs once at construction and again after each clear. Each deletion
 * failure is logged through Tools.SDebug and skipped, so one item that cannot be deleted does not
 * stop the rest.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Controls.NewTabControl;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.IRC;
namespace ZensaLix.GUI.OptionPanels.EditboxTabs
{
    internal class EditboxHistoryTab : Tab
    {
        private System.ComponentModel.IContainer components;

        internal EditboxHistoryTab()
        {
            AutoScroll = true;
            BackColor = ThemeColors.Control;
            ForeColor = ThemeColors.ControlText;
            InitializeComponent();
            button1.Click += button1_Click;
            label23.Text  = string.Format("{0}:", Language.MaxHistory);
            saveRestoreHistory.Text = Language.SaveAndRestoreHistory;
            button1.Text = Language.Clear;
            // Widens the range to plus or minus int.MaxValue, so any stored int except
            // int.MinValue can be shown; the designer's value of 0 already lies inside it.
            editboxHistory.Minimum  = (decimal)(-int.MaxValue);
            editboxHistory.Maximum = (decimal)int.MaxValue;
            globalHistory.Text = Language.UseGlobalEditboxHistory;
            // Sets the button's starting state, so it is disabled when the cache folder is missing
            // or empty.
            CheckHistory();
        }

        internal CustomNumeric EditboxHistory
        {
            get { return editboxHistory; }
        }

        internal CustomCheckBox GlobalHistory
        {
            get { return globalHistory; }
        }

        internal CustomCheckBox SaveRestoreHistory
        {
            get { return saveRestoreHistory; }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            foreach (FormWindow window in WindowControl.Windows)
            {
                window.ClearHistory();
            }

            // Builds the same path that CheckHistory inspects; both must change together or the
            // button state will not match what was deleted.
            string cachePath = Files.Combine(Program.ConfDir, "Cache");
            cachePath = Files.Combine(cachePath, "History");
            // With no folder only the in-memory histories are cleared, and CheckHistory then
            // disables the button.
            if (Directory.Exists(cachePath))
            {
                try
                {
                    // Subfolders are deleted recursively, so their contents go with them.
                    string[] dirs = Directory.GetDirectories(cachePath);
                    foreach (string dir in dirs)
                    {
                        // The inner try keeps the loop going past an item that fails; the outer
                        // try covers a failure to list the folder at all.
                        try
                        {
                            Directory.Delete(dir, true);
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug("ClearHistoryCache1 " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tools.SDebug("ClearHistoryCache2 " + ex.Message);
                }

                try
                {
                    string[] files = Directory.GetFiles(cachePath);
                    foreach (string file in files)
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            Tools.SDebug("ClearHistoryCache3 " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tools.SDebug("ClearHistoryCache4 " + ex.Message);
                }
            }
            // Recounts afterwards, so the button stays enabled if any item survived deletion.
            CheckHistory();
        }

        /// <summary>
        /// Enables the button when the history cache folder has at least one top-level subfolder or
        /// file; for example, 2 subfolders and 0 files give a count of 2.
        /// </summary>
        private void CheckHistory()
        {
            string cachePath = Files.Combine(Program.ConfDir, "Cache");
            cachePath = Files.Combine(cachePath, "History");
            int has = 0;
            if (Directory.Exists(cachePath))
            {
                try
                {
                    // If listing subfolders fails the count stays 0, but files are still counted.
                    has = Directory.GetDirectories(cachePath).Length;
                }
                catch
                {
                    // ignored
                }

                try
                {
                    has += Directory.GetFiles(cachePath).Length;
                }
                catch
                {
                    // ignored
                }
            }
            button1.Enabled = has > 0;
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.globalHistory = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.saveRestoreHistory = new ZensaLix.GUI.Controls.CustomCheckBox();
            this.tableLayoutPanel8 = new System.Windows.Forms.TableLayoutPanel();
            this.label23 = new System.Windows.Forms.Label();
            this.editboxHistory = new ZensaLix.GUI.Controls.CustomNumeric();
            this.button1 = new ZensaLix.GUI.Controls.CustomButton();
            this.tableLayoutPanel8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.editboxHistory)).BeginInit();
            this.SuspendLayout();
            // 
            // globalHistory
            // 
            this.globalHistory.AutoSize = true;
            this.tableLayoutPanel8.SetColumnSpan(this.globalHistory, 2);
            this.globalHistory.Location = new System.Drawing.Point(3, 3);
            this.globalHistory.Name = "globalHistory";
            this.globalHistory.Size = new System.Drawing.Size(15, 14);
            this.globalHistory.TabIndex = 0;
            this.globalHistory.UseVisualStyleBackColor = true;
            // 
            // saveRestoreHistory
            // 
            this.saveRestoreHistory.AutoSize = true;
            this.tableLayoutPanel8.SetColumnSpan(this.saveRestoreHistory, 2);
            this.saveRestoreHistory.Location = new System.Drawing.Point(3, 23);
            this.saveRestoreHistory.Name = "saveRestoreHistory";
            this.saveRestoreHistory.Size = new System.Drawing.Size(15, 14);
            this.saveRestoreHistory.TabIndex = 1;
            this.saveRestoreHistory.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel8
            // 
            this.tableLayoutPanel8.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel8.AutoSize = true;
            this.tableLayoutPanel8.ColumnCount = 3;
            this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel8.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel8.Controls.Add(this.label23, 0, 2);
            this.tableLayoutPanel8.Controls.Add(this.saveRestoreHistory, 0, 1);
            this.tableLayoutPanel8.Controls.Add(this.editboxHistory, 1, 2);
            this.tableLayoutPanel8.Controls.Add(this.globalHistory, 0, 0);
            this.tableLayoutPanel8.Controls.Add(this.button1, 2, 2);
            this.tableLayoutPanel8.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            this.tableLayoutPanel8.RowCount = 3;
            this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel8.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel8.Size = new System.Drawing.Size(416, 69);
            this.tableLayoutPanel8.TabIndex = 0;
            // 
            // label23
            // 
            this.label23.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(3, 48);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(0, 13);
            this.label23.TabIndex = 2;
            // 
            // editboxHistory
            // 
            this.editboxHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.editboxHistory.Location = new System.Drawing.Point(9, 43);
            this.editboxHistory.Name = "editboxHistory";
            this.editboxHistory.Size = new System.Drawing.Size(323, 20);
            this.editboxHistory.TabIndex = 3;
            this.editboxHistory.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            // 
            // button1
            // 
            this.button1.AutoSize = true;
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(338, 43);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 4;
            this.button1.UseVisualStyleBackColor = true;
            // 
            // EditboxHistoryTab
            // 
            this.Controls.Add(this.tableLayoutPanel8);
            this.Name = "EditboxHistoryTab";
            this.Size = new System.Drawing.Size(416, 71);
            this.tableLayoutPanel8.ResumeLayout(false);
            this.tableLayoutPanel8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.editboxHistory)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CustomCheckBox globalHistory;
        private CustomCheckBox saveRestoreHistory;
        private TableLayoutPanel tableLayoutPanel8;
        private Label label23;
        private CustomNumeric editboxHistory;
        private CustomButton button1;
    }
}
