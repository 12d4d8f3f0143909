namespace ZensaLix.Plugins.ApiV2.Arguments.Application
{
    /// <summary>
    /// Arguments of the ApplicationClosing event.
    /// </summary>
    public class ApplicationClosingArgs
    {
        public ApplicationClosingArgs()
        {
        }
    }

    /// <summary>
    /// Arguments of the ApplicationFocusChanged event.
    /// </summary>
    public class ApplicationFocusChangedArgs
    {
        public ApplicationFocusChangedArgs()
        {
        }
    }

    /// <summary>
    /// Arguments of the ApplicationHostSuspended event.
    /// </summary>
    public class ApplicationHostSuspendedArgs
    {
        public ApplicationHostSuspendedArgs()
        {
        }
    }

    /// <summary>
    /// Arguments of the ApplicationHostWoken event.
    /// </summary>
    public class ApplicationHostWokenArgs
    {
        public ApplicationHostWokenArgs()
        {
        }
    }

    /// <summary>
    /// Arguments of the ApplicationOptionsChanged event.
    /// </summary>
    public class ApplicationOptionsChangedArgs
    {
        public ApplicationOptionsChangedArgs()
        {
        }
    }

    /// <summary>
    /// Arguments of the ApplicationStarted event.
    /// </summary>
    public class ApplicationStartedArgs
    {
        public ApplicationStartedArgs()
        {
        }
    }
}
