/*
 * A three-page dialog that edits shared static data held by Abook and AutoUserControl rather than
 * copies of it. On the contacts page each list box row stands for the Abook.Users entry at the
 * same index; edits go straight into the selected user and only mark addrbk.ini for a rewrite when
 * the form closes. The whois page shows Abook's last lookup values, and both its lookup and its
 * CTCP go through the server GetServer finds. On the control page three list views mirror the
 * auto-op, auto-voice and protect lists by index, and each add or remove saves at once. While code
 * fills controls, the loading flag keeps the change handlers from writing back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ZensaLix.EventHandlers;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Options;
using ZensaLix.Utils;
using Abook = ZensaLix.IRC.Scripting.Classes.Abook;
using AutoUserControl = ZensaLix.Options.AutoUserControl;

namespace ZensaLix.GUI
{
    /// <summary>
    /// The address book (/abook, /uwho). Contacts edits the contacts of addrbk.ini. Whois shows the
    /// last /uwho lookup, looks up a nick and asks it a CTCP whose reply SetCtcp shows. Control
    /// edits the auto-op, auto-voice and protect lists of control.ini.
    /// </summary>
    internal sealed class AddressBook : CustomForm
    {
        private IContainer components;
        private TabControl tabControl1;
        private TabPage contactsPage;
        private TabPage whoisPage;
        private TabPage controlPage;

        // Contacts
        private ListBox contactList;
        /// <summary>
        /// Six parallel label/box pairs in the order nick, name, email, website, address, picture;
        /// ShowContact, ContactChanged and the constructor all rely on this order, and index 5 is
        /// the picture path that BrowsePictureClick fills.
        /// </summary>
        private Label[] contactLabels;
        private TextBoxFix[] contactFields;
        private TextBox notes;
        private CustomButton browsePicture;
        private CustomButton addContact;
        private CustomButton removeContact;

        // Whois
        private Label whoisNickLabel;
        private TextBoxFix whoisNick;
        private CustomButton lookup;
        private Label[] whoisLabels;
        /// <summary>
        /// Ten read-only boxes in the order of the constructor's whoisNames; the last one holds the
        /// CTCP reply, which SetCtcp finds by Length - 1.
        /// </summary>
        private TextBoxFix[] whoisValues;
        private CustomComboBox ctcpType;
        private CustomButton sendCtcp;

        // Control
        private TabControl controlTabs;
        /// <summary>
        /// Index 0 is auto-op, 1 auto-voice and 2 protect, the same order as the controlTabs pages
        /// and GetControlList.
        /// </summary>
        private CustomCheckBox[] useLists;
        private ListView[] controlLists;
        private TextBoxFix controlAddress;
        private TextBoxFix controlChannels;
        private TextBoxFix controlNetworks;
        private Label controlAddressLabel;
        private Label controlChannelsLabel;
        private Label controlNetworksLabel;
        private CustomButton addControl;
        private CustomButton removeControl;

        private CustomButton closeButton;

        /// <summary>
        /// The server the book was opened for; it may be null or may have left IrcCore.Servers, so
        /// GetServer checks it before use.
        /// </summary>
        private readonly Server server;
        /// <summary>
        /// True while code fills controls, so the TextChanged, SelectedIndexChanged and
        /// CheckedChanged handlers do not treat that as a user edit.
        /// </summary>
        private bool loading;

        /// <summary>
        /// A contact was added, changed or removed, so addrbk.ini is written on closing.
        /// </summary>
        private bool contactsChanged;

        internal AddressBook(Server server, string window, string nick)
        {
            this.server = server;

            InitializeComponent();

            Icon = Icons.MainIcon;
            Name = "\u0003addressbook|";
            Text = Constants.AppTitleName + Language.AddressBook;
            contactsPage.Text = Language.AddressBook;
            whoisPage.Text = Language.Whois;
            controlPage.Text = "Control";
            // Must have as many entries as contactLabels (six), or the loop below indexes past its
            // end.
            var contactNames = new[] { Language.Nick, Language.Name, Language.Email, Language.Website, Language.Address, "Picture" };
            for (var i = 0; i < contactLabels.Length; i++)
            {
                contactLabels[i].Text = contactNames[i] + ":";
            }
            browsePicture.Text = "...";
            addContact.Text = Language.Add;
            removeContact.Text = Language.Remove;
            whoisNickLabel.Text = Language.Nick + ":";
            lookup.Text = Language.Whois;
            var whoisNames = new[] { Language.Nick, Language.Name, Language.Address, Language.Channels_, Language.Server, Language.Idle, Language.LoginTime, Language.Away, Language.Status, Language.CtcpReply };
            for (var i = 0; i < whoisLabels.Length; i++)
            {
                whoisLabels[i].Text = whoisNames[i] + ":";
            }
            ctcpType.Items.AddRange(new object[] { "PING", "VERSION", "TIME", "FINGER", "USERINFO", "CLIENTINFO" });
            ctcpType.SelectedIndex = 0;
            sendCtcp.Text = Language.Ctcp;
            controlTabs.TabPages[0].Text = "Auto-op";
            controlTabs.TabPages[1].Text = "Auto-voice";
            controlTabs.TabPages[2].Text = Language.Protect;
            for (var i = 0; i < useLists.Length; i++)
            {
                useLists[i].Text = Language.Enabled;
            }
            controlAddressLabel.Text = Language.Address + ":";
            controlChannelsLabel.Text = Language.Channels_ + ":";
            controlNetworksLabel.Text = Language.Networks + ":";
            addControl.Text = Language.Add;
            removeControl.Text = Language.Remove;
            closeButton.Text = Language.Close;
            KeyPreview = true;
            KeyDown += GlobalKeyDown.Down;

            // Stores the window the book was opened from in Abook's shared state before any page
            // is filled.
            Abook.Window = window;
            LoadContacts();
            LoadControl();
            SelectNick(nick);
            // Selects the contact whose nick matches case-insensitively; the loop does not stop
            // early, so with duplicates the last match wins, and setting SelectedIndex with
            // loading false makes ShowContact show that contact.
            for (var i = 0; i < contactList.Items.Count; i++)
            {
                if (Strings.Compare(contactList.Items[i].ToString(), nick, true))
                    contactList.SelectedIndex = i;
            }

            // TopMost is decided each time the form is shown, following the main form's setting.
            Shown += (sender, args) => { TopMost = Strings.CheckTopMost(Options.Options.MainForm); };
            StartPosition = FormStartPosition.CenterParent;

            SetDarkModeColors();
        }

        /// <summary>
        /// Shows a page: 0 contacts, 1 whois, 2 control.
        /// </summary>
        internal void SelectTab(int index)
        {
            // An index outside the pages is ignored and the current page stays.
            if (index >= 0 && index < tabControl1.TabPages.Count)
                tabControl1.SelectedIndex = index;
        }

        /// <summary>
        /// Puts a nick in the whois page and shows the last lookup.
        /// </summary>
        internal void SelectNick(string nick)
        {
            // An empty or null nick keeps the text already in the box, but the values below are
            // refreshed from Abook in every case.
            if (!string.IsNullOrEmpty(nick))
                whoisNick.Text = nick;
            var values = new[] { Abook.Nick, Abook.Name, Abook.Address, Abook.Channels, Abook.Server, Abook.IdleTime, Abook.LoginTime, Abook.AwayInfo, Abook.Status, Abook.CtcpReply };
            for (var i = 0; i < whoisValues.Length; i++)
            {
                whoisValues[i].Text = values[i];
            }
        }

        /// <summary>
        /// Shows the reply to the CTCP asked from the whois page.
        /// </summary>
        internal void SetCtcp()
        {
            whoisValues[whoisValues.Length - 1].Text = Abook.CtcpReply;
        }

        /// <summary>
        /// Uses the form's own server only while a server with its name is still in
        /// IrcCore.Servers; otherwise it falls back to the server of the selected window, or null
        /// when no window is found.
        /// </summary>
        private Server GetServer()
        {
            if (server != null && Options.Options.MainForm.IrcCore.Servers.ContainsKey(server.Name))
                return server;
            var window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            return window != null ? window.Server : null;
        }

        #region Contacts

        private void LoadContacts()
        {
            contactList.Items.Clear();
            foreach (var user in Abook.Users)
            {
                contactList.Items.Add(user.Nick);
            }
            ShowContact();
        }

        /// <summary>
        /// Relies on list rows and Abook.Users sharing indices; no selection (-1) or a row past the
        /// end of Users gives null.
        /// </summary>
        private Abook.AbookUser SelectedContact =>
            contactList.SelectedIndex > -1 && contactList.SelectedIndex < Abook.Users.Count ? Abook.Users[contactList.SelectedIndex] : null;

        private void ShowContact()
        {
            // Setting the boxes' Text raises TextChanged; loading makes ContactChanged ignore it
            // instead of writing the shown values back.
            loading = true;
            var user = SelectedContact;
            var values = user != null
                ? new[] { user.Nick, user.Name, user.Email, user.Website, user.Address, user.Picture }
                : new[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
            for (var i = 0; i < contactFields.Length; i++)
            {
                contactFields[i].Text = values[i];
                contactFields[i].Enabled = user != null;
            }
            // Notes are stored with a trailing newline, which is trimmed for display: "hi\r\n"
            // shows as "hi".
            notes.Text = user != null ? user.Notes.TrimEnd('\r', '\n') : string.Empty;
            notes.Enabled = user != null;
            browsePicture.Enabled = user != null;
            removeContact.Enabled = user != null;
            loading = false;
        }

        /// <summary>
        /// Runs on every keystroke in any field or the notes and copies all the boxes into the
        /// selected user, not only the one that changed. Only the nick is trimmed. Non-empty notes
        /// get exactly one trailing newline, so "a\r\n\r\n" is stored as "a" plus one newline.
        /// </summary>
        private void ContactChanged(object sender, EventArgs e)
        {
            var user = SelectedContact;
            if (loading || user == null)
                return;
            user.Nick = contactFields[0].Text.Trim();
            user.Name = contactFields[1].Text;
            user.Email = contactFields[2].Text;
            user.Website = contactFields[3].Text;
            user.Address = contactFields[4].Text;
            user.Picture = contactFields[5].Text;
            user.Notes = string.IsNullOrEmpty(notes.Text) ? string.Empty : notes.Text.TrimEnd('\r', '\n') + Environment.NewLine;
            contactsChanged = true;
            // Only an edit of the nick box renames the list row; loading is set so any selection
            // event raised by replacing the row does not reload the fields while the user types.
            if (sender == contactFields[0])
            {
                loading = true;
                contactList.Items[contactList.SelectedIndex] = user.Nick;
                loading = false;
            }
        }

        private void AddContactClick(object sender, EventArgs e)
        {
            // The new contact takes the whois page's nick, or Language.Nick as a placeholder; a
            // nick already in the book is added again.
            var nick = !string.IsNullOrEmpty(whoisNick.Text.Trim()) ? whoisNick.Text.Trim() : Language.Nick;
            Abook.Users.Add(new Abook.AbookUser { Nick = nick });
            contactsChanged = true;
            contactList.Items.Add(nick);
            // Selecting the new last row raises SelectedIndexChanged, so ShowContact enables and
            // fills the fields for it.
            contactList.SelectedIndex = contactList.Items.Count - 1;
            contactFields[0].Focus();
        }

        private void RemoveContactClick(object sender, EventArgs e)
        {
            // Removes the same index from Abook.Users and from the list box to keep them in step,
            // then selects the row that moved into that place, or the new last row. With three
            // rows and index 2 removed, two remain and index 1 is selected. ShowContact is called
            // directly because an emptied list raises no selection that would clear and disable
            // the fields.
            var index = contactList.SelectedIndex;
            if (index < 0 || index >= Abook.Users.Count)
                return;
            Abook.Users.RemoveAt(index);
            contactsChanged = true;
            contactList.Items.RemoveAt(index);
            if (contactList.Items.Count > 0)
                contactList.SelectedIndex = Math.Min(index, contactList.Items.Count - 1);
            ShowContact();
        }

        private void BrowsePictureClick(object sender, EventArgs e)
        {
            var file = Choose.SelectFile(this, contactFields[5].Text, "5");
            // An empty result leaves the path as it was; setting the text raises ContactChanged,
            // which stores it in the user.
            if (!string.IsNullOrEmpty(file))
                contactFields[5].Text = file;
        }

        /// <summary>
        /// Writes addrbk.ini in the layout Abook.LoadUsers reads: a [nick] header, the fields and
        /// one noteN line per note line, then a blank line.
        /// </summary>
        private static void SaveContacts()
        {
            // Users with an empty nick are skipped, so a contact whose nick was cleared is dropped
            // from the file. Notes are split on newlines with empty entries removed, so blank note
            // lines are lost and numbering starts at note0: "a\r\n\r\nb\r\n" becomes note0=a and
            // note1=b. The whole file is rebuilt from Abook.Users each time.
            var sb = new StringBuilder();
            foreach (var user in Abook.Users)
            {
                if (string.IsNullOrEmpty(user.Nick))
                    continue;
                sb.Append('[').Append(user.Nick).Append(']').Append(Environment.NewLine);
                sb.Append("name=").Append(user.Name).Append(Environment.NewLine);
                sb.Append("email=").Append(user.Email).Append(Environment.NewLine);
                sb.Append("website=").Append(user.Website).Append(Environment.NewLine);
                sb.Append("ipaddr=").Append(user.Address).Append(Environment.NewLine);
                sb.Append("picture=").Append(Files.ReplacePath(user.Picture)).Append(Environment.NewLine);
                var noteLines = user.Notes.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < noteLines.Length; i++)
                {
                    sb.Append("note").Append(i).Append('=').Append(noteLines[i]).Append(Environment.NewLine);
                }
                sb.Append(Environment.NewLine);
            }
            Files.WriteFileNoBom(Files.Combine(Program.ConfDir, Constants.AddressBookFile), sb.ToString(), true);
        }

        #endregion

        #region Whois

        private void LookupClick(object sender, EventArgs e)
        {
            // Does nothing without a server or a nick; the lookup's values are not read here but
            // shown when SelectNick next runs.
            var target = GetServer();
            var nick = whoisNick.Text.Trim();
            if (target == null || string.IsNullOrEmpty(nick))
                return;
            Abook.Uwho(new[] { "/uwho", nick }, target, target.Name, false, null, 0);
        }

        private void SendCtcpClick(object sender, EventArgs e)
        {
            var target = GetServer();
            var nick = whoisNick.Text.Trim();
            if (target == null || !target.IsConnected || string.IsNullOrEmpty(nick))
                return;
            // Clears the reply box first, so an old reply is not taken for the answer to this
            // request.
            Abook.CtcpReply = string.Empty;
            SetCtcp();
            // The reply goes to this page instead of the window.
            target.UctcpSent = true;
            // Sent as an alias command, for example "/ctcp Bob PING" with the nick Bob and the
            // PING type.
            Scripting.ExecuteAlias("/ctcp " + nick + " " + ctcpType.Text, target.Name);
        }

        #endregion

        #region Control

        /// <summary>
        /// Any index other than 1 or 2, including -1 when no page is selected, maps to the auto-op
        /// list.
        /// </summary>
        private List<AutoUserControlItem> GetControlList(int index)
        {
            switch (index)
            {
                case 1:
                    return AutoUserControl.AutoVoiceUsers;
                case 2:
                    return AutoUserControl.AutoProtectUsers;
                default:
                    return AutoUserControl.AutoOpUsers;
            }
        }

        private void LoadControl()
        {
            // Only the check boxes are wrapped in loading, since setting Checked raises
            // UseListChanged, which would save the status again.
            loading = true;
            useLists[0].Checked = AutoUserControl.UseAutoOpUsers;
            useLists[1].Checked = AutoUserControl.UseAutoVoiceUsers;
            useLists[2].Checked = AutoUserControl.UseAutoProtectUsers;
            loading = false;
            for (var i = 0; i < controlLists.Length; i++)
            {
                controlLists[i].Items.Clear();
                foreach (var item in GetControlList(i))
                {
                    // Rows are added in list order, so a row index equals the list index that
                    // RemoveControlClick removes.
                    controlLists[i].Items.Add(new ListViewItem(new[] { item.Address, item.ChannelsString, item.NetworksString }));
                }
            }
            // Restores the sub-page that OnClosed remembered, when it is still in range.
            if (Abook.LastControlTab >= 0 && Abook.LastControlTab < controlTabs.TabPages.Count)
                controlTabs.SelectedIndex = Abook.LastControlTab;
        }

        private void AddControlClick(object sender, EventArgs e)
        {
            var address = controlAddress.Text.Trim();
            if (string.IsNullOrEmpty(address))
            {
                controlAddress.Focus();
                return;
            }
            var index = controlTabs.SelectedIndex;
            // Commas are stripped from the address; channels and networks are passed on as typed,
            // only trimmed.
            var item = new AutoUserControlItem(address.Replace(",", string.Empty), controlChannels.Text.Trim(), controlNetworks.Text.Trim());
            GetControlList(index).Add(item);
            controlLists[index].Items.Add(new ListViewItem(new[] { item.Address, item.ChannelsString, item.NetworksString }));
            controlAddress.Clear();
            controlChannels.Clear();
            controlNetworks.Clear();
            // Unlike contacts, control lists are written at once after each add.
            AutoUserControl.SaveUsers();
        }

        private void RemoveControlClick(object sender, EventArgs e)
        {
            var index = controlTabs.SelectedIndex;
            var listView = controlLists[index];
            if (listView.SelectedIndices.Count == 0)
                return;
            var list = GetControlList(index);
            // Walks the selected rows from the highest index down, so removing one row does not
            // shift those still to be removed; with rows 1 and 3 selected, 3 goes first, then 1.
            for (var i = listView.SelectedIndices.Count - 1; i >= 0; i--)
            {
                var row = listView.SelectedIndices[i];
                if (row < list.Count)
                    list.RemoveAt(row);
                listView.Items.RemoveAt(row);
            }
            AutoUserControl.SaveUsers();
        }

        private void UseListChanged(object sender, EventArgs e)
        {
            if (loading)
                return;
            // All three flags are written from the boxes whichever one changed, then saved
            // together.
            AutoUserControl.UseAutoOpUsers = useLists[0].Checked;
            AutoUserControl.UseAutoVoiceUsers = useLists[1].Checked;
            AutoUserControl.UseAutoProtectUsers = useLists[2].Checked;
            AutoUserControl.SaveControlStatus();
        }

        #endregion

        private void CloseClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Contacts are written only when an edit set contactsChanged; the control sub-page is
        /// remembered for the next opening, nick lists are redrawn, and the main form's reference
        /// to this closed book is cleared.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (contactsChanged)
                SaveContacts();
            Abook.LastControlTab = controlTabs.SelectedIndex;
            NicklistBox.InvalidateAll();
            Options.Options.MainForm.AddressBook = null;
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
        /// Builds all controls in code and wires their handlers; the array sizes (6 contact fields,
        /// 10 whois values, 3 control lists) fix the counts that the constructor's name arrays and
        /// the code above must match, and the contact list's selection handler skips ShowContact
        /// while loading is set.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            tabControl1 = new TabControl();
            contactsPage = new TabPage();
            whoisPage = new TabPage();
            controlPage = new TabPage();
            contactList = new ListBox();
            contactLabels = new Label[6];
            contactFields = new TextBoxFix[6];
            notes = new TextBox();
            browsePicture = new CustomButton();
            addContact = new CustomButton();
            removeContact = new CustomButton();
            whoisNickLabel = new Label();
            whoisNick = new TextBoxFix();
            lookup = new CustomButton();
            whoisLabels = new Label[10];
            whoisValues = new TextBoxFix[10];
            ctcpType = new CustomComboBox();
            sendCtcp = new CustomButton();
            controlTabs = new TabControl();
            useLists = new CustomCheckBox[3];
            controlLists = new ListView[3];
            controlAddress = new TextBoxFix();
            controlChannels = new TextBoxFix();
            controlNetworks = new TextBoxFix();
            controlAddressLabel = new Label();
            controlChannelsLabel = new Label();
            controlNetworksLabel = new Label();
            addControl = new CustomButton();
            removeControl = new CustomButton();
            closeButton = new CustomButton();
            tabControl1.SuspendLayout();
            SuspendLayout();
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(contactsPage);
            tabControl1.Controls.Add(whoisPage);
            tabControl1.Controls.Add(controlPage);
            tabControl1.Location = new Point(8, 8);
            tabControl1.Name = "tabControl1";
            tabControl1.Size = new Size(520, 330);
            tabControl1.TabIndex = 0;
            // 
            // contactsPage: list on the left, the contact's fields on the right
            // 
            contactsPage.Name = "contactsPage";
            contactsPage.Padding = new Padding(3);
            contactList.Location = new Point(6, 6);
            contactList.Name = "contactList";
            contactList.Size = new Size(150, 264);
            contactList.TabIndex = 0;
            contactList.SelectedIndexChanged += (sender, args) =>
            {
                if (!loading)
                    ShowContact();
            };
            contactsPage.Controls.Add(contactList);
            for (var i = 0; i < contactFields.Length; i++)
            {
                contactLabels[i] = new Label { AutoSize = true, Location = new Point(166, 9 + i * 26), Name = "contactLabel" + (i + 1) };
                contactFields[i] = new TextBoxFix { Location = new Point(240, 6 + i * 26), Name = "contactField" + (i + 1), Size = new Size(260, 20), TabIndex = 1 + i };
                contactFields[i].TextChanged += ContactChanged;
                contactsPage.Controls.Add(contactLabels[i]);
                contactsPage.Controls.Add(contactFields[i]);
            }
            contactFields[5].Size = new Size(226, 20);
            browsePicture.Location = new Point(470, 135);
            browsePicture.Name = "browsePicture";
            browsePicture.Size = new Size(30, 22);
            browsePicture.TabIndex = 7;
            browsePicture.Click += BrowsePictureClick;
            notes.Location = new Point(166, 164);
            notes.Multiline = true;
            notes.Name = "notes";
            notes.ScrollBars = ScrollBars.Vertical;
            notes.Size = new Size(334, 106);
            notes.TabIndex = 8;
            notes.TextChanged += ContactChanged;
            addContact.Location = new Point(6, 274);
            addContact.Name = "addContact";
            addContact.Size = new Size(72, 23);
            addContact.TabIndex = 9;
            addContact.Click += AddContactClick;
            removeContact.Location = new Point(84, 274);
            removeContact.Name = "removeContact";
            removeContact.Size = new Size(72, 23);
            removeContact.TabIndex = 10;
            removeContact.Click += RemoveContactClick;
            contactsPage.Controls.Add(browsePicture);
            contactsPage.Controls.Add(notes);
            contactsPage.Controls.Add(addContact);
            contactsPage.Controls.Add(removeContact);
            // 
            // whoisPage: the nick, the lookup's values and the CTCP
            // 
            whoisPage.Name = "whoisPage";
            whoisNickLabel.AutoSize = true;
            whoisNickLabel.Location = new Point(6, 9);
            whoisNickLabel.Name = "whoisNickLabel";
            whoisNick.Location = new Point(100, 6);
            whoisNick.Name = "whoisNick";
            whoisNick.Size = new Size(200, 20);
            whoisNick.TabIndex = 0;
            lookup.Location = new Point(306, 5);
            lookup.Name = "lookup";
            lookup.Size = new Size(75, 23);
            lookup.TabIndex = 1;
            lookup.Click += LookupClick;
            whoisPage.Controls.Add(whoisNickLabel);
            whoisPage.Controls.Add(whoisNick);
            whoisPage.Controls.Add(lookup);
            for (var i = 0; i < whoisValues.Length; i++)
            {
                whoisLabels[i] = new Label { AutoSize = true, Location = new Point(6, 41 + i * 24), Name = "whoisLabel" + (i + 1) };
                whoisValues[i] = new TextBoxFix { Location = new Point(100, 38 + i * 24), Name = "whoisValue" + (i + 1), ReadOnly = true, Size = new Size(400, 20), TabIndex = 2 + i };
                whoisPage.Controls.Add(whoisLabels[i]);
                whoisPage.Controls.Add(whoisValues[i]);
            }
            ctcpType.DropDownStyle = ComboBoxStyle.DropDownList;
            ctcpType.Location = new Point(100, 278);
            ctcpType.Name = "ctcpType";
            ctcpType.Size = new Size(120, 21);
            ctcpType.TabIndex = 12;
            sendCtcp.Location = new Point(226, 277);
            sendCtcp.Name = "sendCtcp";
            sendCtcp.Size = new Size(75, 23);
            sendCtcp.TabIndex = 13;
            sendCtcp.Click += SendCtcpClick;
            whoisPage.Controls.Add(ctcpType);
            whoisPage.Controls.Add(sendCtcp);
            // 
            // controlPage: one list per kind of user, and the fields of a new entry
            // 
            controlPage.Name = "controlPage";
            controlTabs.Location = new Point(6, 6);
            controlTabs.Name = "controlTabs";
            controlTabs.Size = new Size(500, 200);
            controlTabs.TabIndex = 0;
            for (var i = 0; i < controlLists.Length; i++)
            {
                var page = new TabPage { Name = "controlTab" + (i + 1) };
                useLists[i] = new CustomCheckBox { AutoSize = true, Location = new Point(6, 6), Name = "useList" + (i + 1), TabIndex = 0 };
                useLists[i].CheckedChanged += UseListChanged;
                controlLists[i] = new ListView
                {
                    FullRowSelect = true,
                    HideSelection = false,
                    Location = new Point(6, 30),
                    Name = "controlList" + (i + 1),
                    Size = new Size(480, 138),
                    TabIndex = 1,
                    View = View.Details
                };
                controlLists[i].Columns.Add(Language.Address, 200);
                controlLists[i].Columns.Add(Language.Channels_, 140);
                controlLists[i].Columns.Add(Language.Networks, 130);
                page.Controls.Add(useLists[i]);
                page.Controls.Add(controlLists[i]);
                controlTabs.TabPages.Add(page);
            }
            var controlLabels = new[] { controlAddressLabel, controlChannelsLabel, controlNetworksLabel };
            var controlFields = new[] { controlAddress, controlChannels, controlNetworks };
            for (var i = 0; i < controlFields.Length; i++)
            {
                controlLabels[i].AutoSize = true;
                controlLabels[i].Location = new Point(6, 217 + i * 26);
                controlFields[i].Location = new Point(100, 214 + i * 26);
                controlFields[i].Size = new Size(240, 20);
                controlFields[i].TabIndex = 1 + i;
                controlPage.Controls.Add(controlLabels[i]);
                controlPage.Controls.Add(controlFields[i]);
            }
            addControl.Location = new Point(350, 213);
            addControl.Name = "addControl";
            addControl.Size = new Size(75, 23);
            addControl.TabIndex = 4;
            addControl.Click += AddControlClick;
            removeControl.Location = new Point(431, 213);
            removeControl.Name = "removeControl";
            removeControl.Size = new Size(75, 23);
            removeControl.TabIndex = 5;
            removeControl.Click += RemoveControlClick;
            controlPage.Controls.Add(controlTabs);
            controlPage.Controls.Add(addControl);
            controlPage.Controls.Add(removeControl);
            // 
            // closeButton
            // 
            closeButton.Location = new Point(453, 344);
            closeButton.Name = "closeButton";
            closeButton.Size = new Size(75, 23);
            closeButton.TabIndex = 1;
            closeButton.Click += CloseClick;
            // 
            // AddressBook
            // 
            CancelButton = closeButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(536, 377);
            Controls.Add(tabControl1);
            Controls.Add(closeButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            ShowInTaskbar = false;
            tabControl1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
