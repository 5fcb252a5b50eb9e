/*
 * Supplies the tele-audiology sidebar's view model, which passes its string and dialog services to
 * BaseViewModel and, once initialized, registers the string IDs declared in its nested
 * RunTimeStringIDs class.
 */
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using System.Runtime.CompilerServices;
using System.Windows;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class TeleAudiologySidebarViewModel: BaseViewModel, ITeleAudiologySidebarViewModel
    {
        public TeleAudiologySidebarViewModel(
            IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService)
            : base(stringServiceViewModel, cyvezoDialogService)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // Passes the whole RunTimeStringIDs type rather than single IDs, so a constant added
            // to that class is covered by this call.
            AddStrings(typeof(RunTimeStringIDs));
        }

        #region RunTimeStrings

        internal static class RunTimeStringIDs
        {
            /// <summary>
            /// Holds the ID used for the sidebar title, kept as a string.
            /// </summary>
            public const string SidebarTitle = "10194";           
        }

        #endregion
    }
}
