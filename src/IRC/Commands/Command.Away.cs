/*
 * Implements two script commands: marking the user away, and sending a PRIVMSG to a destination on
 * a server that is chosen by network name instead of by the current window. Both report usage
 * problems through Scripting.ShowScriptError, passing the calling script and its line number. Nmsg
 * also echoes the message locally, unless quiet is set, before it sends it.
 */
using System;
using ZensaLix.IRC.Away;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Core;

namespace ZensaLix.IRC.Commands {
	internal static partial class Commands {
		/// <param name="param">Each parameter seperated by a space in order given. param[0] would start as AWAY as it is the identifier.</param>
		internal static void Away(string[] param, Server server, Script script, int line) {
            // Away needs a live connection. Without one, the script error is shown and no away
            // state changes.
            if (server == null || !server.IsConnected) {
                Scripting.Scripting.ShowScriptError(script,"/away: "+Language.NotConnectedToAServer, line);
                return;
			}

			// Every word after the command word becomes the reason. With no words, the reason is
			// an empty string.
			string reason = string.Join(" ", param, 1, param.Length - 1);

			// /away <reason>
			if (!IRC.Away.Away.UseAway) {
				// Client doesn't use AWAY.
				if (server.HasAway) {
					// When the client-wide away feature is off, only this server is touched, and
					// only if it supports away. The message is stored before the raw AWAY line is
					// sent.
					server.AwayMessage = reason;
                    server.SendRaw("AWAY :" + reason, false, true);
                }
			} else {
				// Client uses AWAY. All servers will be set away.
				foreach (Server thisServer in Options.Options.MainForm.IrcCore.Servers.Values) {
					// Servers that are already away are skipped, so their existing reason is kept.
					if (!thisServer.Away) {
						IRC.Away.Away.ToggleAway(thisServer, true, reason);
					}
				}
			}
		}


		/// <summary>
		/// Parameters need to be as is
		/// </summary>
		internal static void Nmsg(string[] param, bool quiet, string window, Script script, int line) {
			Server thisServer = null;

			// The command word, a network and a destination are required. The message text after
			// them may be empty.
			if (param.Length < 3) {
                Scripting.Scripting.ShowScriptError(script, "/nmsg: "+Language.InsufficientParameters, line);
                return;
			}

			string network = param[1];
			string dest = param[2];

            string thisServerKey = string.Empty;
			string data = string.Join(" ", param, 3, param.Length - 3);

			// The network is matched case-insensitively. If several servers share the network, the
			// last one enumerated wins, and its dictionary key forms the window keys used below.
			foreach (string key in Options.Options.MainForm.IrcCore.Servers.Keys) {
				if (Utils.Strings.Compare(Options.Options.MainForm.IrcCore.Servers[key].Network, network, true)) {
					thisServer = Options.Options.MainForm.IrcCore.Servers[key];
					thisServerKey = key;
				}
			}

			if (thisServer == null) {
				return;
			}

            if (Utils.Tools.IsChan(thisServer.ChannelPrefix, dest)) {
                // Send message to channel
                if(WindowControl.CheckWindow(dest + '¦' + thisServerKey)) {
                    // Output same as /msg
                    if(!quiet) {
                        Client.Messages.Insert(thisServer.Nick, string.Empty, string.Empty, data, dest + '¦' + thisServerKey, Utils.Enums.MessageType.MsgUser, -1, DateTime.UtcNow);
                    }
                } else {
                    if(!quiet) {
                        Client.Messages.Insert(string.Empty, string.Empty, "-" + thisServer.Nick + "-", data, WindowControl.SelectedWindow, Utils.Enums.MessageType.MsgNotice, -1, DateTime.UtcNow, Utils.Enums.EventName.Normal, false);
                    }
                }
            } else {
                // Send message to user
                if(WindowControl.CheckWindow("\u0002" + dest + '¦' + thisServerKey)) {
                    // Output same as /msg
                    if(!quiet) {
                        Client.Messages.Insert(thisServer.Nick, string.Empty, string.Empty, data, "\u0002" + dest + '¦' + thisServerKey, Utils.Enums.MessageType.MsgUser, -1, DateTime.UtcNow);
                    }
                } else {
                    if(Options.WindowOptions.OpenWindowOnMsg) {
                        if(!quiet) {
                            // With OpenWindowOnMsg set, the private window is created just before
                            // echoing, and only when quiet is off.
                            WindowControl.AddWindow("\u0002" + dest, thisServerKey, string.Empty, true, Utils.Enums.WindowType.Private, string.Empty, false);
                            Client.Messages.Insert(thisServer.Nick, string.Empty, string.Empty, data, "\u0002" + dest + '¦' + thisServerKey, Utils.Enums.MessageType.MsgUser, -1, DateTime.UtcNow);
                        }
                    } else {
                        if(!quiet) {
                            Client.Messages.Insert(string.Empty, string.Empty, dest, data, window, Utils.Enums.MessageType.MsgNotice, -1, DateTime.UtcNow);
                        }
                    }
                }
            }

			// Once a server is found, the PRIVMSG is sent in every branch, whatever the quiet and
			// window state.
			thisServer.SendRaw("PRIVMSG " + dest + " :" + data, true, true);
		}
	}
}
