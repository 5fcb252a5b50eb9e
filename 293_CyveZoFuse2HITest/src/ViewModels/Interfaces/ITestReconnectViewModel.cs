namespace CyveZo.Fuse2.HITest.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the TestReconnectView; the view takes it as its data context.
    /// </summary>
    public interface ITestReconnectViewModel
    {
    }
}
