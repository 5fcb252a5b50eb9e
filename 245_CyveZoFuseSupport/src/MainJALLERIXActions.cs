using System;

namespace CyveZo.Fuse.Support
{
    /// <summary>
    /// Actions the main program hands to the dialogs that run inside it (used by
    /// the connection dialog): launching the main fitting software once a connection
    /// made outside it completes. Null when no main program has set it.
    /// </summary>
    public static class MainJALLERIXActions
    {
        public static Action LaunchMainFittingSoftware;
    }
}
