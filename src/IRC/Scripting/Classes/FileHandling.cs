/*
 * Keeps script-opened files as named handles in a shared table and implements the commands and
 * identifiers that work on them: open, list, close, seek, write, read by line or by byte, and read
 * one character. OpenFile must register a handle first. The other handle methods find it by name,
 * or by a 1-based index through GetName, and move that handle's single stream position. Each seek
 * or read therefore carries on from where the previous one stopped. Ferr and Feof are process-wide
 * "0"/"1" status strings set by the most recent command that touches them, beside each handle's
 * own Eof flag. Rename and Copy work on paths directly and never touch the handle table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// All state is held in static members, so every script and window sees the same set of open
    /// handles.
    /// </summary>
    internal static class FileHandling
    {
        /// <summary>
        /// The record kept for each handle in Files. OpenFile adds it before any file work is done,
        /// so FileStream stays null if the open fails; the read methods check for that null.
        /// </summary>
        internal class FileStreamItem
        {
            internal FileStream FileStream;
            /// <summary>
            /// Set by the read methods and by Fgetc, cleared by the line, pattern and
            /// absolute-position seeks, and reported by the .eof property of Fopen.
            /// </summary>
            internal bool Eof;
            /// <summary>
            /// The handle key the script chose; Filename is the path produced by FindPath for it.
            /// </summary>
            internal string Name;
            internal string Filename;
            /// <summary>
            /// Starts as an empty string in OpenFile and is returned as-is by the .err property.
            /// </summary>
            internal string Error;
        }

        /// <summary>
        /// Keys are compared without regard to case, so "Log" and "log" name the same handle.
        /// GetName and /flist walk Keys in its enumeration order.
        /// </summary>
        internal static readonly Dictionary<string, FileStreamItem> Files = new Dictionary<string, FileStreamItem>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Status strings, so identifiers can return them directly: "0" means the last operation
        /// succeeded, and "1" means it failed (Ferr) or reached end of file (Feof).
        /// </summary>
        internal static string Ferr = "0";
        internal static string Feof = "0";

        /// <summary>
        /// Prints handle names and their paths to the selected window, optionally filtered by a
        /// wildcard in the second word.
        /// </summary>
        internal static void Flist(string[] param, bool quiet)
        {
            // The command only produces output, so quiet mode skips it entirely.
            if (quiet)
                return;
            
            // An empty table gives the same "no open files" message that a pattern with no matches
            // gives below.
            if (Files.Count == 0)
            {
                Scripting.ClientMessage("/flist: " + Language.NoOpenFiles, WindowControl.SelectedWindow, false, quiet);
                return;
            }

            if (param.Length > 1)
            {
                var fileList = new List<FileStreamItem>();
                // WildCard turns the second word into a Regex; the second argument is passed
                // through as given.
                Regex wMatch = MetaRegexExt.WildCard(param[1], true);
                foreach (string file in Files.Keys)
                {
                    // Keys that don't match are skipped. Matching ones are collected into fileList
                    // for the header and list printed after the scan.
                    if (!wMatch.IsMatch(file)) continue;
                    fileList.Add(Files[file]);
                    Scripting.ClientMessage(file + " " + Files[file].Filename, WindowControl.SelectedWindow, false, quiet);
                }
                // A pattern that matches nothing is reported the same way as an empty table.
                if (fileList.Count == 0)
                {
                    Scripting.ClientMessage("/flist: " + Language.NoOpenFiles, WindowControl.SelectedWindow, false, quiet);
                }
                else
                {
                    Scripting.ClientMessage("/flist: " + Language.OpenFiles, WindowControl.SelectedWindow, false, quiet);
                    for (int i = 0; i < fileList.Count; i++)
                    {
                        Scripting.ClientMessage(fileList[i].Name + " " + fileList[i].Filename, WindowControl.SelectedWindow, false, quiet);
                    }
                }
            }
            else
            {
                // With no pattern, the header is followed by every key and its path.
                Scripting.ClientMessage("/flist: " + Language.OpenFiles, WindowControl.SelectedWindow, false, quiet);
                foreach (string file in Files.Keys)
                {
                    Scripting.ClientMessage(file + " " + Files[file].Filename, WindowControl.SelectedWindow, false, quiet);
                }
            }
        }

        /// <summary>
        /// Registers a new handle and opens its file for read and write, optionally creating or
        /// emptying the file first according to the flag letters. On every failure Ferr is "1".
        /// </summary>
        internal static void OpenFile(string[] param, bool quiet, string window, Script script, int line)
        {
            // Both status strings are reset so a failure from an earlier command doesn't carry
            // into this one.
            Ferr = "0";
            Feof = "0";

            int i = 1;
            bool ovr = false;
            bool nw = false;
            bool shared = false;

            // Only the first word can hold flags, and only if it starts with '-'. Each letter is
            // checked separately and unknown letters are ignored, so "-no" sets both ovr and nw.
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (int j = 0; j < param[i].Length; j++)
                {
                    switch (param[i][j])
                    {
                        case 'n':
                            ovr = true;
                            break;
                        case 'o':
                            nw = true;
                            break;
                        case 'x':
                            shared = true;
                            break;
                    }
                }
                i++;
            }

            // Requires a handle name after any flags. The path itself isn't checked here; when it
            // is absent the joined path below is empty.
            if (i + 1 > param.Length)
            {
                Scripting.ShowScriptError(script, "/fopen: " + Language.InsufficientParameters, line);
                return;
            }

            string name = param[i]; i++;
            // All remaining words are rejoined with single spaces so paths containing spaces work,
            // and every double quote is removed before FindPath resolves the result.
            string filename = ZensaLix.Utils.Files.FindPath(String.Join(" ", param, i, param.Length - i).Replace("\"", String.Empty));

            // A name already in the table is refused, using the table's case-insensitive
            // comparison, and the existing handle is left untouched.
            if (Files.ContainsKey(name))
            {
                Scripting.ShowScriptError(script, String.Format("/fopen: " + Language.Name0InUse, name), line);
                return;
            }

            // The entry is added before any creation or opening. On each failure path below it
            // stays in Files with a null FileStream, so the name stays taken until /fclose removes
            // it.
            Files.Add(name, new FileStreamItem { Eof = false, Error = String.Empty, Name = name, Filename = filename });

            // With both 'n' and 'o', File.Create makes the file or truncates an existing one. The
            // handle it returns is closed at once so the File.Open below can reopen the path.
            if (nw && ovr)
            {
                try
                {
                    File.Create(filename).Close();
                }
                catch (Exception e)
                {
                    Scripting.ClientMessage(String.Format("/fopen: {0} ({1})", String.Format(Language.UnableToCreate0, name), filename), window, false, quiet);
                    Ferr = "1";
                    Tools.SDebug("/fopen: " + e.Message);
                    return;
                }
            }
            else if (nw)
            {
                // 'o' alone deletes any existing file and then creates an empty one. Failures in
                // this branch set Ferr but show no message.
                if (File.Exists(filename))
                {
                    try { File.Delete(filename); }
                    catch (Exception e)
                    {
                        Ferr = "1";
                        Tools.SDebug("/fopen: " + e.Message);
                        return;
                    }
                }
                try { File.Create(filename).Close(); }
                catch (Exception e)
                {
                    Ferr = "1";
                    Tools.SDebug("/fopen: " + e.Message);
                    return;
                }
            }
            else if (ovr)
            {
                // 'n' alone only creates new files: an existing file is refused rather than
                // truncated.
                if (File.Exists(filename))
                {
                    Scripting.ClientMessage(String.Format("/fopen: {0} ({1})", String.Format(Language.UnableToCreate0, name), filename), window, false, quiet);
                    Ferr = "1";
                    return;
                }
                try { File.Create(filename).Close(); }
                catch (Exception e)
                {
                    Scripting.ClientMessage(String.Format("/fopen: {0} ({1})", String.Format(Language.UnableToCreate0, name), filename), window, false, quiet);
                    Tools.SDebug("/fopen: " + e.Message);
                    Ferr = "1";
                    return;
                }
            }

            // With no creation flag nothing is made here, so the path must already exist.
            if (!File.Exists(filename))
            {
                Scripting.ClientMessage(String.Format("/fopen: {0} ({1})", String.Format(Language.UnableToOpen0, name), filename), window, false, quiet);
                Ferr = "1";
                return;
            }

            try
            {
                // FileMode.Open starts the stream at offset 0. The 'x' flag passes FileShare.None,
                // so no other handle or process can open the file while this one holds it; without
                // 'x' the same path can be opened again under another handle name.
                Files[name].FileStream = File.Open(filename, FileMode.Open, FileAccess.ReadWrite, shared ? FileShare.None : FileShare.ReadWrite);
                Scripting.ClientMessage(String.Format("/fopen: {0} ({1})", String.Format(Language.Opened0, name), filename), window, false, quiet);
            }
            catch (Exception e)
            {
                Scripting.ClientMessage(String.Format("/fopen: {0} ({1})", String.Format(Language.UnableToOpen0, name), filename), window, false, quiet);
                Ferr = "1";
                Tools.SDebug("/fopen: " + e.Message);
            }
        }

        /// <summary>
        /// Closes and removes every handle whose name matches the wildcard in the second word,
        /// reporting each one.
        /// </summary>
        internal static void CloseFile(string[] param, bool quiet, string window, Script script, int line)
        {
            if (param.Length < 2)
            {
                Scripting.ShowScriptError(script, "/fclose: " + Language.InsufficientParameters, line);
                return;
            }
            // Reset only after the parameter check; nothing later in this method sets Ferr to "1".
            Ferr = "0";

            // The keys are copied to an array first because entries are removed inside the loop,
            // and removing from a Dictionary while enumerating its Keys throws.
            var filenames = new string[Files.Count];
            Files.Keys.CopyTo(filenames, 0);
            int closed = 0;

            Regex w = MetaRegexExt.WildCard(param[1], true);
            
            foreach (string file in filenames)
            {
                if (!Files.ContainsKey(file)) continue;
                if (!w.IsMatch(file)) continue;
                
                string fname = Files[file].Filename;
                // Any error from Close is swallowed, including the null stream left by a failed
                // open, so the entry is still removed.
                try { Files[file].FileStream.Close(); }
                catch { }
                closed++;
                Files.Remove(file);
                Scripting.ClientMessage(String.Format("/fclose: {0} ({1})", String.Format(Language.Closed0, file), fname), window, false, quiet);
            }

            // An error appears only when nothing was closed and the word has no '*' or '?'. A
            // wildcard that matches nothing is silent; a plain unknown name is an error.
            if (closed == 0 && param[1].IndexOf("*", StringComparison.Ordinal) == -1 && param[1].IndexOf("?", StringComparison.Ordinal) == -1)
                Scripting.ShowScriptError(script, "/fclose: " + Language.InvalidParameters, line);
            
        }

        /// <summary>
        /// Moves a handle's stream position. Exactly one mode runs, checked in this order: line
        /// number ('l'), next line ('n'), previous line ('p' or 'P'), wildcard ('w') or regex ('r')
        /// line search, otherwise an absolute byte offset.
        /// </summary>
        internal static void SeekFile(string[] param, Script script, int line, string window, bool quiet)
        {
            Ferr = "0";
            int i = 1;
            bool binary = false;
            bool next = false;
            bool wildCard = false;
            bool regex = false;
            bool prev = false;

            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (int j = 0; j < param[i].Length; j++)
                {
                    switch (param[i][j])
                    {
                        case 'l':
                            binary = true;
                            break;
                        case 'n':
                            next = true;
                            break;
                        case 'w':
                            wildCard = true;
                            break;
                        case 'r':
                            regex = true;
                            break;
                        case 'P':
                        case 'p':
                            prev = true;
                            break;
                    }
                }
                i++;
            }

            // A handle name is always required.
            if (i + 1 > param.Length)
            {
                Scripting.ShowScriptError(script, "/fseek: " + Language.InsufficientParameters, line);
                return;
            }

            // A position or pattern word must follow the name unless next or previous mode is
            // chosen; line-number mode needs one too.
            if (i + 2 > param.Length && (!(next || prev)))
            {
                Scripting.ShowScriptError(script, "/fseek: " + Language.InsufficientParameters, line);
                return;
            }

            string name = param[i]; i++;
            // All words after the name are rejoined, so patterns may contain spaces.
            string positionPattern = String.Join(" ", param, i, param.Length - i);

            if (!Files.ContainsKey(name))
            {
                Scripting.ShowScriptError(script, String.Format("/fseek: " + Language.NoSuchFile0, name), line);
                return;
            }

            FileStreamItem fstream = Files[name];

            try
            {
                #region binary
                // Line-number mode always counts from the start of the file, whatever the current
                // position.
                if (binary)
                {
                    fstream.Eof = false;
                    fstream.FileStream.Seek(0, SeekOrigin.Begin);

                    int lLine = Num.ToInt(positionPattern, 1);
                    if (lLine < 2)
                    {
                        fstream.FileStream.Seek(0, SeekOrigin.Begin);
                        Scripting.ClientMessage("/fseek set '" + name + "' to line 1", window, false, quiet);
                        return;
                    }

                    int lineCount = 2;
                    bool found = false;

                    var buffer = new byte[4096];
                    int read;
                    while (!found && ((read = fstream.FileStream.Read(buffer, 0, buffer.Length)) > 0))
                    {
                        for (int x = 0; x < read; x++)
                        {
                            var b = buffer[x];
                            // A lone CR, a lone LF and a CR LF pair each count as one line end.
                            if (b == 13 || b == 10)
                            {
                                if (lineCount == lLine)
                                {
                                    found = true;
                                }

                                if (b == 13) //CR
                                {
                                    // A CR in the last buffer slot has its partner still unread in
                                    // the stream, so one byte is peeked. A non-LF byte is given
                                    // back; an LF stays consumed, so the position already sits
                                    // after the pair.
                                    if (x == buffer.Length - 1)
                                    {
                                        int ch = fstream.FileStream.ReadByte();
                                        if (ch > -1 && ch != 10)
                                        {
                                            fstream.FileStream.Seek(-1, SeekOrigin.Current);
                                        }
                                    }
                                    else if (buffer[x + 1] == 10)
                                    //lf
                                    {
                                        // Stepping over the LF makes CR LF count once and leaves x
                                        // on the last byte of the line end.
                                        x++;
                                    }
                                }

                                if (lineCount == lLine)
                                {
                                    // The stream is at the end of the chunk just read, so it moves
                                    // back by the bytes that follow x. That lands just past the
                                    // line end. With read 5 and x 3 it moves back 1.
                                    fstream.FileStream.Seek(-(read - x - 1), SeekOrigin.Current);
                                    found = true;
                                    break;
                                }
                                lineCount++;
                            }
                        }
                    }

                    // A target beyond the last line end fails, and the stream is left where
                    // reading stopped.
                    if (!found)
                    {
                        Scripting.ClientMessage("/fseek failed on '" + name + "'", window, false, quiet);
                    }
                    else
                    {
                        Scripting.ClientMessage("/fseek set '" + name + "' to line " + lineCount, window, false, quiet);
                    }
                }
                #endregion
                #region next
                else if (next)
                {
                    // Reads forward from the current position to the next line end and leaves the
                    // stream just past it, with a CR LF pair consumed together.
                    int d;
                    bool foundNext = false;
                    while ((d = fstream.FileStream.ReadByte()) >= 0)
                    {
                        if (d == 10 || d == 13)
                        {
                            foundNext = true;
                            if (d == 13)
                            {
                                // A CR that is the file's last byte ends the search without a
                                // peek.
                                if (fstream.FileStream.Position >= fstream.FileStream.Length) break;
                                int ch = fstream.FileStream.ReadByte();
                                if (ch > -1 && ch != 10)
                                {
                                    // A byte after a CR that isn't LF belongs to the next line, so
                                    // it is given back.
                                    fstream.FileStream.Position--;
                                }
                            }
                            break;
                        }
                    }

                    // With no line end before end of file the seek is reported as failed, and the
                    // stream is left at end of file.
                    if (!foundNext)
                    {
                        Scripting.ClientMessage("/fseek failed on '" + name + "'", window, false, quiet);
                    }
                    else
                    {
                        Scripting.ClientMessage("/fseek set '" + name + "' to next line", window, false, quiet);
                    }
                }
                #endregion
                #region previous
                else if (prev)
                {
                    // Walks backwards one byte at a time: each step reads one byte and then seeks
                    // back two. The first line end passed sets foundNext, and the second stops the
                    // walk with the stream just after it. For "ab\ncd\nef" at offset 6 the walk
                    // stops at 3, the start of "cd".
                    bool foundNext = false;
                    if (fstream.FileStream.Position > 0)
                    {
                        fstream.FileStream.Seek(-1, SeekOrigin.Current);
                        int d;
                        while ((d = fstream.FileStream.ReadByte()) >= 0)
                        {
                            if (d == 10 || d == 13)
                            {
                                if (foundNext) break;
                                // After an LF, one extra byte before it is read, so the byte in
                                // front of the LF is not checked for a line end.
                                if (d == 10 && fstream.FileStream.Position > 1)
                                {
                                    fstream.FileStream.Seek(-2, SeekOrigin.Current);
                                    fstream.FileStream.ReadByte();
                                }
                                foundNext = true;
                            }

                            // Near the start of the file the position is clamped to 0. If no line
                            // end was passed, this still counts as a failure even though the
                            // stream moved.
                            if (fstream.FileStream.Position < 2)
                            {
                                fstream.FileStream.Position = 0;
                                break;
                            }
                            fstream.FileStream.Seek(-2, SeekOrigin.Current);
                        }
                    }

                    if (!foundNext)
                    {
                        Scripting.ClientMessage("/fseek failed on '" + name + "'", window, false, quiet);
                    }
                    else
                    {
                        Scripting.ClientMessage("/fseek set '" + name + "' to previous line", window, false, quiet);
                    }
                }
                #endregion
                #region wildcard / regex
                else if (wildCard || regex)
                {
                    // When both 'w' and 'r' are given, the regex assignment comes second and wins.
                    MetaRegexExt s = null;
                    if (wildCard)
                    {
                        s = new MetaRegexExt(positionPattern, true);
                    }
                    if (regex)
                    {
                        s = new MetaRegexExt(positionPattern);

                    }

                    // An invalid pattern ends the command with no message and Ferr left at "0".
                    if (!s.ValidRegex) return;

                    fstream.Eof = false;
                    fstream.FileStream.Seek(0, SeekOrigin.Begin);

                    var lineBytes = new List<byte>();
                    int ch;
                    // Offset of the first byte of the line being collected; the stream is sent
                    // back here on a match.
                    long lPos = 0L;
                    bool isFound = false;

                    while ((ch = fstream.FileStream.ReadByte()) >= 0)
                    {
                        // Ordinary bytes only accumulate, and matching happens only when a CR or
                        // LF arrives. A final line with no line end after it is therefore never
                        // tested.
                        switch (ch)
                        {
                            case 0xA:
                            case 0xD: break;
                            default:
                                lineBytes.Add((byte)ch);
                                continue;
                        }

                        // After a CR, one byte is peeked so a CR LF pair is treated as a single
                        // line end; any other byte is given back.
                        if (ch == 0xD)//CR need to see if its a CRLF
                        {
                            if (fstream.FileStream.Position < fstream.FileStream.Length)
                            {
                                var lf = fstream.FileStream.ReadByte();
                                if (lf > -1 && lf != 0xA)
                                {
                                    fstream.FileStream.Position--;
                                }
                            }
                        }

                        // Each collected line is decoded with Strings.DecodeString before
                        // matching. When s.CaptureEmpty is true, the first line reached counts as
                        // a match.
                        if (s.Match(Strings.DecodeString(lineBytes.ToArray())).Success || s.CaptureEmpty)
                        {
                            isFound = true;
                            fstream.FileStream.Seek(lPos, SeekOrigin.Begin);
                            break;
                        }
                        lineBytes.Clear();
                        // The next line begins right after the line end just consumed.
                        lPos = fstream.FileStream.Position;
                    }
                    if (!isFound)
                    {
                        Scripting.ClientMessage("/fseek failed on '" + name + "'", window, false, quiet);
                    }
                    else
                    {
                        Scripting.ClientMessage("/fseek set '" + name + "' to next line matching " + (regex ? "regex" : "wildcard") + " " + positionPattern, window, false, quiet);
                    }
                }
                #endregion
                #region default
                else
                {
                    // Any other word is a byte offset from the start, with 0 given to Num.ToInt as
                    // the fallback. FileStream accepts offsets past the end.
                    int pos = Num.ToInt(positionPattern, 0);
                    fstream.Eof = false;
                    fstream.FileStream.Seek(pos, SeekOrigin.Begin);
                    Scripting.ClientMessage("/fseek set '" + name + "' to position " + pos, window, false, quiet);
                }
                #endregion
            }
            catch (Exception e)
            {
                // An I/O error in any mode sets Ferr and is logged, with no message shown to the
                // user.
                Ferr = "1";
                Tools.SDebug("/fseek: " + e.Message);
            }
        }

        /// <summary>
        /// Renames or moves a file or directory. With -o, an existing destination file is replaced.
        /// </summary>
        internal static void Rename(string[] param, bool quiet, string window, Script script, int line)
        {
            // The words are rejoined and split again on quotes, so a quoted path containing spaces
            // stays one item.
            var p = Strings.SplitQuotes(String.Join(" ", param, 1, param.Length - 1), false);
            bool overwrite = false;
            int j = 0;

            if (j < p.Count && !String.IsNullOrEmpty(p[j]) && p[j][0] == '-')
            {
                for (int i = 0; i < p[j].Length; i++)
                {
                    switch (p[j][i])
                    {
                        case 'o':
                            overwrite = true;
                            break;
                    }
                }
                j++;
            }

            if (j + 2 > p.Count)
            {
                Scripting.ShowScriptError(script, "/rename: " + Language.InsufficientParameters, line);
                return;
            }

            var filename1 = ZensaLix.Utils.Files.FindPath(p[j]); j++;
            var filename2 = ZensaLix.Utils.Files.FindPath(p[j]);

            // The source must exist, either as a directory or as a file.
            if (!Directory.Exists(filename1) && !File.Exists(filename1))
            {
                Scripting.ShowScriptError(script, String.Format("/rename: " + Language.NoSuchFile0, filename1), line);
                return;
            }

            // An existing destination is refused unless Strings.Compare reports it equal to the
            // source. An existing file is also accepted with -o, but an existing directory never
            // is.
            if (Directory.Exists(filename2) && !Strings.Compare(filename1, filename2, true) ||
                File.Exists(filename2) && !Strings.Compare(filename1, filename2, true) && !overwrite)
            {
                Scripting.ShowScriptError(script, String.Format("/rename: " + Language.UnableToRenameFile, filename1, filename2), line);
                return;
            }

            try
            {
                // The source's attributes decide whether a directory move or a file move is used.
                if ((File.GetAttributes(filename1) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    Directory.Move(filename1, filename2);
                }
                else
                {
                    // File.Move won't replace an existing file, so with -o the target is deleted
                    // first.
                    if (overwrite && File.Exists(filename2))
                    {
                        try { File.Delete(filename2); }
                        catch (Exception e)
                        {
                            Scripting.ShowScriptError(script, String.Format("/rename: " + Language.UnableToRenameFile, filename1, filename2), line);
                            Tools.SDebug("/rename " + e.Message);
                            return;
                        }
                    }
                    File.Move(filename1, filename2);
                }
                Scripting.ClientMessage("/rename: " + String.Format(Language.Renamed0To1, filename1, filename2), window, false, quiet);
            }
            catch (Exception e)
            {
                Scripting.ShowScriptError(script, String.Format("/rename: " + Language.UnableToRenameFile, filename1, filename2), line);
                Tools.SDebug("/rename " + e.Message);
            }
        }

        /// <summary>
        /// Copies one file, every file of a directory, or the files matching a '*' pattern to a
        /// destination file or folder. Flags: -a appends, -o overwrites, -f flushes per chunk, -p
        /// copies timestamps.
        /// </summary>
        internal static void Copy(string[] param, bool quiet, string window, Script script, int line)
        {
            bool overwrite = false;
            bool append = false;
            bool flush = false;
            bool preserveOriginalFileTimeStamps = false;

            // Uses the same quote-aware splitting as Rename.
            var p = Strings.SplitQuotes(String.Join(" ", param, 1, param.Length - 1), false);
            int x = 0;
            if (x < p.Count && !String.IsNullOrEmpty(p[x]) && p[x][0] == '-')
            {
                for (int j = 0; j < p[x].Length; j++)
                {
                    switch (p[x][j])
                    {
                        case 'a':
                            append = true;
                            break;
                        case 'o':
                            overwrite = true;
                            break;
                        case 'f':
                            flush = true;
                            break;
                        case 'p':
                            preserveOriginalFileTimeStamps = true;
                            break;
                    }
                }
                x++;
            }

            if (x + 2 > p.Count)
            {
                Scripting.ShowScriptError(script, "/copy: " + Language.InsufficientParameters, line);
                return;
            }

            string sfile = ZensaLix.Utils.Files.FindPath(p[x]); x++;
            string dfile = ZensaLix.Utils.Files.FindPath(p[x]);

            // The source is split at its last separator. For example, C:\logs\*.txt gives folder
            // C:\logs and pattern *.txt.
            string dirPath = sfile.Substring(0, sfile.LastIndexOf(Path.DirectorySeparatorChar));
            string searchPattern = sfile.Substring(sfile.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            var filenames = new List<string>();

            // Only '*' turns on pattern matching, so a name containing only '?' is used as a
            // literal path. Errors while listing the folder are swallowed and leave the list
            // empty, so nothing is copied.
            if (searchPattern.IndexOf('*') > -1)
            {
                Regex fn = MetaRegexExt.WildCard(searchPattern, true);
                try
                {
                    // Each entry from SortedFiles for the folder is kept when its file name
                    // matches the pattern.
                    foreach (string file in ZensaLix.Utils.Files.SortedFiles(dirPath))
                    {
                        string name = Path.GetFileName(file);
                        if (!String.IsNullOrEmpty(name) && fn.IsMatch(name))
                            filenames.Add(file);
                    }
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    // A directory source takes every entry SortedFiles returns for it.
                    if ((File.GetAttributes(sfile) & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        foreach (string file in ZensaLix.Utils.Files.SortedFiles(sfile))
                        {
                            if (!String.IsNullOrEmpty(Path.GetFileName(file)))
                                filenames.Add(file);
                        }
                    }
                    else
                    {
                        filenames.Add(sfile);
                    }
                }
                catch
                {
                    // If the attributes can't be read, the path is still listed so the existence
                    // check in the loop reports it.
                    filenames.Add(sfile);
                }
            }

            for (int i = 0; i < filenames.Count; i++)
            {
                string name = Path.GetFileName(filenames[i]);
                string file = filenames[i];
                if (String.IsNullOrEmpty(name)) continue;

                // A fresh temporary path for each source. It is only created when a file is
                // appended to itself, and it is removed at the end of the iteration.
                string tmpfile = Path.Combine(Options.Options.TmpFolder, Guid.NewGuid().ToString());
                try
                {
                    string destinationfile = dfile;
                    // A missing source stops the whole loop, so later files are not copied.
                    if (!File.Exists(filenames[i]))
                    {
                        Scripting.ShowScriptError(script, "/copy: " + String.Format(Language.UnableToCopy0To1, file, destinationfile), line);
                        break;
                    }
                    try
                    {
                        // When the destination is an existing directory, the source's file name is
                        // appended to it. If the destination doesn't exist, GetAttributes throws,
                        // the error is ignored and the path is used as given.
                        if (File.Exists(file) && (File.GetAttributes(destinationfile) & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            destinationfile = ZensaLix.Utils.Files.Combine(destinationfile, name);
                        }
                    }
                    catch
                    {
                    }

                    // -o is checked first, so it wins over -a and replaces the destination
                    // outright.
                    if (overwrite)
                    {
                        File.Copy(filenames[i], destinationfile, true);
                        // Timestamps are copied on a best-effort basis; failures are ignored and
                        // the copy still counts as done.
                        if (preserveOriginalFileTimeStamps)
                        {
                            try
                            {
                                var destInfo = new FileInfo(destinationfile);
                                var sourceInfo = new FileInfo(file);
                                destInfo.CreationTime = sourceInfo.CreationTime;
                                destInfo.LastWriteTime = sourceInfo.LastWriteTime;
                                destInfo.LastAccessTime = sourceInfo.LastAccessTime;
                            }
                            catch 
                            {
                            }
                        }
                        Scripting.ClientMessage("/copy: " + String.Format(Language.Copied0To1, file, destinationfile), window, false, quiet);
                    }
                    else if (append && File.Exists(destinationfile))
                    {
                        // Appending a file to itself first snapshots it to tmpfile, so the read
                        // side sees a fixed length rather than the file growing as it is written.
                        // A 10-byte file becomes 20 bytes.
                        if (Strings.Compare(destinationfile, file, true))
                        {
                            File.Copy(file, tmpfile);
                            using (var dF = File.Open(destinationfile, FileMode.Append))
                            using (var sF = File.OpenRead(tmpfile))
                            {
                                var buffer = new byte[4096];
                                int read;
                                while ((read = sF.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    dF.Write(buffer, 0, read);
                                    // With -f, every 4096-byte chunk is flushed as soon as it is
                                    // written.
                                    if (flush)
                                    {
                                        dF.Flush();
                                    }
                                }
                            }
                        }
                        else
                        {
                            using (var dF = File.Open(destinationfile, FileMode.Append))
                            using (var sF = File.OpenRead(file))
                            {
                                var buffer = new byte[4096];
                                int read;
                                while ((read = sF.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    dF.Write(buffer, 0, read);
                                    if (flush)
                                    {
                                        dF.Flush();
                                    }
                                }
                            }
                        }

                        Scripting.ClientMessage("/copy: " + String.Format(Language.Copied0To1, file, destinationfile), window, false, quiet);
                    }
                    else
                    {
                        // By default a copy is made only to a missing destination. If the
                        // destination equals the source, nothing is copied but success is still
                        // reported; any other existing file is an error that stops the loop.
                        if (!File.Exists(destinationfile))
                        {
                            File.Copy(file, destinationfile);
                            if (preserveOriginalFileTimeStamps)
                            {
                                try
                                {
                                    var destInfo = new FileInfo(destinationfile);
                                    var sourceInfo = new FileInfo(file);
                                    destInfo.CreationTime = sourceInfo.CreationTime;
                                    destInfo.LastWriteTime = sourceInfo.LastWriteTime;
                                    destInfo.LastAccessTime = sourceInfo.LastAccessTime;
                                }
                                catch 
                                {
                                }
                            }
                        }
                        else if (!Strings.Compare(destinationfile, file, true))
                        {
                            Scripting.ShowScriptError(script, "/copy: " + String.Format(Language.UnableToCopy0To1, file, destinationfile), line);
                            break;
                        }
                        Scripting.ClientMessage("/copy: " + String.Format(Language.Copied0To1, file, destinationfile), window, false, quiet);
                    }
                }
                catch (Exception e)
                {
                    // Any exception is logged and reported against the destination as given, not
                    // the resolved one, and stops the remaining copies.
                    Tools.SDebug("/copy: " + e.Message);
                    Scripting.ShowScriptError(script, "/copy: " + String.Format(Language.UnableToCopy0To1, file, dfile), line);
                    break;
                }
                try
                {
                    // Removes the snapshot made for a self-append, ignoring failures.
                    if (File.Exists(tmpfile))
                    {
                        File.Delete(tmpfile);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Identifier lookup. A first parameter of "0" returns the number of open handles;
        /// otherwise it resolves a name or a 1-based index and returns a property, or an empty
        /// string for an unknown handle.
        /// </summary>
        internal static string Fopen(List<string> parameters, string property)
        {
            if (Strings.Compare(parameters[0], "0", false))
                return Files.Count.ToString();

            string name = GetName(parameters[0]);
            if (!Files.ContainsKey(name)) return String.Empty;

            // The property is lowercased, so ".FNAME" works. An unrecognised or empty property
            // returns the resolved name, which turns an index into its handle name.
            switch (property.ToLower())
            {
                case ".fname":
                    return Files[name].Filename;
                case ".pos":
                    // The current byte offset of the stream.
                    return Files[name].FileStream.Position.ToString();
                case ".eof":
                    if (Files[name].Eof)
                        return "1";
                    return "0";
                case ".err":
                    return Files[name].Error;
                // Finds the 1-based line number of the current position by rescanning from offset
                // 0, and restores the position afterwards.
                case ".line":
                    FileStreamItem fs = Files[name];
                    long currentPos = fs.FileStream.Position;
                    if (currentPos == 0)
                    {
                        return "1";
                    }
                    fs.FileStream.Seek(0, SeekOrigin.Begin);
                    int line = 1;
                    int d;
                    while ((d = fs.FileStream.ReadByte()) >= 0)
                    {
                        if (d == 10 || d == 13)
                        {
                            line++;
                            if (currentPos == fs.FileStream.Position)
                            {
                                break;
                            }
                            // The LF of a CR LF pair is consumed with the CR so the pair counts
                            // once. The peek is skipped when the CR is the last byte.
                            if (d == 13 && fs.FileStream.Position < fs.FileStream.Length)
                            {
                                int ch = fs.FileStream.ReadByte();
                                if (ch > -1 && ch != 10)
                                {
                                    fs.FileStream.Position--;
                                }
                            }
                        }
                        if (currentPos == fs.FileStream.Position)
                        {
                            break;
                        }
                    }
                    // The position is restored so asking for .line never moves the read point.
                    fs.FileStream.Position = currentPos;
                    return line.ToString();
            }
            return name;
        }

        /// <summary>
        /// Writes text or a binary variable at the stream's current position, overwriting bytes
        /// already there and advancing the position by the number written.
        /// </summary>
        internal static void Fwrite(string[] param, Script script, int line, string window, bool quiet)
        {
            Ferr = "0";
            int i = 1;
            bool hasNewLine = false;
            bool isBinary = false;

            byte[] buffer;

            // Flags are 'b' for binary-variable data and 'n' to add a line end.
            if (i < param.Length && !String.IsNullOrEmpty(param[i]) && param[i][0] == '-')
            {
                for (int j = 0; j < param[i].Length; j++)
                {
                    switch (param[i][j])
                    {
                        case 'b':
                            isBinary = true;
                            break;
                        case 'n':
                            hasNewLine = true;
                            break;
                    }
                }
                i++;
            }

            if (i >= param.Length)
            {
                Scripting.ShowScriptError(script, "/fwrite: " + Language.InsufficientParameters, line);
                return;
            }

            // Both the handle and at least one data word are required, and the handle must exist.
            string name = param[i]; i++;

            if (!Files.ContainsKey(name))
            {
                Scripting.ShowScriptError(script, String.Format("/fwrite: " + Language.NoSuchFile0, name), line);
                return;
            }

            if (i >= param.Length)
            {
                Scripting.ShowScriptError(script, "/fwrite: " + Language.InsufficientParameters, line);
                return;
            }

            if (isBinary)
            {
                // With -b, the next word must name one of the calling script's binary variables;
                // its Copy bytes are written and any further words are ignored.
                if (!script.BinaryVariables.ContainsKey(param[i]))
                {
                    Scripting.ShowScriptError(script, "/fwrite: " + Language.InvalidParameters, line);
                    return;
                }
                buffer = script.BinaryVariables[param[i]].Copy;
            }
            else
            {
                // Text is the remaining words joined by spaces, plus Environment.NewLine with -n,
                // encoded as UTF-8. "hi there" with -n is 10 bytes on Windows, where NewLine is CR
                // LF.
                buffer = Encoding.UTF8.GetBytes(String.Join(" ", param, i, param.Length - i) + (hasNewLine ? Environment.NewLine : String.Empty));
            }

            try
            {
                Files[name].FileStream.Write(buffer, 0, buffer.Length);
                // The message reports bytes written, not characters.
                Scripting.ClientMessage("/fwrite: " + String.Format(Language.Wrote0BytesTo1, buffer.Length, name), window, false, quiet);
            }
            catch (Exception e)
            {
                Scripting.ClientMessage("/fwrite: " + string.Format("error writing to {0}", name), window, false, quiet);
                Tools.SDebug("/fwrite: " + e.Message);
                Ferr = "1";
            }
        }

        /// <summary>
        /// Two modes. With a byte count and an &amp;variable, it reads raw bytes into that binary
        /// variable and returns how many were read. With the handle alone, it returns one decoded
        /// text line. A ".back" property reads backwards from the current position in either mode.
        /// </summary>
        internal static string Fread(Script script, int line, List<string> parameters, string property)
        {
            string name = GetName(parameters[0]);
            bool isBackp = Strings.Compare(property, ".back", true);
            // -1 marks line mode when only the handle is given.
            long numBytes = parameters.Count > 1 ? Num.ToLong(parameters[1], 0) : -1;

            // Rejects an unknown handle, a count with no variable, a negative count, and a third
            // word that doesn't start with '&' or is just "&". The Count == 2 test ensures
            // parameters[2] exists before it is read.
            if (!Files.ContainsKey(name) || parameters.Count == 2 || (parameters.Count > 1 && (numBytes < 0 || !parameters[2].StartsWith("&", StringComparison.Ordinal) || Strings.Compare(parameters[2], "&", false))))
            {
                Scripting.ShowScriptError(script, "$fread: " + Language.InvalidParameters, line);
                return String.Empty;
            }

            var line2 = new List<byte>();

            FileStreamItem fsItem = Files[name];
            if (fsItem.FileStream != null)
            {

                // The count is clamped to the file length. The loops below check it only after
                // adding a byte, so a count of 0 still reads one byte when one is available.
                if (numBytes >= fsItem.FileStream.Length)
                    numBytes = fsItem.FileStream.Length;

                if (parameters.Count > 1)
                {
                    int ch;
                    int i = 0;
                    if (isBackp) // Read backwards
                    {
                        // Backward byte read: each step reads one byte and seeks back two,
                        // stopping after the count or near the start. The stream is left just
                        // after the earliest byte read.
                        if (fsItem.FileStream.Position > 0)
                        {
                            fsItem.FileStream.Seek(-1, SeekOrigin.Current);
                            while ((ch = fsItem.FileStream.ReadByte()) >= 0)
                            {
                                line2.Insert(0, (byte)ch);

                                i++;
                                if (i >= numBytes || fsItem.FileStream.Position < 2)
                                    break;
                                fsItem.FileStream.Seek(-2, SeekOrigin.Current);
                            }
                        }
                    }
                    else // normal
                    {
                        while ((ch = fsItem.FileStream.ReadByte()) >= 0)
                        {
                            line2.Add((byte)ch);

                            i++;
                            if (i >= numBytes) break;
                        }
                    }
                    line2.Reverse();
                    // In byte mode, end of file means only that no bytes were read.
                    fsItem.Eof = line2.Count == 0;
                    Feof = fsItem.Eof ? "1" : "0";
                    string varName = parameters[2];
                    // The variable is created if the script doesn't have it, and its previous
                    // contents are replaced.
                    if (!script.BinaryVariables.ContainsKey(varName))
                        script.BinaryVariables.Add(varName, new UserVariable(varName));
                    script.BinaryVariables[varName].Bvalue.Clear();
                    script.BinaryVariables[varName].Bvalue.AddRange(line2);
                    return line2.Count.ToString();
                }

                if (isBackp) // Read backwards
                {
                    // Backward line read. Bytes are collected only after the first line end going
                    // back has been passed, and the walk stops at the next line end, leaving the
                    // stream just after it. In "ab\r\ncd\r\nef" at offset 8 it returns "cd" and
                    // leaves offset 4.
                    if (fsItem.FileStream.Position > 0)
                    {
                        bool foundLine = false;
                        fsItem.FileStream.Seek(-1, SeekOrigin.Current);
                        int ch;
                        int i = 0;
                        while ((ch = fsItem.FileStream.ReadByte()) >= 0)
                        {
                            i++;
                            if (ch == 10 || ch == 13)
                            {
                                if (foundLine) break;
                                // After an LF the preceding byte is examined. A CR there is
                                // consumed as part of the same line end; any other byte triggers a
                                // one-byte step back.
                                if (ch == 10 && fsItem.FileStream.Position > 1)
                                {
                                    fsItem.FileStream.Seek(-2, SeekOrigin.Current);
                                    int x = fsItem.FileStream.ReadByte();
                                    if (x > -1 && x != 13)
                                    {
                                        fsItem.FileStream.Seek(-1, SeekOrigin.Current);
                                    }
                                }
                                foundLine = true;
                            }
                            else if (foundLine)
                            {
                                line2.Insert(0, (byte)ch);
                            }

                            // Reaching the start clamps the position to 0, so the first line is
                            // returned whole.
                            if (fsItem.FileStream.Position < 2)
                            {
                                fsItem.FileStream.Position = 0;
                                break;
                            }
                            fsItem.FileStream.Seek(-2, SeekOrigin.Current);
                        }
                    }
                }
                else // normal
                {
                    int ch;
                    // Forward line read. Bytes up to the first CR or LF are returned without the
                    // line end, and the stream is left at the start of the next line.
                    while ((ch = fsItem.FileStream.ReadByte()) >= 0)
                    {
                        if (ch == 10 || ch == 13)
                        {
                            if (ch == 13)
                            {
                                // A CR that is the file's last byte ends the line without a peek;
                                // otherwise a non-LF byte after a CR is given back.
                                if (fsItem.FileStream.Position >= fsItem.FileStream.Length) break;
                                int next = fsItem.FileStream.ReadByte();
                                if (next > -1 && next != 10)
                                {
                                    fsItem.FileStream.Seek(-1, SeekOrigin.Current);
                                }
                            }
                            break;
                        }
                        line2.Add((byte)ch);
                    }
                }
            }

            try
            {
                // End of file is set only when the line was empty and the stream is at its end, so
                // a blank line in the middle of the file doesn't set it. A handle whose open
                // failed reports end of file.
                fsItem.Eof = line2.Count == 0 && (fsItem.FileStream == null || !(fsItem.FileStream.Position < fsItem.FileStream.Length));
            }
            catch { }
            Feof = fsItem.Eof ? "1" : "0";
            return Strings.DecodeString(line2.ToArray());
        }

        /// <summary>
        /// Returns everything from the current position to the end of the file as one decoded
        /// string, leaving the stream at end of file. Eof is set only when nothing was left to
        /// read.
        /// </summary>
        internal static string FreadEx(Script script, int line, List<string> parameters, string property)
        {
            string name = GetName(parameters[0]);

            if (!Files.ContainsKey(name))
            {
                Scripting.ShowScriptError(script, "$freadex: " + Language.InvalidParameters, line);
                return String.Empty;
            }

            var line2 = new List<byte>();
            FileStreamItem fsItem = Files[name];
            if (fsItem.FileStream != null)
            {
                int ch;
                while ((ch = fsItem.FileStream.ReadByte()) >= 0)
                {
                    line2.Add((byte)ch);
                }
            }
            try
            {
                fsItem.Eof = line2.Count == 0 && (fsItem.FileStream == null || !(fsItem.FileStream.Position < fsItem.FileStream.Length));
            }
            catch { }

            Feof = fsItem.Eof ? "1" : "0";
            return Strings.DecodeString(line2.ToArray());
        }

        /// <summary>
        /// Reads one byte and returns its value in decimal, for example "65" for 'A'. Eof and Feof
        /// become "1" when that byte was the last one. At end of file it returns an empty string.
        /// </summary>
        internal static string Fgetc(Script script, int line, List<string> parameters)
        {
            string name = GetName(parameters[0]);

            if (!Files.ContainsKey(name))
            {
                Scripting.ShowScriptError(script, Language.InvalidParameters, line);
                return String.Empty;
            }

            FileStreamItem fsItem = Files[name];
            if (fsItem.FileStream != null)
            {

                int ch;
                // The loop body returns on its first pass, so at most one byte is ever read.
                while ((ch = fsItem.FileStream.ReadByte()) >= 0)
                {
                    fsItem.Eof = fsItem.FileStream.Position >= fsItem.FileStream.Length;
                    Feof = fsItem.Eof ? "1" : "0";
                    return ch.ToString();
                }
                // Reached only when no byte was available; Eof then reflects whether the position
                // is at or past the end.
                fsItem.Eof = fsItem.FileStream.Position >= fsItem.FileStream.Length;
            }

            Feof = fsItem.Eof ? "1" : "0";
            return String.Empty;
        }

        /// <summary>
        /// Turns a numeric name into the key at that 1-based place in Files' enumeration order;
        /// with keys a and b, "2" gives "b". Out-of-range numbers come back unchanged, and a handle
        /// literally named with a number is found only when the index lookup misses.
        /// </summary>
        private static string GetName(string name)
        {
            if (Num.IsIntNumeric(name))
            {
                int number = Num.ToInt(name, 0);
                number -= 1;
                int count = 0;
                foreach (string key in Files.Keys)
                {
                    if (count == number)
                    {
                        name = key;
                        break;
                    }
                    count++;
                }
            }
            return name;
        }
    }
}
