namespace CyveZo.Ratatosk.Communication.Advertisement.Model
{
    /// <summary>
    /// The mode a node advertises: what it is doing and whether it can be connected for fitting.
    /// Off is the default, meaning no mode was advertised.
    /// </summary>
    public enum AdvertisementNodeMode
    {
        Off = 0,
        Stream,
        Normal,
        Bimodal,
        Asha,
        CrossLink,
        Fitting,
        Dfu,
        Service,
        Charging,
        NotConnectible,
        Bluetooth,
        ClassicPairing,
        ExtendedPayload,
        LoanPairing,
        MitePairing,
        MultiPairing,
        NoahLinkPairing,
        PushCam,
        Random
    }
}
