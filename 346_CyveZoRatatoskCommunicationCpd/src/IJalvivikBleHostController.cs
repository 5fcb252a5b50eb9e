using CyveZo.Nibelung.Communication;
using CyveZo.Nibelung.GAP;
using CyveZo.Ratatosk.Communication.Cpd.Stack;

namespace CyveZo.Ratatosk.Communication.Cpd
{
    /// <summary>
    /// Host controller whose HCI layer is the Jalvivik one.
    /// </summary>
    public interface IJalvivikBleHostController : IBleHostController
    {
        new IJalvivikHciLayer Hci { get; }

        new IGapLayer Gap { get; }
    }
}
