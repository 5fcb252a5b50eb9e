namespace CyveZo.Fuse2.HIFirmwareUpdate
{
    using System.Threading.Tasks;

    using CyveZo.Fuse2.ContextClient;

    /// <summary>
    /// Starts the hearing instrument firmware update
    /// </summary>
    /// <seealso cref="CyveZo.Fuse2.ContextClient.IHIFirmwareUpdateInvoker" />
    public class HIFirmwareUpdateInvoker : IHIFirmwareUpdateInvoker
    {
        /// <summary>
        /// The firmware update context
        /// </summary>
        private IHIFirmwareUpdateContext _HIFirmwareUpdateContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="HIFirmwareUpdateInvoker"/> class.
        /// </summary>
        /// <param name="hifirmwareUpdateContext">The context.</param>
        public HIFirmwareUpdateInvoker(IHIFirmwareUpdateContext hifirmwareUpdateContext)
        {
            // The context is injected per invoker, so each update is started through whichever
            // context instance the container resolved for this invoker.
            this._HIFirmwareUpdateContext = hifirmwareUpdateContext;
        }

        /// <summary>
        /// Begins the hearing instrument firmware update.
        /// </summary>
        /// <returns></returns>
        public Task BeginHIFirmwareUpdate() => this._HIFirmwareUpdateContext.InitiateHIFirmwareUpdate();
    }
}
