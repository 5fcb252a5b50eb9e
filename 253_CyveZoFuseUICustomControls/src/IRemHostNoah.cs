/*
 * Host hooks to start the Rem module for an ear side, stop it, and save curves for a side, each
 * returning a bool.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls
{
    public interface IRemHostNoah
    {
        bool StartRemModule(EarSide side);
        bool StopRemModule();
        bool Save(CyveZo.Fuse.Common.CurveCollection remCurves, EarSide side);
    }
}
