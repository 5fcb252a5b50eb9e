/*
 * Read-only session and media state flags plus weblink status; DockView is the one settable member
 * and is typed object, so any view instance fits it.
 */
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.UICommon
{
    public interface ITeleAudiologyViewModel
    {
        object DockView { get; set; }

        bool IsSessionDocked { get; }

        bool IsSessionInitializing { get; }

        bool IsSessionConnecting { get; }

        bool IsSessionInProgress { get; }

        bool IsSessionConnected { get; }

        bool IsPatientVideoOn { get; }

        bool IsPatientAudioOn { get; }

        bool CanReadFromDataBase { get; }

        WeblinkStatus WeblinkStatus { get; }

        bool SimulateRequested { get; }
    }
}
