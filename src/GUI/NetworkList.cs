/*
 * Edits the saved IRC network list in a form: a tree on the left names each network, and tabbed
 * panels on the right show the settings of the selected one. The networks list is the model. Tree
 * nodes are keyed by network name, and currentNetwork names the network whose values the panels
 * hold right now. SaveNetwork copies panel values back into that network and ChangeNetwork loads
 * the newly selected one, so the paths that switch, filter or reload the tree save first. Saving
 * rebuilds the network text from the list and writes it out, and closing compares that text with
 * the snapshot taken at load to ask about unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.NetworkListPanels;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using static ZensaLix.Options.Shortcuts;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using Label = System.Windows.Forms.Label;
using Timer = System.Windows.Forms.Timer;
using Network = ZensaLix.Options.Networks.Network;
using General = ZensaLix.GUI.NetworkListPanels.General;
using Servers = ZensaLix.GUI.NetworkListPanels.Servers;

namespace ZensaLix.GUI
{
    internal sealed class NetworkList : SavedWindow
    {
        /// <summary>
        /// Tab pages, one per settings group; each shows a part of the network named by
        /// currentNetwork.
        /// </summary>
        private readonly General generalPanel;
        private readonly NetworkListPanels.LoginMethod loginMethod;
        private readonly Servers serversPanel;
        private readonly Channels channelsPanel;
        private readonly Commands commandsPanel;
        private readonly Ssl sslPanel;
        private readonly Proxy proxyPanel;
        private readonly Misc miscPanel;
        private readonly Ircv3 ircv3Panel;

        /// <summary>
        /// All networks in file order, whatever the tree currently shows; this order is what
        /// BuildNetworkList writes out.
        /// </summary>
        private List<Network> networks = new List<Network>();
        /// <summary>
        /// Name of the network whose values are in the panels; empty means none is loaded, and
        /// ChangeNetwork then skips saving before it loads.
        /// </summary>
        private string currentNetwork = string.Empty;
        /// <summary>
        /// Network text as last loaded or saved; OnClosing compares a fresh build against it to
        /// decide whether to ask about saving.
        /// </summary>
        private string currentServerlist = string.Empty;
        /// <summary>
        /// When true, LoadListbox shows only networks marked Favourite.
        /// </summary>
        private bool showfavorites;
        /// <summary>
        /// Clears the save status label three seconds after SaveNetworkList restarts it.
        /// </summary>
        private readonly Timer timer = new Timer();

        private IContainer components;
        private CustomSplitContainer splitContainer1;
        private CustomTreeview2 treeView1;
        private Controls.NewTabControl.NewTabControl tabControl1;
        private Panel panel1;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomButton button1;
        private CustomButton button3;
        private CustomButton button2;
        private DataGridViewTextBoxColumn ports;
        /// <summary>
        /// Mirrors the OpenServerList option; it is read at construction and written back in
        /// OnClosing.
        /// </summary>
        private CustomCheckBox autoServerList;
        /// <summary>
        /// Intro page with title, hint texts and icon; UpdatePanels shows it over the tabs while
        /// the tree is empty.
        /// </summary>
        private Panel panel2;
        private PictureBox pictureBox1;
        private Label label19;
        private Label label18;
        private Label label20;
        private TopPanel topPanel;
        private TextBoxFix filter;
        private HelpButton helpButton1;
        private Panel panel3;
        private Panel panel4;
        /// <summary>
        /// Status text for the last save; the timer empties it.
        /// </summary>
        private Label label28;
        /// <summary>
        /// Connect button; it is enabled only while a tree node is selected.
        /// </summary>
        private CustomButton button4;

        internal NetworkList(out bool closing)
        {
            // Set to true only when the network file cannot be read, telling the caller that the
            // form has already closed itself.
            closing = false;
            InitializeComponent();
            generalPanel = new General();
            loginMethod = new NetworkListPanels.LoginMethod();
            serversPanel = new Servers(this);
            channelsPanel = new Channels(this);
            commandsPanel = new Commands();
            sslPanel = new Ssl();
            proxyPanel = new Proxy();
            miscPanel = new Misc();
            ircv3Panel = new Ircv3();

            generalPanel.Text = Language.General;
            loginMethod.Text = Language.LoginMethod;
            serversPanel.Text = Language.Servers;
            channelsPanel.Text = Language.Channels_;
            commandsPanel.Text = Language.Commands;
            proxyPanel.Text = Language.Proxy;
            sslPanel.Text = "SSL";
            miscPanel.Text = Language.Misc;
            ircv3Panel.Text = "IRCv3";

            // Tabs appear in the order they are added here.
            tabControl1.Tabs.Add(generalPanel);
            tabControl1.Tabs.Add(loginMethod);
            tabControl1.Tabs.Add(serversPanel);
            tabControl1.Tabs.Add(channelsPanel);
            tabControl1.Tabs.Add(commandsPanel);
            tabControl1.Tabs.Add(sslPanel);
            tabControl1.Tabs.Add(proxyPanel);
            tabControl1.Tabs.Add(miscPanel);
            tabControl1.Tabs.Add(ircv3Panel);

            timer.Interval = 3000;
            // One shot: the handler stops the timer before clearing the status, so each save shows
            // its message once for the interval.
            timer.Tick += (a, b) =>
            {
                timer.Stop();
                label28.Text = string.Empty;
            };

            SavedWindowType = SavedWindow.WindowTypeEnum.NetworkList;

            // A failure to turn the icon into an image just leaves the picture box empty.
            try { pictureBox1.Image = Utils.Files.IconToImage(Icons.MainIcon); }
            catch { }

            // Stays disabled until ListBox1OnSelectedIndexChanged sees a selected node.
            button4.Enabled = false;
            Name = "\u0003networklist|";
            LoadSettings(Options.Options.MainForm, Options.Options.NetworklistDesktop);
            Translate();
            Icon = Icons.MainIcon;
            KeyPreview = true;
            DoubleBuffered = true;
            treeView1.AfterSelect += ListBox1OnSelectedIndexChanged;
            treeView1.DragDrop += TreeView1OnDragDrop;
            treeView1.KeyDown += TreeView1OnKeyDown;
            generalPanel.AutoConnectStartup.CheckedChanged += AutoConnectStartupChanged;
            KeyDown += OnKeyDown;
            // Subscribed after OnKeyDown, so it runs second for each key press.
            KeyDown += EventHandlers.GlobalKeyDown.Down;
            treeView1.ShowMode = TreebarShowMode.Flat;
            filter.FilterText = true;
            filter.TextChanged += FilterOnTextChanged;
            treeView1.ContextMenuStrip = new CustomContextMenu();
            treeView1.ContextMenuStrip.Opening += ContextMenuStripOnOpening;
            // A stored splitter distance the control rejects is ignored and the designer value
            // stays.
            try { splitContainer1.SplitterDistance = Options.Options.LastNetworkSplit; }
            catch { }

            // A missing file counts as success with an empty list; only a read error ends
            // construction here.
            if (!LoadNetworkList())
            {
                RtlAwareBox.Show("There was an error reading the serverlist file", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                closing = true;
                Close();
                return;
            }

            // Rebuilds the tree with favorites only; it runs before the last network is looked up,
            // so that lookup searches the filtered tree.
            if (Options.Options.ShowFavorites)
                ShowFavorites(this, EventArgs.Empty);

            // Restores the network that was selected when the form was last closed, matched by
            // node key; otherwise the first node is used.
            if (!string.IsNullOrEmpty(Options.Options.LastNetwork) && treeView1.Nodes.ContainsKey(Options.Options.LastNetwork))
                treeView1.SelectedNode = treeView1.Nodes[Options.Options.LastNetwork];
            else if (treeView1.Nodes.Count > 0)
                treeView1.SelectedNode = treeView1.Nodes[0];

            UpdatePanels();
            autoServerList.Checked = Options.Options.OpenServerList;
            // Runs once the form is visible: it applies the top-most setting, focuses the tree and
            // refreshes the empty-list overlay again.
            Shown += (sender, args) =>
            {
                TopMost = Strings.CheckTopMost(Options.Options.MainForm);
                treeView1.Focus();
                UpdatePanels();
            };

            SetDarkModeColors();

            // As a child of the main form the list is owned by it and kept out of the taskbar; in
            // desktop mode it stands alone.
            if (!Options.Options.NetworklistDesktop)
            {
                Owner = Options.Options.MainForm;
                ShowInTaskbar = false;
            }
        }

        /// <summary>
        /// Exposed for other code that holds this form, such as the panels given this instance.
        /// </summary>
        internal TopPanel TopPanel => topPanel;
        internal string CurrentNetwork => currentNetwork;
        internal TextBoxFix Filter => filter;

        private void TreeView1OnDragDrop(object sender, DragEventArgs e)
        {
            // Expects an array of tree nodes as drag data; any other payload is ignored.
            TreebarNode[] nodes = e.Data.GetData(typeof(TreebarNode[])) as TreebarNode[];
            if (nodes == null || nodes.Length == 0)
                return;

            Point cp = treeView1.PointToClient(new Point(e.X, e.Y));
            // Null when dropping below the last node, in which case the dragged nodes are appended
            // at the end.
            TreebarNode dragToItem = treeView1.GetNodeAt(cp);

            // Nodes are handled in the order CompareNodes gives, and each is inserted at
            // dragToItem's current index.
            Array.Sort(nodes, new CompareNodes());

            for (int i = 0; i < nodes.Length; i++)
            {
                treeView1.Nodes.Remove(nodes[i]);
                if (dragToItem == null)
                    treeView1.Nodes.Add(nodes[i]);
                else
                    treeView1.Nodes.Insert(dragToItem.Index, nodes[i]);

                // A node with no matching network ends the whole loop; nodes already moved stay
                // where they are.
                Network network = GetNetwork(nodes[i].Name);
                if (network == null)
                    return;

                // The node's new tree index is used directly as its position in networks, which
                // only lines up while the tree shows every network; ToggleDragDrop turns dropping
                // off otherwise.
                int index = nodes[i].Index;
                if (index > -1)
                {
                    networks.Remove(network);
                    networks.Insert(index, network);
                }
            }
        }

        /// <summary>
        /// Selects the first node whose name matches case-insensitively; selecting it runs
        /// ChangeNetwork. Nothing changes when no node matches.
        /// </summary>
        internal void FocusNetwork(string network)
        {
            for (int i = 0; i < treeView1.Nodes.Count; i++)
            {
                if (Strings.Compare(treeView1.Nodes[i].Name, network, true))
                {
                    treeView1.SelectedNode = treeView1.Nodes[i];
                    return;
                }
            }
        }

        /// <summary>
        /// Ctrl+S is fixed, while the desktop toggle and filter focus use whatever keys
        /// GlobalShortcuts holds for CtrlD and CtrlF. Each match marks the key handled and returns
        /// before KeyBindings sees it.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.S)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                SaveNetworksClick(this, EventArgs.Empty);
                return;
            }
            else if (GlobalShortcuts.ContainsKey(GlobalShortcutsEnum.CtrlD) && GlobalShortcuts[GlobalShortcutsEnum.CtrlD] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                ToggleDesktop();
                return;
            }
            else if (GlobalShortcuts.ContainsKey(GlobalShortcutsEnum.CtrlF) && GlobalShortcuts[GlobalShortcutsEnum.CtrlF] == e.KeyData)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                filter.Focus();
                return;
            }
            KeyBindings.Check(this, e, ShortcutContext.Global);
        }

        /// <summary>
        /// Panel edits are copied into the current network first so that the comparison below
        /// includes them.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            SaveNetwork();
            string list = Networks.BuildNetworkList(networks);
            // Trimmed, case-insensitive text comparison; for example, a change made only to the
            // letter case of a value does not prompt.
            if (!Strings.Compare(list.Trim(), currentServerlist.Trim(), true))
            {
                DialogResult result = RtlAwareBox.Show(this, Language.DoYouWantToSaveServer, Language.Warning, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.Cancel)
                {
                    // Cancel keeps the form open and skips writing the window options below.
                    e.Cancel = true;
                    return;
                }
                if (result == DialogResult.Yes)
                    SaveNetworkList(list);
            }

            Options.Options.LastNetworkSplit = splitContainer1.SplitterDistance;
            Options.Options.ShowFavorites = showfavorites;
            Options.Options.OpenServerList = autoServerList.Checked;
            // Node text is stored; it equals the node key, since nodes get the same name and text
            // when added and renamed, and the constructor looks this value up by key.
            Options.Options.LastNetwork = treeView1.SelectedNode != null ? treeView1.SelectedNode.Text : string.Empty;
            bool error;
            // Reads config.ini as lines, updates four keys in the Misc section and writes the
            // whole file back; the read error flag is passed on to SaveConfig.
            List<string> lines = Utils.Files.ReadFileInternal(Utils.Files.Combine(Program.ConfDir, "config.ini"), out error);
            Ini.WriteIni(lines, "Misc", "ServerListFavorites", Options.Options.ShowFavorites.ToString());
            Ini.WriteIni(lines, "Misc", "OpenServerList", Options.Options.OpenServerList.ToString());
            Ini.WriteIni(lines, "Misc", "LastNetworkSplit", Options.Options.LastNetworkSplit.ToString());
            Ini.WriteIni(lines, "Misc", "LastNetwork", Options.Options.LastNetwork);
            Utils.Files.SaveConfig(string.Join(Environment.NewLine, lines.ToArray()), error);
            base.OnClosing(e);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Drops the main form's reference once the window handle is gone.
            Options.Options.MainForm.NetworkList = null;
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Adds an extra extended window style bit to the parameters used when the window handle is
        /// created.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams param = base.CreateParams;
                param.ExStyle |= 0x02000000;
                return param;
            }
        }

        /// <summary>
        /// Delete asks for confirmation through DeleteClick; Shift+Up and Shift+Down move the
        /// selected node one place and keep it selected.
        /// </summary>
        private void TreeView1OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Delete when e.Modifiers == Keys.None:
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                        DeleteClick(sender, EventArgs.Empty);
                        break;
                    }
                case Keys.Up when e.Modifiers == Keys.Shift:
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;

                        // Nothing to move with fewer than two nodes, no selection, or the node
                        // already at the top.
                        if (treeView1.Nodes.Count < 2 || treeView1.SelectedNode == null || treeView1.SelectedNode.Index == 0)
                            return;
                        TreebarNode node = treeView1.SelectedNode;
                        int index = node.Index;
                        treeView1.Nodes.Remove(node);
                        treeView1.Nodes.Insert(index - 1, node);
                        treeView1.SelectedNode = node;
                        break;
                    }
                case Keys.Down when e.Modifiers == Keys.Shift:
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;

                        // Same guard for the bottom: the last node cannot move down.
                        if (treeView1.Nodes.Count < 2 || treeView1.SelectedNode == null || treeView1.SelectedNode.Index >= treeView1.Nodes.Count - 1)
                            return;
                        TreebarNode node = treeView1.SelectedNode;
                        int index = node.Index;
                        treeView1.Nodes.Remove(node);
                        treeView1.Nodes.Insert(index + 1, node);
                        treeView1.SelectedNode = node;
                        break;
                    }
            }
        }

        /// <summary>
        /// Updates the network and the node's bold style as soon as the box changes. ChangeNetwork
        /// also sets this box while loading a network, which writes back the value it just read.
        /// </summary>
        private void AutoConnectStartupChanged(object sender, EventArgs e)
        {
            Network network = GetNetwork(currentNetwork);
            if (network == null)
                return;
            network.AutoConnect = generalPanel.AutoConnectStartup.Checked;
            if (treeView1.Nodes.ContainsKey(currentNetwork))
                treeView1.Nodes[currentNetwork].FontStyle = network.AutoConnect ? FontStyle.Bold : FontStyle.Regular;
        }

        private void ContextMenuStripOnOpening(object sender, CancelEventArgs e)
        {
            // The menu is rebuilt on every opening from the current selection and view state.
            e.Cancel = false;

            treeView1.ContextMenuStrip.Items.Clear();
            List<ToolStripItem> items = new List<ToolStripItem>();

            Network network = GetNetwork(currentNetwork);
            // Network items (rename, delete, clone, sort, move, favorites) need both a selected
            // node and a matching network.
            if (treeView1.SelectedNode != null && network != null)
            {
                CustomMenuItem renameItem = new CustomMenuItem();
                renameItem.Text = Language.Rename;
                renameItem.Click += RenameClick;
                items.Add(renameItem);

                CustomMenuItem deleteItem = new CustomMenuItem();
                deleteItem.Text = Language.Delete;
                deleteItem.Click += DeleteClick;
                items.Add(deleteItem);

                CustomMenuItem cloneItem = new CustomMenuItem();
                cloneItem.Text = Language.Clone;
                cloneItem.Click += Clone;
                items.Add(cloneItem);

                items.Add(new ToolStripSeparator());

                CustomMenuItem sortItem = new CustomMenuItem();
                sortItem.Text = Language.Sort;
                sortItem.Click += Sort;
                items.Add(sortItem);

                CustomMenuItem upItem = new CustomMenuItem();
                upItem.Text = Language.MoveUp;
                upItem.Click += MoveUp;
                items.Add(upItem);

                CustomMenuItem downItem = new CustomMenuItem();
                downItem.Text = Language.MoveDown;
                downItem.Click += MoveDown;
                items.Add(downItem);

                items.Add(new ToolStripSeparator());

                // Exactly one of the two favorite items is offered, according to the network's
                // current flag.
                if (!network.Favourite)
                {
                    CustomMenuItem netFav = new CustomMenuItem();
                    netFav.Text = Language.AddtoFavorites;
                    netFav.Click += AddToFavorites;
                    items.Add(netFav);
                }
                else
                {
                    CustomMenuItem netUnFav = new CustomMenuItem();
                    netUnFav.Text = Language.RemoveFromFavorites;
                    netUnFav.Click += RemoveFromFavorites;
                    items.Add(netUnFav);
                }
            }
            // The view toggle is offered even with no selection.
            if (!showfavorites)
            {
                CustomMenuItem favs = new CustomMenuItem();
                favs.Text = Language.ShowOnlyFavorites;
                favs.Click += ShowFavorites;
                items.Add(favs);
            }
            else
            {
                CustomMenuItem showall = new CustomMenuItem();
                showall.Text = Language.ShowAll;
                showall.Click += ShowAll;
                items.Add(showall);
            }

            // Connect goes through Button4OnClick, so the same confirmation rules apply as for the
            // button.
            if (treeView1.SelectedNode != null && network != null)
            {
                items.Add(new ToolStripSeparator());

                CustomMenuItem connectItem = new CustomMenuItem();
                connectItem.Text = Language.Connect;
                connectItem.Click += Button4OnClick;
                items.Add(connectItem);
            }

            treeView1.ContextMenuStrip.Items.AddRange(items.ToArray());
        }

        private void MoveDown(object sender, EventArgs e)
        {
            TreebarNode node = treeView1.SelectedNode;
            // Index + 1 at or past the count means the node is already last.
            if (node == null || node.Index + 1 >= treeView1.Nodes.Count)
                return;
            // The network moves right after the network of the node it passed, so networks keeps
            // the tree's order.
            int index = node.Index;
            treeView1.Nodes.Remove(node);
            treeView1.Nodes.Insert(index + 1, node);
            Network network = GetNetwork(node.Name);
            if (network == null)
                return;
            int oldIndex = networks.IndexOf(GetNetwork(treeView1.Nodes[index].Name));
            if (oldIndex > -1)
            {
                networks.Remove(network);
                networks.Insert(oldIndex, network);
            }
            treeView1.SelectedNode = node;
        }

        private void MoveUp(object sender, EventArgs e)
        {
            TreebarNode node = treeView1.SelectedNode;
            // Index 0 cannot move up.
            if (node == null || node.Index - 1 < 0)
                return;
            // Same as MoveDown: the network moves right before the network of the node it passed.
            int index = node.Index;
            treeView1.Nodes.Remove(node);
            treeView1.Nodes.Insert(index - 1, node);
            Network network = GetNetwork(node.Name);
            if (network == null)
                return;
            int oldIndex = networks.IndexOf(GetNetwork(treeView1.Nodes[index].Name));
            if (oldIndex > -1)
            {
                networks.Remove(network);
                networks.Insert(oldIndex, network);
            }
            treeView1.SelectedNode = node;
        }

        private void Sort(object sender, EventArgs e)
        {
            TreebarNode item = treeView1.SelectedNode;

            // Sorts the tree nodes first; the loop below then brings networks into the same order.
            treeView1.Nodes.Sort();
            treeView1.RefreshLayout();

            // Walk the sorted tree and move each network to the first list position held by a
            // network of this or a later node. For example, tree
            // b,a,c sorted to a,b,c puts a at 0, b at 1 and c at 2 in networks.
            for (int i = 0; i < treeView1.Nodes.Count; i++)
            {
                TreebarNode node = treeView1.Nodes[i];
                Network network = GetNetwork(node.Name);
                // A node without a network ends the pass early, leaving later networks where they
                // were.
                if (network == null)
                    return;
                int index = FirstListIndex(i);
                if (index > -1)
                {
                    networks.Remove(network);
                    networks.Insert(index, network);
                }
            }
            // Restores the node that was selected before the sort.
            treeView1.SelectedNode = item;
        }

        /// <summary>
        /// Returns the smallest position in networks held by the network of any node from index
        /// from to the end, or -1 when none of them has one. For example, with nodes x,y,z and
        /// networks ordered z,y,x, from 1 gives 0.
        /// </summary>
        private int FirstListIndex(int from)
        {
            int first = -1;
            for (int j = from; j < treeView1.Nodes.Count; j++)
            {
                int index = networks.IndexOf(GetNetwork(treeView1.Nodes[j].Name));
                if (index > -1 && (first == -1 || index < first))
                    first = index;
            }
            return first;
        }

        /// <summary>
        /// Copies the current network's settings into a new network under a name asked for in a
        /// popup.
        /// </summary>
        private void Clone(object sender, EventArgs e)
        {
            Network network = GetNetwork(currentNetwork);
            if (network == null)
                return;
            // Panel edits are saved first so that the copy includes them.
            SaveNetwork();
            using (MainForm.Popup = new Popup(this, Language.CloneNetwork, Language.NetworkName + @":", string.Empty, "e", new List<string>()))
            {
                if (MainForm.Popup.ShowDialog(MainForm.GetTopForm(this)) != DialogResult.OK)
                    return;
            }
            // The popup's text comes back through the main form's PopupString.
            string netName = Options.Options.MainForm.PopupString.Trim();
            // An empty name or one already in the tree cancels the clone.
            if (string.IsNullOrEmpty(netName) || treeView1.Nodes.ContainsKey(netName))
                return;
            AddNetwork(netName);
            tabControl1.SelectedTab = generalPanel;
            Options.Networks.Clone(network, GetNetwork(netName));
            for (int i = 0; i < treeView1.Nodes.Count; i++)
            {
                if (Strings.Compare(treeView1.Nodes[i].Name, netName, true))
                {
                    // The new node is bolded by hand because AddNetwork adds it with the regular
                    // style.
                    if (network.AutoConnect)
                        treeView1.Nodes[i].FontStyle = FontStyle.Bold;
                    treeView1.SelectedNode = treeView1.Nodes[i];
                    return;
                }
            }
        }

        /// <summary>
        /// Clearing currentNetwork makes ChangeNetwork skip its save and reload the panels for
        /// whatever LoadListbox selects.
        /// </summary>
        private void ShowAll(object sender, EventArgs e)
        {
            SaveNetwork();
            currentNetwork = string.Empty;
            showfavorites = false;
            LoadListbox();
            treeView1.Focus();
        }

        /// <summary>
        /// Same sequence as ShowAll with the favorites filter switched on.
        /// </summary>
        private void ShowFavorites(object sender, EventArgs e)
        {
            SaveNetwork();
            currentNetwork = string.Empty;
            showfavorites = true;
            LoadListbox();
            treeView1.Focus();
        }

        /// <summary>
        /// In favorites-only view the tree is rebuilt at once.
        /// </summary>
        private void AddToFavorites(object sender, EventArgs e)
        {
            Network network = GetNetwork(currentNetwork);
            if (network == null) return;
            network.Favourite = true;
            if (showfavorites)
                LoadListbox();
        }

        /// <summary>
        /// In favorites-only view the tree is rebuilt, which drops the network from it.
        /// </summary>
        private void RemoveFromFavorites(object sender, EventArgs e)
        {
            Network network = GetNetwork(currentNetwork);
            if (network == null) return;
            network.Favourite = false;
            if (showfavorites)
                LoadListbox();
        }

        private void DeleteClick(object sender, EventArgs e)
        {

            if (RtlAwareBox.Show(this, Language.AreYouSureDeleteNetwork, Language.Warning, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                return;

            // currentNetwork keeps the deleted name, so a later SaveNetwork finds no network and
            // writes nothing from the panels.
            Network network = GetNetwork(currentNetwork);
            if (network != null)
                networks.Remove(network);

            if (treeView1.Nodes.ContainsKey(currentNetwork))
                treeView1.Nodes.RemoveByKey(currentNetwork);

            UpdatePanels();
        }

        /// <summary>
        /// Shows the intro page over the tabs only while the tree has no nodes.
        /// </summary>
        private void UpdatePanels()
        {
            panel2.Visible = treeView1.Nodes.Count == 0;
            if (panel2.Visible)
                panel2.BringToFront();
        }

        /// <summary>
        /// Renames the current network in place; an empty name or one already used by a node leaves
        /// everything unchanged.
        /// </summary>
        private void RenameClick(object sender, EventArgs e)
        {
            Network network = GetNetwork(currentNetwork);
            if (network == null)
                return;
            var popup = new Popup(this, Language.Rename, Language.NetworkName + @":", currentNetwork, "e", new List<string>());
            using (MainForm.Popup = popup)
            {
                if (MainForm.Popup.ShowDialog(MainForm.GetTopForm(this)) != DialogResult.OK)
                    return;
            }

            string newNick = Options.Options.MainForm.PopupString.Trim();
            if (string.IsNullOrEmpty(newNick) || treeView1.Nodes.ContainsKey(newNick))
                return;

            // The old name is kept to find the node, since currentNetwork already holds the new
            // one when the tree is searched.
            string oldnick = currentNetwork;
            currentNetwork = newNick;
            network.Name = currentNetwork;
            for (int i = 0; i < treeView1.Nodes.Count; i++)
            {
                if (Strings.Compare(treeView1.Nodes[i].Name, oldnick, true))
                {
                    treeView1.Nodes[i].Name = currentNetwork;
                    treeView1.Nodes[i].Text = currentNetwork;
                    return;
                }
            }
        }

        /// <summary>
        /// Keeps the title, Connect button and currentNetwork in step with the selection; with no
        /// selection the title shows no network name.
        /// </summary>
        private void ListBox1OnSelectedIndexChanged(object sender, EventArgs e)
        {
            button4.Enabled = treeView1.SelectedNode != null;
            if (treeView1.SelectedNode == null)
            {
                topPanel.Tag = Language.ServerList;
                topPanel.Invalidate();
                currentNetwork = string.Empty;
                return;
            }
            topPanel.Tag = Language.ServerList + @" - " + treeView1.SelectedNode.Text;
            topPanel.Invalidate();
            ChangeNetwork();
        }

        /// <summary>
        /// Saves panel edits, then writes the whole list.
        /// </summary>
        private void SaveNetworksClick(object sender, EventArgs e)
        {
            SaveNetwork();
            SaveNetworkList(Networks.BuildNetworkList(networks));
        }

        private void CloseClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Adds a network named in the AddNetwork dialog and fills it with the quick-connect
        /// defaults.
        /// </summary>
        private void AddNetworkClick(object sender, EventArgs e)
        {
            AddNetwork popup = new AddNetwork();
            if (popup.ShowDialog() != DialogResult.Yes)
                return;

            // An empty or existing name is ignored.
            if (string.IsNullOrEmpty(popup.NetworkName) || treeView1.Nodes.ContainsKey(popup.NetworkName))
                return;
            AddNetwork(popup.NetworkName);

            tabControl1.SelectedTab = generalPanel;

            Network network = GetNetwork(popup.NetworkName);
            network.Nick = QuickConnect.Nick;
            network.Fullname = QuickConnect.RealName;
            network.Username = QuickConnect.UserNick;
            // A network added in favorites-only view is marked favorite, so it stays visible
            // there.
            network.Favourite = showfavorites;
            // Four alternates are derived from one nick; for "nick" they are nick, nick_, nick__
            // and nick___.
            network.AltNicks.Add(QuickConnect.AlternateNick);
            network.AltNicks.Add(QuickConnect.AlternateNick + "_");
            network.AltNicks.Add(QuickConnect.AlternateNick + "__");
            network.AltNicks.Add(QuickConnect.AlternateNick + "___");
            network.Encoding = ServerOptions.DefaultEncoding.CodePage;

            // Unless the blank template was picked, the server list comes from the chosen built-in
            // network of the same name, if one exists.
            if (!Strings.Compare(popup.Default, Language.BlankNetwork, true))
            {
                Network defaultNetwork = Options.Networks.GetNetwork(Options.Networks.DefaultNetworks(), popup.Default);
                if (defaultNetwork != null)
                    network.Servers = defaultNetwork.Servers;
            }

            // Selection is done last so ChangeNetwork loads the values set above into the panels.
            for (int i = 0; i < treeView1.Nodes.Count; i++)
            {
                if (Strings.Compare(treeView1.Nodes[i].Name, popup.NetworkName, true))
                {
                    treeView1.SelectedNode = treeView1.Nodes[i];
                    return;
                }
            }
        }

        /// <summary>
        /// Connects with the current network, passing the server name of the selected window, if it
        /// has one.
        /// </summary>
        private void Connect()
        {
            SaveNetwork();

            Network network = GetNetwork(currentNetwork);
            if (network == null)
            {
                RtlAwareBox.Show(this, "No network selected", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A network with no servers is refused before anything is started.
            if (network.Servers.Count == 0)
            {
                RtlAwareBox.Show(this, "Network has no servers", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string windowName = string.Empty;
            FormWindow currentWindow = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (currentWindow != null && currentWindow.Server != null)
                windowName = currentWindow.Server.Name;

            // The last argument is true unless Shift is held at this moment.
            Options.Networks.Connect(network, windowName, (ModifierKeys & Keys.Shift) != Keys.Shift);
            if (ServerOptions.CloseServerlistConnect)
                Close();
        }

        /// <summary>
        /// Same as Connect but passes an empty window name instead of the selected window's server.
        /// </summary>
        private void ConnectNew()
        {
            SaveNetwork();

            Network network = GetNetwork(currentNetwork);
            if (network == null)
            {
                RtlAwareBox.Show(this, "No network selected", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (network.Servers.Count == 0)
            {
                RtlAwareBox.Show(this, "Network has no servers", Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Options.Networks.Connect(network, string.Empty, (ModifierKeys & Keys.Shift) != Keys.Shift);
            if (ServerOptions.CloseServerlistConnect)
                Close();
        }

        /// <summary>
        /// Text set in code with BlockTextChanged on does not rebuild the tree.
        /// </summary>
        private void FilterOnTextChanged(object sender, EventArgs e)
        {
            if (filter.BlockTextChanged)
                return;
            SaveNetwork();
            LoadListbox();
        }

        private void ToggleDragDrop()
        {
            // Dropping is allowed only when the tree shows every network; a filter or
            // favorites-only view would make tree indexes differ from list positions.
            treeView1.AllowDrop = string.IsNullOrEmpty(filter.Text) && !showfavorites;
        }

        /// <summary>
        /// Saves the panels into the previous network, then loads the selected one.
        /// </summary>
        private void ChangeNetwork()
        {
            if (currentNetwork != string.Empty)
                SaveNetwork();

            // Reselecting the network already loaded does nothing more, so panel edits are not
            // overwritten.
            if (treeView1.SelectedNode == null || Strings.Compare(currentNetwork, treeView1.SelectedNode.Name, true))
                return;

            currentNetwork = treeView1.SelectedNode.Name;

            Network network = GetNetwork(currentNetwork);
            if (network == null)
                return;

            generalPanel.Nick.Text = network.Nick;
            generalPanel.Fullname.Text = network.Fullname;
            generalPanel.Username.Text = network.Username;
            generalPanel.Password.Text = network.Password;
            loginMethod.LoginPassword.Text = network.LoginPassword;
            loginMethod.LoginUsername.Text = network.LoginUsername;
            generalPanel.AutoConnectStartup.Checked = network.AutoConnect;
            // A stored value outside the combo box's item range throws; login method then falls
            // back to the first entry.
            try
            {
                loginMethod.CustomLoginMethod.SelectedIndex = (int)network.LoginMethod;
            }
            catch
            {
                loginMethod.CustomLoginMethod.SelectedIndex = 0;
            }

            // An encoding of -1 means the default code page, which is shown in its place.
            generalPanel.InitialIndex = network.Encoding == -1 ? ServerOptions.DefaultEncoding.CodePage.ToString() : network.Encoding.ToString();
            try
            {
                generalPanel.Encoding.SelectedValue = network.Encoding == -1 ? ServerOptions.DefaultEncoding.CodePage : network.Encoding;
            }
            catch { }

            generalPanel.MinimizeServer.Checked = network.MinimizeServer;
            generalPanel.IPv6.Checked = network.PrioritizeIpv6;
            sslPanel.AcceptInvalidSsl.Checked = network.AcceptInvalidCert;
            sslPanel.UseGlobalCertificate.Checked = network.GlobalClientCert;
            sslPanel.Certificate.Text = network.Certificate;
            try
            {
                sslPanel.SslProtocol.SelectedIndex = network.SslProtocol;
            }
            catch (Exception)
            {
                sslPanel.SslProtocol.SelectedIndex = 0;
            }

            generalPanel.UseNetworkLabel.Checked = network.NetworkLabel;

            generalPanel.AltNicks.Items.Clear();
            for (int i = 0; i < network.AltNicks.Count; i++)
                generalPanel.AltNicks.Items.Add(network.AltNicks[i]);

            // These two refreshes run after currentNetwork has been updated above.
            serversPanel.UpdateServers();

            channelsPanel.UpdateChannels();
            channelsPanel.AutoJoinChannels.Checked = network.AutoJoinChannels;
            channelsPanel.JoinDelay.Value = network.ChannelDelay;
            channelsPanel.DelayBetweenJoins.Value = network.DelayBetweenJoins;

            commandsPanel.AutorunCommands.Checked = network.AutoCommads;
            // Commands are shown one per line, each followed by a newline.
            commandsPanel.AutoCommands.Text = string.Empty;
            for (int i = 0; i < network.Commands.Count; i++)
                commandsPanel.AutoCommands.Text += network.Commands[i] + Environment.NewLine;

            proxyPanel.GlobalProxy.Checked = network.GlobalProxy;
            proxyPanel.ProxyHostname.Text = network.ProxyHostname;
            proxyPanel.ProxyPort.Value = network.ProxyPort;
            proxyPanel.ProxyUsername.Text = network.ProxyUsername;
            proxyPanel.ProxyPassword.Text = network.ProxyPassword;
            try
            {
                // Stored protocol numbers start at 1 while the combo box starts at 0; SaveNetwork
                // adds the 1 back.
                proxyPanel.ProxyProtocol.SelectedIndex = network.ProxyProtocol - 1;
            }
            catch { }

            // For this and the following combo boxes an out-of-range stored value is ignored,
            // leaving the previous selection.
            try
            {
                proxyPanel.UseProxy.SelectedIndex = network.UseProxy;
            }
            catch { }

            try
            {
                miscPanel.RegainNick.SelectedIndex = network.RegainNick;
            }
            catch { }

            try
            {
                miscPanel.TrackAwayStatus.SelectedIndex = network.TrackAwayStatus;
            }
            catch { }

            try
            {
                ircv3Panel.EcooMessage.SelectedIndex = network.UseEchoMesage;
            }
            catch { }

            try
            {
                ircv3Panel.Sts.SelectedIndex = network.UseSts;
            }
            catch { }

            try
            {
                ircv3Panel.SaslError.SelectedIndex = network.UseSaslError;
            }
            catch { }

            try
            {
                ircv3Panel.ServerTime.SelectedIndex = network.UseServerTime;
            }
            catch { }

            miscPanel.UserMode.Text = network.Usermode;
            miscPanel.BanType.Text = network.BanType;
            miscPanel.UseGlobalQuitMessage.Checked = network.UseGlobalQuitMessage;
            miscPanel.QuitMessage.Text = network.QuitMessage;
        }

        /// <summary>
        /// Fills the texts of the labels, buttons and title from the current language strings.
        /// </summary>
        private void Translate()
        {
            topPanel.Tag = Language.ServerList;
            Text = Constants.AppTitleName + Language.ServerList;
            label20.Text = Language.PressAddNewNetwork;
            label19.Text = Language.HereYouCanAddAndEditServersAndNetworks;
            label18.Text = Language.ServerList;
            button1.Text = Language.Save;
            button3.Text = Language.AddNewNetwork;
            button2.Text = Language.Close;
            autoServerList.Text = Language.ShowServerlistOnStartup;
            button4.Text = Language.Connect;
        }

        /// <summary>
        /// Returns true if the file is absent (the list stays empty) or read well, and false on a
        /// read error.
        /// </summary>
        private bool LoadNetworkList()
        {
            string networklist = Utils.Files.Combine(Program.ConfDir, "networks.ini");
            if (!File.Exists(networklist))
                return true;

            bool error;
            List<string> lines = Utils.Files.ReadFileInternal(networklist, out error);
            if (error)
                return false;

            currentServerlist = string.Empty;
            networks.Clear();
            // Replaces the whole list with what was parsed from the lines.
            networks = Options.Networks.LoadNetworks(lines);
            // The snapshot is built from the parsed list, not from the raw lines, so OnClosing
            // compares like with like.
            currentServerlist = Networks.BuildNetworkList(networks);
            LoadListbox();

            return true;
        }

        /// <summary>
        /// Rebuilds the tree from networks, applying the favorites and name filters, then selects
        /// the first node.
        /// </summary>
        private void LoadListbox()
        {
            treeView1.Nodes.Clear();

            for (int i = 0; i < networks.Count; i++)
            {
                Network network = networks[i];
                // The name filter applies only from two characters on and matches a
                // case-insensitive prefix; for example "li" keeps "Libera" while a single "l"
                // keeps all. A repeated name is shown once, for the first network with that name.
                if ((!showfavorites || network.Favourite) && !treeView1.Nodes.ContainsKey(network.Name) &&
                    (filter.Text.Length < 2 || network.Name.StartsWith(filter.Text, StringComparison.OrdinalIgnoreCase)))
                {
                    treeView1.Nodes.Add(network.Name, network.Name);
                    if (networks[i].AutoConnect && treeView1.Nodes.ContainsKey(network.Name))
                        treeView1.Nodes[network.Name].FontStyle = FontStyle.Bold;
                }
            }
            UpdatePanels();

            if (treeView1.Nodes.Count > 0)
                treeView1.SelectedNode = treeView1.Nodes[0];

            ToggleDragDrop();
        }

        /// <summary>
        /// Writes the list text, then reloads the global networks so open code sees the change, and
        /// reports the outcome in the status label.
        /// </summary>
        private void SaveNetworkList(string text)
        {

            // Stopping before the restart below resets the countdown, so a second save shows its
            // message for the full interval.
            timer.Enabled = false;
            label28.Text = string.Empty;
            if (Files.SaveNetworkList(text, this))
            {
                // The snapshot is updated as soon as the file is written, even if reloading fails
                // afterwards.
                currentServerlist = text;
                if (Options.Networks.LoadNetworks(false))
                {
                    Options.Networks.UpdateNetworks();
                    label28.Text = Language.ServerlistWasSaved;
                }
                else
                    label28.Text = "Error saving Serverlist";
            }
            else
                label28.Text = "Error saving Serverlist";
            timer.Enabled = true;
        }

        /// <summary>
        /// Copies every panel value into the network named by currentNetwork; with no such network
        /// nothing is written. Any exception is logged and the rest of the copy is skipped.
        /// </summary>
        private void SaveNetwork()
        {
            try
            {
                Network network = GetNetwork(currentNetwork);
                if (network == null)
                    return;

                network.Nick = generalPanel.Nick.Text;
                network.Fullname = generalPanel.Fullname.Text;
                network.Username = generalPanel.Username.Text;
                network.Password = generalPanel.Password.Text;
                network.LoginPassword = loginMethod.LoginPassword.Text;
                network.LoginUsername = loginMethod.LoginUsername.Text;
                network.AutoConnect = generalPanel.AutoConnectStartup.Checked;
                network.LoginMethod = (Utils.Enums.LoginMethod)loginMethod.CustomLoginMethod.SelectedIndex;
                // The encoding is parsed from InitialIndex, falling back to -1 when the text is
                // not a number.
                network.Encoding = Num.ToInt(generalPanel.InitialIndex, -1);
                network.AcceptInvalidCert = sslPanel.AcceptInvalidSsl.Checked;
                network.GlobalClientCert = sslPanel.UseGlobalCertificate.Checked;
                network.Certificate = sslPanel.Certificate.Text;
                network.SslProtocol = sslPanel.SslProtocol.SelectedIndex;
                network.MinimizeServer = generalPanel.MinimizeServer.Checked;
                network.PrioritizeIpv6 = generalPanel.IPv6.Checked;
                network.NetworkLabel = generalPanel.UseNetworkLabel.Checked;
                network.AutoJoinChannels = channelsPanel.AutoJoinChannels.Checked;
                network.ChannelDelay = (int)channelsPanel.JoinDelay.Value;
                network.DelayBetweenJoins = (int)channelsPanel.DelayBetweenJoins.Value;
                network.AutoCommads = commandsPanel.AutorunCommands.Checked;
                network.GlobalProxy = proxyPanel.GlobalProxy.Checked;
                network.ProxyHostname = proxyPanel.ProxyHostname.Text;
                network.ProxyPort = (int)proxyPanel.ProxyPort.Value;
                network.ProxyUsername = proxyPanel.ProxyUsername.Text;
                network.ProxyPassword = proxyPanel.ProxyPassword.Text;
                network.ProxyProtocol = proxyPanel.ProxyProtocol.SelectedIndex + 1;
                network.UseProxy = proxyPanel.UseProxy.SelectedIndex;
                network.RegainNick = miscPanel.RegainNick.SelectedIndex;
                network.Usermode = miscPanel.UserMode.Text;
                network.BanType = miscPanel.BanType.Text;
                network.UseGlobalQuitMessage = miscPanel.UseGlobalQuitMessage.Checked;
                network.QuitMessage = miscPanel.QuitMessage.Text;
                network.UseEchoMesage = ircv3Panel.EcooMessage.SelectedIndex;
                network.UseSts = ircv3Panel.Sts.SelectedIndex;
                network.UseSaslError = ircv3Panel.SaslError.SelectedIndex;
                network.UseServerTime = ircv3Panel.ServerTime.SelectedIndex;
                network.TrackAwayStatus = miscPanel.TrackAwayStatus.SelectedIndex;

                if (network.AltNicks != null)
                {
                    network.AltNicks.Clear();
                    for (int i = 0; i < generalPanel.AltNicks.Items.Count; i++)
                        network.AltNicks.Add(generalPanel.AltNicks.Items[i].ToString());
                }

                if (network.Commands != null)
                {
                    network.Commands.Clear();
                    // Blank or whitespace-only lines are dropped; other lines are kept untrimmed.
                    foreach (string line in commandsPanel.AutoCommands.Lines)
                    {
                        if (!string.IsNullOrEmpty(line.Trim()))
                            network.Commands.Add(line);
                    }
                }
            }
            catch (Exception exception)
            {
                Tools.SDebug("SaveNetwork: " + exception.Message);
            }
        }

        /// <summary>
        /// Adds the network and its node only where each is missing, so calling it for an existing
        /// name changes nothing.
        /// </summary>
        private void AddNetwork(string network)
        {
            if (GetNetwork(network) == null)
                networks.Add(new Network(network));
            if (!treeView1.Nodes.ContainsKey(network))
                treeView1.Nodes.Add(network, network);
            UpdatePanels();
        }

        /// <summary>
        /// Case-insensitive linear search returning the first match, or null.
        /// </summary>
        internal Network GetNetwork(string network)
        {
            for (int i = 0; i < networks.Count; i++)
            {
                if (Strings.Compare(networks[i].Name, network, true))
                    return networks[i];
            }
            return null;
        }

        internal void UpdateServers()
        {
            serversPanel.UpdateServers();
        }

        /// <summary>
        /// With Shift held it opens the online help page; otherwise it runs the help alias in the
        /// selected window.
        /// </summary>
        private void helpButton1_Click(object sender, EventArgs e)
        {
            if (ModifierKeys == Keys.Shift)
            {
                Files.OpenLink("https://dev.example/projects/wiki/Serverlist_Dialog");
                return;
            }

            // Underscores become spaces, so the topic passed is "Serverlist Dialog".
            Scripting.ExecuteAlias("/!.help " + "Serverlist_Dialog".Replace("_Options", string.Empty).Replace("_"," "), WindowControl.SelectedWindow, null, 0, false, false, false);
        }

        /// <summary>
        /// ConfirmConnect 0 asks every time and 2 connects in a new window without asking; any
        /// other value connects in the current window. Holding Shift forces the dialog, whose
        /// choice then wins.
        /// </summary>
        private void Button4OnClick(object sender, EventArgs e)
        {
            bool shiftPressed = ModifierKeys == Keys.Shift;
            bool newWindow = ServerOptions.ConfirmConnect == 2;
            if (ServerOptions.ConfirmConnect == 0 | shiftPressed)
            {
                using (ConfirmConnect confirm = new ConfirmConnect(this))
                {
                    if (confirm.ShowDialog(this) != DialogResult.OK)
                        return;
                    newWindow = confirm.NewWindow;
                }
            }

            if (newWindow)
                ConnectNew();
            else
                Connect();
        }

        /// <summary>
        /// Disposes the designer container when disposing; the base class handles the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the filter box sits above the tree in the left split panel, the tabs
        /// and intro page share the right panel, and the bottom row holds Save, Close, Add,
        /// Connect, help, status and the startup check box in columns 0 to 6.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new CustomSplitContainer();
            this.panel4 = new Panel();
            this.filter = new TextBoxFix();
            this.tabControl1 = new Controls.NewTabControl.NewTabControl();
            this.panel2 = new Panel();
            this.label20 = new Label();
            this.pictureBox1 = new PictureBox();
            this.label19 = new Label();
            this.label18 = new Label();
            this.panel1 = new Panel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.button1 = new CustomButton();
            this.button3 = new CustomButton();
            this.button2 = new CustomButton();
            this.autoServerList = new CustomCheckBox();
            this.label28 = new Label();
            this.panel3 = new Panel();
            this.button4 = new CustomButton();
            this.treeView1 = new CustomTreeview2();
            this.helpButton1 = new HelpButton();
            this.topPanel = new TopPanel();
            ((ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            //
            // splitContainer1
            //
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.FixedPanel = FixedPanel.Panel1;
            this.splitContainer1.Location = new Point(15, 15);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.treeView1);
            this.splitContainer1.Panel1.Controls.Add(this.panel4);
            this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
            this.splitContainer1.Panel2.Controls.Add(this.panel2);
            this.splitContainer1.Size = new Size(680, 417);
            this.splitContainer1.SplitterDistance = 116;
            this.splitContainer1.SplitterWidth = 15;
            this.splitContainer1.TabIndex = 0;
            this.splitContainer1.TabStop = false;
            //
            // treeView1
            //
            this.treeView1.DrawBorder = true;
            this.treeView1.AccessibleName = "TreeView";
            this.treeView1.AllowDrop = true;
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.Location = new Point(0, 35);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new Size(116, 382);
            this.treeView1.TabIndex = 0;
            //
            // panel4
            //
            this.panel4.Controls.Add(this.filter);
            this.panel4.Dock = DockStyle.Top;
            this.panel4.Location = new Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(116, 35);
            this.panel4.TabIndex = 9;
            //
            // filter
            //
            this.filter.Dock = DockStyle.Top;
            this.filter.Location = new Point(0, 0);
            this.filter.Name = "filter";
            this.filter.Size = new Size(116, 20);
            this.filter.TabIndex = 0;
            //
            // tabControl1
            //
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Location = new Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Size = new Size(549, 417);
            this.tabControl1.TabIndex = 0;
            //
            // panel2
            //
            this.panel2.Controls.Add(this.label20);
            this.panel2.Controls.Add(this.pictureBox1);
            this.panel2.Controls.Add(this.label19);
            this.panel2.Controls.Add(this.label18);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(549, 417);
            this.panel2.TabIndex = 7;
            //
            // label20
            //
            this.label20.AutoSize = true;
            this.label20.Location = new Point(17, 71);
            this.label20.Name = "label20";
            this.label20.Size = new Size(0, 13);
            this.label20.TabIndex = 2;
            //
            // pictureBox1
            //
            this.pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.pictureBox1.Location = new Point(503, 18);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(32, 32);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            //
            // label19
            //
            this.label19.AutoSize = true;
            this.label19.Location = new Point(17, 46);
            this.label19.Name = "label19";
            this.label19.Size = new Size(0, 13);
            this.label19.TabIndex = 1;
            //
            // label18
            //
            this.label18.AutoSize = true;
            this.label18.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label18.Location = new Point(17, 21);
            this.label18.Name = "label18";
            this.label18.Size = new Size(0, 13);
            this.label18.TabIndex = 0;
            //
            // panel1
            //
            this.panel1.Controls.Add(this.tableLayoutPanel1);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 477);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(710, 33);
            this.panel1.TabIndex = 1;
            //
            // tableLayoutPanel1
            //
            this.tableLayoutPanel1.ColumnCount = 7;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.button1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.button3, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.button2, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.autoServerList, 6, 0);
            this.tableLayoutPanel1.Controls.Add(this.helpButton1, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.label28, 5, 0);
            this.tableLayoutPanel1.Controls.Add(this.button4, 3, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(710, 33);
            this.tableLayoutPanel1.TabIndex = 0;
            //
            // button1
            //
            this.button1.Location = new Point(3, 3);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.SaveNetworksClick);
            //
            // button3
            //
            this.button3.Location = new Point(165, 3);
            this.button3.Name = "button3";
            this.button3.Size = new Size(120, 23);
            this.button3.TabIndex = 2;
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.AddNetworkClick);
            //
            // button2
            //
            this.button2.Location = new Point(84, 3);
            this.button2.Name = "button2";
            this.button2.Size = new Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.CloseClick);
            //
            // autoServerList
            //
            this.autoServerList.Anchor = AnchorStyles.Right;
            this.autoServerList.AutoSize = true;
            this.autoServerList.Location = new Point(692, 9);
            this.autoServerList.Name = "autoServerList";
            this.autoServerList.Size = new Size(15, 14);
            this.autoServerList.TabIndex = 6;
            this.autoServerList.UseVisualStyleBackColor = true;
            //
            // helpButton1
            //
            this.helpButton1.AccessibleName = "Help";
            this.helpButton1.Anchor = AnchorStyles.Left;
            this.helpButton1.Cursor = Cursors.Hand;
            this.helpButton1.FlatStyle = FlatStyle.Flat;
            this.helpButton1.Location = new Point(369, 4);
            this.helpButton1.Margin = new Padding(0);
            this.helpButton1.Name = "helpButton1";
            this.helpButton1.Padding = new Padding(0, 0, 0, 2);
            this.helpButton1.Size = new Size(25, 25);
            this.helpButton1.TabIndex = 4;
            this.helpButton1.UseVisualStyleBackColor = true;
            this.helpButton1.Click += new EventHandler(this.helpButton1_Click);
            //
            // label28
            //
            this.label28.Anchor = AnchorStyles.Left;
            this.label28.AutoSize = true;
            this.label28.Location = new Point(397, 10);
            this.label28.Name = "label28";
            this.label28.Size = new Size(0, 13);
            this.label28.TabIndex = 5;
            //
            // panel3
            //
            this.panel3.Controls.Add(this.splitContainer1);
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Location = new Point(0, 30);
            this.panel3.Name = "panel3";
            this.panel3.Padding = new Padding(15);
            this.panel3.Size = new Size(710, 447);
            this.panel3.TabIndex = 1;
            //
            // topPanel
            //
            this.topPanel.Dock = DockStyle.Top;
            this.topPanel.Location = new Point(0, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new Size(710, 30);
            this.topPanel.TabIndex = 0;
            //
            // button4
            //
            this.button4.Location = new Point(291, 3);
            this.button4.Name = "button4";
            this.button4.Size = new Size(75, 23);
            this.button4.TabIndex = 3;
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new EventHandler(this.Button4OnClick);
            //
            // NetworkList
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(710, 510);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.topPanel);
            this.Name = "NetworkList";
            this.StartPosition = FormStartPosition.Manual;
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
