using CyveZo.Nibelung;
using CyveZo.Ratatosk.Communication.Cpd.Stack;

namespace CyveZo.Ratatosk.Communication.Cpd
{
    /// <summary>
    /// Nibelung factory whose stack objects are the Jalvivik ones.
    /// </summary>
    public interface IJalvivikNibelungAbstractFactory : INibelungAbstractFactory
    {
        new IJalvivikBleHostController Controller { get; }

        new IJalvivikAttLayer AttLayer { get; }

        new IJalvivikHciLayer HciLayer { get; }
    }
}
