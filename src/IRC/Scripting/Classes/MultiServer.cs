using System;
using System.Collections.Generic;
using ZensaLix.GUI;
using ZensaLix.Utils;
using static ZensaLix.Utils.Enums;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes
{
	internal static class MultiServer
	{
		/// <summary>
		/// Bitmask read from the digits after "-t"; for example "-t5" means Connected | Connecting.
		/// </summary>
		[Flags]
		private enum Status
		{
			None = 0,
			Connected = 1,
			Disconnected = 2,
			Connecting = 4,
			NotConnecting = 8
		}

		#region / Identifiers

		/// <summary>
		/// A negative index gives empty and 0 gives the number of console windows with a server.
		/// Otherwise the argument becomes a Servers key; an empty or ".id" property returns the id
		/// without its marker, and any other property is evaluated as an identifier in a temporary
		/// Script bound to that server, with User set to the server's own nick entry when present.
		/// </summary>
		internal static string Scid(Script script, int line, List<string> parameters, string property)
		{
			var x = parameters[0].ToInt(-1);
			if (x < 0)
				return string.Empty;

			if (x == 0)
			{
				var count = 0;
				for (var i = 0; i < Options.Options.MainForm.Switchbar.Items.Count; ++i)
				{
					var form = WindowControl.GetFormWindow(Options.Options.MainForm.Switchbar.Items[i].Name);
					if (form == null || form.WindowType != WindowType.Console || form.Server == null)
						continue;
					count++;
				}
				return count.ToString();
			}

			parameters[0] = (!parameters[0].StartsWith("\u0001", StringComparison.Ordinal) ? "\u0001" : string.Empty) + parameters[0];
			var srv = parameters[0];
			if (ZensaLix.Options.Options.MainForm.IrcCore.Servers.ContainsKey(srv))
			{
				if (Strings.Compare(property, ".id", true) || string.IsNullOrEmpty(property))
					return srv.Replace("\u0001", string.Empty);
				var s = new Script(new CoreScript(script.FullPath))
				{
					User = ZensaLix.Options.Options.MainForm.IrcCore.Servers[srv].Users.ContainsKey(ZensaLix.Options.Options.MainForm.IrcCore.Servers[srv].Nick) ? ZensaLix.Options.Options.MainForm.IrcCore.Servers[srv].Users[ZensaLix.Options.Options.MainForm.IrcCore.Servers[srv].Nick] : null,
					Server = ZensaLix.Options.Options.MainForm.IrcCore.Servers[srv],
					Window = script.Window
				};
				// Substring(1) drops the leading dot, so ".me" is evaluated as "$me".
				var ti = MetaIdentifiers.ParseIdentifiers("$" + property.Substring(1), false);
				return MetaIdentifiers.ExecuteIdentifiers(s, line, ti);
			}
			return string.Empty;
		}

		/// <summary>
		/// Counts only console windows that have a server. Example: a switchbar with console A, a
		/// channel window and console B gives $scon(2) = B. A position past the end returns empty,
		/// and properties containing brackets are rejected with a script error.
		/// </summary>
		internal static string Scon(Script script, int line, List<string> parameters, string property)
		{
			var x = parameters[0].ToInt(-1);
			if (x < 0)
				return string.Empty;

			if (x == 0)
			{
				var count = 0;
				for (var i = 0; i < Options.Options.MainForm.Switchbar.Items.Count; ++i)
				{
					var form = WindowControl.GetFormWindow(Options.Options.MainForm.Switchbar.Items[i].Name);
					if (form == null || form.WindowType != WindowType.Console || form.Server == null)
						continue;
					count++;
				}
				return count.ToString();
			}

			var count2 = 0;
			for (var i = 0; i < Options.Options.MainForm.Switchbar.Items.Count; ++i)
			{
				var form = WindowControl.GetFormWindow(Options.Options.MainForm.Switchbar.Items[i].Name);
				if (form == null || form.WindowType != WindowType.Console || form.Server == null)
					continue;
				// The server's Name serves as its key into the Servers table below.
				var srv = form.Server.Name;
				count2++;
				if (x != count2)
					continue;
				if (string.IsNullOrEmpty(property))
					return srv.Replace("\u0001", string.Empty);
				if (property.Contains("(") || property.Contains(")"))
				{
					Scripting.ShowScriptError(script, "$scon: property cannot use brackets", line);
					return string.Empty;
				}
				var s = new Script(new CoreScript(script.FullPath))
				{
					User = ZensaLix.Options.Options.MainForm.IrcCore.Servers[srv].Users.ContainsKey(ZensaLix.Options.Options.MainForm.IrcCore.Servers[srv].Nick) ? ZensaLix.Options.Options.MainForm.IrcCore.Servers[srv].Users[ZensaLix.Options.Options.MainForm.IrcCore.Servers[srv].Nick] : null,
					Server = ZensaLix.Options.Options.MainForm.IrcCore.Servers[srv],
					Window = script.Window
				};
				var ti = MetaIdentifiers.ParseIdentifiers("$" + property.Substring(1), false);
				return MetaIdentifiers.ExecuteIdentifiers(s, line, ti);
			}
			return string.Empty;
		}

		#endregion

		#region / Commands

		/// <summary>
		/// Switches: -r puts the script back on OrgServer, -s sets silence, -a targets every server
		/// and requires a command, -tN filters by Status. An optional connection number follows,
		/// then the command. With no command the chosen server becomes the script's active server;
		/// with one, the command runs on each selected server. Only input starting with "return"
		/// passes its result back.
		/// </summary>
		internal static string Scon(string[] param, string window, Script script, int line, bool scon = false)
		{
			var scriptFile = script != null ? script.FullPath : string.Empty;
			var restore = false;
			var all = false;
			var silence = false;
			var i = 1;

			var status = Status.None;
			var originalServer = true;
			if (i < param.Length && !string.IsNullOrEmpty(param[i]) && param[i][0] == '-')
			{
				for (var j = 0; j < param[i].Length; j++)
				{
					switch (param[i][j])
					{
						case 'r':
							restore = true;
							break;
						case 's':
							silence = true;
							break;
						case 'a':
							all = true;
							originalServer = false;
							break;
						case 't':
							var k = j + 1;
							// Scans the digits after 't'; "-t3s" stops at 's' and yields 3,
							// Connected | Disconnected. The outer loop still visits those digits,
							// but no case matches them.
							for (; k < param[i].Length && char.IsDigit(param[i][k]); k++) { }
							status = (Status)param[i].Substring(j + 1, k - (j + 1)).ToInt(-1);
							break;
					}
				}
				i++;
			}
			var connectionNumber = 1;
			// Under -a no connection number is read, so a leading number stays part of the
			// command.
			if (originalServer && i < param.Length && param[i].IsNumeric())
			{
				connectionNumber = param[i].ToInt(1);
				i++;
			}

			var input = string.Join(" ", param, i, (param.Length - i));
			if (restore && script != null)
				script.Server = script.OrgServer;

			var servers = new List<Core.Server>();

			if (all)
			{
				if (string.IsNullOrEmpty(input))
				{
					Scripting.ShowScriptError(script, (scon ? "/scon" : "/scid") + ": " + Language.InsufficientParameters, line);
					return string.Empty;
				}
				foreach (var s in ZensaLix.Options.Options.MainForm.IrcCore.Servers.Values)
				{
					servers.Add(s);
				}
			}
			else
			{
				// Values below 1 are raised to 1, so "/scon 0" means the first connection.
				if (connectionNumber < 1)
					connectionNumber = 1;
				var count = 0;
				Core.Server found = null;
				if (scon)
				{
					for (var i2 = 0; i2 < Options.Options.MainForm.Switchbar.Items.Count; ++i2)
					{
						var form = WindowControl.GetFormWindow(Options.Options.MainForm.Switchbar.Items[i2].Name);
						if (form == null || form.WindowType != WindowType.Console || form.Server == null)
							continue;
						count++;
						if (connectionNumber != count)
							continue;
						found = form.Server;
						servers.Add(found);
						// With a command the server is only added to the list; the script's active
						// server changes only when no command follows.
						if (!string.IsNullOrEmpty(input)) // silently add to input to be executed
							break;
						if (script != null)
							script.Server = found;
						Scripting.ClientMessage("/scon: active connection number '" + connectionNumber + "'", window, false, !silence);
						break;
					}
				}
				else
				{
					var srv = "\u0001" + connectionNumber;
					if (ZensaLix.Options.Options.MainForm.IrcCore.Servers.ContainsKey(srv))
					{
						found = ZensaLix.Options.Options.MainForm.IrcCore.Servers[srv];
						servers.Add(found);
						if (string.IsNullOrEmpty(input))
						{
							if (script != null)
								script.Server = found;
							Scripting.ClientMessage("/scid: active connection id '" + connectionNumber + "'", window, false, !silence);
						}
					}
				}
				// A missing connection is not an error when -r was given, as restoring alone is a
				// valid use.
				if (found == null && !restore)
				{
					Scripting.ShowScriptError(script, (scon ? "/scon" : "/scid") + ": no such connection " + (scon ? "number" : "id") + " '" + connectionNumber + "'", line);
					return string.Empty;
				}
			}

			var data = string.Empty;
			if (!string.IsNullOrEmpty(input))
			{
				foreach (var s in servers)
				{
					// No filter passes every server; otherwise a server passes when it meets any
					// set bit, e.g. -t9 (Connected | NotConnecting) passes connected servers and
					// idle disconnected ones.
					var matched = status == Status.None;
					if (!matched)
					{
						if (s.IsConnected && (status & Status.Connected) == Status.Connected)
							matched = true;
						if (s.IsConnecting && (status & Status.Connecting) == Status.Connecting)
							matched = true;
						if (!s.IsConnected && (status & Status.Disconnected) == Status.Disconnected)
							matched = true;
						if (!s.IsConnecting && (status & Status.NotConnecting) == Status.NotConnecting)
							matched = true;
					}
					if (matched)
					{
						var c = new CoreScript(scriptFile);
						// everything now gets parsed immediately and as a new CoreScript
						Parser.Parse(c, input, line);
						// data is overwritten on each pass, so under -a only the last matched
						// server's result survives.
						data = OnEvent(s, script, c, s.Name, (scon ? "/scon" : "/scid"));
						if (script != null)
						{
							// The first error stops the remaining servers from running.
							if (script.Error)
								return string.Empty;
						}
					}
				}
			}
			if (input.StartsWith("return", StringComparison.OrdinalIgnoreCase))
			{
				if (script != null)
					script.Exit = true;
				return data;
			}
			return string.Empty;
		}
		#endregion
		
		/// <summary>
		/// Runs the parsed code in a new Script. Without a caller it uses empty arrays, new
		/// case-insensitive variable tables, the command name as alias and the server name as
		/// window. Afterwards the caller receives the variables, RunAfter list, halt flags, error
		/// and label positions the code left behind.
		/// </summary>
		private static string OnEvent(Core.Server server, Script script, CoreScript coreScript, string window, string command)
		{
			var s = new Script(coreScript);

			var ret = Scripting.OnEvent(
				s,
				script != null ? script.EventCode : string.Empty,
				script != null ? script.EventId : 0,
				script != null ? script.Alias : command,
				script != null ? script.User : null,
				script != null ? script.Channel : null,
				server,
				script != null ? script.Window : window,
				script != null ? script.Message : new string[] { },
				script != null ? script.RawMessage : new string[] { },
				script != null ? script.Messagex : new string[] { },
				script != null ? script.RawMessagex : new string[] { },
				script != null ? script.RawBytes : new string[] { },
				script != null ? script.ParmMessagex : new string[] { },
				script != null ? script.Variables : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
				script != null ? script.UserVariables : new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
				script != null ? script.BinaryVariables : new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
				script != null ? script.RunAfter : new List<string>(),
				script != null ? script.Calias : new List<Scripting.Calias>(),
				script != null ? script.ModeStructs : new List<ModeParser.ModesStruct>(),
				script != null ? script.Socket : null,
				script != null ? script.Dns : null,
				script != null && script.BlockDebug,
				script == null,
				script != null ? script.ErrorMsg : string.Empty,
				script != null && script.Isid,
				script != null ? script.Prop : string.Empty
			);

			if (script != null)
			{
				script.UserVariables = s.UserVariables;
				script.Variables = s.Variables;
				script.BinaryVariables = s.BinaryVariables;
				script.RunAfter = s.RunAfter;
				script.Halt = s.Halt;
				script.FakeHalt = s.FakeHalt;
				script.Error = s.Error;
				script.ErrorMsg = s.ErrorMsg;
				script.LastLabelIndex = s.LastLabelIndex;
				script.LastLabelSubIndex = s.LastLabelSubIndex;
			}
			return ret;
		}
	}
}
