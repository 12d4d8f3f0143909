/*
 * Builds, as one string, the C# source of a small console program in namespace RegisterPlugin. The
 * program takes a run directory and a temporary directory from its arguments. It moves three
 * interop DLLs from the temporary directory to the run directory, and it may also install and
 * register a Winamp plugin DLL. Every file step in the generated program is wrapped in an empty
 * catch, so a failed move or launch is skipped silently. Each line ends with Environment.NewLine.
 */
using System;
using System.IO;
using System.Text;

namespace Punk
{
    internal static class Download
    {
        public static string GetPluginSource()
        {
            var outputB = new StringBuilder();
            // Main class
            outputB.Append("using System;" + Environment.NewLine);
            outputB.Append("using System.IO;" + Environment.NewLine);
            outputB.Append("namespace RegisterPlugin {" + Environment.NewLine);
            outputB.Append("class Program {" + Environment.NewLine);
            outputB.Append("static void Main(string[] args) {" + Environment.NewLine);
            outputB.Append("string RunDir = \"\";" + Environment.NewLine);
            outputB.Append("string TmpDir = \"\";" + Environment.NewLine);
            // Arguments before a lone "|" token go into RunDir and the ones after it go into
            // TmpDir, each joined by spaces and trimmed on the next lines; for example, args
            // C:\My, App, |, C:\Tmp give RunDir "C:\My App" and TmpDir "C:\Tmp".
            outputB.Append("bool flip = false; for(int i=0; i<args.Length; i++) { if (args[i] == \"|\") { flip = true; } else { if (flip) { TmpDir += args[i] + \" \"; } else { RunDir += args[i] + \" \"; } } }" + Environment.NewLine);
            outputB.Append("RunDir = RunDir.Trim();" + Environment.NewLine);
            outputB.Append("TmpDir = TmpDir.Trim();" + Environment.NewLine);
            // Each quadruple backslash here becomes a double backslash in the generated source,
            // which is one backslash at run time. The hard-coded Winamp path is used only when the
            // registry key is missing.
            outputB.Append("string WinampRealPath = \"C:\\\\Program files\\\\Winamp\";" + Environment.NewLine);
            outputB.Append("Microsoft.Win32.RegistryKey currentMetadata = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@\"Software\\Winamp\", false);" + Environment.NewLine);
            // If the key exists, its default value replaces the path. A missing value yields "",
            // which skips the whole plugin block below.
            outputB.Append("if (currentMetadata != null) { WinampRealPath = currentMetadata.GetValue(\"\", \"\") as string; }" + Environment.NewLine);
            outputB.Append("if (File.Exists(TmpDir + \"\\\\Interop.ActiveWinamp.dll\")) {" + Environment.NewLine);
            outputB.Append("try { File.Move(TmpDir + \"\\\\Interop.ActiveWinamp.dll\", RunDir + \"\\\\Interop.ActiveWinamp.dll\"); }catch { } }" + Environment.NewLine);
            outputB.Append("if (File.Exists(TmpDir + \"\\\\Interop.iTunesLib.dll\")) {" + Environment.NewLine);
            outputB.Append("try { File.Move(TmpDir + \"\\\\Interop.iTunesLib.dll\", RunDir + \"\\\\Interop.iTunesLib.dll\"); }catch { } }" + Environment.NewLine);
            outputB.Append("if (File.Exists(TmpDir + \"\\\\Interop.SongsDB.dll\")) {" + Environment.NewLine);
            outputB.Append("try { File.Move(TmpDir + \"\\\\Interop.SongsDB.dll\", RunDir + \"\\\\Interop.SongsDB.dll\"); }catch { } }" + Environment.NewLine);
            outputB.Append("if (WinampRealPath != \"\") {" + Environment.NewLine);
            // The plugin is moved only if it is not already in Winamp's Plugins folder, and
            // regsvr32 runs only inside this branch. The /s switch suppresses regsvr32's dialog
            // boxes.
            outputB.Append("if (File.Exists(TmpDir + \"\\\\gen_activewa.dll\") && !File.Exists(WinampRealPath + \"\\\\Plugins\\\\gen_activewa.dll\")) {" + Environment.NewLine);
            outputB.Append("try { File.Move(TmpDir + \"\\\\gen_activewa.dll\", WinampRealPath + \"\\\\Plugins\\\\gen_activewa.dll\"); }catch { }" + Environment.NewLine);
            outputB.Append("try { System.Diagnostics.Process.Start(\"regsvr32.exe\", \"/s \\\"\" + WinampRealPath + \"\\\\Plugins\\\\gen_activewa.dll\\\"\"); }catch { }" + Environment.NewLine);
            // These five braces close, in order, the two plugin if-blocks, Main, the class and the
            // namespace.
            outputB.Append(" } } } } }" + Environment.NewLine);
            return outputB.ToString();
        }
    }
}
