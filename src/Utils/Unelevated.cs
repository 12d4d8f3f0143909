using System.Diagnostics;

namespace ZensaLix.Utils
{
    /// <summary>
    /// Starting a program without the administrator rights this process may have (/run -u), by
    /// asking Windows to run it at the basic user trust level.
    /// </summary>
    internal static class Unelevated
    {
        internal static void ExecuteProcessUnElevated(string fileName, string arguments, string workingDirectory)
        {
            var command = fileName.Qt() + (string.IsNullOrEmpty(arguments) ? string.Empty : " " + arguments);
            var startInfo = new ProcessStartInfo("runas.exe", "/trustlevel:0x20000 " + command.Replace("\"", "\\\"").Qt())
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            if (!string.IsNullOrEmpty(workingDirectory)) startInfo.WorkingDirectory = workingDirectory;
            Process.Start(startInfo);
        }
    }
}
