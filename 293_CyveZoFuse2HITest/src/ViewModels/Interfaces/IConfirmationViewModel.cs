namespace CyveZo.Fuse2.HITest.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the ConfirmationView; the view takes it as its data context.
    /// </summary>
    public interface IConfirmationViewModel
    {
    }
}
