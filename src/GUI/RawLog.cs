using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Two windows share this form. The raw log lists the debug log and every server on the left
    /// and shows the lines of the one selected: its buffer first, then each line as it is read or
    /// written. The script debugger lists the loaded scripts and shows the script lines run,
    /// as DebugScript receives them.
    /// </summary>
    internal sealed class RawLog : CustomForm
    {
        /// <summary>
        /// Prefix raw log and debug lines with the message timestamp.
        /// </summary>
        internal static bool RawlogTimestamp;

        private const string DebugKey = "\u0003debug";

        private IContainer components;
        private SplitContainer splitContainer1;
        private CustomTreeview2 treebar;
        private Panel panel;

        private readonly bool scriptsDebug;
        private readonly Dictionary<string, TextView> textViews = new Dictionary<string, TextView>(StringComparer.OrdinalIgnoreCase);
        private readonly EventHandler<IRC.Core.ServerEventArgs.ReadLineEventArgs> readLineHandler;
        private readonly EventHandler<IRC.Core.ServerEventArgs.WriteLineEventArgs> writeLineHandler;
        private readonly EventHandler<DebugEventArgs> debugHandler;

        /// <param name="serverWindow">The server window whose log is selected first.</param>
        /// <param name="scriptsDebug">Open the script debugger instead of the raw log.</param>
        internal RawLog(FormWindow serverWindow, bool scriptsDebug)
        {
            this.scriptsDebug = scriptsDebug;

            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = scriptsDebug ? "\u0003debugscripts|" : "\u0003rawlog|";
            Text = Constants.AppTitleName + (scriptsDebug ? Language.DebugScripts : Language.Rawlog);
            KeyPreview = true;
            KeyDown += EventHandlers.GlobalKeyDown.Down;
            treebar.BackColor = ColorOptions.GetRealEventColor(Enums.EventNameColors.Background);
            treebar.ForeColor = ColorOptions.GetRealEventColor(Enums.EventNameColors.Normal);
            treebar.SelectedBackgroundColor = ColorOptions.GetColor(Enums.Color.SelectedTreebarBackground);
            treebar.SelectedTextColor = ColorOptions.GetColor(Enums.Color.SelectedTreebarText);
            treebar.AfterSelect += (sender, args) => ShowNode(args.Node);
            try
            {
                splitContainer1.SplitterDistance = Options.Options.LastRawlogSplit;
            }
            catch
            {
                // A stored distance that doesn't fit keeps the default.
            }

            string selectKey = null;
            if (scriptsDebug)
            {
                for (var i = 0; i < Scripting.LoadedScripts.Count; i++)
                {
                    AddNode(Scripting.LoadedScripts[i], Path.GetFileName(Scripting.LoadedScripts[i]));
                }
            }
            else
            {
                treebar.Add(DebugKey, "Debug");
                foreach (var server in Options.Options.MainForm.IrcCore.Servers.Values)
                {
                    AddServerNode(server);
                }
                if (serverWindow != null && serverWindow.Server != null)
                    selectKey = serverWindow.Server.Name;

                readLineHandler = (sender, e) => AddLiveLine(e.Server, FormatLine(false, e.RawLine, DateTime.Now));
                writeLineHandler = (sender, e) => AddLiveLine(e.Server, FormatLine(true, e.Line, DateTime.Now));
                debugHandler = (sender, e) => AddLiveLine(null, FormatLine(true, e.Line, DateTime.Now));
                Options.Options.MainForm.IrcCore.OnReadLine += readLineHandler;
                Options.Options.MainForm.IrcCore.OnWriteLine += writeLineHandler;
                Tools.OnDebug += debugHandler;
            }

            if (selectKey != null && treebar.Nodes.ContainsKey(selectKey))
                treebar.SelectedNode = treebar.Nodes[selectKey];
            else if (treebar.Nodes.Count > 0)
                treebar.SelectedNode = treebar.Nodes[0];

            StartPosition = FormStartPosition.CenterScreen;
            Shown += (sender, args) => { TopMost = Strings.CheckTopMost(Options.Options.MainForm); };

            SetDarkModeColors();
        }

        /// <summary>
        /// Holds the text views, one per node; only the selected one is visible.
        /// </summary>
        internal Panel Panel => panel;

        internal CustomTreeview2 Treebar => treebar;

        /// <summary>
        /// Show script lines before their identifiers are evaluated too.
        /// </summary>
        internal bool PreEval { get; set; } = true;

        /// <summary>
        /// Show the lines of scripts run by timers.
        /// </summary>
        internal bool Timers { get; set; } = true;

        /// <summary>
        /// An identifier each debug line is passed through as $1; its result is shown instead,
        /// and an empty result hides the line.
        /// </summary>
        internal string Identfier { get; set; } = string.Empty;

        /// <summary>
        /// A script file was loaded; scriptpos is its one-based place in the list, 0 to add it at
        /// the end.
        /// </summary>
        internal void ExternalLoad(string file, int scriptpos)
        {
            if (!treebar.Nodes.ContainsKey(file))
                AddNode(file, Path.GetFileName(file));

            if (scriptpos > 0 && treebar.Nodes.Count > 1)
            {
                scriptpos = Math.Min(scriptpos, treebar.Nodes.Count) - 1;
                var node = treebar.Nodes[file];
                var selected = treebar.SelectedNode;
                treebar.Nodes.Remove(node);
                treebar.Nodes.Insert(scriptpos, node);
                if (selected != null)
                    treebar.SelectedNode = selected;
            }
        }

        /// <summary>
        /// A script file was unloaded; its node and lines go.
        /// </summary>
        internal void ExternalUnload(string file)
        {
            if (!treebar.Nodes.ContainsKey(file))
                return;
            var node = treebar.Nodes[file];
            var next = node == treebar.SelectedNode ? node.NextNode ?? node.PrevNode : null;
            treebar.Nodes.Remove(node);
            if (textViews.ContainsKey(file))
            {
                panel.Controls.Remove(textViews[file]);
                textViews[file].Dispose();
                textViews.Remove(file);
            }
            if (next != null)
                treebar.SelectedNode = next;
        }

        /// <summary>
        /// A script line about to run. evaluated is false for the line as written, before its
        /// identifiers are evaluated.
        /// </summary>
        internal void DebugScript(string text, Script script, int line, bool evaluated)
        {
            if (!scriptsDebug || string.IsNullOrEmpty(text))
                return;
            if (!evaluated && !PreEval)
                return;
            if (script != null && script.BlockDebug)
                return;
            // A timer's command runs with $ctimer set.
            if (!Timers && script != null && script.Variables != null && script.Variables.ContainsKey("$ctimer"))
                return;

            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => DebugScript(text, script, line, evaluated)));
                return;
            }

            if (!string.IsNullOrEmpty(Identfier))
            {
                text = EvaluateIdentifier(text);
                if (string.IsNullOrEmpty(text))
                    return;
            }

            var key = script != null ? script.FullPath : string.Empty;
            if (!treebar.Nodes.ContainsKey(key))
                AddNode(key, string.IsNullOrEmpty(key) ? Language.Editbox : Path.GetFileName(key));
            var textView = GetTextView(key);
            textView.AddLine(Date.FormatTime(RawlogTimestamp, Messages.TimeFormat, DateTime.Now) + "(" + line + ") " + text, 0, false, -1);
        }

        private string EvaluateIdentifier(string text)
        {
            var s = new Script(new CoreScript(string.Empty))
            {
                Message = new[] { text },
                Messagex = new[] { text },
                ParmMessagex = new[] { text },
                Window = WindowControl.SelectedWindow,
                // The identifier's own lines are not debugged again.
                BlockDebug = true
            };
            var identifier = Identfier;
            if (!identifier.EndsWith(")", StringComparison.Ordinal))
                identifier += "($1)";
            var tokens = MetaIdentifiers.ParseIdentifiers(identifier, false, false, s, 0, true);
            return MetaIdentifiers.ExecuteIdentifiers(s, 0, tokens, false);
        }

        private void AddNode(string key, string text)
        {
            treebar.Add(key, text);
        }

        private void AddServerNode(Server server)
        {
            if (!treebar.Nodes.ContainsKey(server.Name))
                treebar.Add(server.Name, string.IsNullOrEmpty(server.Network) ? server.HostTarget : server.Network);
        }

        private static string FormatLine(bool isOut, string line, DateTime time)
        {
            return Date.FormatTime(RawlogTimestamp, Messages.TimeFormat, time) + (isOut ? "-> " : "<- ") + line;
        }

        /// <summary>
        /// A line read, written or logged while the window is open. It goes to its node's text view
        /// once that exists; before that the node's buffer holds it.
        /// </summary>
        private void AddLiveLine(Server server, string text)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)(() => AddLiveLine(server, text)));
                return;
            }

            var key = server != null ? server.Name : DebugKey;
            if (server != null)
                AddServerNode(server);
            if (textViews.ContainsKey(key))
                textViews[key].AddLine(text, 0, false, -1);
        }

        private TextView GetTextView(string key)
        {
            if (textViews.ContainsKey(key))
                return textViews[key];

            var textView = new TextView(TextView.TextViewType.IsRawlog)
            {
                Dock = DockStyle.Fill,
                Visible = false,
                BackColor = ColorOptions.GetRealEventColor(Enums.EventNameColors.Background),
                ForeColor = ColorOptions.GetRealEventColor(Enums.EventNameColors.Normal)
            };
            textView.CreateFont(Messages.MessageFont, Messages.MessageFontSize, Messages.MessageFontStyle);
            panel.Controls.Add(textView);
            textViews.Add(key, textView);

            // The raw log starts with the lines already buffered.
            if (!scriptsDebug)
            {
                SafeList<IrcCore.RawlogLine> buffer = null;
                if (key == DebugKey)
                    buffer = IrcCore.RawlogBuffer;
                else if (Options.Options.MainForm.IrcCore.Servers.ContainsKey(key))
                    buffer = Options.Options.MainForm.IrcCore.Servers[key].RawlogBuffer;
                if (buffer != null)
                {
                    foreach (var rawlogLine in buffer.ToArray())
                    {
                        textView.AddLine(FormatLine(rawlogLine.IsOut, rawlogLine.Line, rawlogLine.Timestamp), 0, false, -1);
                    }
                }
            }
            return textView;
        }

        private void ShowNode(TreebarNode node)
        {
            if (node == null)
                return;
            var textView = GetTextView(node.Name);
            foreach (var view in textViews.Values)
            {
                if (view != textView)
                    view.Visible = false;
            }
            textView.Visible = true;
            textView.BringToFront();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (!scriptsDebug)
            {
                Options.Options.MainForm.IrcCore.OnReadLine -= readLineHandler;
                Options.Options.MainForm.IrcCore.OnWriteLine -= writeLineHandler;
                Tools.OnDebug -= debugHandler;
                Options.Options.MainForm.RawLog = null;
                // Closed with the program, it opens again at the next start.
                if (!MainForm.IsClosing)
                    Files.SaveConfig("Misc", "OpenRawlog", "False");
            }
            else
                Options.Options.MainForm.DebugScripts = null;
            Options.Options.LastRawlogSplit = splitContainer1.SplitterDistance;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            splitContainer1 = new SplitContainer();
            treebar = new CustomTreeview2();
            panel = new Panel();
            ((ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            SuspendLayout();
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.FixedPanel = FixedPanel.Panel1;
            splitContainer1.Location = new Point(0, 0);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Panel1.Controls.Add(treebar);
            splitContainer1.Panel2.Controls.Add(panel);
            splitContainer1.Size = new Size(700, 400);
            splitContainer1.SplitterDistance = 116;
            splitContainer1.TabIndex = 0;
            // 
            // treebar
            // 
            treebar.Dock = DockStyle.Fill;
            treebar.Name = "treebar";
            treebar.TabIndex = 0;
            // 
            // panel
            // 
            panel.Dock = DockStyle.Fill;
            panel.Name = "panel";
            panel.TabIndex = 0;
            // 
            // RawLog
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(700, 400);
            Controls.Add(splitContainer1);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
