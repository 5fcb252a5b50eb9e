using System;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// What detection read from one instrument: its name, label, serial number, network addresses
    /// and the side it was found on.
    /// </summary>
    public struct DetectedDeviceInformation
    {
        public StringVersion DeviceName { get; set; }

        public int PrivateLabel { get; set; }

        public string SerialNumber { get; set; }

        public int NetworkAddress { get; set; }

        public int OtherNetworkAddress { get; set; }

        public PairedState NetworkPairedState { get; set; }

        public int OptionsForDevice { get; set; }

        public DateTimeOffset DateModified { get; set; }

        public FuseDoNotBootFlag DoNotBootFlag { get; set; }

        /// <summary>
        /// Null until detection or connection sets the side.
        /// </summary>
        public EarSide? ConnectedSide { get; set; }

        public Guid ProductID { get; set; }

        public Guid CdiID { get; set; }
    }
}
