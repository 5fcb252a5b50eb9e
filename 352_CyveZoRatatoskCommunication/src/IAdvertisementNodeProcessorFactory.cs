using CyveZo.Ratatosk.Communication.Advertisement;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Makes the advertisement node processor of one WebLink detection run; the host that
    /// registers the BLE manager hands it in.
    /// </summary>
    public interface IAdvertisementNodeProcessorFactory
    {
        IAdvertisementNodeProcessor Create(ScanParameters scanParameters);
    }
}
