/*
 * Edits a patient's speech test results, signal-to-noise ratio and word recognition for each ear,
 * as text fields and saves them back to the patient. Initialize loads the patient's non-NaN values
 * into the fields and only then marks the view model initialized. Each field change revalidates
 * against its Range attribute and re-queries CanSave. On save, if binaural or natural
 * directionality is available, a Yes/No message dialog is shown; its positive action writes the
 * fields to the patient and runs the ear-to-ear bass calculation. The view then closes. When
 * neither directionality is available, the fields are not written to the patient.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Patient.ViewModels.SpeechTestResult
{
    public class SpeechTestResultViewModel : BaseViewModel
    {
        #region String IDs

        /// <summary>
        /// Picked over RunTimeStringIDs in the constructor when IsInDesignMode is true.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> PercentageSignText = new Tuple<string, ObjectName>("PercentageSignText", new ObjectName(-1, "PercentageSignText"));
            public static readonly Tuple<string, ObjectName> RightEarText = new Tuple<string, ObjectName>("RightEarText", new ObjectName(-1, "RightEarText"));
            public static readonly Tuple<string, ObjectName> LeftEarText = new Tuple<string, ObjectName>("LeftEarText", new ObjectName(-1, "LeftEarText"));
            public static readonly Tuple<string, ObjectName> DbText = new Tuple<string, ObjectName>("DbText", new ObjectName(-1, "DbText"));
            public static readonly Tuple<string, ObjectName> SNRText = new Tuple<string, ObjectName>("SNRText", new ObjectName(-1, "SNRText"));
            public static readonly Tuple<string, ObjectName> WRText = new Tuple<string, ObjectName>("WRText", new ObjectName(-1, "WRText"));
            public static readonly Tuple<string, ObjectName> SaveText = new Tuple<string, ObjectName>("SaveText", new ObjectName(-1, "SaveText"));
            public static readonly Tuple<string, ObjectName> CancelText = new Tuple<string, ObjectName>("CancelText", new ObjectName(-1, "CancelText"));
            public static readonly Tuple<string, ObjectName> AudiogramSuitableText = new Tuple<string, ObjectName>("AudiogramSuitableText", new ObjectName(-1, "AudiogramSuitableText"));
            public static readonly Tuple<string, ObjectName> SNRToolTip = new Tuple<string, ObjectName>("SNRToolTip", new ObjectName(-1, "SNRToolTip"));
            public static readonly Tuple<string, ObjectName> WNRToolTip = new Tuple<string, ObjectName>("WNRToolTip", new ObjectName(-1, "WNRToolTip"));

            public static readonly Tuple<string, ObjectName> SpeechTestDataChanged = new Tuple<string, ObjectName>("SpeechTestDataChanged", new ObjectName(-1, "SpeechTestDataChanged"));
            public static readonly Tuple<string, ObjectName> RecalculateFocusEar = new Tuple<string, ObjectName>("RecalculateFocusEar", new ObjectName(-1, "RecalculateFocusEar"));
            public static readonly Tuple<string, ObjectName> Yes = new Tuple<string, ObjectName>("Yes", new ObjectName(-1, "Yes"));
            public static readonly Tuple<string, ObjectName> No = new Tuple<string, ObjectName>("No", new ObjectName(-1, "No"));


        }

        internal static class RunTimeStringIDs
        {
            public const string PercentageSignText = "3804";
            public const string RightEarText = "7569";
            public const string LeftEarText = "7570";
            public const string DbText = "3802";
            public const string SNRText = "1893";
            public const string WRText = "1894";
            public const string SaveText = "2184";
            public const string CancelText = "7726";
            public const string AudiogramSuitableText = "5653";
            public const string SNRToolTip = "9553";
            public const string WRToolTip = "9552";
            public const string SpeechTestDataChanged = "3743";
            public const string RecalculateFocusEar = "2823";
            public const string Yes = "7572";
            public const string No = "7573";

        }

        #endregion String IDs
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPIEarToEarHandler _EarToEarHandler;
        /// <summary>
        /// Read from the framework's session properties in the constructor and may be null.
        /// Initialize, CanSave and SaveCommandEx check it before use, and CalculateFocusEar is
        /// reached only through SaveCommandEx's non-null branch.
        /// </summary>
        private readonly IPatient _Patient;

        #region Properties

        public DelegateCommand SaveCommand { get; private set; }

        public DelegateCommand CancelCommand { get; private set; }


        private string _LeftSNR;
        /// <summary>
        /// Held as text so the field can be empty or mid-edit. The Range attribute accepts -40
        /// through 40 and reports SNRToolTip's string id as the error.
        /// </summary>
        [Range(-40d, 40d, ErrorMessage = RunTimeStringIDs.SNRToolTip)]
        public string LeftSNR
        {
            get
            {
                return _LeftSNR;
            }
            set
            {
                // Only a real change revalidates and refreshes Save's enabled state. SaveCommand
                // must already exist at this point, and the constructor creates it before
                // Initialize assigns these properties.
                if (SetProperty(ref _LeftSNR, value))
                {
                    ValidateProperty(value);
                    SaveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private string _RightSNR;
        [Range(-40d, 40d, ErrorMessage = RunTimeStringIDs.SNRToolTip)]
        public string RightSNR
        {
            get
            {
                return _RightSNR;
            }
            set
            {
                if (SetProperty(ref _RightSNR, value))
                {
                    ValidateProperty(value);
                    SaveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private string _LeftWR;
        /// <summary>
        /// Word recognition accepts 0 through 100; for example, 85 validates and 120 raises an
        /// error.
        /// </summary>
        [Range(0d, 100d, ErrorMessage = RunTimeStringIDs.WRToolTip)]
        public string LeftWR
        {
            get
            {
                return _LeftWR;
            }
            set
            {
                if (SetProperty(ref _LeftWR, value))
                {
                    ValidateProperty(value);
                    SaveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private string _RightWR;
        [Range(0d, 100d, ErrorMessage = RunTimeStringIDs.WRToolTip)]
        public string RightWR
        {
            get
            {
                return _RightWR;
            }
            set
            {
                if (SetProperty(ref _RightWR, value))
                {
                    ValidateProperty(value);
                    SaveCommand.RaiseCanExecuteChanged();
                }
            }
        }


        private bool _UseAudiogramForCalculation;
        public bool UseAudiogramForCalculation
        {
            get { return _UseAudiogramForCalculation; }
            set { SetProperty(ref _UseAudiogramForCalculation, value); }
        }


        #endregion Properties
        #region Constructors

        public SpeechTestResultViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, ICyveZoLogger logger,
                                     IFittingFrameWorkAPI framework) : base(stringService, cyvezoDialogService)
        {
            _Logger = logger;
            // The null-conditional leaves the handler null when no framework is supplied.
            _EarToEarHandler = framework?.EarToEar;

            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }

            // CanSave acts as the command's CanExecute and is re-queried whenever a field value
            // changes.
            this.SaveCommand = new DelegateCommand(() => SaveCommandEx().Await(),CanSave);            
            this.CancelCommand = new DelegateCommand(() => CancelCommandEx().Await());
            _Patient = framework?.SessionProperties?.Patient;          
        }

        #endregion Constructors

        #region Initialize

        public override void Initialize()
        {
            base.Initialize();
            if(_Patient!=null)
            {
                // A NaN stored value leaves its field null. Values are formatted in the current
                // culture, so 12.5 shows as 12,5 where the comma is the decimal separator.
                if (!Double.IsNaN(_Patient.WRNLeft))
                    LeftWR =  _Patient.WRNLeft.ToString(CultureInfo.CurrentCulture);
                if (!Double.IsNaN(_Patient.SNRLeft))
                    LeftSNR = _Patient.SNRLeft.ToString(CultureInfo.CurrentCulture);
                if (!Double.IsNaN(_Patient.WRNRight))
                    RightWR = _Patient.WRNRight.ToString(CultureInfo.CurrentCulture);
                if (!Double.IsNaN(_Patient.SNRRight))
                    RightSNR = _Patient.SNRRight.ToString(CultureInfo.CurrentCulture);
                
            }
            // Set only after the fields are filled, so every CanExecute check raised by those
            // assignments returns false while loading.
            IsInitialized = true;
        }

        private Task CancelCommandEx()
        {
            return RaiseRequestClose();
        }
        #endregion Initialize

        private bool CanSave()
        {
            // Saving is blocked until Initialize has finished and a patient exists, and also while
            // any field has a validation error.
            if (!IsInitialized || _Patient == null)
                return false;

            if (HasErrors) return false;

            // An entirely empty form cannot be saved.
            if (string.IsNullOrWhiteSpace(LeftSNR) && string.IsNullOrWhiteSpace(RightSNR) && string.IsNullOrWhiteSpace(LeftWR) && string.IsNullOrWhiteSpace(RightWR))
                return false;

            // The next three checks together require at least one complete pair: both SNR fields
            // or both WR fields. For example, SNR 5/empty with WR 50/60 passes on the WR pair. SNR
            // 5/empty with WR 50/empty fails the third check.
            if (string.IsNullOrWhiteSpace(LeftWR) && string.IsNullOrWhiteSpace(RightWR))
            {
                if (string.IsNullOrWhiteSpace(LeftSNR) || string.IsNullOrWhiteSpace(RightSNR))
                {
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(LeftSNR) && string.IsNullOrWhiteSpace(RightSNR))
            {
                if (string.IsNullOrWhiteSpace(LeftWR) || string.IsNullOrWhiteSpace(RightWR))
                {
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(LeftSNR) || string.IsNullOrWhiteSpace(RightSNR))
            {
                if (string.IsNullOrWhiteSpace(LeftWR) || string.IsNullOrWhiteSpace(RightWR))
                {
                    return false;
                }
            }
            // Saving also needs a difference from the stored values, compared as current-culture
            // text. Typing 5.0 where 5 is stored counts as a change. A NaN stored value formats to
            // text that never equals an empty field, so an unmeasured ear counts as changed.
            if ((LeftSNR != _Patient.SNRLeft.ToString(CultureInfo.CurrentCulture)) ||
                (RightSNR != _Patient.SNRRight.ToString(CultureInfo.CurrentCulture)) ||
                (LeftWR != _Patient.WRNLeft.ToString(CultureInfo.CurrentCulture)) ||
                ( RightWR != _Patient.WRNRight.ToString(CultureInfo.CurrentCulture)))
            {
                return true;
            }

            return false;

        }

        private async Task SaveCommandEx()
        {
            if (_Patient != null)
            {
                // The user is asked only when either directionality mode is available. Otherwise
                // the dialog closes without anything being written to the patient.
                bool dirSuitable = _EarToEarHandler.IsBinauralDirectionalityAvailable() || _EarToEarHandler.IsNaturalDirectionalityAvailable();                
                if (dirSuitable)
                {
                    // CalculateFocusEar, the only place the fields are written to the patient, is
                    // set here as the positive action behind the Yes label.
                    var messageViewParameter = new MessageViewParameter
                    {
                        Message = StringService.GetString(RunTimeStringIDs.SpeechTestDataChanged),
                        Thumbnail = ProgressStates.Question,
                        PositiveLabel = StringService.GetString(RunTimeStringIDs.Yes),                        
                        PositiveAction = CalculateFocusEar,
                        NegativeLabel = StringService.GetString(RunTimeStringIDs.No),
                        IsNegativeActionTriggeredOnCloseAction = true
                    };

                    var dialogParameters = new DialogParameters
                    {
                        {"Title", GetString(RunTimeStringIDs.RecalculateFocusEar)},
                        {"MessageViewParameter", messageViewParameter}
                    };

                    // Without a dialog service, an empty DialogResult is awaited instead, so this
                    // path still reaches OnSaveDialogClosed and closes.
                    var result = await (this.CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameters)
                        ?? Task.FromResult<IDialogResult>(new DialogResult()));

                    await OnSaveDialogClosed(result);
                }
                else
                {
                    await this.RaiseRequestClose();
                }
            }
            else
            { 
                await this.RaiseRequestClose();
            }
        }

        /// <summary>
        /// The result is not inspected, so every outcome of the question closes this dialog.
        /// </summary>
        private Task OnSaveDialogClosed(IDialogResult arg)
        {
            return this.RaiseRequestClose();
        }

        private Task CalculateFocusEar()
        {
            // Empty fields are stored as 0, not NaN. Other text is parsed in the current culture,
            // so 12,5 gives 12.5 where the comma is the decimal separator.
            _Patient.SNRLeft = String.IsNullOrEmpty(LeftSNR) ? 0 : Double.Parse(LeftSNR, CultureInfo.CurrentCulture);
            _Patient.SNRRight = String.IsNullOrEmpty(RightSNR) ? 0 : Double.Parse(RightSNR, CultureInfo.CurrentCulture);
            _Patient.WRNLeft = String.IsNullOrEmpty(LeftWR) ? 0 : Double.Parse(LeftWR, CultureInfo.CurrentCulture);
            _Patient.WRNRight = String.IsNullOrEmpty(RightWR) ? 0 : Double.Parse(RightWR, CultureInfo.CurrentCulture);
            _Logger.Log("Moving calculation to domain");
            // Runs only after all four patient values are assigned, so the calculation works from
            // the newly entered results.
            return _EarToEarHandler.CalculateBassFromSpeechTest();
        }
    }
}
