/*
 * Converts between the live fitting session and the serializable host-data objects Questions and
 * Others, in both directions. CreateQuestions and CreateOthersElement read session, patient,
 * accessory, ADL, measurement, audiogram, lock, receiver and dummy-program state and build those
 * objects; CreateOthersElement also writes some values back into the session, such as ADL reset
 * dates and cloud product strings. ProcessOthersElement runs the reverse path in a fixed order:
 * fitting rule, rule parameters, coupler and clamping, accessories, ADLs, patient cloud data,
 * audiograms, awaited RECD/REUG data, lock state, speech-in-noise, fitting type and dummy
 * programs. Both directions share the session and framework objects captured in the constructor.
 * CleanXml strips characters that XML cannot hold from the free-text notes.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
    using CyveZo.Fuse2.Domain;
    using CyveZo.Fuse2.Domain.Interfaces;
    using CyveZo.Fuse2.HostData.FittingDataSerialization;
    using CyveZo.Fuse3.Domain.Interfaces;
    using CyveZo.Fuse3.DomainSupport;
    using CyveZo.Fuse3.DomainSupport.Interfaces;
    using CyveZo.Fuse3.Logging;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.FittingRules.Interfaces;
    using CyveZo.XPlatform.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    using DRANOZA.Fitting.Preferences;

    using CyveZo.Fuse3.Logging.Interfaces;
    using CyveZo.XPlatform.Logging.Interfaces;
    using AccessoryData = DRANOZA.Patients.Interfaces.Data.Serialization.Others.AccessoryData;
    using AudiogramMeasurement = DRANOZA.Patients.Interfaces.Data.Serialization.Others.AudiogramMeasurement;
    using CloudPatientData = DRANOZA.Patients.Interfaces.Data.Serialization.Others.CloudPatientData;
    using InSituSetting = DRANOZA.Patients.Interfaces.Data.Serialization.Others.InsituSettings;
    using FittingRuleParameter = DRANOZA.Patients.Interfaces.Data.Serialization.Product.FittingRuleParameterData;

    /// <summary>
    /// Helper to create host data structure from fitting data
    /// </summary>
    internal class XmlHostDataStructureHelper
    {
        /// <summary>
        /// Input constant to use in rule string
        /// </summary>
        private const string AgeInMonthValue = "AgeInMonth";

        /// <summary>
        /// Round-trip format for RECD/REUG creation dates: GetRecdReugCurve writes with it and
        /// DeSerializeRecdReugData reads with TryParseExact, so any change here stops older stored
        /// dates from parsing. The trailing Z is a literal character, and no conversion to UTC is
        /// done when formatting.
        /// </summary>
        private const string DATE_FORMAT = "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'";

        /// <summary>
        /// Used only to turn a non-XML audiogram string into XML; every use goes through a
        /// null-conditional call, so it may be null.
        /// </summary>
        private readonly IDeviceSession _DeviceSession;
        
        /// <summary>
        /// Taken once from the framework in the constructor; every read and write of session state
        /// in this class goes through this reference, not through the framework's current Session.
        /// </summary>
        private readonly ISession _Session;
        private readonly FittingFrameWorkAPI _FrameworkAPI;
        private readonly HostAudiogramHelper _HostAudiogramHelper;
        /// <summary>
        /// A fixed en-US culture keeps RECD/REUG date formatting and parsing independent of the
        /// user's regional settings.
        /// </summary>
        private readonly CultureInfo _EnglishCultureInfo;
        /// <summary>
        /// Cast from the framework's Programs property; construction throws InvalidCastException if
        /// that property holds any other implementation.
        /// </summary>
        private readonly FittingAPIProgramsHandler _ProgramsHandler;

        private readonly DRANOZA.Fitting.Preferences.IPreferenceService _PreferenceService;

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlHostDataStructureHelper" /> class.
        /// </summary>
        /// <param name="framework">FrameworkAPI</param>
        /// <param name="deviceSession">instance of device session object</param>
        /// <param name="hostAudiogramHelper">The host audiogram helper.</param>
        /// <param name="preferenceService">TO access preferences</param>
        internal XmlHostDataStructureHelper(FittingFrameWorkAPI framework, IDeviceSession deviceSession, HostAudiogramHelper hostAudiogramHelper, IPreferenceService preferenceService)
        {
            // The framework must be non-null, because its Session and Programs are read right
            // away; the session and programs handler are captured here and are not re-read later.
            _FrameworkAPI = framework;
            _HostAudiogramHelper = hostAudiogramHelper;
            _Session = _FrameworkAPI.Session;
            _DeviceSession = deviceSession;
            _ProgramsHandler = (FittingAPIProgramsHandler)_FrameworkAPI.Programs;
            _EnglishCultureInfo = new CultureInfo("en-US");
            this._PreferenceService = preferenceService;
        }

        /// <summary>Creates the questions.</summary>
        /// <param name="cultureId">The current culture ID.</param>
        /// <returns>host data questions object</returns>
        public Questions CreateQuestions(string cultureId)
        {
            // Builds a fresh question list from patient and session values; the Clear makes sure
            // only the entries added below are present.
            var question = new Questions();
            question.Question.Clear();

            // ExperienceLevel is always written, as the enum name and not as a number, which
            // matches the Enum.TryParse in ProcessQuestions.
            question.Question.Add(new Question("ExperienceLevel", _Session.Patient.ExperienceLevel.ToString()));
            if (_Session.TimestampSave.HasValue)
            {
                // Written only after the session has been saved; the "u" pattern ends in 'Z', and
                // ExtractTimestampHostData uses that character to choose UTC parsing.
                question.Question.Add(new Question("HostFittingTimestamp", _Session.TimestampSave.Value.ToString("u", CultureInfo.InvariantCulture), cultureId));
            }

            // WRN
            if (!double.IsNaN(_Session.Patient.WRNRight) || !double.IsNaN(_Session.Patient.WRNLeft) || !double.IsNaN(_Session.Patient.SNRLeft) || !double.IsNaN(_Session.Patient.SNRRight))
            {
                // NaN marks a value as not recorded. A pair is written when either side has a
                // value, and the missing side is written as the text "NaN". For example, WRNLeft
                // 40 with WRNRight NaN gives Left "40" and Right "NaN", and the invariant TryParse
                // in ProcessQuestions reads "NaN" back as NaN.
                if (!double.IsNaN(_Session.Patient.WRNLeft) || !double.IsNaN(_Session.Patient.WRNRight))
                {
                    var quest = new Question();
                    quest.ID = "WRN";
                    // Invariant culture keeps '.' as the decimal separator, so 12.5 round-trips
                    // through the invariant parse on the read side.
                    quest.Left = _Session.Patient.WRNLeft.ToString(CultureInfo.InvariantCulture);
                    quest.Right = _Session.Patient.WRNRight.ToString(CultureInfo.InvariantCulture);
                    question.Question.Add(quest);
                }

                // SNR
                if (!double.IsNaN(_Session.Patient.SNRLeft) || !double.IsNaN(_Session.Patient.SNRRight))
                {
                    // Same rule as WRN: written when either SNR side is present, with the other
                    // side written as "NaN".
                    var quest = new Question();
                    quest.ID = "SNR";
                    quest.Left = _Session.Patient.SNRLeft.ToString(CultureInfo.InvariantCulture);
                    quest.Right = _Session.Patient.SNRRight.ToString(CultureInfo.InvariantCulture);
                    question.Question.Add(quest);
                }
            }

            return question;
        }

        /// <summary>Creates the Others XML element.</summary>
        /// <param name="isCloudSession">The isCloudSession.</param>
        /// <param name="isSwitched">The isSwitched.</param>
        /// <returns>host data others object</returns>
        public Others CreateOthersElement(bool isCloudSession, bool isSwitched = false)
        {
            // Starts from a new Others object; the null checks below guard collections and members
            // that its constructor may leave unset, so later Add calls and assignments have a
            // target.
            var others = new Others();
            if (others.Accessories == null)
            {
                others.Accessories = new ObservableCollection<AccessoryData>();
            }
            if (others.LeftDummyProgramData == null)
            {
                others.LeftDummyProgramData = new DummyProgramData();
            }
            if (others.RightDummyProgramData == null)
            {
                others.RightDummyProgramData = new DummyProgramData();
            }
            // Only paired accessories are written for the TunerNew and XinoMicLeft types;
            // XinoMicRight and every other type are written whether paired or not.
            others.Accessories.Clear();
            if (_Session.Accessories != null)
            {
                foreach (var acc in _Session.Accessories)
                {
                    // For example, an unpaired TunerNew is skipped, while an unpaired Tuner is
                    // still written.
                    if ((acc.Type == FuseAccessoryType.TunerNew || acc.Type == FuseAccessoryType.XinoMicLeft) && !acc.IsPaired)
                    {
                        continue;
                    }

                    AccessoryData accessoryData;

                    if (!IsBleAccessory(acc.Type))
                    {
                        // Non-BLE accessories carry only the serial number and the type name.
                        accessoryData = new AccessoryData(acc.SerialNumber.ToString(), acc.Type.ToString());
                    }
                    else
                    {
                        byte[] BLEByteAddress = acc.BleByteAddress;
                        if (BLEByteAddress == null)
                        {
                            // A missing BLE address is replaced by eight zero bytes, so the base64
                            // conversion always has input and the stored record keeps a fixed
                            // size.
                            BLEByteAddress = new byte[8];
                        }
                        // BLE accessories also carry the address, device name, base64 byte
                        // address, BLE info and auto-streaming flag; GetAutoStreamValue and
                        // LoadAccesssories read these back.
                        accessoryData = new AccessoryData(acc.SerialNumber.ToString(), acc.Type.ToString(), acc.BleAddress, acc.BleDeviceName, BLEByteAddress.GetBase64StringFromBytes(), acc.BleInfo, acc.IsAutoStreamingOn);
                    }

                    others.Accessories.Add(accessoryData);
                }
            }

            // Rule parameters are written as name/value string pairs;
            // DeSerializeFittingRuleParameters relies on these exact names.
            others.FittingRules = SerializeFittingRuleParameters();
            if (others.ADLs == null)
            {
                others.ADLs = new ObservableCollection<ADL>();
            }
            others.ADLs.Clear();
            // One timestamp is shared by both sides, so left and right ADLs stamped in the same
            // call get the same reset date.
            var presentTime = DateTime.Now;

            if (_Session.LeftADL != null)
            {
                // A reset date of DateTime.MinValue means it was never set; it is stamped with the
                // current time unless the mode is UseClassic. This changes the session's ADL
                // object itself, not a copy held by Others.
                if (_Session.LeftADL.ResetDate == DateTime.MinValue
                    && _Session.LeftADL.Mode != ADLMode.UseClassic)
                {
                    _Session.LeftADL.ResetDate = presentTime;
                }

                others.ADLs.Add(_Session.LeftADL as ADL);
            }
            if (_Session.RightADL != null)
            {
                if (_Session.RightADL.ResetDate == DateTime.MinValue
                    && _Session.RightADL.Mode != ADLMode.UseClassic)
                {
                    _Session.RightADL.ResetDate = presentTime;
                }

                others.ADLs.Add(_Session.RightADL as ADL);
            }
            // Holds the audiogram measurement settings plus up to two RECD and two REUG entries,
            // left before right, each present only when that side has a dated measurement.
            others.MeasurementData.AudiogramMeasurement = SerializeAudiogramMeasurementData();
            others.MeasurementData.RECDs = SerializeRecdReugData(RemDataType.RECD);
            others.MeasurementData.REUGs = SerializeRecdReugData(RemDataType.REUG);

            // Insitu settings starts here.
            if (others.InSituSettings == null)
            {
                others.InSituSettings = new ObservableCollection<InSituSetting>();
            }

            others.InSituSettings.Clear();

            // SerializeInsituSettings always returns an object, so these null checks always pass.
            // For a side with no audiogram, an entry is still added with its EarSide and
            // UsingInSituAC left at their defaults.
            var leftInsituSetting = SerializeInsituSettings(EarSide.Left);
            if (leftInsituSetting != null)
            {
                others.InSituSettings.Add(leftInsituSetting);
            }

            var rightInsituSetting = SerializeInsituSettings(EarSide.Right);
            if (rightInsituSetting != null)
            {
                others.InSituSettings.Add(rightInsituSetting);
            }

            // Insitu settings ends here.
            if (!string.IsNullOrWhiteSpace(_Session.Notes))
            {
                // Notes are free text, so characters that XML cannot hold are stripped before they
                // are stored; blank notes leave the field unset.
                others.SessionNotes = XmlHostDataStructureHelper.CleanXml(_Session.Notes);
            }

            if (!string.IsNullOrWhiteSpace(_Session.NotesSubject))
            {
                others.SessionNotesSubject = XmlHostDataStructureHelper.CleanXml(_Session.NotesSubject);
            }

            others.TargetPercentageValue = _Session.TargetPercentageValue;
            others.CouplerType = _Session.CouplerType;
            others.StimulusType = _Session.StimulusType;
            // The bool is stored as "0" or "1"; the read side in ProcessOthersElement accepts both
            // that form and "True"/"False".
            others.UseGainClamping = Convert.ToByte(_Session.UseGainClamping).ToString();

            if (_FrameworkAPI != null && _FrameworkAPI.Connection != null)
            {
                // A software-only connection is reported as NoiOS, and any other device type is
                // passed through; NotSet is used when there is no framework or connection.
                others.CommunicationDeviceType = _FrameworkAPI.Connection.CurrentCommunicationDevice == CommunicationDeviceTypes.OnlySoftware ? CommunicationDeviceTypes.NoiOS : _FrameworkAPI.Connection.CurrentCommunicationDevice;
            }
            else
            {
                others.CommunicationDeviceType = CommunicationDeviceTypes.NotSet;
            }

            if (_Session.Patient != null)
            {
                // Cloud data is copied from the patient. In a cloud session the product strings
                // are taken fresh from the session properties and then written back to the
                // patient, so patient and host data agree after the call.
                others.NextVisitDate = _Session.Patient.NextVisitDate;
                if (others.CloudData == null)
                {
                    others.CloudData = new CloudPatientData();
                }
                others.CloudData.PatientID = _Session.Patient.PatientCloudId;
                others.CloudData.ROSEnabled = _Session.Patient.AllowRemoteFineTuning;
                others.CloudData.RFUEnabled = _Session.Patient.AllowRemoteFirmwareUpdate;
                others.CloudData.PassCode = _Session.Patient.PassCode;
                others.CloudData.CloudProductInfoRight = isCloudSession ? _FrameworkAPI.SessionProperties.GetProductIdentificationString(EarSide.Right) : _Session.Patient.CloudProductInfoRight;
                others.CloudData.CloudProductInfoLeft = isCloudSession ? _FrameworkAPI.SessionProperties.GetProductIdentificationString(EarSide.Left) : _Session.Patient.CloudProductInfoLeft;
                _Session.Patient.CloudProductInfoRight = others.CloudData.CloudProductInfoRight;
                _Session.Patient.CloudProductInfoLeft = others.CloudData.CloudProductInfoLeft;
            }


            if (_Session.TargetRule != null)
            {
                // Rule entries are rebuilt only when a target rule exists; otherwise whatever the
                // new Others object holds stays as it is.
                others.FittingRulesData.Clear();
                List<SoundInputLevel> offsetList = null;
                if (_Session.TargetRule.IsCustom)
                {
                    // Offsets are converted only for custom rules; for other rules each side's
                    // entry gets null offsets.
                    offsetList = CurveConversionHelpers.ConvertToSoundInputLevelCurves(_Session.TargetRule.Offsets, _Session.CurveConfiguration);
                }

                if (_Session.LeftActiveProduct != null)
                {
                    // One entry is added for each side that has an active product, with the same
                    // id and base type; both entries share the same offset list instance.
                    var rule = new DataFittingRule(_Session.TargetRule.Id, _Session.TargetRule.GetBaseTypeEnum());
                    rule.Side = EarSide.Left;
                    rule.Offsets = offsetList;
                    others.FittingRulesData.Add(rule);
                }

                if (_Session.RightActiveProduct != null)
                {
                    var rule = new DataFittingRule(_Session.TargetRule.Id, _Session.TargetRule.GetBaseTypeEnum());
                    rule.Side = EarSide.Right;
                    rule.Offsets = offsetList;
                    others.FittingRulesData.Add(rule);
                }
            }

            if (_Session.LeftActiveProduct != null || isSwitched)
            {
                // An audiogram is written for a side that has an active product, or for both sides
                // when isSwitched is set. It is stored as an XML string, which
                // ProcessOtherAudiogram recognises by its angle brackets.
                XElement audiogram = _HostAudiogramHelper.CreateAudiogramElement(_Session, EarSide.Left, isSwitched);
                if (audiogram != null)
                {
                    others.AudiogramLeft = audiogram.ToString();
                }
            }

            if (_Session.RightActiveProduct != null || isSwitched)
            {
                XElement audiogram = _HostAudiogramHelper.CreateAudiogramElement(_Session, EarSide.Right, isSwitched);
                if (audiogram != null)
                {
                    others.AudiogramRight = audiogram.ToString();
                }
            }

            // Lock counts and PIN trial dates are written only when lock/unlock is supported, and
            // only for sides with an active product.
            if (_FrameworkAPI.LockUnlockHandler.IsLockUnlockSupported)
            {
                if (_Session.LeftActiveProduct != null)
                {
                    others.LockCountLeft = _Session.LockCountLeft;
                    // The date is packed into an unsigned integer; ProcessOthersElement turns it
                    // back with ToDateTimeOffset.
                    others.PinCodeTrialSavedDateLeft = _Session.PinCodeTrialSavedDateLeft.ToUInt32();
                }

                if (_Session.RightActiveProduct != null)
                {
                    others.LockCountRight = _Session.LockCountRight;
                    others.PinCodeTrialSavedDateRight = _Session.PinCodeTrialSavedDateRight.ToUInt32();
                }
            }

            // Receiver data is written for both sides whether or not a product is active.
            others.LeftReceiverData = _FrameworkAPI.SessionProperties.GetReceiverData(EarSide.Left);
            others.RightReceiverData = _FrameworkAPI.SessionProperties.GetReceiverData(EarSide.Right);

            // A replacement program is written only when the side has both an active product and a
            // dummy UI program; otherwise the empty DummyProgramData created at the top stays in
            // place.
            if (_Session.LeftActiveProduct != null && _FrameworkAPI.SessionProperties.LeftDummyUIProgram != null)
            {
                others.LeftDummyProgramData = this.CreateDummyProgramData(_FrameworkAPI.SessionProperties.LeftDummyUIProgram);
            }

            if (_Session.RightActiveProduct != null && _FrameworkAPI.SessionProperties.RightDummyUIProgram != null)
            {
                others.RightDummyProgramData = this.CreateDummyProgramData(_FrameworkAPI.SessionProperties.RightDummyUIProgram);
            }

            others.FittingType = _Session.FittingType;
            // CROS/BiCROS modes are written only for binaural CROS fittings, and only for sides
            // with an active product.
            if (others.FittingType == FittingTypes.CROS && _Session.IsBinaural)
            {
                if (_Session.RightActiveProduct != null)
                {
                    others.RightCrosBiCrosMode = _Session.RightActiveProduct.CrosBiCrosMode;
                }

                if (_Session.LeftActiveProduct != null)
                {
                    others.LeftCrosBiCrosMode = _Session.LeftActiveProduct.CrosBiCrosMode;
                }
            }

            if (_Session.RightActiveProduct != null)
            {
                // When there is no speech-in-noise handler, each active side is written as enabled
                // (true).
                others.RightIsSpeechInNoiseEnabled = _FrameworkAPI.SpeechInNoiseConverterHandler?.IsRightSpeechInNoiseEnabled ?? true;
            }

            if (_Session.LeftActiveProduct != null)
            {
                others.LeftIsSpeechInNoiseEnabled = _FrameworkAPI.SpeechInNoiseConverterHandler?.IsLeftSpeechInNoiseEnabled ?? true;
            }

            others.DoNotShowRECDSnackbar = _Session.DoNotShowRECDSnackbar;

            return others;
        }

        /// <summary>
        /// True only for the XinoMic left and right types; these store the BLE byte address without
        /// a separate BLE address string on load.
        /// </summary>
        private bool IsNewBleTtypeAccessory(FuseAccessoryType fuseType)
        {
            return fuseType == FuseAccessoryType.XinoMicLeft || fuseType == FuseAccessoryType.XinoMicRight;
        }

        /// <summary>
        /// Determines whether the type is bluetooth LE accessory.
        /// </summary>
        /// <param name="accessoryType">Type of the accessory.</param>
        /// <returns>since type of bluetooth may change in future</returns>
        private bool IsBleAccessory(FuseAccessoryType accessoryType)
        {
            // The tuner family and the new BLE types count as BLE; all other types are written
            // with serial number and type only.
            switch (accessoryType)
            {
                case FuseAccessoryType.Tuner:
                case FuseAccessoryType.EduTuner:
                case FuseAccessoryType.TunerNew:
                    return true;
            }

            return IsNewBleTtypeAccessory(accessoryType);
        }

        /// <summary>
        /// Creates the dummy program data (for replacement programs).
        /// </summary>
        /// <param name="program">Dummy UI program object</param>
        /// <returns>The DummyprogramData object</returns>
        private DummyProgramData CreateDummyProgramData(IDummyUIProgram program)
        {
            // Copies the program's identity, side and features, and turns its response curves into
            // DBLevel/Pair form that ConvertToCurveCollection reads back.
            var responsesData = CreateDummyGains(program.Responses);
            DummyProgramData data = new DummyProgramData()
            {
                EnvironmentId = program.EnvironmentId,
                Features = new List<Feature>(),
                ProgramIndex = program.ProgramIndex,
                Responses = responsesData,
                Side = program.Side
            };

            // Features are added one by one into the new list, so the stored list is separate from
            // the program's own list.
            program.Features.ForEach(f => data.Features.Add(f as Feature));
            return data;
        }

        /// <summary>
        /// Creates the dummy gains.
        /// </summary>
        /// <param name="responses">The responses.</param>
        /// <returns>The Gains object</returns>
        private Gains CreateDummyGains(CurveCollection responses)
        {
            // Writes one DBLevel for each curve, labelled with the input level's enum name such as
            // "Soft"; ConvertToCurveCollection matches only the labels "Soft", "Medium" and "Loud"
            // when reading back.
            var gains = new Gains();
            gains.DBLevel = new ObservableCollection<DBLevel>();
            foreach (IDomainCurve curve in responses)
            {
                var dblelevel = new DBLevel(curve.SoundInputLevel.ToString());
                dblelevel.Pairs = new ObservableCollection<Pair>();
                foreach (IPoint point in curve.CurvePoints)
                {
                    // Each curve point becomes a frequency/intensity pair, kept in the order of
                    // the curve's points.
                    dblelevel.Pairs.Add(new Pair(point.Frequency, point.Intensity));
                }

                gains.DBLevel.Add(dblelevel);
            }

            return gains;
        }

        /// <summary>Processes the others element.</summary>
        /// <param name="others">The others element.</param>
        /// <param name="useInstrumentAudiogramSide">EarSide that has audiogram from the instrument and this has more priority than session data</param>
        /// <param name="useSessionAudiogramSide">EarSide that has audiogram from the session and this has more priority than instrument data</param>
        public async Task ProcessOthersElement(Others others, EarSide useInstrumentAudiogramSide = EarSide.None, EarSide useSessionAudiogramSide = EarSide.None)
        {
            // A null Others leaves the session untouched.
            if (others == null)
            {
                return;
            }

            // Only the first rule entry is used; CreateOthersElement writes the same rule id for
            // every side, so the first entry stands for both.
            if (others.FittingRulesData != null && others.FittingRulesData.Count > 0)
            {
                ProcessFittingRule(others.FittingRulesData[0]);
            }

            // Must run after the rule is set and before the audiograms are loaded, because it
            // restores the rule parameters such as depth, gender and channels.
            DeSerializeFittingRuleParameters(others.FittingRules);
            _Session.TargetPercentageValue = others.TargetPercentageValue;
            // The raw coupler type is kept in CachedCouplerType, while Auto is resolved to Real
            // for the working value; for example, stored Auto gives CachedCouplerType Auto and
            // CouplerType Real.
            _Session.CachedCouplerType = others.CouplerType;
            if (_Session.CachedCouplerType == CouplerTypes.Auto)
            {
               _Session.CouplerType = CouplerTypes.Real;
            }
            else
            {
               _Session.CouplerType = others.CouplerType;
            }

            _Session.StimulusType = others.StimulusType;

            // Accepts "True"/"False" in any case, or a byte string where "0" gives false and "1"
            // gives true; "2" to "255" are ignored. Any other non-blank text makes Convert.ToByte
            // throw, and values above 255 throw an overflow exception.
            if (others.UseGainClamping.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase) || others.UseGainClamping.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase))
            {
                _Session.UseGainClamping = Convert.ToBoolean(others.UseGainClamping);
            }
            else if (!string.IsNullOrWhiteSpace(others.UseGainClamping))
            {
                byte checkByte = Convert.ToByte(others.UseGainClamping);
                if (checkByte < 2)
                {
                    _Session.UseGainClamping = Convert.ToBoolean(checkByte);
                }
            }

            // Accessories are restored from host data only when a connection object exists and
            // reports not connected; a null connection compares as null, not false, so loading is
            // skipped.
            if (_FrameworkAPI.Connection?.IsConnected == false)
            {
                LoadAccesssories(others);
            }

            // For XinoMic accessories in the session, the auto-streaming flag is restored from the
            // saved entry with the same BLE byte address.
            var ruleBleAccess = _Session.Accessories?.Where(ac => IsNewBleTtypeAccessory(ac.Type)).ToList();
            if (ruleBleAccess?.Count > 0 && others.Accessories != null && others.Accessories.Count > 0)
            {
                ruleBleAccess.ForEach(ac =>
                {
                    ac.IsAutoStreamingOn = this.GetAutoStreamValue(ac, others);
                });
            }

            // A host ADL replaces the session ADL for its side unless the session ADL came from
            // the cloud; replaced ADLs are marked as host-sourced.
            foreach (var adl in others.ADLs)
            {
                if (adl.Side == EarSide.Left && CanUpdateADL(_Session.LeftADL, adl))
                {
                    _Session.LeftADL = adl;
                    _Session.LeftADL.SourceType = ADLSourceType.Host;
                }
                else if (adl.Side == EarSide.Right && CanUpdateADL(_Session.RightADL, adl))
                {
                    _Session.RightADL = adl;
                    _Session.RightADL.SourceType = ADLSourceType.Host;
                }
            }

            // Patient cloud details and host audiograms are applied before the awaited measurement
            // data, so RECD/REUG handling sees the updated session.
            LoadPatientDetails(others);
            LoadInsituAudiograms(others, useInstrumentAudiogramSide, useSessionAudiogramSide);
            await ProcessMeasurementData(others);

            // Lock counts and PIN dates are taken from host data only for sides that are not
            // currently connected, so values read from a connected device are kept.
            if (_FrameworkAPI.LockUnlockHandler.IsLockUnlockSupported)
            {
                if (!_FrameworkAPI.Connection.ConnectedSide.ContainsSide(EarSide.Left))
                {
                    _Session.LockCountLeft = others.LockCountLeft;
                    _Session.PinCodeTrialSavedDateLeft = others.PinCodeTrialSavedDateLeft.ToDateTimeOffset();
                }

                if (!_FrameworkAPI.Connection.ConnectedSide.ContainsSide(EarSide.Right))
                {
                    _Session.LockCountRight = others.LockCountRight;
                    _Session.PinCodeTrialSavedDateRight = others.PinCodeTrialSavedDateRight.ToDateTimeOffset();
                }
            }

            this.LoadSpeechInNoiseStatus(others);

            // The ROM version correction runs on the deserialized receiver objects inside Others;
            // nothing here copies them into the session.
            others.LeftReceiverData?.CorrectRomVersionAfterDeserialization();
            others.RightReceiverData?.CorrectRomVersionAfterDeserialization();

            _Session.FittingType = others.FittingType;

            // Whenever Others is non-null the host handler gets a Program object for each side,
            // which is empty when no matching dummy data was stored.
            _FrameworkAPI.HostHandler.LeftDummyProgram = this.GetDummyProgramFromOthers(EarSide.Left, others);
            _FrameworkAPI.HostHandler.RightDummyProgram = this.GetDummyProgramFromOthers(EarSide.Right, others);

            _Session.DoNotShowRECDSnackbar = others.DoNotShowRECDSnackbar;
        }

        /// <summary>
        /// Get Accesory auto streaming value
        /// </summary>
        /// <param name="fAcc">accessory</param>
        /// <param name="others">others host data</param>
        /// <returns>bool</returns>
        public bool GetAutoStreamValue(FuseAccessory fAcc, Others others)
        {
            // Returns false when no accessories were saved, so matching session accessories end up
            // with auto-streaming off.
            if (others == null || others.Accessories == null || others.Accessories.Count == 0)
            {
                return false;
            }

            // Matches only saved XinoMic entries, comparing their decoded BLE byte address byte by
            // byte with the session accessory's address. An unknown type name makes Enum.Parse
            // throw, and a null address on the session accessory makes SequenceEqual throw.
            var savedAcc = others.Accessories.FirstOrDefault(acc =>
            {
                if (this.IsNewBleTtypeAccessory((FuseAccessoryType)Enum.Parse(typeof(FuseAccessoryType), acc.Type)))
                {
                    var bleByteAddress = GetBleByteAddressForNewBle(acc);
                    if (bleByteAddress == null)
                    {
                        return false;
                    }

                    return bleByteAddress.SequenceEqual(fAcc.BleByteAddress);
                }
                return false;
            });

            return savedAcc?.IsAutoStreamingOn ?? false;
        }

        /// <summary>
        /// Gets BLE byte adddress for new BLE technology
        /// </summary>
        /// <param name="accessoryData">AccessoryData</param>
        /// <returns>byteAddress</returns>
        private byte [] GetBleByteAddressForNewBle(AccessoryData accessoryData)
        {
            // Returns null for every type except XinoMic left and right, which GetAutoStreamValue
            // treats as no match.
            if (!this.IsNewBleTtypeAccessory((FuseAccessoryType)Enum.Parse(typeof(FuseAccessoryType), accessoryData.Type)))
            {
                return null;
            }

            // With no stored address the result is eight zero bytes, the same placeholder
            // CreateOthersElement writes for a missing address.
            var bleByteAddress = new byte[8];
            if (accessoryData.BLEByteAddress != null)
            {
                bleByteAddress = ConversionHelpers.GetBytesFromBase64EncodedString(accessoryData.BLEByteAddress);
            }

            return bleByteAddress;
        }

        /// <summary>
        /// Load Acessories.
        /// </summary>
        /// <param name="others">Others xml object.</param>
        public void LoadAccesssories(Others others)
        {
            // Builds a new accessory list from saved entries; entries without a serial number or a
            // type name are skipped.
            if (others != null && others.Accessories != null && others.Accessories.Count > 0)
            {
                var accList = new List<FuseAccessory>();
                foreach (var accessoryData in others.Accessories)
                {
                    if (!string.IsNullOrEmpty(accessoryData.SerialNumber) && !string.IsNullOrEmpty(accessoryData.Type))
                    {
                        FuseAccessory acc = null;
                        // A type name that is not a FuseAccessoryType member throws here and stops
                        // the whole load before the session collection is replaced.
                        FuseAccessoryType type = (FuseAccessoryType)Enum.Parse(typeof(FuseAccessoryType), accessoryData.Type);

                        if (type == FuseAccessoryType.Tuner || type == FuseAccessoryType.EduTuner)
                        {
                            // Classic tuners are rebuilt from their BLE name, address string and
                            // info.
                            acc = new FuseAccessory(type, accessoryData.BLEName, accessoryData.BLEAddress, accessoryData.BLEByteInfo);
                        }
                        else if (type == FuseAccessoryType.TunerNew)
                        {
                            // TunerNew uses the decoded byte address, or eight zero bytes when
                            // none was stored.
                            byte[] bleByteAddress = new byte[8];
                            if (accessoryData.BLEByteAddress != null)
                            {
                                bleByteAddress = ConversionHelpers.GetBytesFromBase64EncodedString(accessoryData.BLEByteAddress);
                            }

                            acc = new FuseAccessory(type, accessoryData.BLEName, bleByteAddress);
                        }
                        else if (IsNewBleTtypeAccessory(type))
                        {
                            // XinoMic accessories get their byte address through
                            // GetBleByteAddressForNewBle and their name from the stored BLE name.
                            acc = new FuseAccessory(type)
                            {
                                Type = type,
                                BleByteAddress = GetBleByteAddressForNewBle(accessoryData),
                                BleDeviceName = accessoryData.BLEName
                            };
                        }
                        else
                        {
                            acc = new FuseAccessory(type);
                        }

                        if (acc != null)
                        {
                            // A numeric serial pairs the accessory; for example "12345" pairs with
                            // 12345, while "A12" is logged and the accessory is unpaired but still
                            // added to the list.
                            long sn = 0;
                            if (long.TryParse(accessoryData.SerialNumber, out sn))
                            {
                                acc.Pair(sn);
                            }
                            else
                            {
                                CyveZoLogger.Instance.Log($"Accessory:: Accessory {acc.Type} {accessoryData.SerialNumber} cannot be parsed to long. Unpairing accessory.", Category.Warning);
                                acc.UnPair();
                            }
                        }

                        accList.Add(acc);
                    }
                }

                // The session collection is replaced only when at least one accessory was built;
                // otherwise the existing session accessories stay.
                if (accList.Count > 0)
                {
                    _Session.Accessories = new FuseAccessoriesCollection(accList);
                }
            }
        }

        /// <summary>
        /// Load patient details.
        /// </summary>
        /// <param name="others">Others object</param>
        public void LoadPatientDetails(Others others)
        {
            // Runs only when Others, the session patient and the cloud data are all present.
            if (others != null && _Session.Patient != null && others.CloudData != null)
            {
                _Session.Patient.PatientCloudId = others.CloudData.PatientID;
                // An empty or blank cloud id marks the patient as a fresh cloud patient.
                _Session.Patient.IsFreshCloudPatient = string.IsNullOrWhiteSpace(_Session.Patient.PatientCloudId);
                // Remote fine-tuning and remote firmware-update flags are taken from host data
                // only when the fitting data factory has a product string for at least one side;
                // pass code and product strings are always copied.
                var isProductInfoContentSucceeded = !string.IsNullOrWhiteSpace(_FrameworkAPI.SessionProperties.FittingDataFactory?.LeftProduct) || !string.IsNullOrWhiteSpace(_FrameworkAPI.SessionProperties.FittingDataFactory?.RightProduct);
                if (isProductInfoContentSucceeded)
                {
                    _Session.Patient.AllowRemoteFineTuning = others.CloudData.ROSEnabled;
                    _Session.Patient.AllowRemoteFirmwareUpdate = others.CloudData.RFUEnabled;
                }

                _Session.Patient.PassCode = others.CloudData.PassCode;
                _Session.Patient.CloudProductInfoRight = others.CloudData.CloudProductInfoRight;
                _Session.Patient.CloudProductInfoLeft = others.CloudData.CloudProductInfoLeft;
            }
        }

        /// <summary>
        /// Loads audiogram data.
        /// </summary>
        /// <param name="others">Others object from host data.</param>
        /// <param name="useInstrumentAudiogramSide">EarSide that has audiogram from the instrument and this has more priority than session data</param>
        /// <param name="useSessionAudiogramSide">EarSide that has audiogram from the session and this has more priority than instrument data</param>
        public void LoadInsituAudiograms(Others others, EarSide useInstrumentAudiogramSide = EarSide.None, EarSide useSessionAudiogramSide = EarSide.None)
        {
            // A side's host audiogram is applied only when it is present and neither the
            // instrument nor the session claims that side. For example, useInstrumentAudiogramSide
            // Left with useSessionAudiogramSide None loads only the right audiogram. The right
            // side is processed before the left.
            if (others != null)
            {
                var isLeftInSituUsed = IsInsituUsedInHostSession(others.InSituSettings, EarSide.Left);
                var isRightInSituUsed = IsInsituUsedInHostSession(others.InSituSettings, EarSide.Right);
                var isInstrumentLeftUsed = useInstrumentAudiogramSide.ContainsSide(EarSide.Left);
                var isInstrumentRightUsed = useInstrumentAudiogramSide.ContainsSide(EarSide.Right);
                var isSessionLeftUsed = useSessionAudiogramSide.ContainsSide(EarSide.Left);
                var isSessionRightUsed = useSessionAudiogramSide.ContainsSide(EarSide.Right);

                if (!string.IsNullOrEmpty(others.AudiogramRight) && !isInstrumentRightUsed && !isSessionRightUsed)
                {
                    ProcessOtherAudiogram(EarSide.Right, others.AudiogramRight, isRightInSituUsed);
                    // The in-situ flag is recorded only for sides whose host audiogram was
                    // actually processed.
                    _FrameworkAPI.SessionProperties.InSituAudiogramUsedRight = isRightInSituUsed;
                }

                if (!string.IsNullOrEmpty(others.AudiogramLeft) && !isInstrumentLeftUsed && !isSessionLeftUsed)
                {
                    ProcessOtherAudiogram(EarSide.Left, others.AudiogramLeft, isLeftInSituUsed);
                    _FrameworkAPI.SessionProperties.InSituAudiogramUsedLeft = isLeftInSituUsed;
                }
            }
        }

        /// <summary>
        /// Checks whether the InsituSettings has insitu AC used for the given side.
        /// </summary>
        /// <param name="insituSettings">Insitu settings collection</param>
        /// <param name="side">Earside.</param>
        /// <returns>bool.</returns>
        public bool IsInsituUsedInHostSession(ObservableCollection<InSituSetting> insituSettings, EarSide side)
        {
            // None is never in situ, and Both is in situ only when both sides are; a null settings
            // collection gives false.
            if (side == EarSide.None)
            {
                return false;
            }

            if (side == EarSide.Both)
            {
                return IsInsituUsedInHostSession(insituSettings, EarSide.Left) && IsInsituUsedInHostSession(insituSettings, EarSide.Right);
            }

            // Any matching entry for the side with UsingInSituAC set is enough, even if other
            // entries for the same side are false.
            return insituSettings != null && insituSettings.Any(s => s.EarSide == side && s.UsingInSituAC);
        }

        /// <summary>
        /// Processes other's audiogram data.
        /// Creates audiogram XML element using data read from host data.
        /// </summary>
        /// <param name="side">EarSide of audiogram.</param>
        /// <param name="audiogramData">AudiogramLeft/AudiogramRight data.</param>
        /// <param name="isInsituUsed">Is Insitu used?</param>
        public void ProcessOtherAudiogram(EarSide side, string audiogramData, bool isInsituUsed = false)
        {
            if (!string.IsNullOrEmpty(audiogramData))
            {
                try
                {
                    // The XML check is a text test: the string must contain '<', and the counts of
                    // '<' and '>' must be equal. For example "<A x='1'/>" has one of each and is
                    // parsed as XML; anything else goes to the device session's deserializer, and
                    // with no device session a null element is passed on.
                    bool isXmlFormat = audiogramData.Contains('<') && audiogramData.Count(c => c == '<').Equals(audiogramData.Count(c => c == '>'));
                    var audiogramXml = !isXmlFormat ? this._DeviceSession?.DeSerializeAudiogram(audiogramData) : XElement.Parse(audiogramData);
                    // Parse or load failures are logged and swallowed, so one bad audiogram does
                    // not stop the rest of ProcessOthersElement.
                    _HostAudiogramHelper.LoadOthersAudiogramsToSessionNew(_Session, side, audiogramXml, isInsituUsed);
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex); // though rare, have a fallback if something fails
                }
            }
        }

        /// <summary>Gets the dummy program from others.</summary>
        /// <param name="side">EarSide.</param>
        /// <param name="others">The The others element having dummy program data.</param>
        /// <returns>The IProgram object.</returns>
        public IProgram GetDummyProgramFromOthers(EarSide side, Others others)
        {
            // A null Others gives null; otherwise a Program is always returned, which is empty
            // when no data was stored for the side.
            if (others == null)
            {
                return null;
            }

            var prog = new Program();
            // Data is used only when its own Side matches the requested side, so entries written
            // for the other ear are ignored.
            DummyProgramData data = side == EarSide.Left ? others.LeftDummyProgramData : others.RightDummyProgramData;

            if (data != null && data.Side == side)
            {
                // EnvironmentId is narrowed to short and takes its low 16 bits if larger.
                prog.EnvironmentId = (short)data.EnvironmentId;
                prog.ProgramIndex = data.ProgramIndex;
                prog.Features = data.Features;
                prog.Responses = ConvertToCurveCollection(data.Responses);
                prog.Side = data.Side;
                // Each feature's saved value is restored separately; a failure is logged and the
                // remaining features are still processed.
                foreach (var feature in prog.Features)
                {
                    try
                    {
                        feature.InitializeFeatureValueFromSavedValue();
                    }
                    catch (Exception ex)
                    {
                        CyveZoLogger.Instance.LogException(ex);
                    }
                }
            }

            return prog;
        }

        /// <summary>
        /// Turns stored DBLevel pairs back into gain curves; responses must not be null.
        /// Frequencies are narrowed to short, and a level label other than Soft, Medium or Loud
        /// leaves the curve's default input level while the curve is still added.
        /// </summary>
        private CurveCollection ConvertToCurveCollection(Gains responses)
        {
            CurveCollection collection = new CurveCollection();
            foreach (var gain in responses.DBLevel)
            {
                IDomainCurve curve = new DomainCurve(CurveType.Gain);
                foreach (var pair in gain.Pairs)
                {
                    curve.CurvePoints.Add(new DomainPoint((short)pair.Frequency, pair.Db));
                }

                switch (gain.Level)
                {
                    case "Soft":
                        curve.SoundInputLevel = InputLevel.Soft;
                        break;
                    case "Medium":
                        curve.SoundInputLevel = InputLevel.Medium;
                        break;
                    case "Loud":
                        curve.SoundInputLevel = InputLevel.Loud;
                        break;

                }
                collection.Add(curve);
            }
            return collection;
        }


        /// <summary>
        /// Process the questionnaire data from host data.
        /// </summary>
        /// <param name="questions">Questions object from host data.</param>
        [Obsolete]
        public void ProcessQuestions(Questions questions)
        {
            // The patient is cast once for each question; when the session patient is not a
            // Patient, every question is skipped.
            foreach (Question question in questions.Question)
            {
                var patient = _Session.Patient as Patient;
                if (patient != null)
                {
                    switch (question.ID)
                    {
                        case "ExperienceLevel":
                            // The experience level changes only when the stored id is one of the
                            // preference's values and also parses as an ExperienceLevels member.
                            var exLevelPref = _PreferenceService.GetPreference("ExperienceLevel");
                            if (exLevelPref == null || exLevelPref.Values == null || string.IsNullOrEmpty(question.Value))
                            {
                                break;
                            }

                            var exLevelv = exLevelPref.Values.Find(pv => pv.Id == question.Value);
                            if (exLevelv == null || !Enum.TryParse(exLevelv.Id, out ExperienceLevels value))
                            {
                                break;
                            }

                            patient.ExperienceLevel = value;
                            break;
                        case "HostFittingTimestamp":
                            // A missing or unparsable timestamp becomes the default
                            // DateTimeOffset, not null.
                            _Session.TimestampHostData = ExtractTimestampHostData(question);
                            break;

                        case "SNR":
                            // Each side is set only when text is present. Text that does not parse
                            // sets the side to 0, while "NaN" parses to NaN and so stays
                            // unrecorded.
                            if (!string.IsNullOrEmpty(question.Right))
                            {
                                try
                                {
                                    double dbr;
                                    if (double.TryParse(question.Right, NumberStyles.Any, CultureInfo.InvariantCulture, out dbr))
                                    {
                                        patient.SNRRight = dbr;
                                    }
                                    else
                                    {
                                        patient.SNRRight = 0;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CyveZoLogger.Instance.LogException(ex);
                                }
                            }

                            if (!string.IsNullOrEmpty(question.Left))
                            {
                                try
                                {
                                    double dbl;
                                    if (double.TryParse(question.Left, NumberStyles.Any, CultureInfo.InvariantCulture, out dbl))
                                    {
                                        patient.SNRLeft = dbl;
                                    }
                                    else
                                    {
                                        patient.SNRLeft = 0;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CyveZoLogger.Instance.LogException(ex);
                                }
                            }

                            break;
                        case "WRN":
                            // Same per-side parsing as SNR: empty text keeps the current value,
                            // unparsable text gives 0.
                            if (!string.IsNullOrEmpty(question.Right))
                            {
                                try
                                {
                                    double dbr;
                                    if (double.TryParse(question.Right, NumberStyles.Any, CultureInfo.InvariantCulture, out dbr))
                                    {
                                        patient.WRNRight = dbr;
                                    }
                                    else
                                    {
                                        patient.WRNRight = 0;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CyveZoLogger.Instance.LogException(ex);
                                }
                            }

                            if (!string.IsNullOrEmpty(question.Left))
                            {
                                try
                                {
                                    double dbl;
                                    if (double.TryParse(question.Left, NumberStyles.Any, CultureInfo.InvariantCulture, out dbl))
                                    {
                                        patient.WRNLeft = dbl;
                                    }
                                    else
                                    {
                                        patient.WRNLeft = 0;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    CyveZoLogger.Instance.LogException(ex);
                                }
                            }

                            break;
                        case "Lifestyle":
                            var showPha = _PreferenceService.GetPreference("ShowPHHA");
                            if (showPha == null)
                            {
                                break;
                            }

                            var isShowPHA = _PreferenceService.GetValue<bool>("ShowPHHA");
                            var lifePref = isShowPHA ? _PreferenceService.GetPreference("LifestyleWithPHHA") : _PreferenceService.GetPreference("Lifestyle");
                            if (lifePref == null || lifePref.Values == null || string.IsNullOrEmpty(question.Value))

                            {
                                break;
                            }

                            var lifestyle = lifePref.Values.Find(pv => pv.Id == question.Value);

                            if (lifestyle == null)
                            {
                                break;
                            }

                            break;
                        case "HIExperience":
                            var hiPref = _PreferenceService.GetPreference("HIExperience");
                            if (hiPref == null || hiPref.Values == null || string.IsNullOrEmpty(question.Value))
                            {
                                break;
                            }

                            var hiExp = hiPref.Values.Find(pv => pv.Id == question.Value);

                            if (hiExp == null)
                            {
                                break;
                            }

                            break;
                        case "TypeOfCircuit":
                            var circPref = _PreferenceService.GetPreference("TypeOfCircuit");
                            if (circPref != null && circPref.Values != null && !string.IsNullOrEmpty(question.Value))

                            {
                                var typeCircuit = circPref.Values.Find(pv => pv.Id == question.Value);
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>Extracts the timestamp host data.</summary>
        /// <param name="question">The question.</param>
        /// <returns>The DateTime object.</returns>
        public DateTimeOffset? ExtractTimestampHostData(Question question)
        {
            // The default DateTimeOffset is returned when the question is empty or parsing fails,
            // because TryParse resets the out value to its default on failure; null is never
            // returned.
            DateTimeOffset timestamp = new DateTimeOffset();
            if (question != null && !string.IsNullOrEmpty(question.Value))
            {
                // A 'Z' anywhere, as in the "u" output written by CreateQuestions, selects
                // invariant parsing that treats the value as UTC; other text is parsed with the
                // current culture as local time.
                bool isUtc = question.Value.Contains('Z'); // if it is a UTC time stamp, we must get it safe a UTC time by parse to InvariantCulture which is UTC dependent.
                if (isUtc)
                {
                    DateTimeOffset.TryParse(question.Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out timestamp);
                }
                else
                {
                    DateTimeOffset.TryParse(question.Value, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out timestamp);
                }
            }

            return timestamp;
        }


        

        /// <summary>Creates the fitting rule.</summary>
        /// <param name="fittingRule">The fitting rule.</param>
        public RulePrefValue CreateFittingRule(DataFittingRule fittingRule)
        {
            // Returns null for a null rule; otherwise asks the fitting rule handler for the rule
            // matching the base type, id and offsets.
            RulePrefValue result = null;

            if (fittingRule != null)
            {
                // Stored offset curves are converted to domain curves, and extended bandwidth is
                // applied to them with the argument 0 before the lookup.
                CurveCollection offsets = CurveConversionHelpers.ConvertToDomainCurves(fittingRule.Offsets, CyveZoLogger.Instance, CurveType.Offset);
                CurveCollectionHelpers.ApplyExtendedBandWidth(offsets, 0);
                // The id must be numeric and fit in a short; for example "12" becomes 12, while
                // text or values above 32767 make short.Parse throw.
                result = _FrameworkAPI.FittingRuleHandler.GetTargetRule(fittingRule.BaseTypeId, short.Parse(fittingRule.ID), offsets);
            }

            return result;
        }

        private void ProcessFittingRule(DataFittingRule fittingRule)
        {
            // A null rule leaves the handler's current target rule unchanged.
            if (fittingRule != null)
            {
                _FrameworkAPI.FittingRuleHandler.TargetRule = CreateFittingRule(fittingRule);
            }
        }

        /// <summary>
        /// Serialize fitting specific parameter.
        /// </summary>
        /// <returns>ObservableCollection.</returns>
        private ObservableCollection<FittingRuleParameter> SerializeFittingRuleParameters()
        {
            // Writes nine parameters as enum or number names; the age is -1 when there is no
            // patient. The names must match the switch in DeSerializeFittingRuleParameters.
            var fittingRuleParameters = new ObservableCollection<FittingRuleParameter>();
            if (_Session != null)
            {
                fittingRuleParameters.Add(new FittingRuleParameter("Depth", _Session.Depth.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("Gender", _Session.NAL_NL2ParamGender.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("AidQuantities", _Session.AidQuantity.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("Limiting", _Session.Limit.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("MicPosition", _Session.MicDirection.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("Orientation", _Session.Orientation.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter(XmlHostDataStructureHelper.AgeInMonthValue, _Session.Patient != null ? _Session.Patient.AgeInMonths.ToString() : "-1"));
                fittingRuleParameters.Add(new FittingRuleParameter("NL2Language", _Session.LanguageOption.ToString()));
                fittingRuleParameters.Add(new FittingRuleParameter("Channels", _Session.Channels.ToString()));
            }

            return fittingRuleParameters;
        }

        /// <summary>
        /// Unknown parameter names are ignored, while a known name with a value that is not a
        /// member of its enum makes Enum.Parse throw.
        /// </summary>
        private void DeSerializeFittingRuleParameters(ObservableCollection<FittingRuleParameter> fittingRuleParameters)
        {
            if (fittingRuleParameters != null)
            {
                foreach (var fittingRuleParameter in fittingRuleParameters)
                {
                    switch (fittingRuleParameter.ParamName)
                    {
                        case "Depth":
                            _Session.Depth = (FittingDepth)Enum.Parse(typeof(FittingDepth), fittingRuleParameter.ParamValue);
                            break;
                        case "Gender":
                            _Session.NAL_NL2ParamGender = (NAL_Gender)Enum.Parse(typeof(NAL_Gender), fittingRuleParameter.ParamValue);
                            break;
                        case "AidQuantities":
                            // Aid quantity goes through SetAidQuantity instead of a plain property
                            // assignment.
                            _Session.SetAidQuantity((AidQuantities)Enum.Parse(typeof(AidQuantities), fittingRuleParameter.ParamValue));
                            break;
                        case "Limiting":
                            _Session.Limit = (Limits)Enum.Parse(typeof(Limits), fittingRuleParameter.ParamValue);
                            break;
                        case "MicPosition":
                            _Session.MicDirection = (MicPositions)Enum.Parse(typeof(MicPositions), fittingRuleParameter.ParamValue);
                            break;
                        case "Orientation":
                            _Session.Orientation = (Orientations)Enum.Parse(typeof(Orientations), fittingRuleParameter.ParamValue);
                            break;
                        case XmlHostDataStructureHelper.AgeInMonthValue:
                            // The stored age is not used; the age is recomputed from the patient's
                            // birthdate, so it reflects the day of loading.
                            _Session.Patient.SetAgeInMonthsFromBirthdate();
                            break;
                        case "NL2Language":
                            _Session.LanguageOption = (NAL_Language)Enum.Parse(typeof(NAL_Language), fittingRuleParameter.ParamValue);
                            break;
                        case "Channels":
                            // Channels must be numeric and fit in a short, or short.Parse throws.
                            _Session.Channels = short.Parse(fittingRuleParameter.ParamValue);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the four audiogram measurement settings as enum names, which
        /// DeSerializeAudiogramMeasurementData parses back.
        /// </summary>
        private AudiogramMeasurement SerializeAudiogramMeasurementData()
        {
            var audiogramMeasurementData = new AudiogramMeasurement();
            audiogramMeasurementData.MeasurementMethod = _Session.AudiogramMeasurementMethod.ToString();
            audiogramMeasurementData.Transducer = _Session.AudiogramTransducer.ToString();
            audiogramMeasurementData.MeasuredIn = _Session.AudiogramMeasuredIn.ToString();
            audiogramMeasurementData.ClientFittingMode = _Session.ClientFittingMode.ToString();

            return audiogramMeasurementData;
        }

        private void DeSerializeAudiogramMeasurementData(AudiogramMeasurement audiogramMeasurementData)
        {
            if (audiogramMeasurementData != null)
            {
                if (!string.IsNullOrEmpty(audiogramMeasurementData.MeasurementMethod))
                {
                    // A known measurement method is also written into the MeasurementMethod
                    // preference, but only when its id is one of the preference's values.
                    var measurementPreference = _PreferenceService.GetPreference("MeasurementMethod");
                    if (measurementPreference != null)
                    {
                        var preferenceValue = measurementPreference.Values.Find(p => p.Id == audiogramMeasurementData.MeasurementMethod);
                        if (preferenceValue != null && measurementPreference.Values.Contains(preferenceValue))
                        {
                            measurementPreference.Value = preferenceValue.Id;
                        }
                    }
                }

                // Each non-empty field is parsed back into its enum, and empty fields keep the
                // session value; a name that is not an enum member throws.
                if (!string.IsNullOrEmpty(audiogramMeasurementData.MeasurementMethod))
                {
                    _Session.AudiogramMeasurementMethod = (MeasurementMethod)Enum.Parse(typeof(MeasurementMethod), audiogramMeasurementData.MeasurementMethod);
                }

                if (!string.IsNullOrEmpty(audiogramMeasurementData.Transducer))
                {
                    _Session.AudiogramTransducer = (Transducer)Enum.Parse(typeof(Transducer), audiogramMeasurementData.Transducer);
                }

                if (!string.IsNullOrEmpty(audiogramMeasurementData.MeasuredIn))
                {
                    _Session.AudiogramMeasuredIn = (AudiometricMeasurement)Enum.Parse(typeof(AudiometricMeasurement), audiogramMeasurementData.MeasuredIn);
                }

                if (!string.IsNullOrEmpty(audiogramMeasurementData.ClientFittingMode))
                {
                    _Session.ClientFittingMode = (ClientTypeFittingMode)Enum.Parse(typeof(ClientTypeFittingMode), audiogramMeasurementData.ClientFittingMode);
                }
            }
        }

        /// <summary>
        /// Returns null when there is no data or the creation date is DateTime.MinValue, which
        /// stands for never measured; such sides are left out of the host data.
        /// </summary>
        private RECDREUG GetRecdReugCurve(RealEarMeasurementData data)
        {
            RECDREUG reug = null;
            if (data != null && data.CreationDate != DateTime.MinValue)
            {
                reug = new RECDREUG();
                // Formatted with the fixed pattern and en-US culture so that
                // DeSerializeRecdReugData can parse it exactly.
                reug.CreationDate = data.CreationDate.ToString(DATE_FORMAT, _EnglishCultureInfo);
                reug.EarSide = data.EarSide;
                reug.Transducer = data.Transducer.ToString();
                reug.UsingMeasured = data.UsingMeasured;
                // Only the assigned frequencies are written, each paired with the measured value
                // at that frequency; a curve with none leaves MeasuredCurve unset.
                if (data.Measured != null && data.Measured.AssignedFrequencies.Count > 0)
                {
                    reug.MeasuredCurve = new ObservableCollection<Pair>();
                    foreach (short frequency in data.Measured.AssignedFrequencies)
                    {
                        Pair pair = new Pair(frequency, data.Measured[frequency]);
                        reug.MeasuredCurve.Add(pair);
                    }
                }
            }

            return reug;
        }

        /// <summary>
        /// Serializes the recd or reug data.
        /// </summary>
        /// <param name="dataType">recd or reug.</param>
        /// <returns>observablecollection of recdreug.</returns>
        private ObservableCollection<RECDREUG> SerializeRecdReugData(RemDataType dataType)
        {
            // RECD selects the RECD curves and every other type selects REUG; the result holds
            // zero, one or two entries, left before right.
            var recdReugData = new ObservableCollection<RECDREUG>();
            RECDREUG recdReug = null;
            if (dataType == RemDataType.RECD)
            {
                if (_Session.RECDLeft != null)
                {
                    recdReug = GetRecdReugCurve(_Session.RECDLeft);
                    if (recdReug != null)
                    {
                        recdReugData.Add(recdReug);
                    }
                }

                if (_Session.RECDRight != null)
                {
                    recdReug = GetRecdReugCurve(_Session.RECDRight);
                    if (recdReug != null)
                    {
                        recdReugData.Add(recdReug);
                    }
                }
            }
            else
            {
                if (_Session.REUGLeft != null)
                {
                    recdReug = GetRecdReugCurve(_Session.REUGLeft);
                    if (recdReug != null)
                    {
                        recdReugData.Add(recdReug);
                    }
                }

                if (_Session.REUGRight != null)
                {
                    recdReug = GetRecdReugCurve(_Session.REUGRight);

                    if (recdReug != null)
                    {
                        recdReugData.Add(recdReug);
                    }
                }
            }

            return recdReugData;
        }

        /// <summary>
        /// De-serializes the recd or reug data.
        /// </summary>
        /// <param name="recdReugData">RecdReugData</param>
        /// <param name="dataType">recd or reug.</param>
        private void DeSerializeRecdReugData(ObservableCollection<RECDREUG> recdReugData, RemDataType dataType)
        {
            // Unknown data types are ignored. An entry with EarSide Right goes to the right-side
            // data, and every other side value, including Left, Both and None, goes to the left.
            if (recdReugData != null && dataType != RemDataType.Unknown)
            {
                foreach (RECDREUG dataCurve in recdReugData)
                {
                    RealEarMeasurementData session_measurementData = null;
                    if (dataType == RemDataType.RECD)
                    {
                        session_measurementData = dataCurve.EarSide == EarSide.Right ? _Session.RECDRight : _Session.RECDLeft;
                    }
                    else
                    {
                        session_measurementData = dataCurve.EarSide == EarSide.Right ? _Session.REUGRight : _Session.REUGLeft;
                    }

                    if (session_measurementData != null)
                    {
                        DateTime creationTime = DateTime.MinValue;
                        // Entries whose date is missing or does not match the fixed pattern are
                        // skipped.
                        if (!string.IsNullOrEmpty(dataCurve.CreationDate) && DateTime.TryParseExact(dataCurve.CreationDate, DATE_FORMAT, _EnglishCultureInfo, DateTimeStyles.AllowWhiteSpaces, out creationTime))
                        {
                            // Host data wins when its date is the same day as or later than the
                            // session's, so a same-day entry overwrites. Only the date part is
                            // stored, so the time of day is dropped.
                            if (creationTime.Date >= session_measurementData.CreationDate.Date)
                            {
                                session_measurementData.CreationDate = creationTime.Date;
                                session_measurementData.Transducer = (Acoustic_Transform_Procedures)Enum.Parse(typeof(Acoustic_Transform_Procedures), dataCurve.Transducer);
                                session_measurementData.UsingMeasured = dataCurve.UsingMeasured;
                                if (dataCurve.MeasuredCurve != null)
                                {
                                    var measuredCurve = new DomainCurve(dataType == RemDataType.RECD ? CurveType.RECD : CurveType.REUG);
                                    foreach (Pair pair in dataCurve.MeasuredCurve)
                                    {
                                        var point = new DomainPoint((short)pair.Frequency, pair.Db);
                                        measuredCurve.CurvePoints.Add(point);
                                    }

                                    // Points are built from the stored pairs, converted to integer
                                    // values, and then replace the session's measured curve as a
                                    // whole.
                                    measuredCurve.ConvertToIntegers();
                                    session_measurementData.Measured = measuredCurve;
                                }
                            }
                        }
                    }
                }
            }
        }

        private InSituSetting SerializeInsituSettings(EarSide side)
        {
            // Always returns an object, so callers never get null. None and Both return an empty
            // setting, and a side without an audiogram keeps the default EarSide and flag.
            var insitusettings = new InSituSetting();
            switch (side)
            {
                case EarSide.None:
                case EarSide.Both:
                    break;
                default:
                    Audiogram curve = side == EarSide.Left ? _Session.Audiograms[EarSide.Left] : _Session.Audiograms[EarSide.Right];
                    if (curve != null)
                    {
                        insitusettings.EarSide = side;
                        insitusettings.UsingInSituAC = curve.UsingInSituCurves;
                    }

                    break;
            }

            return insitusettings;
        }

        /// <summary>
        /// De-serializes the recd reug data.
        /// </summary>
        /// <param name="others">Others</param>
        public async Task ProcessMeasurementData(Others others)
        {
            if (others == null)
            {
                return;
            }

            // The target percentage is reassigned only when it differs; ProcessOthersElement has
            // already set it, so for that caller this is usually a no-op.
            if (others.TargetPercentageValue != _Session.TargetPercentageValue)
            {
                _Session.TargetPercentageValue = others.TargetPercentageValue;
            }

            if (others.MeasurementData != null)
            {
                // need to do sessiondata check before loading recd and reug data, since it sets the values by checking is_session
                if (others.MeasurementData.RECDs.Count > 0)
                {
                    await SyncFittingDataWithSession(others.MeasurementData.RECDs, RemDataType.RECD);
                    DeSerializeRecdReugData(others.MeasurementData.RECDs, RemDataType.RECD);
                }

                if (others.MeasurementData.REUGs.Count > 0)
                {
                    await SyncFittingDataWithSession(others.MeasurementData.REUGs, RemDataType.REUG);
                    DeSerializeRecdReugData(others.MeasurementData.REUGs, RemDataType.REUG);
                }

                // Audiogram measurement settings are restored after the RECD/REUG curves.
                DeSerializeAudiogramMeasurementData(others.MeasurementData.AudiogramMeasurement);
            }
        }

        private async Task SyncFittingDataWithSession(ObservableCollection<RECDREUG> recdReug, RemDataType type)
        {
            // When there is no host, the session counts as valid and the sync goes ahead.
            if (!await (_FrameworkAPI.HostHandler.Host?.HasValidFittingSession() ?? Task.FromResult(true)))
            {
                return; // since the fitting is being restarted, curves must not be cleared
            }

            if (recdReug != null)

            {
                // Only a single-entry list triggers the side clearing below; lists with two or
                // more entries return without changes.
                if (recdReug.Count > 1)
                {
                    return; // we have received the new format RECD info, so legacy conversion is not needed.
                }

                if (recdReug.Count == 0)
                {
                    // An empty list clears both sides' measured curves for the given type.
                    if (type == RemDataType.RECD)
                    {
                        // when RECD was removed from host to let the program data decide whether to use RECD or not, we clear it out from session in case of earlier loaded hosts
                        _Session.RECDRight.Measured.CurvePoints.Clear();
                        _Session.RECDLeft.Measured.CurvePoints.Clear();
                    }
                    else
                    {
                        _Session.REUGRight.Measured.CurvePoints.Clear();
                        _Session.REUGLeft.Measured.CurvePoints.Clear();
                    }

                    return;
                }

                // since setting RECD/REUG to a side where the paired instrument does not exist, the result is NullReferenceException. So we will remove the curves if the instrument is not available. Legacy conversion only happens for the first RECD.
                if (!recdReug[0].EarSide.ContainsSide(EarSide.Left))
                {
                    if (type == RemDataType.RECD)
                    {
                        _Session.RECDLeft.Measured.CurvePoints.Clear();
                    }
                    else
                    {
                        _Session.REUGLeft.Measured.CurvePoints.Clear();
                    }
                }
                else if (!recdReug[0].EarSide.ContainsSide(EarSide.Right))
                {
                    if (type == RemDataType.RECD)
                    {
                        _Session.RECDRight.Measured.CurvePoints.Clear();
                    }
                    else
                    {
                        _Session.REUGRight.Measured.CurvePoints.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Check if is Adl need to be updated.
        /// </summary>
        /// <param name="sessionADL">Session adl</param>
        /// <param name="hostADL">Host adl</param>
        /// <returns>True if adl need to be updated else false</returns>
        private bool CanUpdateADL(IADL sessionADL, ADL hostADL)
        {
            // Only an existing cloud-sourced session ADL blocks replacement; a null session ADL or
            // any other source allows it, and the host ADL itself is not checked.
            if ((sessionADL != null && sessionADL.SourceType != ADLSourceType.Cloud) || sessionADL == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads Speech in noise status
        /// </summary>
        /// <param name="others">Others object</param>
        internal void LoadSpeechInNoiseStatus(Others others)
        {
            // Backward compatibiltiy for Labs and combatible for Hoya1
            if (_FrameworkAPI.SpeechInNoiseConverterHandler != null)
            {
                // If either side is enabled in host data, both sides are enabled; for example left
                // false and right true give true for both.
                var isSpeechInNoiseEnabled = others.RightIsSpeechInNoiseEnabled || others.LeftIsSpeechInNoiseEnabled;
                _FrameworkAPI.SpeechInNoiseConverterHandler.IsRightSpeechInNoiseEnabled = isSpeechInNoiseEnabled;
                _FrameworkAPI.SpeechInNoiseConverterHandler.IsLeftSpeechInNoiseEnabled = isSpeechInNoiseEnabled;
            }
        }

        /// <summary>
        /// Remove illegal XML characters from a string.
        /// </summary>
        /// <param name="input">input string</param>
        /// <returns>string a legal XML string</returns>
        public static string CleanXml(string input)
        {
            // A null input gives an empty string; the builder is sized to the input because the
            // output is never longer.
            var source = input ?? string.Empty;

            // If we get to 5-6MB we might want to think about another strategy.
            var resultStringBuilder = new System.Text.StringBuilder(source.Length);

            // Scans one char at a time; a valid surrogate pair advances by two, and any lone
            // surrogate is dropped.
            int i = 0;
            while (i < source.Length)
            {
                char current = source[i];
                if (char.IsHighSurrogate(current))
                {
                    // If the next char isn't a low surrogate we have a malformed string
                    if (i + 1 < source.Length && char.IsLowSurrogate(source[i + 1]))
                    {
                        // Keep the valid surrogate pair
                        resultStringBuilder.Append(current);
                        resultStringBuilder.Append(source[i + 1]);
                        i += 2;
                    }
                    else
                    {
                        // Skip the malformed char
                        i++;
                    }
                }
                else if (char.IsLowSurrogate(current))
                {
                    // Skip low surrogates that are not preceded by a high surrogate: https://msdn.microsoft.com/en-us/library/ms912047#enc_overview_topic8
                    i++;
                }
                else
                {
                    if (System.Xml.XmlConvert.IsXmlChar(current))
                    {
                        resultStringBuilder.Append(current);
                    }

                    i++;
                }
            }

            return resultStringBuilder.ToString();
        }
    }
}
