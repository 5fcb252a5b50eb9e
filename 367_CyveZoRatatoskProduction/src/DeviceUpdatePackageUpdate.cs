using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Production
{
    /// <summary>
    /// Used to pass data to the callback that runs the device package updates.
    /// </summary>
    internal sealed class DeviceUpdatePackageUpdate:IDeviceUpdatePackageUpdate
    {
        /// <summary>
        /// Collection of update commands
        /// </summary>
        public List<LayoutItem> LayoutItems
        {
            // Get-only, so the list reference is fixed once the constructor has run, though its
            // contents can still change.
            get;
        }

        /// <summary>
        /// Hearing instrument instance
        /// </summary>
        public HearingInstrument HearingInstrument
        {
            get;
        }

        /// <summary>
        /// Gets the step executed by the <see cref="DevicePackageUpdateStep"/> 
        /// </summary>
        public DevicePackageUpdateStep Step
        {
            get;
        }

        /// <summary>
        /// Construct an device update package update instance
        /// </summary>
        /// <param name="hearingInstrument">Hearing instrument instance</param>
        /// <param name="packageUpdateStep">Package update step</param>
        /// <param name="layoutItems">Collection of layout items for a specific tune or file update</param>
        public DeviceUpdatePackageUpdate(HearingInstrument hearingInstrument, DevicePackageUpdateStep packageUpdateStep, 
            List<LayoutItem> layoutItems = null)
        {
            // The hearing instrument is required and a null one fails at construction, while the
            // step is a value and is stored as given.
            HearingInstrument = hearingInstrument ?? throw new ArgumentNullException(nameof(hearingInstrument));
            Step = packageUpdateStep;
            // Layout items may be null when the step updates neither a tune nor a file, so readers
            // must check before iterating.
            LayoutItems = layoutItems;
        }
    }
}
