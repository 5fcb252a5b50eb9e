/*
 * Writes device-update images to the hearing instruments. There is one action per
 * WriteImagePackageConfiguration whose side has an instrument. The constructor takes the session's
 * current protocol and runs the actions in parallel under the binary protocol, otherwise
 * sequentially. Each action logs its errors and normalizes them to WriteImageException before
 * rethrowing.
 */
using CyveZo.Ratatosk.Product;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class WriteImageWorkFlowItem : WorkFlowItem
    {
        public WriteImagePackageConfiguration[] Images { get; internal set; }

        public WriteImageWorkFlowItem(FittingSession session) : base(session)
        {
            // Execution mode follows from the protocol, so it is fixed at construction. A later
            // protocol change does not affect this item.
            Protocols = session.CurrentProtocol;
            ExecutionType = WorkFlowExecutionTypes.Monaural | WorkFlowExecutionTypes.Binaural
                            | (Protocols.HasFlag(Protocols.BinaryProtocol) ? WorkFlowExecutionTypes.Parallel : WorkFlowExecutionTypes.Sequential);
        }

        protected override void InnerExecute()
        {
            // An empty array is allowed and writes nothing, but a null one is rejected.
            if (Images == null)
                throw new WorkFlowOperationException("Missing the image");

            // Configurations for sides without an instrument are dropped here rather than reported
            // as errors.
            var executions = Images.Where(writeImageOption => FittingSession.GetHearingInstrument(writeImageOption.Side) != null)
                .Select(writeImageOption => CreateWriteImageAction(writeImageOption))
                .ToArray();

            if (ExecutionType.HasFlag(WorkFlowExecutionTypes.Parallel))
            {
                // Parallel.Invoke runs every action and reports failures together as an
                // AggregateException.
                Parallel.Invoke(executions);
            }
            else
            {
                // In sequential mode the first failing action stops the remaining ones.
                foreach (var action in executions)
                    action();
            }
        }

        private Action CreateWriteImageAction(WriteImagePackageConfiguration packageConfiguration)
        {
            return () => {
                try
                {
                    var hi = this.FittingSession.GetHearingInstrument(packageConfiguration.Side);
                    // The instrument is looked up again when the action runs, because it may have
                    // disappeared since the filter in InnerExecute.
                    if (hi == null)
                        throw new InvalidOperationException("Unable to write image due to null hearing instrument.");

                    RaiseProgressEvent(0, $"Writing image on {packageConfiguration.Side} side (mode: {packageConfiguration.Mode})");
                    Channel c = Channel.CreateChannel(this.FittingSession.CommunicationDevice, packageConfiguration.Side);
                    hi.WriteImage(c, packageConfiguration.DeviceUpdatePackage, packageConfiguration.Mode);

                    RaiseProgressEvent(100, $"Done writing image for {packageConfiguration.Side} side (mode: {packageConfiguration.Mode})");
                }
                catch (WriteImageException imageException)
                {
                    logger.Error(imageException, $"WriteImageException occurs in {nameof(CreateWriteImageAction)}: {imageException}");
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other failure becomes a WriteImageException with the
                    // CreateArchiveException code, keeping the original exception as its inner
                    // exception.
                    var exception = new WriteImageException("Unexpected error occurred while creating action for committing DFU package",
                        packageConfiguration.Side,
                        WriteImageErrorCode.CreateArchiveException,
                        ex);
                    logger.Error(exception, $"Error during write image: {exception}");
                    throw exception;
                }
            };
        }
    }
}
