/*
 * Holds the state for a test-device specification view: the ear side, a replaceable collection of
 * specifications, and a child view model for the no-instrument-connected case. Every property
 * setter goes through the base class's SetProperty. Initialize must run before
 * NoInstrumentConnected is used, because the child is only created there.
 */
using System.Collections.ObjectModel;
using CyveZo.Fuse2.HITest.ViewModels.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.HITest.ViewModels
{
    public class TestDeviceSpecificationViewModel : BaseViewModel, ITestDeviceSpecificationViewModel
    {
        private EarSide _Side;
        private ObservableCollection<Specification> _Specifications;
        private NoInstrumentConnectedViewModel _NoInstrumentConnected;
        
        public TestDeviceSpecificationViewModel(
            IStringServiceManager stringServiceManager,
            ICyveZoDialogService cyvezoDialogService)
            : base(stringServiceManager, cyvezoDialogService)
        {
        }
        
        public EarSide Side
        {
            get { return _Side; }
            set { SetProperty(ref _Side, value); }
        }
        
        public ObservableCollection<Specification> Specifications
        {
            get { return _Specifications; }
            set { SetProperty(ref _Specifications, value); }
        }
        
        /// <summary>
        /// Stays null until Initialize runs; its setter is private, so only this class assigns it.
        /// </summary>
        public NoInstrumentConnectedViewModel NoInstrumentConnected
        {
            get { return _NoInstrumentConnected; }
            private set { SetProperty(ref _NoInstrumentConnected, value); }
        }
        
        public override void Initialize()
        {
            // Later calls skip the whole body, so the strings are added once and the child view
            // model is created once.
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(RuntimeStrings));
                
                // Created after base.Initialize and AddStrings, so it receives StringService once
                // those steps are done.
                NoInstrumentConnected = new NoInstrumentConnectedViewModel(StringService);
                
                IsInitialized = true;
            }
        }
        
        /// <summary>
        /// Only its type is passed to AddStrings; its constants are string ids.
        /// </summary>
        private class RuntimeStrings
        {
            public const string Specification = "3976";
            public const string Measurement = "3894";
            public const string Unit = "9564";
            public const string Value = "9118";
            public const string NoRightInstrument = "9531";
            public const string NoLeftInstrument = "9532";
        }
    }
}
