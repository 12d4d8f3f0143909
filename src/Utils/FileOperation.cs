using System;
using System.Globalization;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace ZensaLix.Utils
{
    /// <summary>
    /// Deleting files and folders so they can be got back: to the Recycle Bin on Windows, to the
    /// desktop trash (the freedesktop.org trash folder) elsewhere.
    /// </summary>
    internal static class FileOperation
    {
        /// <summary>
        /// Moves a file or folder to the Recycle Bin or trash. Returns false when it cannot.
        /// </summary>
        internal static bool MoveToRecycleBin(string path)
        {
            try
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    MoveToTrash(path);
                }
                else if (Directory.Exists(path))
                {
                    // A path that is neither a folder nor a file falls through to DeleteFile,
                    // which throws, so the method returns false.
                    FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                }
                else
                {
                    FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception from any branch is logged and turned into false.
                Tools.SDebug("MoveToRecycleBin: " + e.Message);
                return false;
            }
        }

        private static void MoveToTrash(string path)
        {
            // The path is made absolute so that the Path= line in the .trashinfo file is absolute.
            path = Path.GetFullPath(path);
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // If XDG_DATA_HOME is unset or empty, the trash falls back to ~/.local/share.
            if (string.IsNullOrEmpty(dataHome))
            {
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".local", "share");
            }
            var trash = Path.Combine(dataHome, "Trash");
            var filesFolder = Path.Combine(trash, "files");
            var infoFolder = Path.Combine(trash, "info");
            // CreateDirectory does nothing for folders that already exist.
            Directory.CreateDirectory(filesFolder);
            Directory.CreateDirectory(infoFolder);

            // A trailing separator is trimmed so that a folder path yields its own name rather
            // than an empty one.
            var name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
            var trashName = name;
            // A name that clashes gets a number inserted before its extension: report.txt, then
            // report.2.txt, then report.3.txt.
            for (var i = 2; File.Exists(Path.Combine(filesFolder, trashName)) || Directory.Exists(Path.Combine(filesFolder, trashName)); i++)
            {
                trashName = Path.GetFileNameWithoutExtension(name) + "." + i + Path.GetExtension(name);
            }
            // The info file is named after the entry in files plus ".trashinfo" and is written
            // before the move. DeletionDate is local time, formatted with invariant culture so the
            // locale cannot change the digits or separators.
            File.WriteAllText(Path.Combine(infoFolder, trashName + ".trashinfo"),
                "[Trash Info]\nPath=" + Uri.EscapeUriString(path) + "\nDeletionDate=" +
                DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "\n");
            var target = Path.Combine(filesFolder, trashName);
            if (Directory.Exists(path))
            {
                Directory.Move(path, target);
            }
            else
            {
                File.Move(path, target);
            }
        }
    }
}
