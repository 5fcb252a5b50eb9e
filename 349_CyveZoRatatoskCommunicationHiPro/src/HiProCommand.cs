namespace CyveZo.Ratatosk.Communication.HiPro.Service
{
    /// <summary>
    /// The kind of a run of batch commands the HiPro executes together.
    /// </summary>
    internal enum HiProCommand
    {
        Unset,
        Send,
        Receive,
        SetSpeed
    }
}
