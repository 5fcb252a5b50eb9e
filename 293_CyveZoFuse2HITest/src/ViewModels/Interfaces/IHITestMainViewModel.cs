namespace CyveZo.Fuse2.HITest.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the HITestMainView; the view takes it as its data context.
    /// </summary>
    public interface IHITestMainViewModel
    {
    }
}
