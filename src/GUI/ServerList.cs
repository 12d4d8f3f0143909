/*
 * Loads the server file into a two-level tree of networks and servers, edits the selected server
 * through a panel of boxes, and writes the file back or connects. Each server line is split on
 * '¦'. The first two fields become the network node and the server node, and the rest is kept as
 * one string in the server node's Tag. Other non-blank lines are set aside. UpdateFields copies
 * the Tag into the boxes, and FieldChanged copies the boxes back into the Tag through BuildRecord,
 * so the tree always holds the current edits. BuildServerList turns the tree into file text.
 * Comparing that text with savedList decides whether closing asks to save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.GUI
{
    /// <summary>
    /// The older server list (servers.ini), shown when the new network list is off. Networks hold
    /// servers; a server node's Tag is its record after the network and label fields: nick,
    /// alternative, username, real name, host, port, autoconnect, channels, commands, password,
    /// encoding and SSL, joined with '¦'. Editing a field updates the selected server; Save writes
    /// the file, keeping its other lines; Connect connects the selected server.
    /// </summary>
    internal sealed class ServerList : SavedWindow
    {
        private IContainer components;
        private TopPanel topPanel;
        private PictureBox pictureBox1;
        private SplitContainer splitContainer1;
        private ServerTreeView treeView1;
        private Label[] labels;
        private TextBoxFix textBox1;
        private TextBoxFix textBox2;
        private TextBoxFix textBox3;
        private TextBoxFix textBox4;
        private TextBoxFix textBox5;
        private TextBoxFix textBox6;
        private TextBoxFix textBox7;
        private TextBoxFix textBox8;
        private TextBoxFix textBox9;
        private TextBoxFix textBox10;
        private TextBoxFix textBox11;
        private CustomCheckBox checkBox1;
        private CustomCheckBox checkBox2;
        private Panel panel1;
        private CustomButton addButton;
        private CustomButton deleteButton;
        private CustomButton connectButton;
        private CustomButton saveButton;
        private CustomButton closeButton;

        /// <summary>
        /// The file as last loaded or saved, to tell whether there are changes to save.
        /// </summary>
        private string savedList = string.Empty;

        /// <summary>
        /// Lines of the file other than server lines, such as history; they are written back.
        /// </summary>
        private readonly List<string> otherLines = new List<string>();

        /// <summary>
        /// Set while UpdateFields fills the boxes. Each assignment there raises FieldChanged, which
        /// would otherwise rebuild the Tag from boxes that are only partly refilled and mix two
        /// servers' values.
        /// </summary>
        private bool loading;

        internal ServerList()
        {
            InitializeComponent();

            SavedWindowType = WindowTypeEnum.ServerList;
            Name = "\u0003serverlist|";
            Icon = Icons.MainIcon;
            try
            {
                pictureBox1.Image = Files.IconToImage(Icons.MainIcon);
            }
            catch
            {
                // No picture.
            }
            Text = Constants.AppTitleName + Language.ServerList;
            topPanel.Tag = Language.ServerList;
            var labelTexts = new[]
            {
                Language.Name, Language.ServerHost, Language.ServerPort, Language.Password, Language.Nick, Language.Alternative,
                Language.Username, Language.Fullname, Language.Jointhesechannels, Language.Commands, Language.Encoding
            };
            // labels[i] sits beside boxes[i] in InitializeComponent, so this text order must match
            // that box order: name, host, port, password, nick, alternative, username, real name,
            // channels, commands, encoding.
            for (var i = 0; i < labels.Length; i++)
            {
                labels[i].Text = labelTexts[i] + ":";
            }
            checkBox1.Text = Language.AutomaticallyConnectToThisServer;
            checkBox2.Text = "SSL";
            addButton.Text = Language.Add;
            deleteButton.Text = Language.Delete;
            connectButton.Text = Language.Connect;
            saveButton.Text = Language.Save;
            closeButton.Text = Language.Close;
            treeView1.ServerList = this;
            KeyPreview = true;
            KeyDown += EventHandlers.GlobalKeyDown.Down;

            LoadServerList();
            // Sets the boxes and the enabled state of the panel and buttons for whatever is
            // selected after loading.
            UpdateFields();

            LoadSettings(Options.Options.MainForm, Options.Options.NetworklistDesktop);
            Shown += (sender, args) =>
            {
                TopMost = Strings.CheckTopMost(Options.Options.MainForm);
                treeView1.Focus();
            };

            SetDarkModeColors();

            // Unless the list lives on the desktop, it is owned by the main form and kept off the
            // taskbar.
            if (!Options.Options.NetworklistDesktop)
            {
                Owner = Options.Options.MainForm;
                ShowInTaskbar = false;
            }
        }

        internal ServerTreeView TreeView1 => treeView1;

        internal TopPanel TopPanel => topPanel;

        internal PictureBox PictureBox => pictureBox1;

        /// <summary>
        /// Server host.
        /// </summary>
        internal TextBoxFix TextBox1 => textBox1;

        /// <summary>
        /// Server port.
        /// </summary>
        internal TextBoxFix TextBox2 => textBox2;

        /// <summary>
        /// Channels joined after connecting, comma-separated.
        /// </summary>
        internal TextBoxFix TextBox3 => textBox3;

        internal TextBoxFix TextBox6 => textBox6;

        internal TextBoxFix TextBox7 => textBox7;

        internal TextBoxFix TextBox8 => textBox8;

        internal TextBoxFix TextBox9 => textBox9;

        /// <summary>
        /// The server's name in the list.
        /// </summary>
        internal TextBoxFix TextBox11 => textBox11;

        /// <summary>
        /// Connect to the server at start-up.
        /// </summary>
        internal CustomCheckBox CheckBox1 => checkBox1;

        /// <summary>
        /// The network node with this name, ignoring case, or null.
        /// </summary>
        internal TreeNode GetNetwork(string name)
        {
            // Only top-level nodes are searched, and those are the networks.
            foreach (TreeNode node in treeView1.Nodes)
            {
                if (Strings.Compare(node.Text, name, true))
                    return node;
            }
            return null;
        }

        private void LoadServerList()
        {
            treeView1.Nodes.Clear();
            otherLines.Clear();
            if (File.Exists(Servers.ServerFile))
            {
                foreach (var line in Files.ReadFile(Servers.ServerFile))
                {
                    var pos = line.IndexOf('=');
                    // Keys are matched by prefix and ignore case, so "Server=" and "servers=" both
                    // count as server lines. Lines without '=' are kept as other lines, and blank
                    // lines are dropped.
                    if (pos < 0 || !line.Substring(0, pos).StartsWith("server", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(line))
                            otherLines.Add(line);
                        continue;
                    }

                    var fields = line.Substring(pos + 1).Split('¦');
                    // A server line needs at least ten fields: network, label and eight of the
                    // record. Shorter lines are skipped and are not added to otherLines, so the
                    // next save leaves them out.
                    if (fields.Length <= 8)
                        continue;
                    // Servers on the same network, compared ignoring case, share one node. A new
                    // network node gets a random Guid as its key.
                    var network = GetNetwork(fields[0]) ?? treeView1.Nodes.Add(Guid.NewGuid().ToString(), fields[0]);
                    // An empty label falls back to fields[6], the host. For
                    // "server=Net¦¦nick¦alt¦user¦real¦irc.example¦6667¦…", the node is shown as
                    // "irc.example".
                    var label = string.IsNullOrEmpty(fields[1]) ? fields[6] : fields[1];
                    var node = network.Nodes.Add(label, label);
                    // Rejoining from index 2 keeps the record's field order, including any fields
                    // beyond the twelve that UpdateFields reads.
                    node.Tag = string.Join("¦", fields, 2, fields.Length - 2);
                }
            }
            treeView1.ExpandAll();
            // The baseline is built from the tree, not taken from the raw file text. Dropped blank
            // lines and reordering therefore do not count as changes when closing.
            savedList = BuildServerList();
        }

        /// <summary>
        /// The file text: the other lines first, then one server line per server node.
        /// </summary>
        private string BuildServerList()
        {
            var sb = new StringBuilder();
            // Other lines are always written first, so on save they move above all server lines.
            foreach (var line in otherLines)
            {
                sb.Append(line);
                sb.Append(Environment.NewLine);
            }
            foreach (TreeNode network in treeView1.Nodes)
            {
                foreach (TreeNode server in network.Nodes)
                {
                    sb.Append("server=");
                    sb.Append(network.Text);
                    sb.Append('¦');
                    sb.Append(server.Text);
                    sb.Append('¦');
                    // A server node whose Tag is not a string takes its record from what the boxes
                    // show at this moment.
                    sb.Append(server.Tag as string ?? BuildRecord());
                    sb.Append(Environment.NewLine);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The selected server's record from the fields.
        /// </summary>
        private string BuildRecord()
        {
            // Record order, by index 0–11: nick, alternative, username, real name, host, port,
            // autoconnect, channels, commands, password, encoding, SSL. UpdateFields reads the
            // same indexes. Host, port and channels are trimmed. An empty encoding is stored as
            // the default encoding's code page number.
            var fields = new[]
            {
                textBox6.Text, textBox7.Text, textBox8.Text, textBox9.Text, textBox1.Text.Trim(), textBox2.Text.Trim(),
                checkBox1.Checked.ToString(), textBox3.Text.Trim(), textBox4.Text, textBox5.Text,
                string.IsNullOrEmpty(textBox10.Text.Trim()) ? ServerOptions.DefaultEncoding.CodePage.ToString() : textBox10.Text.Trim(),
                checkBox2.Checked.ToString()
            };
            for (var i = 0; i < fields.Length; i++)
            {
                // A '¦' typed into a box would add a field boundary and shift every later field,
                // so it is removed.
                fields[i] = fields[i].Replace("¦", string.Empty);
            }
            return string.Join("¦", fields);
        }

        /// <summary>
        /// Only nodes with a parent are servers. A selected network, or no selection, gives null.
        /// </summary>
        private TreeNode SelectedServer => treeView1.SelectedNode != null && treeView1.SelectedNode.Parent != null ? treeView1.SelectedNode : null;

        /// <summary>
        /// Shows the selected server's record in the fields.
        /// </summary>
        private void UpdateFields()
        {
            loading = true;
            var server = SelectedServer;
            // A short record shows empty boxes for its missing fields. A nine-field Tag, for
            // example, leaves the password and encoding boxes empty and SSL unchecked.
            var fields = server != null && server.Tag != null ? server.Tag.ToString().Split('¦') : new string[0];
            Func<int, string> field = i => i < fields.Length ? fields[i] : string.Empty;
            textBox11.Text = server != null ? server.Text : string.Empty;
            textBox6.Text = field(0);
            textBox7.Text = field(1);
            textBox8.Text = field(2);
            textBox9.Text = field(3);
            textBox1.Text = field(4);
            textBox2.Text = field(5);
            // bool.ToString() writes "True", hence the compare that ignores case.
            checkBox1.Checked = Strings.Compare(field(6), "true", true);
            textBox3.Text = field(7);
            textBox4.Text = field(8);
            textBox5.Text = field(9);
            textBox10.Text = field(10);
            checkBox2.Checked = Strings.Compare(field(11), "true", true);
            // Every control in the field panel, labels and check boxes included, is usable only
            // while a server is selected.
            foreach (Control control in splitContainer1.Panel2.Controls)
            {
                control.Enabled = server != null;
            }
            // Delete also works on a network, which removes all of its servers.
            deleteButton.Enabled = treeView1.SelectedNode != null;
            connectButton.Enabled = server != null;
            loading = false;
        }

        private void FieldChanged(object sender, EventArgs e)
        {
            var server = SelectedServer;
            if (loading || server == null)
                return;
            // The label is not part of the record, so renaming changes only the node's text and
            // key and leaves the Tag as it is. '¦' is stripped so the saved line keeps its field
            // count.
            if (sender == textBox11)
            {
                var label = textBox11.Text.Replace("¦", string.Empty);
                server.Text = label;
                server.Name = label;
                return;
            }
            // Any other box or check box rebuilds the whole record from every box, not just the
            // one that changed.
            server.Tag = BuildRecord();
            treeView1.Invalidate();
        }

        private void AddClick(object sender, EventArgs e)
        {
            using (var addServer = new AddServer(this))
            {
                addServer.ShowDialog(this);
            }
        }

        private void DeleteClick(object sender, EventArgs e)
        {
            var node = treeView1.SelectedNode;
            if (node == null)
                return;
            var parent = node.Parent;
            node.Remove();
            // A network goes with its last server.
            if (parent != null && parent.Nodes.Count == 0)
                parent.Remove();
            UpdateFields();
        }

        private void ConnectClick(object sender, EventArgs e)
        {
            var server = SelectedServer;
            // Nothing is connected when the host box is empty or blank.
            if (server == null || string.IsNullOrEmpty(textBox1.Text.Trim()))
                return;

            var port = textBox2.Text.Trim();
            var servers = new List<Networks.NetworkServer>
            {
                new Networks.NetworkServer
                {
                    // The host is lower-cased and trimmed. An empty port falls back to
                    // ServerOptions.DefaultPort.
                    Hostname = textBox1.Text.ToLower().Trim(),
                    Ports = string.IsNullOrEmpty(port) ? ServerOptions.DefaultPort : port,
                    Ssl = checkBox2.Checked,
                    Tls = false
                }
            };
            // Commands are split on '£' and channels on ','. An empty channel box still yields one
            // empty entry.
            var commands = new List<string>(textBox4.Text.Split('£'));
            var channels = new List<string>();
            foreach (var channel in textBox3.Text.Split(','))
            {
                channels.Add(channel.Trim());
            }
            // The connect string is the server's line in the file, as LoadServers passes it.
            var connectString = "server=" + server.Parent.Text + "¦" + server.Text + "¦" + server.Tag;
            Options.Options.MainForm.ConnectWrap(string.Empty, textBox6.Text, textBox7.Text, textBox8.Text, textBox9.Text, textBox5.Text,
                servers, commands, channels, false, Num.ToInt(textBox10.Text, ServerOptions.DefaultEncoding.CodePage), connectString,
                true, false, string.Empty);

            // Closing here still goes through OnClosing, so unsaved changes are still offered for
            // saving.
            if (ServerOptions.CloseServerlistConnect)
                Close();
        }

        private void SaveClick(object sender, EventArgs e)
        {
            var list = BuildServerList();
            Files.SaveServerList(list);
            // Moving the baseline to what was written keeps closing from asking again.
            savedList = list;
        }

        private void CloseClick(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            var list = BuildServerList();
            // Only the rebuilt text is compared. Editing a field and then typing the old value
            // back restores the same text, so no prompt appears. Cancel keeps the window open, and
            // No closes without writing.
            if (list != savedList)
            {
                var result = RtlAwareBox.Show(this, Language.DoYouWantToSaveServer, Language.Warning, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                if (result == DialogResult.Yes)
                    Files.SaveServerList(list);
            }
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The main form's reference to this window is cleared once it has closed.
            Options.Options.MainForm.ServerList = null;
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
        /// Builds the layout. Eleven label and box rows are placed 26 pixels apart from y = 8, so
        /// the last row sits at 268 and the two check boxes follow at 296 and 318. Every box and
        /// check box is wired to FieldChanged, and selecting a tree node runs UpdateFields.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            topPanel = new TopPanel();
            pictureBox1 = new PictureBox();
            splitContainer1 = new SplitContainer();
            treeView1 = new ServerTreeView();
            labels = new Label[11];
            textBox1 = new TextBoxFix();
            textBox2 = new TextBoxFix();
            textBox3 = new TextBoxFix();
            textBox4 = new TextBoxFix();
            textBox5 = new TextBoxFix();
            textBox6 = new TextBoxFix();
            textBox7 = new TextBoxFix();
            textBox8 = new TextBoxFix();
            textBox9 = new TextBoxFix();
            textBox10 = new TextBoxFix();
            textBox11 = new TextBoxFix();
            checkBox1 = new CustomCheckBox();
            checkBox2 = new CustomCheckBox();
            panel1 = new Panel();
            addButton = new CustomButton();
            deleteButton = new CustomButton();
            connectButton = new CustomButton();
            saveButton = new CustomButton();
            closeButton = new CustomButton();
            ((ISupportInitialize)pictureBox1).BeginInit();
            ((ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            topPanel.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // topPanel
            // 
            topPanel.Controls.Add(pictureBox1);
            topPanel.Dock = DockStyle.Top;
            topPanel.Name = "topPanel";
            topPanel.Size = new Size(620, 30);
            topPanel.TabIndex = 0;
            // 
            // pictureBox1
            // 
            pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pictureBox1.BackColor = Color.Transparent;
            pictureBox1.Location = new Point(592, 5);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(20, 20);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabStop = false;
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.FixedPanel = FixedPanel.Panel1;
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Panel1.Controls.Add(treeView1);
            splitContainer1.Size = new Size(620, 340);
            splitContainer1.SplitterDistance = 200;
            splitContainer1.TabIndex = 1;
            // 
            // treeView1
            // 
            treeView1.Dock = DockStyle.Fill;
            treeView1.HideSelection = false;
            treeView1.Name = "treeView1";
            treeView1.TabIndex = 0;
            treeView1.AfterSelect += (sender, args) => UpdateFields();
            // 
            // the server's fields, one row each
            // 
            var boxes = new Control[] { textBox11, textBox1, textBox2, textBox5, textBox6, textBox7, textBox8, textBox9, textBox3, textBox4, textBox10 };
            var boxNames = new[] { "textBox11", "textBox1", "textBox2", "textBox5", "textBox6", "textBox7", "textBox8", "textBox9", "textBox3", "textBox4", "textBox10" };
            for (var i = 0; i < boxes.Length; i++)
            {
                labels[i] = new Label { AutoSize = true, Location = new Point(8, 11 + i * 26), Name = "label" + (i + 1) };
                boxes[i].Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                boxes[i].Location = new Point(120, 8 + i * 26);
                boxes[i].Name = boxNames[i];
                boxes[i].Size = new Size(280, 20);
                boxes[i].TabIndex = i;
                boxes[i].TextChanged += FieldChanged;
                splitContainer1.Panel2.Controls.Add(labels[i]);
                splitContainer1.Panel2.Controls.Add(boxes[i]);
            }
            textBox5.UseSystemPasswordChar = true;
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(120, 296);
            checkBox1.Name = "checkBox1";
            checkBox1.TabIndex = 11;
            checkBox1.CheckedChanged += FieldChanged;
            // 
            // checkBox2
            // 
            checkBox2.AutoSize = true;
            checkBox2.Location = new Point(120, 318);
            checkBox2.Name = "checkBox2";
            checkBox2.TabIndex = 12;
            checkBox2.CheckedChanged += FieldChanged;
            splitContainer1.Panel2.Controls.Add(checkBox1);
            splitContainer1.Panel2.Controls.Add(checkBox2);
            // 
            // panel1
            // 
            panel1.Controls.Add(addButton);
            panel1.Controls.Add(deleteButton);
            panel1.Controls.Add(connectButton);
            panel1.Controls.Add(saveButton);
            panel1.Controls.Add(closeButton);
            panel1.Dock = DockStyle.Bottom;
            panel1.Name = "panel1";
            panel1.Size = new Size(620, 35);
            panel1.TabIndex = 2;
            // 
            // buttons
            // 
            var buttons = new[] { addButton, deleteButton, connectButton, saveButton };
            for (var i = 0; i < buttons.Length; i++)
            {
                buttons[i].Location = new Point(6 + i * 81, 6);
                buttons[i].Size = new Size(75, 23);
                buttons[i].TabIndex = i;
            }
            addButton.Name = "addButton";
            addButton.Click += AddClick;
            deleteButton.Name = "deleteButton";
            deleteButton.Click += DeleteClick;
            connectButton.Name = "connectButton";
            connectButton.Click += ConnectClick;
            saveButton.Name = "saveButton";
            saveButton.Click += SaveClick;
            closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            closeButton.Location = new Point(539, 6);
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(75, 23);
            closeButton.TabIndex = 4;
            closeButton.Click += CloseClick;
            // 
            // ServerList
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(620, 405);
            Controls.Add(splitContainer1);
            Controls.Add(panel1);
            Controls.Add(topPanel);
            MinimumSize = new Size(500, 400);
            StartPosition = FormStartPosition.Manual;
            ((ISupportInitialize)pictureBox1).EndInit();
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.Panel2.PerformLayout();
            ((ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            topPanel.ResumeLayout(false);
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
