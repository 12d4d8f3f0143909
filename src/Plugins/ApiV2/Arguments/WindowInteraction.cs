/*
 * Holds the argument objects for window and edit box events: key down and up, context menus,
 * buffer scrolls, focus changes, and windows being opened, closed or renamed. Two classes pass
 * Windows Forms objects straight through: KeyEventArgs for keys and a ToolStripItemCollection for
 * menus. Handlers therefore work on those same objects rather than copies. Four classes carry a
 * lone window, and the focus class adds the previous one.
 */
using System.Windows.Forms;
using ZensaLix.Plugins.ApiV2.Enumerators;
using ZensaLix.Plugins.ApiV2.Interfaces;

namespace ZensaLix.Plugins.ApiV2.Arguments.WindowInteraction
{
    /// <summary>
    /// Arguments of the EditboxKeyDown event.
    /// </summary>
    public class EditboxKeyDownArgs
    {
        /// <summary>
        /// KeyEventArgs is a Windows Forms reference type whose Handled and SuppressKeyPress
        /// properties can be set. A handler can change those on the stored object, or replace the
        /// whole object through this class's setter.
        /// </summary>
        public EditboxKeyDownArgs(IWindow window, IEditbox editbox, KeyEventArgs keyEventArgs)
        {
            this.Window = window;
            this.Editbox = editbox;
            this.KeyEventArgs = keyEventArgs;
        }

        public IWindow Window { get; }

        public IEditbox Editbox { get; }

        public KeyEventArgs KeyEventArgs { get; set; }
    }

    /// <summary>
    /// Arguments of the EditboxKeyUp event.
    /// </summary>
    public class EditboxKeyUpArgs
    {
        /// <summary>
        /// Unlike the key-down class, KeyEventArgs has no setter here, though the object it points
        /// to can still be changed through its own properties.
        /// </summary>
        public EditboxKeyUpArgs(IWindow window, IEditbox editbox, KeyEventArgs keyEventArgs)
        {
            this.Window = window;
            this.Editbox = editbox;
            this.KeyEventArgs = keyEventArgs;
        }

        public IWindow Window { get; }

        public IEditbox Editbox { get; }

        public KeyEventArgs KeyEventArgs { get; }
    }

    /// <summary>
    /// Arguments of the Menu event.
    /// </summary>
    public class MenuEventArgs
    {
        /// <summary>
        /// menuItems is kept as the same collection passed in, so items a handler adds or removes
        /// through MenuItems change that collection itself.
        /// </summary>
        public MenuEventArgs(IWindow window, MenuType menuType, MenuContext menuContext, string text, ToolStripItemCollection menuItems, EatData eatData)
        {
            this.Window = window;
            this.MenuType = menuType;
            this.MenuContext = menuContext;
            this.Text = text;
            this.MenuItems = menuItems;
            this.EatData = eatData;
        }

        public IWindow Window { get; }

        public MenuType MenuType { get; }

        public MenuContext MenuContext { get; }

        public string Text { get; }

        public ToolStripItemCollection MenuItems { get; }

        public EatData EatData { get; set; }
    }

    /// <summary>
    /// Arguments of the WindowBufferScrolled event.
    /// </summary>
    public class WindowBufferScrolledArgs
    {
        public WindowBufferScrolledArgs(IWindow window)
        {
            this.Window = window;
        }

        public IWindow Window { get; }
    }

    /// <summary>
    /// Arguments of the WindowClosed event.
    /// </summary>
    public class WindowCloseArgs
    {
        public WindowCloseArgs(IWindow window)
        {
            this.Window = window;
        }

        public IWindow Window { get; }
    }

    /// <summary>
    /// Arguments of the WindowFocusChanged event.
    /// </summary>
    public class WindowFocusArgs
    {
        /// <summary>
        /// previousWindow is stored as given, and nothing here checks that it differs from window
        /// or is non-null.
        /// </summary>
        public WindowFocusArgs(IWindow window, IWindow previousWindow)
        {
            this.Window = window;
            this.PreviousWindow = previousWindow;
        }

        public IWindow Window { get; }

        public IWindow PreviousWindow { get; }
    }

    /// <summary>
    /// Arguments of the WindowOpened event.
    /// </summary>
    public class WindowOpenArgs
    {
        public WindowOpenArgs(IWindow window)
        {
            this.Window = window;
        }

        public IWindow Window { get; }
    }

    /// <summary>
    /// Arguments of the WindowRenamed event.
    /// </summary>
    public class WindowRenamedArgs
    {
        public WindowRenamedArgs(IWindow window)
        {
            this.Window = window;
        }

        public IWindow Window { get; }
    }
}
