/*
 * Pairs an ear side with a REM data type, and both can be set, to mark which ear and which
 * measurement a view model handles.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Pediatrics.Support
{
    public interface ISideREMType
    {
        #region Properties

        EarSide Side { get; set; }

        RemDataType RemDataType { get; set; }

        #endregion
    }
}
