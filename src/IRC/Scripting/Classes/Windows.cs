/*
 * Implements script identifiers and commands that read and change client windows: receive and send
 * DCC transfers, channel, DCC chat and query windows, plus commands that close, rename, create or
 * restyle custom windows and add, insert, select, color, iconize, delete or replace lines. The
 * identifiers pick their target either by a 1-based position among matching items, where position
 * 0 returns the count, or by name or wildcard, and then switch on a property suffix such as ".cid"
 * to return a string, with "$true"/"$false" for booleans. The line commands share one pattern:
 * parse an optional switch word of single-letter flags and an optional color, resolve the target
 * window via -S, -W or an "@" name (or else the calling window), and then write either to the
 * window's nicklist or to its TextView. All state they touch lives in shared registries such as
 * WindowControl.Windows, the DCC thread list and the main form's dock manager; the class itself
 * keeps only constants.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.GUI.Controls;
using ZensaLix.GUI.Docking;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.DCC;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes
{
	/// <summary>
	/// Stateless static helpers; every method works on the global window registry, the DCC lists
	/// and the main form, so calls must run on the UI thread that owns those forms.
	/// </summary>
	internal static class Windows
	{
		/// <summary>
		/// Win32 insert-after value HWND_TOPMOST, passed to SetWindowPos by the -o switch of
		/// /window.
		/// </summary>
		private const int HwndTopmost = -1;
		/// <summary>
		/// Win32 insert-after value HWND_NOTOPMOST, passed to SetWindowPos by the -u switch of
		/// /window to take a window out of the topmost band.
		/// </summary>
		private const int HwndNoTopmost = -2;
		/// <summary>
		/// SWP_NOACTIVATE flag, so that changing the z-order of a window does not also give it
		/// focus.
		/// </summary>
		private const uint SwpNoActivate = 0x0010;
		/// <summary>
		/// SW_SHOWNOACTIVATE, used to make a topmost window visible when it is hidden or minimized
		/// without activating it.
		/// </summary>
		private const int SwShowNoActivate = 4;
		/// <summary>
		/// Marker character placed inside display lines to delimit the nick column; Echo wraps the
		/// first word with it, and the separator check strips it before comparing a line with "-".
		/// </summary>
		private const char ColumnChar = '\uE210';

		#region Windows Identifier

		/// <summary>
		/// Returns a property of a receiving DCC transfer. A numeric first parameter is a 1-based
		/// position among all receives; otherwise the first parameter is a nick wildcard and the
		/// second parameter, default 1, is the position among matching receives. For example,
		/// get(bob*,2) returns the second receive whose nick matches "bob*". Position 0 returns the
		/// number of matches, and a missing transfer returns an empty string.
		/// </summary>
		internal static string Get(List<string> parameters, Script script, string property)
		{
			int counter = parameters[0].ToInt();
			int index = 0;
			Regex regex = null;
			// For a wildcard query the numeric value parsed at the start is discarded and the
			// counter comes from the second parameter.
			if (!Num.IsNumeric(parameters[0]))
			{
				counter = (parameters.Count > 1) ? parameters[1].ToInt(1) : 1;
				regex = parameters[0].WildCard();
			}
			DccFile dccWindow = null;
			// Inside the FILERCVD and GETFAIL events, the single argument "-1" stands for the
			// transfer that raised the event, so no search is needed.
			if (String.Compare(script.EventCode, "FILERCVD", StringComparison.OrdinalIgnoreCase) == 0 || 
				String.Compare(script.EventCode, "GETFAIL", StringComparison.OrdinalIgnoreCase) == 0)
			{
				if (parameters.Count == 1 && String.Compare(parameters[0], "-1", StringComparison.Ordinal) == 0)
				{
					dccWindow = script.DccFile;
				}
			}
			
			if (dccWindow == null)
			{
				// Counts only receives (IsSend false), in the order of the DCC thread list, so
				// positions shift when transfers start or end.
				foreach (DccFile t in IRC.DCC.Dcc.Threads)
				{
					DccFile tmpFile = t;
					if (!tmpFile.IsSend && (regex == null || regex.IsMatch(tmpFile.Nick)))
					{
						index++;
						// index only reaches the counter after being incremented, so a counter of
						// 0 never matches; the loop then runs to the end and index holds the
						// total, which is returned further down.
						if (index == counter)
						{
							dccWindow = tmpFile;
							break;
						}
					}
				}
			}
			if (dccWindow != null)
			{
				switch (property)
				{
					// Transfers have no window, so window id and handle are always empty here.
					case ".wid":
					case ".hwnd":
						return String.Empty;
					case ".cid":
						// The connection id is the server key with its first character dropped,
						// the same convention that the channel, chat and query identifiers use.
						return (dccWindow.Server != null) ? dccWindow.Server.Name.Substring(1) : String.Empty;
					case ".file":
						return Path.GetFileName(dccWindow.FilePath);
					case ".path":
						return Utils.Files.TrailingSlash(Path.GetDirectoryName(dccWindow.FilePath));
					case ".rcvd":
						return dccWindow.BytesTransfered.ToString();
					case ".pc":
						// Whole-number percentage using integer division, so 512 of 2048 bytes
						// gives 25 and 2047 of 2048 gives 99.
						return (dccWindow.BytesTransfered * 100 / dccWindow.FileSize).ToString();
					case ".secs":
						// A running transfer is timed against the current UTC clock; a finished
						// one uses its recorded end time, so the value stops growing once Ended is
						// set.
						if (!dccWindow.Ended)
						{
							return Math.Round((DateTime.UtcNow - dccWindow.StartedAt).TotalSeconds).ToString();
						}
						return Math.Round((dccWindow.EndedAt - dccWindow.StartedAt).TotalSeconds).ToString();
					case ".done":
						// Done when the transferred bytes have reached the file size; this is not
						// tied to Ended, so a failed transfer reports $false.
						return (dccWindow.BytesTransfered < dccWindow.FileSize) ? "$false" : "$true";
					case ".resume":
						return dccWindow.ResumeBytes.ToString();
					case ".ip":
						return dccWindow.TextIp;
					case ".cps":
						return dccWindow.Rate.ToString();
					case ".status":
						return dccWindow.Status;
					case ".port":
						return dccWindow.HostPort.ToString();
					case ".size":
						return dccWindow.FileSize.ToString();
					// Any other property, including the empty one, returns the nick.
					default:
						return dccWindow.Nick;
				}
			}
			// Reached when nothing matched: a zero counter yields the count gathered above, and
			// any other value yields an empty string.
			if (counter == 0)
			{
				return index.ToString();
			}
			return String.Empty;
		}

		/// <summary>
		/// Counterpart of the receive identifier for sending transfers: the same position and
		/// wildcard rules, with FILESENT/SENDFAIL as the events in which "-1" means the current
		/// transfer, ".sent" for bytes transferred, and ".lra" always empty.
		/// </summary>
		internal static string Send(List<string> parameters, Script script, string property)
		{
			int counter = parameters[0].ToInt();
			int index = 0;
			Regex regex = null;
			if (!Num.IsNumeric(parameters[0]))
			{
				counter = (parameters.Count > 1) ? parameters[1].ToInt(1) : 1;
				regex = parameters[0].WildCard();
			}
			DccFile dccWindow = null;
			if (String.Compare(script.EventCode, "FILESENT", StringComparison.OrdinalIgnoreCase) == 0 || 
				String.Compare(script.EventCode, "SENDFAIL", StringComparison.OrdinalIgnoreCase) == 0)
			{
				if (parameters.Count == 1 && String.Compare(parameters[0], "-1", StringComparison.Ordinal) == 0)
				{
					dccWindow = script.DccFile;
				}
			}
			if (dccWindow == null)
			{
				foreach (DccFile t in IRC.DCC.Dcc.Threads)
				{
					DccFile tmpFile = t;
					// Only sending transfers are counted, so positions are independent of those
					// used by the receive identifier.
					if (tmpFile.IsSend && (regex == null || regex.IsMatch(tmpFile.Nick)))
					{
						index++;
						if (index == counter)
						{
							dccWindow = tmpFile;
							break;
						}
					}
				}
			}
			if (dccWindow != null)
			{
				switch (property)
				{
					case ".lra":
					case ".wid":
					case ".hwnd":
						return String.Empty;
					case ".cid":
						return (dccWindow.Server != null) ? dccWindow.Server.Name.Substring(1) : String.Empty;
					case ".file":
						return Path.GetFileName(dccWindow.FilePath);
					case ".path":
						return Utils.Files.TrailingSlash(Path.GetDirectoryName(dccWindow.FilePath));
					case ".sent":
						return dccWindow.BytesTransfered.ToString();
					case ".pc":
						// Same integer percentage as for receives, for example 300 of 1200 bytes
						// gives 25.
						return (dccWindow.BytesTransfered * 100 / dccWindow.FileSize).ToString();
					case ".secs":
						if (!dccWindow.Ended)
						{
							return Math.Round((DateTime.UtcNow - dccWindow.StartedAt).TotalSeconds).ToString();
						}
						return Math.Round((dccWindow.EndedAt - dccWindow.StartedAt).TotalSeconds).ToString();
					case ".done":
						return (dccWindow.BytesTransfered < dccWindow.FileSize) ? "$false" : "$true";
					case ".resume":
						return dccWindow.ResumeBytes.ToString();
					case ".ip":
						return dccWindow.TextIp;
					case ".cps":
						return dccWindow.Rate.ToString();
					case ".status":
						return dccWindow.Status;
					case ".port":
						return dccWindow.HostPort.ToString();
					case ".size":
						return dccWindow.FileSize.ToString();
					default:
						return dccWindow.Nick;
				}
			}
			// As with receives, position 0 returns the number of matching sends and a miss returns
			// an empty string.
			if (counter == 0)
			{
				return index.ToString();
			}
			return String.Empty;
		}

		internal static string Chan(Script script, List<string> parameters, string property)
		{
			// Channel windows are keyed by server, so without a server there is nothing to look
			// up.
			if (script.Server == null)
			{
				return String.Empty;
			}
			FormWindow window = null;
			// A parameter that neither starts with "@" nor looks like a channel name under the
			// server's channel prefixes is read as a position.
			if (!parameters[0].StartsWith("@", StringComparison.Ordinal) &&
				!Utils.Tools.IsChan(script.Server.ChannelPrefix, parameters[0]))
			{
				int counter = parameters[0].ToInt();
				if (counter < 0)
				{
					return String.Empty;
				}
				int i = 0;
				// Positions follow the order of the switchbar buttons rather than the registry, so
				// the Nth channel is the Nth one shown for this server.
				foreach (object win in Options.Options.MainForm.Switchbar.Items)
				{
					FormWindow tmpWindow = WindowControl.GetFormWindow(((ToolStripItem)win).Name);
					if (tmpWindow != null)
					{
						if (tmpWindow.WindowType == Utils.Enums.WindowType.Channel && ReferenceEquals(tmpWindow.Server, script.Server))
						{
							i++;
							if (counter == i)
							{
								window = tmpWindow;
								break;
							}
						}
					}
				}
				// With position 0 the loop never breaks, so i ends as the number of this server's
				// channel windows.
				if (counter == 0)
				{
					return i.ToString();
				}
			}
			else
			{
				// "@id" is resolved to the channel's name, which overwrites the caller's parameter
				// list, and the lookup below then uses that name; an id that is not a channel
				// leaves the "@" text in place and so normally finds nothing.
				if (parameters[0].StartsWith("@", StringComparison.Ordinal) && parameters[0].Substring(1).IsIntNumeric())
				{
					window = WindowControl.FindFormWindowById(parameters[0].Substring(1).ToInt());
					if (window != null && window.WindowType == Utils.Enums.WindowType.Channel)
					{
						parameters[0] = window.WindowName;
					}
				}
				// Window keys join the window name and the server name with "¦".
				window = WindowControl.GetFormWindow(parameters[0] + "¦" + script.Server.Name);
			}
			if (window == null)
			{
				return String.Empty;
			}
			// The channel object may be missing even when the window exists, so every
			// channel-based property below falls back to $false or an empty string.
			Core.Channel.Channel channel = Scripting.FindChannel(window);
			switch (property)
			{
				case ".stamp":
					return Messages.TimestampStatus(window) ? "$true" : "$false";
				case ".hwnd":
					return window.Handle.ToString();
				case ".wid":
					return window.WindowId.ToString();
				case ".cid":
					return (window.Server != null) ? window.Server.Name.Substring(1) : String.Empty;
				case ".idle":
					// Whole seconds since the window was last idle-stamped, truncated toward zero.
					return ((long)(DateTime.UtcNow - window.Idle).TotalSeconds).ToString();
				case ".inwho":
					return (channel == null || !channel.Inwho) ? "$false" : "$true";
				case ".banlist":
					// ".banlist" and ".ibl" read the same ban-sync flag.
					return (channel == null || !channel.BanSynced2) ? "$false" : "$true";
				case ".ibl":
					return (channel == null || !channel.BanSynced2) ? "$false" : "$true";
				case ".iel":
					return (channel == null || !channel.ExceptionSynced2) ? "$false" : "$true";
				case ".iil":
					return (channel == null || !channel.InviteSynced2) ? "$false" : "$true";
				case ".iql":
					return (channel == null || !channel.QuietSynced2) ? "$false" : "$true";
				case ".ial":
					return (channel == null || !channel.IalIsFilled) ? "$false" : "$true";
				case ".topic":
					return (channel == null) ? String.Empty : channel.Topic;
				case ".topicsetby":
					return (channel == null) ? String.Empty : channel.TopicSetBy;
				case ".topicsetat":
					return (channel == null) ? String.Empty : channel.TopicSetAt;
				case ".mode":
					if (channel != null)
					{
						char[] chars = channel.ChannelModes.ToCharArray();  
						// Sorts the mode letters case-insensitively before adding "+", so modes
						// "tnK" compare as k, n, t and come out as "+Knt"; the order of a letter
						// and its other-case twin is not defined by the sort.
						Array.Sort(chars, (x, y) => Char.ToLower(x) - Char.ToLower(y));
						return "+" + new string(chars);
					}
					return String.Empty;
				case ".rawmode":
					// Passes false to GetModes for the raw mode string, unlike ".mode", which is
					// built from ChannelModes.
					return (channel == null) ? String.Empty : channel.GetModes(false);
				case ".key":
					return (channel == null) ? String.Empty : channel.ChannelPassword;
				case ".limit":
					return (channel == null) ? String.Empty : channel.ChannelLimit.ToString();
				case ".logfile":
					// Returns the log path only when that file exists on disk.
					string logfile = Logging.FindFullLogFile(window.WindowName, script.Server.Network);
					return File.Exists(logfile) ? logfile : String.Empty;
				case ".lastnick":
					return window.LastSpoke;
				case ".lasttime":
					return window.LastSpokeTime;
				case ".status":
					// While connected the status is the lower-cased name of ChannelStatus; once
					// the server is disconnected every channel reports "parted".
					if (script.Server.IsConnected)
					{
						return window.ChannelStatus.ToString().ToLower();
					}
					return "parted";
				case "":
					return window.WindowName;
				default:
					return String.Empty;
			}
		}

		internal static void Close(string[] param, string window, Server server)
		{
			int i;

			if (param.Length == 1)
			{
				FormWindow tmpWin = WindowControl.GetFormWindow(window);
				if (tmpWin != null)
				{
					tmpWin.Close();
				}
				return;
			}

			i = 1;

			bool closeChats = false;
			bool closeQueries = false;
			bool closeStatus = false;
			bool closeCustoms = false;
			bool closeLists = false;
			bool closeAll = false;
			bool closeTips = false;

			if (i < param.Length)
			{
				// Only a word starting with '-' is taken as switches; letters that are not listed
				// are ignored, and i is advanced past the word so that later words are names.
				if (!String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
				{
					int p;
					for (p = 0; p < param[i].Length; p++)
					{
						switch (param[i][p])
						{
							case 'a':
								closeAll = true;
								break;
							case 'c':
								closeChats = true;
								break;
							case 'f':
							case 'g':
							case 'i':
							case 'l':
							case 's':
								closeLists = true;
								break;
							case 'm':
								closeQueries = true;
								break;
							case 'p':
								closeTips = true;
								break;
							case 't':
								closeStatus = true;
								break;
							case '@':
								closeCustoms = true;
								break;
						}
					}
					i++;
				}
			}

			// Works on a snapshot because each Close can change WindowControl.Windows while the
			// loop is still running.
			FormWindow[] wins = new FormWindow[WindowControl.Windows.Count];
			WindowControl.Windows.CopyTo(wins, 0);

			if (closeLists)
			{
				// Channel list forms are copied out before they are closed and the dictionary is
				// then cleared in one step, so closing does not change the collection while it is
				// being enumerated.
				ChannelListForm[] lists = new ChannelListForm[Options.Options.MainForm.ChannelList.Count];
				Options.Options.MainForm.ChannelList.Values.CopyTo(lists, 0);
				foreach (ChannelListForm form in lists)
				{
					form.Close();
				}
				Options.Options.MainForm.ChannelList.Clear();
			}

			if (closeTips)
			{
				Commands.Commands.CloseAllTips();
			}

			List<FormWindow> closeList = new List<FormWindow>();

			for (int j = 0; j < wins.Length; j++)
			{
				FormWindow fw = wins[j];
				// Skips snapshot entries that are no longer registered, for example because an
				// earlier close in this loop removed them.
				if (WindowControl.Windows.Contains(fw))
				{
					if (closeCustoms)
					{
						// With -@, every remaining "@id" word closes the custom window with that
						// id whatever its server; closeList stops one window from being closed
						// twice.
						for (int n = i; n < param.Length; n++)
						{
							if (param[n].StartsWith("@", StringComparison.Ordinal) &&
								param[n].Substring(1).IsIntNumeric())
							{
								int id = param[n].Substring(1).ToInt(-1);
								if (id == fw.WindowId)
								{
									if (!closeList.Contains(fw))
									{
										// DisableWarning is set before each scripted Close, here
										// and in every branch below.
										fw.DisableWarning = true;
										fw.Close();
										closeList.Add(fw);
									}
								}
							}
						}
					}
					// The other categories only touch windows on the given server unless -a was
					// given.
					if (ReferenceEquals(fw.Server, server) || closeAll)
					{
						if (fw.WindowType == Utils.Enums.WindowType.Private && closeQueries)
						{
							// With no name words left, every query on the server closes; otherwise
							// only queries whose name matches one of the wildcards.
							if (i >= param.Length)
							{
								if (!closeList.Contains(fw))
								{
									fw.DisableWarning = true;
									fw.Close();
									closeList.Add(fw);
								}
							}
							else
							{
								for (int n = i; n < param.Length; n++)
								{
									if (param[n].WildCard().IsMatch(fw.WindowName) && !closeList.Contains(fw))
									{
										fw.DisableWarning = true;
										fw.Close();
										closeList.Add(fw);
									}
								}
							}
						}
						else if (wins[j].WindowType == Utils.Enums.WindowType.Server && closeStatus)
						{
							// Status windows ignore name words; -t closes the server window
							// outright.
							if (!closeList.Contains(fw))
							{
								fw.DisableWarning = true;
								fw.Close();
								closeList.Add(fw);
							}
						}
						else if (wins[j].WindowType == Utils.Enums.WindowType.Chat && closeChats)
						{
							// Chat windows follow the same rule as queries: all of them when no
							// names are given, otherwise only wildcard matches.
							if (i >= param.Length)
							{
								if (!closeList.Contains(fw))
								{
									fw.DisableWarning = true;
									fw.Close();
									closeList.Add(fw);
								}
							}
							else
							{
								for (int n = i; n < param.Length; n++)
								{
									if (param[n].WildCard().IsMatch(fw.WindowName) && !closeList.Contains(fw))
									{
										fw.DisableWarning = true;
										fw.Close();
										closeList.Add(fw);
									}
								}
							}
						}
						else if (fw.WindowType == Utils.Enums.WindowType.Custom && closeCustoms)
						{
							// Custom windows also match by wildcard name, in addition to the "@id"
							// matches handled above.
							if (i >= param.Length)
							{
								if (!closeList.Contains(fw))
								{
									fw.DisableWarning = true;
									fw.Close();
									closeList.Add(fw);
								}
							}
							else
							{
								for (int n = i; n < param.Length; n++)
								{
									if (param[n].WildCard().IsMatch(fw.WindowName) && !closeList.Contains(fw))
									{
										fw.DisableWarning = true;
										fw.Close();
										closeList.Add(fw);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Renames a window: param[1] is the existing name, param[2] the new "@" name, and any
		/// further words become text shown after the name in the title bar. It reports a script
		/// error and changes nothing when there are too few words, the source is unknown, the new
		/// name lacks "@", or another window already has the new name.
		/// </summary>
		internal static void RenWin(string[] param, Script script, int line)
		{
			// /renwin window newname text
			if (param.Length < 3)
			{
				Scripting.ShowScriptError(script, "/renwin: " + Language.InsufficientParameters, line);
				return;
			}
			if (!WindowControl.ContainsWindow(param[1]))
			{
				Scripting.ShowScriptError(script, "/renwin: " + Language.InvalidWindow, line);
				return;
			}
			if (!param[2].StartsWith("@", StringComparison.OrdinalIgnoreCase))
			{
				Scripting.ShowScriptError(script, "/renwin: " + Language.InvalidParameters, line);
				return;
			}
			// A rename that only changes letter case skips the clash check, because the existing
			// window would otherwise collide with itself.
			if (!String.Equals(param[1], param[2], StringComparison.OrdinalIgnoreCase))
			{
				if (WindowControl.ContainsWindow(param[2]))
				{
					Scripting.ShowScriptError(script, "/renwin: " + String.Format(Language.WindowExists, param[2]), line);
					return;
				}
			}

			//rename with custom text
			WindowControl.Rename(param[1], param[2]);
			// With exactly three words the join is empty, so the title is left as Rename set it.
			string window = String.Join(" ", param, 3, param.Length - 3);
			if (String.IsNullOrEmpty(window))
			{
				return;
			}
			FormWindow formWindow = WindowControl.GetFormWindow(param[2]);
			if (formWindow == null)
			{
				return;
			}
			// For example, renaming to "@log" with text "server notices" sets the title to "@log
			// server notices".
			formWindow.Text = String.Format("{0} {1}", formWindow.WindowName, window);
		}

		/// <summary>
		/// True only when the rectangle lies fully inside the working area of a single screen, so a
		/// form that spans two monitors or overlaps a taskbar returns false.
		/// </summary>
		internal static bool IsOnScreen(Rectangle formRectangle)
		{
			foreach (Screen screen in Screen.AllScreens)
			{
				if (screen.WorkingArea.Contains(formRectangle))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Creates or updates a custom "@" window for /window. Words are read in a fixed order: a
		/// '-' switch word, a second '-' word that is skipped, a '+' border-style word, the window
		/// name, a transparency color when -A is given, x y width height, a "/command", a ".txt"
		/// file (skipped), an "@" text style (skipped), then font name and size or an icon path. A
		/// new window is built and registered only when the name is unknown; the flags after the
		/// build block apply to both new and existing windows.
		/// </summary>
		internal static void Window(string[] param, Server server, Script script, int line)
		{
			bool closeWindow = false;
			bool clientSize = false;
			bool hide = false;
			bool picture = false;
			bool desktop = false;
			bool onTop = false;
			bool noTop = false;
			bool center = false;
			bool border = true;
			bool minimize = false;
			bool maximize = false;
			bool lineMarker = false;
			int hideMdi = -1;
			int editboxVisibility = -1;
			int topicVisibility = -1;
			bool activate = false;
			bool placementChanged = false;
			int attachedWindow = 1;
			int windowColor = -1;
			int charBuff = -1;
			int prefixMode = 1;
			bool prefixChanged = false;
			bool restore = false;
			bool closeWithServer = false;
			bool associate = false;
			int nickWidth = -1;
			bool useNicklist = false;
			bool nickSortUpper = false;
			bool nickSort = false;
			bool nickAutoHide = false;
			bool resetIcon = false;
			int nickColumn = -1;
			int attachState = -1;
			bool transparency = false;
			#region Params

			int z = 0;
			// Rejoins everything after the command and splits it again honoring quotes, so a
			// quoted font name or path stays one token.
			List<string> p = Utils.Strings.SplitQuotes(String.Join(" ", param, 1, param.Length - 1), true);

			if (z < p.Count)
			{
				if (!String.IsNullOrEmpty(p[z]) && p[z][0] == '-')
				{
					int pp;
					for (pp = 0; pp < p[z].Length; pp++)
					{
						switch (p[z][pp])
						{
							case 'a':
								activate = true;
								break;
							case 'A':
								transparency = true;
								break;
							case 'B':
								border = false;
								break;
							case 'c':
								closeWindow = true;
								break;
							case 'C':
								center = true;
								break;
							case 'd':
								desktop = true;
								break;
							case 'e':
							case 'E':
								// -e takes one optional digit and defaults to 0; the digit selects
								// the editbox height used further down.
								if (pp + 1 < p[z].Length && Char.IsDigit(p[z][pp + 1]))
								{
									pp++;
									editboxVisibility = p[z][pp].ToString().ToInt(-1);
								}
								else
								{
									editboxVisibility = 0;
								}
								break;
							case 'f':
								clientSize = true;
								break;
							case 'g':
								// -g needs a digit; without one the window color is left
								// unchanged.
								if (pp + 1 < p[z].Length && Char.IsDigit(p[z][pp + 1]))
								{
									pp++;
									windowColor = p[z][pp].ToString().ToInt(-1);
								}
								break;
							case 'h':
								// -h marks the window hidden and also sets the treebar/switchbar
								// mode to 0, which a later -w can override.
								hideMdi = 0;
								hide = true;
								break;
							case 'H':
								nickAutoHide = true;
								break;
							case 'i':
								associate = true;
								break;
							case 'j':
							{
								// -j reads all following digits but parses at most the first 10
								// and clamps to Int32.MaxValue; for example "-j99999999999" yields
								// 2147483647. With no digits the empty text is parsed with the
								// fallback -1, which leaves the buffer untouched. pp is moved to
								// the last digit so the loop resumes after the number.
								int xx = pp+1;
								while (xx < p[z].Length && Char.IsDigit(p[z][xx]))
								{	
									xx++;
								}
								int end = pp+1;
								int length = Math.Min(xx- pp -1, 10);
								long r = p[z].Substring(end, length).ToLong(-1);
								if (r > Int32.MaxValue)
								{
									r= Int32.MaxValue;
								}
								charBuff = (int)r;
								pp = xx-1;
								break;
							}
							case 'k':
								// -k alone gives mode 0, which hides the leading "@" in the title;
								// -k1 keeps it. The default mode is 1, so without -k the prefix
								// shows.
								prefixChanged = true;
								if (pp + 1 < p[z].Length && Char.IsDigit(p[z][pp + 1]))
								{
									pp++;
									prefixMode = p[z][pp].ToString().ToInt(0);
								}
								else
								{
									prefixMode = 0;
								}
								break;
							case 'l':
							{
								// -l adds a nicklist; trailing digits give it a fixed width and
								// dock it right, while without digits it fills the window and no
								// text area is created.
								useNicklist = true;
								if (pp + 1 < p[z].Length && Char.IsDigit(p[z][pp + 1]))
								{
									int xx = pp+1;
									while (xx < p[z].Length && Char.IsDigit(p[z][xx]))
									{	xx++;}
									nickWidth = p[z].Substring(pp+1, xx-pp-1).ToInt(-1);
									pp = xx-1;
								}
								break;
							}
							case 'm':
								lineMarker = true;
								break;
							case 'n':
								minimize = true;
								break;
							case 'o':
								onTop = true;
								break;
							case 'p':
								picture = true;
								break;
							case 'q':
								// -q needs a digit; 1 turns the text view's nick column on and any
								// other digit turns it off.
								if (pp + 1 < p[z].Length && Char.IsDigit(p[z][pp + 1]))
								{
									pp++;
									nickColumn = p[z][pp].ToString().ToInt(3);
								}
								break;
							case 'Q':
								// -Q needs a digit; the attach call further down receives
								// attachState != 1.
								if (pp + 1 < p[z].Length && Char.IsDigit(p[z][pp + 1]))
								{
									pp++;
									attachState = p[z][pp].ToString().ToInt(3);
								}
								break;
							case 'r':
								restore = true;
								break;
							case 's':
								nickSort = true;
								break;
							case 'S':
								nickSortUpper = true;
								break;
							case 'T':
								if (pp + 1 < p[z].Length && Char.IsDigit(p[z][pp + 1]))	
								{
									pp++;
									topicVisibility = p[z][pp].ToString().ToInt(-1);
								}
								else
								{
									topicVisibility = 0;
								}
								break;
							case 'u':
								noTop = true;
								break;
							case 'v':
								closeWithServer = true;
								break;
							case 'w':
								// -w takes an optional digit and the result is clamped to 0..3;
								// "-w" alone leaves the value at -1 (or 0 after -h), so "-w" gives
								// 3 and "-hw" keeps 0, while "-w9" also becomes 3.
								if (pp + 1 < p[z].Length && Char.IsDigit(p[z][pp + 1]))
								{
									pp++;
									hideMdi = p[z][pp].ToString().ToInt(3);
								}
								if (hideMdi > 3 || hideMdi < 0)
								{
									hideMdi = 3;
								}
								break;
							case 'x':
								maximize = true;
								break;
							case 'z':
								placementChanged = true;
								// -z alone keeps placement value 1; a digit picks the placement
								// handled for existing windows further down (1 end, 2 not at end,
								// anything else standalone).
								if (pp + 1 < p[z].Length && Char.IsDigit(p[z][pp + 1]))
								{
									pp++;
									attachedWindow = p[z][pp].ToString().ToInt(-1);
								}
								break;
							case 'Z':
								resetIcon = true;
								break;
						}
					}
					z++;
				}
			}
			//if extra param was used
			if (z < p.Count)
			{
				if (!String.IsNullOrEmpty(p[z]) && p[z][0] == '-')
				{
					z++;
				}
			}
			bool borderSingle = false;
			bool borderNone = false;
			bool border3D = false;
			bool borderDialog = false;
			bool toolWindow = false;
			bool toolWindowNoTaskbar = false;
			bool minimizeBox = false;
			bool noTitle = false;
			bool titleBar = false;
			bool maximizeBox = false;

			if( z < p.Count )
			{
				// The '+' word picks the border style and the title-bar and caption buttons for
				// new windows only.
				if (!String.IsNullOrEmpty(p[z]) && p[z][0] == '+')
				{
					int pp;
					for (pp = 0; pp < p[z].Length; pp++)
					{
						switch (p[z][pp])
						{
							case 'b':
								borderSingle = true;
								break;
							case 'd':
								borderNone = true;
								break;
							case 'e':
								border3D = true;
								break;
							case 'f':
								borderDialog = true;
								break;
							case 'l':
								toolWindow = true;
								break;
							case 'L':
								toolWindowNoTaskbar = true;
								break;
							case 'n':
								minimizeBox = true;
								break;
							case 's':
								noTitle = true;
								break;
							case 't':
								titleBar = true;
								break;
							case 'x':
								maximizeBox = true;
								break;
						}
					}
					z++;
				}
			}
			// +b combined with +f forces a title bar.
			if (borderSingle && borderDialog)
			{
				titleBar = true;
			}
			#endregion
			// The window name is the only required word after the switches.
			if (z >= p.Count)
			{
				Scripting.ShowScriptError(script, "/window: " + Language.InsufficientParameters, line);
				return;
			}
			string windowname = p[z];
			z++;
			for (int n = z; n < p.Count; n++)
			{
				p[n] = p[n].NoQt();
			}
			bool newWindow = false;
			FormWindow window = WindowControl.FindWindow(windowname, server);
			// A bare "@" is always rejected; an unknown name must start with "@" to be created,
			// except with -c, where closing a missing window does nothing.
			if (String.Compare(windowname, "@", StringComparison.Ordinal) == 0 || 
				(window == null && (!windowname.StartsWith("@", StringComparison.Ordinal)) && (!closeWindow)))
			{
				Scripting.ShowScriptError(script, "/window: " + Language.InvalidParameters, line);
				return;
			}
			// ManualClose is true only for the duration of this Close and is reset right after it.
			if (closeWindow)
			{
				if (window != null)
				{
					window.ManualClose = true;
					window.DisableWarning = true;
					window.Close();
					window.ManualClose = false;
				}
				return;
			}
			if (window == null)
			{
				// A new name that is "@" followed only by digits is refused, since "@N" is the id
				// syntax used to find windows.
				if (windowname.Substring(1).IsIntNumeric())
				{
					Scripting.ShowScriptError(script, "/window: " + Language.InvalidParameters, line);
					return;
				}
				Server addServer = null;
				// New windows belong to the calling server unless -i was given or there is none,
				// in which case they take the server of the selected window, or none.
				if (!associate && server != null)
				{
					addServer = server;
				}
				else
				{
					FormWindow swin = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
					if (swin != null)
					{
						addServer = swin.Server;
					}
				}
				newWindow = true;
				// The last constructor argument is true when the window starts on the desktop,
				// hidden or minimized.
				window = new FormWindow(windowname, windowname, Utils.Enums.WindowType.Custom, picture, addServer, desktop || hide || minimize);
				// Ids come from a global counter that is incremented before use, so each new
				// custom window gets a fresh id.
				WindowControl.WindowId++;
				window.WindowId = WindowControl.WindowId;

				if (picture)
				{
					window.ContextMenuStrip = new CustomContextMenu();
				}
				// Only "-z" or "-z1" puts a new window at the end of the placement order.
				window.PlacementEnd = (placementChanged && attachedWindow == 1);
				window.CloseWithServer = closeWithServer;
				window.HidePrefix = prefixMode != 1;
				if (hideMdi != -1)
				{
					if (window.WindowType == Utils.Enums.WindowType.Server && hideMdi < 2)
					{
						hideMdi = 2; //server windows must be shown in treebar
					}
					window.HideMdi = hideMdi;
				}
				// With the prefix hidden, "@stats" is titled "stats".
				window.Text = window.HidePrefix ? window.WindowName.Substring(1) : window.WindowName;
			}
			
			if (window == null)
			{
				Scripting.ShowScriptError(script, "/window: " + Language.InvalidParameters, line);
				return;
			}
			
			// -A consumes the next token as the transparency color even when parsing it fails; any
			// exception from the color lookup is swallowed.
			if (transparency)
			{
				try
				{
					window.TransparencyKey = PictureWindows.GetColor(p[z],true);
				}
				catch {}
				z++;
			}

			// Existing windows default to their current bounds; -1 marks an unspecified value for
			// new windows.
			int boundsX = (!newWindow && window != null) ? window.Location.X : -1;
			int boundsY = (!newWindow && window != null) ? window.Location.Y : -1;
			int width = (!newWindow && window != null) ? window.Width : -1;
			int height = (!newWindow && window != null) ? window.Height : -1;
			if (z < p.Count)
			{
				// Coordinates are read only while tokens are integers: x must be present for y,
				// width and height to be tried, and each one is optional after that.
				if (Num.IsIntNumeric(p[z]))
				{
					boundsX = Num.ToInt(Num.ExtractNumber(p[z]), -1);
					z++;
					if (z < p.Count)
					{
						if (Num.IsIntNumeric(p[z]))
						{
							boundsY = Num.ToInt(Num.ExtractNumber(p[z]), -1);
							z++;
						}
					}
					if (z < p.Count)
					{
						if (Num.IsIntNumeric(p[z]))
						{
							width = Num.ToInt(Num.ExtractNumber(p[z]), -1);
							z++;
						}
					}
					if (z < p.Count)
					{
						if (Num.IsIntNumeric(p[z]))
						{
							height = Num.ToInt(Num.ExtractNumber(p[z]), -1);
							z++;
						}
					}
				}
			}

			// Remembers the selected window so that a hidden picture window created while the app
			// is active can give the selection back at the end.
			string parent = WindowControl.SelectedWindow;
			string commandText = String.Empty;
			string fontText = String.Empty;
			int fontSize = Messages.MessageFontSize;
			FontStyle fontStyle = Messages.MessageFontStyle;
			string iconText = String.Empty;

			if (z < p.Count)
			{
				// A token starting with "/" becomes the window's custom command and later
				// pre-fills the editbox.
				if (p[z].StartsWith("/", StringComparison.Ordinal))
				{
					commandText = p[z];
					z++;
				}
			}
			// A ".txt" token is skipped, not loaded.
			if (z < p.Count)
			{
				//skip a text file
				if (p[z].EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
				{
					z++;
				}
			}
			if (z < p.Count)
			{
				if (p[z].StartsWith("@", StringComparison.Ordinal))
				{
					//textstyle - skip it. not used here
					z++;
				}
			}
			// Everything up to the next integer token is either an icon path (when it ends in
			// ".ico") or a font name, and the integer is its counter or size; for example
			// `"Courier New" 11` selects Courier New at size 11. Parsing continues after the
			// integer.
			if (z < p.Count)
			{
				int i = z;
				while (i < p.Count && !p[i].IsIntNumeric())
				{
					i++;
				}
				if (i < p.Count)
				{
					string tmpparams = String.Join(" ", p.ToArray(), z, i - z);
					if (tmpparams.EndsWith(".ico", StringComparison.OrdinalIgnoreCase))
					{
						iconText = tmpparams;
						p[i].ToInt(1); //counter
					}
					else
					{
						fontStyle = FontStyle.Regular;
						fontText = tmpparams;
						fontSize = p[i].ToInt(1);
						if (fontSize < 1)
						{
							// converts a negative font size to a positive size in points
							try
							{
								using(Graphics gfx = Options.Options.MainForm.CreateGraphics())
								{
									// Example: at 96 DPI a size of -12 becomes 96 * 12 / 72 = 16;
									// a size of 0 also enters this branch and stays 0. Any failure
									// creating the Graphics object keeps the original value.
									fontSize = (int) Math.Round(((float)gfx.DpiY * Math.Abs(fontSize) / 72), MidpointRounding.AwayFromZero);
								}
							}
							catch {}
						}
					}
					z = i + 1;
				}
				
				// If no icon was found yet, the rest of the tokens up to the next integer, or to
				// the end, are joined with single spaces and taken as the icon path.
				if (z < p.Count && String.IsNullOrEmpty(iconText)) //parse without ['size'] param
				{
					i = z;
					while (i < p.Count && !p[i].IsIntNumeric())
					{
						i++;
					}
					if (i == p.Count)
					{
						iconText = String.Join(" ", p.ToArray(), z, i - z);
					}
					else if (i < p.Count)
					{
						iconText = String.Join(" ", p.ToArray(), z, i - z);
						p[i].ToInt(1); //counter
					}
				}
			}

			if (newWindow)
			{
				// Turns off main-form redraw while a new window is assembled; it is turned back on
				// near the end, and no return lies between the two calls.
				NativeMethods.SendMessage(Options.Options.MainForm.Handle, NativeMethods.WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero); //disable redraw
			}


			#region Regable stuff

			// Existing windows are resized only when both width and height are given.
			if (!newWindow && width > 0 && height > 0)
			{
				// Fixed-size borders lock minimum and maximum size to the requested size first so
				// that the resize is not blocked by the old limits.
				if (window.FormBorderStyle == FormBorderStyle.None || window.FormBorderStyle == FormBorderStyle.FixedSingle)
				{
					window.MinimumSize = new Size(width,height);
					window.MaximumSize = new Size(width,height);
				}
				if (clientSize && window.Editbox != null) //editbox padding
				{
					// With -f the height is a client height for the text, so the editbox height is
					// added on top.
					height += window.Editbox.Height;
				}
				SetSize(clientSize, desktop, border, window, boundsX, boundsY, width, height);
			}
			#endregion
			Point location = window.Location;
			if (newWindow)
			{
				window.CustomCommand = commandText;
				window.StartPosition = FormStartPosition.Manual;
				if (String.IsNullOrEmpty(fontText))
				{
					fontText = Messages.MessageFont;
				}
				window.WindowFont = fontText;
				window.WindowFontSize = fontSize;
				window.WindowFontStyle = fontStyle;
				try
				{
					window.Font = new Font(fontText, fontSize, fontStyle);
				}
				catch (ArgumentException) { /* improper font format*/ }
				window.BackColor = ColorOptions.GetRealEventColor(Utils.Enums.EventNameColors.Background);
				// Only the first matching style applies, checked in the order +b, +d, +f, +e, +l;
				// without +t, +b and +f also clear the title text.
				if (borderSingle)
				{
					window.FormBorderStyle = FormBorderStyle.FixedSingle;
					if (!titleBar)
					{
						window.Text = String.Empty;
					}
					window.ControlBox = titleBar;
					window.MinimizeBox = minimizeBox;
					window.MaximizeBox = maximizeBox;
				}
				else if (borderNone)
				{
					window.FormBorderStyle = FormBorderStyle.None;
					window.ControlBox = false;
					window.MinimizeBox = false;
					window.MaximizeBox = false;
				}
				else if (borderDialog)
				{
					window.FormBorderStyle = FormBorderStyle.FixedDialog;
					if (!titleBar)
					{
						window.Text = String.Empty;
					}
					window.ControlBox = titleBar;
					window.MinimizeBox = minimizeBox;
					window.MaximizeBox = maximizeBox;
				}
				else if (border3D)
				{
					window.FormBorderStyle = FormBorderStyle.Fixed3D;
					window.ControlBox = titleBar;
					window.MinimizeBox = minimizeBox;
					window.MaximizeBox = maximizeBox;
				}
				else if (toolWindow)
				{
					window.FormBorderStyle = FormBorderStyle.SizableToolWindow;
				}
				// +L uses a sizable tool window only when no other style was chosen, and always
				// removes the taskbar button.
				if (toolWindowNoTaskbar)
				{
					if (!borderSingle && !borderNone && !border3D && !borderDialog && !toolWindow)
					{
						window.FormBorderStyle = FormBorderStyle.SizableToolWindow;
					}
					window.ShowInTaskbar = false;
				}
				if (noTitle)
				{
					window.Text = String.Empty;
					window.ControlBox = titleBar;
				}
				
				#region Sizing and Containers
				// With no size given the window takes 75% by 85% of the primary working area
				// (desktop) or of the MDI client; a 1920x1040 area gives 1440x884.
				if (width < 1 && height < 1)
				{
					if (desktop)
					{
						Rectangle wArea = Screen.GetWorkingArea(Options.Options.MainForm); //primary screen only
						width = (int)(wArea.Width * 0.75);
						height = (int)(wArea.Height * 0.85);
					}
					else
					{
						Rectangle mRect = WindowControl.GetMdiClientRect();
						width = (int)(mRect.Width * 0.75);
						height = (int)(mRect.Height * 0.85);
					}
				}

				// Otherwise a missing width becomes 700 and a missing height 450, and a height
				// under 20 is raised to 20.
				if (width < 1)
				{
					width = 700;
				}
				if (height < 1)
				{
					height = 450;
				}
				else if (height < 20)
				{
					height = 20;
				}
				// Outer sizes with the internal border lose 2 pixels each way, so 700x450 becomes
				// 698x448.
				if (!clientSize && border)
				{
					width -= 2;
					height -= 2;
				}

				NicklistBox nicklist = null;
				if (useNicklist)
				{
					nicklist = new NicklistBox(window);
					nicklist.CreateFont(fontText, fontSize, fontStyle);
					nicklist.BackColor = ColorOptions.GetRealEventColor(Utils.Enums.EventNameColors.Listbox, 27);
					nicklist.ForeColor = ColorOptions.GetRealEventColor(Utils.Enums.EventNameColors.ListboxText, 28);
					nicklist.Dock = nickWidth == -1 ? DockStyle.Fill : DockStyle.Right;
					nicklist.Sorted = nickSortUpper || nickSort;
					nicklist.IgnoreCase = false;
					nicklist.AutoHide = nickAutoHide;
					if (nickWidth > -1)
					{
						nicklist.SetWidth(nickWidth);
					}
					// Picture windows and fixed-width nicklists widen the window by the nicklist
					// width so that the main area keeps its requested size.
					if (picture || nickWidth > -1)
					{
						width = width + nicklist.Width;
					}
				}


				SetSize(clientSize, desktop, border, window, boundsX, boundsY, width, height);
				// Fixed borders are locked to the final size so that the user cannot resize them.
				if (window.FormBorderStyle == FormBorderStyle.None || window.FormBorderStyle == FormBorderStyle.FixedSingle)
				{
					window.MinimumSize = new Size(width,height);
					window.MaximumSize = new Size(width,height);
				}
				// Records the size actually applied after sizing and clamping.
				window.RealHeight = window.Height;
				window.RealWidth = window.Width;
				window.InternalBorder = border;
				if (desktop && window.MdiParent != null)
				{
					window.MdiParent = null;
				}

				if (picture)
				{
					window.BackColor = ColorOptions.GetRealEventColor(Utils.Enums.EventNameColors.Background);
				}

				if (useNicklist)
				{
					window.Controls.Add(nicklist);
					window.Nicklist = nicklist;
				}
				// A text view is created unless this is a picture window or a nicklist-only window
				// (-l without a width).
				if (!picture && (!useNicklist || nickWidth != -1))
				{
					TextView chatBox = new TextView(TextView.TextViewType.Normal, window);
					chatBox.UseCustomFont = true;
					// Child control names use the same "¦" separator as window keys, followed by
					// the window name.
					chatBox.Name = String.Format("rtb{0}{1}", '¦', windowname);
					chatBox.CreateFont(fontText, fontSize, fontStyle);
					chatBox.BackColor = ColorOptions.GetRealEventColor(Utils.Enums.EventNameColors.Background);
					chatBox.Dock = DockStyle.Fill;
					chatBox.UseLineMarker = lineMarker;
					chatBox.NickColumnWidth = Messages.NickColumnWidth;
					window.Controls.Add(chatBox);
					window.TextView = chatBox;
				}

				
				if (editboxVisibility > -1)
				{
					Editbox eb = new Editbox(window);
					eb.BorderColor = ColorOptions.GetColor(76);
					eb.Name = String.Format("Input{0}{1}", '¦', windowname);
					eb.BackColor = ColorOptions.GetRealEventColor(Utils.Enums.EventNameColors.Editbox, 29);
					eb.ForeColor = ColorOptions.GetRealEventColor(Utils.Enums.EventNameColors.EditboxText, 30);
					// Maps the -e digit to editbox lines: 0 gives 1, 1 gives 2, 2 gives 0, and 3
					// follows the global editbox option; other digits keep the editbox default.
					switch(editboxVisibility)
					{
						case  0:
							eb.EditboxLines = 1;
							break;
						case 1:
							eb.EditboxLines = 2;
							break;
						case 2:
							eb.EditboxLines = 0;
							break;
						case 3:
							eb.EditboxLines = Options.WindowOptions.EditboxLines;
							break;
					}
					try
					{
						eb.Font = new Font(fontText, fontSize, fontStyle);
					}
					catch (ArgumentException) { /* improper font format*/ }

					window.Controls.Add(eb);
					window.Editbox = eb;
					// In client-size mode the client area grows by the editbox height so that the
					// text area keeps the requested height.
					if (clientSize)
					{
						height += window.Editbox.Height;
						window.ClientSize = new Size(width, height);
					}
					// Focuses the editbox each time the window is first shown.
					window.Shown += (a,b) => window.Editbox.Focus();
				}

				if (topicVisibility > -1)
				{
					var tb = new TopicBox(window);
					tb.BorderColor = ColorOptions.GetColor(76);
					tb.Name = String.Format("Topic{0}{1}", '¦', windowname);
					tb.BackColor = ColorOptions.GetColor(51);
					tb.ForeColor = ColorOptions.GetColor(52);

					try
					{
						tb.Font = new Font(fontText, fontSize, fontStyle);
					}
					catch (ArgumentException) { /* improper font format*/ }

					// Topic box height is the font's preferred height plus border, 2 pixels and
					// the configured padding on both sides.
					tb.Height = tb.PreferredHeight + General.BorderSize + 2 + (Options.WindowOptions.TopicboxPadding * 2);

					// -T3 follows the global topic option; other digits are cast directly to
					// VisibilityStyle, and -T alone gives 0.
					tb.DefaultVisibility = topicVisibility == 3; //follow /option topic
					tb.VisibilityStyle = topicVisibility == 3 ? Options.WindowOptions.ShowTopic : (Utils.Enums.VisibilityStyle) topicVisibility;
					window.Controls.Add(tb);
					window.TopicBox = tb;
				}
				#endregion
				// An explicit x and y are used unless -C was given; otherwise the window is
				// centered, for example in a 1200-pixel-wide MDI client a 700-wide window gets an
				// x offset of 250.
				if (!center && boundsX > -1 && boundsY > -1)
				{
					location = new Point(boundsX, boundsY);
					window.Location = new Point(boundsX, boundsY);
				}
				else
				{
					if (desktop)
					{
						Rectangle mRect = Screen.GetWorkingArea(Options.Options.MainForm); //primary screen only
						mRect.X = mRect.X + ((mRect.Width - width)/2);
						mRect.Y = mRect.Y + ((mRect.Height - height)/2);

						location = mRect.Location;
						window.Location = mRect.Location;
					}
					else
					{
						Rectangle mRect = WindowControl.GetMdiClientRect();
						mRect.X = mRect.X + ((Options.Options.MainForm.MdiClient.Width - width)/2);
						mRect.Y = mRect.Y + ((Options.Options.MainForm.MdiClient.Height - height)/2);

						location = mRect.Location;
						window.Location = mRect.Location;
					}
				}
				// Registration must come before docking so that the dock, switchbar and treebar
				// can find the window.
				WindowControl.Windows.Add(window);
				WindowControl.AddDock(window, true, true);
				// Hidden or minimized windows do not take focus in the switchbar or treebar.
				if (!hide && !minimize)
				{
					Options.Options.MainForm.Switchbar.ChangeFocus(window.Name);
					Options.Options.MainForm.DockManager.Treebar.ChangeFocus(window);
				}
				if (minimize && !picture)
				{
					window.WindowState = FormWindowState.Minimized;
				}
				if (maximize)
				{
					window.WindowState = FormWindowState.Maximized;
				}
				if (!hide && !minimize)
				{
					window.Show();
				}
				// Hidden or minimized MDI windows still get their MDI parent; picture windows
				// among them are shown so they exist on screen and are then minimized again if -n
				// was used.
				if (!desktop && (hide | minimize))
				{
					WindowControl.SetMdiParent(window);
					if (picture)
					{
						window.Show();
						if (minimize)
						{
							window.WindowState = FormWindowState.Minimized;
						}
					}
				}
				if (picture)
				{
					// The drawing bitmap of a picture window is sized to the final client area.
					window.ResizeBitmap(window.ClientSize.Width, window.ClientSize.Height);
				}
				WindowOptions.DoAutoArrange(window);
			}

			// -q applies to new and existing windows that have a text view, and repaints at once.
			if (nickColumn != -1 && window.TextView != null)
			{
				window.TextView.UseNickColumn = nickColumn == 1;
				window.TextView.Invalidate();
			}

			if (attachState != -1)
			{
				WindowControl.AttachDetachWindow(window.Name, attachState != 1);
			}
			
			// Existing windows move only when the given position differs from the current one.
			if (!newWindow && boundsY > -1 && boundsX > -1)
			{
				if (boundsY != window.Location.Y || boundsX != window.Location.X)
				{
					location = new Point(boundsX, boundsY);
					window.Location = new Point(boundsX, boundsY);
				}
			}

			if (associate)
			{
				window.AssociateServer = true;
			}

			if (closeWithServer)
			{
				window.CloseWithServer = true;
			}

			if (!newWindow && minimize)
			{
				window.WindowState = FormWindowState.Minimized;
			}

			if (!newWindow && maximize)
			{
				window.WindowState = FormWindowState.Maximized;
			}

			if (restore)
			{
				// -r makes an MDI child copy the state of the active child (for example
				// maximized); any other window returns to its last state and is shown.
				Form activeChild = Options.Options.MainForm.ActiveMdiChild;
				if (window.IsMdiChild && activeChild != null && !ReferenceEquals(activeChild, window))
				{
					if (!window.Visible || window.WindowState != activeChild.WindowState)
					{
						window.WindowState = activeChild.WindowState;
					}
				}
				else if (!window.Visible || window.WindowState != window.LastWindowState)
				{
					window.WindowState = window.LastWindowState;
					window.Show();
				}
			}

			if (windowColor > -1)
			{
				// -g maps 0 to Normal, 1 to Message, 2 to Highlight and 3 to System; other digits
				// change nothing.
				switch (windowColor)
				{
					case 0:
						window.WindowColor = Utils.Enums.WindowColorEnum.Normal;
						break;
					case 1:
						window.WindowColor = Utils.Enums.WindowColorEnum.Message;
						break;
					case 2:
						window.WindowColor = Utils.Enums.WindowColorEnum.Highlight;
						break;
					case 3:
						window.WindowColor = Utils.Enums.WindowColorEnum.System;
						break;
				}
				// Any color other than Highlight stops the window from flashing.
				if (window.WindowColor != Utils.Enums.WindowColorEnum.Highlight)
				{
					window.IsFlashing = false;
				}
			}

			// Toggling -k on an existing custom window rewrites only the first word of the title,
			// so "@foo extra" becomes "foo extra", and redocks it so the bars show the new name;
			// the selected window is then refocused because redocking can move focus.
			if (!newWindow && prefixChanged && window.WindowType == Utils.Enums.WindowType.Custom && (prefixMode != 1) != window.HidePrefix)
			{
				window.HidePrefix = prefixMode != 1;
				string[] words = window.Text.Split(' ');
				if (words.Length != 0)
				{
					words[0] = window.HidePrefix ? window.WindowName.Substring(1) : window.WindowName;
				}
				window.Text = String.Join(" ", words);
				WindowControl.RemoveDock(window, true);
				WindowControl.AddDock(window, true, true);
				FormWindow selected = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
				if (selected != null)
				{
					Options.Options.MainForm.Switchbar.ChangeFocus(selected.Name);
					Options.Options.MainForm.DockManager.Treebar.ChangeFocus(selected);
				}
			}

			#region Updating

			// -j only applies when the window has a text view.
			if (charBuff > -1 && window.TextView != null)
			{
				window.TextView.UseCustomBuffer = true;
				window.TextView.MaxBuffer = charBuff;
			}

			// Topmost changes apply only to windows that are not MDI children; the handle calls
			// are skipped once the window is disposed.
			if (window.MdiParent == null && onTop)
			{
				if (!Utils.Strings.CheckTopMost(window) && !window.IsDisposed)
				{
					NativeMethods.SetWindowPos(window.Handle, HwndTopmost, location.X, location.Y, window.Width, window.Height, SwpNoActivate);
				}
				if (!window.IsDisposed)
				{
					if (!window.Visible || window.WindowState == FormWindowState.Minimized)
					{
						NativeMethods.ShowWindow(window.Handle, SwShowNoActivate); // try to show window even if not activating it
					}
				}
			}

			if (window.MdiParent == null && noTop && !window.IsDisposed)
			{
				NativeMethods.SetWindowPos(window.Handle, HwndNoTopmost, location.X, location.Y, window.Width, window.Height, SwpNoActivate);
			}

			// -h hides a new window always, and an existing one only when -o, -r and -x were not
			// also given; MDI children are minimized instead of hidden.
			if (hide && window.Visible)
			{
				if (newWindow || (!onTop && !restore && !maximize))
				{
					if (window.IsMdiChild)
					{
						window.WindowState = FormWindowState.Minimized;
					}
					else
					{
						window.Visible = false;
					}
				}
			}

			// Changing the treebar/switchbar mode needs the window to be removed from the dock and
			// added again; server windows pass false to both calls.
			if (!newWindow && hideMdi != -1)
			{
				WindowControl.RemoveDock(window, (window.WindowType != Utils.Enums.WindowType.Server));
				window.HideMdi = hideMdi;
				WindowControl.AddDock(window, (window.WindowType != Utils.Enums.WindowType.Server), true);
				FormWindow selected = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
				if (selected != null)
				{
					Options.Options.MainForm.Switchbar.ChangeFocus(selected.Name);
					Options.Options.MainForm.DockManager.Treebar.ChangeFocus(selected);
				}
			}

			if (!newWindow && placementChanged)
			{
				if (attachedWindow == 1)
				{
					WindowControl.RemoveDock(window, true);
					window.PlacementEnd = true;
					WindowControl.AddDock(window, true, true);
				}
				else if (attachedWindow == 2)
				{
					WindowControl.RemoveDock(window, true);
					window.PlacementEnd = false;
					WindowControl.AddDock(window, true, true);
				}
				else
				{
					WindowControl.RemoveDock(window, true);
					// A standalone window without a live server window adopts the server of the
					// first server window in the registry, if there is one.
					window.PlacementEnd = false;
					//moving a window to standalone - we need a server for status/tabmenu/onwindow style events etc
					if (window.Server == null || !WindowControl.ContainsWindow(window.Server.Name))
					{			
						foreach(FormWindow win in WindowControl.Windows)
						{
							if(win.WindowType == Utils.Enums.WindowType.Server)
							{
								window.Server = win.Server;
								break;
							}
						}
					}
					WindowControl.AddDock(window, true, true);
				}
			}

			// Font, size and style are applied again so that existing windows pick up a font given
			// in this call; invalid font names are ignored.
			if (!String.IsNullOrEmpty(fontText))
			{
				try
				{
					window.Font = new Font(fontText, fontSize, fontStyle);
				}
				catch (ArgumentException) { /* improper font format*/ }
				if (window.Editbox != null)
				{
					try
					{
						window.Editbox.Font = new Font(fontText, fontSize, fontStyle);
					}
					catch (ArgumentException) { /* improper font format*/ }
				}
			}
			
			#endregion

			// A custom icon is stored first and then applied; -Z does the same with the default
			// icon.
			if (!String.IsNullOrEmpty(iconText))
			{
				Icons.SetCustomIcon(window, iconText);
				Icons.SetIcon(window);
			}

			if (resetIcon)
			{
				Icons.SetDefault(window);
				Icons.SetIcon(window);
			}

			// -a activates the window unless -h was also given.
			if (activate && !hide)
			{
				WindowControl.ActivateWindow(window, true);
			}

			if (newWindow) //restore redraw
			{
				// Re-enables the redraw turned off earlier and repaints the main form once.
				NativeMethods.SendMessage(Options.Options.MainForm.Handle, NativeMethods.WM_SETREDRAW, (IntPtr)1, IntPtr.Zero);
				Options.Options.MainForm.Refresh();
			}

			// Plugin v2
			if(newWindow)
			{
				// Plugins are told about new windows only, after the window is fully built.
				Plugins.PluginControl.PluginHostv2.SendWindowOpen(window.WindowWrapperv2);
			}

			// Returns the selection to the window that was selected at the start if building a
			// hidden picture window moved it.
			if ((hide || minimize) && picture && newWindow && !desktop && Options.Options.MainForm.AppActive &&
				String.Compare(parent, WindowControl.SelectedWindow, StringComparison.OrdinalIgnoreCase) != 0)
			{
				WindowControl.SelectedWindow = parent;
			}

			// The command text is placed into an empty editbox followed by a space, with the caret
			// at the end.
			if (!String.IsNullOrEmpty(commandText))
			{
				window.CustomCommand = commandText;
				if (window.Editbox != null && String.IsNullOrEmpty(window.Editbox.Text))
				{
					window.Editbox.Text = String.Format("{0} ",commandText);
					window.Editbox.Select(window.Editbox.TextLength,0);
				}
			}

			if (newWindow)
			{
				// Update the client
				string c = window.Server != null ? window.Server.ConnectionId : "-1";
				// Sends an add signal for new windows and an update signal otherwise, carrying the
				// connection id, or -1 without a server, followed by the window name.
				Scripting.OnSignal("zensalix_to_web_addwindow", c + " " + window.WindowName, new Dictionary<string, UserVariable>());
			}
			else
			{
				// Update the client
				string c = window.Server != null ? window.Server.ConnectionId : "-1";
				Scripting.OnSignal("zensalix_to_web_updatewindow", c + " " + window.WindowName, new Dictionary<string, UserVariable>());
			}
		}

		/// <summary>
		/// Applies a size as client size (minSize) or outer size, then positions the window with
		/// that size. The screen is the one holding (x, y), or the primary screen when either
		/// coordinate is -1.
		/// </summary>
		private static void SetSize(bool minSize, bool desktopwindow, bool border, FormWindow formWindow, int x, int y, int w, int h)
		{
			if (minSize)
			{
				formWindow.ClientSize = new Size(w, h);
			}
			else
			{
				formWindow.Size = new Size(w, h);
			}

			Screen screen = ((x != -1 && y != -1) ? Screen.FromPoint(new Point(x, y)) : Screen.PrimaryScreen);
			if (desktopwindow && formWindow.MdiParent == null)
			{
				// A desktop window larger than the working area is sized with MoveWindow after
				// raising MaximumSize, because the native sizing path is skipped for it.
				if (w > screen.WorkingArea.Width || h > screen.WorkingArea.Height)
				{
					if (minSize)
					{
						// Client sizes are turned into outer sizes by adding the frame: an 800x600
						// client area with a 16x39 frame becomes 816x639; without client sizing
						// the internal border adds 2 pixels each way.
						w += formWindow.Size.Width - formWindow.ClientSize.Width;
						h += formWindow.Size.Height - formWindow.ClientSize.Height;
					}
					else if (border)
					{
						w = w + 2;
						h = h + 2;
					}
					formWindow.MaximumSize = new Size(10000, 10000);
					NativeMethods.MoveWindow(formWindow.Handle, formWindow.Left, formWindow.Top, w, h, true);
				}
				else
				{
					WindowControl.SetNativeSize(formWindow, x, y, w, h, false);
				}
			}
			else
			{
				WindowControl.SetNativeSize(formWindow, x, y, w, h, false);
			}
		}

		/// <summary>
		/// Appends a line to a custom window's text view or nicklist. Switches: S status window, W
		/// next word is the target, a add to selection, h activity color, iN indent, l nicklist, n
		/// skip duplicates, s select only the new item, b RGB color, T optional unix timestamp. An
		/// optional color comes before the target, and the rest of the words are the line.
		/// </summary>
		internal static void Aline(string[] param, Server server, string window, Script script, int line)
		{
			int i = 1;
			long colour = -1;
			short index = -1;
			bool select = false;
			bool control = false;
			bool activity = false;
			bool dupCheck = false;
			bool rgbcolor = false;
			bool mircTimestamp = false;
			long timestamp = -1;
			bool toNicklist = false;
			bool isSwitchbar = false;
			bool isPost = false;
			if (i < param.Length)
			{
				if (!String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
				{
					int p;
					for (p = 0; p < param[i].Length; p++)
					{
						switch (param[i][p])
						{
							case 'S':
								isSwitchbar = true;
								break;
							case 'W':
								isPost = true;
								break;
							case 'a':
								control = true;
								break;
							case 'h':
								activity = true;
								break;
							case 'i':
							{
								int end = p + 1;
								while (end < param[i].Length && Char.IsDigit(param[i][end]))
								{
									end++;
								}
								// Reads the digits after 'i' as the indent; with no digits the
								// empty text is parsed with the fallback -1. The digits are not
								// skipped, so they are also read as switch letters, which match no
								// case.
								index = param[i].Substring(p + 1, end - (p + 1)).ToShort(-1);
								break;
							}
							case 'l':
								toNicklist = true;
								break;
							case 'n':
								dupCheck = true;
								break;
							case 's':
								select = true;
								break;
							case 'b':
								rgbcolor = true;
								break;
							case 'T':
							{
								mircTimestamp = true;
								int end = p + 1;
								while (end < param[i].Length && Char.IsDigit(param[i][end]))
								{
									end++;
								}
								timestamp = param[i].Substring(p + 1, end - (p + 1)).ToLong(-1);
								break;
							}
						}
					}
					i++;
				}
			}
			if (i < param.Length)
			{
				if (Num.IsLong(param[i]))
				{
					// Palette colors are parsed as int, RGB colors as long.
					colour = rgbcolor ? param[i].ToLong(-1) : param[i].ToInt(-1);
					i++;
				}
			}
			if (i >= param.Length)
			{
				Scripting.ShowScriptError(script, "/aline: " + Language.InsufficientParameters, line);
				return;
			}
			// -S targets the status window; -W or a word starting with "@" is the target and is
			// consumed; otherwise the calling window is the target and the word is the start of
			// the text.
			string target = (!isSwitchbar && i < param.Length) ? param[i] : String.Empty;
			if (isSwitchbar)
			{
				target = "Status Window";
			}
			else if (isPost || target.StartsWith("@", StringComparison.Ordinal))
			{
				i++;
			}
			else
			{
				FormWindow tmpWindow = WindowControl.GetFormWindow(window);
				target = (tmpWindow != null) ? tmpWindow.WindowName : String.Empty;
			}
			string line2 = String.Join(" ", param, i, param.Length - i);
			FormWindow formWindow = WindowControl.FindWindow(target, server);
			if (formWindow == null)
			{
				Scripting.ShowScriptError(script, "/aline: " + Language.InvalidWindow, line);
				return;
			}
			// -T with digits stamps the line with that unix time in local time; without digits it
			// uses now.
			if (mircTimestamp)
			{
				DateTime mircTime = DateTime.Now;
				if (timestamp > 0)
				{
					mircTime = Date.UnixTimeToDate(timestamp).ToLocalTime();
				}
				line2 = Date.FormatTime(Messages.TimestampStatus(formWindow), Messages.TimeFormat, mircTime) + line2;
			}
			// The nicklist is used when -l is given or the window has no text view; when there is
			// no nicklist, control falls through to the text view.
			if (toNicklist || formWindow.TextView == null)
			{
				if (formWindow.Nicklist != null)
				{
					// The duplicate check is an exact match against existing items.
					if (dupCheck && formWindow.Nicklist.Items.Contains(line2))
					{
						return;
					}
					formWindow.Nicklist.Items.Add(line2);
					Options.Options.MainForm.DockManager.AddNick(new[]{line2}, formWindow);
					if (select)
					{
						formWindow.Nicklist.ClearSelection();
						// -s replaces the selection with the new item; -a adds it to the current
						// selection.
						formWindow.Nicklist.AddSelection(formWindow.Nicklist.Items.Count - 1);
					}
					if (control)
					{
						formWindow.Nicklist.AddSelection(formWindow.Nicklist.Items.Count - 1);
					}
					if (colour > -1)
					{
						if (rgbcolor)
						{
							formWindow.Nicklist.AddColor(formWindow.Nicklist.Items.Count - 1, Other.FromRgb(colour.ToString()));
						}
						else
						{
							formWindow.Nicklist.AddColor(formWindow.Nicklist.Items.Count - 1, (int) colour);
						}
					}
					formWindow.Nicklist.NicklistChanged();

					// The activity color is set only when the main form or this window is not
					// active.
					if (activity && (!Options.Options.MainForm.IsActive || !formWindow.IsActive))
					{
						formWindow.WindowColor = Utils.Enums.WindowColorEnum.Message;
					}
					return;
				}
			}
			if (formWindow.TextView != null)
			{
				// With no color given the normal text color is used.
				if (colour < 0)
				{
					colour = ColorOptions.GetEventColor(Utils.Enums.EventNameColors.Normal);
				}

				// Forces the pending paint step first so that the formatted lines read below are
				// current.
				formWindow.TextView.ForcePaintTimerTick();
				if (dupCheck)
				{
					string txt = formWindow.TextView.FormattedText(false, true);
					if (!String.IsNullOrEmpty(txt))
					{
						// Duplicates are compared, ordinal and exact, against each non-empty line
						// of the formatted text.
						string[] lines = txt.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
						for (int f = 0; f < lines.Length; f++)
						{
							if (String.Compare(line2, lines[f], StringComparison.Ordinal) == 0)
							{
								return;
							}
						}
					}
				}
				// An RGB color passes palette -1 and a cached color index built from the HTML
				// color without its "#"; a palette color passes the color and -1.
				formWindow.TextView.AddLine(line2, index, true, rgbcolor ? (short)-1 : (short)colour, rgbcolor ? Messages.CacheColor(PictureWindows.GetColor(colour.ToString(), true).ToHtmlColor().Substring(1)) : (short)-1, -1, null, false);

				if (activity)
				{
					if (!Options.Options.MainForm.IsActive || !formWindow.IsActive)
					{
						formWindow.WindowColor = Utils.Enums.WindowColorEnum.Message;
					}
				}
			}
		}
		
		/// <summary>
		/// Inserts a line at a 1-based position in a custom window's text view or nicklist, with
		/// the same switches and target rules as the append command plus a required line number
		/// before the text.
		/// </summary>
		internal static void Iline(string[] param, Server server, string window, Script script, int line)
		{
			int i = 1;
			long colour = -1;
			short index = -1;
			bool select = false;
			bool control = false;
			bool activity = false;
			bool dupCheck = false;
			bool rgbcolor = false;
			bool mircTimestamp = false;
			long timestamp = -1;
			bool toNicklist = false;
			bool isSwitchbar = false;
			bool isPost = false;
			if (i < param.Length)
			{
				if (!String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
				{
					int p;
					for (p = 0; p < param[i].Length; p++)
					{
						switch (param[i][p])
						{
							case 'S':
								isSwitchbar = true;
								break;
							case 'W':
								isPost = true;
								break;
							case 'a':
								control = true;
								break;
							case 'h':
								activity = true;
								break;
							case 'i':
							{
								int end = p + 1;
								while (end < param[i].Length && Char.IsDigit(param[i][end]))
								{
									end++;
								}
								index = param[i].Substring(p + 1, end - (p + 1)).ToShort(-1);
								break;
							}
							case 'l':
								toNicklist = true;
								break;
							case 'n':
								dupCheck = true;
								break;
							case 's':
								select = true;
								break;
							case 'b':
								rgbcolor = true;
								break;
							case 'T':
							{
								mircTimestamp = true;
								int end = p + 1;
								while (end < param[i].Length && Char.IsDigit(param[i][end]))
								{
									end++;
								}
								timestamp = param[i].Substring(p + 1, end - (p + 1)).ToLong(-1);
								break;
							}
						}
					}
					i++;
				}
			}
			if (i < param.Length)
			{
				if (Num.IsLong(param[i]))
				{
					colour = rgbcolor ? param[i].ToLong(-1) : param[i].ToInt(-1);
					i++;
				}
			}

			// Without -S a target word, a line number and text must follow, so at least two words
			// must be left.
			if ((isSwitchbar && i > param.Length) || (!isSwitchbar && i + 1 >= param.Length))
			{
				Scripting.ShowScriptError(script, "/iline: " + Language.InsufficientParameters, line);
				return;
			}
			string target = (!isSwitchbar && i < param.Length) ? param[i] : String.Empty;
			if (isSwitchbar)
			{
				target = "Status Window";
			}
			else if (isPost || target.StartsWith("@", StringComparison.Ordinal))
			{
				i++;
			}
			else
			{
				FormWindow tmpWindow = WindowControl.GetFormWindow(window);
				target = (tmpWindow != null) ? tmpWindow.WindowName : String.Empty;
			}
			// The line number is read after the target; 0 or anything non-numeric is rejected, and
			// the value is then made 0-based.
			int lineNumber = param[i].ToInt(0);
			i++;

			if (lineNumber < 1)
			{
				Scripting.ShowScriptError(script, "/iline: " + Language.InvalidParameters, line);
				return;
			}
			lineNumber--;
			string line2 = String.Join(" ", param, i, param.Length - i);
			FormWindow formWindow = WindowControl.FindWindow(target, server);
			if (formWindow == null)
			{
				Scripting.ShowScriptError(script, "/iline: " + Language.InvalidWindow, line);
				return;
			}
			if (mircTimestamp)
			{
				DateTime mircTime = DateTime.Now;
				if (timestamp > 0)
				{
					mircTime = Date.UnixTimeToDate(timestamp).ToLocalTime();
				}
				line2 = Date.FormatTime(Messages.TimestampStatus(formWindow), Messages.TimeFormat, mircTime) + line2;
			}
			if (toNicklist || formWindow.TextView == null)
			{
				if (formWindow.Nicklist != null)
				{
					if (dupCheck && formWindow.Nicklist.Items.Contains(line2))
					{
						return;
					}
					// Inserting at Count appends; anything further past the end is ignored.
					if (lineNumber > formWindow.Nicklist.Items.Count)
					{
						return;
					}
					formWindow.Nicklist.Items.Insert(lineNumber, line2);
					Options.Options.MainForm.DockManager.InsertNick(lineNumber, line2, formWindow);
					if (select)
					{
						formWindow.Nicklist.ClearSelection();
						formWindow.Nicklist.AddSelection(lineNumber);
					}
					else
					{
						// Without -s the existing selection is moved so that it stays on the same
						// items after the insert.
						formWindow.Nicklist.MoveSelection(lineNumber); //moves selection down
					}
					if (control)
					{
						formWindow.Nicklist.AddSelection(lineNumber);
					}
					if (colour > -1)
					{
						// The color slot at the new index is cleared before the new color is set.
						formWindow.Nicklist.RemoveColor(lineNumber);
						if (rgbcolor)
						{
							formWindow.Nicklist.AddColor(lineNumber, Other.FromRgb(colour.ToString()));
						}
						else
						{
							formWindow.Nicklist.AddColor(lineNumber, (int) colour);
						}
					}
					formWindow.Nicklist.NicklistChanged();

					if (activity && (!Options.Options.MainForm.IsActive || !formWindow.IsActive))
					{
						formWindow.WindowColor = Utils.Enums.WindowColorEnum.Message;
					}
					return;
				}
			}
			if (formWindow.TextView != null)
			{
				formWindow.TextView.ForcePaintTimerTick();
				if (dupCheck)
				{
					string txt = formWindow.TextView.FormattedText(false, true);
					if (!String.IsNullOrEmpty(txt))
					{
						string[] lines = txt.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
						for (int f = 0; f < lines.Length; f++)
						{
							if (String.Compare(line2, lines[f], StringComparison.Ordinal) == 0)
							{
								return;
							}
						}
					}
				}
				if (colour < -1)
				{
					colour = ColorOptions.GetEventColor(Utils.Enums.EventNameColors.Normal);
				}

				// Remembers whether the view was scrolled to the bottom so that it can return
				// there after the insert.
				bool bottom = formWindow.TextView.IsBottom;
				
				// Text view positions past the end are clamped to an append.
				if (lineNumber > formWindow.TextView.FormattedLines.Count)
				{
					lineNumber = formWindow.TextView.FormattedLines.Count;
				}
				// An empty line is inserted first and FormatLine then fills it; RGB lines use
				// palette 16 together with the cached color index.
				formWindow.TextView.InsertLine(lineNumber, new TextView.MessageToken[0]);
				formWindow.TextView.FormatLine(line2, index, lineNumber, !rgbcolor ? (short)colour : (short)16, rgbcolor ? Messages.CacheColor(PictureWindows.GetColor(colour.ToString(), true).ToHtmlColor().Substring(1)) : (short)-1, -1, formWindow.TextView.IsBottom, false);
				formWindow.TextView.ResizeMessages();
				if (bottom)
				{
					formWindow.TextView.ScrollEnd(false);
				}

				if (activity)
				{
					if (!Options.Options.MainForm.IsActive || !formWindow.IsActive)
					{
						formWindow.WindowColor = Utils.Enums.WindowColorEnum.Message;
					}
				}
			}
		}
		
		/// <summary>
		/// Selects or unselects a nicklist item by 1-based number or by nick. -a adds to the
		/// selection, -r removes it (with no item, it clears the whole selection), and with neither
		/// the item becomes the only selection. A leading numeric word is skipped.
		/// </summary>
		internal static void Sline(string[] param, Server server, string window, Script script, int line)
		{
			int i = 1;
			bool addSelection = false;
			bool remove = false;
			bool isSwitchbar = false;
			bool isPost = false;
			if (i < param.Length)
			{
				if (param[i].IsIntNumeric())
				{
					i ++;
				}
			}
			if (i < param.Length)
			{
				if (!String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
				{
					int p;
					for (p = 0; p < param[i].Length; p++)
					{
						switch (param[i][p])
						{
							case 'S':
								isSwitchbar = true;
								break;
							case 'W':
								isPost = true;
								break;
							case 'a':
								addSelection = true;
								break;
							case 'r':
								remove = true;
								break;
						}
					}
					i++;
				}
			}

			// Without -r, a target or item word must follow unless -S is given.
			if (!remove)
			{
				if ((isSwitchbar && i > param.Length) || (!isSwitchbar && i + 1 >= param.Length))
				{
					Scripting.ShowScriptError(script, "/sline: " + Language.InsufficientParameters, line);
					return;
				}
			}
			if (remove)
			{
				if (i > param.Length)
				{
					Scripting.ShowScriptError(script, "/sline: " + Language.InsufficientParameters, line);
					return;
				}
				// With -r the next word is always taken as the target window.
				isPost = true;
			}
			string target = (!isSwitchbar && i < param.Length) ? param[i] : String.Empty;
			if (isSwitchbar)
			{
				target = "Status Window";
			}
			else if (isPost || target.StartsWith("@", StringComparison.Ordinal))
			{
				i++;
			}
			else
			{
				FormWindow tmpWindow = WindowControl.GetFormWindow(window);
				target = (tmpWindow != null) ? tmpWindow.WindowName : String.Empty;
			}
			FormWindow formWindow = WindowControl.FindWindow(target, server);
			// A window without a nicklist counts as invalid.
			if (formWindow == null || formWindow.Nicklist == null)
			{
				Scripting.ShowScriptError(script, "/sline: " + Language.InvalidWindow, line);
				return;
			}
			if (remove && i >= param.Length)
			{
				formWindow.Nicklist.ClearSelection();
				formWindow.Nicklist.Invalidate();
			}
			else
			{
				int lineNumber = -1;
				// A number is 1-based; a name matches the first item whose text, with its mode
				// prefix removed, equals it ignoring case.
				if (param[i].IsIntNumeric())
				{
					lineNumber = param[i].ToInt(-1) - 1;
				}
				else
				{
					for (int f = 0; f < formWindow.Nicklist.Items.Count; f++)
					{
						if (String.Compare(IrcCore.StripPrefixfromNick(formWindow.Nicklist.Items[f].Text,formWindow.Server), param[i], StringComparison.OrdinalIgnoreCase) == 0)
						{
							lineNumber = f;
							break;
						}
					}
				}
				// Unmatched names return quietly; a number of 0 gives -1 and is rejected here too.
				if (lineNumber == -1 || lineNumber > formWindow.Nicklist.Items.Count)
				{
					return;
				}
				if (addSelection)
				{
					formWindow.Nicklist.AddSelection(lineNumber);
					formWindow.Nicklist.EnsureVisible(lineNumber);
				}
				else if (remove)
				{
					formWindow.Nicklist.RemoveSelection(lineNumber);
				}
				else
				{
					formWindow.Nicklist.ClearSelection();
					formWindow.Nicklist.AddSelection(lineNumber);
					formWindow.Nicklist.EnsureVisible(lineNumber);
				}
				formWindow.Nicklist.Invalidate();
			}
		}

		/// <summary>
		/// Colors a line of a custom window's text view, or a nicklist item by number or nick.
		/// Switches: S, W, h, r remove, l nicklist, t text view, b RGB color. A negative palette
		/// color acts as -r.
		/// </summary>
		internal static void Cline(string[] param, Server server, string window, Script script, int line)
		{
			int i = 1;
			long colour = 0;
			bool activity = false;
			bool remove = false;
			bool nicklist = false;
			bool rgbcolor = false;
			bool toText = false;
			bool isSwitchbar = false;
			bool isPost = false;
			if (i < param.Length)
			{
				if (!String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
				{
					int p;
					for (p = 0; p < param[i].Length; p++)
					{
						switch (param[i][p])
						{
							case 'S':
								isSwitchbar = true;
								break;
							case 'W':
								isPost = true;
								break;
							case 'h':
								activity = true;
								break;
							case 'r':
								remove = true;
								break;
							case 'l':
								nicklist = true;
								break;
							case 't':
								toText = true;
								break;
							case 'b':
								rgbcolor = true;
								break;
						}
					}
					i++;
				}
			}
			if (i > param.Length)
			{
				Scripting.ShowScriptError(script, "/cline: " + Language.InsufficientParameters, line);
				return;
			}
			if (i < param.Length)
			{
				if (Num.IsLong(param[i]))
				{
					if (!rgbcolor)
					{
						colour = param[i].ToInt(0);
						// A negative palette color clears the color instead of setting one.
						if (colour < 0)
						{
							colour = 0;
							remove = true;
						}
					}
					else
					{
						colour = param[i].ToLong(0);
					}
					i ++;
				}
			}
			string target = (!isSwitchbar && i < param.Length) ? param[i] : String.Empty;
			if (isSwitchbar)
			{
				target = "Status Window";
			}
			else if (isPost || target.StartsWith("@", StringComparison.Ordinal) || target.StartsWith("#", StringComparison.Ordinal))
			{
				i++;
			}
			else
			{
				FormWindow tmpWindow = WindowControl.GetFormWindow(window);
				target = (tmpWindow != null) ? tmpWindow.WindowName : String.Empty;
			}
			FormWindow formWindow = WindowControl.FindWindow(target, server);
			if (formWindow == null)
			{
				Scripting.ShowScriptError(script, "/cline: " + Language.InvalidWindow, line);
				return;
			}

			// Without -t, any window other than a custom window is colored in its nicklist;
			// windows without a text view always are.
			if (formWindow.TextView == null || (!toText && formWindow.WindowType != Utils.Enums.WindowType.Custom))
			{
				nicklist = true;
			}
			int lineno = -1;
			string name = String.Empty;
			if (i < param.Length)
			{
				if (param[i].IsIntNumeric())
				{
					lineno = param[i].ToInt(-1);
				}
				else
				{
					name = param[i];
				}
			}
			// Makes the number 0-based; a name leaves -1 and becomes -2, so only the name search
			// can then pick a line.
			lineno--;

			bool hasChanges = false;
			if (!nicklist)
			{
				formWindow.TextView.ForcePaintTimerTick();
				// Out-of-range lines and empty lines are skipped without an error, but the view is
				// still relaid.
				if (lineno > -1 && formWindow.TextView.FormattedLines.Count > 0 && lineno < formWindow.TextView.FormattedLines.Count && formWindow.TextView.FormattedLines[lineno].Length > 0)
				{
					hasChanges = true;
					if (remove)
					{
						colour = 0;
					}

					// Every token of the line gets the same color, replacing any colors it had;
					// the tokens are copied, changed and written back as a whole line.
					List<TextView.MessageToken> col = new List<TextView.MessageToken>(formWindow.TextView.FormattedLines[lineno]);
					for (int x = 0; x < col.Count; x++)
					{
						TextView.MessageToken c = col[x];
						if (rgbcolor)
						{
							if (remove)
							{
								c.RgbLineColor = 1;
							}
							else
							{
								c.RgbLineColor = Messages.CacheColor(PictureWindows.GetColor(colour.ToString(), true).ToHtmlColor().Substring(1));
							}
						}
						else
						{
							c.RgbLineColor = -1;
							c.LineColor = (short) colour;
						}
						col[x] = c;
					}
					col.Capacity = col.Count;
					formWindow.TextView.ReplaceLine(lineno, col.ToArray());
				}
				formWindow.TextView.ResizeMessages();
			}
			else if (formWindow.Nicklist != null)
			{
				// Its result decides whether the docked nicklist panel gets each change mirrored.
				bool hasNicks = Options.Options.MainForm.DockManager.UpdateNicklistBox(formWindow);
				if (!String.IsNullOrEmpty(name))
				{
					// Only the first matching mode prefix is stripped, using the server's user
					// prefixes, or "@%+" without a server.
					char[] chars = formWindow.Server != null
						? formWindow.Server.UserPrefix.ToCharArray()
						: "@%+".ToCharArray();
					for (int x = 0; x < formWindow.Nicklist.Items.Count; x++)
					{
						string checkNick = formWindow.Nicklist.Items[x].Text;
						for (int y = 0; y < chars.Length; y++)
						{
							if (checkNick.StartsWith(chars[y].ToString(), StringComparison.Ordinal))
							{
								checkNick = checkNick.Substring(1);
								break;
							}
						}
						if (String.Compare(name, checkNick, StringComparison.OrdinalIgnoreCase) == 0)
						{
							hasChanges = true;
							lineno = x;
							formWindow.Nicklist.RemoveColor(x);
							if (hasNicks)
							{
								Options.Options.MainForm.DockManager.NicklistBox.RemoveColor(lineno);
							}
							if (!remove)
							{
								if (rgbcolor)
								{
									formWindow.Nicklist.AddColor(x, PictureWindows.GetColor(colour.ToString(), true));
									if(hasNicks)
									{
										Options.Options.MainForm.DockManager.NicklistBox.AddColor(x, PictureWindows.GetColor(colour.ToString(), true));
									}
								}
								else
								{
									formWindow.Nicklist.AddColor(x, (int) colour);
									if(hasNicks)
									{
										Options.Options.MainForm.DockManager.NicklistBox.AddColor(x, (int) colour);
									}
								}
							}
							break;
						}
					}
				}
				// Falls back to the item number when no name matched.
				if (!hasChanges && lineno > -1 && formWindow.Nicklist.Items.Count > 0 && lineno < formWindow.Nicklist.Items.Count)
				{
					hasChanges = true;
					formWindow.Nicklist.RemoveColor(lineno);
					if (hasNicks)
					{
						Options.Options.MainForm.DockManager.NicklistBox.RemoveColor(lineno);
					}
					if (!remove)
					{
						if (rgbcolor)
						{
							formWindow.Nicklist.AddColor(lineno, PictureWindows.GetColor(colour.ToString(), true));
							if(hasNicks)
							{
								Options.Options.MainForm.DockManager.NicklistBox.AddColor(lineno, PictureWindows.GetColor(colour.ToString(), true));
							}
						}
						else
						{
							formWindow.Nicklist.AddColor(lineno, (int) colour);
							if(hasNicks)
							{
								Options.Options.MainForm.DockManager.NicklistBox.AddColor(lineno, (int) colour);
							}
						}
					}
				}
				if (hasChanges)
				{
					// Only the changed row is repainted, in both lists.
					formWindow.Nicklist.InvalidateIndex(lineno);
					if(hasNicks)
					{
						Options.Options.MainForm.DockManager.NicklistBox.InvalidateIndex(lineno);
					}
				}
			}
			// Activity is set only for a real change with -h, when the app or window is not
			// active, and never lowers a window already at Highlight or above.
			if (!hasChanges || !activity || (Options.Options.MainForm.IsActive && formWindow.IsActive) || formWindow.WindowColor >= Utils.Enums.WindowColorEnum.Highlight)
				return;
			formWindow.WindowColor = Utils.Enums.WindowColorEnum.Message;
		}

		/// <summary>
		/// Sets or removes an image icon on a nicklist item chosen by 1-based number or by nick;
		/// every word after the item is the image path. -r removes the icon without loading an
		/// image, -h sets the activity color, and S/W choose the target as in the other line
		/// commands.
		/// </summary>
		internal static void Oline(string[] param, Server server, string window, Script script, int line)
		{
			int i = 1;
			bool activity = false;
			bool remove = false;
			bool isSwitchbar = false;
			bool isPost = false;
			if (i < param.Length)
			{
				if (!String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
				{
					int p;
					for (p = 0; p < param[i].Length; p++)
					{
						switch (param[i][p])
						{
							case 'S':
								isSwitchbar = true;
								break;
							case 'W':
								isPost = true;
								break;
							case 'h':
								activity = true;
								break;
							case 'r':
								remove = true;
								break;
						}
					}
					i++;
				}
			}
			string target = (!isSwitchbar && i < param.Length) ? param[i] : String.Empty;
			if (isSwitchbar)
			{
				target = "Status Window";
			}
			else if (isPost || target.StartsWith("@", StringComparison.Ordinal))
			{
				i++;
			}
			else
			{
				FormWindow tmpWindow = WindowControl.GetFormWindow(window);
				target = (tmpWindow != null) ? tmpWindow.WindowName : String.Empty;
			}
			FormWindow formWindow = WindowControl.FindWindow(target, server);
			if (formWindow == null || formWindow.Nicklist == null)
			{
				Scripting.ShowScriptError(script, "/oline: " + Language.InvalidWindow, line);
				return;
			}

			int lineno = -1;
			string name = String.Empty;
			if (i < param.Length)
			{
				if (param[i].IsIntNumeric())
				{
					lineno = param[i].ToInt(-1);
				}
				else
				{
					name = param[i];
				}
				i ++;
			}
			string text = String.Join(" ", param, i, param.Length - i);

			Image img = null;
			// When adding, the path must be non-empty, must exist and must load as an image; each
			// failure reports its own script error.
			if (!remove)
			{
				if (String.IsNullOrEmpty(text.Trim()))
				{
					Scripting.ShowScriptError(script, "/oline: " + Language.InsufficientParameters, line);
					return;
				}
				if (!File.Exists(text))
				{
					Scripting.ShowScriptError(script, "/oline: " + String.Format(Language.NoSuchFile0, text), line);
					return;
				}

				img = Files.ImageFromFile(text.NoQt());
				if (img == null)
				{
					Scripting.ShowScriptError(script, "/oline: file is not an image", line);
					return;
				}
			}

			lineno--;
			bool hasChanges = false;
			bool hasNicks = Options.Options.MainForm.DockManager.UpdateNicklistBox(formWindow);
			// By name, any icon stored under that name is removed first, whether or not the nick
			// is currently listed.
			if (!String.IsNullOrEmpty(name))
			{
				formWindow.Nicklist.RemoveIcon(name);
				if (hasNicks)
				{
					Options.Options.MainForm.DockManager.NicklistBox.RemoveIcon(name);
				}
				char[] chars = formWindow.Server != null
					? formWindow.Server.UserPrefix.ToCharArray()
					: "@%+".ToCharArray();
				for (int x = 0; x < formWindow.Nicklist.Items.Count; x++)
				{
					string checkNick = formWindow.Nicklist.Items[x].Text;
					for (int y = 0; y < chars.Length; y++)
					{
						if (checkNick.StartsWith(chars[y].ToString(), StringComparison.Ordinal))
						{
							checkNick = checkNick.Substring(1);
							break;
						}
					}
					if (String.Compare(name, checkNick, StringComparison.OrdinalIgnoreCase) == 0)
					{
						hasChanges = true;
						lineno = x;
						if (remove)
						{
							break;
						}
						formWindow.Nicklist.AddIcon(name, img);
						if (hasNicks)
						{
							Options.Options.MainForm.DockManager.NicklistBox.AddIcon(name, img);
						}
						break;
					}
				}
			}
			// By number, the item's nick is used without its mode prefix as the icon key.
			if (!hasChanges && lineno > -1 && formWindow.Nicklist.Items.Count > 0 && lineno < formWindow.Nicklist.Items.Count)
			{
				hasChanges = true;
				string ci = IrcCore.StripPrefixfromNick(formWindow.Nicklist.Items[lineno].Text,formWindow.Server);
				formWindow.Nicklist.RemoveIcon(ci);
				if (hasNicks)
				{
					Options.Options.MainForm.DockManager.NicklistBox.RemoveIcon(ci);
				}
				if (!remove)
				{
					formWindow.Nicklist.AddIcon(ci, img);
					if (hasNicks)
					{
						Options.Options.MainForm.DockManager.NicklistBox.AddIcon(ci, img);
					}
				}
			}
			if (hasChanges)
			{
				formWindow.Nicklist.InvalidateIndex(lineno);
				if (hasNicks)
				{
					Options.Options.MainForm.DockManager.NicklistBox.InvalidateIndex(lineno);
				}
			}
			if (!hasChanges || !activity || (Options.Options.MainForm.IsActive && formWindow.IsActive) || formWindow.WindowColor >= Utils.Enums.WindowColorEnum.Highlight)
				return;
			formWindow.WindowColor = Utils.Enums.WindowColorEnum.Message;
		}

		/// <summary>
		/// Deletes a line or a range of lines from a text view or, with -l or when there is no text
		/// view, from a nicklist. A leading numeric word is skipped, and the range is "N", "N-M" or
		/// "N-" (to the end).
		/// </summary>
		internal static void Dline(string[] param, Server server, string window, Script script, int line)
		{
			int i = 1;
			bool activity = false;
			bool remove = false;
			bool isSwitchbar = false;
			bool isPost = false;
			if (i < param.Length)
			{
				if (param[i].IsIntNumeric())
				{
					i++;
				}
			}
			if (i < param.Length)
			{
				if (!String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
				{
					int p;
					for (p = 0; p < param[i].Length; p++)
					{
						switch (param[i][p])
						{
							case 'S':
								isSwitchbar = true;
								break;
							case 'W':
								isPost = true;
								break;
							case 'h':
								activity = true;
								break;
							case 'l':
								remove = true;
								break;
						}
					}
					i++;
				}
			}
			// Without -S both a target and a range word must follow.
			if (isSwitchbar && i > param.Length || (!isSwitchbar && i + 1 >= param.Length))
			{
				Scripting.ShowScriptError(script, "/dline: " + Language.InsufficientParameters, line);
				return;
			}
			string target = (!isSwitchbar && i < param.Length) ? param[i] : String.Empty;
			if (isSwitchbar)
			{
				target = "Status Window";
			}
			else if (isPost || target.StartsWith("@", StringComparison.Ordinal))
			{
				i ++;
			}
			else
			{
				FormWindow tmpWindow = WindowControl.GetFormWindow(window);
				target = (tmpWindow != null) ? tmpWindow.WindowName : String.Empty;
			}
			FormWindow formWindow = WindowControl.FindWindow(target, server);
			if (formWindow == null)
			{
				Scripting.ShowScriptError(script, "/dline: " + Language.InvalidWindow, line);
				return;
			}
			if (formWindow.TextView == null)
			{
				remove = true;
			}

			int firstLine = -1;
			int lastLine = -1;
			// "3-5" gives 3 and 5; "3-" gives 3 and -1, meaning to the end; more than one '-'
			// leaves both at -1, so nothing is deleted.
			string[] set = param[i].Split(new[] { '-' });
			switch(set.Length)
			{
				case 1:
					firstLine = set[0].ToInt(-1);
					lastLine = firstLine;
					break;
				case 2:
					firstLine = set[0].ToInt(-1);
					lastLine = set[1].ToInt(-1);
					if (String.IsNullOrEmpty(set[1]))
					{
						lastLine = -1;
					}
					break;
			}
			// Reversed ranges such as "5-3" are ignored.
			if (lastLine > -1 && lastLine < firstLine)
				return;
			if( remove )
			{
				if (formWindow.Nicklist != null && formWindow.Nicklist.Items.Count > 0 && firstLine > 0)
				{
					// The start becomes 0-based while the end stays 1-based, and the end is
					// clamped to the item count.
					firstLine--;

					if( lastLine < 1 )
					{
						lastLine = formWindow.Nicklist.Items.Count;
					}
					if (lastLine > formWindow.Nicklist.Items.Count)
					{
						lastLine = formWindow.Nicklist.Items.Count;
					}
					formWindow.Nicklist.RemoveItems(firstLine, lastLine);

					formWindow.Nicklist.NicklistChanged();

					if (activity && (!Options.Options.MainForm.IsActive || !formWindow.IsActive))
					{
						formWindow.WindowColor = Utils.Enums.WindowColorEnum.Message;
					}
				}
			}
			else
			{
				formWindow.TextView.ForcePaintTimerTick();
				if (formWindow.TextView.FormattedLines.Count > 0 && firstLine > 0)
				{
					firstLine--;

					if (lastLine < 1)
					{
						lastLine = formWindow.TextView.FormattedLines.Count;
					}
					if (lastLine > formWindow.TextView.FormattedLines.Count)
					{
						lastLine = formWindow.TextView.FormattedLines.Count;
					}
					formWindow.TextView.RemoveLines(firstLine, lastLine - firstLine, false);
					formWindow.TextView.ResizeMessages();
					if (activity)
					{
						if (!Options.Options.MainForm.IsActive || !formWindow.IsActive)
						{
							formWindow.WindowColor = Utils.Enums.WindowColorEnum.Message;
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the text of a line or nicklist item at a 1-based number, keeping the line's
		/// indent; a number one past the end appends first. A color may appear before the switches,
		/// after them, or just before the target, and -T, -s, -a, -l, -b, -h, -S and -W work as in
		/// the append command.
		/// </summary>
		internal static void Rline(string[] param, Server server, string window, Script script, int line)
		{
			int i = 1;
			bool activity = false;
			bool select = false;
			bool control = false;
			bool toNicklist = false;
			bool rgbcolor = false;
			bool mircTimestamp = false;
			long timestamp = -1;
			bool isPost = false;
			bool isSwitchbar = false;
			long colour = -1;

			if (i < param.Length)
			{
				if (param[i].IsIntNumeric())
				{
					colour = (short) param[i].ToInt(-1);
					i ++;
				}
			}
			if (i < param.Length)
			{
				if (!String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
				{
					int p;
					for (p = 0; p < param[i].Length; p++)
					{
						switch (param[i][p])
						{
							case 'S':
								isSwitchbar = true;
								break;
							case 'W':
								isPost = true;
								break;
							case 's':
								select = true;
								break;
							case 'a':
								control = true;
								break;
							case 'h':
								activity = true;
								break;
							case 'l':
								toNicklist = true;
								break;
							case 'b':
								rgbcolor = true;
								break;
							case 'T':
							{
								mircTimestamp = true;
								int end = p + 1;
								while (end < param[i].Length && Char.IsDigit(param[i][end]))
								{
									end++;
								}
								timestamp = param[i].Substring(p + 1, end - (p + 1)).ToLong(-1);
								break;
							}
						}
					}
					i++;
				}
			}
			if (i < param.Length)
			{
				if (param[i].IsIntNumeric())
				{
					colour = (short) param[i].ToInt(-1);
					i ++;
				}
			}
			// At least a line number and text must remain after the switches and colors.
			if (i + 1 >= param.Length)
			{
				Scripting.ShowScriptError(script, "/rline: " + Language.InsufficientParameters, line);
				return;
			}
			if (i < param.Length)
			{
				if (Num.IsLong(param[i]))
				{
					if (!rgbcolor)
						colour = param[i].ToInt(-1);
					else
						colour = param[i].ToLong(-1);
					i ++;
				}
			}
			string target = (!isSwitchbar && i < param.Length) ? param[i] : String.Empty;
			if (isSwitchbar)
			{
				target = "Status Window";
			}
			else if (isPost || target.StartsWith("@", StringComparison.Ordinal))
			{
				i ++;
			}
			else
			{
				FormWindow tmpWindow = WindowControl.GetFormWindow(window);
				target = (tmpWindow != null) ? tmpWindow.WindowName : String.Empty;
			}
			FormWindow formWindow = WindowControl.FindWindow(target, server);
			if (formWindow == null)
			{
				Scripting.ShowScriptError(script, "/rline: " + Language.InvalidWindow, line);
				return;
			}
			// Windows without a text view always use their nicklist.
			if (formWindow.TextView == null)
			{
				toNicklist = true;
			}

			if (!Num.IsIntNumeric(param[i]))
			{
				Scripting.ShowScriptError(script, "/rline: " + Language.InvalidParameters, line);
				return;
			}
			int lineNumber = param[i].ToInt(-1);
			i ++;
			string line2 = String.Join(" ", param, i, param.Length - i);
			// Empty replacement text does nothing.
			if (String.IsNullOrEmpty(line2))
				return;

			if (mircTimestamp)
			{
				DateTime mircTime = DateTime.Now;
				if (timestamp > 0)
				{
					mircTime = Date.UnixTimeToDate(timestamp).ToLocalTime();
				}
				line2 = Date.FormatTime(Messages.TimestampStatus(formWindow), Messages.TimeFormat, mircTime) + line2;
			}

			if (toNicklist)
			{
				if (formWindow.Nicklist == null)
				{
					return;
				}
				// One past the end first appends the item, then the replace branch below runs on
				// the new last item; for example with 3 items, number 4 adds the text and then
				// applies selection and color to index 3.
				if (lineNumber == formWindow.Nicklist.Items.Count + 1)
				{
					formWindow.Nicklist.Items.Add(line2);
					Options.Options.MainForm.DockManager.AddNick(new[]{line2}, formWindow);
					formWindow.Nicklist.NicklistChanged();
				}
				if (formWindow.Nicklist.Items.Count > 0 && lineNumber > 0 && lineNumber < formWindow.Nicklist.Items.Count + 1)
				{
					lineNumber--;
					NicklistItem nItem = formWindow.Nicklist.Items[lineNumber];
					nItem.Text = line2;
					if (!select && !control)
					{
						formWindow.Nicklist.RemoveSelection(lineNumber);
					}
					if (select)
					{
						formWindow.Nicklist.ClearSelection();
						formWindow.Nicklist.AddSelection(lineNumber);
					}
					if (control)
					{
						formWindow.Nicklist.AddSelection(lineNumber);
					}
					// Previous colors are cleared, so an item replaced without a color gets the
					// default color.
					nItem.RgbNickColor = Color.Empty;
					nItem.NickColor = -1;
					if (colour > -1)
					{
						if (rgbcolor)
						{
							nItem.RgbNickColor = Other.FromRgb(colour.ToString());
						}
						else
						{
							nItem.NickColor = (int) colour;
						}
					}
					formWindow.Nicklist.Items[lineNumber] = nItem;
					formWindow.Nicklist.Invalidate();
					if (activity && (!Options.Options.MainForm.IsActive || !formWindow.IsActive))
					{
						formWindow.WindowColor = Utils.Enums.WindowColorEnum.Message;
					}
				}
			}
			else
			{
				if (colour < 0)
				{
					colour = ColorOptions.GetEventColor(Utils.Enums.EventNameColors.Normal);
				}

				formWindow.TextView.ForcePaintTimerTick();
				// The text view likewise appends when the number is one past the end and then
				// formats that same line.
				if (lineNumber == formWindow.TextView.FormattedLines.Count + 1)
				{
					formWindow.TextView.AddLine(line2, (short)-1, true, rgbcolor ? (short) -1 : (short)colour, rgbcolor ? Messages.CacheColor(PictureWindows.GetColor(colour.ToString(), true).ToHtmlColor().Substring(1)) : (short)-1, -1, null, false);
				}
				if (formWindow.TextView.FormattedLines.Count > 0 && lineNumber > 0 && lineNumber < formWindow.TextView.FormattedLines.Count + 1)
				{
					lineNumber--;
					short ind = -1;
					// The replacement keeps the indent of the old line's first token, or -1 when
					// it was empty.
					if (formWindow.TextView.FormattedLines[lineNumber].Length > 0)
					{
						ind = formWindow.TextView.FormattedLines[lineNumber][0].Indent;
					}
					formWindow.TextView.FormatLine(line2, ind, lineNumber, !rgbcolor ? (short) colour : (short)16, rgbcolor ? Messages.CacheColor(PictureWindows.GetColor(colour.ToString(), true).ToHtmlColor().Substring(1)) : (short)-1, -1, formWindow.TextView.IsBottom, false);
					formWindow.TextView.ResizeMessages();

					if (activity)
					{
						if (!Options.Options.MainForm.IsActive || !formWindow.IsActive)
						{
							formWindow.WindowColor = Utils.Enums.WindowColorEnum.Message;
						}
					}
				}
			}
		}

		/// <summary>
		/// Echoes text whose last word is a variable name starting with "%": its value comes from
		/// the script's local variables first, then from globals, or is empty. The value is
		/// appended to the other words and everything is re-split on spaces; for example "-a %msg"
		/// holding "hi there" echoes "hi there" to the active window.
		/// </summary>
		internal static void Echox(string window, Server server, string[] param, bool quiet, Script script, int line)
		{
			if (param.Length < 2)
			{
				Scripting.ShowScriptError(script, "/echox: " + Language.InsufficientParameters, line);
				return;
			}
			if (!param[param.Length - 1].StartsWith("%", StringComparison.Ordinal))
			{
				Scripting.ShowScriptError(script, "/echox: " + Language.InvalidParameters, line);
				return;
			}
			var i = String.Empty;
			if (script != null && script.UserVariables != null && script.UserVariables.ContainsKey(param[param.Length - 1]))
			{
				i = script.UserVariables[param[param.Length - 1]].Val;
			}
			else if (Scripting.GlobalVariables.ContainsKey(param[param.Length - 1]))
			{
				i = Scripting.GlobalVariables[param[param.Length - 1]].Val;
			}
			var str = String.Join(" ", param, 0, param.Length - 1) + " " + i;
			Echo(window, server, str.Split(' '), quiet, script, line);
		}
		
		/// <summary>
		/// Displays text to a window
		/// </summary>
		internal static void Echo(string window, Server server, string[] param, bool quiet, Script script, int line)
		{
			// Shows text in a window with optional color, switches, target, highlight handling,
			// logging and dock-panel feeds. A command with no further words returns without
			// output; later, missing text reports a script error.
			if (String.Join(" ", param).Trim(' ').Split(' ').Length == 1)
			{
				return;
			}

			string command = param[0];
			int p = 1;
			int forecolor = ColorOptions.GetEventColor(Utils.Enums.EventNameColors.Normal);
			string highlightBack = String.Empty;
			int highlightFlags = -1;
			FontStyle fontStyle = FontStyle.Regular;
			bool useHighlight = false;
			bool noActivity = false;
			bool log = true;
			bool stripCodes = false;
			bool toStatus = false;
			bool activeWindow = false;
			bool timestamp = false;
			bool separator = false;
			bool quietable = false;
			bool highlight = false;
			bool beep = false;
			bool flash = false;
			bool colorName = false;
			bool channelMode = false;
			bool noNickColumn = false;
			short indent = -1;
			bool windowFound = false;
			bool hasPrefix = false;
			short emoticons = -1;
			long timestampValue = -1;
			int insertIndex = -1;
			int replaceIndex = -1;
			bool dontScroll = false;
			bool rgbColor = false;
			bool inlineImages = true;
			string forecolourString = String.Empty;

			//has forecolor
			if (p < param.Length)
			{
				// A first word made only of digits is consumed as a color; one or two digits set
				// the palette color, while longer numbers keep the default but are kept in
				// forecolourString for -B.
				int property = 0;
				while (property < param[p].Length && Char.IsDigit(param[p][property]))
				{
					property++;
				}
				forecolourString = param[p];
				if (property >= param[p].Length)
				{
					if (property < 3)
					{
						forecolor = param[p].ToInt(ColorOptions.GetEventColor(Utils.Enums.EventNameColors.Client));
					}
					p++;
				}
			}
			bool noSwitches = true;
			// The switch word is consumed only if it contains at least one known letter, so "-xyz"
			// with no known letter stays part of the text.
			if (p < param.Length && param[p].Length > 1 && param[p][0] == '-')
			{
				for (int i = 0; i < param[p].Length; i++)
				{
					switch (param[p][i])
					{
						case 'N':
							noSwitches = false;
							inlineImages = false;
							break;
						case 'a':
							activeWindow = true;
							noSwitches = false;
							break;
						case 'b':
							beep = true;
							noSwitches = false;
							break;
						case 'c':
							colorName = true;
							noSwitches = false;
							break;
						case 'd':
						case 'h':
							noSwitches = false;
							break;
						case 'e':
							separator = true;
							noSwitches = false;
							break;
						case 'f':
							flash = true;
							noSwitches = false;
							break;
						case 'g':
							log = false;
							noSwitches = false;
							break;
						case 'i':
						{
							noSwitches = false;
							int end = i + 1;
							while (end < param[p].Length && Char.IsDigit(param[p][end]))
							{
								end++;
							}
							// The digits after a switch letter are its value; with no digits the
							// empty text falls back to -1 (0 for w), and the digits themselves
							// match no switch case.
							indent = param[p].Substring(i + 1, end - (i + 1)).ToShort(-1);
							break;
						}
						case 'I':
						{
							noSwitches = false;
							int end = i + 1;
							while (end < param[p].Length && Char.IsDigit(param[p][end]))
							{
								end++;
							}
							insertIndex = param[p].Substring(i + 1, end - (i + 1)).ToShort(-1);
							break;
						}
						case 'R':
						{
							noSwitches = false;
							int end = i + 1;
							while (end < param[p].Length && Char.IsDigit(param[p][end]))
							{
								end++;
							}
							replaceIndex = param[p].Substring(i + 1, end - (i + 1)).ToShort(-1);
							break;
						}
						case 'l':
							noSwitches = false;
							// -l and -r only take effect when the global highlight or strip-codes
							// option is on.
							useHighlight = Highlights.UseHighlight;
							break;
						case 'm':
							noSwitches = false;
							channelMode = true;
							break;
						case 'n':
							noSwitches = false;
							noActivity = true;
							break;
						case 'q':
							noSwitches = false;
							quietable = true;
							break;
						case 'r':
							noSwitches = false;
							stripCodes = Messages.StripControlCodes;
							break;
						case 's':
							noSwitches = false;
							toStatus = true;
							break;
						case 'S':
							noSwitches = false;
							dontScroll = true;
							break;
						case 't':
						{
							noSwitches = false;
							timestamp = true;
							int end = i + 1;
							while (end < param[p].Length && Char.IsDigit(param[p][end]))
							{
								end++;
							}
							timestampValue = param[p].Substring(i + 1, end - (i + 1)).ToLong(-1);
							break;
						}
						case 'u':
							noSwitches = false;
							noNickColumn = true;
							break;
						case 'v':
							noSwitches = false;
							hasPrefix = true;
							break;
						case 'w':
						{
							noSwitches = false;
							int end = i + 1;
							while (end < param[p].Length && Char.IsDigit(param[p][end]))
							{
								end++;
							}
							emoticons = param[p].Substring(i + 1, end - (i + 1)).ToShort(0);
							break;
						}
						case 'B':
							noSwitches = false;
							rgbColor = true;
							break;
					}
				}
				if (!noSwitches)
				{
					p++;
				}
			}
			if (colorName && p < param.Length)
			{
				// -c reads the next word, quoted if needed, as a color name, and rebuilds param
				// from the remaining words.
				param = Utils.Strings.SplitQuotes(String.Join(" ", param, p, param.Length - p), true).ToArray();
				forecolor = ColorOptions.GetColorFromName(param[0].Replace("\"", String.Empty), false);
				param = String.Join(" ", param, 1, param.Length - 1).Split(' ');
				p = 0;
			}

			//has window param
			if (!activeWindow && !toStatus && p < param.Length && param[p].Length > 1 && param[p][0] == '@')
			{
				// An "@" word names a custom window; an unknown one is not consumed and falls
				// through to the key lookups below.
				FormWindow w = WindowControl.FindWindow(param[p], server);
				if (w != null)
				{
					windowFound = true;
					window = w.Name;
					p ++;
				}
			}
			if (!windowFound && !toStatus && !activeWindow && p < param.Length)
			{
				if (server != null && WindowControl.CheckWindow(param[p] + "¦" + server.Name))
				{
					window = param[p] + "¦" + server.Name;
					p ++;
				}
				else if (server != null && WindowControl.CheckWindow("\u0002" + param[p] + "¦" + server.Name))
				{
					window = "\u0002" + param[p] + "¦" + server.Name;
					p ++;
				}
				else if(WindowControl.CheckWindow(param[p]))
				{
					window = param[p];
					p ++;	
				}
				else if (String.Compare(param[p],"@thememanager",StringComparison.OrdinalIgnoreCase) == 0)
				{
					window = param[p];
					p ++;	
				}
			}

			FormWindow fw = null;
			// -s sends output to the server's status window when there is a server.
			if (!windowFound && toStatus && server != null)
			{
				window = server.Name;
				fw = WindowControl.GetFormWindow(window);
			}
			if (fw == null)
			{
				// With no window found, or with -a, the selected window is used; under -a, a
				// window without a text view falls back to its server's status window.
				if (String.IsNullOrEmpty(window) || activeWindow)
				{
					window = WindowControl.SelectedWindow;
				}
				fw = WindowControl.GetFormWindow(window);
				if (activeWindow)
				{
					if (fw == null || fw.TextView == null)
					{
						if (fw != null && fw.Server != null)
						{
							fw = WindowControl.GetFormWindow(fw.Server.Name);
						}
						else if (server != null)
						{
							fw = WindowControl.GetFormWindow(server.Name);
						}
					}
				}
			}

			if (String.Compare(window, "@thememanager", StringComparison.OrdinalIgnoreCase) == 0)
			{
				fw = Options.Options.MainForm.ThemeManager;
			}
			// Tool and panel windows, and any window without a text view, get no output.
			if (fw == null || fw.TextView == null || fw.WindowType == Utils.Enums.WindowType.Tool || fw.WindowType == Utils.Enums.WindowType.Panel)
			{
				return;
			}

			Utils.Enums.WindowColorEnum limit = Utils.Enums.WindowColorEnum.System;

			// *** Get Parameters
			bool isSelected = String.Compare(fw.Name, WindowControl.SelectedWindow, StringComparison.OrdinalIgnoreCase) == 0;
			string prefix = String.Empty;
			// -v takes the next word as a prefix that is placed before the line in place of a
			// timestamp.
			if (hasPrefix && p < param.Length)
			{
				prefix = param[p] + " ";
				p ++;
			}
			string code = String.Join(" ", param, p, param.Length - p);
			if (String.IsNullOrEmpty(code))
			{
				Scripting.ShowScriptError(script, command + ": " + Language.InsufficientParameters, line);
				return;
			}
			List<Utils.Urls.UrlItem> urlList = new List<Utils.Urls.UrlItem>();
			// With link capture on, URLs are rewritten for styling and each one is also recorded
			// in the dock manager's URL list with time, network, window and URL.
			if (Links.CaptureLinks)
			{
				code = Utils.Urls.ParseUrl(code, Links.StyleLinks, Links.UseLinksColor, urlList);
				for (int i = 0; i < urlList.Count; i++)
				{
					string urlItem = urlList[i].Url;
					string[] data = new[]{ 
						Date.FormatTime(true, DockManager.TimeFormat, DateTime.Now).StripAll().Trim(' '),
						fw.Server == null ? "Status" : fw.Server.Network,
						fw.WindowName, fw.WindowName, urlItem.StripAll()};
					Options.Options.MainForm.DockManager.AddUrl(data,fw.Server == null ? String.Empty : fw.Server.Network, Date.DateToUnixTime(DateTime.Now));
				}
				if (Links.StyleChannelLinks)
				{
					code = Utils.Urls.ParseChannelLink(code, Links.UseChannelLinksColor);
				}
			}

			// *** Parse Highlight Data
			string[] param2Array = code.Split(' ');
			// The first word and the rest are checked separately for highlights and emoticons and
			// joined again afterwards.
			string param3 = param2Array.Length != 0 ? param2Array[0] : String.Empty;
			string param4 = param2Array.Length != 0 ? String.Join(" ", param2Array, 1, param2Array.Length - 1) : String.Empty;
			// Highlights are suppressed when the window or the script's user is on the highlight
			// ignore list.
			bool ingoreHighlight  = Highlights.CheckHighlightIgnore(fw.WindowName) || (script != null && script.User != null && Highlights.CheckHighlightIgnore(script.User.Nick));
			if (useHighlight && !ingoreHighlight)
			{
				try
				{
					string strippedText = param4.StripAll();
					bool playSound = false;
					// Sound needs -b, highlight sounds enabled, and the app inactive unless
					// focused-only sound is off; it then also plays while active if enabled or if
					// the window is not selected.
					if (beep && Highlights.UseHighlightSounds && (!Highlights.FocusedSound || !Options.Options.MainForm.IsActive))
					{
						playSound = !Options.Options.MainForm.IsActive || Highlights.PlayActiveSound ||
							String.Compare(WindowControl.SelectedWindow, fw.Name, StringComparison.OrdinalIgnoreCase) != 0;
					}
					highlight = Highlights.IsHighlight(param3, ref param4, strippedText, fw, 
						playSound,
						(flash && Highlights.Flash),
						(script != null ? script.Server : fw.Server),
						(script != null ? script.Channel : Scripting.FindChannel(fw)),
						(script != null ? script.User : null),
						ref forecolor,
						ref highlightBack,
						ref highlightFlags,
						ref fontStyle);
				}
				catch (Exception ex)
				{
					Utils.Tools.SDebug("Highlight3: " + ex.Message);
				}
				if (highlight)
				{
					string[] data = new[]{ 
						Date.FormatTime(true, DockManager.TimeFormat, DateTime.Now).StripAll().Trim(' '),
						fw.Server == null ? "Status" : fw.Server.Network,
						fw.WindowName, param3, param4.StripAll()};
					// A highlight is recorded in the dock manager's highlight list with time,
					// network, window, first word and stripped text.
					Options.Options.MainForm.DockManager.AddHighlight(data,fw.Server == null ? String.Empty : fw.Server.Network, Date.DateToUnixTime(DateTime.Now));

					// An unselected window is remembered as highlighted and, if enabled, an alert
					// notice is sent to the selected window.
					if (!isSelected)
					{
						if (!Options.Options.HighlightedWindows.Contains(fw.Name))
						{
							Options.Options.HighlightedWindows.Add(fw.Name);
						}
						if (Highlights.HighShowActive && fw.Server != null)
						{
							Messages.Insert(String.Empty, String.Empty, "-" + Language.HighlightAlert + "-", String.Format("{0}: {1} ({2}-{3})", fw.WindowName, code,
							String.IsNullOrEmpty(fw.Server.Network) ? fw.Server.Host : fw.Server.Network, fw.WindowName), WindowControl.SelectedWindow, Utils.Enums.MessageType.MsgNotice, -1, DateTime.UtcNow, Utils.Enums.EventName.Normal, false);
						}
					}
					if ((fw.IsMdiChild && !Options.Options.MainForm.IsActive) || (!fw.IsMdiChild && !isSelected))
					{
						if ((fw.WindowType != Utils.Enums.WindowType.Private && highlight && Options.Options.AnimateIcon)
							|| (fw.WindowType == Utils.Enums.WindowType.Private && !highlight && TrayIconOptions.AnimatePrivate(fw)))
						{
							Options.Options.MainForm.AnimateIcon = true;
						}
					}
					if ((fw.IsMdiChild && !Options.Options.MainForm.IsActive) || (!fw.IsMdiChild && !isSelected))
					{
						if (Options.Options.AnimateIcon)
						{
							Options.Options.MainForm.AnimateIcon = true;
						}
					}
				}
			}
			// -m without a highlight can still animate the tray icon when channel animation is on
			// for this window.
			if (TrayIconOptions.AnimateChannel(fw) && !highlight && !ingoreHighlight && channelMode)
			{
				if ((fw.IsMdiChild && !Options.Options.MainForm.IsActive) || (!fw.IsMdiChild && !isSelected))
				{
					Options.Options.MainForm.AnimateIcon = true;
				}
			}


			// *** emotions
			if (Emoticons.EmoticonsInWindow(fw))
			{
				// Emoticons are replaced only where enabled for the window: -w0 (or -w alone) in
				// the message, -w1 in the first word, -w2 in both.
				switch (emoticons)
				{
					case 0:
						param4 = Emoticons.Replace(param4);
						break;
					case 1:
						param3 = Emoticons.Replace(param3);
						break;
					case 2:
						param4 = Emoticons.Replace(param4);
						param3 = Emoticons.Replace(param3);
						break;
				}
			}
			code = param3;
			if (!String.IsNullOrEmpty(param4))
			{
				code = code + " " + param4;
			}

			// *** activity
			if (!noActivity)
			{
				// Flashing starts on a highlight, or for -m in a query, only while the app or
				// window is inactive.
				if (highlight || (channelMode && fw.WindowType == Utils.Enums.WindowType.Private && !ingoreHighlight))
				{
					if (!fw.IsFlashing)
					{
						if (!Options.Options.MainForm.IsActive || !fw.IsActive)
						{
							fw.IsFlashing = true;
						}
					}
				}
			}
			if (flash && channelMode && !noActivity)
			{
				Highlights.FlashWindow(fw);
			}
			if (beep && channelMode && fw.WindowType == Utils.Enums.WindowType.Channel)
			{
				Highlights.PlayEventSound(Utils.Enums.SoundEvent.ChanMsg, fw.WindowName, null);
			}
			string full = code;
			if (stripCodes)
			{
				code = code.StripAll();
			}
			// Unread count and window color move up to a limit: System by default, Message for -m,
			// Highlight on a highlight; the color is never lowered. With
			// Treebar.ShowOnlyMessagesCount set, System-level lines are not counted.
			if (!noActivity)
			{
				if (channelMode)
				{
					limit = Utils.Enums.WindowColorEnum.Message;
				}
				if (highlight)
				{
					limit = Utils.Enums.WindowColorEnum.Highlight;
				}
				if ((fw.IsMdiChild && !Options.Options.MainForm.IsActive) || !fw.IsActive)
				{
					if (!GUI.Controls.Treebar.ShowOnlyMessagesCount || limit != Utils.Enums.WindowColorEnum.System)
					{
						fw.UnreadMessages++;
					}
					if (fw.WindowColor < limit)
					{
						fw.WindowColor = limit;
					}
				}
			}
			// Marks the nick column: "<bob> hi" becomes marker + "<bob>" + marker + " hi"; text
			// without a space is closed with a marker at the end, and -u puts both markers in
			// front so the column is empty.
			if (!noNickColumn)
			{
				code = ColumnChar + code;
				int index = code.IndexOf(' ');
				if (index > -1)
				{
					code = code.Insert(index, ColumnChar.ToString());
				}
				else
				{
					code = code + ColumnChar;
				}
			}
			else
			{
				code = ColumnChar.ToString() + ColumnChar + code;
			}

			// A -v prefix replaces the timestamp; -t uses the given unix time or now.
			if (hasPrefix)
			{
				code = prefix + code;
			}
			else if (timestamp)
			{
				DateTime stampTime = DateTime.Now;
				if (timestampValue > 0)
				{
					stampTime = Date.UnixTimeToDate(timestampValue).ToLocalTime();
				}
				code = Date.FormatTime(Messages.TimestampStatus(fw), Messages.TimeFormat, stampTime) + code;
			}

			// -q output is dropped when the caller is quiet; activity, flashing and highlight
			// handling have already run by this point.
			if (quietable && quiet)
			{
				return;
			}

			short rgbTextColor = -1;
			// -B reads the leading color word as RGB, and the palette color is reset to normal so
			// the RGB color decides the look.
			if (rgbColor)
			{
				rgbTextColor = Messages.CacheColor(PictureWindows.GetColor(forecolourString, true).ToHtmlColor().Substring(1));
				forecolor = ColorOptions.GetEventColor(Utils.Enums.EventNameColors.Normal);
			}

			if (separator)
			{
				fw.TextView.ForcePaintTimerTick();
				bool doit = false;
				// A separator is only added when the last line is not already "-" after the column
				// markers are stripped.
				if (fw.TextView.FormattedLines.Count > 0 && fw.TextView.FormattedLines[fw.TextView.FormattedLines.Count - 1].Length > 0)
				{
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < fw.TextView.FormattedLines[fw.TextView.FormattedLines.Count - 1].Length; i++)
					{
						sb.Append(fw.TextView.FormattedLines[fw.TextView.FormattedLines.Count - 1][i].Text.Replace(ColumnChar.ToString(), String.Empty));
					}
					if (String.Compare(sb.ToString(), "-", StringComparison.Ordinal) == 0)
					{
						doit = true;
					}
				}
				if (!doit)
				{
					fw.TextView.AddLine(ColumnChar.ToString() + ColumnChar + "-",
						(short)-1, 
						true,
						(short)ColorOptions.GetEventColor(Utils.Enums.EventNameColors.Normal),
						(short)-1, 
						-1,
						null,
						false);

					if (log && Logging.IsLogging(fw))
					{
						string logline = String.Empty;
						if (Logging.LogNickcolumn)
						{
							logline = ColumnChar + logline + ColumnChar;
						}
						if (Logging.LogUseTimestamp)
						{
							logline = Date.FixTime(Logging.LogTimeFormat, DateTime.Now) + " ";
						}
						if (Logging.LogUseLineColors)
						{
							logline = "\u0003" + Utils.Strings.ColorPad(forecolor) + logline;
						}
						logline += "-";
						Logging.Logline(logline, fw);
					}
				}
			}
			if (log)
			{
				if (Logging.IsLogging(fw))
				{
					string logline = String.Empty;
					if (Logging.LogNickcolumn)
					{
						logline = ColumnChar + logline + ColumnChar;
					}
					if (Logging.LogUseTimestamp)
					{
						logline = Date.FixTime(Logging.LogTimeFormat, DateTime.Now) + " ";
					}
					if (Logging.LogUseLineColors)
					{
						logline = "\u0003" + Utils.Strings.ColorPad(forecolor) + logline;
					}
					// The log uses the unstripped text captured before -r, and strips it only if
					// the logging option says so.
					logline += Logging.LogStripMirc ? full.StripAll() : full;
					Logging.Logline(logline, fw);
				}
				// Server and channel windows also feed the dock manager's server or channel
				// message lists, using the network and timestamp options for the prefix.
				switch(fw.WindowType)
				{
					case Utils.Enums.WindowType.Server:
					{
						string network = fw.Server != null ? (!String.IsNullOrEmpty(fw.Server.Network) ? fw.Server.Network : fw.Server.Host) : String.Empty;
						network = (DockManager.ServerNetwork) ? network + ": " : String.Empty;
						string stamp = (DockManager.ServerTimestamp) ? Date.FormatTime(DockManager.ServerTimestamp, Messages.TimeFormat, DateTime.Now) : String.Empty;
						stamp = stamp + ColumnChar + network + ColumnChar + " ";
						string stext = stripCodes ? full.StripAll() : full;
						Options.Options.MainForm.DockManager.AddServerMessage(stamp, 
							stext, 
							network, 
							(short)forecolor, 
							rgbTextColor);
					}
						break;
					case Utils.Enums.WindowType.Channel:
					{
						string network = fw.Server != null ? fw.Server.Network : String.Empty;
						network = Options.Options.BoldiFyText((DockManager.ChannelNetwork ? network + " - " : String.Empty) + fw.WindowName) + ": ";
						string stamp = (DockManager.ChannelTimestamp) ? Date.FormatTime(DockManager.ChannelTimestamp, Messages.TimeFormat, DateTime.Now) : String.Empty;
						stamp = stamp + ColumnChar + network + ColumnChar + " ";
						string stext = stripCodes ? full.StripAll() : full;
						Options.Options.MainForm.DockManager.AddChannelMessage(stamp, stext,
							fw.WindowName, fw.Server.Network, String.Empty,
							fw.Name, (short)forecolor, rgbTextColor);
					}
						break;
				}
			}

			// -I inserts and -R replaces at a 1-based position, clamped to the end; 0 stays at
			// index 0. Inline images are used only for normal appends, when the window allows them
			// and -N was not given.
			if (insertIndex > -1)
			{
				if (insertIndex > 0)
				{
					insertIndex--;
				}
				fw.TextView.ForcePaintTimerTick();
				if (insertIndex > fw.TextView.FormattedLines.Count)
				{
					insertIndex = fw.TextView.FormattedLines.Count;
				}
				fw.TextView.InsertReplaceLine(code, indent, insertIndex, dontScroll, false, (short)forecolor, rgbTextColor);
			}
			else if (replaceIndex > -1)
			{
				if (replaceIndex > 0)
				{
					replaceIndex--;
				}
				fw.TextView.ForcePaintTimerTick();
				if (replaceIndex > fw.TextView.FormattedLines.Count)
				{
					replaceIndex = fw.TextView.FormattedLines.Count;
				}
				fw.TextView.InsertReplaceLine(code, indent, replaceIndex, dontScroll, true, (short)forecolor, rgbTextColor);
			}
			else
			{
				fw.TextView.AddLine(code, indent, true, (short) forecolor, rgbTextColor, (short) highlightFlags, InlineImages.InlineImagesInWindow(fw) && inlineImages ? urlList : null, false);
			}

			if (separator)
			{
				// The trailing separator follows the same duplicate rule as the leading one, but
				// is drawn with palette color 16.
				fw.TextView.ForcePaintTimerTick();
				bool doit = false;
				if (fw.TextView.FormattedLines.Count > 0 && fw.TextView.FormattedLines[fw.TextView.FormattedLines.Count - 1].Length > 0)
				{
					StringBuilder sb = new StringBuilder();
					for (int i = 0; i < fw.TextView.FormattedLines[fw.TextView.FormattedLines.Count - 1].Length; i++)
					{
						sb.Append(fw.TextView.FormattedLines[fw.TextView.FormattedLines.Count - 1][i].Text.Replace(ColumnChar.ToString(), String.Empty));
					}
					if (String.Compare(sb.ToString(), "-", StringComparison.Ordinal) == 0)
					{
						doit = true;
					}
				}
				if (!doit)
				{
					fw.TextView.AddLine(ColumnChar.ToString() + ColumnChar + "-",
						(short)-1, 
						true,
						(short)16,
						(short)-1, 
						-1,
						null,
						false);

					if (log && Logging.IsLogging(fw))
					{
						string logline = String.Empty;
						if (Logging.LogNickcolumn)
						{
							logline = ColumnChar + logline + ColumnChar;
						}
						if (Logging.LogUseTimestamp)
						{
							logline = Date.FixTime(Logging.LogTimeFormat, DateTime.Now) + " ";
						}
						if (Logging.LogUseLineColors)
						{
							logline = "\u0003" + Utils.Strings.ColorPad(forecolor) + logline;
						}
						logline += "-";
						Logging.Logline(logline, fw);
					}
				}
			}
		}

		/// <summary>
		/// Returns a property of a DCC chat window. A number is a 1-based position among all chat
		/// windows, with 0 giving the count; otherwise the word is a nick, with "=" added when
		/// missing, and the first chat window with that name is used.
		/// </summary>
		internal static string Chat(List<string> parameters, string property)
		{
			int i = 1;
			bool isNumeric = Num.IsNumeric(parameters[0]);
			string nick = (isNumeric) ? String.Empty : (!parameters[0].StartsWith("=", StringComparison.Ordinal)) ? "=" + parameters[0] : parameters[0];
			int index = 0;
			if (isNumeric)
			{
				i = parameters[0].ToInt(0);
				if (i == 0)
				{
					foreach (FormWindow window in WindowControl.Windows)
					{
						if (window.WindowType == Utils.Enums.WindowType.Chat)
						{
							index++;
						}
					}
					return index.ToString();
				}
			}
			foreach (FormWindow window in WindowControl.Windows)
			{
				if (window.WindowType == Utils.Enums.WindowType.Chat)
				{
					if (String.IsNullOrEmpty(nick) || String.Compare(nick, window.WindowName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						index++;
						if (index == i)
						{
							DccFile chat = null;
							// Transfer-based properties read the DCC chat entry keyed by the
							// window's DccId and fall back when it no longer exists.
							if (IRC.DCC.Dcc.Chats.ContainsKey(window.DccId))
							{
								chat = IRC.DCC.Dcc.Chats[window.DccId];
							}
							switch (property)
							{
								case ".ssl":
									return chat != null && chat.Ssl ? "$true" : "$false";
								case ".ip":
									return chat != null ? chat.TextIp : String.Empty;
								case ".logfile":
									return window.Server != null ? Logging.FindLogFile(window.WindowName, window.Server.Network) : String.Empty;
								case ".wid":
									return window.WindowId.ToString();
								case ".cid":
									return window.Server != null ? window.Server.Name.Substring(1) : String.Empty;
								case ".hwnd":
									return window.Handle.ToString();
								case ".stamp":
									return Messages.TimestampStatus(window) ? "$true" : "$false";
								case ".idle":
									return ((long)(DateTime.UtcNow - window.Idle).TotalSeconds).ToString();
								case ".status":
									return chat != null ? chat.Status : "inactive";
								default:
									return window.WindowName;
							}
						}
					}
				}		
			}
			return String.Empty;
		}

		internal static string Fserve(List<string> parameters)
		{
			// Always returns an empty string.
			return String.Empty;  
		}

		internal static string Get(List<string> parameters)
		{
			// Always returns an empty string.
			return String.Empty;
		}

		/// <summary>
		/// Returns a property of a query window on the calling script's server, chosen by a 1-based
		/// position (0 gives the count) or by name, ignoring case. The default property is the
		/// user's nick.
		/// </summary>
		internal static string Query(List<string> parameters, string property, Script script)
		{
			if (parameters[0].IsNumeric())
			{
				int counter = parameters[0].ToInt(0);
				var index = 0;

				if (counter == 0)
				{
					foreach (FormWindow window in WindowControl.Windows)
					{
						if (window.WindowType == Utils.Enums.WindowType.Private && ReferenceEquals(window.Server, script.Server))
						{
							index++;
						}
					}
					return index.ToString();
				}

				foreach (FormWindow window in WindowControl.Windows)
				{
					if (window.WindowType == Utils.Enums.WindowType.Private && ReferenceEquals(window.Server, script.Server))
					{
						index++;

						if (index == counter)
						{
							string user = window.WindowName;
							switch (property)
							{
								case ".addr":
									// ".addr" is "ident@host" from the server's user table, or
									// empty when the user or host is unknown.
									if (window.Server != null && window.Server.Users.ContainsKey(user) && !String.IsNullOrEmpty(window.Server.Users[user].Host))
									{
										return window.Server.Users[user].Ident + "@" + window.Server.Users[user].Host;
									}
									return String.Empty;
								case ".logfile":
									return window.Server != null ? Logging.FindLogFile(window.WindowName, window.Server.Network) : String.Empty;
								case ".stamp":
									return Messages.TimestampStatus(window) ? "$true" : "$false";
								case ".wid":
									return window.WindowId.ToString();
								case ".cid":
									return window.Server != null ? window.Server.Name.Substring(1) : String.Empty;
								case ".hwnd":
									return window.Handle.ToString();
								case ".idle":
									return ((long) (DateTime.UtcNow - window.Idle).TotalSeconds).ToString();
								default:
									return user;
							}
						}
					}
				}
			}
			else
			{
				foreach (FormWindow window in WindowControl.Windows)
				{
					if (window.WindowType == Utils.Enums.WindowType.Private && ReferenceEquals(window.Server, script.Server) &&
						String.Compare(window.WindowName, parameters[0], StringComparison.OrdinalIgnoreCase) == 0)
					{
						// By name, the nick is taken from the window key: the part before "¦" with
						// its first character dropped.
						string user = window.Name.Split('¦')[0].Substring(1);
						switch (property)
						{
							case ".addr":
								if (window.Server != null && window.Server.Users.ContainsKey(user) && !String.IsNullOrEmpty(window.Server.Users[user].Host))
								{
									return window.Server.Users[user].Ident + "@" + window.Server.Users[user].Host;
								}
								return String.Empty;
							case ".logfile":
								return window.Server != null ? Logging.FindLogFile(window.WindowName, window.Server.Network) : String.Empty;
							case ".stamp":
								return Messages.TimestampStatus(window) ? "$true" : "$false";
							case ".wid":
								return window.WindowId.ToString();
							case ".cid":
								return window.Server != null ? window.Server.Name.Substring(1) : String.Empty;
							case ".hwnd":
								return window.Handle.ToString();
							case ".idle":
								return ((long)(DateTime.UtcNow - window.Idle).TotalSeconds).ToString();
							default:
								return user;
						}
					}
				}
			}
			return String.Empty;
		}

		internal static string Send(List<string> parameters)
		{
			// Always returns an empty string.
			return String.Empty;
		}
		#endregion

	}
}
