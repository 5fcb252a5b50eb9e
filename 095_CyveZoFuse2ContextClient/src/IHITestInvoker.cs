namespace CyveZo.Fuse2.ContextClient;

/// <summary>
/// Contract for starting the instrument test flow.
/// </summary>
public interface IHITestInvoker
{
    /// <summary>
    /// Activates the HI Test screen
    /// </summary>
    Task BeginHITest();
}
