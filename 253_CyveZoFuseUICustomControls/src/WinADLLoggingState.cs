/*
 * Pairs an ADL logging-state value with its display name. ToString returns the name's text only
 * when the name has a positive StringID, and otherwise returns an empty string.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.ADLEVFTCommon;
namespace CyveZo.Fuse.UI.CustomControls
{
    public class WinADLLoggingState
    {
        public WinADLLoggingState(ADLLoggingStates adlState, ObjectName stateName)
        {
            ADLState = adlState;
            StateName = stateName;
        }
        #region Public members
        public ADLLoggingStates ADLState { get; set; }
        public ObjectName StateName { get; set; }
        public override string ToString()
        {
            // A null name, or one with a zero or negative id, shows as empty text even if
            // StringValue is set.
            if (StateName != null && StateName.StringID > 0)
                return StateName.StringValue;
            else
                return string.Empty;
        }
        #endregion
    }
}
