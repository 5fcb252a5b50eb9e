using CyveZo.Nibelung.ATT;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack
{
    /// <summary>
    /// ATT layer that knows the vendor attribute error codes.
    /// </summary>
    public interface IJalvivikAttLayer : IAttLayer
    {
    }
}
