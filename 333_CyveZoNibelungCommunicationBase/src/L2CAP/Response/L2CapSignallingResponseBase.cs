namespace CyveZo.Nibelung.Communication.Base.L2CAP.Response
{
    /// <summary>
    /// The base class for an L2Cap Signalling response.
    /// </summary>
    public abstract class L2CapSignallingResponseBase
    {
        /// <summary>
        /// Protected and empty: this type only serves as the common base for the signalling
        /// response types.
        /// </summary>
        protected L2CapSignallingResponseBase()
        {
        }
    }
}
