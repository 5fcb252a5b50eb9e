using System;
using CyveZo.Nibelung.ATT;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.GAP;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.NoahLink;
using CyveZo.Nibelung.SMP;
using Nibelung.Domain;
namespace CyveZo.Nibelung.Communication
{
    /// <summary>
    /// Defines the contract for a BLE Host Controller.
    /// </summary>
    public interface IBleHostController : IDisposable
    {
        /// <summary>
        /// Gets the GAP layer controller.
        /// </summary>
        IGapLayer Gap { get; }

        /// <summary>
        /// Gets the ATT layer controller.
        /// </summary>
        IAttLayer Att { get; }

        /// <summary>
        /// Gets the HCI layer controller.
        /// </summary>
        IHciLayer Hci { get; }

        /// <summary>
        /// Gets the HCI lower layer.
        /// </summary>
        IHciEvents HciEvents { get; }

        /// <summary>
        /// Gets the noahlink layer.
        /// </summary>
        IAirLink AirLink { get; }

        /// <summary>
        /// Gets the security manager.
        /// </summary>
        ISecurityManager SecurityManager { get; }

        /// <summary>
        /// Nibelung Options
        /// </summary>
        NibelungOptions Options { get; }

        /// <summary>
        /// Returns true if disposed
        /// </summary>
        bool Disposed { get; }

        /// <summary>
        /// Connects and initializes this instance.
        /// </summary>
        bool ConnectAndInitialize();

        /// <summary>
        /// Checks the Bluetooth address held by this instance, since the method takes no address
        /// argument. It returns a plain bool with no reason, so a caller that needs to know why an
        /// address is rejected cannot learn it here. GenerateAndSetRandomBluetoothAddress is the
        /// member in this contract that changes that address, while GenerateRandomBtAddress only
        /// returns a new one.
        /// </summary>
        bool IsValidBluetoothAddress();

        /// <summary>
        /// Generates a random bluetooth address and
        /// sets it for the Nibelung.
        /// </summary>
        Address GenerateAndSetRandomBluetoothAddress(byte[] irk);

        /// <summary>
        /// Generates a random bluetooth address.
        /// </summary>
        Address GenerateRandomBtAddress(byte[] irk);
    }
}
