/*
 * Starts the client by parsing -ConfigFolder and -cmd arguments, replacing the executable when
 * launched as upp.exe, and handing irc, ircs, irc6, ircs6 or xdcc links to a running copy of the
 * same executable through WM_COPYDATA. It then picks a writable settings folder, deletes plugin
 * API DLLs whose file version differs from the expected one, and installs assembly-resolve and
 * exception handlers before running MainForm. Main returns early after an update relaunch, after
 * links are handed to another instance, or when a settings folder cannot be created or an API file
 * cannot be deleted. confDir and hasWriteAccess are assigned only in Main and are read elsewhere
 * through ConfDir and HasWriteAccess. CurrentDomainAssemblyResolve writes the two API DLLs into
 * confDir, so the folder must be settled before Application.Run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Management;
using ZensaLix.GUI;
using ZensaLix.Plugins;
using ZensaLix.Plugins.Interfaces;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix
{
    /// <summary>
    /// Holds the settings folder and write-access flag that Main settles at startup, plus the
    /// update, hand-off and error-reporting helpers Main uses.
    /// </summary>
    internal static class Program
    {

        /// <summary>
        /// Defaults to the program folder. Main may replace it with -ConfigFolder or
        /// LocalApplicationData\ZensaLix.
        /// </summary>
        private static string confDir = Application.StartupPath;
        /// <summary>
        /// Read-only outside this class, so the folder chosen at startup stays fixed for the rest
        /// of the run.
        /// </summary>
        internal static string ConfDir
        {
            get { return confDir; }
        }

        /// <summary>
        /// Starts as true and is overwritten by the write tests in Main; on every path that reaches
        /// MainForm, the last test run was on the program folder.
        /// </summary>
        private static bool hasWriteAccess = true;
        internal static bool HasWriteAccess
        {
            get { return hasWriteAccess; }
        }

        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Set when any argument is an IRC or XDCC link; it decides whether Main tries to pass
            // the command line to an already running instance.
            bool shouldConnect = false;
            bool updateComplete = false;
            // Element 0 is the program path. The upp.exe branch rewrites it before passing the
            // array to Restart Manager.
            string[] cmdArgs = Environment.GetCommandLineArgs();
            for (int arg = 0; arg < cmdArgs.Length; arg++)
            {
                // The name test uses the argument with surrounding whitespace and trailing NUL
                // characters removed. The -cmd test below uses the raw argument.
                string nextArg = cmdArgs[arg].Trim().TrimEnd(new[] { '\0' });
                // The length check makes a trailing -ConfigFolder with no value fall through to
                // the next test instead of reading past the array.
                if (nextArg.Compare("-ConfigFolder", (true)) && arg + 1 < cmdArgs.Length)
                {
                    arg++;
                    // The value is passed through Files.FindPath with the program folder as the
                    // base. An empty result leaves confDir at its default.
                    nextArg = Files.FindPath(Application.StartupPath, cmdArgs[arg].Trim().NoQt());
                    if (!string.IsNullOrEmpty(nextArg))
                    {
                        try
                        {
                            // If the folder cannot be created, the empty catch keeps the previous
                            // confDir and startup continues.
                            if (!Directory.Exists(nextArg)) Directory.CreateDirectory(nextArg);
                            confDir = nextArg;
                        }
                        catch
                        {
                        }
                    }
                }
                else if (cmdArgs[arg].Compare("-cmd", (true)) && arg + 1 < cmdArgs.Length)
                {
                    arg++;
                    // Each -cmd value is queued for MainForm to run. Several -cmd pairs add
                    // several entries, in command-line order.
                    MainForm.RunCmdStart.Add(cmdArgs[arg].NoQt());
                }
            }

            // Started as upp.exe, this process is the downloaded update. It replaces ZensaLix.exe
            // with a copy of itself, relaunches it and exits. If replacement fails, startup
            // continues as upp.exe.
            if (Path.GetFileName(Environment.GetCommandLineArgs()[0]).Compare("upp.exe", true))
            {
                Sysinfo.SetVersion();
                string oldFile = Files.Combine(Application.StartupPath, "ZensaLix.exe");
                // Every command-line argument is later registered with Restart Manager as a file,
                // so element 0 must name ZensaLix.exe to find the processes holding that executable
                // open.
                cmdArgs[0] = cmdArgs[0].Replace("upp.exe", "ZensaLix.exe");

                // Used to skip this process, since the updater itself is one of the processes
                // matched.
                Process currentProcess = Process.GetCurrentProcess();
                try
                {
                    // Close all other processes using the files we want to update
                    try
                    {
                        // Arguments after element 0 are registered as files too, so processes
                        // holding those paths are also asked to close.
                        IEnumerable<Process> processes = GetProcessesUsingFiles(cmdArgs);
                        foreach (Process proc in processes)
                        {
                            if (proc.Id != currentProcess.Id)
                            {
                                // CloseMainWindow only asks a process to close. WaitForExit then
                                // allows up to 120000 ms (two minutes) per process, and a process
                                // that stays open does not stop the loop.
                                proc.CloseMainWindow();
                                proc.WaitForExit(120000);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Fallback when Restart Manager fails: scan every process and match its
                        // main module path to ZensaLix.exe.
                        try
                        {
                            Process[] processes = Process.GetProcesses();
                            for (int i = 0; i < processes.Length; i++)
                            {
                                try
                                {
                                    if (processes[i].Id == currentProcess.Id) continue;
                                    // Reading MainModule can throw for processes this one cannot
                                    // inspect. The catch skips such processes instead of ending
                                    // the scan.
                                    if (!processes[i].MainModule.FileName.Compare(oldFile, true)) continue;
                                }
                                catch
                                {
                                    continue;
                                }
                                processes[i].CloseMainWindow();
                                processes[i].WaitForExit(120000);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Allows 30 attempts with a one-second pause after each failure, so the copy
                    // keeps retrying for roughly 30 seconds while the old executable is still
                    // locked.
                    int retryCount = 30;
                    while (!updateComplete && retryCount > 0)
                    {
                        try
                        {
                            // File.Copy here does not overwrite, so the old ZensaLix.exe must be
                            // deleted first or the copy would throw.
                            if (File.Exists(oldFile)) File.Delete(oldFile);

                            File.Copy(Files.Combine(Application.StartupPath, "upp.exe"),
                                Files.Combine(Application.StartupPath, "ZensaLix.exe"));
                            updateComplete = true;
                            break;
                        }
                        catch (Exception)
                        {
                            Thread.Sleep(1000);
                        }
                        finally
                        {
                            // Runs on every pass, including the successful one that breaks out, so
                            // at most 30 attempts are made.
                            retryCount--;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Only errors outside the retry loop reach here. The message is shown and
                    // startup then continues as upp.exe.
                    MessageBox.Show(exc.Message + Environment.NewLine + exc.StackTrace);
                    updateComplete = false;
                }
                if (updateComplete)
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.UseShellExecute = true;
                    startInfo.WorkingDirectory = Application.StartupPath;
                    startInfo.FileName = "ZensaLix.exe";
                    // FormatArgs drops the program path from the command line, so ZensaLix.exe
                    // receives only the arguments upp.exe was given.
                    startInfo.Arguments = FormatArgs().Trim(new[] { ' ' });
                    Process.Start(startInfo);
                    // The updater exits once the new executable has been launched.
                    return;
                }
            }

            // Holding Shift while the program starts sets BlockAutoConnect, which stops the link
            // check below from turning on AutoConnect.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift) Options.Options.BlockAutoConnect = true;
            for (int i = 0; i < cmdArgs.Length; i++)
            {
                // Matching any one argument is enough; the loop stops at the first link found.
                if (cmdArgs[i].StartsWith("irc://", StringComparison.OrdinalIgnoreCase) ||
                    cmdArgs[i].StartsWith("ircs://", StringComparison.OrdinalIgnoreCase) ||
                    cmdArgs[i].StartsWith("irc6://", StringComparison.OrdinalIgnoreCase) ||
                    cmdArgs[i].StartsWith("ircs6://", StringComparison.OrdinalIgnoreCase) ||
                    cmdArgs[i].StartsWith("xdcc://", StringComparison.OrdinalIgnoreCase)) {
                    shouldConnect = true;
                    if (!Options.Options.BlockAutoConnect) Options.Options.AutoConnect = true;
                    break;
                }
            }

            if (shouldConnect)
            {
                // check to see if any other instance is running where we can pass the args to initiate a connect
                Process tempCurProcess = Process.GetCurrentProcess();
                // Matching on process name alone could include other programs with the same name,
                // so the loop below also compares the full executable paths.
                Process[] otherProcs = Process.GetProcessesByName(tempCurProcess.ProcessName);
                if (otherProcs.Length > 1)
                {
                    foreach (Process t in otherProcs)
                    {
                        // Only another process running the exact same executable file receives the
                        // command line.
                        if (t.Id != tempCurProcess.Id &&
                            t.MainModule.FileName.Compare(tempCurProcess.MainModule.FileName, true))
                        {
                            List<IntPtr> windowsToSend = new List<IntPtr>();
                            IntPtr mainHandle = t.MainWindowHandle;
                            // A zero main window handle means no main window was found. The
                            // process's thread windows whose titles start with "ZensaLix" are used
                            // instead.
                            if (mainHandle.ToInt32() == 0)
                            {
                                windowsToSend = GetProcessWindows(t.Id);
                            }
                            else
                            {
                                windowsToSend.Add(mainHandle);
                            }

                            // If the other instance has no window to message, this process does
                            // not return and starts as a new instance.
                            if (windowsToSend.Count != 0)
                            {
                                // The full raw command line, program path included, is sent so the
                                // receiving instance can parse the links itself.
                                string cmdArgsLine = Environment.CommandLine;
                                for (int i = 0; i < windowsToSend.Count; i++)
                                {
                                    NativeMethods.Copydatastruct cds;
                                    cds.dwData = windowsToSend[i]; // Set to the other window handle
                                    // ANSI byte count plus one includes the terminating NUL that
                                    // StringToHGlobalAnsi appends.
                                    cds.cbData = System.Text.Encoding.Default.GetByteCount(cmdArgsLine) + 1;
                                    // The string and the structure live in unmanaged memory so the
                                    // receiving process can read them through WM_COPYDATA.
                                    cds.lpData = Marshal.StringToHGlobalAnsi(cmdArgsLine);
                                    IntPtr ptrCds = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
                                    Marshal.StructureToPtr(cds, ptrCds, true);
                                    // SendMessage does not return until the target window has
                                    // handled the message, so both buffers can be freed right
                                    // after it.
                                    NativeMethods.SendMessage(windowsToSend[i], NativeMethods.WM_COPYDATA,
                                        new IntPtr(434343),
                                        ptrCds);
                                    Marshal.FreeHGlobal(cds.lpData);
                                    Marshal.FreeHGlobal(ptrCds);
                                }
                                // Main returns after the first matching process that had at least
                                // one window, so other running copies are not messaged.
                                return;
                                // exit if current instance to let other come to the front, if cannot find window, start new instance anyway
                            }
                        }
                    }
                }
            }

            try
            {
                // GetAccessControl throws when the folder's security cannot be read (Mono has none
                // to read: it is asked only on Windows). After that, writing and deleting a probe
                // file tests actual write access.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) Directory.GetAccessControl(confDir);
                // Both the security read and the probe file must succeed for the folder to count
                // as writable. Either failure falls to a catch that sets false.
                hasWriteAccess = true;
                try
                {
                    string tempFile = Files.Combine(confDir, "testwriteaccess.exe");
                    File.Create(tempFile).Close();
                    if (File.Exists(tempFile)) File.Delete(tempFile);
                    hasWriteAccess = true;
                }
                catch (UnauthorizedAccessException)
                {
                    hasWriteAccess = false;
                }
                catch (Exception)
                {
                    hasWriteAccess = false;
                }
            }
            catch (UnauthorizedAccessException)
            {
                hasWriteAccess = false;
            }
            catch (Exception)
            {
                hasWriteAccess = false;
            }

            // Without write access, settings move to LocalApplicationData\ZensaLix. If that cannot
            // be created, startup stops with an error.
            if (!hasWriteAccess)
            {
                // The fallback replaces any folder given by -ConfigFolder as well as the program
                // folder.
                confDir = Files.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "ZensaLix");
                if (!Directory.Exists(ConfDir))
                {
                    try
                    {
                        Directory.CreateDirectory(ConfDir);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(string.Format(Language.CouldNotCreateConfigFolder, e.Message),
                            Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Application.Exit is called before Application.Run starts, so the return
                        // right after it is what actually ends startup.
                        Application.Exit();
                        return;
                    }
                }
            }

            // When settings live elsewhere, the program folder is tested again. This keeps
            // HasWriteAccess about the folder that holds the executable, not the settings folder.
            if (!ConfDir.Compare(Application.StartupPath, true))
            {
                try
                {
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT) Directory.GetAccessControl(Application.StartupPath);
                    hasWriteAccess = true;
                    try
                    {
                        string tempFile = Files.Combine(Application.StartupPath, "testwriteaccess.exe");
                        File.Create(tempFile).Close();
                        if (File.Exists(tempFile)) File.Delete(tempFile);
                        hasWriteAccess = true;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        hasWriteAccess = false;
                    }
                    catch (Exception)
                    {
                        hasWriteAccess = false;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    hasWriteAccess = false;
                }
                catch (Exception)
                {
                    hasWriteAccess = false;
                }
            }

            // check if an old api file exists to ensure it is updated
            try
            {
                string apiFile = Path.Combine(ConfDir, "ZensaLix.Plugins.Api.dll");
                if (File.Exists(apiFile) && FileVersionInfo.GetVersionInfo(apiFile).FileVersion != "1.8.0.0")
                {
                    try
                    {
                        File.Delete(apiFile);
                    }
                    catch (Exception delEx)
                    {
                        // Startup stops if the stale file cannot be deleted, since loading it
                        // would bring in the wrong API version.
                        MessageBox.Show("ZensaLix was unable to update the API file, please try restart ZensaLix, if that doesn't help, please close ZensaLix and manually delete the file " + apiFile + Environment.NewLine + Environment.NewLine + delEx.Message, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Application.Exit();
                        return;
                    }
                }
            }
            catch (Exception)
            {
            }

            // check if an old v2 api file exists to ensure it is updated
            try
            {
                string apiFile = Path.Combine(ConfDir, "ZensaLix.Plugins.ApiV2.dll");
                if (File.Exists(apiFile) && FileVersionInfo.GetVersionInfo(apiFile).FileVersion !=
                    "2.0.1.7")
                {
                    try
                    {
                        File.Delete(apiFile);
                    }
                    catch (Exception delEx)
                    {
                        MessageBox.Show("ZensaLix was unable to update the API file, please try restart ZensaLix, if that doesn't help, please close ZensaLix and manually delete the file " + apiFile + Environment.NewLine + Environment.NewLine + delEx.Message, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Application.Exit();
                        return;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Registered before MainForm is constructed, so references to libraries carried as
            // embedded resources resolve through CurrentDomainAssemblyResolve.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
            Application.ThreadException += ApplicationThreadException;
            // CatchException routes UI-thread exceptions to ApplicationThreadException instead of
            // ending the process. WinForms requires this setting before any window exists.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // Covers exceptions on threads other than the UI message loop, which ThreadException
            // does not receive.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

            Application.EnableVisualStyles();
            // WinForms requires this call before the first window is created, so it stays just
            // ahead of Application.Run.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        internal static string FormatArgs()
        {
            string cmd = Environment.CommandLine;
            if (cmd.StartsWith("\"", StringComparison.Ordinal) && cmd.Length > 1)
            {
                // For a quoted path, the search starts at index 1 to find the closing quote.
                // Without one, the command line is returned unchanged.
                int quotePos = cmd.IndexOf("\"", 1, StringComparison.Ordinal);
                if (quotePos != -1) cmd = cmd.Substring(quotePos + 1).TrimStart();
            }
            else
            {
                int spacePos = cmd.IndexOf(" ", StringComparison.Ordinal);
                // For an unquoted path, everything up to the first space is dropped. With no space
                // at all, the whole command line is returned.
                if (spacePos != -1) cmd = cmd.Substring(spacePos + 1).TrimStart();
            }

            return cmd;
        }

        /// <summary>
        /// Asks the Windows Restart Manager which processes hold the given files open. Processes
        /// that exit before they are looked up are left out.
        /// </summary>
        internal static IEnumerable<Process> GetProcessesUsingFiles(ICollection<string> filePaths)
        {
            uint handle;
            List<Process> processes = new List<Process>();
            // Restart Manager needs a session key string, and a fresh GUID in "N" form (32 hex
            // digits) gives each call its own session.
            NativeMethods.RmStartSession(out handle, 0, Guid.NewGuid().ToString("N"));

            try
            {
                string[] resources = new string[filePaths.Count];
                filePaths.CopyTo(resources, 0);

                // Only files are registered; the application and service arguments are passed as
                // zero and null.
                NativeMethods.RmRegisterResources(handle, (uint)resources.Length, resources, 0, null, 0, null);

                uint pnProcInfo;
                uint lpdwRebootReasons = 0;
                uint procInfoCount = 0;
                // The first call passes an empty buffer, so when processes exist it returns
                // ERROR_MORE_DATA with the needed count in pnProcInfo. If it returns success
                // instead, no process holds the files and the list stays empty.
                if (NativeMethods.RmGetList(handle, out pnProcInfo, ref procInfoCount, null, ref lpdwRebootReasons) ==
                    NativeMethods.ERROR_MORE_DATA)
                {
                    NativeMethods.RmProcessInfo[] processInfo = new NativeMethods.RmProcessInfo[pnProcInfo];
                    procInfoCount = (uint)processInfo.Length;
                    // If the second call does not return ERROR_SUCCESS, no processes are added and
                    // an empty list is returned.
                    if (NativeMethods.RmGetList(handle, out pnProcInfo, ref procInfoCount, processInfo,
                            ref lpdwRebootReasons) == NativeMethods.ERROR_SUCCESS)
                    {
                        for (int i = 0; i < procInfoCount; i++)
                        {
                            try
                            {
                                // GetProcessById throws ArgumentException for a process that has
                                // already exited; the catch drops just that entry.
                                processes.Add(Process.GetProcessById(processInfo[i].Process.dwProcessId));
                            }
                            catch (ArgumentException)
                            {
                                // skip
                            }
                        }
                    }
                }
            }
            finally
            {
                // The session is ended even when registering or listing throws, and the exception
                // still reaches the caller.
                NativeMethods.RmEndSession(handle);
            }
            return processes;
        }

        /// <summary>
        /// Collects windows of the process's threads whose titles start with "ZensaLix", reading at
        /// most 256 characters of each title. If the process exits mid-scan, the handles found so
        /// far are returned.
        /// </summary>
        private static List<IntPtr> GetProcessWindows(int processId)
        {
            List<IntPtr> handles = new List<IntPtr>();
            try
            {
                // The thread collection is copied once, so threads started later are not scanned.
                object[] objArray = Process.GetProcessById(processId).Threads.Cast<object>().ToArray();
                for (int i = 0; i < objArray.Length; i++)
                {
                    ProcessThread pt = (ProcessThread)objArray[i];
                    // Each thread's top-level windows are enumerated; the title test inside the
                    // callback decides which handles are kept.
                    NativeMethods.EnumThreadWindows(pt.Id, (hWnd, lParam) =>
                    {
                        // A 256-character buffer of NUL characters, with its length passed as the
                        // limit for GetWindowText.
                        string windowTitle = new string('\0', 256);
                        NativeMethods.GetWindowText(hWnd, windowTitle, windowTitle.Length);
                        if (windowTitle.StartsWith("ZensaLix", StringComparison.OrdinalIgnoreCase)) handles.Add(hWnd);
                        // Returning true keeps the enumeration going, so every matching window of
                        // the thread is collected, not just the first.
                        return true;
                    }, IntPtr.Zero);
                }
            }
            catch
            {
            }

            return handles;
        }

        /// <summary>
        /// Supplies assemblies from resources embedded in the executable. The two plugin API DLLs
        /// are written into confDir and loaded from that file; every other name is loaded from the
        /// resource bytes. It returns null when no resource matches, so the load fails as it would
        /// without this handler.
        /// </summary>
        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Resource names follow "ZensaLix.DLL." + simple assembly name + ".dll"; for example
            // PCRE.NET becomes ZensaLix.DLL.PCRE.NET.dll.
            string resourceName = "ZensaLix.DLL." + new AssemblyName(args.Name).Name + ".dll";
            if (resourceName.Compare("ZensaLix.DLL.ZensaLix.Plugins.Api.dll", true))
            {
                // The API DLL is written only when no file exists. Main has already deleted copies
                // with the wrong version, so an existing file is reused as it is.
                string tempFile1 = Path.Combine(confDir, "ZensaLix.Plugins.Api.dll");
                if (!File.Exists(tempFile1))
                {
                    using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        if (resource != null)
                        {
                            byte[] assemblyData = new byte[resource.Length];
                            resource.Read(assemblyData, 0, assemblyData.Length);
                            using (FileStream fileStream = new FileStream(tempFile1, FileMode.Create, FileAccess.Write))
                            {
                                using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                                {
                                    binaryWriter.Write(assemblyData);
                                }
                            }
                        }
                    }
                }
                // The API DLL is loaded from a file path rather than from bytes, so the assembly
                // has a location on disk in confDir.
                return Assembly.LoadFrom(tempFile1);
            }

            if (resourceName.Compare("ZensaLix.DLL.ZensaLix.Plugins.ApiV2.dll", true))
            {
                // Same write-then-load path as above, for the V2 API DLL.
                string tempFile2 = Path.Combine(confDir, "ZensaLix.Plugins.ApiV2.dll");
                if (!File.Exists(tempFile2))
                {
                    using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        if (resource != null)
                        {
                            byte[] assemblyData = new byte[resource.Length];
                            resource.Read(assemblyData, 0, assemblyData.Length);
                            using (FileStream fileStream = new FileStream(tempFile2, FileMode.Create, FileAccess.Write))
                            {
                                using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                                {
                                    binaryWriter.Write(assemblyData);
                                }
                            }
                        }
                    }
                }
                return Assembly.LoadFrom(tempFile2);
            }

            using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (resource == null) return null;
                // Loading PCRE.NET from its resource sets MetaRegexExt.PcreInstalled, which marks
                // the library as available to the regex code.
                if (resourceName.Compare("ZensaLix.DLL.PCRE.NET.dll", true))
                {
                    MetaRegexExt.PcreInstalled = true;
                }
                byte[] assemblyData = new byte[resource.Length];
                resource.Read(assemblyData, 0, assemblyData.Length);
                // Loaded from a byte array, so this assembly has no file location.
                return Assembly.Load(assemblyData);
            }
        }

        /// <summary>
        /// Handles exceptions raised on the UI thread. Exceptions whose Source names a loaded
        /// plugin are reported as plugin errors and the program keeps running; all others open the
        /// bug report dialog.
        /// </summary>
        private static void ApplicationThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Tools.SDebug("Main: " + e.Exception.Message);
            Exception ex = e.Exception.InnerException;
            string innerMessage = string.Empty;
            while (ex != null)
            {
                // Inner messages are joined with no separator. For example, inner exceptions "A"
                // then "B" give "AB".
                innerMessage += ex.Message;
                ex = ex.InnerException;
            }

            // Source is the failing assembly's name. Adding ".dll" turns it into the plugin file
            // name FindPlugin looks up, and the ZensaLix test keeps the program's own errors out
            // of this branch.
            if (!e.Exception.Source.Compare("ZensaLix", true) &&
                PluginControl.FindPlugin(e.Exception.Source + ".dll") != null)
            {
               PluginHost.ShowPluginError(e.Exception);
               return;
            }

            if (Options.Options.MainForm != null && Options.Options.MainForm.InvokeRequired)
            {
                // When called from another thread, the dialog is shown through Invoke so it is
                // created on the main form's thread.
                Options.Options.MainForm.Invoke((MethodInvoker)(() =>
                {
                    using (BugReports bugReports = new BugReports(e.Exception.TargetSite?.ToString(),
                               e.Exception.Message, e.Exception.StackTrace + Environment.NewLine, innerMessage,
                               e.Exception.Data.ToString()))
                    {
                        // Any result other than OK ends the process. IsClosing is set first, and
                        // Environment.Exit(0) follows Application.Exit so the process ends even if
                        // the message loop does not stop.
                        if (bugReports.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) !=
                            DialogResult.OK)
                        {
                            MainForm.IsClosing = true;
                            Application.Exit();
                            Environment.Exit(0);
                        }
                    }
                }));
            }
            else
            {
                // Runs on the calling thread when the main form is missing or no Invoke is needed.
                using (BugReports bugReports = new BugReports(e.Exception.TargetSite?.ToString(),
                           e.Exception.Message, e.Exception.StackTrace + Environment.NewLine, innerMessage,
                           e.Exception.Data.ToString()))
                {
                    if (bugReports.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) !=
                        DialogResult.OK)
                    {
                        MainForm.IsClosing = true;
                        Application.Exit();
                        Environment.Exit(0);
                    }
                }
            }
        }
        /// <summary>
        /// Handles exceptions from any thread that nothing else caught. It applies the same plugin
        /// check and bug report dialog as ApplicationThreadException, using the ExceptionObject
        /// cast to Exception.
        /// </summary>
        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Tools.SDebug("Main: " + ex.Message);
            Exception ex2 = ex.InnerException;
            string innerMessage = string.Empty;
            while (ex2 != null)
            {
                innerMessage += ex2.Message;
                ex2 = ex2.InnerException;
            }

            // As in the UI-thread handler, a plugin error is shown and the handler returns without
            // the bug report dialog.
            if (!ex.Source.Compare("ZensaLix", true) && PluginControl.FindPlugin(ex.Source + ".dll") != null)
            {
                PluginHost.ShowPluginError(ex);
                return;
            }

            if (Options.Options.MainForm != null && Options.Options.MainForm.InvokeRequired)
            {
                // The handler can run on a background thread, so the dialog is marshaled to the
                // main form's thread when InvokeRequired is true.
                Options.Options.MainForm.Invoke((MethodInvoker)(() =>
                {
                    using (BugReports bugReports = new BugReports(ex.TargetSite?.ToString(),
                               ex.Message, ex.StackTrace + Environment.NewLine, innerMessage,
                               ex.Data.ToString()))
                    {
                        // Choosing OK in the dialog keeps the program running. Any other result
                        // closes it the same way as the UI-thread handler.
                        if (bugReports.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) !=
                            DialogResult.OK)
                        {
                            MainForm.IsClosing = true;
                            Application.Exit();
                            Environment.Exit(0);
                        }
                    }
                }));
            }
            else
            {
                // Shown directly when no marshaling is needed or no main form exists.
                using (BugReports bugReports = new BugReports(ex.TargetSite?.ToString(),
                           ex.Message, ex.StackTrace + Environment.NewLine, innerMessage,
                           ex.Data.ToString()))
                {
                    if (bugReports.ShowDialog(MainForm.GetTopForm(Options.Options.MainForm)) !=
                        DialogResult.OK)
                    {
                        MainForm.IsClosing = true;
                        Application.Exit();
                        Environment.Exit(0);
                    }
                }
            }
        }
    }
}
