using System;

namespace ZensaLix.Plugins
{
    /// <summary>
    /// A command or identifier hooked by a plugin: its name without the slash, the file of the
    /// plugin that hooked it, and (for the v2 API) the handler to call.
    /// </summary>
    internal sealed class PluginCommand
    {
        internal string Command { get; set; }

        internal string Filename { get; set; }

        internal Delegate Handler { get; set; }
    }
}
