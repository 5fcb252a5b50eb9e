/*
 * A details view model that holds the shared InstrumentsContext region context and does its setup
 * once: it registers the nested string identifiers and clears its loading flags. Dispose resets
 * the initialized flag, so a later Initialize runs the setup again.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
    public class DetailsViewModel : BaseViewModel, IRegionContextAware<InstrumentsContext>
    {
        #region LocalMembers

        // RegionContext
        private InstrumentsContext _RegionContext;
        public InstrumentsContext RegionContext
        {
            get { return _RegionContext; }
            set { SetProperty(ref _RegionContext, value); }
        }

        #endregion

        #region Constructor and Initialize
        public DetailsViewModel(IStringServiceManager stringService) : base(stringService)
        {
        }
        public override void Initialize()
        {
            // Repeat calls do nothing until Dispose clears IsInitialized.
            if (!IsInitialized)
            {
                base.Initialize();
                // The nested class is passed as a type, so its constants are what get registered.
                AddStrings(typeof(RunTimeStringIDs));

                
                // The chained assignment sets both loading flags to false.
                IsLoading = IsLoadingAsync = false;

                IsInitialized = true;
            }
        }
        public override void Dispose()
        {
            base.Dispose();
            // Cleared after base cleanup so the next Initialize passes its guard.
            IsInitialized = false;
        }
        #endregion

        internal static class RunTimeStringIDs
        {
            public const string RightInstrument = "3760";
            public const string LeftInstrument = "3761";
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
        }
    }
}
