using ZensaLix.Options;
using ZensaLix.Plugins.Api;

namespace ZensaLix.Plugins.Interfaces
{
    /// <summary>
    /// The editbox settings as the legacy plugins see them: the static General options.
    /// </summary>
    public class EditboxOptions : IEditboxOptions
    {
        public string TabCompleteSuffix { get { return General.TabCompleteSuffix; } set { General.TabCompleteSuffix = value; } }

        public string TabCompleteSuffixFirstWord { get { return General.FirstWordSuffix; } set { General.FirstWordSuffix = value; } }
    }
}
