using CyveZo.Fuse3.Dispatch.Interfaces;

/// <summary>
/// Stand-in for the shell's WPF dispatcher (111's, registered by App.RegisterTypes), which has no
/// WPF thread here: every action runs at once on the caller's thread.
/// </summary>
internal sealed class InlineDispatcher : IDispatcher
{
    public bool CheckAccess() => true;
    public void Invoke(Action action) => action();
    public void Invoke(Action action, DispatcherPriority dispatcherPriority) => action();
    public Task BeginInvoke(Action action) { action(); return Task.CompletedTask; }
    public Task BeginInvoke(Action action, DispatcherPriority dispatcherPriority) { action(); return Task.CompletedTask; }
}
