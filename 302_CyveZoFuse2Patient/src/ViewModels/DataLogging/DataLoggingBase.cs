/*
 * Holds one ear's data-logging state: connection, reset date, last load date, total use time and
 * mode. From these it derives a display date and a capped daily use figure. Setters raise change
 * notifications for the derived properties that read them, so bindings refresh together. The
 * constructor builds a segmented control with On, Reset and Off items from the factory. The
 * control's selection command writes Mode, and each change of Mode re-syncs every item's
 * IsSelected flag.
 */
using Prism.Commands;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.Common;
using System;

using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public class DataLoggingBase : BaseViewModel
    {
        #region Public Properties
        // Field variables.
        private bool _IsConnected;
        private ADLPropertiesBase _Properties;
        /// <summary>
        /// Both dates start at construction time, so until they are set UseTimePerDay sees about
        /// zero days and returns the total itself.
        /// </summary>
        private DateTime _ADLResetDate = DateTime.Now;
        private DateTime _LastLoadDate = DateTime.Now;
        public IControlsExtendedFactory ControlsExtendedFactory { get; }
        public EarSide Side { get; set; }
        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                // IsDataLoggingModeEnabled reads IsConnected, so it must be re-announced whenever
                // the connection flag actually changes.
                if (SetProperty(ref _IsConnected, value))
                {
                    RaisePropertyChanged(nameof(IsDataLoggingModeEnabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ADLPropertiesBase"/>.
        /// </summary>
        /// <value>The <see cref="ADLPropertiesBase"/>.</value>
        public ADLPropertiesBase Properties
        {
            get
            {
                return _Properties;
            }
            set
            {
                SetProperty(ref _Properties, value);
            }
        }

        public DateTime ADLResetDate
        {
            get
            {
                return _ADLResetDate;
            }
            set
            {
                if (SetProperty(ref _ADLResetDate, value))
                {
                    RaisePropertyChanged(nameof(ADLResetDateDisplay));
                    //Trigger a refresh on the UseTimePerDay
                    RaisePropertyChanged(nameof(UseTimePerDay));
                }
            }
        }

        public string ADLResetDateDisplay
        {
            get
            {
                string result;
                // DateTime.MinValue marks an unset reset date and is shown as a fixed localized
                // string instead of a date.
                if (ADLResetDate != DateTime.MinValue)
                {
                    result = ADLResetDate.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    result = GetPhysicalString("9496");
                }
                return result;
            }
        }
        
        //This is here to force an UI update after the moment of starting ADL(resetting ADL date)
        public void UpdateResetDateDisplay()
        {
            RaisePropertyChanged(nameof(this.ADLResetDateDisplay));
        }

        public DateTime LastLoadDate
        {
            get
            {
                return _LastLoadDate;
            }
            set
            {
                if (SetProperty(ref _LastLoadDate, value))
                {
                    RaisePropertyChanged(nameof(UseTimePerDay));
                }
            }
        }

        private ADLMode _Mode;
        public ADLMode Mode
        {
            get
            {
                return _Mode;
            }
            set
            {
                if (SetProperty(ref _Mode, value))
                {
                    // The item flags are only re-synced when the mode really changes. Re-sending
                    // the same mode leaves them alone.
                    UpdateSelectedMode();
                }
            }
        }
        public IObjectSegmentedControlViewModel Modes { get; }

        private double _TotalUseTime;
        public double TotalUseTime
        {
            get
            {
                return _TotalUseTime;
            }
            set
            {
                if (SetProperty(ref _TotalUseTime, value))
                {
                    RaisePropertyChanged(nameof(UseTimePerDay));
                }
            }
        }

        private bool _IsDataValid;
        public bool IsDataValid
        {
            get
            {
                return _IsDataValid;
            }
            set
            {
                SetProperty(ref _IsDataValid, value);
            }
        }

        public bool IsDataLoggingModeEnabled => IsConnected && CanModify;

        public int UseTimePerDay
        {
            get
            {
                var timePerDay = 0;
                // Whole days between reset and last load, rounded half away from zero. For
                // example, 9.5 days becomes 10.
                var dayDifference = Convert.ToInt32(Math.Round((LastLoadDate - ADLResetDate).TotalDays, MidpointRounding.AwayFromZero));

                if (dayDifference > 0)
                {
                    // Average hours per day. For example, 100 hours over 10 days gives 10. A
                    // midpoint such as 2.5 rounds up to 3.
                    timePerDay = Convert.ToInt32(Math.Round(TotalUseTime / dayDifference, MidpointRounding.AwayFromZero));
                }
                else
                {
                    // When the day count is zero or negative, the total is truncated and used
                    // as-is. For example, 30.7 becomes 30.
                    timePerDay = (int)TotalUseTime;
                }

                // No day can exceed 24 hours, so both branches are capped. The 30 in the example
                // above reports as 24.
                if (timePerDay > 24)
                {
                    timePerDay = 24;
                }

                return timePerDay;
            }
        }
        #endregion // Public Properties

        #region Constructors

        public DataLoggingBase(EarSide side, IStringServiceManager stringService, bool isModesEnabled, IControlsExtendedFactory controlsExtendedFactory) : base(stringServiceManager: stringService)
        {
            // Component Initialization
            this.Side = side;
            this.ControlsExtendedFactory = controlsExtendedFactory;

            // The factory must be non-null and must be assigned before this line. Modes must exist
            // before PopulateModes adds items and before the command is wired.
            this.Modes = this.ControlsExtendedFactory.CreateObjectSegmentedControlViewModel();
            this.Modes.SelectionChangedCommand = new DelegateCommand<ISegmentedItemViewModel<ADLMode>>(this.SetADLMode);
            this.CanModify = isModesEnabled;
            this.PopulateModes();
            // CanModify has just been set, so the derived enabled flag is announced once its
            // inputs are in place.
            RaisePropertyChanged(nameof(IsDataLoggingModeEnabled));
        }
        #endregion // Constructors

        #region Private Methods

        private void UpdateSelectedMode()
        {
            if (this.Modes?.ItemsSource != null)
            {
                // The foreach casts each ItemsSource element to the ADLMode item type. Null
                // entries are skipped.
                foreach (ISegmentedItemViewModel<ADLMode> mode in this.Modes.ItemsSource)
                {
                    if (mode != null)
                    {
                        mode.IsSelected = mode.Content == this._Mode;
                    }
                }
            }
        }

        private void PopulateModes()
        {
            var start = this.ControlsExtendedFactory.CreateSegmentedItemViewModel<ADLMode>();
            start.DisplayContent = GetString("2890");
            start.Content = ADLMode.On;
            // UpdateSelectedMode at the end overrides this flag to match _Mode, which still holds
            // its default value during construction.
            start.IsSelected = true;
            this.Modes.AddItem(start);

            var reset = this.ControlsExtendedFactory.CreateSegmentedItemViewModel<ADLMode>();
            reset.DisplayContent = GetString("2891");
            reset.Content = ADLMode.Reset;
            this.Modes.AddItem(reset);

            var off = this.ControlsExtendedFactory.CreateSegmentedItemViewModel<ADLMode>();
            off.DisplayContent = GetString("2892");
            off.Content = ADLMode.Off;
            this.Modes.AddItem(off);

            UpdateSelectedMode();
        }

        #region Event Handlers

        private void SetADLMode(ISegmentedItemViewModel<ADLMode> obj)
        {
            // A null selection leaves Mode unchanged. Otherwise the Mode setter re-syncs every
            // item's flag.
            if (obj != null)
            {
                this.Mode = obj.Content;
            }
        }
        #endregion // Event Handlers


        #endregion // Private Methods
    }
}
