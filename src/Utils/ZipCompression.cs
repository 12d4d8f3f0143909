/*
 * Implements the $zip identifier and the /zip command on top of System.IO.Compression. Zip works
 * directly on an archive, creating, listing, testing or extracting it synchronously according to a
 * letter flag; with a name pattern and optional index, it instead reports on background jobs held
 * in the shared Zipping table. ZipCmd parses switches and checks paths, then registers a ZipStruct
 * under a unique name and tells plugins the job started. It hands the job to ZipFiles, which runs
 * it on a background thread. When the thread ends, it marshals onto the main form to notify
 * plugins, fire matching ZIP or UNZIP script events with $zip and $ziperr, and remove the job from
 * Zipping.
 */
namespace ZensaLix.Utils
{
    using IRC.Client;
    using IRC.Scripting;
    using IRC.Scripting.Classes;
    using Options;
    using static Plugins.PluginControl;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Text.RegularExpressions;
    using System.Threading;

    internal static class ZipCompression
    {
        /// <summary>
        /// Chooses between two modes by argument shape. More than two parameters, or a non-numeric
        /// second parameter, means file mode: parameters[0] is an archive path and parameters[1] a
        /// flag string. Otherwise parameters[0] is a wildcard over job names and an optional
        /// numeric second parameter picks the match, e.g. $zip(job*, 2).
        /// </summary>
        internal static string Zip(List<string> parameters, Script script, int line, string property)
        {
            string file;
            // With a single parameter, or a numeric second one, this is false and control falls
            // through to the job lookup below.
            if (parameters.Count > 2 || (parameters.Count > 1 && !Num.IsIntNumeric(parameters[1])))
            {
                if (string.IsNullOrEmpty(parameters[0]))
                {
                    Scripting.ShowScriptError(script, "$zip: " + Language.InvalidParameters, line);
                    return string.Empty;
                }
                var zipFile = Files.FindPath(parameters[0]);
                // Flags are tested with IndexOf, so letters may appear in any order and combine
                // with o, e.g. "co". The c, l, t, e checks run in that order, so a string holding
                // several action letters uses the first in that list.
                var overwrite = parameters[1].IndexOf('o') > -1;
                if (parameters[1].IndexOf('c') > -1)
                {
                    if(parameters.Count < 3)
                    {
                        Scripting.ShowScriptError(script, "$zip: " + Language.InsufficientParameters, line);
                        return string.Empty;
                    }

                    var fileFolder = Files.FindPath(parameters[2]);
                    // The source may be either a file or a folder. It is tested before the
                    // destination, so a missing source is reported even when the archive name is
                    // already taken.
                    if(!File.Exists(fileFolder) && !Directory.Exists(fileFolder))
                    {
                        Scripting.ShowScriptError(script, "$zip: " + Language.InvalidParameters, line);
                        return string.Empty;
                    }

                    if(File.Exists(zipFile))
                    {
                        if (overwrite)
                        {
                            try
                            {
                                // A failed delete returns "0" rather than an error message, as
                                // with other I/O failures in this method.
                                File.Delete(zipFile);
                            }
                            catch { return "0"; }
                        }
                        else
                        {
                            Scripting.ShowScriptError(script, "$zip: " + string.Format(Language.File0AlreadyExists, zipFile), line);
                            return string.Empty;
                        }
                    }

                    // The archive is built under a fresh GUID name in the temp folder, so the
                    // destination path itself is only created by the final File.Move.
                    var tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

                    try
                    {
                        if (Directory.Exists(fileFolder))
                        {
                            // includeBaseDirectory is true, so entries carry the folder's own
                            // name: zipping C:\a\docs gives entries like docs/x.txt.
                            ZipFile.CreateFromDirectory(fileFolder, tempFile, CompressionLevel.Optimal, true);
                        }
                        else
                        {
                            using (var archive = ZipFile.Open(tempFile, ZipArchiveMode.Create))
                                archive.CreateEntryFromFile(fileFolder, Path.GetFileName(fileFolder), CompressionLevel.Optimal);
                        }

                        // File.Move throws if zipFile exists at this point, which is caught and
                        // reported as "0".
                        File.Move(tempFile, zipFile);
                        return "1";
                    }
                    catch
                    {
                        return "0";
                    }
                }
                else if (parameters[1].IndexOf('l') > -1)
                {
                    if (parameters.Count < 3)
                    {
                        Scripting.ShowScriptError(script, "$zip: " + Language.InsufficientParameters, line);
                        return string.Empty;
                    }

                    if (parameters.Count > 3)
                    {
                        Scripting.ShowScriptError(script, "$zip: " + Language.TooManyParameters, line);
                        return string.Empty;
                    }

                    if (!File.Exists(zipFile))
                    {
                        Scripting.ShowScriptError(script, "$zip: " + string.Format(Language.NoSuchFile0, zipFile), line);
                        return string.Empty;
                    }

                    // The third parameter is the 1-based entry number; 0 asks for the entry count
                    // instead.
                    var pos = Num.ToInt(Num.ExtractNumber(parameters[2]), 0);

                    try
                    {
                        using (var archive = ZipFile.Open(zipFile, ZipArchiveMode.Read))
                        {
                            int posIndex = 0;
                            // posIndex counts every entry in archive order. For pos 3, the third
                            // entry answers the property.
                            foreach (var entry in archive.Entries)
                            {
                                posIndex++;
                                // Entries whose names start with a slash, backslash or dot, or
                                // contain ..\ or ../ or a colon, make the whole call return "0".
                                // The check runs before the position test, so such an entry at or
                                // before pos, or anywhere when pos is 0, returns "0" instead of a
                                // result or a count.
                                if (entry.FullName.StartsWith("\\", StringComparison.Ordinal) || entry.FullName.StartsWith(".", StringComparison.Ordinal) || entry.FullName.StartsWith("/", StringComparison.Ordinal) || entry.FullName.IndexOf("..\\", StringComparison.Ordinal) > -1 || entry.FullName.IndexOf("../", StringComparison.Ordinal) > -1 || entry.FullName.IndexOf(":", StringComparison.Ordinal) > -1)
                                {
                                    return "0";
                                }

                                if(posIndex == pos)
                                {
                                    switch (property)
                                    {
                                        case ".mtime":
                                            // LastWriteTime is a DateTimeOffset; .DateTime drops
                                            // the offset before the value is turned into a Unix
                                            // time.
                                            return Date.DateToUnixTime(entry.LastWriteTime.DateTime).ToString();
                                        case ".size":
                                            return entry.Length.ToString();
                                        case ".csize":
                                            return entry.CompressedLength.ToString();
                                        default:
                                            // An unknown non-empty property breaks out of the
                                            // switch and the loop goes on. Nothing matches later,
                                            // so the call ends with an empty string.
                                            if (string.IsNullOrEmpty(property))
                                                return entry.FullName;
                                            break;
                                    }
                                }
                            }

                            // For pos 0, the loop ran to the end, so posIndex is the total entry
                            // count, e.g. "4" for four entries.
                            if (pos == 0)
                                return posIndex.ToString();
                        }
                    }
                    catch
                    {
                        // Any failure opening or reading the archive gives "0" for a count request
                        // and an empty string for an entry query.
                        return pos == 0 ? "0" : string.Empty;
                    }
                }
                else if (parameters[1].IndexOf('t') > -1)
                {
                    if (parameters.Count > 2)
                    {
                        Scripting.ShowScriptError(script, "$zip: " + Language.TooManyParameters, line);
                        return string.Empty;
                    }

                    if (!File.Exists(zipFile))
                    {
                        Scripting.ShowScriptError(script, "$zip: " + string.Format(Language.NoSuchFile0, zipFile), line);
                        return string.Empty;
                    }

                    ZipArchive archive;
                    try
                    {
                        // Success means the archive opened and its entry list could be enumerated;
                        // entry contents are not decompressed. Any exception from a damaged
                        // archive is caught and reported as "0".
                        using (archive = ZipFile.Open(zipFile, ZipArchiveMode.Read))
                        {
                            foreach (var entry in archive.Entries)
                            {
                                
                            }
                            return "1";
                        }
                    }
                    catch
                    {
                        return "0";
                    }
                }
                else if (parameters[1].IndexOf('e') > -1)
                {
                    if (parameters.Count < 3)
                    {
                        Scripting.ShowScriptError(script, "$zip: " + Language.InsufficientParameters, line);
                        return string.Empty;
                    }

                    if (!File.Exists(zipFile))
                    {
                        Scripting.ShowScriptError(script, "$zip: " + string.Format(Language.NoSuchFile0, zipFile), line);
                        return string.Empty;
                    }

                    var extractDir = Files.FindPath(parameters[2]);

                    // An existing target folder is only accepted with the o flag; a missing one is
                    // created below.
                    if (Directory.Exists(extractDir) && !overwrite)
                    {
                        Scripting.ShowScriptError(script, "$zip: folder exists", line);
                        return string.Empty;
                    }

                    if (!Directory.Exists(extractDir))
                    {
                        try
                        {
                            Directory.CreateDirectory(extractDir);
                        }
                        catch 
                        {
                            return "0";
                        }
                    }

                    try
                    {
                        using (var archive = ZipFile.Open(zipFile, ZipArchiveMode.Read))
                        {
                            foreach (var entry in archive.Entries)
                            {
                                var entryName = entry.FullName;
                                // Uses the same name test as the listing. Extraction stops with
                                // "0" at the first such entry, and files already written stay in
                                // place.
                                if (entryName.StartsWith("\\", StringComparison.Ordinal) || entryName.StartsWith(".", StringComparison.Ordinal) || entryName.StartsWith("/", StringComparison.Ordinal) || entryName.IndexOf("..\\", StringComparison.Ordinal) > -1 || entryName.IndexOf("../", StringComparison.Ordinal) > -1 || entryName.IndexOf(":", StringComparison.Ordinal) > -1)
                                {
                                    return "0";
                                }

                                var filePath = Path.Combine(extractDir, entryName);
                                var directoryName = Path.GetDirectoryName(filePath);

                                // An entry with an empty Name is a directory entry (its full name
                                // ends in a slash), so only its folder is created.
                                if (string.IsNullOrEmpty(entry.Name))
                                {
                                    try
                                    {
                                        Directory.CreateDirectory(directoryName);
                                    }
                                    catch { }
                                    continue;
                                }

                                if (!Directory.Exists(directoryName))
                                {
                                    // Parent folders are created on demand because a file entry
                                    // can appear before, or without, its directory entry.
                                    Directory.CreateDirectory(directoryName);
                                }

                                try
                                {
                                    // Overwriting is always on here; whether the folder could be
                                    // reused was already decided by the o flag above.
                                    entry.ExtractToFile(filePath, true);
                                }
                                catch { return "0"; }
                            }
                        }

                        return "1";
                    }
                    catch
                    {
                        return "0";
                    }
                }
                else
                {
                    Scripting.ShowScriptError(script, "$zip: " + Language.InvalidParameters, line);
                    return string.Empty;
                }

                return string.Empty;
            }

            // Job mode. index defaults to 1 and is replaced by the numeric second parameter when
            // present; index 0 asks for the number of matching jobs.
            var index = 1;
            if (parameters.Count == 2)
                index = Num.ToInt(parameters[1], 1);

            var filename = parameters[0];

            // parameters[0] is treated as a wildcard over job names, e.g. "zip*" matches jobs
            // named zip1 and zipBackup.
            Regex match = ZensaLix.Utils.RegexExt.MetaRegexExt.WildCard(filename, true);
            int foundIndex = 0;

            {
                // The keys are copied first; a finishing worker removes its own entry on the UI
                // thread. ContainsKey then skips any key that went away after the copy.
                var keys = new string[Zipping.Keys.Count];
                Zipping.Keys.CopyTo(keys, 0);

                foreach (var key in keys)
                {
                    if (Zipping.ContainsKey(key) && match.IsMatch(key))
                    {
                        // Matches are counted in key order, so index 2 picks the second matching
                        // job.
                        foundIndex++;
                        if (foundIndex == index)
                        {
                            switch (property.ToLower())
                            {
                                case ".name":
                                    return Zipping[key].Name;
                                // For zip jobs SourceFile is the input and ZipFile the archive;
                                // for unzip jobs ZipFile is the input archive and SourceFile the
                                // target folder. The .src and .dest branches swap accordingly.
                                case ".src":
                                    if (!Zipping[key].Unzip)
                                        return Zipping[key].SourceFile;
                                    return Zipping[key].ZipFile;
                                case ".dest":
                                    if (!Zipping[key].Unzip)
                                        return Zipping[key].ZipFile;
                                    return Zipping[key].SourceFile;
                                case ".ratio":
                                    if (Zipping[key].Unzip)
                                        return string.Empty;
                                    // Maps the level back to the digit accepted by ZipCmd's -l
                                    // switch: NoCompression is 0, Fastest is 1, and anything else
                                    // is 2. Unzip jobs have no level, so they return an empty
                                    // string.
                                    switch (Zipping[key].Compression)
                                    {
                                        case CompressionLevel.Fastest:
                                            return "1";
                                        case CompressionLevel.NoCompression:
                                            return "0";
                                        default:
                                            return "2";
                                    }
                                case ".unzip":
                                    return Zipping[key].Unzip ? "$true" : "$false";
                            }

                            // An unrecognised property falls back to the job name.
                            return Zipping[key].Name;
                        }
                    }
                }

                // A nonzero index that found no job returns an empty string. For example, with two
                // matching jobs and index 3, the result is empty.
                if (index != 0)
                    return string.Empty;

                return foundIndex.ToString();
            }
        }
     
        /// <summary>
        /// Starts, cancels or lists background zip jobs. Switches sit in parameters[1] when it
        /// begins with '-' (character 45): o overwrite, c cancel, l plus digits for the level, u
        /// unzip, i list. They are followed by the job name and two paths. For zipping, the first
        /// path is the source and the second the archive; for unzipping, the first is the archive
        /// and the second the target folder.
        /// </summary>
        internal static void ZipCmd(string[] param, string window, Script script, int line)
        {
            var parameters = Strings.SplitQuotes(string.Join(" ",param), true);

            var index = 1;
            var overwrite = false;
            var remove = false;
            var compression = 2;
            var unzip = false;
            var isInfoCheck = false;

            // Scanning starts at index 1, so parameters[0] is never read as a switch or a name.
            if (index < parameters.Count && !string.IsNullOrEmpty(parameters[index]) && parameters[index][0] == 45)
            {
                for (var p = 0; p < parameters[index].Length; p++)
                {
                    switch (parameters[index][p])
                    {
                        case 'o':
                            overwrite = true;
                            break;
                        case 'c':
                            remove = true;
                            break;
                        case 'l':
                            var cIndex = p + 1;
                            // The digits after l are read from the raw param array, not from the
                            // split parameters. For "-l0", p is 1, the scan stops past the "0",
                            // and the substring "0" gives compression 0. The digits are then
                            // visited again by the outer loop, where they match no case.
                            for (; cIndex < param[index].Length; cIndex++)
                            {
                                if (!char.IsDigit(param[index][cIndex]))
                                    break;
                            }

                            // With no digits after l the substring is empty. Any resulting value
                            // other than 0 or 1 maps to Optimal further down.
                            compression = Num.ToInt(param[index].Substring(p + 1, cIndex - (p + 1)), 2);
                            break;
                        case 'u':
                            unzip = true;
                            break;
                        case 'i':
                            isInfoCheck = true;
                            break;
                    }
                }
                index++;
            }

            if (isInfoCheck)
            {
                // Both branches increment, so count is the number of registered jobs of either
                // kind and the listing below prints every job. The u switch only changes the
                // labels.
                var count = 0;
                foreach (var key in Zipping.Keys)
                {
                    if (Zipping[key].Unzip)
                    {
                        count++;
                    } 
                    else count++;
                }

                if (count == 0)
                {
                    Scripting.ClientMessage("No open " + (unzip ? "unzips" : "zips"), window);
                    return;
                }

                Scripting.ClientMessage(string.Format("{0}:", "Open " + (unzip ? "unzips" : "zips")), window);

                foreach (var key in Zipping.Keys)
                {
                    if(unzip)
                        Scripting.ClientMessage(key + " ZipFile: " + Zipping[key].ZipFile + " Folder: " + Zipping[key].SourceFile, window);
                    else
                        Scripting.ClientMessage(key + " ZipFile: " + Zipping[key].ZipFile + " File/Folder: " + Zipping[key].SourceFile, window);
                }

                return;
            }

            // name
            if (index >= parameters.Count)
            {
                Scripting.ShowScriptError(script, "/zip: " + Language.InsufficientParameters, line);
                return;
            }

            var name = parameters[index];
            index++;

            if (remove)
            {
                // Cancelling needs an exact name; the lookup is case-insensitive because of the
                // dictionary's comparer.
                if (!Zipping.ContainsKey(name))
                {
                    Scripting.ShowScriptError(script, "/zip: " + string.Format("no such name '{0}'", name), line);
                    return;
                }

                try
                {
                    // Thread is null until the worker has started and stored itself, in which case
                    // no abort is attempted. Abort failures are ignored so the entry is still
                    // removed.
                    if (Zipping[name].Thread != null)
                        Zipping[name].Thread.Abort();
                }
                catch { }

                try
                {
                    // For zip jobs ZipFile is the destination archive. Unzip jobs leave the files
                    // they extracted so far.
                    if (!Zipping[name].Unzip)
                        File.Delete(Zipping[name].ZipFile);
                }
                catch { }

                // The lock matches the one the worker takes when it starts. Removing the entry
                // first makes a worker that has not yet started exit without doing anything.
                lock (Zipping)
                {
                    Zipping.Remove(name);
                }

                return;
            }

            // Names are unique in Zipping, so the Add calls below cannot meet a duplicate key
            // through this path.
            if (Zipping.ContainsKey(name))
            {
                Scripting.ShowScriptError(script, "/zip: " + string.Format(Language.Name0InUse, name), line);
                return;
            }

            // zip file
            if (index + 1 >= parameters.Count)
            {
                Scripting.ShowScriptError(script, "/zip: " + Language.InsufficientParameters, line);
                return;
            }

            var zipFile = Files.FindPath(parameters[index]);
            index++;

            var folderFile = Files.FindPath(parameters[index]);

            if (unzip)
            {
                if (!File.Exists(zipFile))
                {
                    Scripting.ShowScriptError(script, "/zip: " + string.Format(Language.NoSuchFile0, zipFile), line);
                    return;
                }

                // Unlike $zip's e flag, /zip -u does not create the target folder; it must already
                // exist.
                if (!Directory.Exists(folderFile))
                {
                    Scripting.ShowScriptError(script, "/zip: " + string.Format(Language.NoSuchFile0, folderFile), line);
                    return;
                }

                var entry = new ZipStruct
                {
                    Name = name,
                    Unzip = true,
                    ZipFile = zipFile,
                    SourceFile = folderFile,
                    Overwrite = overwrite
                };

                lock (Zipping)
                {
                    Zipping.Add(name, entry);
                }
                PluginHostv2.SendZipDecompressStart(name, zipFile, folderFile);
                // Unzip
                ZipFiles(name, entry);
            }
            else
            {
                // In zip mode the first path is the source, which may be a file or a folder.
                if (!File.Exists(zipFile) && !Directory.Exists(zipFile))
                {
                    Scripting.ShowScriptError(script, "/zip: " + string.Format(Language.NoSuchFile0, zipFile), line);
                    return;
                }

                // Only the destination's parent folder must exist. A root path gives a null
                // directory name, which fails this check.
                var dir = Path.GetDirectoryName(folderFile);
                if (!Directory.Exists(dir))
                {
                    Scripting.ShowScriptError(script, "/zip: " + string.Format(Language.NoSuchFile0, dir), line);
                    return;
                }

                // An existing archive is deleted up front only with -o; otherwise the command
                // stops before registering anything.
                if (File.Exists(folderFile))
                {
                    if (!overwrite)
                    {
                        Scripting.ShowScriptError(script, "/zip: " + string.Format(Language.File0AlreadyExists, folderFile), line);
                        return;
                    }

                    try
                    {
                        File.Delete(folderFile);
                    }
                    catch
                    {
                        Scripting.ShowScriptError(script, "/zip: " + string.Format(Language.CouldNotOverwriteFile0, folderFile), line);
                        return;
                    }
                }

                // The -l digit maps as 0 to NoCompression, 1 to Fastest and any other value to
                // Optimal, e.g. -l5 gives Optimal.
                var zipComp = CompressionLevel.Optimal;
                if (compression == 0)
                    zipComp = CompressionLevel.NoCompression;
                else if (compression == 1)
                    zipComp = CompressionLevel.Fastest;

                // The fields are filled crosswise: ZipFile receives the destination archive
                // (folderFile) and SourceFile the source path (zipFile).
                var entry = new ZipStruct
                {
                    Name = name,
                    Unzip = false,
                    ZipFile = folderFile,
                    SourceFile = zipFile,
                    Compression = zipComp
                };

                lock (Zipping)
                {
                    Zipping.Add(name, entry);
                }
                PluginHostv2.SendZipCompressStart(name, folderFile, zipFile, (int)zipComp);
                //Zip
                ZipFiles(name, entry);
            }
        }

        /// <summary>
        /// Runs one job on a new background thread. The thread extracts or builds the archive,
        /// collects the first error message, then hands completion work to the UI thread. That work
        /// removes the job from Zipping.
        /// </summary>
        private static void ZipFiles(string name, ZipStruct zipStruct)
        {
            Thread thread = null;
            thread = new Thread(delegate()
            {
                lock (Zipping)
                {
                    // If the job was cancelled and removed before the thread got here, it exits
                    // without working or sending any end notification.
                    if (!Zipping.ContainsKey(name))
                    {
                        // Should not happen
                        return;
                    }
                }
                // Stored so that /zip -c can abort this thread. The closure reads the local
                // variable, which has been assigned before Start is called.
                zipStruct.Thread = thread;
                var error = string.Empty;

                var tempFile = string.Empty;

                try
                {
                    if (zipStruct.Unzip)
                    {
                        using (var archive = ZipFile.Open(zipStruct.ZipFile, ZipArchiveMode.Read))
                        {
                            foreach (var entry in archive.Entries)
                            {
                                var entryName = entry.FullName;
                                if (entryName.StartsWith("\\", StringComparison.Ordinal) || entryName.StartsWith(".", StringComparison.Ordinal) || entryName.StartsWith("/", StringComparison.Ordinal) || entryName.IndexOf("..\\", StringComparison.Ordinal) > -1 || entryName.IndexOf("../", StringComparison.Ordinal) > -1 || entryName.IndexOf(":", StringComparison.Ordinal) > -1)
                                {
                                    // Unsafe entry names are skipped silently here, whereas $zip's
                                    // e flag stops at them.
                                    continue;
                                }
                                    
                                var filePath = Path.Combine(zipStruct.SourceFile, entryName);
                                var directoryName = Path.GetDirectoryName(filePath);

                                if (string.IsNullOrEmpty(entry.Name))
                                {
                                    try
                                    {
                                        Directory.CreateDirectory(directoryName);
                                    }
                                    catch { }
                                    continue;
                                }

                                if (!Directory.Exists(directoryName))
                                {
                                    Directory.CreateDirectory(directoryName);
                                }

                                try
                                {
                                    // Without Overwrite, files that already exist are left as they
                                    // are and no error is recorded.
                                    if (!File.Exists(filePath))
                                    {
                                        entry.ExtractToFile(filePath);
                                    }
                                    else if (zipStruct.Overwrite)
                                    {
                                        entry.ExtractToFile(filePath, true);
                                    }
                                }
                                catch(Exception e)
                                {
                                    // On a failed extraction the partly written file is deleted,
                                    // the message becomes the job's error, and the rest of the
                                    // archive is skipped.
                                    try
                                    {
                                        File.Delete(filePath);
                                    }
                                    catch { }

                                    error = e.Message;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // As in $zip, the archive is written to a temp GUID name and moved into
                        // place only after it is complete.
                        tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

                        if (Directory.Exists(zipStruct.SourceFile))
                        {
                            // includeBaseDirectory is false here, so zipping C:\a\docs gives
                            // entries like x.txt, while $zip's c flag gives docs/x.txt.
                            ZipFile.CreateFromDirectory(zipStruct.SourceFile, tempFile, zipStruct.Compression, false);
                        }
                        else
                        {
                            using (var archive = ZipFile.Open(tempFile, ZipArchiveMode.Create))
                                archive.CreateEntryFromFile(zipStruct.SourceFile, Path.GetFileName(zipStruct.SourceFile), zipStruct.Compression);
                        }

                        // The destination was checked in ZipCmd, but if a file has appeared there
                        // since, Move throws and the catch below deletes the temp archive.
                        File.Move(tempFile, zipStruct.ZipFile);
                    }
                }
                catch(Exception e)
                {
                    // Finish Fail
                    if (!zipStruct.Unzip)
                    {
                        try
                        {
                            // Only zip jobs create a temp file; unzip jobs leave tempFile empty
                            // and skip this.
                            File.Delete(tempFile);
                        }
                        catch { }
                    }
                    error = e.Message;
                }

                // Finish Common
                Options.MainForm.Invoke(new System.Windows.Forms.MethodInvoker(delegate
                {
                    // This delegate runs on the UI thread through Invoke, which blocks the worker
                    // until it returns. Plugin notification, script events and the removal from
                    // Zipping therefore happen there, in that order. error stays empty on success.
                    if (zipStruct.Unzip)
                    {
                        PluginHostv2.SendZipDecompressEnd(name, zipStruct.ZipFile, zipStruct.SourceFile, error);
                    }
                    else
                    {
                        PluginHostv2.SendZipCompressEnd(name, zipStruct.ZipFile, zipStruct.SourceFile, (int)zipStruct.Compression, error);
                    }

                    if (Scripting.Events)
                    {
                        var event_ran = string.Empty;
                        var eventtype = zipStruct.Unzip ? "UNZIP" : "ZIP";
                        // TriggerParams[1] must name the event type (ZIP or UNZIP) and
                        // TriggerParams[2] holds the pattern tested against the job name.
                        for (var i = 0; i < Scripting.OnEvents.Count; i++)
                        {
                            var coreEvent = Scripting.OnEvents[i];
                            // An event is skipped when its FullPath equals that of the event that
                            // last ran, so several matching events from the same script in a row
                            // fire only once.
                            if (!Strings.Compare(event_ran, coreEvent.FullPath, true) && coreEvent.TriggerParams != null &&
                                Strings.Compare(coreEvent.TriggerParams[1], eventtype, true) &&
                                Grouping.CheckGroup(coreEvent))
                            {
                                string groupulevel;
                                // The level in TriggerParams[0] is checked against the mask !*@*.
                                // The level returned is exposed to the script as $ulevel.
                                if (!UserAccessLevels.CheckAccessLevel(coreEvent.TriggerParams[0], "!*@*", out groupulevel))
                                    continue;

                                // The pattern is compiled as a regular expression when the event
                                // is flagged Regex, and as a wildcard otherwise.
                                var eventRegex = coreEvent.Regex ? new ZensaLix.Utils.RegexExt.MetaRegexExt(coreEvent.TriggerParams[2]) : new ZensaLix.Utils.RegexExt.MetaRegexExt(coreEvent.TriggerParams[2], true);
                                if (coreEvent.Regex)
                                    RegularExp.MetaRegexExt = eventRegex;
                                if (eventRegex.ValidRegex && eventRegex.Matches(name).Count > 0)
                                {
                                    event_ran = coreEvent.FullPath;
                                    var extraLocalIdentifiers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                                    {
                                        {"$ulevel", groupulevel},
                                        {"$clevel", coreEvent.TriggerParams[0].TrimStart('+')},
                                        { "$zip", name },
                                        { "$ziperr", error },
                                    };

                                    // The id passed is 0 once EventId reaches long.MaxValue - 1;
                                    // otherwise the counter is incremented first, so ++ never
                                    // overflows.
                                    Scripting.OnEvent(new Script(coreEvent), eventtype, Scripting.EventId == long.MaxValue - 1 ? 0 : ++Scripting.EventId, string.Empty, null, null, null,
                                                                        WindowControl.SelectedWindow, new string[0], new string[0], new string[0], new string[0], new string[0],
                                                                        new string[0], extraLocalIdentifiers, new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase),
                                                                        new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase), new List<string>(),
                                                                        new List<Scripting.Calias>(), new List<IRC.Core.ModeParser.ModesStruct>(), null, null,
                                                                        false, doRunAfter: true, errorMsg: string.Empty);
                                }
                            }
                        }
                    }
                    lock (Zipping)
                    {
                        // The entry may already be gone if /zip -c removed it while the worker was
                        // finishing.
                        if(Zipping.ContainsKey(name))
                            Zipping.Remove(name);
                    }
                }));
            });

            // A background thread does not keep the process alive if the application closes during
            // a long job.
            thread.IsBackground = true;
            thread.Name = "ZipThread " + name;
            thread.Start();
        }

        /// <summary>
        /// One job's state, shared between ZipCmd, the worker and $zip. The meaning of ZipFile and
        /// SourceFile depends on Unzip, as set up in ZipCmd.
        /// </summary>
        internal class ZipStruct
        {
            internal string Name = string.Empty;
            internal bool Unzip;
            internal string ZipFile = string.Empty;
            internal string SourceFile = string.Empty;
            /// <summary>
            /// Used only by unzip jobs, to decide whether existing files are replaced.
            /// </summary>
            internal bool Overwrite;
            /// <summary>
            /// Used only by zip jobs; unzip entries keep the default value.
            /// </summary>
            internal CompressionLevel Compression;
            /// <summary>
            /// Set by the worker when it starts and read by /zip -c to abort it.
            /// </summary>
            internal Thread Thread;
        }

        /// <summary>
        /// Keyed by job name, case-insensitive. It is written from the UI thread, including when
        /// workers finish, under a lock on itself, because a starting worker reads it under that
        /// lock.
        /// </summary>
        internal static Dictionary<string, ZipStruct> Zipping = new Dictionary<string, ZipStruct>(StringComparer.OrdinalIgnoreCase);
    }
}
