/*
 * Event arguments carrying a vendor data byte payload with its packet info. The constructor
 * rejects a null array, so Data and ToString can rely on it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Events
{
    /// <summary>
    /// Event args for the custom TestModeEcho data.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class VendorDataEventArgs : HandledBaseEventArgs
    {
        public byte[] Data { get; }

        public VendorDataEventArgs(byte[] data, IncomingPacketInfo packetInfo)
            : base(packetInfo)
        {
            Data = data ?? throw new ArgumentNullException("data");
        }

        public override string ToString()
        {
            // Prints only the payload length, not its bytes.
            return $"Data length: {Data.Length}, Handled: {Handled}";
        }
    }
}
