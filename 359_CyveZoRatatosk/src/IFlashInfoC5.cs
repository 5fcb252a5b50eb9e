using CyveZo.Ratatosk.Common;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The flash info a Coyote5 reports.
    /// </summary>
    public interface IFlashInfoC5 : IFlashInfoCommon
    {
    }
}
