/*
 * SplitContainer subclass with an empty constructor, so it behaves exactly like SplitContainer.
 */
using System.Windows.Forms;

namespace ZensaLix.GUI.Controls
{
    internal class CustomSplitContainer : SplitContainer
    {
        public CustomSplitContainer()
        {
        }
    }
}
