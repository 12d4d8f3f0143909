/*
 * Holds a set of script command handlers, each receiving the tokenized command in param with the
 * command word at index 0. Most handlers that send to IRC first check that the server is connected
 * and report problems through Scripting.ShowScriptError with the calling script and line. The mode
 * handlers also require the calling window to be a channel and return silently otherwise. The
 * toggle commands (identd, ctcps, events, remote) change static flags, persist them with
 * Files.SaveConfig and report the resulting state through Scripting.ClientMessage. The rest drive
 * the window layer: switching the selected MDI child, resetting markers, and clearing text views
 * and nick lists.
 */
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Identd;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Options;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;

namespace ZensaLix.IRC.Commands {
	internal static partial class Commands {
        /// <summary>
        /// Takes an optional on/off word followed by an ident name. For example, "/identd on bob"
        /// gives param = [/identd, on, bob]: it sets UseIdent, starts the identd if needed, moves
        /// param1 to 2 and saves "bob" as IdentNick.
        /// </summary>
        internal static void Identd(string[] param, string window, bool quiet, Server server, Scripting.Script script, int line) {
            var param1 = 1;
            // param1 marks where the ident name begins: 1 when no on/off word was given, 2 after
            // one.
            if(param1 < param.Length && Strings.Compare(param[1], "on", true)) {
                param1++;
                IRC.Identd.Identd.UseIdent = true;
				Files.SaveConfig("Identd", "UseIdent", IRC.Identd.Identd.UseIdent.ToString());
                // Start or Stop is called only when the running state differs from the requested
                // one, so repeating the same word makes no second call.
                if(!IRC.Identd.Identd.IsRunning()) IRC.Identd.Identd.Start();
            } else if(param1 < param.Length && Strings.Compare(param[1], "off", true)) {
				param1++;
				IRC.Identd.Identd.UseIdent = false;
				Files.SaveConfig("Identd", "UseIdent", IRC.Identd.Identd.UseIdent.ToString());
                if(IRC.Identd.Identd.IsRunning()) IRC.Identd.Identd.Stop();
			}

            if(param1 < param.Length) {
                // All remaining words form the name, so a name containing spaces is kept whole.
                // Only spaces are trimmed, and an all-blank result leaves IdentNick unchanged.
                var newIdent = string.Join(" ", param, param1, param.Length - param1).Trim(' ');

				if(!string.IsNullOrEmpty(newIdent)) {
                    IRC.Identd.Identd.IdentNick = newIdent;
					Files.SaveConfig("Identd", "IdentNick", IRC.Identd.Identd.IdentNick);
				}
            }

            // The status line is printed on every call, subject to quiet, and shows the ident name
            // only when ident is on.
            Scripting.Scripting.ClientMessage(string.Format(Language.IdentdIs0, (IRC.Identd.Identd.UseIdent ? Language.On.ToLower() + " (" + IRC.Identd.Identd.IdentNick + ")" : Language.Off.ToLower())), window, false, quiet);
        }

		/// <summary>
		/// With exactly one argument, the nick is invited to the calling channel window. Any other
		/// argument count is passed through after INVITE as written.
		/// </summary>
		internal static void Invite(string[] param, string window, Server server, Scripting.Script script, int line) {
			if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script,"/invite: "+Language.NotConnectedToAServer, line);
                return;
			}
			// For example, "/invite bob" in a channel window named #room sends "INVITE bob #room".
			// In a non-channel window it is a script error.
			if (param.Length == 2) {
				FormWindow fw = WindowControl.GetFormWindow(window);

                if(fw == null || fw.WindowType != WindowType.Channel) {
                    Scripting.Scripting.ShowScriptError(script, "/invite: "+Language.InvalidParameters, line);
                    return;
				}

				server.SendRaw("INVITE " + param[1] + " " + fw.WindowName, false, true);
			} else {
				// For example, "/invite bob #x" sends "INVITE bob #x". With no arguments, the
				// joined tail is empty and Trim leaves just "INVITE".
				server.SendRaw(("INVITE " + string.Join(" ", param, 1, param.Length - 1)).Trim(), false, true);
			}
		}

		/// <summary>
		/// The mode handlers below share one pattern: a connected server, a channel window, and at
		/// least one nick. The nicks are re-split on spaces and handed to SendModes with a sign and
		/// a mode letter, here "-" and "v".
		/// </summary>
		internal static void Devoice(string[] param, Server server, string window, Script script, int line) {
            if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script,"/devoice: "+Language.NotConnectedToAServer, line);
                return;
			}
			FormWindow fw = WindowControl.GetFormWindow(window);
			if (fw == null) return;
            if (fw.WindowType != WindowType.Channel) return;
            if (param.Length <= 1) {
               Scripting.Scripting.ShowScriptError(script, "/devoice: "+Language.InsufficientParameters, line);
               return;
			}
			// For example, "/devoice a b" passes ["a", "b"] to SendModes for the window's channel.
			server.SendModes("-", "v", fw.WindowName, string.Join(" ", param, 1, param.Length - 1).Split(' '));         
		}

		/// <summary>
		/// Same steps as Devoice with "+" and "v".
		/// </summary>
		internal static void Voice(string[] param, Server server, string window, Script script, int line) {
			if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/voice: "+Language.NotConnectedToAServer, line);
                return;
			}
			FormWindow fw = WindowControl.GetFormWindow(window);
			if (fw == null) return;
        	if (fw.WindowType != WindowType.Channel) return;
            if (param.Length <= 1) {
                Scripting.Scripting.ShowScriptError(script, "/voice: "+Language.InsufficientParameters, line);
                return;
			}
        	server.SendModes("+", "v", fw.WindowName, string.Join(" ", param, 1, param.Length - 1).Split(' '));         
		}

		/// <summary>
		/// Same steps with "-" and mode letter "a".
		/// </summary>
		internal static void Desop(string[] param, Server server, string window, Script script, int line) {
            if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/desop: "+Language.NotConnectedToAServer, line);
                return;
			}
			FormWindow fw = WindowControl.GetFormWindow(window);
			if (fw == null) return;
        	if (fw.WindowType != WindowType.Channel) return;
            if (param.Length <= 1) {
                Scripting.Scripting.ShowScriptError(script, "/desop: "+Language.InsufficientParameters, line);
                return;
			}
        	server.SendModes("-", "a", fw.WindowName, string.Join(" ", param, 1, param.Length - 1).Split(' '));         
		}

		/// <summary>
		/// Same steps with "+" and mode letter "a".
		/// </summary>
		internal static void Sop(string[] param, Server server, string window, Script script, int line) {
            if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/sop: "+Language.NotConnectedToAServer, line);
                return;
			}
			FormWindow fw = WindowControl.GetFormWindow(window);
			if (fw == null) return;
        	if (fw.WindowType != WindowType.Channel) return;
            if (param.Length <= 1) {
                Scripting.Scripting.ShowScriptError(script, "/sop: "+Language.InsufficientParameters, line);
                return;
			}
        	server.SendModes("+", "a", fw.WindowName, string.Join(" ", param, 1, param.Length - 1).Split(' '));         
		}

		/// <summary>
		/// Same steps with "-" and mode letter "h".
		/// </summary>
		internal static void Dehalfop(string[] param, Server server, string window, Script script, int line) {
			if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/dehalfop: "+Language.NotConnectedToAServer, line);
                return;
			}
			FormWindow fw = WindowControl.GetFormWindow(window);
			if (fw == null) return;
        	if (fw.WindowType != WindowType.Channel) return;
            if (param.Length <= 1) {
                Scripting.Scripting.ShowScriptError(script, "/dehalfop: "+Language.InsufficientParameters, line);
                return;
			}
        	server.SendModes("-", "h", fw.WindowName, string.Join(" ", param, 1, param.Length - 1).Split(' '));         
		}

		/// <summary>
		/// Same steps with "+" and mode letter "h".
		/// </summary>
		internal static void Halfop(string[] param, Server server, string window, Script script, int line) {
			if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/halfop: "+Language.NotConnectedToAServer, line);
                return;
			}
			FormWindow fw = WindowControl.GetFormWindow(window);
			if (fw == null) return;
        	if (fw.WindowType != WindowType.Channel) return;
            if (param.Length <= 1) {
                Scripting.Scripting.ShowScriptError(script, "/halfop: "+Language.InsufficientParameters, line);
                return;
			}
        	server.SendModes("+", "h", fw.WindowName, string.Join(" ", param, 1, param.Length - 1).Split(' '));         
		}

		/// <summary>
		/// Same steps with "-" and mode letter "o".
		/// </summary>
		internal static void Deop(string[] param, Server server, string window, Script script, int line) {
			if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/deop: "+Language.NotConnectedToAServer, line);
                return;
			}
			FormWindow fw = WindowControl.GetFormWindow(window);
			if (fw == null) return;
        	if (fw.WindowType != WindowType.Channel) return;
            if (param.Length <= 1) {
                Scripting.Scripting.ShowScriptError(script, "/deop: "+Language.InsufficientParameters, line);
                return;
			}
        	server.SendModes("-", "o", fw.WindowName, string.Join(" ", param, 1, param.Length - 1).Split(' '));         
		}

		/// <summary>
		/// Same steps with "+" and mode letter "o".
		/// </summary>
		internal static void Op(string[] param, Server server, string window, Script script, int line) {
			if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/op: "+Language.NotConnectedToAServer, line);
                return;
			}
			FormWindow fw = WindowControl.GetFormWindow(window);
			if (fw == null) return;
        	if (fw.WindowType != WindowType.Channel) return;
            if (param.Length <= 1) {
                Scripting.Scripting.ShowScriptError(script, "/op: "+Language.InsufficientParameters, line);
                return;
			}
			server.SendModes("+", "o", fw.WindowName, string.Join(" ", param, 1, param.Length - 1).Split(' '));         
		}

        /// <summary>
        /// Changes the selected window. With no argument, it selects the window named after the
        /// server. A leading dash argument holds flag letters: f and b cycle through
        /// ActivateNextChild, p and n step through MDI children, and m changes how those four act.
        /// Otherwise the argument is a window index, or a window name that may be preceded by a
        /// network name.
        /// </summary>
        internal static void Tab(string[] param, Server server, Scripting.Script script, int line) {
            // WM_MDINEXT
            const int wmMdiNext = 0x0224;

            // With no argument and no server, nothing happens.
            if(param.Length == 1) {
                if(server == null) return;
				WindowControl.SelectedWindow = server.Name;
				return;
			}

            var param1 = 1;
            var currentWindow = false;
			var forward = false;
			var backward = false;
            var previous = false;
            var next = false;

            // Letters are read from param[1], and unknown letters, including the dash itself, are
            // ignored. The flags are acted on in the order f, b, p, n, so "-fb" behaves like "-f".
            if(param1 < param.Length && !string.IsNullOrEmpty(param[param1]) && param[param1][0] == '-') {
				// More than one param to check
                for(var x = 0; x < param[1].Length; x++) {
                    switch(param[1][x]) {
                        case 'f':
                            forward = true;
                            break;
						case 'b':
                            backward = true;
                            break;
						case 'p':
                            previous = true;
                            break;
						case 'n':
                            next = true;
                            break;
						case 'm':
                            currentWindow = true;
                            break;
					}
                }
                param1++;
            }

            if(forward) {
                // The m flag is passed through as ActivateNextChild's second argument.
                WindowControl.ActivateNextChild(true, currentWindow, false, false, false, false);
                return;
            }

            if(backward) {
                WindowControl.ActivateNextChild(false, currentWindow, false, false, false, false);
                return;
            }

            if(previous) {
                FormWindow active = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

                if(active != null) {
                    if(currentWindow) {
                        // With m, previous selects the last control in MdiClient.Controls and next
                        // selects Controls[1], by name, instead of sending WM_MDINEXT. Nothing
                        // changes when there is at most one control.
                        if(Options.Options.MainForm.MdiClient != null && Options.Options.MainForm.MdiClient.Controls.Count > 1) {
                            WindowControl.SelectedWindow = Options.Options.MainForm.MdiClient.Controls[Options.Options.MainForm.MdiClient.Controls.Count - 1].Name;
                        }
                    } else {
                        // A non-zero lParam activates the previous child
                        NativeMethods.SendMessage(Options.Options.MainForm.MdiClient.Handle, wmMdiNext, active.Handle.ToInt32(), 1);
                    }
                }
                // Both previous and next return here even when there is no active window.
                return;
            }

            if(next) {
                FormWindow active = WindowControl.GetFormWindow(WindowControl.SelectedWindow);

                if(active != null) {
                    if(currentWindow) {
                        if(Options.Options.MainForm.MdiClient != null && Options.Options.MainForm.MdiClient.Controls.Count > 1) {
                            WindowControl.SelectedWindow = Options.Options.MainForm.MdiClient.Controls[1].Name;
                        }
                    } else {
                        // Under Win32, a zero lParam makes WM_MDINEXT activate the child after the
                        // given window, here the active one.
                        NativeMethods.SendMessage(Options.Options.MainForm.MdiClient.Handle, wmMdiNext, active.Handle.ToInt32(), 0);
                    }
                }
                return;
            }

		    // After the flags, a target argument is required unless f, b, p or n already acted.
		    // For example, "/tab -m" alone reaches this error.
		    if(param1 >= param.Length) {
                Scripting.Scripting.ShowScriptError(script, string.Format("/tab: "+Language.InsufficientParameters), line);
			    return;
            }

            // -1 is the fallback passed to Num.ToInt, and any larger result is treated as an index
            // for SetSelectedWin.
            var windowIndex = Num.ToInt(param[param1], -1);

            if(windowIndex > -1) {
				WindowControl.SetSelectedWin(windowIndex);
			} else {
                // With two or more words left, the first is a network name. For example, "/tab net
                // #room" picks the server whose Network equals "net" case-insensitively, then
                // looks for "#room". If no server matches, the passed-in server stays in use.
                if(param1 + 1 < param.Length) {
                    foreach (Server s in Options.Options.MainForm.IrcCore.Servers.Values) {
                        if(Strings.Compare(s.Network, param[param1], true)) {
                            server = s;
                        }
					}

                    param1++;
                }

                if(server != null && WindowControl.CheckWindow(param[param1] + '¦' + server.Name)) {
                    WindowControl.SelectedWindow = param[param1] + '¦' + server.Name;
                } else if(server != null && WindowControl.CheckWindow("\u0002" + param[param1] + '¦' + server.Name)) {
                    WindowControl.SelectedWindow = "\u0002" + param[param1] + '¦' + server.Name;
                } else {
                    // Also reached whenever server is null.
                    Scripting.Scripting.ShowScriptError(script, string.Format("/tab: "+Language.UnknownWindow0, param[param1]), line);
                }
			}
		}

		/// <summary>
		/// Rewrites the tokens as a "/ban -r ..." command and delegates to Ban, e.g. [/unban, bob]
		/// becomes [/ban, -r, bob]. With no arguments, the split leaves a trailing empty token.
		/// </summary>
		internal static void Unban(string[] param, Server server, string window, Script script, int line) {
			param = ("/ban -r " + string.Join(" ", param, 1, param.Length - 1)).Split(' ');
			Ban(server, param, window, script, line);
		}

        /// <summary>
        /// /amark  [-s]
        /// </summary>
		internal static void Amark(string[] param, Server server) {
            // "-s" (case-insensitive) limits the reset to windows whose Server is the same object
            // as server. Any other argument is ignored, and every window is reset.
            if(param.Length > 1 && Strings.Compare(param[1], "-s", true)) {
				// Only windows of this server
                foreach(FormWindow fw in WindowControl.Windows) {
					if(ReferenceEquals(fw.Server, server)) {
						WindowControl.ResetWindow(fw);
					}
				}
			} else {
				// Standard marker line
                foreach(FormWindow fw in WindowControl.Windows) {
					WindowControl.ResetWindow(fw);
				}
			}
		}

		/// <summary>
		/// Clears window contents. Without a dash argument, activeWindow stays true and every
		/// window type of the given server is cleared. Each type letter turns that off and clears
		/// only the named types. The letter a removes the server filter instead of naming a type,
		/// so "-a" clears every window on all servers and "-an" clears channels on all servers.
		/// </summary>
		internal static void Aclear(string[] param, Server server) {
			bool server1 = false;
			bool channelText = false;
			bool channelNick = false;
			bool chat = false;
			bool query = false;
			bool file = false;
			bool activeWindow = true;
			bool all = false;

			// Flag letters come from a single dash argument, and unknown letters are ignored.
			if (1 < param.Length && !string.IsNullOrEmpty(param[1]) && (param[1])[0] == '-') {
				for (int x = 0; x < param[1].Length; x++) {
					switch (param[1][x]) {
                        case 'a': all = true; break; // all networks
						case 'n': activeWindow = false; channelText = true; break; // all channels
						case 'q': activeWindow = false; query = true; break; // all queries
						case 's': activeWindow = false; server1 = true; break; // all servers
						case 't': activeWindow = false; chat = true; break; // all chat windows
						case 'u': activeWindow = false; file = true; break; // all custom windows
						case 'p': activeWindow = false; channelNick = true; break; // all nick lists
                    }
				}
			}

			foreach(FormWindow fw in WindowControl.Windows) {
				Core.Server fwServer = fw.Server;
                // Windows are matched to the server by object reference.
                if(!all && !ReferenceEquals(fwServer, server)) continue;
				switch(fw.WindowType) {
					case WindowType.Channel:
							// Channel, private and server windows have their marker reset before
							// the text is cleared and scrolled to the end. Chat windows are
							// cleared without a reset.
							if (activeWindow || channelText) {
								if (fw.TextView != null) {
									WindowControl.ResetWindow(fw);
									fw.TextView.Clear();
									fw.TextView.ScrollEnd(false);
								}
							}
						break;
					case WindowType.Chat:
							if (activeWindow || chat) {
								if (fw.TextView != null) {
									fw.TextView.Clear();
									fw.TextView.ScrollEnd(false);
								}
							}
						break;
					case WindowType.Private:
							if (activeWindow || query) {
								if (fw.TextView != null) {
									WindowControl.ResetWindow(fw);
									fw.TextView.Clear();
									fw.TextView.ScrollEnd(false);
								}
							}
						break;
					case WindowType.Server:
							if (activeWindow || server1) {
								if (fw.TextView != null) {
									WindowControl.ResetWindow(fw);
									fw.TextView.Clear();
									fw.TextView.ScrollEnd(false);
								}
							}
						break;
                    case WindowType.Custom:
                        // Custom windows are reset even without a text view. They also lose their
                        // nick list, both in the window and in the dock, and picture windows with
                        // HideMdi above 0 lose their bitmap.
                        if (activeWindow || file) {
                            WindowControl.ResetWindow(fw);
                            if (fw.Nicklist != null) {
                                fw.Nicklist.Clear();
                                Options.Options.MainForm.DockManager.ClearNicklist(fw);
                            }
                            if (fw.TextView != null) {
								fw.TextView.Clear();
								fw.TextView.ScrollEnd(false);
							}
							if (fw.PictureWindow && fw.HideMdi > 0) {
								fw.ClearBitmap(false);
							}
						}
						break;
				}
			}
            
			// The dock nick lists are cleared once after the loop. With "-p" alone, only these are
			// cleared, because no window type flag is set.
			if (activeWindow || channelNick) {
                Options.Options.MainForm.DockManager.ClearAll();
			}
		}

		/// <param name="param">Each parameter seperated by a space in order given. param[0] would start as /slap as it is the identifier.</param>
		internal static void Slap(string[] param, Server server, string window, bool quiet, Script script, int line) {
			if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script, "/slap: "+Language.NotConnectedToAServer, line);
                return;
			}
			FormWindow fw = WindowControl.GetFormWindow(window);
			if (fw == null) return;
			// Any message window qualifies, not only channel windows.
			if (fw.IsMessageWindow == false) {
                Scripting.Scripting.ShowScriptError(script, "/slap: "+Language.YouAreNotOnAChannel, line);
                return;
			}

            if(param.Length < 2) {
                Scripting.Scripting.ShowScriptError(script, "/slap: "+Language.InsufficientParameters, line);
                return;
			}

			int slapNum = -1;
			int userEnd = param.Length - 1;
            // A trailing number picks a slap line only when at least two words follow the command.
            // For example, [/slap, bob, 3] gives slapNum 3, userEnd 1 and user "bob". A lone
            // number is taken as the target.
            if(param.Length > 2 && Num.IsIntNumeric(param[param.Length - 1])) {
				slapNum = Num.ToInt(param[param.Length - 1], -1);
				userEnd--;
			}
			
            // userEnd is a word count starting at index 1, not an index.
            var user = string.Join(" ", param, 1, userEnd);

			// This built-in text is kept when the slaps file is missing or empty, or when the
			// chosen number exceeds its line count.
			string slap = "slaps $1 with the power of greyskull";

			if (System.IO.File.Exists(Scripting.Scripting.SlapsFile)) {
				List<string> lines = Files.ReadFileNoComments(Scripting.Scripting.SlapsFile);
				// Line numbers are 1-based. No number, or 0, picks a random line, while a number
				// past the end keeps the default text.
				if (slapNum > 0) {
					if (slapNum <= lines.Count) {
						slap = lines[slapNum - 1];
					}
				} else {
					if (lines.Count > 0) {
						int num = Scripting.Classes.TextNumbers.Randgen.Next(0, lines.Count);
						slap = lines[num];
					}
				}
			}

			// $user and $nick are rewritten to $1 before parsing.
			slap = slap.Replace("$user", "$1");
			slap = slap.Replace("$nick", "$1");

			// slap parsing
			Script script2 = new Script(new Scripting.CoreScript(string.Empty));
			// A throwaway Script carries the server, the window, the user's own entry (or null)
			// and the target text as its message, so identifiers such as $1 in the slap line are
			// evaluated against the target.
			script2.User = (server.Users.ContainsKey(server.Nick)) ? server.Users[server.Nick] : null;
			script2.Server = server;
			script2.Window = window;
			script2.Message = new string[] { user };
			script2.Messagex = new string[] { user };
			script2.ParmMessagex = new string[] { user };

			List<Scripting.StringToken> tokenizedIdentifiers = Scripting.MetaIdentifiers.ParseIdentifiers(slap, false, false, null, 1, false);
			slap = Scripting.Scripting.ExecuteIdentifiersWrapper(script2, 1, tokenizedIdentifiers);

            // Send as action
            EatData returnValue = SendMessages.PreSendMsg(fw.Server, fw.WindowName, slap, "/slap", ZensaLix.Plugins.ApiV2.Enumerators.MessageType.PRIVMSG, out slap);
            SendMessages.SendMsg(slap, fw.WindowName, server.Nick, server, fw.Name, MessageType.MsgEmote, quiet, false, true, returnValue, null);

        }

		internal static void Ctcps(string[] param, string window, bool quiet) {
			// Only a single argument of on or off changes the flag and saves it as
			// Misc/ScriptsCtcp. Any other input just reports the current state.
			if (param.Length == 2 && Strings.Compare(param[1], "on", true)) {
				Scripting.Scripting.Ctcp = true;
				Files.SaveConfig("Misc", "ScriptsCtcp", Scripting.Scripting.Ctcp.ToString());
			}

			if (param.Length == 2 && Strings.Compare(param[1], "off", true)) {
				Scripting.Scripting.Ctcp = false;
				Files.SaveConfig("Misc", "ScriptsCtcp", Scripting.Scripting.Ctcp.ToString());
			}

			string state = Scripting.Scripting.Ctcp ? Language.On.ToLower() : Language.Off.ToLower();
			Scripting.Scripting.ClientMessage("Ctcps is " + state, window, false, quiet);
		}

		internal static void Events(string[] param, string window, bool quiet) {
			// Same handling as Ctcps, for the Events flag saved as Misc/ScriptsEvents.
			if (param.Length == 2 && Strings.Compare(param[1], "on", true)) {
				Scripting.Scripting.Events = true;
				Files.SaveConfig("Misc", "ScriptsEvents", Scripting.Scripting.Events.ToString());
			}

			if (param.Length == 2 && Strings.Compare(param[1], "off", true)) {
				Scripting.Scripting.Events = false;
				Files.SaveConfig("Misc", "ScriptsEvents", Scripting.Scripting.Events.ToString());
			}

			string state = Scripting.Scripting.Events ? Language.On.ToLower() : Language.Off.ToLower();
			Scripting.Scripting.ClientMessage("Events is " + state, window, false, quiet);
		}

		internal static void Remote(string[] param, string window, bool quiet) {
			bool? enable = null;

			// On or off switches Ctcp, Events and Raw together and saves all three. Any other
			// input leaves them unchanged.
			if (param.Length == 2 && Strings.Compare(param[1], "on", true)) {
				enable = true;
			} else if (param.Length == 2 && Strings.Compare(param[1], "off", true)) {
				enable = false;
			}

			if (enable.HasValue) {
				Scripting.Scripting.Ctcp = enable.Value;
				Scripting.Scripting.Events = enable.Value;
				Scripting.Scripting.Raw = enable.Value;
				Files.SaveConfig("Misc", "ScriptsCtcp", Scripting.Scripting.Ctcp.ToString());
				Files.SaveConfig("Misc", "ScriptsEvents", Scripting.Scripting.Events.ToString());
				Files.SaveConfig("Misc", "ScriptsRaw", Scripting.Scripting.Raw.ToString());
			}

			// Unlike Ctcps and Events, quiet skips the report entirely instead of being passed to
			// ClientMessage.
			if (quiet) return;

			// Off is reported only when all three flags are off. Otherwise the enabled parts are
			// listed, e.g. Ctcp and Raw on gives "(Ctcps,Raw)".
			if (!Scripting.Scripting.Ctcp && !Scripting.Scripting.Events && !Scripting.Scripting.Raw) {
				Scripting.Scripting.ClientMessage("Remote is " + Language.Off.ToLower(), window, false, false);
				return;
			}

			// List which parts are enabled
			List<string> enabledParts = new List<string>();
			if (Scripting.Scripting.Ctcp) enabledParts.Add("Ctcps");
			if (Scripting.Scripting.Events) enabledParts.Add("Events");
			if (Scripting.Scripting.Raw) enabledParts.Add("Raw");

			Scripting.Scripting.ClientMessage("Remote is " + Language.On.ToLower() + " (" + string.Join(",", enabledParts) + ")", window, false, false);
		}
	}
}
