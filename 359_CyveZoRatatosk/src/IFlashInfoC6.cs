using CyveZo.Ratatosk.Common;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The flash info a Coyote6 reports.
    /// </summary>
    public interface IFlashInfoC6 : IFlashInfoCommon
    {
    }
}
