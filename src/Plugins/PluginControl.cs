using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Utils;

namespace ZensaLix.Plugins
{
    /// <summary>
    /// Loads and unloads plugin files and holds the two hosts they talk to: the legacy API host and
    /// the v2 host. A file may hold plugins of either API; every public, non-abstract type in it that
    /// implements a plugin interface gets its own instance.
    /// </summary>
    internal static class PluginControl
    {
        /// <summary>
        /// The host handed to legacy API plugins.
        /// </summary>
        internal static readonly Interfaces.PluginHost PluginHost = new Interfaces.PluginHost();

        /// <summary>
        /// The host handed to v2 API plugins. Created with the class, since LoadConfig reads the
        /// plugin scripts into it before any plugin is loaded.
        /// </summary>
        internal static readonly InterfacesV2.PluginHost PluginHostv2 = new InterfacesV2.PluginHost();

        /// <summary>
        /// Loaded legacy API plugins, in load order.
        /// </summary>
        internal static readonly List<Interfaces.AvailablePlugin> LoadedPlugins = new List<Interfaces.AvailablePlugin>();

        /// <summary>
        /// Loaded v2 API plugins, in load order.
        /// </summary>
        internal static readonly List<InterfacesV2.AvailablePlugin> LoadedPluginsv2 = new List<InterfacesV2.AvailablePlugin>();

        /// <summary>
        /// Loads every plugin file listed in the [Plugins] section of config.ini. Files that no
        /// longer exist are skipped.
        /// </summary>
        internal static void LoadPlugins()
        {
            foreach (var entry in Ini.ReadIni(Files.Combine(Program.ConfDir, "config.ini"), "Plugins", true))
            {
                if (string.IsNullOrEmpty(entry))
                    continue;

                var file = Files.FindPath(entry);
                if (File.Exists(file) && FindPlugin(file) == null)
                    LoadPluginFile(file);
            }
        }

        /// <summary>
        /// Loads the plugins in one file. Host and Tools are set before Initialize, so a plugin can
        /// call back into the host from there; a plugin is listed only once Initialize returns.
        /// Any failure is shown to the user and false is returned; plugins of the file already
        /// loaded stay loaded.
        /// </summary>
        internal static bool LoadPluginFile(string fileName)
        {
            try
            {
                var assembly = Assembly.LoadFrom(fileName);
                foreach (var type in assembly.GetTypes())
                {
                    if (!type.IsPublic || type.IsAbstract)
                        continue;

                    if (typeof(Api.IPlugin).IsAssignableFrom(type))
                    {
                        var plugin = new Interfaces.AvailablePlugin
                        {
                            AssemblyPath = fileName,
                            Instance = (Api.IPlugin)Activator.CreateInstance(type)
                        };
                        plugin.Instance.Host = PluginHost;
                        plugin.Instance.Tools = new Interfaces.ToolsWrapper();
                        plugin.Instance.Initialize();
                        LoadedPlugins.Add(plugin);
                    }
                    else if (typeof(ApiV2.Interfaces.IPlugin).IsAssignableFrom(type))
                    {
                        var plugin = new InterfacesV2.AvailablePlugin
                        {
                            AssemblyPath = fileName,
                            Instance = (ApiV2.Interfaces.IPlugin)Activator.CreateInstance(type)
                        };
                        plugin.Instance.Initialize(PluginHostv2);
                        LoadedPluginsv2.Add(plugin);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Tools.SDebug("Error loading plugin: " + Path.GetFileName(fileName));
                RtlAwareBox.Show(Language.ThereWasAnErrorLoadingThePlugin + ": " + Path.GetFileName(fileName) + Environment.NewLine +
                                 Environment.NewLine + ex.GetBaseException(), Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Disposes the plugins loaded from a file, drops them from the lists and drops the
        /// commands, identifiers and script engines they hooked. The assembly itself stays loaded
        /// until the program ends.
        /// </summary>
        internal static void UnLoadPluginFile(string fileName)
        {
            for (var i = LoadedPlugins.Count - 1; i >= 0; i--)
            {
                if (!Strings.Compare(LoadedPlugins[i].AssemblyPath, fileName, true))
                    continue;

                DisposePlugin(LoadedPlugins[i].Instance);
                LoadedPlugins.RemoveAt(i);
            }

            for (var i = LoadedPluginsv2.Count - 1; i >= 0; i--)
            {
                if (!Strings.Compare(LoadedPluginsv2[i].AssemblyPath, fileName, true))
                    continue;

                DisposePlugin(LoadedPluginsv2[i].Instance);
                LoadedPluginsv2.RemoveAt(i);
            }

            PluginHost.Commands.RemoveAll(c => Strings.Compare(c.Filename, fileName, true));
            PluginHostv2.Commands.RemoveAll(c => Strings.Compare(c.Filename, fileName, true));
            PluginHostv2.Identifiers.RemoveAll(c => Strings.Compare(c.Filename, fileName, true));
            PluginHostv2.Engines.RemoveAll(e => Strings.Compare(e.Filename, fileName, true));
            Options.Options.InitCommands(Options.Options.Commands, true, true);
        }

        /// <summary>
        /// Finds a loaded plugin by its full path or by its file name alone, ignoring case.
        /// Returns the loaded entry (legacy or v2), or null when no plugin came from that file.
        /// </summary>
        internal static object FindPlugin(string pathOrFileName)
        {
            if (string.IsNullOrEmpty(pathOrFileName))
                return null;

            foreach (var plugin in LoadedPlugins)
            {
                if (IsFile(plugin.AssemblyPath, pathOrFileName))
                    return plugin;
            }

            foreach (var plugin in LoadedPluginsv2)
            {
                if (IsFile(plugin.AssemblyPath, pathOrFileName))
                    return plugin;
            }

            return null;
        }

        /// <summary>
        /// Disposes every loaded plugin and empties the lists; called when the program closes.
        /// </summary>
        internal static void ClosePlugins()
        {
            foreach (var plugin in LoadedPlugins)
                DisposePlugin(plugin.Instance);
            LoadedPlugins.Clear();

            foreach (var plugin in LoadedPluginsv2)
                DisposePlugin(plugin.Instance);
            LoadedPluginsv2.Clear();
        }

        private static bool IsFile(string assemblyPath, string pathOrFileName)
        {
            return Strings.Compare(assemblyPath, pathOrFileName, true) ||
                   Strings.Compare(Path.GetFileName(assemblyPath), pathOrFileName, true);
        }

        /// <summary>
        /// An error in a plugin's Dispose is shown like any other plugin error and does not stop
        /// the others from being disposed.
        /// </summary>
        private static void DisposePlugin(Api.IPlugin plugin)
        {
            try
            {
                plugin.Dispose();
            }
            catch (Exception ex)
            {
                Interfaces.PluginHost.ShowPluginError(ex);
            }
        }

        private static void DisposePlugin(ApiV2.Interfaces.IPlugin plugin)
        {
            try
            {
                plugin.Dispose();
            }
            catch (Exception ex)
            {
                InterfacesV2.PluginHost.ShowPluginError(ex);
            }
        }
    }
}
