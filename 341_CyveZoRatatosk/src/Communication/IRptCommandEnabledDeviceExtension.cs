namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Interface definition that describes the extension with RPT command capabilities to a CommunicationDevice.
    /// </summary>
    internal interface IRptCommandEnabledDeviceExtension
    {
        /// <summary>
        /// Sends an RPT command.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="data">The data.</param>
        void SendRptCommand(Side side, byte[] data);
    }
}
