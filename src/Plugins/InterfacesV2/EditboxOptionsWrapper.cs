/*
 * Lets plugins read and change the two tab-completion suffix settings by forwarding to General.
 * Every instance therefore sees the same values.
 */
using ZensaLix.Options;

namespace ZensaLix.Plugins.InterfacesV2
{
    public class EditboxOptionsWrapper : ZensaLix.Plugins.ApiV2.Interfaces.IEditboxOptions
    {
        public string TabCompleteSuffix
        {
            get => General.TabCompleteSuffix;
            set => General.TabCompleteSuffix = value;
        }

        public string TabCompleteSuffixFirstWord
        {
            get => General.FirstWordSuffix;
            set => General.FirstWordSuffix = value;
        }
    }
}
