/*
 * Holds one capability's name and value, both empty by default, and whether it is enabled, all set
 * together by the constructor.
 */
namespace ZensaLix.IRC.Core
{
    internal class IRCv3CapItem
    {
        internal bool Enabled;
        internal string Name = string.Empty;
        internal string CapValue = string.Empty;

        internal IRCv3CapItem(string name, string val, bool enabled)
        {
            Name = name;
            CapValue = val;
            Enabled = enabled;
        }
    }
}
