/*
 * Expands user-defined command aliases into output lines, runs plugin commands, and otherwise
 * sends the typed text on unchanged. Parse looks up the first word in Options.UserCommands and
 * splits the alias body on unescaped pipes. In each resulting line it fills in the nick, the
 * channel, text taken from files, the typed parameters, system info and now-playing tags, then
 * passes the line to the main form's output control. CheckShortKeys reads the same UserCommands
 * table as keyboard shortcuts. fileLoops persists across calls, so $floop keeps advancing for as
 * long as this instance lives.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Collections.ObjectModel;

namespace ZensaLix
{
	public class Scripting
	{
		/// <summary>
		/// Placeholder that protects an escaped "\|" through the split on '|'; it is turned back
		/// into a literal pipe when each line is built.
		/// </summary>
		private const char D = '\u001E';

		private readonly MainForm mainForm;
		private readonly Dictionary<string, int> fileLoops = new Dictionary<string, int>(); 

		public Scripting(MainForm mainForm)
		{
			this.mainForm = mainForm;
		}

		public void Parse(string text, string window)
		{
			if (String.IsNullOrEmpty(text) || String.IsNullOrEmpty(window)) return;

			// Create variables to be parsed
			string channel = string.Empty, target = window, nick = string.Empty, params1 = string.Empty;

			// Channel and private window names hold two parts split by '¦'; the second part is the
			// key used to look up the server.
			if (Tools.IsChan(window))
			{
				string[] sep = window.Split(new[] { '¦' });
				channel = sep[0].ToLower();
				target = sep[1].ToLower();
			}
			if (Tools.IsPriv(window))
			{
				string[] sep = window.Split(new[] { '¦' });
				channel = sep[0].ToLower().Replace(Convert.ToString('\u0002'), String.Empty);
				target = sep[1].ToLower();
			}

			Server srv = mainForm.ServerControl.GetServer(target);
			if (srv != null)
			{
				nick = srv.Nick;
			}

			string[] raw = text.Split(' ');

			// Split always returns at least one element, and text is non-empty here, so raw[0]
			// exists.
			if (raw.Length > 0 && Options.UserCommands.ContainsKey(raw[0]))
			{
				
				// For example, the alias "/msg a \| b|/me hi" becomes two lines, "/msg a | b" and
				// "/me hi".
				string msgs = Options.UserCommands[raw[0]].Replace("\\" + '|', Convert.ToString(D));
				string[] lines = msgs.Split('|');
				
				for (int x = 0; x < lines.Length; x++)
				{
					// params1 holds a pending "/sleep" prefix carried over from an earlier line.
					string buffer = params1 + lines[x].Replace(D, '|');
					buffer = buffer.Replace("$me", nick);
					buffer = buffer.Replace("$channel", channel);
					buffer = buffer.Replace("$chan", channel);

					// The group is greedy, so two $file tokens on one line are read as a single
					// name running from the first '[' to the last ']'.
					string pattern = @"\$file\[(.*)\]";
					Regex matches = new Regex(pattern, RegexOptions.IgnoreCase);
					// gn[0] is the whole match, which gets replaced; gn[1] is the captured file
					// name.
					int[] gn = matches.GetGroupNumbers();

					for (Match m = matches.Match(buffer); m.Success; m = m.NextMatch())
					{
						Group gi = m.Groups[gn[1]];
						Group go = m.Groups[gn[0]];
						string fileName = gi.ToString();
						if (File.Exists(fileName))
						{
							string fileInData = string.Empty;

							using (StreamReader sr = new StreamReader(fileName))
							{
								while (sr.Peek() >= 0) fileInData += sr.ReadLine() + " ";
							}

							buffer = buffer.Replace(go.ToString(), fileInData);
						}
						else
						{
							buffer = buffer.Replace(go.ToString(), String.Empty);
							mainForm.Messages.Insert(null, String.Format(Language.FileNotFound0, fileName), window, 0, false, -1, DateTime.Now);
						}
					}

					pattern = @"\$frand\[(.*)\]";
					matches = new Regex(pattern, RegexOptions.IgnoreCase);
					gn = matches.GetGroupNumbers();

					for (Match m = matches.Match(buffer); m.Success; m = m.NextMatch())
					{
						Group gi = m.Groups[gn[1]];
						Group go = m.Groups[gn[0]];
						string fileName = gi.ToString();

						if (File.Exists(fileName))
						{
							Collection<string> lines2 = new Collection<string>();
							using (StreamReader sr = new StreamReader(fileName))
							{
								while (sr.Peek() >= 0) lines2.Add(sr.ReadLine());
							}

							Random random = new Random();
							// Next(0, Count) returns 0 to Count-1; for an empty file Next(0, 0)
							// returns 0, and the check below yields an empty string.
							int line = random.Next(0, lines2.Count);
							string lineInData = lines2.Count > 0 ? lines2[line] : String.Empty;

							buffer = buffer.Replace(go.ToString(), lineInData);
						}
						else
						{
							buffer = buffer.Replace(go.ToString(), String.Empty);
							mainForm.Messages.Insert(null, String.Format(Language.FileNotFound0, fileName), window, 0, false, -1, DateTime.Now);
						}
					}

					pattern = @"\$floop\[(.*)\]";
					matches = new Regex(pattern, RegexOptions.IgnoreCase);
					gn = matches.GetGroupNumbers();

					for (Match m = matches.Match(buffer); m.Success; m = m.NextMatch())
					{
						Group gi = m.Groups[gn[1]];
						Group go = m.Groups[gn[0]];
						string fileName = gi.ToString();

						if (File.Exists(fileName))
						{
							if (!fileLoops.ContainsKey(fileName))
								fileLoops.Add(fileName, -1);

							string finalString = null;
							int currentLine = -1;
							// Trace with a file of lines A, B, C: successive calls give A (stored
							// 0), B (1), C (2). The next call looks for index 3 and finds nothing,
							// so finalString still holds A; A is used and the index resets to 0,
							// so the call after that gives B. An empty file leaves the token in
							// the buffer.
							int currentPos = fileLoops[fileName] + 1;

							using (StreamReader sr = new StreamReader(fileName))
							{
								while (sr.Peek() >= 0)
								{
									string Line = sr.ReadLine();
									if (currentLine == -1)
										finalString = Line;
									currentLine++;
									if (currentPos == currentLine)
									{
										finalString = null;
										buffer = buffer.Replace(go.ToString(), Line);
										fileLoops[fileName] = currentPos;
										break;
									}
								}
							}

							if (finalString != null)
							{
								buffer = buffer.Replace(go.ToString(), finalString);
								fileLoops[fileName] = 0;
							}
						}
						else
						{
							buffer = buffer.Replace(go.ToString(), String.Empty);
							mainForm.Messages.Insert(null, String.Format(Language.FileNotFound0, fileName), window, 0, false, -1, DateTime.Now);
						}
					}

					// Find '$params' if not params used '$1, $2 ...'
					if (buffer.IndexOf("$params") == -1)
					{
						// Without $params, $1 through $9 take the typed words after the command; a
						// missing word becomes empty.
						for (int i = 1; i < 10; i++)
							buffer = (raw.Length - 1) < i ? buffer.Replace("$" + i, String.Empty) : buffer.Replace("$" + i, raw[i]);
					}
					else
					{
						// $params becomes every typed word after the command, joined by single
						// spaces.
						string tmp = String.Empty;
						for (int i = 1; i < raw.Length; i++)
							tmp += raw[i] + ' ';
						tmp = tmp.Trim();
						buffer = buffer.Replace("$params", tmp);
					}

					buffer = mainForm.Tools.ParseSysinfo(buffer, String.Empty);

					bool playing;
					// Tags for a song that is not playing are removed. %volume is replaced after
					// %volumeb and %volumep, so the longer tags are not cut short.
					buffer = mainForm.NowPlaying.GetWinampSong(buffer, out playing, true);
					if (playing == false)
					{
						buffer = buffer.Replace("%fulltitle", String.Empty);
						buffer = buffer.Replace("%song", String.Empty);
						buffer = buffer.Replace("%artist", String.Empty);
						buffer = buffer.Replace("%title", String.Empty);
						buffer = buffer.Replace("%album", String.Empty);
						buffer = buffer.Replace("%year", String.Empty);
						buffer = buffer.Replace("%comment", String.Empty);
						buffer = buffer.Replace("%track", String.Empty);
						buffer = buffer.Replace("%genre", String.Empty);
						buffer = buffer.Replace("%duration", String.Empty);
						buffer = buffer.Replace("%percentp", String.Empty);
						buffer = buffer.Replace("%percentl", String.Empty);
						buffer = buffer.Replace("%length", String.Empty);
						buffer = buffer.Replace("%progress", String.Empty);
						buffer = buffer.Replace("%left", String.Empty);
						buffer = buffer.Replace("%player", String.Empty);
						buffer = buffer.Replace("%bitrate", String.Empty);
						buffer = buffer.Replace("%size", String.Empty);
						buffer = buffer.Replace("%version", String.Empty);
						buffer = buffer.Replace("%layer", String.Empty);
						buffer = buffer.Replace("%mode", String.Empty);
						buffer = buffer.Replace("%frequency", String.Empty);
						buffer = buffer.Replace("%position", String.Empty);
						buffer = buffer.Replace("%totaltracks", String.Empty);
						buffer = buffer.Replace("%volumeb", String.Empty);
						buffer = buffer.Replace("%volumep", String.Empty);
						buffer = buffer.Replace("%volume", String.Empty);
                        buffer = buffer.Replace("%playcount", String.Empty);
						buffer = buffer.Trim();
					}

					// A bare "/sleep N" (fewer than three words) is not sent. It is kept in
					// params1 and put in front of every later line of this alias, so "/sleep 5"
					// followed by "/me hi" sends "/sleep 5 /me hi".
					if (buffer.StartsWith("/sleep"))
					{
						string[] sleep = buffer.Split(' ');
						if (sleep.Length < 3)
							params1 = buffer + " ";
						else
							mainForm.OutputControl.ParseOutput(buffer, window);
					}
					else
						mainForm.OutputControl.ParseOutput(buffer, window);
				}
				return;
			}

			// Plugin commands receive the words after the command joined by spaces, together with
			// the context object for the window type.
			if (MainForm.PluginHost != null && MainForm.PluginHost.Commands.ContainsKey(raw[0]))
			{
				// Join together params
				string params2 = String.Empty;
				for (int i = 1; i < raw.Length; i++)
					params2 += raw[i] + ' ';

				if (Tools.IsServ(window))
					MainForm.PluginHost.GetCommand(null, srv, raw[0], params2.Trim());
				else
					if (Tools.IsPriv(window))
					{
						string[] sep = window.Split(new[] { '¦' });
						// In private windows the first character of the first part is dropped
						// before the user is looked up on the server.
						if (sep.Length == 2 && srv != null)
							MainForm.PluginHost.GetCommand(null, srv.FindUser(sep[0].Substring(1)), raw[0], params2.Trim());
					}
					else
						MainForm.PluginHost.GetCommand(null, mainForm.GetChannel(window), raw[0], params2.Trim());
				return;
			}

			// Normal text, send to Output
			mainForm.OutputControl.ParseOutput(text, window);
		}

		/// <summary>
		/// Commands whose names don't start with "/" are read as key combos such as
		/// "ctrl&amp;shift&amp;F5". Modifier words set flags, and the remaining part is parsed into
		/// Keys, ignoring case. The first entry whose modifiers and key match the event exactly has
		/// its raw body sent, without alias expansion, and the method returns true.
		/// </summary>
		internal bool CheckShortKeys(String window, KeyEventArgs e)
		{
			// k is declared outside the loop, so an entry with no parsable key name reuses the key
			// from the previous entry.
			Keys k = Keys.None;

			foreach (string key in Options.UserCommands.Keys)
			{
				bool shift = false, alt = false, ctrl = false;

				if (key.StartsWith("/"))
					continue;

				string[] shortkeys = key.Split('&');
				for (int i = 0; i < shortkeys.Length; i++)
				{
					switch (shortkeys[i].ToLower())
					{
						case "shift":
							shift = true;
							continue;
						case "alt":
							alt = true;
							continue;
						case "ctrl":
							ctrl = true;
							continue;
					}
					try
					{
						k = (Keys)Enum.Parse(typeof(Keys), shortkeys[i].ToUpper(), true);
					}
					catch (ArgumentException)
					{
						continue;
					}
				}

				if (shift == e.Shift && alt == e.Alt && ctrl == e.Control && k == e.KeyCode)
				{
					mainForm.OutputControl.ParseOutput(Options.UserCommands[key], window);
					return true;
				}
			}
			return false;
		}
	}
}
