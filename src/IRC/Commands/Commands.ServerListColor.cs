/*
 * Implements a set of client commands as static methods of a partial Commands class. Each command
 * receives a param array, skips param[0] and starts at index 1. An optional leading word beginning
 * with '-' is read one character at a time as switches. Problems go to ShowScriptError with the
 * calling script and line, and status text goes to ClientMessage, which honours quiet. The color
 * command writes each change through Files.SaveConfig and then calls Options.LoadConfig so the
 * saved values take effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting;
using ZensaLix.Utils;
using ZensaLix.IRC.Scripting.Classes;
using static ZensaLix.IRC.Client.WindowControl;
using static ZensaLix.IRC.Scripting.Scripting;
using ZensaLix.IRC.Away;

namespace ZensaLix.IRC.Commands {
	internal static partial class Commands {
		/// <summary>
		/// Switch letters are handled left to right; 'p' and 'q' are accepted but change nothing,
		/// and unknown letters are skipped.
		/// </summary>
		internal static void OpenServerList(string[] param, string window, bool quiet, Script script, int line) {
			var network = false;
			var internalserverlist = false;
			var reload = false;

			var x = 1;

			if (x < param.Length && !string.IsNullOrEmpty(param[x]) && param[x][0] == '-') {
				string switches = param[x];
				for (var y = 0; y < switches.Length; y++) {
					switch (switches[y]) {
						case 'p':
							break;
						case 'q':
							break;
						case 'r':
							reload = true;
							break;
						case 'n':
							network = true;
							break;
						case 'o':
							internalserverlist = true;
							break;
						// This returns at once, so later letters and any reload are skipped; "-rh"
						// clears the history but never reloads.
						case 'h':
							// Clear the connection history list.
							Options.Options.ServerHistory.Clear();
							Networks.SaveServerHistory();
							ClientMessage(Language.ServerHistoryCleared,window, false, quiet);
							return;
						default:
							// Ignore any unknown switches
							break;
					}
				}
				x++;
			}

			// If '-r' is specified. then reload the serverlist
			if (reload) {
				if (!Networks.LoadNetworks(false)) {
					ShowScriptError(script, "/serverlist: error reloading serverlist file", line);
					return;
				}
				Networks.UpdateNetworks();
				return;
			}

			// Everything else is the network name
			var name = string.Join(" ", param, x, param.Length - x);

			// If there is no switch defined as a starting point then use the value from the option so as to not break backwards compatibility
			if (!network && !internalserverlist) {
				network = ServerOptions.UseNewServerlist;
			}

			// network/power/serverlist (new)
			if (network) {
				if (Options.Options.MainForm.NetworkList == null) {
					// The constructor reports a cancel through its out parameter; the field is
					// reset to null so the next call builds the form again.
					Options.Options.MainForm.NetworkList = new NetworkList(out bool cancel);
					if (cancel) {
						Options.Options.MainForm.NetworkList = null;
						return;
					}

					Options.Options.MainForm.NetworkList.Show();
				}
				// Un-minimize the network list before giving it focus
				if (Options.Options.MainForm.NetworkList.WindowState == FormWindowState.Minimized) {
					Options.Options.MainForm.NetworkList.WindowState = FormWindowState.Normal;
				}
				Options.Options.MainForm.NetworkList.Focus();

				// If there is a network name passed, focus (scroll to and select) it
				if (!string.IsNullOrEmpty(name)) {
					Options.Options.MainForm.NetworkList.FocusNetwork(name);
				}
			}
			// serverlist (old)
			else {
				if (Options.Options.MainForm.ServerList == null) {
					Options.Options.MainForm.ServerList = new ServerList();
					Options.Options.MainForm.ServerList.Show();
				}
				// Un-minimize the server list before giving it focus
				if (Options.Options.MainForm.ServerList.WindowState == FormWindowState.Minimized) {
					Options.Options.MainForm.ServerList.WindowState = FormWindowState.Normal;
				}
				Options.Options.MainForm.ServerList.Focus();
			}
		}

		internal static void Hotlink(string[] param, Server server, string window, Script script, int line) {
			// The command only works from a script whose event code is "hotlink"; any other caller
			// gets an insufficient parameters error.
			if (script == null || script.Variables == null || !script.EventCode.Compare("hotlink", true)) {
				ShowScriptError(script, "/hotlink: " + Language.InsufficientParameters, line);
				return;
			}

			var formwindow = GetFormWindow(window);
			if (formwindow?.TextView == null) {
				return;
			}

			var usedefaultmenu = false;
			var usecustommenu = false;

			var x = 1;
			if (x < param.Length && !string.IsNullOrEmpty(param[x]) && param[x][0] == '-') {
				string flags = param[x];
				foreach (var ch in flags) {
					switch (ch) {
						case 'd':
							usedefaultmenu = true;
							break;
						case 'm':
							usecustommenu = true;
							break;
					}
				}
				x++;
			}

			// Get the custom menu
			var custommenu = string.Empty;
			// The word after the switches becomes the custom menu even without 'm'; 'm' with no
			// such word is an error.
			if (x < param.Length) {
				custommenu = param[x];
			}
			else if (usecustommenu) {
				ShowScriptError(script, "/hotlink: " + Language.InsufficientParameters, line);
				return;
			}

			// All three values are assigned on every call, so a call without switches turns both
			// menu options off.
			formwindow.TextView.UseDefaultMenu = usedefaultmenu;
			formwindow.TextView.UseCustomMenu = usecustommenu;
			formwindow.TextView.CustomMenu = custommenu;
		}

		internal static void ResetIdle(string[] param, Server server) {
			var now = DateTime.UtcNow;
			// Idle start is set to now minus N seconds, so "/resetidle 30" makes the client look
			// idle for 30 seconds; a missing or non-numeric argument gives 0.
			IRC.Away.Away.GlobalIdleTime = now.AddSeconds(-(param.Length > 1 && param[1].IsNumeric() ? param[1].ToInt() : 0));
			if (server != null) {
				server.IdleTime = IRC.Away.Away.GlobalIdleTime;
			}
		}

		internal static void NextUnread(string[] param) {
			var x = 1;
			var reverse = false;

			// Only 'm' has an effect here, and it makes reverse true; x is not advanced, so later
			// words are ignored.
			if (x < param.Length && !string.IsNullOrEmpty(param[x]) && param[x][0] == '-') {
				string flags = param[x];
				foreach (var ch in flags) {
					if (ch == 'm') {
						reverse = true;
					}
				}
			}

			ActivateNextChild(true, true, false, false, true, reverse);
		}

		internal static void CloseAllTips() {
			// Tips are gathered into a separate list and closed afterwards, so the loop over
			// TaskbarNotifiers is finished before any Close call. Custom tips are kept; a tip is
			// closed when its window is not found or is an MDI child.
			var tips = new List<TaskbarNotifier>();
			foreach (var tip in Options.Options.MainForm.TaskbarNotifiers) {
				if (tip.TipItem == Utils.Enums.TipsItem.Custom) {
					continue;
				}

				var formWindow = GetFormWindow(FindWindowById(tip.WindowId));
				if ((formWindow == null) || (formWindow.IsMdiChild)) {
					tips.Add(tip);
				}
			}
			for (var x = 0; x < tips.Count; x++) {
				tips[x].Close();
			}
		}

		internal static void Mute(string[] param, bool quiet, string window) {
			// Any argument other than "on" or "off" leaves the setting as it is; the current state
			// is reported in every case.
			if (param.Length > 1 && param[1].Compare("on")) {
				SoundOptions.MuteSound = true;
			}

			if (param.Length > 1 && param[1].Compare("off")) {
				SoundOptions.MuteSound = false;
			}

			ClientMessage($"Mute is {(SoundOptions.MuteSound ? Language.On.ToLower() : Language.Off.ToLower())}", window, false, quiet);
		}

		internal static void Mdi(string[] param) {
			var x = 1;
			if (x < param.Length && !string.IsNullOrEmpty(param[x]) && param[x][0] == '-') {
				string switches = param[x];
				// Each letter applies its layout in turn, so "-ct" cascades and then tiles
				// horizontally; other letters are ignored.
				for (var y = 0; y < switches.Length; y++) {
					switch (switches[y]) {
						case 'a':
							Options.Options.MainForm.LayoutMdi(MdiLayout.ArrangeIcons);
							break;
						case 'c':
							Options.Options.MainForm.LayoutMdi(MdiLayout.Cascade);
							break;
						case 't':
							Options.Options.MainForm.LayoutMdi(MdiLayout.TileHorizontal);
							break;
						case 'v':
							Options.Options.MainForm.LayoutMdi(MdiLayout.TileVertical);
							break;
					}
				}
			}
		}

		internal static void Color(string[] param, Script script, int line) {
			var x = 1;
			var reset = false;
			var resetall = false;
			var specified = false;
			var background = false;

			// The words are joined and split again with SplitQuotes so that a quoted value stays
			// one token.
			var newparam = Strings.SplitQuotes(string.Join(" ", param), false);

			if (x < newparam.Count && !string.IsNullOrEmpty(newparam[x]) && newparam[x][0] == '-') {
				string switches = newparam[x];
				for (var y = 0; y < switches.Length; y++) {
					switch (switches[y]) {
						case 'b':
							background = true;
							break;
						case 'l':
							resetall = true;
							break;
						case 'r':
							reset = true;
							break;
						//switch ignored
						case 's':
							specified = true;
							break;
					}
				}
				x++;
			}

			// The 's' switch ends the command with no change, even when other switches are
			// present.
			if (specified) {
				return;
			}

			if (resetall) {
				Options.Options.LoadConfig();
				return;
			}

			if (x >= newparam.Count) {
				ShowScriptError(script, "/color: " + Language.InsufficientParameters, line);
				return;
			}

			var col = newparam[x];
			x++;

			var numeric = col.IsNumeric();
			var eventname = Utils.Enums.EventNameColors.None;
			int colorIndex;
			if (!numeric) {
				// A name maps to an event enum value and then to the config color index that the
				// event uses.
				eventname = ColorOptions.GetColorFromName(col);
				if (eventname == Utils.Enums.EventNameColors.None) {
					ShowScriptError(script, "/color: " + Language.InvalidParameters, line);
					return;
				}
				colorIndex = ColorOptions.GetConfigColorFromEventName(eventname);
			}
			else {
				// A numeric argument is zero-based while Colors keys are one-based; "/color 0 ..."
				// addresses key 1.
				colorIndex = col.ToInt(-1) + 1;
				if (!ColorOptions.Colors.ContainsKey(colorIndex)) {
					ShowScriptError(script, "/color: " + Language.InvalidParameters, line);
					return;
				}
			}

			// A reset restores the default for that index and saves it as "R,G,B"; no value word
			// is needed.
			if (reset) {
				if (ColorOptions.Colors.ContainsKey(colorIndex)) {
					ColorOptions.Colors[colorIndex] = ColorOptions.GetDefaultColor(colorIndex);
					Files.SaveConfig("Colors", $"Color_{colorIndex}", $"{((System.Drawing.Color)ColorOptions.Colors[colorIndex]).R},{((System.Drawing.Color)ColorOptions.Colors[colorIndex]).G},{((System.Drawing.Color)ColorOptions.Colors[colorIndex]).B}");
				}
			}
			else {
				if (x >= newparam.Count) {
					ShowScriptError(script, "/color: " + Language.InsufficientParameters, line);
					return;
				}

				// For a named event without 'b', the value is an IRC color number from 0 to 97
				// that is stored in EventColors; a value out of range is skipped here without an
				// error.
				if (eventname != Utils.Enums.EventNameColors.None && !background) {
					var eventColorIndex = newparam[x].ToInt(-1);
					if (eventColorIndex > -1 && eventColorIndex < 98) {
						ColorOptions.EventColors[eventname] = eventColorIndex;
						Files.SaveConfig("Colors", $"EventColor_{(int)eventname}", eventColorIndex.ToString());
					}
				}

				// A numeric index or the 'b' switch means the value is parsed as RGB through
				// FromRgb.
				if (numeric || background) {
					if (ColorOptions.Colors.ContainsKey(colorIndex)) {
						ColorOptions.Colors[colorIndex] = ZensaLix.IRC.Scripting.Classes.Other.FromRgb(newparam[x]);
						Files.SaveConfig("Colors", $"Color_{colorIndex}", $"{((System.Drawing.Color)ColorOptions.Colors[colorIndex]).R},{((System.Drawing.Color)ColorOptions.Colors[colorIndex]).G},{((System.Drawing.Color)ColorOptions.Colors[colorIndex]).B}");
					}
				}
				else {
					if (x >= newparam.Count) {
						ShowScriptError(script, "/color: " + Language.InsufficientParameters, line);
						return;
					}
					// For a named event, the same value also picks an entry of OrgMessageColors,
					// so "/color <name> 4" sets both EventColors[event] = 4 and Colors[index] =
					// OrgMessageColors[4].
					var ircColorIndex = newparam[x].ToInt(-1);
					if (ircColorIndex > -1 && ircColorIndex < 98) {
						ColorOptions.Colors[colorIndex] = Client.Messages.OrgMessageColors[ircColorIndex];
					}
					else {
						ShowScriptError(script, "/color: " + Language.InvalidParameters, line);
						return;
					}
					Files.SaveConfig("Colors", $"Color_{colorIndex}", $"{((System.Drawing.Color)ColorOptions.Colors[colorIndex]).R},{((System.Drawing.Color)ColorOptions.Colors[colorIndex]).G},{((System.Drawing.Color)ColorOptions.Colors[colorIndex]).B}");
				}
			}
			// Every path that changes a color reaches this reload, so saved values replace the
			// in-memory options.
			Options.Options.LoadConfig();
		}

		internal static void AutoConnect(string[] param, Server server, string window, bool quiet, Script script, int line) {
			if (server == null) {
				return;
			}

			// "on" or "off" is first saved for this window through SaveQuickServer; the stored
			// value is then read back and reported.
			if (param.Length > 1 && param[1].Compare("on")) {
				Servers.SaveQuickServer(window, true, true, Utils.Enums.UpdateServerItem.AutoConnect);
			}
			else if (param.Length > 1 && param[1].Compare("off")) {
				Servers.SaveQuickServer(window, false, true, Utils.Enums.UpdateServerItem.AutoConnect);
			}

			var autoconnect = false;
			if (ServerOptions.UseNewServerlist) {
				// With the new list, the network is found by the server's NetworkLabel; when it is
				// not found, the report says off.
				var net = Networks.GetNetwork(Networks.SavedNetworks, server.NetworkLabel);
				if (net != null) {
					autoconnect = net.AutoConnect;
				}
			}
			else if (!string.IsNullOrEmpty(server.ConnectString)) {
				// With the old list, servers.ini is scanned as key=value lines, and the first line
				// equal to ConnectString ends the scan.
				var serverlist = Utils.Files.ReadFile("servers.ini");
				for (var x = 0; x < serverlist.Count; x++) {
					var e = serverlist[x].IndexOf("=", StringComparison.Ordinal);
					if (e > -1) {
						param[0] = serverlist[x].Substring(0, e);
						e++;
						var value = serverlist[x].Substring(e, serverlist[x].Length - e);
						if (serverlist[x].Compare(server.ConnectString)) {
							var fields = value.Split('¦');
							// The flag is field 8 of the '¦'-separated value and is read only when
							// there are more than 9 fields; otherwise it stays false.
							if (fields.Length > 9) {
								autoconnect = Strings.IsBool(fields[8]);
							}
							break;
						}
					}
				}
			}

			ClientMessage($"AutoConnect is {(autoconnect ? Language.On.ToLower() : Language.Off.ToLower())}", window, false, quiet);
		}

		internal static void AutoJoin(string[] param, Server server, string window, bool quiet, Script script, int line) {
			// The server must be connected or connecting, because the flags set on it affect its
			// automatic join.
			if (server == null || (!server.IsConnected && !server.IsConnecting)) {
				ShowScriptError(script, "/autojoin: " + Language.NotConnectedToAServer, line);
				return;
			}

			var noflags = false;
			var skipflag = false;
			var delay = 0;

			if (1 < param.Length && !string.IsNullOrEmpty(param[1]) && param[1][0] == '-') {
				string flags = param[1];
				for (var i = 0; i < flags.Length; i++) {
					// When several switches apply, 's' wins over 'n', and 'n' wins over 'd'.
					switch (flags[i]) {
						case 'n': // clear skipJoin and delayJoin
							noflags = true;
							break;
						case 's': // skip autojoin
							skipflag = true;
							break;
						case 'd': // delayed autojoin
							// The digits that follow 'd' form the delay, so "-d30" gives 30
							// seconds; the loop then meets those digits again, and they match no
							// case.
							var x = i + 1;
							while (x < flags.Length && char.IsDigit(flags[x])) {
								x++;
							}
							delay = flags.Substring(i + 1, x - (i + 1)).ToInt();
							break;
					}
				}
			}
			else {
				// Calling with no switch word skips the automatic join.
				skipflag = true;
			}

			if (skipflag) {
				server.DelayJoin = 0;
				server.SkipJoin = true;
				ClientMessage(Language.SkippingAutojoinOfChannels, window, false, quiet);
			}
			else if (noflags) {
				server.SkipJoin = false;
				server.DelayJoin = 0;
				ClientMessage(Language.AutojoiningChannels, window, false, quiet);
			}
			else if (delay > 0) {
				server.SkipJoin = false;
				server.DelayJoin = delay;
				ClientMessage(string.Format(Language.AutojoiningChannelsIn0seconds, delay), window, false, quiet);
			}
		}
	}
}
