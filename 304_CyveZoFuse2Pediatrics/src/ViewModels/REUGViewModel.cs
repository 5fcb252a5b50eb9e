/*
 * The REUG variant of the shared RECD/REUG view model. Its RemDataType is REUG, and it adds its
 * run-time strings after base initialization. IsInitialized guards Initialize so repeated calls do
 * nothing, and Dispose clears the flag so a later Initialize call runs again. The parameterless
 * constructor passes null for every dependency to the base.
 */
using Prism.Events;

using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class REUGViewModel : RECDREUGBaseViewModel, IREUGViewModel
    {
        private readonly IEventAggregator _EventAggregator;

        #region Construtors

        public REUGViewModel()
            : this(null, null, null, null, null, null)
        {

        }

        public REUGViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, RECDREUGSideViewModel rightSideViewModel,
              RECDREUGSideViewModel leftSideViewModel, RECDREUGCenterViewModel centerViewModel)
              : base(stringServiceManager, cyvezoDialogService, eventAggregator, rightSideViewModel, leftSideViewModel, centerViewModel)
        {
            _EventAggregator = eventAggregator;
        }

        #endregion

        #region Base Implementation

        public override void Initialize()
        {
            if (IsInitialized == false)
            {
                base.Initialize();

                // Strings are added only after base.Initialize succeeds, and the flag is set last,
                // so a failure here leaves Initialize able to be retried.
                AddStrings(typeof(RunTimeStringIDs));

                IsInitialized = true;
            }
        }

        #endregion

        /// <summary>
        /// This fixed value tells the base class that this instance works on REUG data.
        /// </summary>
        protected override RemDataType RemDataType
        {
            get
            {
                return RemDataType.REUG;
            }
        }

        public override void Dispose()
        {
            // The three children are disposed before the base; the null-conditional calls skip any
            // child that is null.
            RightRECDREUGSideViewModel?.Dispose();
            CenterRECDREUGViewModel?.Dispose();
            LeftRECDREUGSideViewModel?.Dispose();

            base.Dispose();

            // The flag is cleared after disposal so that the next Initialize call runs the full
            // setup again.
            IsInitialized = false;
        }
    }
}
