/*
 * Saves and restores edit-box input history under Cache/History in the configuration directory.
 * History is kept either per window, in a folder per network with a file named after the window,
 * or in a single global.log, as chosen by UseGlobalHistory. The save methods do nothing unless
 * SaveRestoreHistory is set, and each writes only in its own mode. Restoring reads at most
 * MaxHistory lines through Logging.ReadLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZensaLix.GUI;

namespace ZensaLix.Utils
{
	internal static class History {
		#region "Fields"
		internal static bool UseGlobalHistory = false;
		internal static int MaxHistory = 100;
		internal static bool SaveRestoreHistory = false;
		internal static readonly List<string> GlobalHistory = new List<string>();
		internal static bool CycleHistory = false;
		#endregion

		#region "Methods"
		/// <summary>
		/// Runs only in per-window mode, and needs a server and edit box; debug windows are
		/// skipped.
		/// </summary>
		internal static void Save(FormWindow formWindow) {
			if (!SaveRestoreHistory || UseGlobalHistory) {
				return;
			}
			if (formWindow.Server == null || formWindow.Editbox == null || formWindow.WindowType == Enums.WindowType.Debug) {
				return;
			}

			bool good = true;
			string cacheDir = Files.Combine(Program.ConfDir, "Cache");
			// A directory that cannot be created sets good to false so nothing is written, though
			// deeper directories are still attempted.
			if (!Directory.Exists(cacheDir)) {
				try {
					Directory.CreateDirectory(cacheDir);
				} catch {
					good = false;
				}
			}
			cacheDir = Files.Combine(cacheDir, "History");
			if (!Directory.Exists(cacheDir)) {
				try {
					Directory.CreateDirectory(cacheDir);
				} catch {
					good = false;
				}
			}
			cacheDir = Files.Combine(cacheDir, Logging.FixLogChars(formWindow.Server.Network));
			if (!Directory.Exists(cacheDir)) {
				try {
					Directory.CreateDirectory(cacheDir);
				} catch {
					good = false;
				}
			}
			if (good) {
				cacheDir = Files.Combine(cacheDir, Logging.FixLogChars(formWindow.WindowType == Enums.WindowType.Debug ? formWindow.Server.Network : formWindow.WindowName) + ".log");
				// Empty history deletes the existing file so old lines are not restored later.
				// Deletion errors are ignored.
				if (formWindow.Editbox.History.Count == 0) {
					if (File.Exists(cacheDir)) {
						try {
							File.Delete(cacheDir);
						} catch {
						}
					}
				} else {
					Files.WriteFileNoBom(cacheDir, String.Join(Environment.NewLine, formWindow.Editbox.History.ToArray()), true);
				}
			}
		}

		internal static void Save() {
			if (!SaveRestoreHistory || !UseGlobalHistory) {
				return;
			}

			bool good = true;
			string cacheDir = Files.Combine(Program.ConfDir, "Cache");
			if (!Directory.Exists(cacheDir)) {
				try {
					Directory.CreateDirectory(cacheDir);
				} catch {
					good = false;
				}
			}
			cacheDir = Files.Combine(cacheDir, "History");
			if (!Directory.Exists(cacheDir)) {
				try {
					Directory.CreateDirectory(cacheDir);
				} catch {
					good = false;
				}
			}
			if (good) {
				cacheDir = Files.Combine(cacheDir, "global.log");
				Files.WriteFileNoBom(cacheDir, String.Join(Environment.NewLine, GlobalHistory.ToArray()), true);
			}
		}

		/// <summary>
		/// Builds the same path as the per-window Save so both use one file. formWindow must have a
		/// Server. Returns an empty list when the file is absent.
		/// </summary>
		internal static List<string> Restore(string network, FormWindow formWindow) {
			List<string> result = new List<string>(); 
			if(formWindow == null || formWindow.WindowType == Enums.WindowType.Debug)
				return result;
			string cacheDir = Files.Combine(Program.ConfDir, "Cache");
			cacheDir = Files.Combine(cacheDir, "History");
			cacheDir = Files.Combine(cacheDir, Logging.FixLogChars(formWindow.Server.Network));
            cacheDir = Files.Combine(cacheDir, Logging.FixLogChars(formWindow.WindowType == Enums.WindowType.Debug ? formWindow.Server.Network : formWindow.WindowName) + ".log");
            if (File.Exists(cacheDir)) {
				Logging.ReadLog(cacheDir, MaxHistory, result);
			}
			return result;
		}

		/// <summary>
		/// Appends non-empty lines to GlobalHistory without clearing it first, so a second call
		/// adds the lines again.
		/// </summary>
		internal static void Restore() {
			List<string> history = new List<string>();
			string cacheDir = Files.Combine(Program.ConfDir, "Cache");
			cacheDir = Files.Combine(cacheDir, "History");
			cacheDir = Files.Combine(cacheDir, "global.log");
			if (File.Exists(cacheDir)) {
				Logging.ReadLog(cacheDir, MaxHistory, history);
			}
			for (int i = 0; i < history.Count; i++) {
				if (!string.IsNullOrEmpty(history[i])) {
					GlobalHistory.Add(history[i]);
				}
			}
		}
		#endregion
	}
}
