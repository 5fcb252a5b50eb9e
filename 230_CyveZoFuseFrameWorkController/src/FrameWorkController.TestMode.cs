/*
 * Test-mode support for the controller: it writes the patient, preference and measurement data for
 * one ear into a connected instrument, and it keeps per-ear state for backups, test readiness,
 * restore status and test preferences. SetFittingData writes in two places. Fitting-software data
 * items are keyed by ear side, and InfoSpace parameters are keyed by the product's serial number.
 * It ends by stamping DateModified on the instrument. The public async entry points raise their
 * Started event, pause communication monitoring for both ears and then start their work on the
 * right ear. Reconnection is refused while AsyncManager reports a running background process.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using InfoSpaceService = CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.FrameWorkController
{
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        /// <summary>
        /// The Started events raised in this code pass EarSide.BOTH_EARS and null arguments.
        /// ReconnectCompleted is raised from ReconnectAsync with a DeviceCommunicationFail result
        /// when starting reconnection throws.
        /// </summary>
        public event FuseWorkerCompletedEventHandler BackupTransferTestSettingsStarted, BackupTransferTestSettingsCompleted, 
                                                     RestoreSettingsStarted, RestoreSettingsCompleted, 
                                                     DetectStarted, DetectCompleted, 
                                                     ReconnectStarted, ReconnectCompleted, 
                                                     RebootStarted, RebootCompleted;

        /// <summary>
        /// Does nothing when either argument is null. ApplyPreferences decides whether the private
        /// label and pin code preferences are read; when it is false, zeros are written for them.
        /// </summary>
        private void SetFittingData(ActiveProduct activeProduct, IRatatoskProduct instrument, bool ApplyPreferences)
        {
            if(activeProduct == null || instrument == null)
                return;

            activeProduct.InitializeOSProperties();

            // The serial number is the key for every InfoSpace write below.
            string serialNumber = activeProduct.SerialNumber;

            foreach (Feature feature in activeProduct.HIFeatures.Values)
            {
                // Only core JALLERIX features are copied into fitting-software data; all other
                // feature types are skipped.
                if (feature.FeatureType == FeatureTypes.CoreJALLERIX)
                {
                    // For tube and dome size, the instrument gets the RatatoskID of the chosen
                    // FeatureValue rather than the value object. If the value is not a
                    // FeatureValue, nothing is written for that feature.
                    if (feature.ID == "JALLERIX.TubeSize" || feature.ID == "JALLERIX.DomeSize")
                    {
                        FeatureValue value = feature.Value as FeatureValue;
                        if (value!=null)
                            SetFittingSoftWareDataItem(activeProduct.EarSide, feature.RatatoskID, value.RatatoskID);
                    }
                    else
                    {
                        SetFittingSoftWareDataItem(activeProduct.EarSide, feature.RatatoskID, feature.Value);
                    }
                }
            }

            // These start at 0, so a disabled or ignored preference still writes 0 to the
            // instrument below rather than leaving the previous code in place.
            Int16 plCodeValue = 0, PinCodeValue = 0, PinCodePeriod = 0;
            //Added to make sure that if the user has unchecked the use Private Lable or Pin Code, the private label code and pin code should not be downloaded
            if (!Session.Instance.IgnorePrivateLabelCheck & ApplyPreferences)
            {
                // The private label code needs both a private-label product and the UsePLCode
                // preference.
                if (activeProduct.IsPrivateLabel && (bool)Session.Instance.FindPreference("UsePLCode").Value)
                {
                    // Convert.ToInt16 throws OverflowException for values outside -32768..32767.
                    plCodeValue = Convert.ToInt16(Session.Instance.FindPreference("PLCode").Value);
                }

                if ((bool)Session.Instance.FindPreference("UsePinCode").Value)
                {
                    PinCodeValue = Convert.ToInt16(Session.Instance.FindPreference("PinCode").Value);

                    // set pin code period
                    Preference period = Session.Instance.FindPreference("PinCodePeriod");

                    // The period is stored as a 1-based position in the enum's value list. For
                    // example, the second entry gives 2. A value that is not in the list gives
                    // IndexOf -1, plus 1, which is 0, the same as no selection.
                    if (period is PreferenceEnum && period.Value != null)
                    {
                        PinCodePeriod =
                            (Int16)
                            (((PreferenceEnum)period).Values.IndexOf((PreferenceValue)period.Value) + 1);
                    }
                }
            }

            // These three items are written on every call, using the defaults of 0 when the
            // preferences did not set them.
            SetIdentificationField(activeProduct.EarSide, IdentificationInfo.PrivateLabel, plCodeValue);
            SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.PinCode", PinCodeValue);
            SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.PinCodePeriod", PinCodePeriod);
            
            // First and last names are joined with no separator, so "Ann" and "Lee" give "AnnLee".
            // Null parts concatenate as empty, and an empty result skips the write.
            string customerName = Session.Instance.Patient.FirstName + Session.Instance.Patient.LastName;
            if (customerName.Length > 0)
            {
                // For the P14 algorithm package, the name is written only when its character count
                // equals its UTF-8 byte count, which holds only for pure ASCII text. For example,
                // "Zoë" has 3 characters but 4 bytes, so it is skipped.
                if (activeProduct.ProductStore.AlgoPackage != "P14" ||
                    (activeProduct.ProductStore.AlgoPackage == "P14" && customerName.Length == System.Text.Encoding.UTF8.GetByteCount(customerName)))
                {
                    SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.ClientName", customerName);
                }
            }

            if (Session.Instance.Patient.ExperienceLevel != null)
            {
                // The level is written as its index in Patient.ExperienceValues. An ID not found
                // there gives -1.
                SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.UserExpLevel", (Int16)Patient.ExperienceValues.FindIndex(i => i.ID == Session.Instance.Patient.ExperienceLevel.ID));
            }

            if (Session.Instance.Patient.HIExperience != null)
            {
                // A failure here is passed to the exception handler and the remaining data is
                // still written.
                try
                {
                    PreferenceEnum pref = Session.Instance.FindPreference("HIExperience") as PreferenceEnum;
                    if (pref != null)
                        SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.HIExperienceLevel", (Int16)pref.Values.FindIndex(i => i.ID == Session.Instance.Patient.HIExperience.ID));
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e);
                }
            }

            if (Session.Instance.Patient.CircuitType != null)
            {
                try
                {
                    // Same index lookup as HIExperience, against the TypeOfCircuit preference
                    // list, and also shielded so the later writes still run.
                    PreferenceEnum pref = Session.Instance.FindPreference("TypeOfCircuit") as PreferenceEnum;
                    if (pref != null)
                        SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.CircuitType", (Int16)pref.Values.FindIndex(i => i.ID == Session.Instance.Patient.CircuitType.ID));
                }
                catch (Exception e)
                {
                    ExceptionHandler.HandleException(e);
                }
            }

            // SNR is taken from the patient field for this product's ear.
            Double snr = activeProduct.EarSide == EarSide.RIGHT_EAR ? Session.Instance.Patient.SNRRight : Session.Instance.Patient.SNRLeft;
            // Double.CompareTo treats NaN as equal to NaN, unlike ==, so this detects a missing
            // value. That value is then written as 32767 (Int16.MaxValue).
            if (snr.CompareTo(Double.NaN) == 0)
            {
                snr = Int16.MaxValue;
            }
            SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.SNR", snr);

            // The patient's WRN value for this ear is written as the WRS item, with the same NaN
            // handling as SNR.
            Double wrs = activeProduct.EarSide == EarSide.RIGHT_EAR ? Session.Instance.Patient.WRNRight : Session.Instance.Patient.WRNLeft;
            if (wrs.CompareTo(Double.NaN) == 0)
            {
                wrs = Int16.MaxValue;
            }
            SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.WRS", wrs);

            // The speech test result is the index of the selected value within the preference's
            // own value list.
            SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.SpeechTestResult", (Int16)Session.Instance.Patient.SpeechTestPreference.Values.FindIndex(i => i.ID == Session.Instance.Patient.SpeechTestPreference.Value.ID));
            SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.ProgrammingSoftware", Session.Instance.Brand);

            string programmingSoftwareVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.ProgrammingSoftwareVersion", programmingSoftwareVersion);
            
            // Audiogram
            Audiogram audiogram = Session.Instance.Audiograms[activeProduct.EarSide];
            // The audiogram for this ear is written only when the session has one.
            if (audiogram != null)
            {
                InfoSpaceService.InfoSpace.SetAudiogram(serialNumber, activeProduct.EarSide, audiogram);
            }

            // First fitting date
            var firstFittingDate = InfoSpaceService.InfoSpace.GetFirstFittingDate(serialNumber);
            // The first fitting date is set once, in UTC. Later calls keep the stored date.
            if (!firstFittingDate.HasValue)
            {
                InfoSpaceService.InfoSpace.SetFirstFittingDate(serialNumber, DateTime.UtcNow);
            }

            FittingRuleProperties fittingRuleProperties = Session.Instance.FittingRuleProperties;
            // Without session fitting-rule properties, a default set built from the session is
            // used, so all the parameters below are still written.
            if (fittingRuleProperties == null)
            {
                Logger.LogData("===================FittingRuleProperties not set. Only for FDI Creation tool: using Defaults ===================", false);
                fittingRuleProperties = new FittingRuleProperties(Session.Instance);
            }
            // Each fitting-rule property is written as an InfoSpace enum parameter. Enum values
            // are cast to Int16, while Channels and AgeInMonth are passed as they are.
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AdultChild, (Int16)fittingRuleProperties.ClientType);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.FittingDepth, (Int16)fittingRuleProperties.Depth);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AidQuantities, (Int16)fittingRuleProperties.Fitting);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.NAL_NL2_Gender, (Int16)fittingRuleProperties.Gender);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.Limits, (Int16)fittingRuleProperties.Limits);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.MicPositions, (Int16)fittingRuleProperties.MicDirection);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.Orientations, (Int16)fittingRuleProperties.Orientation);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.Channel, fittingRuleProperties.Channels);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AgeInMoths, fittingRuleProperties.AgeInMonth);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.NL2Language, (Int16)fittingRuleProperties.LanguageOption);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.ClientFittingMode, (Int16)Session.Instance.ClientFittingMode);

            //Satisfy
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.SatisfyDurationPeriod, activeProduct.SatisfyDurationPeriod);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.SatisfyPerDay, activeProduct.SatisfyPerDay);
            // ADL data for this ear is written after the Satisfy parameters are stored.
            activeProduct.ADL.WriteToHI(activeProduct.FrameWorkController, activeProduct.EarSide);
            // The commit runs only when the instrument is connected and defines the command.
            if(instrument.DoesCommandExistOnHI("Satisfy.CommitSatisfyProgress") && instrument.IsConnected)
                instrument.ExecuteCommand("Satisfy.CommitSatisfyProgress", false, true);

            //Get the power bands
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.PowerBands, (Int16)(activeProduct.PowerBands = activeProduct.GetPowerBands()));

            // The save timestamp is set once per session and reused as DateModified at the end,
            // except while restoring.
            if (!Session.Instance.TimestampSave.HasValue)
                Session.Instance.TimestampSave = DateTimeOffset.UtcNow;

            // RECD data is chosen per ear. The REUG block below follows the same pattern, and each
            // is skipped when null.
            RealEarMeasurementData REMData = activeProduct.EarSide == EarSide.LEFT_EAR ? Session.Instance.RECDLeft : Session.Instance.RECDRight;
            if (REMData != null)
                InfoSpaceService.InfoSpace.SetRealEarMeasurementsData(serialNumber, REMData, RemDataType.RECD);
            
            REMData = activeProduct.EarSide == EarSide.LEFT_EAR ? Session.Instance.REUGLeft : Session.Instance.REUGRight;
            if (REMData != null)
                InfoSpaceService.InfoSpace.SetRealEarMeasurementsData(serialNumber, REMData, RemDataType.REUG);

            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AudiogramTransducer, (Int16)_Session.AudiogramTransducer);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AudiogramMeasuredIn, (Int16)_Session.AudiogramMeasuredIn);
            InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.TargetPercentage, (Int16)_Session.TargetPercentageValue);

            PreferenceEnum preferenceEnum = _Session.FindPreference("MeasurementMethod") as PreferenceEnum;
            if (preferenceEnum != null)
            {
                PreferenceValue preferenceValue = preferenceEnum.Value;
                MeasurementMethod value = MeasurementMethod.Undefined;
                if (preferenceValue != null)
                {
                    // The preference value's ID is parsed as a MeasurementMethod name or number.
                    // Enum.Parse throws ArgumentException if it matches neither. With no selected
                    // value, nothing is written.
                    value = (MeasurementMethod)(Enum.Parse(typeof(MeasurementMethod), preferenceValue.ID.ToString()));
                    InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AudiogramMeasurementMethod, (Int16)value);
                }
            }

            // While restoring, DateModified comes from ModifiedTimeStamp for this ear. Otherwise
            // it is the session save timestamp set above.
            instrument.SetIdentificationField(IdentificationInfo.DateModified, IsRestoring ? ModifiedTimeStamp(activeProduct.EarSide) : Session.Instance.TimestampSave);
        }

        /// <summary>
        /// Routes to the left or right backup according to _TestSide. Any other side reads as null,
        /// and a set is ignored.
        /// </summary>
        private ActiveProductElement BackupElement
        {
            get
            {
                switch (_TestSide)
                {
                    case EarSide.LEFT_EAR:
                        return _BackupProductElementLeft;
                    case EarSide.RIGHT_EAR:
                        return _BackupProductElementRight;
                    default:
                        return null;
                }
            }
            set
            {
                switch (_TestSide)
                {
                    case EarSide.LEFT_EAR:
                        _BackupProductElementLeft = value;
                        break;
                    case EarSide.RIGHT_EAR:
                        _BackupProductElementRight = value;
                        break;
                }
            }
        }

        private bool IsTransferringTestSettings { get; set; }
        /// <summary>
        /// Read by SetFittingData to choose the DateModified value.
        /// </summary>
        private bool IsRestoring { get; set; }

        /// <summary>
        /// BOTH_EARS returns false even when both sides are ready. Only single-side queries read
        /// the flags.
        /// </summary>
        public bool IsReadyForTest(EarSide side)
        {
            switch (side)
            {
                case EarSide.LEFT_EAR:
                    return _IsReadyForTestLeft;
                case EarSide.RIGHT_EAR:
                    return _IsReadyForTestRight;
                default:
                    return false;
            }
        }
        /// <summary>
        /// BOTH_EARS sets both flags, unlike the getter, which does not accept it.
        /// </summary>
        public void SetIsReadyForTest(EarSide side, bool isReadyForTest)
        {
            switch (side)
            {
                case EarSide.LEFT_EAR:
                    _IsReadyForTestLeft = isReadyForTest;
                    break;
                case EarSide.RIGHT_EAR:
                    _IsReadyForTestRight = isReadyForTest;
                    break;
                case EarSide.BOTH_EARS:
                    _IsReadyForTestLeft = isReadyForTest;
                    _IsReadyForTestRight = isReadyForTest;
                    break;
            }
        }

        /// <summary>
        /// Same pattern as IsReadyForTest: BOTH_EARS reads as false.
        /// </summary>
        public bool IsRestored(EarSide side)
        {
            switch (side)
            {
                case EarSide.LEFT_EAR:
                    return _IsRestoredLeft;
                case EarSide.RIGHT_EAR:
                    return _IsRestoredRight;
                default:
                    return false;
            }
        }
        /// <summary>
        /// BOTH_EARS updates both sides at once.
        /// </summary>
        public void SetIsRestored(EarSide side, bool isRestored)
        {
            switch (side)
            {
                case EarSide.LEFT_EAR:
                    _IsRestoredLeft = isRestored;
                    break;
                case EarSide.RIGHT_EAR:
                    _IsRestoredRight = isRestored;
                    break;
                case EarSide.BOTH_EARS:
                    _IsRestoredLeft = isRestored;
                    _IsRestoredRight = isRestored;
                    break;
            }
        }

        /// <summary>
        /// DetectStarted, not ReconnectStarted, is raised first. It fires even when the request is
        /// then refused.
        /// </summary>
        public void ReconnectAsync(Boolean ignoreMissingDevice)
        {
            if (DetectStarted != null)
            {
                DetectStarted(EarSide.BOTH_EARS, null);
            }

            try
            {
                // A refused request goes to the catch block below, which reports the failure
                // through ReconnectCompleted instead of throwing to the caller.
                if(AsyncManager.IsRunning)
                    throw new Exception("A current background process is already running");

                // Device references are cleared and both sides are marked found before Reconnect
                // runs, so it starts from a clean state. The ignore flag is stored for it to read.
                _RightDevice = _LeftDevice = null;
                _RightFound = _LeftFound = true;
                _IgnoreMissingDevice = ignoreMissingDevice;

                Reconnect();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);

                if (ReconnectCompleted != null)
                {
                    ReconnectCompleted(_TestSide, new FuseWorkerCompletedEventArgs(new FuseWorkerResult() { Result = CommunicationStatusMessage.DeviceCommunicationFail }, false));
                }
            }
        }

        /// <summary>
        /// The starting point of the statemachine.
        /// </summary>
        public void TransferTestSettingsAsync()
        {
            // Starting point of the test-settings transfer; subscribers are notified before
            // monitoring is paused.
            if (BackupTransferTestSettingsStarted != null)
                BackupTransferTestSettingsStarted(EarSide.BOTH_EARS, null);

            //Stop monitoring communication
            PauseCommunicationMonitoring(EarSide.BOTH_EARS);

            // Gain clamping is switched off for the transfer, and the previous session value is
            // kept in _UseGainClamping.
            _UseGainClamping = _Session.UseGainClamping;
            _Session.UseGainClamping = false;
            
            // The transfer starts with the right ear.
            TransferTestSettingOnSide(EarSide.RIGHT_EAR);
        }

        /// <summary>
        /// Only single sides have test preferences; BOTH_EARS returns null.
        /// </summary>
        public ObservableList<Preference> GetTestPreferences(EarSide side)
        {
            switch (side)
            {
                case EarSide.LEFT_EAR:
                    return _TestPreferencesLeft;
                case EarSide.RIGHT_EAR:
                    return _TestPreferencesRight;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Values for sides other than left and right are ignored.
        /// </summary>
        public void SetTestPreferences(EarSide side, ObservableList<Preference> testPreferences)
        {
            switch (side)
            {
                case EarSide.LEFT_EAR:
                    _TestPreferencesLeft = testPreferences;
                    break;
                case EarSide.RIGHT_EAR:
                    _TestPreferencesRight = testPreferences;
                    break;
            }
        }

        /// <summary>
        /// Mirrors TransferTestSettingsAsync but leaves gain clamping unchanged, and also starts on
        /// the right ear.
        /// </summary>
        public void RestoreSettingsAsync()
        {
            if (RestoreSettingsStarted != null)
                RestoreSettingsStarted(EarSide.BOTH_EARS, null);

            //Stop monitoring communication
            PauseCommunicationMonitoring(EarSide.BOTH_EARS);

            RestoreSide(EarSide.RIGHT_EAR);
        }

        /// <summary>
        /// After this, BackupElement returns null for either side until a new backup is assigned.
        /// </summary>
        public void DisposeBackupObjects()
        {
            _BackupProductElementRight = null;
            _BackupProductElementLeft = null;
        }
    }
}
