using System.Collections.Generic;

namespace ZensaLix
{
    // Holds list of icon names available in a resource dll
    class IconResInfo
    {
        /// <summary>
        /// Entries allocate unmanaged memory when their Value is read; Dispose releases it.
        /// </summary>
        internal readonly List<ResourceName> IconNames = new List<ResourceName>();
    }
}
