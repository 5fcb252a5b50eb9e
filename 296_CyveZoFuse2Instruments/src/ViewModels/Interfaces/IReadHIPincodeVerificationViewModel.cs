namespace Cyvezo.Fuse2.Instruments.ViewModels.Interfaces
{
    /// <summary>
    /// View model of the ReadHIPincodeVerificationView; the view takes it as its data context.
    /// </summary>
    public interface IReadHIPincodeVerificationViewModel
    {
    }
}
