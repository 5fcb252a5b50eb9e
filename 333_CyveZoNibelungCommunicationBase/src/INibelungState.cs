namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// ClosingDown has a public setter, so any holder of this interface can flag shutdown.
    /// </summary>
    public interface INibelungState
    {
        /// <summary>
        /// Indicates that the hci layer is terminating due to mainframe is exiting
        /// </summary>
        bool ClosingDown { get; set; }
    }
}
