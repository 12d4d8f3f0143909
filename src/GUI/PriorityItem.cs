// ReSharper disable once CheckNamespace
namespace ZensaLix.GUI
{
    /// <summary>
    /// A to-do comment of a script: its zero-based line, its text and its priority (higher first).
    /// </summary>
    internal sealed class PriorityItem
    {
        internal int Line { get; set; }

        internal string Text { get; set; }

        internal int Priority { get; set; }
    }
}
