/*
 * A plain data holder with no logic: a name, an identifier, two flags and four integers, each left
 * at its default until assigned.
 */
namespace ZensaLix.IRC.Core
{
    internal class ServerDebug
    {
        internal string Name;
        internal string Identifier;
        internal bool Timestamp;
        internal bool ExtraDebug;
        internal int Color;
        internal int RecieveColor;
        internal int OutboundColor;
        internal int UtfEncode;
    }
}
