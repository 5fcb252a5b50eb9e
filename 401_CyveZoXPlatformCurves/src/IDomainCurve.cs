using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// A curve of one kind at one input level.
    /// </summary>
    public interface IDomainCurve : ICurve
    {
        CurveType CurveType { get; set; }

        InputLevel SoundInputLevel { get; set; }
    }
}
