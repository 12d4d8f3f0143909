using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ZensaLix.GUI;
using ZensaLix.IRC;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Core.Channel;
using static ZensaLix.IRC.Core.ModeParser;
using ZensaLix.IRC.Scripting;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils; using static ZensaLix.Utils.Enums;

namespace ZensaLix.EventHandlers
{
	/// <summary>
	/// Runs the text typed into the edit box: INPUT script events first, then commands, evaluation
	/// or plain output.
	/// </summary>
	internal static class InputEnter
	{
		/// <summary>
		/// Last text given to Enter, other than "/!" itself; "/!" puts it back into the edit box.
		/// </summary>
		internal static string LastInput = string.Empty;

		/// <summary>
		/// handle events if present then tokenize the string output to where it goes
		/// from the user onto the form or server
		/// </summary>
		/// <param name="formWindow">Active form/window</param>
		/// <param name="text">full textbox line</param>
		/// <param name="param">array of separate lines from the textbox to output</param>
		/// <param name="ctrlenter">if ctrl held down on return</param>
		/// <param name="inpaste">set to true if in paste mode</param>
		internal static bool Enter(FormWindow formWindow, string text, string[] param, bool ctrlenter, bool inpaste)
		{
			// handle null references first
			if (formWindow == null || string.IsNullOrEmpty(text)) return false;

			// Process the magic /! internal cmd
			if (Strings.Compare(text, "/!", false))
			{
				if (formWindow.Editbox != null)
				{
					// Caret goes after the recalled text. "/!" returns before idle time, auto-back
					// and events, so it sends nothing.
					formWindow.Editbox.Text = LastInput;
					formWindow.Editbox.Select(formWindow.Editbox.Text.Length, 0);
				}
				return false;
			}

			// Set only after the "/!" check, so repeating "/!" keeps recalling the same line.
			LastInput = text;

			// Auto-back fires for plain text, /me, /msg and /say. It also fires for any Ctrl+Enter
			// line while the server is marked away.
			if (IRC.Away.Away.UseAway && IRC.Away.Away.UseAutoBack && formWindow.Server != null &&
				((!text.StartsWith("/", StringComparison.Ordinal) || // anything that doesn't start with a / or /me or /msg
				 text.StartsWith("/me", StringComparison.Ordinal) ||
				 text.StartsWith("/msg", StringComparison.Ordinal) ||
				 text.StartsWith("/say", StringComparison.Ordinal)) ||
				 ctrlenter && formWindow.Server.Away))
			{
				IRC.Away.Away.ToggleAway(formWindow.Server, false, string.Empty);
			}

			// update last input whether we displayed the input or not
			IRC.Away.Away.GlobalIdleTime = DateTime.UtcNow;
			// Idle time is reset on every input, whether or not away was toggled.
			if (formWindow.Server != null)
				formWindow.Server.IdleTime = DateTime.UtcNow;

			// find a channel from the window we are in
			Channel ourChannel = Scripting.FindChannel(formWindow);
			// build our full userhost
			string ourSelfUserhost = (formWindow.Server != null ? formWindow.Server.Nick : QuickConnect.Nick) + "!*@*";

			// Each pasted or multi-line entry is handled separately. Empty lines are skipped, and
			// halt starts false for every line.
			for (int i = 0; i < param.Length; i++)
			{
				bool halt = false;
				string mline = param[i];
				if (string.IsNullOrEmpty(mline)) continue;

				// handle events if any
				if (Scripting.Events)
				{
					// Once an event from a script fires, later events from that same script path
					// are skipped for this line until an event from another script fires.
					string thisNewScript = string.Empty;
					for (int j = 0; j < Scripting.OnEvents.Count; j++)
					{
						CoreScript ev = Scripting.OnEvents[j];
						// TriggerParams: [0] access level, [1] event name, [2] match text.
						if (Strings.Compare(thisNewScript, ev.FullPath, true) || ev.TriggerParams == null ||
							!Strings.Compare(ev.TriggerParams[1], "INPUT", true) ||
							!Grouping.CheckGroup(ev)) continue;

						// get the user's access level and compare - including +k etc...
						string passedUserLevel;
						if (!UserAccessLevels.CheckAccessLevel(ev.TriggerParams[0], ourSelfUserhost, out passedUserLevel)) continue;
						// break out if we are halting and not allowed an event during a halt
						if (ev.NotHalted && halt) continue;

						// evaluate the trigger
						string triggerWord = Scripting.EvalParameter(ev.TriggerParams[2], ev.FullPath, ourChannel, null, formWindow.Server, formWindow.Name, mline, mline, mline);
						string matchkey;
						if (!Tokens.IsWindowTok(formWindow.WindowType, formWindow.WindowName, triggerWord, out matchkey)) continue;
						if (Strings.Compare(ev.TriggerParams[0], "*", false))
							UserAccessLevels.CheckAccessLevel(ev.TriggerParams[0], ourSelfUserhost, out passedUserLevel);

						Dictionary<string, string> localVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
							{ "$ctrlenter", ctrlenter ? "$true" : "$false" },
							{ "$inpaste", inpaste ? "$true" : "$false" },
							{ "$halted", halt ? "$true" : "$false" },
							{ "$nick", formWindow.Server != null ? formWindow.Server.Nick : string.Empty },
							{ "$ulevel", passedUserLevel }, { "$clevel", ev.TriggerParams[0].TrimStart('+') },
							{ "$matchkey", matchkey }
						};

						thisNewScript = ev.FullPath;
						// A true result halts the line. Halt is only ever set, never cleared, so
						// one halting event stops Execute and blocks later NotHalted events.
						bool eventHalted = Scripting.OnBeforeEvent(new Script(ev), "INPUT",
							(formWindow.Server != null && formWindow.Server.Users.ContainsKey(formWindow.WindowName)) ? formWindow.Server.Users[formWindow.WindowName] : null,
							ourChannel, formWindow.Server, formWindow.Name, mline.Split(new[] {" "}, StringSplitOptions.RemoveEmptyEntries),
							new string[0], mline.Split(' '), new string[0], new string[0], mline.Split(' '), localVariables, new List<ModesStruct>(), halt);
						if (!halt && eventHalted) halt = true;
					}
				}

				if (!halt) Execute(ctrlenter, mline, formWindow, ourChannel, false);
			}

			// Done after all lines, so the next Tab starts a new completion.
			TabComplete.ResetTab();
			return true;
		}

		/// <summary>
		/// Ctrl+Enter skips every slash rule below and sends the line as text.
		/// </summary>
		internal static void Execute(bool ctrlenter, string line, FormWindow formWindow, Channel channel, bool binvars)
		{
			// check the line to see if we are only using /s to output text
			if (!ctrlenter && line.TrimStart(' ').StartsWith("/", StringComparison.Ordinal))
			{
				// The trimmed line is kept for the checks below. Lines of 1 to 4 slashes, alone or
				// followed by space, '$' or '%', are dropped. For example, "//", "// hi" and "/$x"
				// output nothing, while "/////" goes on.
				line = line.TrimStart(' ');
				int cntstart = 0;
				for (; cntstart < line.Length; cntstart++)
					if (line[cntstart] != '/') break;
				if (cntstart < 5 && (cntstart >= line.Length || line[cntstart] == ' ' || line[cntstart] == '$' || line[cntstart] == '%')) return;
			}
			// "//" followed by a command goes through the parser instead of straight to an alias,
			// unless DisableEval is set.
			if (!ctrlenter && line.StartsWith("//", StringComparison.Ordinal) && !Messages.DisableEval)
			{
				// this is a pretty cool function - instead of having to type in /$eval($fname(text)) 
				// you can make it so that only one / signifies it must pass through the parser
				CoreScript script = new CoreScript(string.Empty);
				Parser.Parse(script, line, 0, true);

				Dictionary<string, string> localVariables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				// In a Chat window, $nick is the other party's window name.
				if (formWindow.WindowType == WindowType.Chat)
					localVariables.Add("$nick", formWindow.WindowName);

				List<Scripting.Calias> callstack = new List<Scripting.Calias>();
				Scripting.OnEvent(new Script(script) { FromEditbox = true, CmdBox = false }, string.Empty, 0L, string.Empty,
					(formWindow.Server != null && formWindow.Server.Users.ContainsKey(formWindow.WindowName)) ? formWindow.Server.Users[formWindow.WindowName] : null, channel, formWindow.Server, formWindow.Name,
					new string[0], new string[0], new string[0], new string[0], new string[0], new string[0], localVariables,
					new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), binvars ? Dlls.BinVars : new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(), callstack,
					new List<ModesStruct>(), null, null, false, true, string.Empty, false, string.Empty);
				return;
			}

			// A single leading slash runs an alias or command; anything else is output to the
			// window's target.
			if (line.StartsWith("/", StringComparison.Ordinal) && !ctrlenter)
				Scripting.ExecuteAlias(line, formWindow.Name, null, 0, true, false, false);
			else IRC.Commands.OutputControl.ParseOutput(line, formWindow);
		}
	}
}
