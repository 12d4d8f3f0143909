/*
 * Keeps a case-insensitive table of script groups, each with an on/off status, the script file
 * that declared it and the line it sits on, and answers script identifiers and commands about
 * them. CheckGroup decides whether a script may run given its group's status. EnableDisable
 * changes Status in memory and queues the changed groups in ScheduledWrites. RunScheduledWrites
 * later rewrites each queued group's line as "name on" or "name off" in its file, then empties the
 * queue, so the change persists across reloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZensaLix.IRC.Core;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes
{
	internal static class Grouping
	{
		/// <summary>
		/// Keys compare ignoring case, so "Away" and "away" are the same group.
		/// </summary>
		internal static readonly Dictionary<string, Group> Groups = new Dictionary<string, Group>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Groups whose Status changed but is not yet on disk; EnableDisable checks Contains first,
		/// so each group is queued at most once.
		/// </summary>
		private static readonly List<Group> ScheduledWrites = new List<Group>();

		#region / Sub Methods

		/// <summary>
		/// Line is 1-based, since RunScheduledWrites subtracts 1 before indexing the file's lines.
		/// </summary>
		internal sealed class Group
		{
			internal string Name;
			internal string File;
			internal bool Status;
			internal int Line;
		}

		/// <summary>
		/// True when the script has no group, names a group not in the table, or its group is on;
		/// false for a null script or a known group that is off.
		/// </summary>
		internal static bool CheckGroup(this CoreScript coreScript)
		{
			return coreScript != null && (string.IsNullOrEmpty(coreScript.Group) || !Groups.ContainsKey(coreScript.Group) || Groups[coreScript.Group].Status);
		}

		#endregion

		#region / Commands

		/// <summary>
		/// A numeric first argument selects by position in the dictionary's key enumeration (0
		/// returns the count, a position past the end returns empty); anything else is looked up as
		/// a name. With no recognised property, a position lookup defaults to the name and a name
		/// lookup defaults to "on"/"off".
		/// </summary>
		internal static string FindGroup(List<string> parameters, string property)
		{
			if (parameters[0].IsNumeric())
			{
				var n = parameters[0].ToInt(0);
				if (n == 0)
					return Groups.Count.ToString();
				var c = 0;
				foreach (var fg in Groups.Keys)
				{
					c++;
					if (c != n)
						continue;
					switch (property)
					{
						case ".status":
							return Groups[fg].Status ? "on" : "off";
						case ".fname":
							return Groups[fg].File;
						case ".name":
							return Groups[fg].Name;
						case ".line":
							return Groups[fg].Line.ToString();
						default:
							return Groups[fg].Name;
					}
				}
				return string.Empty;
			}
			if (Groups.ContainsKey(parameters[0]))
				switch (property)
				{
					case ".status":
						return Groups[parameters[0]].Status ? "on" : "off";
					case ".fname":
						return Groups[parameters[0]].File;
					case ".name":
						return Groups[parameters[0]].Name;
					case ".line":
						return Groups[parameters[0]].Line.ToString();
					default:
						return Groups[parameters[0]].Status ? "on" : "off";
				}
			return string.Empty;
		}

		/// <summary>
		/// With "-e" only enabled groups are listed, with "-d" only disabled ones; with neither or
		/// both, every group is listed under the loaded script whose path matches its File.
		/// </summary>
		internal static void GroupsCmd(string[] param, string window, bool flag)
		{
			var d = 1;
			var disabled = false;
			var enabled = false;
			// The switch must be param[1] and start with '-'; letters other than 'e' and 'd' are
			// ignored.
			if (d < param.Length && !string.IsNullOrEmpty(param[d]) && param[d][0] == '-')
			{
				for (var i = 0; i < param[d].Length; i++)
				{
					switch (param[d][i])
					{
						case 'e':
							enabled = true;
							continue;
						case 'd':
							disabled = true;
							continue;

					}
				}
				d++;
			}
			if (!enabled && !disabled)
			{
				enabled = true;
				disabled = true;
			}
			for (var i = 0; i < Scripting.LoadedScripts.Count; i++)
			{
				Scripting.ClientMessage(Path.GetFileName(Scripting.LoadedScripts[i]) + " groups:", window, false);
				var count = 0;
				foreach (var g in Groups.Values)
				{
					if (!Strings.Compare(g.File, Scripting.LoadedScripts[i], true))
						continue;
					// A group is either on or off, so at most one of the two branches prints it;
					// count tracks printed lines so "[none]" appears when the filter leaves
					// nothing.
					if (enabled && g.Status)
					{
						count++;
						Scripting.ClientMessage(g.Name + " on (line " + g.Line + ")", window, false);
					}
					if (!disabled || g.Status) continue;
					count++;
					Scripting.ClientMessage(g.Name + " off (line " + g.Line + ")", window, false);
				}
				if (count == 0)
					Scripting.ClientMessage("[none]", window, false);
			}
		}

		/// <summary>
		/// Every argument after the first is a wildcard pattern; each group whose name matches any
		/// pattern gets Status = flag and is queued for writing. matches only decides between the
		/// "no such groups" and the success message.
		/// </summary>
		internal static void EnableDisable(string[] param, string window, bool flag, bool quiet)
		{
			var matches = 0;
			for (var i = 1; i < param.Length; i++)
			{
				var reg = param[i].WildCard(true);
				foreach (var key in Groups.Keys)
				{
					if (!reg.IsMatch(key))
						continue;
					matches++;
					var group = Groups[key];
					group.Status = flag;
					if (!ScheduledWrites.Contains(group))
						ScheduledWrites.Add(group);
				}
			}
			if (matches == 0)
			{
				Scripting.ClientMessage((flag ? "/enable: " : "/disable: ") + Language.NoSuchGroups, window, false, quiet);
			}
			else
			{
				Scripting.ClientMessage(Language.Group_s + (flag ? Language.Enabled.ToLower() : Language.Disabled.ToLower()), window, false, quiet);
			}
		}

		internal static void RunScheduledWrites()
		{
			if (ScheduledWrites.Count == 0)
				return;
			// prevent MonitorScripts from re-loading when we write to file.
			Utils.MonitorScripts.Pause();
			for (var i = 0; i < ScheduledWrites.Count; i++)
			{
				var group = ScheduledWrites[i];
				if (!File.Exists(group.File))
					continue;
				var line = group.Line - 1;
				bool error;
				var lines = Files.ReadFileInternal(group.File, out error);
				if (error || line <= -1 || lines.Count <= 0 || line >= lines.Count || !lines[line].StartsWith(group.Name, StringComparison.OrdinalIgnoreCase))
					continue;
				lines[line] = group.Name + " " + (group.Status ? "on" : "off");
				try
				{
					// The previous contents are copied to a ".bak" of the same base name in the
					// same directory, replacing any older backup.
					if (Options.Options.BackupScriptsOnSave)
					{
						var directoryName = Path.GetDirectoryName(group.File);
						if (directoryName != null)
						{
							var backUpFile = Files.Combine(directoryName, Path.GetFileNameWithoutExtension(group.File) + ".bak");
							if (File.Exists(backUpFile))
								Files.DeleteFile(backUpFile);
							File.Copy(group.File, backUpFile);
						}
					}
					// Lines are rejoined with Environment.NewLine; any exception here skips this
					// group and the loop continues.
					Files.WriteFileNoBom(group.File, string.Join(Environment.NewLine, lines.ToArray()), false);
				}
				catch { /* ignored */ }
			}
			// The queue is cleared even for groups that were skipped, so their status then exists
			// only in memory.
			ScheduledWrites.Clear();
			Utils.MonitorScripts.Resume();
		}
		#endregion
	}
}
