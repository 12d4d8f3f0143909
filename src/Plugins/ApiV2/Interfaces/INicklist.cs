using System.Collections.Generic;

namespace ZensaLix.Plugins.ApiV2.Interfaces
{
    /// <summary>
    /// The nicklist of a window.
    /// </summary>
    public interface INicklist
    {
        List<string> SelectedNicks { get; }
        List<string> Nicks { get; }
    }
}
