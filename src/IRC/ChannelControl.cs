/*
 * Keeps the state of one IRC channel on one server: its names, topic, mode flags and the users
 * present, each as a nested User object. Users are stored in a Hashtable keyed by lowercase nick.
 * Each add, remove, rename or clear also updates the channel's ListBox, which is looked up through
 * mainForm.windowControl on every call, so the window's list follows the table.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace IRC
{
	public class ChannelControl {

		private MainForm mainForm;
		/// <summary>
		/// Starts true; only stored and exposed here, nothing in this class reads it.
		/// </summary>
		private bool _SyncChannel = true;

		public ChannelControl(MainForm _MainForm, string _ChannelName, string _ServerName, string _NiceChannelName) {
			mainForm = _MainForm;
			_Name = _ChannelName;
			_Server = _ServerName;
			_NiceName = _NiceChannelName;
		}
		
		public bool SyncChannel {
			get { return _SyncChannel; }
			set { _SyncChannel = value; }
		}

		private string _Name;
		private string _NiceName;
		public string Name {
			get { return _Name; }
		}

		private string _Server;
		public string Server {
			get { return _Server; }
		}

		public string NiceName {
			get { return _NiceName; }
		}

		private string _Topic;
		private string _TopicSetBy;
		private string _TopicSetAt;

		/// <summary>
		/// The setter invokes TopicChanged with no null check, so a handler must be attached before
		/// Topic is assigned.
		/// </summary>
		public string Topic {
			get { return _Topic; }
			set {
				_Topic = value;
				TopicChanged(this, new EventArgs());
			}
		}

		public string TopicSetBy {
			get { return _TopicSetBy; }
			set { _TopicSetBy = value; }
		}

		public string TopicSetAt {
			get { return _TopicSetAt; }
			set { _TopicSetAt = value; }
		}

		/// <summary>
		/// One channel member; the prefix-derived flags decide how the nick is shown in the list.
		/// </summary>
		public class User {
			string _Nick;
			string _Ident = "";
			string _Host = "";
			string _RealName = "";
			int _NickColor;
			bool _isOperator;
			bool _hasVoice;
			bool _isHalfOperator;
			#region properties

			public string Nick {
				get { return _Nick; }
				set { _Nick = value; }
			}

			public string Ident {
				get { return _Ident; }
				set { _Ident = value; }
			}

			public string Host {
				get { return _Host; }
				set { _Host = value; }
			}

			public string RealName {
				get { return _RealName; }
				set { _RealName = value; }
			}

			public int NickColor {
				get { return _NickColor; }
				set { _NickColor = value; }
			}

			public bool isOperator {
				get { return _isOperator; }
				set { _isOperator = value; }
			}

			public bool hasVoice {
				get { return _hasVoice; }
				set { _hasVoice = value; }
			}

			public bool isHalfOperator {
				get { return _isHalfOperator; }
				set { _isHalfOperator = value; }
			}
			#endregion
			
			#region Constructors
			public User(string _Name) {
				if (_Name != "") {
					if (_Name.Substring(0,1) == "@") {
						_Nick = _Name.Substring(1);
						_isOperator = true;
					} else if (_Name.Substring(0,1) == "%") {
						_Nick = _Name.Substring(1);
						_isHalfOperator = true;
					} else if (_Name.Substring(0, 1) == "+") {
						_Nick = _Name.Substring(1);
						_hasVoice = true;
					} else {
						_Nick = _Name;
					}
				}
				_NickColor = Tools.GetRandInt();
			}
			#endregion
			
			/// <summary>
			/// Rebuilds the display text from the flags with one prefix at most, checked in the
			/// order operator, half-operator, voice; this text is what the ListBox holds.
			/// </summary>
			public string ChannelNick {
				get {
					if (_isOperator) {
						return "@" + _Nick;
					} else if (_isHalfOperator) {
						return "%" + _Nick;
					} else if (_hasVoice) {
						return "+" + _Nick;
					} else {
						return _Nick;
					}
				}
			}
		}
		Hashtable _UserList = new Hashtable();
		public Hashtable Users {
			get { return _UserList; }
		}

		bool _IsModerated;
		bool _IsInviteOnly;
		bool _IsPrivate;
		bool _IsSecret;
		bool _OnlyOpsSetTopic;

		public bool IsModerated {
			get { return _IsModerated; }
			set { _IsModerated = value; }
		}

		public bool IsInviteOnly {
			get { return _IsInviteOnly; }
			set { _IsInviteOnly = value; }
		}

		public bool IsPrivate {
			get { return _IsPrivate; }
			set { _IsPrivate = value; }
		}

		public bool IsSecret {
			get {return _IsSecret; }
			set { _IsSecret = value; }
		}

		public bool OnlyOpsSetTopic {
			get { return _OnlyOpsSetTopic; }
			set { _OnlyOpsSetTopic = value; }
		}

		public EventHandler TopicChanged;

		/// <summary>
		/// Returns true only when a new entry is stored; blank names and nicks already present, in
		/// any letter case, return false.
		/// </summary>
		public bool AddUser(string _User) {
			bool ret = false;
			if (_User != "" && !_UserList.ContainsKey(_User)) {
				// user doesnt exist
				User NewUser = new User(_User);
				// The key is the prefix-free lowercase nick, so "@Bob" is stored under "bob" and
				// shown as "@Bob".
				if (!_UserList.ContainsKey(NewUser.Nick.ToLower())) {
					// they're not already in channel
					_UserList.Add(NewUser.Nick.ToLower(), NewUser);
					// The ListBox is found by the lowercase channel name, a "¦" separator and the
					// server name; if no window is open, only the table changes.
					ListBox AssociatedListBox = mainForm.windowControl.GetListBox(_Name.ToLower() + "¦" + _Server);
					if (AssociatedListBox != null) {
						if (!AssociatedListBox.Items.Contains(NewUser.ChannelNick)) {
							// listbox exists, user isnt in userlist
							AssociatedListBox.Items.Add(NewUser.ChannelNick);
						}
					}
					AssociatedListBox = null;
					ret = true;
				}
			}
			return ret;
		}
		/// <summary>
		/// Looks the user up by lowercase nick with no prefix; a null argument throws at ToLower.
		/// </summary>
		public bool RemoveUser(string _User) {
			bool ret = false;
			if (_UserList.ContainsKey(_User.ToLower())) {
				// is in channel, lets remove them
				User i = (User)_UserList[_User.ToLower()];
				ListBox AssociatedListBox = mainForm.windowControl.GetListBox(_Name.ToLower() + "¦" + _Server);
				if (AssociatedListBox != null) {
					// listbox exists
					if (AssociatedListBox.Items.Contains(i.ChannelNick)) {
						// user remover, listbox exists
						AssociatedListBox.Items.Remove(i.ChannelNick);
					}
				}
				AssociatedListBox = null;
				_UserList.Remove(_User.ToLower());
				ret = true;
			}
			return ret;			
		}
		/// <summary>
		/// The list entry is removed while Nick still holds the old value, because ChannelNick
		/// derives from Nick and the old text could not be found after the change.
		/// </summary>
		public bool ChangeUserNick(string _User, string _NewNick) {
			bool ret = false;
			if(_UserList.ContainsKey(_User.ToLower())) {
				// was in channel, lets change nick
				User A = (User)_UserList[_User.ToLower()];
				ListBox TARGET = mainForm.windowControl.GetListBox(_Name.ToLower() + "¦" + _Server);
				if (TARGET != null) {
					// listbox exists
					if (TARGET.Items.Contains(A.ChannelNick)) {
						// remove user from listbox
						TARGET.Items.Remove(A.ChannelNick);
					}
				}
				A.Nick = _NewNick;
				if (TARGET != null) {
					if (!TARGET.Items.Contains(A.ChannelNick)) {
						TARGET.Items.Add(A.ChannelNick);
					}
				}
				TARGET = null;

				// Moves the same User object under the new lowercase key, keeping its flags and
				// colour.
				_UserList.Remove(_User.ToLower());
				_UserList.Add(_NewNick.ToLower(), A);
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Empties the table and, if the channel's window is open, its ListBox too.
		/// </summary>
		public void ClearUsers() {
			_UserList.Clear();
			Users.Clear();
			ListBox AssociatedListBox = mainForm.windowControl.GetListBox(_Name.ToLower() + "¦" + _Server);

			if (AssociatedListBox != null) {
				AssociatedListBox.Items.Clear();
			}
		}

	}

}
