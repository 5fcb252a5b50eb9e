/*
 * Starts and stops the measurement module for one ear, and saves a curve collection for a side.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Interfaces
{
    public interface IRemHostNoah
    {
        bool StartRemModule(EarSide side);
        bool StopRemModule();
        bool Save(CurveCollection remCurves, EarSide side);
    }
}
