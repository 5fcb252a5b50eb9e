namespace CyveZo.Fuse2.RemoteFineTuning.Models
{
    /// <summary>
    /// Class for Dispenser info model.
    /// </summary>
    public class DispenserInfoModel
    {
        /// <summary>
        /// Gets or sets the dispenser store id.
        /// </summary>
        public string? DispenserStoreID { get; set; }

        /// <summary>
        /// Gets or sets the session notes.
        /// </summary>
        public string? SessionNotes { get; set; }

        /// <summary>
        /// Gets or sets the dispenser message.
        /// </summary>
        public string? DispenserMessage { get; set; }
    }
}
