/*
 * Builds, as one string, the C# source of a separate console program that moves a fixed set of
 * DLLs from a temporary folder into the run folder and installs and registers a Winamp plugin. The
 * generated program takes both folders on its command line, split by a lone "|", finds the Winamp
 * folder in the registry, and ignores every file error so the other steps still run.
 */
namespace Punk {
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Summary description for Download.
    /// </summary>
    internal static class Download {
        /// <summary>
        /// Gets the plugin source.
        /// </summary>
        /// <returns>Return String.</returns>
        public static string GetPluginSource() {
            // Each statement is appended with a newline after it, so the result is line-separated
            // source.
            StringBuilder sb = new StringBuilder();

            sb.Append("using System;");
            sb.Append(System.Environment.NewLine);
            sb.Append("using System.IO;");
            sb.Append(System.Environment.NewLine);

            sb.Append("namespace RegisterPlugin {");
            sb.Append(System.Environment.NewLine);

            sb.Append("class Program {");
            sb.Append(System.Environment.NewLine);

            sb.Append("static void Main(string[] args) {");
            sb.Append(System.Environment.NewLine);


            sb.Append("string RunDir = \"\";");
            sb.Append(System.Environment.NewLine);
            sb.Append("string TmpDir = \"\";");
            sb.Append(System.Environment.NewLine);
            // Arguments before the "|" join into RunDir and those after it into TmpDir, re-joined
            // with single spaces to rebuild paths that contain spaces. For example, args "C:\My",
            // "Apps", "|", "C:\Tmp" give RunDir "C:\My Apps " and TmpDir "C:\Tmp ", and the trims
            // below drop the trailing space.
            sb.Append("bool flip = false; for(int i=0; i<args.Length; i++) { if (args[i] == \"|\") { flip = true; } else { if (flip) { TmpDir += args[i] + \" \"; } else { RunDir += args[i] + \" \"; } } }");
            sb.Append(System.Environment.NewLine);
            sb.Append("RunDir = RunDir.Trim();");
            sb.Append(System.Environment.NewLine);
            sb.Append("TmpDir = TmpDir.Trim();");
            sb.Append(System.Environment.NewLine);
            // Each "\\\\" here becomes "\\" in the generated literal, which is one backslash at
            // run time. This default path stays only when the registry key is absent.
            sb.Append("string WinampRealPath = \"C:\\\\Program files\\\\Winamp\";");
            sb.Append(System.Environment.NewLine);
            sb.Append("Microsoft.Win32.RegistryKey currentMetadata = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@\"Software\\Winamp\", false);");
            sb.Append(System.Environment.NewLine);
            // If the key exists but has no default value, GetValue returns "", and the check
            // further down then skips the plugin step.
            sb.Append("if (currentMetadata != null) { WinampRealPath = currentMetadata.GetValue(\"\", \"\") as string; }");
            sb.Append(System.Environment.NewLine);

            // Move files
            sb.Append("if (File.Exists(TmpDir + \"\\\\NHunspell.dll\")) {");
            sb.Append(System.Environment.NewLine);
            // File.Move throws when the destination already exists, so an existing DLL in RunDir
            // is left in place and the empty catch lets the next file proceed.
            sb.Append("try { File.Move(TmpDir + \"\\\\NHunspell.dll\", RunDir + \"\\\\NHunspell.dll\"); }catch { } }");
            sb.Append(System.Environment.NewLine);

            sb.Append("if (File.Exists(TmpDir + \"\\\\Hunspellx64.dll\")) {");
            sb.Append(System.Environment.NewLine);
            sb.Append("try { File.Move(TmpDir + \"\\\\Hunspellx64.dll\", RunDir + \"\\\\Hunspellx64.dll\"); }catch { } }");
            sb.Append(System.Environment.NewLine);

            sb.Append("if (File.Exists(TmpDir + \"\\\\Hunspellx86.dll\")) {");
            sb.Append(System.Environment.NewLine);
            sb.Append("try { File.Move(TmpDir + \"\\\\Hunspellx86.dll\", RunDir + \"\\\\Hunspellx86.dll\"); }catch { } }");
            sb.Append(System.Environment.NewLine);

            sb.Append("if (File.Exists(TmpDir + \"\\\\Interop.ActiveWinamp.dll\")) {");
            sb.Append(System.Environment.NewLine);
            sb.Append("try { File.Move(TmpDir + \"\\\\Interop.ActiveWinamp.dll\", RunDir + \"\\\\Interop.ActiveWinamp.dll\"); }catch { } }");
            sb.Append(System.Environment.NewLine);

            sb.Append("if (File.Exists(TmpDir + \"\\\\Interop.iTunesLib.dll\")) {");
            sb.Append(System.Environment.NewLine);
            sb.Append("try { File.Move(TmpDir + \"\\\\Interop.iTunesLib.dll\", RunDir + \"\\\\Interop.iTunesLib.dll\"); }catch { } }");
            sb.Append(System.Environment.NewLine);

            sb.Append("if (File.Exists(TmpDir + \"\\\\Interop.SongsDB.dll\")) {");
            sb.Append(System.Environment.NewLine);
            sb.Append("try { File.Move(TmpDir + \"\\\\Interop.SongsDB.dll\", RunDir + \"\\\\Interop.SongsDB.dll\"); }catch { } }");
            sb.Append(System.Environment.NewLine);

            sb.Append("if (WinampRealPath != \"\") {");
            sb.Append(System.Environment.NewLine);
            // The plugin is moved only when the Plugins folder does not already have it.
            sb.Append("if (File.Exists(TmpDir + \"\\\\gen_activewa.dll\") && !File.Exists(WinampRealPath + \"\\\\Plugins\\\\gen_activewa.dll\")) {");
            sb.Append(System.Environment.NewLine);
            sb.Append("try { File.Move(TmpDir + \"\\\\gen_activewa.dll\", WinampRealPath + \"\\\\Plugins\\\\gen_activewa.dll\"); }catch { }");
            sb.Append(System.Environment.NewLine);
            // Runs even if the move above failed; /s keeps regsvr32 silent and the quotes keep a
            // path with spaces as one argument.
            sb.Append("try { System.Diagnostics.Process.Start(\"regsvr32.exe\", \"/s \\\"\" + WinampRealPath + \"\\\\Plugins\\\\gen_activewa.dll\\\"\"); }catch { }");
            sb.Append(System.Environment.NewLine);
            // Closes the two plugin ifs, Main, the class and the namespace.
            sb.Append(" } } } } }");
            sb.Append(System.Environment.NewLine);

            return sb.ToString();
        }
    }
}
