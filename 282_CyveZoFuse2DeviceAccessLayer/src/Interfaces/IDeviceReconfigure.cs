/*
 * Defines a device handler that reconfigures right and left products and moves UI calibration data
 * between devices and a per-side two-dimensional double array.
 */
using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces
{
    public interface IDeviceReconfigure : IDeviceHandler
    {
        Task<bool> ReconfigureAsync(IProduct rightProduct, IProduct leftProduct);
        Task ReadUICalibrationFromDevicesAsync(EarSide side, int currentProgramIndex);
        Task WriteUICalibrationToHearingInstrument(EarSide side);
        double[,] GetUICalibrationData(EarSide side);
    }
}
