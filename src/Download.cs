/*
 * Holds the full source text of a separate Windows Forms program as an array of lines, and joins
 * those lines into one string when asked. The embedded program ends running processes whose names
 * start with a fixed prefix. Once its small window is shown, it swaps an update executable found
 * in its own folder into place of the main executable, keeping a backup copy. It then disposes the
 * window and starts the main executable, unless the swap threw. Nothing in this class compiles or
 * runs the text; callers only receive it through GetSource, which rebuilds it on every call.
 */
using System;
using System.Text;

namespace ZensaLix
{
    /// <summary>
    /// Static holder with no state beyond the fixed source lines, so GetSource returns the same
    /// text on every call.
    /// </summary>
    internal static class Download
    {
        private static readonly string[] SourceLines = new string[]
        {
            "using System;",
            "using System.Collections.Generic;",
            "using System.ComponentModel;",
            "using System.Data;",
            "using System.Drawing;",
            "using System.Text;",
            "using System.Windows.Forms;",
            "using System.Web;",
            "using System.IO;",
            "using System.Net;",
            "using System.Threading;",
            "namespace WindowsApplication1",
            "{",
            "    public class Download : Form",
            "    {",
            "        private string Path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);",
            "        [STAThread]",
            "        public static void Main()",
            "        {",
            "            Application.Run(new Download());",
            "        }",
            "        private void CloseOpenWindows()",
            "        {",
            "            try",
            "            {",
            "                System.Diagnostics.Process[] ps = System.Diagnostics.Process.GetProcesses();",
            "                for (int i = 0; i < ps.Length; i++)",
            "                {",
            "                    if (ps[i].ProcessName.ToLower().StartsWith(\"adiirc\") || ps[i].ProcessName.ToLower() == \"adiirc.vshost\")",
            "                    {",
            "                        ps[i].CloseMainWindow();",
            "                        ps[i].Kill();",
            "                        ps[i].WaitForExit();",
            "                    }",
            "                }",
            "            }",
            "            catch { }",
            "        }        ",
            "        public Download()",
            "        {",
            "            CloseOpenWindows();            ",
            "            InitializeComponent();",
            "            this.StartPosition = FormStartPosition.CenterScreen; ",
            "            this.Shown += new EventHandler(DownloadFile);",
            "        }",
            "        private void DownloadFile(object Sender, EventArgs e)",
            "        {",
            "            bool success = false;",
            "            if (File.Exists(Path + \"\\\\upp.exe\"))",
            "            {                    ",
            "                    try",
            "                    {",
            "                        success = true;",
            "                        /*File.Delete(Path + \"\\\\AdiIRC.exe\");",
            "                        File.Move(Path + \"\\\\upp.exe\", Path + \"\\\\AdiIRC.exe\");*/",
            "                        File.Replace(Path + \"\\\\upp.exe\", Path + \"\\\\AdiIRC.exe\", Path + \"\\\\backup.exe\");",
            "                    }",
            "                    catch (Exception err) { ",
            "                        MessageBox.Show(\"Something went wrong, please restart AdiIRC - \" + err.Message);",
            "                        success = false;",
            "                    }",
            "            }",
            "            else",
            "            {",
            "                success = true;",
            "            }",
            "            this.Dispose();",
            "            if (success)",
            "            {",
            "                System.Diagnostics.Process.Start(Path + \"\\\\AdiIRC.exe\");",
            "            }",
            "        }",
            "        private Label label1;",
            "        private System.ComponentModel.IContainer components = null;",
            "        protected override void Dispose(bool disposing)",
            "        {",
            "            if (disposing && (components != null))",
            "            {",
            "                components.Dispose();",
            "            }",
            "            base.Dispose(disposing);",
            "        }",
            "        private void InitializeComponent()",
            "        {",
            "            this.label1 = new System.Windows.Forms.Label();",
            "            this.SuspendLayout();",
            "            // ",
            "            // label1",
            "            // ",
            "            this.label1.AutoSize = true;",
            "            this.label1.Location = new System.Drawing.Point(12, 19);",
            "            this.label1.Name = \"label1\";",
            "            this.label1.Size = new System.Drawing.Size(104, 13);",
            "            this.label1.TabIndex = 0;",
            "            this.label1.Text = \"Performing Update...\";",
            "            // ",
            "            // Download",
            "            // ",
            "            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);",
            "            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;",
            "            this.ClientSize = new System.Drawing.Size(317, 52);",
            "            this.Controls.Add(this.label1);",
            "            this.Enabled = false;",
            "            this.Name = \"Download\";",
            "            this.ShowInTaskbar = false;",
            "            this.Text = \"Update\";",
            "            this.ResumeLayout(false);",
            "            this.PerformLayout();",
            "        }",
            "    }",
            "}"
        };

        /// <summary>
        /// Builds the program text by writing each array element followed by Environment.NewLine,
        /// so the result ends with a line break. For instance, elements "{" and "}" would yield
        /// "{", newline, "}", newline.
        /// </summary>
        public static string GetSource()
        {
            // One builder collects all lines, avoiding a new full string copy for each appended
            // line.
            StringBuilder b = new StringBuilder();
            // Keeps array order, which is the line order of the embedded source.
            foreach (string line in SourceLines)
            {
                // Environment.NewLine is the current platform's separator, so the line endings in
                // the result follow the machine this runs on.
                b.Append(line + Environment.NewLine);
            }
            // The complete text of every line, built fresh from SourceLines.
            return b.ToString();
        }
    }
}
