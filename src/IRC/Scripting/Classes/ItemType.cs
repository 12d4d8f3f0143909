namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// The type of a MultiArrayItem, set by the /mtable switches T N B A V; $mtable().type gives
    /// its number.
    /// </summary>
    internal enum ItemType
    {
        Text,
        Number,
        Boolean,
        Array,
        Bvar
    }
}
