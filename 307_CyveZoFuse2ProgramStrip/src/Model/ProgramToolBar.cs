/*
 * Bindable view-model for one tool bar entry, identified by a dialog id and an object name. Its
 * enabled state, tool tip and automation id raise change notifications through SetProperty from
 * the base view-model, so bound controls update whenever these values are set.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ProgramStrip.Model
{
    public class ProgramToolBar : BaseViewModel
    {
        public ObjectName ToolBarName { get; private set; }

        /// <summary>
        /// Leaves ToolBarName, DialogId and AutomationId null and IsEnabled false, and passes null
        /// services to the base class.
        /// </summary>
        public ProgramToolBar() : base(null, (ICyveZoDialogService)null)
        {
        }

        /// <summary>
        /// Tool bars built this way start enabled, and the automation id is an empty string when
        /// none is given.
        /// </summary>
        public ProgramToolBar(string dialogId, ObjectName toolBarName, string automationId = "") : base(null, (ICyveZoDialogService)null)
        {
            ToolBarName = toolBarName;
            DialogId = dialogId;
            IsEnabled = true;
            AutomationId = automationId;
        }

        public string DialogId { get; private set; }
        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { SetProperty(ref _IsEnabled, value); }
        }

        private string _ToolTip;
        /// <summary>
        ///  Extra information to help user on actions
        /// </summary>

        public string ToolTip
        {
            get { return _ToolTip; }
            set { SetProperty(ref _ToolTip, value); }
        }

        private string _AutomationId;

        public string AutomationId
        {
            get { return _AutomationId; }
            set { SetProperty(ref _AutomationId, value); }
        }
    }
}
