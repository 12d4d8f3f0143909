/*
 * Writes the text of chat windows to log files and reads recent lines back when a window reopens.
 * Logline only queues lines per window in BufferedLog. WriteBuffer later hands each queue to
 * RealLogline, which picks a target file, rotates or trims it, and appends. The target is either
 * an explicit mapping in LogFiles or a path built from LogFolder and the LogFileName template.
 * When LockFiles is on, appends go through streams held open in LockedFiles, and those streams
 * stay open until the window or file is unlocked. IsLogging and the include/exclude lists decide
 * which windows are written, LogLine and ShowEvent decide which events are, and RestoreLog reads
 * matching files backwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ZensaLix.Options;
using System.Text.RegularExpressions;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Properties;

namespace ZensaLix.Utils
{
    /// <summary>
    /// One log file kept open for appending while LockFiles is on, plus the windows that have
    /// written to it; UnlockFile(FormWindow) closes it once no window remains in formWindows.
    /// </summary>
    internal class LockedLogFile
    {
        /// <summary>
        /// Opened in Append mode with FileShare.Read, so other programs can read the file but
        /// cannot write to it while it is held.
        /// </summary>
        internal FileStream FileStream;
        internal string Filename = "";
        /// <summary>
        /// Acts as a reference list: a window is added on its first write and removed by
        /// UnlockFile(FormWindow).
        /// </summary>
        internal List<FormWindow> formWindows = new List<FormWindow>();
        internal StreamWriter StreamWriter;
    }

    internal static class Logging
    {
        /// <summary>
        /// Entries are matched against a window name, a "network:window" pair or, for status
        /// windows, a network name; Ignore keeps a nick in at most one of the two lists.
        /// </summary>
        internal static readonly CsList LoggingExcludeList = new CsList();
        internal static readonly CsList LoggingIncludeList = new CsList();
        /// <summary>
        /// Window name to full path, compared case-insensitively; a window listed here is always
        /// logged to that path and skips the folder, template, split and trim logic.
        /// </summary>
        internal static Dictionary<string, string> LogFiles = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Per-event override read by ShowEvent: 1 forces logging, 2 suppresses it, and any other
        /// value or a missing key falls back to the line's visibility.
        /// </summary>
        internal static readonly Dictionary<Enums.EventName, int> Events = new Dictionary<Enums.EventName, int>();
        //DEFAULTS
        internal static readonly Dictionary<string, LockedLogFile> LockedFiles =
            new Dictionary<string, LockedLogFile>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Initialised through the backing field, so the LogFolder setter and its directory
        /// creation do not run when the type loads.
        /// </summary>
        internal static string logFolder = Files.FindPath(Resources.DefaultLogFolder);
        // END OF DEFAULTS
        internal static int UseCustomLogEditor = 0;
        internal static string CustomLogEditor = "";
        internal static int RestoreChanLogNum = 10;
        /// <summary>
        /// Size limit in kilobytes; when a file reaches it, RealLogline trims it to half its byte
        /// length.
        /// </summary>
        internal static int TrimLogFIlesNum = 100;
        /// <summary>
        /// Age limit in days, compared against each .log file's last write time by ClearOldFiles.
        /// </summary>
        internal static int RemoveOldFilesNum = 31;
        internal static int RestoreLogNum = 10;
        internal static bool LogUseLineColors = true;
        /// <summary>
        /// Size limit in kilobytes at which the current file is renamed to a rotated name, so the
        /// next write starts a new file.
        /// </summary>
        internal static int SplitLogfilesAt = 100;
        /// <summary>
        /// Template with $network, $channel, $count, $date and $mdate placeholders; ".log" is
        /// appended after substitution.
        /// </summary>
        internal static string LogFileName = Resources.DefaultFileName;
        /// <summary>
        /// Template for renamed files; RealLogline appends " $count" when it has no $count, so
        /// every rotated name can be made unique.
        /// </summary>
        internal static string LogFileNameRotated = Resources.DefaultFileNameRotated;
        internal static bool LogStripMirc = false;
        internal static string LogTimeFormat = Resources.DefaultTimeStamp;
        internal static bool LogUseTimestamp = true;
        internal static bool LogLinkCharacter = true;
        /// <summary>
        /// 0 = Auto, 1 = Always, 2 = Never
        /// </summary>
        internal static int LogMessages;

        internal static bool LogChannels;
        internal static bool RestoreChanLog;
        internal static bool TrimLogFiles;
        internal static bool RemoveOldFiles;
        /// <summary>
        /// 0 = Day, 1 = Week, 2 = Month, 3 = Year
        /// </summary>
        internal static int SortLogFoldersBy;

        internal static bool RestoreLogPriv;
        internal static bool SortLogFoldersByDate;
        internal static bool SplitLogfiles;
        internal static bool UseSessions;
        internal static bool LogMakeFolder;
        internal static bool LogPrivate;
        internal static bool LogServers;
        internal static bool LogHiddenEvents;
        internal static bool LogServerTime;
        internal static bool LogNickcolumn;
        /// <summary>
        /// Lines queued by Logline, keyed by window, until WriteBuffer writes and clears them.
        /// </summary>
        private static readonly Dictionary<FormWindow,List<String>> BufferedLog = new Dictionary<FormWindow,List<string>>();

        private static bool lockFiles;
        /// <summary>
        /// Turning locking off closes every held stream at once; turning it on opens nothing until
        /// the next write.
        /// </summary>
        internal static bool LockFiles
        {
            get
            {
                return lockFiles;
            }
            set
            {
                if (value != lockFiles)
                {
                    lockFiles = value;
                    if (!lockFiles)
                    {
                        UnlockAllFiles();
                    }
                }
            }
        }

        internal static string LogFolder
        {
            get
            {
                return logFolder;
            }
            // Setting the folder tries to create it; if creation throws, the error is logged and
            // the second existence check is skipped.
            set
            {
                logFolder = value;
                try
                {
                    if (!Directory.Exists(LogFolder))
                    {
                        Directory.CreateDirectory(LogFolder);
                    }
                }
                catch
                {
                    Tools.SDebug("Unable to create log folder: " + logFolder);
                    return;
                }
                try
                {
                    if (!Directory.Exists(LogFolder))
                    {
                        Tools.SDebug("Log folder doesn't exist: " + logFolder);
                    }
                }
                catch (Exception)
                {
                    Tools.SDebug("Log folder doesn't exist: " + logFolder);
                }
            }
        }

        /// <summary>
        /// Normal messages follow LogMessages: for example, with 0 a hidden line returns false and
        /// a visible one true, with 1 every line returns true, and 2 or any other value returns
        /// false. Other events are always logged when hidden and LogHiddenEvents is on, and
        /// otherwise go to ShowEvent.
        /// </summary>
        internal static bool LogLine(Enums.EventName eventName, bool hide)
        {
            if (eventName == Enums.EventName.Normal)
            {
                if (LogMessages == 0)
                {
                    return !hide;
                }
                return (LogMessages == 1);
            }

            // Logging of hidden events is enabled
            if (hide)
            {
                if (LogHiddenEvents)
                {
                    return true;
                }
            }

            return ShowEvent(eventName, hide);
        }

        /// <summary>
        /// Queues two marker lines only when sessions are enabled; ReadLog skips lines starting
        /// with "Session ", so these markers never come back in restored history.
        /// </summary>
        internal static void SessionStart(FormWindow formWindow)
        {
            if ((formWindow == null) || !UseSessions)
            {
                return;
            }
            // Status windows are identified by a fixed label instead of their window name.
            string wName = (formWindow.WindowType == Enums.WindowType.Status ? "Status Window" : formWindow.WindowName);
            Logline("Session Start: " + Utils.Date.FixTime("%ddd %mmm %dd %HH:%ii:%ss %yyyy", DateTime.Now), formWindow);            Logline("Session Ident: " + wName, formWindow);
        }

        /// <summary>
        /// Queues the closing marker; like SessionStart, it writes nothing to disk until
        /// WriteBuffer runs.
        /// </summary>
        internal static void SessionClose(FormWindow formWindow)
        {
            if ((formWindow == null) || !UseSessions)
            {
                return;
            }
            Logline("Session Close: " + Utils.Date.FixTime("%ddd %mmm %dd %HH:%ii:%ss %yyyy", DateTime.Now), formWindow);
        }

        /// <summary>
        /// Searches every .log file under LogFolder, including subfolders, and moves those older
        /// than RemoveOldFilesNum days to the recycle bin. For example, with 31 days, a file last
        /// written 40 days ago is moved and one written 10 days ago stays. Then it deletes the
        /// folders that end up empty.
        /// </summary>
        internal static void ClearOldFiles()
        {
            if (!RemoveOldFiles)
            {
                return;
            }
            // Directory.GetFiles is outside any try, so a missing or unreadable LogFolder throws
            // to the caller.
            String[] files = Directory.GetFiles(LogFolder, "*.log", SearchOption.AllDirectories);
            foreach (String file in files)
            {
                // Any held stream is closed first so an open handle does not block the move;
                // errors on individual files are ignored and the loop continues.
                UnlockFile(file);
                try
                {
                    FileInfo fi = new FileInfo(file);
                    if (fi.LastWriteTimeUtc < DateTime.UtcNow.AddDays(-RemoveOldFilesNum))
                    {
                        FileOperation.MoveToRecycleBin(file);
                    }
                }
                catch
                {
                }
            }
            try
            {
                ClearEmptyDir(LogFolder);
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Recurses before testing, so a folder whose only contents were empty subfolders is itself
        /// deleted in the same pass; the folder passed in is never deleted.
        /// </summary>
        private static void ClearEmptyDir(String folder)
        {
            String[] folders = Directory.GetDirectories(folder);
            foreach (String fd in folders)
            {
                ClearEmptyDir(fd);
                if (Directory.GetFiles(fd).Length == 0 &&
                    Directory.GetDirectories(fd).Length == 0)
                {
                    try
                    {
                        // A non-recursive delete fails if something appeared in the folder
                        // meanwhile, and that failure is ignored.
                        Directory.Delete(fd, false);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Each window's queued lines go to RealLogline in one call, so they are appended as a
        /// single joined block; the buffer is cleared only after every window has been written.
        /// </summary>
        internal static void WriteBuffer()
        {
            foreach (var window in BufferedLog.Keys)
            {
                RealLogline(BufferedLog[window], window);
            }

            BufferedLog.Clear();
        }

        /// <summary>
        /// Rebuilds LogFiles from the first [LogFiles] section in FirstRunOptions, matched
        /// case-insensitively. Lines are read until the end of the list, an empty line, or a line
        /// starting with '['. Each value must split on '¦' into exactly two parts, window and path,
        /// and the key before '=' is ignored. For example, "n0=#test¦logs\test.log" maps "#test" to
        /// the resolved path. A later duplicate window replaces the earlier one, and any later
        /// [LogFiles] section is not read.
        /// </summary>
        internal static void LoadLogFiles()
        {
            LogFiles.Clear();

            for (int i = 0; i < Options.Options.FirstRunOptions.Count; i++)
            {
                if (Strings.Compare(Options.Options.FirstRunOptions[i], "[LogFiles]", true))
                {
                    i++;
                    while (i < Options.Options.FirstRunOptions.Count && !string.IsNullOrEmpty(Options.Options.FirstRunOptions[i]) &&
                           Options.Options.FirstRunOptions[i][0] != '[')
                    {
                        string line = Options.Options.FirstRunOptions[i];
                        int pos = Strings.FindFirstChar(line, '=');
                        // Requiring pos > 0 also skips lines that start with '=' and so have no
                        // key.
                        if (pos > 0)
                        {
                            string[] data = new string[2];
                            data[0] = line.Substring(0, pos);
                            pos++;
                            data[1] = line.Substring(pos, line.Length - pos);

                            var logFile = data[1].Split(new char[] { '¦' });
                            if (logFile.Length == 2)
                            {
                                if (LogFiles.ContainsKey(logFile[0]))
                                {
                                    LogFiles.Remove(logFile[0]);
                                }
                                LogFiles.Add(logFile[0], Files.FindPath(logFile[1]));
                            }
                        }
                        i++;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Rewrites the LogFiles section of config.ini from scratch, numbering keys n0, n1 and so
        /// on, which is safe because LoadLogFiles ignores the keys. The read error flag is passed
        /// on so SaveConfig can see that the file it started from was not read cleanly.
        /// </summary>
        internal static void SaveLogFiles()
        {
            bool readError;
            List<String> config = Files.ReadFileInternal(Files.Combine(Program.ConfDir,"config.ini"), out readError);
            Ini.RemIni(config, "LogFiles");
            int index = 0;
            foreach (String f in LogFiles.Keys)
            {
                Ini.WriteIni(config, "LogFiles", "n" + index, f + "¦" + Files.ReplacePath(LogFiles[f]));
                index++;
            }
            Files.SaveConfig(string.Join(Environment.NewLine, config.ToArray()), readError);
        }

        /// <summary>
        /// Builds the folder for automatically named logs: LogFolder, then a cleaned network
        /// subfolder if LogMakeFolder is set, then a date folder if SortLogFoldersByDate is set.
        /// SortLogFoldersBy picks %yyyy-%ww for 1, %yyyy-%mm for 2 and %yyyy for 3; 0 and any other
        /// value keep the daily %yyyy-%mm-%dd form.
        /// </summary>
        internal static string FindLogFolder(string network)
        {
            string logFolderString = LogFolder;
            if (LogMakeFolder)
            {
                logFolderString = Files.Combine(logFolderString, FixLogChars(network));
            }
            if (SortLogFoldersByDate)
            {
                string dt = Utils.Date.FixTime("%yyyy-%mm-%dd", DateTime.Now);
                switch (SortLogFoldersBy)
                {
                    case 1: // Week
                        dt = Utils.Date.FixTime("%yyyy-%ww", DateTime.Now);
                        break;

                    case 2: // Month
                        dt = Utils.Date.FixTime("%yyyy-%mm", DateTime.Now);
                        break;

                    case 3: // Year
                        dt = Utils.Date.FixTime("%yyyy", DateTime.Now);
                        break;
                }
                logFolderString = Files.Combine(logFolderString, dt);
            }
            return logFolderString;
        }

        /// <summary>
        /// Returns just the file name. For a mapped window this is the last part of its path; if
        /// GetFileName throws, it falls back to the template. Otherwise the template is filled in
        /// with $count fixed at 1. For example, "$network.$channel" with network "Net" and window
        /// "#chan" gives "Net.#chan.log".
        /// </summary>
        internal static string FindLogFile(string window, string network)
        {
            if (LogFiles.ContainsKey(window))
            {
                try
                {
                    return Path.GetFileName(LogFiles[window]);
                }
                catch { }
            }
            network = FixLogChars(network);
            window = FixLogChars(window);
            string filename = LogFileName
                .Replace("$network", network)
                .Replace("$channel", window)
                .Replace("$count", "1")
                .Replace("$date", Utils.Date.FixTime("%yyyy%mm%dd", DateTime.Now))
                .Replace("$mdate", Utils.Date.FixTime("%yyyy%mm", DateTime.Now)) +
                              ".log";

            return filename;
        }

        /// <summary>
        /// Mapped windows return their stored full path unchanged; all others combine FindLogFolder
        /// and FindLogFile.
        /// </summary>
        internal static string FindFullLogFile(string window, string network)
        {
            if (LogFiles.ContainsKey(window))
            {
                return LogFiles[window];
            }
            return Files.Combine(FindLogFolder(network), FindLogFile(window, network));
        }

        internal static void Logline(string str, FormWindow formWindow)
        {
            if (String.IsNullOrEmpty(str) || (formWindow == null))
            {
                return;
            }
            if (!BufferedLog.ContainsKey(formWindow))
            {
                BufferedLog.Add(formWindow, new List<string>());
            }
            BufferedLog[formWindow].Add(LogLinkCharacter ? str : str.Replace("\uF000", ""));
        }

        /// <summary>
        /// Adds the window to the file's users before opening, so the window is recorded even if
        /// opening fails. The stream and writer are created lazily once per held file and reused.
        /// Each write is flushed so readers sharing the file see it at once. Failures are only
        /// reported through Tools.SDebug.
        /// </summary>
        internal static void WriteAndLockFile(FormWindow formWindow, String file, String text)
        {
            LockedLogFile llf = null;
            if (LockedFiles.ContainsKey(file))
            {
                llf = LockedFiles[file];
            }
            if (llf == null)
            {
                llf = new LockedLogFile();
                llf.Filename = file;
                LockedFiles.Add(file, llf);
            }
            if (!llf.formWindows.Contains(formWindow))
            {
                llf.formWindows.Add(formWindow);
            }
            try
            {
                if (llf.FileStream == null)
                {
                    llf.FileStream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.Read);
                }
                if (llf.StreamWriter == null)
                {
                    llf.StreamWriter = new StreamWriter(llf.FileStream);
                }

                llf.StreamWriter.WriteLine(text);
                llf.StreamWriter.Flush();
            }
            catch (Exception e)
            {
                Tools.SDebug(String.Format("LogLine write locked: {0} {1}", e.Message, file));
            }
        }

        /// <summary>
        /// The keys are copied first because UnlockFile removes entries from LockedFiles, and
        /// removing entries while enumerating the dictionary would throw.
        /// </summary>
        internal static void UnlockAllFiles()
        {
            String[] keys = (new String[LockedFiles.Count]);
            LockedFiles.Keys.CopyTo(keys, 0);
            for (int i = 0; i < keys.Length; i++)
            {
                UnlockFile(keys[i]);
            }
        }
        /// <summary>
        /// Removes the window from every held file, then closes each file left with no users,
        /// including files that already had none. Closing happens after the loop so the dictionary
        /// is not modified while it is being enumerated.
        /// </summary>
        internal static void UnlockFile(FormWindow formWindow)
        {
            List<String> removeList = new List<string>();
            foreach (String file in LockedFiles.Keys)
            {
                LockedLogFile llf = LockedFiles[file];
                if (llf.formWindows.Contains(formWindow))
                {
                    llf.formWindows.Remove(formWindow);
                }
                if (llf.formWindows.Count == 0)
                {
                    removeList.Add(file);
                }
            }
            for (int i = 0; i < removeList.Count; i++)
            {
                UnlockFile(removeList[i]);
            }
        }

        /// <summary>
        /// Closes the writer before the underlying stream and ignores errors from either, then
        /// always drops the entry so the next write reopens the file.
        /// </summary>
        internal static void UnlockFile(String file)
        {
            if (!LockedFiles.ContainsKey(file))
            {
                return;
            }
            LockedLogFile llf = LockedFiles[file];
            if (llf.StreamWriter != null)
            {
                try
                {
                    llf.StreamWriter.Close();
                }
                catch
                {
                }
            }
            if (llf.FileStream != null)
            {
                try
                {
                    llf.FileStream.Close();
                }
                catch
                {
                }
            }
            LockedFiles.Remove(file);
        }

        /// <summary>
        /// Writes one batch of lines for a window. A mapped window goes straight to its LogFiles
        /// path. Any other window must pass IsLogging, then gets a computed folder and name, has
        /// the folder created, and is split or trimmed before the append.
        /// </summary>
        internal static void RealLogline(List<String> lines, FormWindow formWindow)
        {
            if ((lines.Count == 0) || (formWindow == null))
            {
                return;
            }

            // Status windows with a server use the network name as their window name, which is
            // also the key looked up in LogFiles.
            string window = (formWindow.WindowType == Enums.WindowType.Status) && (formWindow.Server != null)
                                ? formWindow.Server.Network
                                : formWindow.WindowName;
            string network = (formWindow.Server != null) ? formWindow.Server.Network : String.Empty;

            if (LogFiles.ContainsKey(window))
            {
                try
                {
                    if (LockFiles)
                    {
                        WriteAndLockFile(formWindow, LogFiles[window],
                                         String.Join(Environment.NewLine, lines.ToArray()));
                    }
                    else
                    {
                        using (StreamWriter sw = File.AppendText(LogFiles[window]))
                        {
                            sw.WriteLine(String.Join(Environment.NewLine, lines.ToArray()));
                        }
                    }
                }
                catch (Exception e)
                {
                    Tools.SDebug(String.Format("LogLine write: {0} {1}", e.Message, LogFiles[window]));
                }
                return;
            }

            if (!IsLogging(formWindow))
            {
                return;
            }

            string logFolderString = FindLogFolder(network);
            string logFileString = FindLogFile(window, network);
            string fullFileString = Files.Combine(logFolderString, logFileString);

            var logDir = new DirectoryInfo(logFolderString);
            if (!logDir.Exists)
            {
                try
                {
                    logDir.Create();
                }
                catch (Exception e)
                {
                    Tools.SDebug(String.Format("LogLine create dir: {0} {1}", e.Message, fullFileString));
                    return;
                }
            }

            // Splitting is checked before trimming, and the two are exclusive: when SplitLogfiles
            // is on and the file exists, trimming is never considered, even if the file is still
            // under the split size.
            if (SplitLogfiles && File.Exists(fullFileString))
            {
                // Integer division gives whole kilobytes: with SplitLogfilesAt at 100, a
                // 102400-byte file gives 100 and is rotated, while 102399 bytes gives 99 and is
                // not.
                if (Files.GetFileLength(fullFileString)/1024 >= SplitLogfilesAt)
                {
                    window = FixLogChars(window);
                    string fn = LogFileNameRotated;
                    if (LogFileNameRotated.IndexOf("$count", StringComparison.Ordinal) < 0)
                    {
                        fn = fn.Trim(new Char[] {' '}) + " $count";
                    }
                    int count = 0;
                    String destFileStr;
                    do
                    {
                        count++;

                        // The placeholders become FixTime tokens before FixTime runs, so the dates
                        // are filled in by FixTime. For example, with count 1 and a name already
                        // taken, the loop tries count 2, 3 and so on until the name is free.
                        destFileStr = Utils.Date.FixTime(fn
                                                             .Replace("$network", network)
                                                             .Replace("$channel", window)
                                                             .Replace("$count", count.ToString())
                                                             .Replace("$date", "%yyyy%mm%dd")
                                                             .Replace("$mdate", "%yyyy%mm"), DateTime.Now) + ".log";

                        destFileStr = Files.Combine(logFolderString, destFileStr);
                    }
                    while (File.Exists(destFileStr));
                    try
                    {
                        // Both paths are unlocked so that no held stream on the current or target
                        // file blocks the move; after the move, the append below creates a fresh
                        // file at the original path.
                        UnlockFile(fullFileString);
                        UnlockFile(destFileStr);
                        File.Move(fullFileString, destFileStr);
                    }
                    catch (Exception e)
                    {
                        Tools.SDebug(String.Format("LogLine move: {0} {1} {2}", e.Message, fullFileString, destFileStr));
                    }
                }
            }
            else if (TrimLogFiles && File.Exists(fullFileString))
            {
                // check filesize. If it's bigger than max, remove half of the file.
                long tfl = Files.GetFileLength(fullFileString);
                // For example, with TrimLogFIlesNum at 100, a 300000-byte file gives 292
                // kilobytes, so Files.TrimFile is called with 150000.
                if (tfl/1024 >= TrimLogFIlesNum)
                {
                    // The held stream is closed first so it does not keep the file open while it
                    // is being trimmed.
                    UnlockFile(fullFileString);
                    Files.TrimFile(fullFileString, (tfl/2));
                }
            }
            try
            {
                if (LockFiles)
                {
                    WriteAndLockFile(formWindow, fullFileString, String.Join(Environment.NewLine, lines.ToArray()));
                }
                else
                {
                    // File.AppendText creates the file if it does not exist; the writer is
                    // disposed after every batch, so no handle is kept open.
                    using (StreamWriter sw = File.AppendText(fullFileString))
                    {
                        sw.WriteLine(String.Join(Environment.NewLine, lines.ToArray()));
                    }
                }
            }
            catch (Exception e)
            {
                Tools.SDebug(String.Format("LogLine write: {0} {1}", e.Message, fullFileString));
            }
        }

        /// <summary>
        /// Makes a window or network name usable as a file name. An empty or null name gives "" and
        /// a leading '=' is dropped. A name equal to a Files.Reserved entry, compared
        /// case-insensitively, gets a trailing "_" and is returned as is. Otherwise each invalid
        /// file name character is replaced with "_", so "a:b" becomes "a_b".
        /// </summary>
        internal static string FixLogChars(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return "";
            }

            if (filename.StartsWith("=", StringComparison.Ordinal))
            {
                filename = filename.Substring(1);
            }
            for (int i = 0; i < Files.Reserved.Length; i++)
            {
                if (Strings.Compare(Files.Reserved[i], filename, true))
                {
                    return filename + "_";
                }
            }

            return String.Join("_", filename.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.None));
        }

        /// <summary>
        /// Removes a colour code at the start of the line and returns the rest, reporting the
        /// colour through the out values, which are -1 when there is none. For example, "\x0003"
        /// followed by "04text" gives linecolor 4 and "text", and "\x0003" followed by "5x" gives 5
        /// and "x".
        /// </summary>
        internal static string GetLineColor(String line, out short linecolor, out short rgbColor)
        {
            linecolor = -1;
            rgbColor = -1;
            if ((line.Length > 1) && (line[0] == '\x0003')) // mIRC <3char> colors
            {
                // A \x0003 not followed by a digit is left in the returned text, and linecolor
                // stays -1.
                if ((line.Length > 2) && Char.IsNumber(line[1])) // mIRC <2char> colors
                {
                    if ((line.Length > 3) && Char.IsNumber(line[2])) // mIRC <1char> colors
                    {
                        linecolor = Num.ToShort(line.Substring(1, 2), -1);
                        return line.Substring(3);
                    }
                    else
                    {
                        linecolor = Num.ToShort(line.Substring(1, 1), -1);
                        return line.Substring(2);
                    }
                }
            }
            else if (line.Length > 1)
            {
                if ((line[0] == '\x0004') || (line[0] == '\uF002'))
                {
                    // Requires more than seven characters, meaning the marker, six hex digits and
                    // at least one character of text; a line with only the code is returned
                    // unchanged.
                    if (line.Length > 7)
                    {
                        string numstr = line.Substring(1, 6);
                        if (Strings.IsHex(numstr))
                        {
                            rgbColor = Messages.CacheColor(numstr);
                            return line.Substring(7, (line.Length - 7));
                        }
                    }
                }
            }
            return line;
        }

        /// <summary>
        /// Collects up to the restore count of past lines for the window, newest first, since
        /// ReadLog adds lines from the end of each file and files are walked from the end of each
        /// directory listing. Channels use RestoreChanLogNum and all other windows use
        /// RestoreLogNum.
        /// </summary>
        internal static List<String> RestoreLog(string network, FormWindow formWindow)
        {
            if (formWindow == null)
            {
                return new List<string>();
            }

            int maxlines = (formWindow.WindowType == Enums.WindowType.Channel)
                               ? RestoreChanLogNum
                               : RestoreLogNum;
            List<String> gotlines;
            try
            {
                // A negative restore count makes the capacity constructor throw, so the list falls
                // back to the default capacity.
                gotlines = new List<string>(maxlines);
            }
            catch
            {
                gotlines = new List<string>();
            }

            // A mapped window reads only its own file, and returns empty if that file does not
            // exist.
            if (LogFiles.ContainsKey(formWindow.WindowName))
            {
                if (File.Exists(LogFiles[formWindow.WindowName]))
                    ReadLog(LogFiles[formWindow.WindowName], maxlines, gotlines);
                return gotlines;
            }

            string[] dirs = { };
            // Without date folders, only today's computed folder is searched. With date folders,
            // every subfolder of the log folder (or of its network subfolder) is searched,
            // starting from the end of the listing.
            string sDir = Files.Combine(LogFolder, (LogMakeFolder ? network : String.Empty));
            if (!SortLogFoldersByDate)
            {
                dirs = new[] {FindLogFolder(network)};
            }
            else
            {
                if (Directory.Exists(sDir))
                {
                    try
                    {
                        dirs = Directory.GetDirectories(sDir);
                    }
                    catch
                    {
                    }
                }
            }
            // Regex.Escape turns each '$' into "\$", which is why the escaped placeholder forms
            // are replaced: $count becomes any digits, $date eight digits and $mdate six. For
            // example, "$channel_$date" for "#test" matches "#test_" followed by eight digits and
            // ".log", ignoring case.
            Regex dirRegex = new Regex("^" + Regex.Escape(LogFileName.Replace("$network", network).Replace("$channel", FixLogChars(formWindow.WindowName))).Replace("\\$count","\\d+").Replace("\\$date","\\d{8}").Replace("\\$mdate", "\\d{6}")+".log$", RegexOptions.IgnoreCase); ;
            
            for (int i = dirs.Length - 1; i > -1; i--)
            {
                string[] files = { };
                try
                {
                    files = Directory.GetFiles(dirs[i]);
                }
                catch
                {
                }
                for (int j = files.Length - 1; j > -1; j--)
                {
                    string f = files[j];
                    string fname = Path.GetFileName(f);
                    if (String.IsNullOrEmpty(fname))
                    {
                        continue;
                    }
                    
                    if (dirRegex.IsMatch(fname))
                    {
                        // Only the remaining count is requested, so lines from older files fill
                        // the list after those from newer ones.
                        ReadLog(f, (maxlines - gotlines.Count), gotlines);
                        if (gotlines.Count >= maxlines)
                        {
                            break;
                        }
                    }
                }
                if (gotlines.Count >= maxlines)
                {
                    break;
                }
            }
            return gotlines;
        }

        /// <summary>
        /// Exclude takes precedence when both flags are set, include moves the nick to the include
        /// list, and neither flag removes it from both lists. Both lists are saved joined by '¦'
        /// after every call, even when nothing changed.
        /// </summary>
        internal static void Ignore(String nick, bool exclude, bool include)
        {
            if (exclude)
            {
                if (!LoggingExcludeList.Contains(nick))
                {
                    LoggingExcludeList.Add(nick);
                }
                if (LoggingIncludeList.Contains(nick))
                {
                    LoggingIncludeList.Remove(nick);
                }
            }
            else if (include)
            {
                if (LoggingExcludeList.Contains(nick))
                {
                    LoggingExcludeList.Remove(nick);
                }
                if (!LoggingIncludeList.Contains(nick))
                {
                    LoggingIncludeList.Add(nick);
                }
            }
            else
            {
                if (LoggingIncludeList.Contains(nick))
                {
                    LoggingIncludeList.Remove(nick);
                }
                if (LoggingExcludeList.Contains(nick))
                {
                    LoggingExcludeList.Remove(nick);
                }
            }
            Files.SaveConfig("Logging", "LogInclude",
                                       String.Join('¦'.ToString(), LoggingIncludeList.ToArray(), 0,
                                                    LoggingIncludeList.Count));
            Files.SaveConfig("Logging", "LogExclude",
                                       String.Join('¦'.ToString(), LoggingExcludeList.ToArray(), 0,
                                                    LoggingExcludeList.Count));
        }

        /// <summary>
        /// Mapped windows are always logged. Channels follow LogChannels, and private and chat
        /// windows follow LogPrivate; in both cases the include list can force logging by name or
        /// "network:window", and the exclude list can block it either way. Custom windows need an
        /// include entry, and status windows follow LogServers or an included network name. For
        /// example, with LogChannels on and "Net:#x" excluded, #x is skipped on Net but logged on
        /// other networks.
        /// </summary>
        internal static bool IsLogging(FormWindow formWindow)
        {
            if (formWindow == null)
            {
                return false;
            }

            if (LogFiles.ContainsKey(formWindow.WindowName))
            {
                return true;
            }

            string networkChan = (formWindow.Server != null
                                        ? formWindow.Server.Network
                                        : "") + ":" +
                                       formWindow.WindowName;

            if (formWindow.WindowType == Enums.WindowType.Channel)
            {
                if ((LogChannels || LoggingIncludeList.Contains(formWindow.WindowName) ||
                     LoggingIncludeList.Contains(networkChan)) &&
                    !LoggingExcludeList.Contains(formWindow.WindowName) && !LoggingExcludeList.Contains(networkChan))
                {
                    return true;
                }
            }
            
            if ((formWindow.WindowType == Enums.WindowType.Private) || (formWindow.WindowType == Enums.WindowType.Chat))
            {
                if ((LogPrivate || LoggingIncludeList.Contains(formWindow.WindowName) ||
                     LoggingIncludeList.Contains(networkChan)) &&
                    !LoggingExcludeList.Contains(formWindow.WindowName) && !LoggingExcludeList.Contains(networkChan))
                {
                    return true;
                }
            }

            if (LoggingIncludeList.Contains(formWindow.WindowName) && (formWindow.WindowType == Enums.WindowType.Custom) &&
                !LoggingExcludeList.Contains(formWindow.WindowName))
            {
                return true;
            }

            if ((formWindow.Server != null) &&
                 (formWindow.WindowType == Enums.WindowType.Status) &&
                 (LogServers || LoggingIncludeList.Contains(formWindow.Server.Network)) &&
                 !LoggingExcludeList.Contains(formWindow.Server.Network))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the Files.Tail text from its last line back, adding trimmed lines to the caller's
        /// list and skipping blanks and "Session " markers. If reading throws, nothing is added.
        /// The count is checked after each add, so a max of zero or less still adds one line when
        /// any is found.
        /// </summary>
        internal static List<String> ReadLog(String file, int max, List<String> list)
        {
            string[] lines = { };
            try
            {
                lines = Files.Tail(file, max)
                    .Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception) {}
            int numlines = max;
            for (int i = lines.Length-1; i > -1; i--)
            {
                string line = lines[i].Trim();
                if (!String.IsNullOrEmpty(line) && !line.StartsWith("Session ", StringComparison.Ordinal))
                {
                    list.Add(line);
                    numlines--;
                    if (numlines < 1)
                    {
                        break;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Returns true for an event set to 1 and false for one set to 2; an event with no entry or
        /// any other value is logged only when the line is visible.
        /// </summary>
        private static bool ShowEvent(Enums.EventName eventName, bool hide)
        {
            if (Events.ContainsKey(eventName))
            {
                switch (Events[eventName])
                {
                    case 1: // Show
                        return true;

                    case 2: // Hide
                        return false;
                }
            }
            return !hide;
        }
    }
}
