namespace ZensaLix.Plugins.Api
{
    /// <summary>
    /// How much of an event a plugin eats: nothing, the printed text, or the text and the
    /// client's own handling. Keeps the numbers of Utils.Enums.EatData.
    /// </summary>
    public enum EatData
    {
        EatNone = 0,
        EatText = 1,
        EatAll = 2
    }
}
