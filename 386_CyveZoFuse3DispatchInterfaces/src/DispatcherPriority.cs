namespace CyveZo.Fuse3.Dispatch.Interfaces
{
    /// <summary>
    /// The priorities an action can be dispatched with, lowest first.
    /// </summary>
    public enum DispatcherPriority
    {
        Invalid = -1,
        Inactive = 0,
        SystemIdle = 1,
        ApplicationIdle = 2,
        ContextIdle = 3,
        Background = 4,
        Input = 5,
        Loaded = 6,
        Render = 7,
        DataBind = 8,
        Normal = 9,
        Send = 10
    }
}
