using System;
using System.IO;
using System.Windows.Forms;

namespace ZensaLix.GUI
{
    /// <summary>
    /// Folder picker used by the log browser and $sdir. It opens at InitialFolder, or at
    /// DefaultFolder when that folder does not exist, and gives the chosen folder in
    /// SelectedFolder.
    /// </summary>
    internal sealed class CustomFolderBrowserDialog : IDisposable
    {
        private readonly FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog { ShowNewFolderButton = true };

        /// <summary>
        /// The text shown above the folder tree.
        /// </summary>
        internal string Title { get; set; } = string.Empty;

        /// <summary>
        /// The folder the dialog opens at.
        /// </summary>
        internal string InitialFolder { get; set; } = string.Empty;

        /// <summary>
        /// The folder used when InitialFolder is empty or missing.
        /// </summary>
        internal string DefaultFolder { get; set; } = string.Empty;

        /// <summary>
        /// The folder chosen; empty until the dialog closes with OK.
        /// </summary>
        internal string SelectedFolder { get; private set; } = string.Empty;

        internal DialogResult ShowDialog(IWin32Window owner)
        {
            folderBrowserDialog.Description = Title;
            folderBrowserDialog.SelectedPath = !string.IsNullOrEmpty(InitialFolder) && Directory.Exists(InitialFolder)
                ? InitialFolder
                : DefaultFolder;

            var result = owner != null ? folderBrowserDialog.ShowDialog(owner) : folderBrowserDialog.ShowDialog();
            if (result == DialogResult.OK)
                SelectedFolder = folderBrowserDialog.SelectedPath;
            return result;
        }

        public void Dispose()
        {
            folderBrowserDialog.Dispose();
        }
    }
}
