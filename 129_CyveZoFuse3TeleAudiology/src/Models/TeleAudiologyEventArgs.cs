/*
 * Carries a snapshot of a tele-audiology session as event data. Because it is both EventArgs and
 * ITeleAudiologyViewModel, one object holds the dock view, session phase flags, patient audio and
 * video flags, weblink status and a simulate request, all freely settable.
 */
using System;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Shared.Common;
namespace CyveZo.Fuse3.TeleAudiology.Models
{
    public class TeleAudiologyEventArgs : EventArgs, ITeleAudiologyViewModel
    {
        public Object DockView { get; set; }
        public bool IsSessionDocked { get; set; }
        public bool IsSessionInitializing { get; set; }
        public bool IsSessionConnecting { get; set; }
        public bool IsSessionInProgress { get; set; }
        public bool IsSessionConnected { get; set; }
        public bool IsPatientVideoOn { get; set; }
        public bool IsPatientAudioOn { get; set; }
        public bool CanReadFromDataBase { get; set; }
        public WeblinkStatus WeblinkStatus { get; set; }
        public bool SimulateRequested { get; set; }
    }
}
