/*
 * Declares a device identity contract that exposes raw bytes, and enums with explicit numeric
 * values for scan state, scan type, signal strength and manager state.
 */
namespace CyveZo.XPlatform.Ble.Contracts {
    public interface IDeviceIdentity {
        byte[] Identity { get; }

    }

    public enum ScanState {
        Scanning = 0,
        NotScanning = 1
    }

    public enum ScanType {
        Active = 0,
        Passive = 1
    }

    public enum SignalStrength {
        Uninitialized = 0,
        Weak = 1,
        Medium = 2,
        Strong = 3
    }

    public enum BleManagerState {
        Off = 0,
        On = 1,
        Uninitialized = 2
    }
}
