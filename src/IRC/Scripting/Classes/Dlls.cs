/*
 * Lets scripts call exported functions of native libraries through the $dll and $dllcall
 * identifiers and the /dll command. Each call resolves the file path, adds ".dll" when there is no
 * extension, loads the library through PreLoadDll and looks up the named export. It then copies
 * the argument text into a fixed-size buffer and invokes the export with the main form handle and
 * the selected window handle, using the ANSI or Unicode signature the library reported when
 * loaded. Libraries whose LoadDll asks to stay are cached in LoadedDlls and reused; any other
 * library is freed after each call. RunningDlls counts unfinished $dllcall threads per file, so
 * SendUnloadDll with timeout 0 leaves such a file loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ZensaLix.GUI;
using ZensaLix.IRC.Client;
using ZensaLix.Options;
using ZensaLix.Utils;

namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// State lives in the static dictionaries declared at the end, so it is shared by every script
    /// that uses these calls.
    /// </summary>
    internal static class Dlls
    {
        /// <summary>
        /// Byte size of both buffers handed to a native routine, also passed to LoadDll as dBytes;
        /// argument text whose encoded form is longer is cut to this many bytes.
        /// </summary>
        internal const int StringLen = 20480;

        /// <summary>Given a filename, returns the full path to that file if it is loaded.
        /// If the filename is an int, the $dll call will return the file associated with the
        /// index number. If a dll is already loaded, it will use the loaded version rather than
        /// load it again
        /// </summary>
        internal static string Dll(List<string> parameters, Script script, int line)
        {
            // A single parameter is a query about already loaded libraries, not a call into one.
            if (parameters.Count == 1)
            {
                // $dll ( <index> | filename )
                if (!Num.IsIntNumeric(parameters[0]))
                {
                    // A name returns its resolved path only when that path is a key in LoadedDlls;
                    // otherwise the result is an empty string, and the file is never loaded here.
                    string filename = Files.FindPath(parameters[0]);
                    return (LoadedDlls.ContainsKey(filename)) ? filename : string.Empty;
                }

                // Return the number of loaded dlls
                int index = Num.ToInt(parameters[0], 0);
                // Index 0 returns the number of cached libraries as text.
                if (index == 0)
                    return LoadedDlls.Count.ToString();

                // Indices count from 1 over the dictionary's key enumeration; with two libraries
                // cached, 2 returns the second key and 3 falls through to an empty string.
                int pos = 1;
                foreach (string file in LoadedDlls.Keys)
                {
                    if (pos == index)
                        return file;
                    ++pos;
                }

                return string.Empty;
            }

            string filepath = Files.FindPath(parameters[0]);
            // The extension check runs on the resolved path, so "foo" becomes "foo.dll" while
            // "foo.bin" is left alone.
            if(String.IsNullOrEmpty(Path.GetExtension(filepath)))
                filepath = filepath + ".dll";

            if (!File.Exists(filepath))
            {
                Scripting.ShowScriptError(script, "$dll: " + string.Format(Language.NoSuchFile0, filepath), line);
                return string.Empty;
            }

            // Try and pre-load the dll
            bool keep;
            // keep is true when the library was already cached or its LoadDll asked to stay
            // loaded.
            var handle = PreLoadDll(filepath, out keep);
            if (handle == IntPtr.Zero)
            {
                Scripting.ShowScriptError(script, "$dll: " + string.Format(Language.UnableToOpen0, filepath), line);
                return string.Empty;
            }

            // The second parameter names the export; the optional third parameter is the text sent
            // to it.
            var procAddress = NativeMethods.GetProcAddress(handle, parameters[1]);
            if (procAddress == IntPtr.Zero)
            {
                Scripting.ShowScriptError(script, "$dll: " + string.Format(Language.NoSuchRoutine0, parameters[1]), line);
                return string.Empty;
            }
            // The static BinVars is replaced with the running script's binary variables before the
            // native call.
            BinVars = script.BinaryVariables;
            // The Unicode flag is only known for cached libraries, so a library that was not kept
            // is called with the ANSI signature and UTF-8 text.
            bool unicode = LoadedDlls.ContainsKey(filepath) && LoadedDlls[filepath].Unicode;

            // copy contents into the data buffer
            byte[] data = new byte[StringLen];
            int result = 0;
            // The zero bytes left after the copied text act as its terminator.
            if (parameters.Count > 2)
            {
                byte[] temp = unicode ? Encoding.Unicode.GetBytes(parameters[2]) : Encoding.UTF8.GetBytes(parameters[2]);
                int min = Math.Min(StringLen, temp.Length);
                for (int i = 0; i < min; ++i)
                    data[i] = temp[i];
            }

            // Second buffer handed to the routine zero-filled; this method does not read it
            // afterwards.
            byte[] data2 = new byte[StringLen];
            IntPtr selhandle = IntPtr.Zero;
            // selhandle stays zero when the selected window has no form.
            var window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (window != null)
                selhandle = window.Handle;

            // An exception from the native call is only logged; result then stays 0, which halts
            // the script below.
            try
            {
                if (unicode)
                {
                    var aliasProc = Marshal.GetDelegateForFunctionPointer(procAddress, typeof(ProcNameW)) as ProcNameW;
                    result = aliasProc.Invoke(Options.Options.MainForm.Handle, selhandle, data, data2, false, false);
                }
                else
                {
                    var aliasProc = Marshal.GetDelegateForFunctionPointer(procAddress, typeof(ProcName)) as ProcName;
                    result = aliasProc.Invoke(Options.Options.MainForm.Handle, selhandle, data, data2, false, false);
                }
            }
            catch (Exception ex)
            {
                Tools.SDebug("$dll " + ex.Message);
            }

            // A library that was not kept is freed right after the call; cached libraries remain
            // loaded for later calls.
            if (!keep)
                NativeMethods.FreeLibrary(handle);

            // Return codes: 0 halts the script, 1 clears the halt, 3 returns the data buffer as
            // text; any other value, such as 2, leaves Halt unchanged and returns an empty string.
            if (result == 0)
                script.Halt = true;
            if (result == 1)
                script.Halt = false;
            if (result == 3)
            {
                // ANSI output goes through Strings.DecodeString, while Unicode output is read as
                // UTF-16 up to the first zero unit.
                if (!unicode)
                    return Strings.DecodeString(TrimBytes(data, unicode));
                return Encoding.Unicode.GetString(TrimBytes(data, unicode));
            }

            return string.Empty;
        }

        /// <summary>Calls the specified function inside the dll which then returns the alias to execute
        /// the dll is not freed
        /// </summary>
        internal static string DllCall(List<string> parameters, Script script, int line)
        {
            // Same query as in Dll, except that a non-numeric name returns an empty string instead
            // of a path.
            if (parameters.Count == 1)
            {
                // $dll ( <index> | filename )
                if (!Num.IsIntNumeric(parameters[0]))
                    return string.Empty;

                // Return the number of loaded dlls
                int index = Num.ToInt(parameters[0], 0);
                if (index == 0)
                    return LoadedDlls.Count.ToString();

                int pos = 1;
                foreach (string file in LoadedDlls.Keys)
                {
                    if (pos == index)
                        return file;
                    ++pos;
                }

                return string.Empty;
            }

            // A call needs the file, the alias to run afterwards and the routine name; the data
            // text is an optional fourth parameter.
            if (parameters.Count < 3)
            {
                Scripting.ShowScriptError(script, "Missing parameter in function $dllcall", line);
                return string.Empty;
            }

            string filename = Files.FindPath(parameters[0]);
            if (String.IsNullOrEmpty(Path.GetExtension(filename)))
                filename = filename + ".dll";
            
            if (!File.Exists(filename))
            {
                Scripting.ShowScriptError(script, "$dllcall: " + string.Format(Language.NoSuchFile0, filename),
                    line);
                return string.Empty;
            }

            // Try and pre-load the dll
            bool keep;
            var handle = PreLoadDll(filename, out keep);
            if (handle == IntPtr.Zero)
            {
                Scripting.ShowScriptError(script, "$dllcall: " + string.Format(Language.UnableToOpen0, filename),
                    line);
                return string.Empty;
            }

            // Here the routine is the third parameter, because the second one holds the alias.
            var procAddress = NativeMethods.GetProcAddress(handle, parameters[2]);
            if (procAddress == IntPtr.Zero)
            {
                Scripting.ShowScriptError(script, "$dllcall: " + string.Format(Language.NoSuchRoutine0, parameters[2]),
                    line);
                return string.Empty;
            }

            bool unicode = LoadedDlls.ContainsKey(filename) && LoadedDlls[filename].Unicode;

            // copy contents into the data buffer
            byte[] data = new byte[StringLen];
            if (parameters.Count > 3)
            {
                byte[] temp = unicode ? Encoding.Unicode.GetBytes(parameters[3]) : Encoding.UTF8.GetBytes(parameters[3]);
                int min = Math.Min(StringLen, temp.Length);
                for (int i = 0; i < min; ++i)
                    data[i] = temp[i];
            }

            // The alias text is captured by the worker closure and evaluated only later, on the
            // GUI thread.
            string alias = parameters[1];

            byte[] data2 = new byte[StringLen];
            IntPtr selhandle = IntPtr.Zero;
            // The main form handle is read here, on the calling thread, and captured for the
            // worker.
            IntPtr mhandle = Options.Options.MainForm.Handle;

            var window = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            if (window != null)
                selhandle = window.Handle;

            // The running count is raised before the thread starts; while it is above zero,
            // SendUnloadDll with timeout 0 returns without unloading.
            if (!RunningDlls.ContainsKey(filename))
                RunningDlls.Add(filename, 1);
            else
                RunningDlls[filename] = RunningDlls[filename] + 1;

            // The native routine runs on a background thread and its return value is ignored;
            // $dllcall itself returns an empty string at once.
            var gh = new Thread(() =>
            {
                try
                {
                    if (unicode)
                    {
                        var aliasProc = Marshal.GetDelegateForFunctionPointer(procAddress, typeof(ProcNameW)) as ProcNameW;
                        aliasProc.Invoke(mhandle, selhandle, data, data2, false, false);
                    }
                    else
                    {
                        var aliasProc = Marshal.GetDelegateForFunctionPointer(procAddress, typeof(ProcName)) as ProcName;
                        aliasProc.Invoke(mhandle, selhandle, data, data2, false, false);
                    }
                }
                catch (Exception ex)
                {
                    Tools.SDebug("$dllcall " + ex.Message);
                }

                // If we didn't want to keep it, free the library
                if (!keep)
                {
                    // Freeing happens on the worker thread and any exception it throws is
                    // swallowed.
                    try { NativeMethods.FreeLibrary(handle); }
                    catch { }
                }

                // Call the method on the main GUI thread
                Options.Options.MainForm.Invoke(new MethodInvoker(() =>
                {
                    // The data buffer as the routine left it is stored under "$dllcall" before the
                    // alias runs.
                    script.Variables.Add("$dllcall", unicode ? Encoding.Unicode.GetString(TrimBytes(data, unicode)) : Strings.DecodeString(TrimBytes(data, unicode)));
                    // A count below 2 removes the entry instead of lowering it to zero, so the key
                    // exists only while threads are running.
                    if (RunningDlls.ContainsKey(filename))
                    {
                        if (RunningDlls[filename] < 2)
                            RunningDlls.Remove(filename);
                        else
                            RunningDlls[filename] = RunningDlls[filename] - 1;
                    }

                    // The alias is parsed and evaluated as identifiers, then run with the file
                    // path appended; an alias that evaluates to "done" for C:\x\a.dll runs "done
                    // C:\x\a.dll".
                    List<StringToken> tokens = MetaIdentifiers.ParseIdentifiers(
                        alias,
                        false, false, script, line, true);

                    alias = MetaIdentifiers.ExecuteIdentifiers(script, line, tokens, false);

                    Scripting.ExecuteAlias(alias + " " + filename, script.Window, script, line, false, false, false);
                }));
            })
            { IsBackground = true, Name = "GetHostIP" };
            gh.Start();

            return string.Empty;
        }

        /// <summary>Works similarly to the $dll function, but DOES NOT return a value.
        /// If the dll returns command text it will be executed
        /// </summary>
        internal static void DllCmd(string[] param, string window, bool quiet, Script script, int line)
        {
            // The first element of param is skipped; the rest is rejoined with spaces and split
            // again, keeping quoted parts together.
            List<string> tokens = Strings.SplitQuotes(string.Join(" ", param, 1, param.Length - 1), true);
            int start = 0;
            bool unload = false;

            // A leading token that starts with '-' is a switch group, and any 'u' in it selects
            // unloading, so both "-u" and "-xu" unload.
            if (start < tokens.Count && !string.IsNullOrEmpty(tokens[start]) && tokens[start][0] == '-')
            {
                for (int i = 0; i < tokens[start].Length; ++i)
                    if (tokens[start][i] == 'u')
                        unload = true;
                ++start;
            }

            String filepath = string.Empty;
            String function = string.Empty;

            if (start < tokens.Count)
            {
                filepath = tokens[start];
                ++start;
            }
            
            if (start < tokens.Count)
            {
                function = tokens[start];
                ++start;
            }



            // Unloading needs only the file name; a call also needs the function name.
            if (String.IsNullOrEmpty(filepath) || (!unload && String.IsNullOrEmpty(function)))
            {
                Scripting.ShowScriptError(script, "/dll: " + Language.InsufficientParameters, line);
                return;
            }

            // The name as typed is kept for the suffix match used when unloading.
            string filename = filepath;
            filepath = Files.FindPath(filepath);

            // Unload a dll
            if (unload)
            {
                // When the resolved path is not cached, the first cached key that ends with the
                // typed name, ignoring case, is used; "a.dll" matches "C:\libs\a.dll".
                if (!LoadedDlls.ContainsKey(filepath))
                {
                    foreach (string filekey in LoadedDlls.Keys)
                    {
                        if (filekey.EndsWith(filename, StringComparison.OrdinalIgnoreCase))
                        {
                            filepath = filekey;
                            break;
                        }
                    }
                }

                // Timeout 0 means the unload does nothing while a $dllcall thread for this file is
                // still counted.
                SendUnloadDll(filepath, 0);
                return;
            }

            if (!File.Exists(filepath))
            {
                Scripting.ShowScriptError(script, string.Format("/dll: " + Language.NoSuchFile0, filepath), line);
                return;
            }

            // Try and pre-load the dll
            bool keep;
            IntPtr handle = PreLoadDll(filepath, out keep);
            if (handle == IntPtr.Zero)
            {
                Scripting.ShowScriptError(script, string.Format("/dll: " + Language.UnableToOpen0, filepath), line);
                return;
            }

            IntPtr procAddress = NativeMethods.GetProcAddress(handle, function);
            if (procAddress == IntPtr.Zero)
            {
                Scripting.ShowScriptError(script, string.Format("/dll: " + Language.NoSuchRoutine0, function), line);
                return;
            }

            bool unicode = LoadedDlls.ContainsKey(filepath) && LoadedDlls[filepath].Unicode;

            // copy contents into the data buffer
            byte[] data = new byte[StringLen];
            // Every token after the function name is joined with single spaces and sent as the
            // argument text.
            byte[] temp = unicode ? Encoding.Unicode.GetBytes(string.Join(" ", tokens.ToArray(), start, tokens.Count - start)) : 
                Encoding.UTF8.GetBytes(string.Join(" ", tokens.ToArray(), start, tokens.Count - start));
            int min = Math.Min(StringLen, temp.Length);
            for (int i = 0; i < min; ++i)
                data[i] = temp[i];

            byte[] data2 = new byte[StringLen];
            IntPtr selhandle = IntPtr.Zero;

            var window2 = WindowControl.GetFormWindow(WindowControl.SelectedWindow);
            int result = 0;
            if (window2 != null)
                selhandle = window2.Handle;

            try
            {
                if (unicode)
                {
                    var aliasProc = Marshal.GetDelegateForFunctionPointer(procAddress, typeof(ProcNameW)) as ProcNameW;
                    // The quiet flag is passed as the routine's show argument.
                    result = aliasProc.Invoke(Options.Options.MainForm.Handle, selhandle, data, data2, quiet, false);
                }
                else
                {
                    var aliasProc = Marshal.GetDelegateForFunctionPointer(procAddress, typeof(ProcName)) as ProcName;
                    result = aliasProc.Invoke(Options.Options.MainForm.Handle, selhandle, data, data2, quiet, false);
                }
            }
            catch (Exception ex)
            {
                Tools.SDebug("$dll " + ex.Message);
            }

            if (!keep)
                NativeMethods.FreeLibrary(handle);

            // Only result 2 runs a command: both buffers are decoded, joined with a space and
            // executed as an alias in the given window; any other result is ignored.
            if (result == 2)
            {
                string data1 = unicode ? Encoding.Unicode.GetString(TrimBytes(data, unicode)) : Strings.DecodeString(TrimBytes(data, unicode));
                string data12 = unicode ? Encoding.Unicode.GetString(TrimBytes(data2, unicode)) : Strings.DecodeString(TrimBytes(data2, unicode));
                Scripting.ExecuteAlias(data1 + " " + data12, window, script, line, false, false, false);
            }
        }

        /// <summary>
        /// Unloads a cached library; a file not in LoadedDlls is ignored.
        /// </summary>
        internal static void SendUnloadDll(string filename, int timeout)
        {
            if (!LoadedDlls.ContainsKey(filename))
                return;

            // With timeout 0, a file with running $dllcall threads is left loaded and cached.
            if (timeout == 0 && RunningDlls.ContainsKey(filename) && RunningDlls[filename] > 0)
                return;

            if ((LoadedDlls[filename].Handle != IntPtr.Zero))
            {
                // The library's optional UnloadDll export is offered the timeout first; if the
                // timeout is 1 and it returns 0, the library stays loaded and cached.
                var unloadproc = NativeMethods.GetProcAddress(LoadedDlls[filename].Handle, "UnloadDll");
                if (unloadproc != IntPtr.Zero)
                {
                    try
                    {
                        var unloadDll = Marshal.GetDelegateForFunctionPointer(unloadproc, typeof(UnloadDll)) as UnloadDll;
                        int result = unloadDll.Invoke(timeout);
                        if (timeout == 1 && result == 0)
                            return;
                    }
                    catch (Exception ex)
                    {
                        // A failing UnloadDll is only logged, and freeing goes ahead.
                        Tools.SDebug("UnloadDll: " + ex.Message);
                    }
                }

                NativeMethods.FreeLibrary(LoadedDlls[filename].Handle);
            }
            // The entry is removed even when its handle was zero.
            LoadedDlls.Remove(filename);
        }

        /// <summary>
        /// Loads the dll
        /// </summary>
        /// <param name="filename">full path filename</param>
        /// <param name="keep">if set, we do not want to free the library</param>
        private static IntPtr PreLoadDll(string filename, out bool keep)
        {
            // A cached library is reused with keep set to true, and its LastUsed time is
            // refreshed.
            keep = false;
            if (LoadedDlls.ContainsKey(filename))
            {
                keep = true;
                LoadedDlls[filename].LastUsed = DateTime.UtcNow;
                return LoadedDlls[filename].Handle;
            }

            // A load failure is logged with the Win32 error code and the zero handle is returned
            // to the caller.
            IntPtr handle = NativeMethods.LoadLibrary(filename);
            if (handle == IntPtr.Zero)
            {
                Tools.SDebug("PreloadDll: " + Marshal.GetLastWin32Error().ToString());
                return handle;
            }

            bool unicode = false;
            // LoadDll is optional; without it keep stays false, so the library is called with the
            // ANSI signature and freed after each call.
            var proc = NativeMethods.GetProcAddress(handle, "LoadDll");
            if (proc != IntPtr.Zero)
            {
                // MBeta joins the year, two-digit month and two-digit day of this fixed Unix time
                // into one number, with ToInt falling back to 1.
                var today = Date.UnixTimeToDate(1698614330);
                var loadInfo = new LoadInfo
                {
                    MVersion = 4194311,
                    MWhnd = Options.Options.MainForm.Handle,
                    MKeep = true,
                    MUnicode = false,
                    MBeta = Num.ToInt(today.Year.ToString() + today.Month.ToString("00") + 
                        today.Day.ToString("00"), 1),
                    dBytes = StringLen
                };

                try
                {
                    var loadDll = Marshal.GetDelegateForFunctionPointer(proc, typeof(LoadDll)) as LoadDll;
                    loadDll(ref loadInfo);
                    // keep and unicode are copied back only if LoadDll returns normally; after an
                    // exception keep stays false.
                    keep = loadInfo.MKeep;
                    unicode = loadInfo.MUnicode;
                }
                catch (Exception ex)
                {
                    Tools.SDebug("PreloadDll: " + ex.Message);
                }
            }
            
            // Only libraries that asked to stay are cached, so only they keep their Unicode flag.
            if(keep)
            {
                var dll = new DllStruct
                {
                    Handle = handle,
                    LastUsed = DateTime.UtcNow,
                    Unicode = unicode
                };
                LoadedDlls.Add(filename, dll);
            }

            return handle;
        }

        /// <summary>
        /// Extension method that turns a returned buffer into the bytes of its text; in ANSI mode
        /// it copies up to the first zero byte, so 68 69 00 gives 68 69, and a buffer with no zero
        /// is copied whole.
        /// </summary>
        internal static byte[] TrimBytes(this byte[] bytes, bool unicode = false)
        {
            var newBytes = new List<byte>();
            if (unicode)
            {
                int filepos = bytes.Length - 1;
                // Walks back over the buffer and keeps the lowest even index that starts a zero
                // UTF-16 unit, so the text ends at the first null terminator and the cut never
                // splits a unit. Example: 41 00 42 00 00 00 43 00 gives filepos 4, leaving
                // 41 00 42 00, "AB". An all-zero buffer gives filepos 0 and an empty result.
                for (int i = bytes.Length - 1; i > -1; i--)
                {
                    if (i%2 == 0 && i + 1 < bytes.Length && bytes[i] == 0 && bytes[i + 1] == 0)
                        filepos = i;
                }
                // filepos can only be negative when the buffer is empty, where the start value is
                // -1.
                if (filepos < 0)
                    filepos = 0;
                for (int i = 0; i < filepos; ++i)
                    newBytes.Add(bytes[i]);
            }
            else
            {
                for (int i = 0; i < bytes.Length; ++i)
                {
                    if (bytes[i] == 0)
                        break;
                    newBytes.Add(bytes[i]);
                }
            }
            return newBytes.ToArray();
        }

        /// <summary>
        /// Replaced by each $dll call with the calling script's binary variables.
        /// </summary>
        internal static Dictionary<string, UserVariable> BinVars = new Dictionary<string, UserVariable>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Cached libraries keyed by resolved path, ignoring case; holds only those whose LoadDll
        /// asked to stay.
        /// </summary>
        internal static readonly Dictionary<string, DllStruct> LoadedDlls = new Dictionary<string, DllStruct>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Number of unfinished $dllcall threads per resolved path, ignoring case.
        /// </summary>
        internal static readonly Dictionary<string, int> RunningDlls = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// LastUsed is set when a library is cached and refreshed on each reuse.
        /// </summary>
        internal sealed class DllStruct
        {
            internal IntPtr Handle;
            internal DateTime LastUsed;
            internal bool Unicode;
        }

        /// <summary>
        /// LoadInfo is passed by reference so the library can write MKeep and MUnicode back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        delegate void LoadDll(ref LoadInfo loadInfo);

        /// <summary>
        /// Sequential layout fixes the field order the native side reads; each bool is marshalled
        /// as a 4-byte Win32 BOOL.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct LoadInfo
        {
            [MarshalAs(UnmanagedType.I4)]
            internal int MVersion;
            [MarshalAs(UnmanagedType.SysInt)]
            internal IntPtr MWhnd;
            [MarshalAs(UnmanagedType.Bool)]
            internal bool MKeep;
            [MarshalAs(UnmanagedType.Bool)]
            internal bool MUnicode;
            [MarshalAs(UnmanagedType.I4)]
            internal int MBeta;
            [MarshalAs(UnmanagedType.I4)]
            internal int dBytes;
        }

        /// <summary>
        /// Both routine signatures take the same arguments; the caller picks the text encoding when
        /// it fills the byte buffers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        delegate int ProcName(
            [MarshalAs(UnmanagedType.SysInt)] IntPtr hwnd,
            [MarshalAs(UnmanagedType.SysInt)] IntPtr aWnd,
            byte[] data, byte[] data2,
            [MarshalAs(UnmanagedType.Bool)]bool show,
            [MarshalAs(UnmanagedType.Bool)]bool nopause);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        delegate int ProcNameW(
            [MarshalAs(UnmanagedType.SysInt)] IntPtr hwnd,
            [MarshalAs(UnmanagedType.SysInt)] IntPtr aWnd,
            byte[] data, byte[] data2,
            [MarshalAs(UnmanagedType.Bool)]bool show,
            [MarshalAs(UnmanagedType.Bool)]bool nopause);

        /// <summary>
        /// Receives the unload timeout; with timeout 1, a return of 0 keeps the library loaded.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        delegate int UnloadDll(
            [MarshalAs(UnmanagedType.I4)]int timeout);
    }
}
