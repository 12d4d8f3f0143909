using System;
using System.IO;
using System.Windows.Forms;

using ZensaLix.IRC.Scripting;
using ZensaLix.Utils;

namespace ZensaLix.EventHandlers
{
	/// <summary>
	/// The open and save file dialogs. The filter is a code ("0" all files, "3" programs, "4" text
	/// and log files, "5" pictures, "7" sounds) or a dialog filter string such as
	/// "Theme files (*.ini)|*.ini".
	/// </summary>
	internal static class Choose
	{
		/// <summary>
		/// Asks for one file; empty when cancelled.
		/// </summary>
		internal static string SelectFile(Form owner, string path, string filter)
		{
			return SelectFile(owner, path, string.Empty, filter, null);
		}

		/// <summary>
		/// Asks for one file with a dialog title; a script gets $sfstate set to "ok", "cancel" or
		/// "error".
		/// </summary>
		internal static string SelectFile(Form owner, string path, string title, string filter, Script script)
		{
			var files = Open(owner, path, title, filter, false, script);
			return files.Length > 0 ? files[0] : string.Empty;
		}

		/// <summary>
		/// Asks for any number of files; an empty array when cancelled.
		/// </summary>
		internal static string[] SelectMultiFile(Form owner, string path, string filter)
		{
			return SelectMultiFile(owner, path, string.Empty, filter, null);
		}

		internal static string[] SelectMultiFile(Form owner, string path, string title, string filter, Script script)
		{
			return Open(owner, path, title, filter, true, script);
		}

		/// <summary>
		/// Asks where to save; path gives the folder and suggested name. Empty when cancelled.
		/// </summary>
		internal static string SaveFile(Form owner, string path, string filter, bool overwritePrompt = true)
		{
			try
			{
				using (var dialog = new SaveFileDialog())
				{
					dialog.Filter = GetFilter(filter);
					dialog.OverwritePrompt = overwritePrompt;
					SetPath(dialog, path);
					return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileName : string.Empty;
				}
			}
			catch (Exception e)
			{
				Tools.SDebug("SaveFile: " + e.Message);
				return string.Empty;
			}
		}

		/// <summary>
		/// Click handler of a Browse button: the button's Tag is the box that takes the chosen
		/// file, the box's Tag its filter, and the dialog opens at the file the box names.
		/// </summary>
		internal static void File(object sender, EventArgs e)
		{
			var box = (sender as Control)?.Tag as Control;
			if (box == null) return;
			var file = SelectFile((sender as Control).FindForm(), box.Text, box.Tag?.ToString() ?? "0");
			if (!string.IsNullOrEmpty(file)) box.Text = file;
		}

		private static string[] Open(Form owner, string path, string title, string filter, bool multi, Script script)
		{
			try
			{
				using (var dialog = new OpenFileDialog())
				{
					dialog.Filter = GetFilter(filter);
					dialog.Multiselect = multi;
					if (!string.IsNullOrEmpty(title)) dialog.Title = title.NoQt();
					SetPath(dialog, path);
					var ok = dialog.ShowDialog(owner) == DialogResult.OK;
					SetState(script, ok ? "ok" : "cancel");
					return ok ? dialog.FileNames : new string[0];
				}
			}
			catch (Exception e)
			{
				Tools.SDebug("SelectFile: " + e.Message);
				SetState(script, "error");
				return new string[0];
			}
		}

		private static void SetState(Script script, string state)
		{
			if (script == null) return;
			script.Variables["$sfstate"] = state;
		}

		/// <summary>
		/// A folder opens in itself; a file path opens in its folder with the file suggested.
		/// </summary>
		private static void SetPath(FileDialog dialog, string path)
		{
			if (string.IsNullOrEmpty(path)) return;
			path = Files.FindPath(path.NoQt());
			if (string.IsNullOrEmpty(path)) return;
			if (Directory.Exists(path))
			{
				dialog.InitialDirectory = path;
				return;
			}
			var folder = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) dialog.InitialDirectory = folder;
			dialog.FileName = Path.GetFileName(path);
		}

		private static string GetFilter(string filter)
		{
			var all = Language.AllFiles + " (*.*)|*.*";
			switch (filter)
			{
				case "3":
					return Language.ExecutableFiles + " (*.exe)|*.exe|" + all;
				case "4":
					return Language.TextFiles + " (*.txt;*.log)|*.txt;*.log|" + all;
				case "5":
					return Language.PictureFiles + " (*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.ico)|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.ico|" + all;
				case "7":
					return Language.SoundFiles + " (*.wav;*.mp3;*.mid;*.wma;*.ogg)|*.wav;*.mp3;*.mid;*.midi;*.wma;*.ogg|" + all;
				case null:
				case "":
				case "0":
					return all;
				default:
					return filter.IsIntNumeric() ? all : filter;
			}
		}
	}
}
