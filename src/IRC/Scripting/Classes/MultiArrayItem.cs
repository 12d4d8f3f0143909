namespace ZensaLix.IRC.Scripting.Classes
{
    /// <summary>
    /// MultiArray Item - An array item to hold an item
    /// </summary>
    internal class MultiArrayItem
    {
        internal string Item;
        /// <summary>
        /// Every assignment shown stores a string; Items holds the children of Array entries.
        /// </summary>
        internal object Value;
        internal ItemType ItemType;
        internal System.Collections.Generic.List<MultiArrayItem> Items = new System.Collections.Generic.List<MultiArrayItem>();
    }
}
