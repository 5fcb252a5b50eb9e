namespace CyveZo.Nibelung.Communication.Base.L2CAP.Response
{
    /// <summary>
    /// Response to a <see cref="ILeCommands.LeCreditBasedConnectionRequest"/>, that describes a failure with result unknown.
    /// </summary>
    public class LeCreditBasedConnectionResponse_Rejected : LeCreditBasedConnectionResponse
    {
        /// <summary>
        /// Casts 255 to the result enum for an unknown failure; it passes the non-Success check,
        /// and StatusMessage formats it as 0xFF.
        /// </summary>
        public LeCreditBasedConnectionResponse_Rejected() 
            : base((LeCreditBasedConnectionResult)255)
        {
        }
    }
}
