/*
 * Shows how time was split among the four directional combinations as percentage strings, and
 * chooses a no-data or inconsistent-data message from the shared ADLViewModel. When the region
 * context is set, the view model subscribes to that context's DataChanged and PropertyChanged
 * events and copies the four beam-forming values into display text. Later DataChanged events
 * recompute the same text. A change of IsBothSidesConnected is forwarded as IsConnected.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using System;
using System.Globalization;
using System.ComponentModel;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    /// <summary>
    /// Binaural view model for display binaural processing information
    /// </summary>
    public class BinauralProcessingViewModel : BaseViewModel, IRegionContextAware<ADLViewModel>
    {
        public ObjectName NoData
        {
            get
            {
                return _NoData;
            }
            set
            {
                SetProperty(ref _NoData, value, nameof(NoData));
            }
        }

        public string DirDir
        {
            get
            {
                return _DirDir;
            }
            set
            {
                SetProperty(ref _DirDir, value, nameof(DirDir));
            }
        }

        public string OmniDir
        {
            get
            {
                return _OmniDir;
            }
            set
            {
                SetProperty(ref _OmniDir, value, nameof(OmniDir));
            }
        }

        public string OmniOmni
        {
            get
            {
                return _OmniOmni;
            }
            set
            {
                SetProperty(ref _OmniOmni, value, nameof(OmniOmni));
            }
        }

        public string DirOmni
        {
            get
            {
                return _DirOmni;
            }
            set
            {
                SetProperty(ref _DirOmni, value, nameof(DirOmni));
            }
        }

        /// <summary>
        /// Swapping the context moves both event subscriptions from the old model to the new one
        /// and refreshes the displayed values at once, so the view does not wait for the next
        /// DataChanged.
        /// </summary>
        public Fuse2.Patient.ViewModels.DataLogging.ADLViewModel RegionContext
        {
            get
            {
                return _RegionContext;
            }
            set
            {
                if (_RegionContext != value)
                {
                    if (_RegionContext != null)
                    {
                        _RegionContext.PropertyChanged -= ADLViewModel_PropertyChanged;
                        _RegionContext.DataChanged -= ADLViewModel_DataChanged;
                    }
                    SetProperty(ref _RegionContext, value, nameof(RegionContext));
                    if (_RegionContext != null)
                    {
                        _RegionContext.PropertyChanged += ADLViewModel_PropertyChanged;
                        _RegionContext.DataChanged += ADLViewModel_DataChanged;
                        SetDirectionalityProperties();
                    }
                }
            }
        }

        /// <summary>
        /// Both sides must be present and connected; a missing context or either side missing gives
        /// false.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return RegionContext?.DataLoggingLeft?.IsConnected == true &&
                       RegionContext?.DataLoggingRight?.IsConnected == true;
            }
        }

        /// <summary>
        /// ViewModel for reporting the status of the device's Binaural Processing
        /// </summary>
        public BinauralProcessingViewModel(IStringServiceManager stringService) : base(stringService)
        {
        }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();
                this.AddStrings(typeof(ADLLocalStrings));
                // NoData starts with the general message before any context is known;
                // SetDirectionalityProperties then does nothing if RegionContext is still null.
                this.NoData = this.GetString("4037");
                SetDirectionalityProperties();
                this.IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Handlers are removed before the context is disposed and cleared, so no event from it
            // reaches this instance afterwards.
            if (_RegionContext != null)
            {
                _RegionContext.PropertyChanged -= ADLViewModel_PropertyChanged;
                _RegionContext.DataChanged -= ADLViewModel_DataChanged;
                _RegionContext.Dispose();
                _RegionContext = null;
            }
        }

        private void ADLViewModel_DataChanged(object sender, EventArgs e)
        {
            SetDirectionalityProperties();
        }

        /// <summary>
        /// Only IsBothSidesConnected is forwarded; other context changes reach this view model
        /// through DataChanged.
        /// </summary>
        private void ADLViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsBothSidesConnected":
                    RaisePropertyChanged(nameof(IsConnected));
                    break;
            }
        }

        private void SetDirectionalityProperties()
        {
            if (RegionContext is not null)
            {
                // InvariantCulture keeps a period as the decimal separator whatever the UI
                // culture, so 42.5 becomes "42.5%".
                DirDir = string.Format(CultureInfo.InvariantCulture, "{0}%", RegionContext.DirDirVal);
                OmniDir = string.Format(CultureInfo.InvariantCulture, "{0}%", RegionContext.OmniDirVal);
                OmniOmni = string.Format(CultureInfo.InvariantCulture, "{0}%", RegionContext.OmniOmniVal);
                DirOmni = string.Format(CultureInfo.InvariantCulture, "{0}%", RegionContext.DirOmniVal);

                // The general message wins when data is invalid or TotalBassUseTime is under 10.
                // For example, 9.5 gives message "4037" even if bass data is valid, while 12 with
                // IsBassDataValid false gives the inconsistent-data message.
                if (!RegionContext.IsDataValid || RegionContext.TotalBassUseTime < 10)
                {
                    this.NoData = this.GetString("4037");
                }
                else if (!RegionContext.IsBassDataValid)
                {
                    this.NoData = this.GetString(ADLLocalStrings.InconsistentDataMessage);
                }
            }
        }

        /// <summary>
        /// Private string ids for this view; only InconsistentDataMessage is read directly here,
        /// and the type is passed to AddStrings in Initialize.
        /// </summary>
        private static class ADLLocalStrings
        {
            public const string DataLogging = "2870";
            public const string Reset = "2891";
            public const string RealTimeData = "9210";
            public const string BassE2E = "6465";
            public const string Binaural_Dir_Dir = "6471";
            public const string Binaural_Dir_Omni = "6472";
            public const string Binaural_Omni_Dir = "6473";
            public const string Binaural_Omni_Omni = "6474";
            public const string InconsistentDataMessage = "6656";
        }

        private ObjectName _NoData;
        private ADLViewModel _RegionContext;
        /// <summary>
        /// Empty strings give the bindings something to show before a region context supplies
        /// values.
        /// </summary>
        private string _DirDir = string.Empty;
        private string _OmniDir = string.Empty;
        private string _OmniOmni = string.Empty;
        private string _DirOmni = string.Empty;
    }
}
