/*
 * Device task that carries a lock or unlock flag for the I2C bus and shows it in ToString.
 */
using CyveZo.Ratatosk.Communication.ServiceContracts.DeviceTask;

namespace CyveZo.Ratatosk.Communication.HiPro.Service.Tasks;

internal sealed class LockI2CTask : DeviceTask
{
    public LockI2CTask(bool lockAction)
    {
        LockAction = lockAction;
    }

    public bool LockAction { get; }

    public override string ToString()
    {
        return $"{nameof(LockAction)}: {LockAction}";
    }
}
