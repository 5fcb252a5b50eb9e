/*
 * Window contract: read-only legacy process and exe names, and settable title, close-enabled and
 * starting state.
 */
namespace CyveZo.Fuse2.UICommon
{
    public interface ICyveZoWindow
    {
        string LegacyProcessName { get; }
        string LegacyExeName { get; }
        object WindowTitle { get; set; }
        bool IsCloseEnabled { get; set; }
        bool IsStarting { get; set; }
    }
}
