namespace CyveZo.Ratatosk.Communication.Cpd.Ble.Helpers
{
    /// <summary>
    /// Hands out the priority of the next connection and takes it back when the connection ends.
    /// </summary>
    public interface IConnectionTypeSelector
    {
        /// <summary>
        /// True for high priority, false for low; null when no connection is left.
        /// </summary>
        bool? GetNextConnectionPriority();

        void FreeConnectionPriority(bool highPriority);
    }
}
