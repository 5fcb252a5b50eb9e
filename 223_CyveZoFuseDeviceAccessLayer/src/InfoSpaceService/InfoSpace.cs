/*
 * Caches one InfoSpaceStorage record per instrument serial number in a static dictionary that
 * every caller shares. Read fills the cache from a device, or by ear side through
 * FittingSoftwareInfoSpaceHandler. Write serialises the cached record with InfoSpaceExtensions and
 * sends it back to the instrument. Between a Read and a Write, the getters and setters find the
 * record through GetStorage and change only the cached copy, so an edit reaches the device only
 * after a later Write. Most public methods pass exceptions to ExceptionHandler.HandleException and
 * fall back to a default result instead of letting them propagate.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    public static class InfoSpace
    {
        #region private field

        /// <summary>
        /// Key represents instrument serial number value represent InfoSpace class
        /// </summary>
        static Dictionary<string, InfoSpaceStorage> _Repository = null;
        /// <summary>
        /// DataVersion that counts as current. Per-program writes upgrade any record below it, and
        /// IsAllAroundLegacyDevice and IsDataVersionCurrent compare against it.
        /// </summary>
        static short _InfoSpaceVersionCurrent = 3;
        /// <summary>
        /// Lower version bound used only by ShouldUseAlgoInfoSpaceData. A record below it is always
        /// treated as old.
        /// </summary>
        static short _AlgoInfoSpaceVersionCurrent = 2;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the empty cache before any member is used, so no method has to check the
        /// dictionary for null.
        /// </summary>
        static InfoSpace()
        {
            _Repository = new Dictionary<string, InfoSpaceStorage>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null instrument returns null at once. If the serial number field is not a string, the
        /// `as` cast yields null, and the string overload then reports that through the exception
        /// handler.
        /// </summary>
        internal static InfoSpaceStorage GetStorage(IRatatoskProduct instrument)
        {
            if (instrument == null) return null;
            return GetStorage(instrument.GetIdentificationField(IdentificationInfo.SerialNumber) as string);
        }

        /// <summary>
        /// Looks the serial number up in the cache and returns null when no record is stored. A
        /// null serial number raises InvalidOperationException, which goes to ExceptionHandler, so
        /// the result stays null if the handler returns. Almost every other accessor relies on this
        /// null to mean "nothing to read or change".
        /// </summary>
        internal static InfoSpaceStorage GetStorage(string serialNumber)
        {
            InfoSpaceStorage result = null;
            try
            {
                if (serialNumber == null)
                    throw new InvalidOperationException("Could not get the serial number from the device.");
                if (_Repository.ContainsKey(serialNumber))
                {
                    result = _Repository[serialNumber];
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Only checks whether a record is cached for the serial number. Its version and contents
        /// are not inspected, so an old-layout record still counts as valid.
        /// </summary>
        public static bool IsInfoSpaceValid(string serialNumber)
        {
            bool result = false;
            try
            {
                if (serialNumber == null)
                    throw new InvalidOperationException("Could not get the serial number from the device.");
                if (_Repository.ContainsKey(serialNumber))
                {
                    result = true;
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// When no record is cached, a fresh default InfoSpaceStorage is serialised and written,
        /// but it is not added to the cache. A null instrument does nothing, and no timing entry is
        /// logged for it.
        /// </summary>
        public static void Write(IRatatoskProduct instrument)
        {
            if (instrument != null)
            {
                byte[] layoutData = null;
                try
                {
                    Logger.LogTimeStudyStart("InfoSpaceWrite");

                    var infoSpaceStorage = new InfoSpaceStorage();
                    string serialNumber = instrument.GetIdentificationField(IdentificationInfo.SerialNumber) as string;
                    if (serialNumber == null)
                        throw new InvalidOperationException("Could not get the serial number from the device.");
                    if (_Repository.ContainsKey(serialNumber))
                    {
                        infoSpaceStorage = _Repository[serialNumber];
                    }

                    // If serialisation yields null, nothing is sent to the instrument, yet the
                    // timing end entry is still logged.
                    layoutData = InfoSpaceExtensions.ToByteArray(infoSpaceStorage);

                    if (layoutData != null)
                    {
                        // The same bytes are first set on the instrument and then written as the
                        // layout item, in that order.
                        instrument.SetInfoSpaceData(layoutData);
                        instrument.WriteInfoSpaceLayoutItemOptimized(layoutData);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
                finally
                {
                    // Logging in finally pairs the end entry with the start entry even when the
                    // serial number is missing or the device write throws.
                    Logger.LogTimeStudyEnd("InfoSpaceWrite", "Fitting Software InfoSpace Layout Write");
                }
            }
        }

        /// <summary>
        /// Replaces any cached record with an empty one and discards all values held for that
        /// serial number. There is no try block here, so a null serial number lets the
        /// ArgumentNullException from the dictionary reach the caller.
        /// </summary>
        public static void InitializeNewStorage(string serialNumber)
        {
            if (_Repository.ContainsKey(serialNumber))
            {
                _Repository.Remove(serialNumber);
            }
            var infoSpaceStorage = new InfoSpaceStorage();
            _Repository.Add(serialNumber, infoSpaceStorage);
        }

        /// <summary>
        /// The old record is dropped before the device is read. If the read throws or returns no
        /// data, the serial number is left with no record, and later getters return defaults
        /// instead of stale values.
        /// </summary>
        public static void Read(IRatatoskProduct instrument)
        {
            if (instrument == null) return;

            try
            {
                string serialNumber = instrument.GetIdentificationField(IdentificationInfo.SerialNumber) as string;
                if (serialNumber == null)
                    throw new InvalidOperationException("Could not get the serial number from the device.");
                if (_Repository.ContainsKey(serialNumber))
                {
                    _Repository.Remove(serialNumber);
                }

                // The layout item is read from the device first, and only then are the bytes
                // fetched with GetInfoSpaceData.
                instrument.ReadInfoSpaceLayoutItem();
                var data = instrument.GetInfoSpaceData();
                if (data != null)
                {
                    // The record is rebuilt from the raw bytes with InfoSpaceExtensions, the
                    // reverse of the conversion used by Write.
                    var infoSpaceStorage = InfoSpaceExtensions.ToInfoSpaceStorage(data);
                    _Repository.Add(serialNumber, infoSpaceStorage);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Read InfoSpace Layout
        /// </summary>
        public static void Read(EarSide side, string serialNumber)
        {
            // Follows the same remove-then-add order as the instrument overload, but takes the
            // bytes from FittingSoftwareInfoSpaceHandler for the given ear side. A null serial
            // number is not checked first; the dictionary throws ArgumentNullException, which is
            // caught below.
            try
            {
                if (_Repository.ContainsKey(serialNumber))
                {
                    _Repository.Remove(serialNumber);
                }

                var data = FittingSoftwareInfoSpaceHandler.ReadInfoSpaceData(side);
                if (data != null)
                {
                    var infoSpaceStorage = InfoSpaceExtensions.ToInfoSpaceStorage(data);
                    _Repository.Add(serialNumber, infoSpaceStorage);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Sets the audiogram to infospace
        /// </summary>
        public static void SetAudiogram(string serialNumber, EarSide side, Audiogram audiogram)
        {
            // A null audiogram is ignored, so nothing already stored is cleared.
            if (audiogram == null)
                return;
            try
            {
                // The legacy writer receives the call and has the version-one writer set as its
                // successor. How the work is split between the two is decided inside those
                // classes.
                var legacyAudiogramWriter = new LegacyAudiogramWriter();
                legacyAudiogramWriter.SetNext(new VersionOneAudiogramWriter());
                legacyAudiogramWriter.Write(serialNumber, side, audiogram);                
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Gets the audiogram from infospace
        /// </summary>
        public static Audiogram GetAudiogram(string serialNumber, EarSide side)
        {
            Audiogram audiogram = null;
            try
            {
                // The reader chain is built the same way as the writer chain in SetAudiogram. If
                // reading throws, the method returns null, provided the handler returns.
                var legacyAudiogramReader = new LegacyAudiogramReader();
                legacyAudiogramReader.SetNext(new VersionOneAudiogramReader());
                audiogram = legacyAudiogramReader.Read(serialNumber, side);             
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return audiogram;
        }

        /// <summary>
        /// Only AudiogramUsingInsitu is handled. Any other parameter type, a missing record or a
        /// missing audiogram all give false.
        /// </summary>
        public static bool GetInfoSpaceBooleanParameterValue(string serialNumber, InfoSpaceParameterTypes types)
        {
            bool val = false;
            var storage = GetStorage(serialNumber);
            if (storage != null)
            {
                switch (types)
                {
                    case InfoSpaceParameterTypes.AudiogramUsingInsitu:
                        if (storage.Audiogram != null)
                            val = storage.Audiogram.UsingInSituCurves;
                        break;
                }
            }
            return val;
        }

        /// <summary>
        /// -1 is returned when no record is cached or the parameter type is not listed. A stored
        /// value of -1 therefore looks the same as "not available": a caller that gets -1 for
        /// Channel cannot tell which case applied.
        /// </summary>
        public static short GetInfoSpaceEnumParameterValue(string serialNumber, InfoSpaceParameterTypes types)
        {
            short val = -1;
            var storage = GetStorage(serialNumber);
            if (storage != null)
            {
                switch (types)
                {
                    case InfoSpaceParameterTypes.AdultChild:
                        val = storage.RuleParamClientType;
                        break;
                    case InfoSpaceParameterTypes.AgeInMoths:
                        val = storage.RuleParamAgeInMonth;
                        break;
                    case InfoSpaceParameterTypes.AidQuantities:
                        val = storage.RuleParamFitting;
                        break;
                    case InfoSpaceParameterTypes.Channel:
                        val = storage.RuleParamChannel;
                        break;
                    case InfoSpaceParameterTypes.ClientFittingMode:
                        val = storage.ClientFittingMode;
                        break;
                    case InfoSpaceParameterTypes.FittingDepth:
                        val = storage.RuleParamDepth;
                        break;
                    case InfoSpaceParameterTypes.Limits:
                        val = storage.RuleParamLimits;
                        break;
                    case InfoSpaceParameterTypes.MicPositions:
                        val = storage.RuleParamMicDirection;
                        break;
                    case InfoSpaceParameterTypes.NAL_NL2_Gender:
                        val = storage.RuleParamGender;
                        break;
                    case InfoSpaceParameterTypes.NL2Language:
                        val = storage.NL2LanguageOption;
                        break;
                    case InfoSpaceParameterTypes.Orientations:
                        val = storage.RuleParamOrientation;
                        break;
                    case InfoSpaceParameterTypes.PowerBands:
                        val = storage.PowerBands;
                        break;
                    case InfoSpaceParameterTypes.TargetPercentage:
                        val = storage.TargetPercentage;
                        break;
                    case InfoSpaceParameterTypes.AudiogramMeasurementMethod:
                        val = storage.AudiogramMeasurementMethod;
                        break;
                    case InfoSpaceParameterTypes.AudiogramMeasuredIn:
                        val = storage.AudiogramMeasuredIn;
                        break;
                    case InfoSpaceParameterTypes.AudiogramTransducer:
                        val = storage.AudiogramTransducer;
                        break;
                    case InfoSpaceParameterTypes.SatisfyPerDay:
                        val = storage.SatisfyPerDay;
                        break;
                    case InfoSpaceParameterTypes.SatisfyDurationPeriod:
                        val = storage.SatisfyDurationPeriod;
                        break;

                }
            }
            return val;
        }

        /// <summary>
        /// Handles the same parameter types as GetInfoSpaceEnumParameterValue. An unknown type or a
        /// missing record is silently ignored, and the value stays in the cache until Write is
        /// called.
        /// </summary>
        public static void SetInfoSpaceEnumParameterValue(string serialNumber, InfoSpaceParameterTypes types, short value)
        {
            var storage = GetStorage(serialNumber);
            if (storage != null)
            {
                switch (types)
                {
                    case InfoSpaceParameterTypes.AdultChild:
                        storage.RuleParamClientType = value;
                        break;
                    case InfoSpaceParameterTypes.AgeInMoths:
                        storage.RuleParamAgeInMonth = value;
                        break;
                    case InfoSpaceParameterTypes.AidQuantities:
                        storage.RuleParamFitting = value;
                        break;
                    case InfoSpaceParameterTypes.Channel:
                        storage.RuleParamChannel = value;
                        break;
                    case InfoSpaceParameterTypes.ClientFittingMode:
                        storage.ClientFittingMode = value;
                        break;
                    case InfoSpaceParameterTypes.FittingDepth:
                        storage.RuleParamDepth = value;
                        break;
                    case InfoSpaceParameterTypes.Limits:
                        storage.RuleParamLimits = value;
                        break;
                    case InfoSpaceParameterTypes.MicPositions:
                        storage.RuleParamMicDirection = value;
                        break;
                    case InfoSpaceParameterTypes.NAL_NL2_Gender:
                        storage.RuleParamGender = value;
                        break;
                    case InfoSpaceParameterTypes.NL2Language:
                        storage.NL2LanguageOption = value;
                        break;
                    case InfoSpaceParameterTypes.Orientations:
                        storage.RuleParamOrientation = value;
                        break;
                    case InfoSpaceParameterTypes.PowerBands:
                        storage.PowerBands = value;
                        break;

                    case InfoSpaceParameterTypes.AudiogramMeasurementMethod:
                        storage.AudiogramMeasurementMethod = value;
                        break;
                    case InfoSpaceParameterTypes.AudiogramMeasuredIn:
                        storage.AudiogramMeasuredIn = value;
                        break;
                    case InfoSpaceParameterTypes.AudiogramTransducer:
                        storage.AudiogramTransducer = value;
                        break;
                    case InfoSpaceParameterTypes.SatisfyPerDay:
                        storage.SatisfyPerDay = value;
                        break;
                    case InfoSpaceParameterTypes.SatisfyDurationPeriod:
                        storage.SatisfyDurationPeriod = value;
                        break;
                    case InfoSpaceParameterTypes.TargetPercentage:
                        storage.TargetPercentage = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Undefined is ignored. RECD selects the RECD slot, and any other defined type selects the
        /// REUG slot. If the chosen slot is empty, a new RemDataStorage is created and attached to
        /// the record before the fields are copied. A null data argument throws here and goes to
        /// the exception handler.
        /// </summary>
        public static void SetRealEarMeasurementsData(string serialNumber, RealEarMeasurementData data, RemDataType dataType)
        {
            if (dataType == RemDataType.Undefined)
                return;

            CurveStorageHelper cHelper = null;
            try
            {
                var storage = GetStorage(serialNumber);
                if (storage != null)
                {
                    // For example, RemDataType.RECD reads storage.RECD, while every other value
                    // that is not Undefined reads storage.REUG.
                    RemDataStorage remDataStorage = (dataType == RemDataType.RECD) ? storage.RECD : storage.REUG;

                    if (remDataStorage == null)
                    {
                        remDataStorage = new RemDataStorage();
                        if (dataType == RemDataType.RECD)
                            storage.RECD = remDataStorage;
                        else
                            storage.REUG = remDataStorage;
                    }

                    cHelper = new CurveStorageHelper();

                    remDataStorage.CreationDate = data.CreationDate;
                    remDataStorage.Side = data.EarSide;
                    remDataStorage.Transducer = data.Transducer;
                    remDataStorage.UsingMeasured = data.UsingMeasured;
                    remDataStorage.DataType = data.DataType;
                    if (cHelper != null)
                    {
                        // The measured curve is converted to its storage form by
                        // CurveStorageHelper. GetRealEarMeasurementsData converts it back with
                        // GetSysCurve.
                        remDataStorage.Measured = cHelper.GetSysCurveStorage(data.Measured);                       
                    }
                    
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                cHelper = null;
            }
        }

        /// <summary>
        /// Returns null for Undefined, for no cached record, for an empty slot, or when the stored
        /// Side is NO_EARS, which is treated as "no measurement". Otherwise it builds a new
        /// RealEarMeasurementData from the stored fields.
        /// </summary>
        public static RealEarMeasurementData GetRealEarMeasurementsData(string serialNumber, RemDataType dataType)
        {
            if (dataType == RemDataType.Undefined)
                return null;

            RealEarMeasurementData remData = null;
            CurveStorageHelper cHelper = null;
            try
            {
                var storage = GetStorage(serialNumber);
                if (storage != null)
                {
                    RemDataStorage remDataStorage = (dataType == RemDataType.RECD) ? storage.RECD : storage.REUG;

                    if (remDataStorage != null && remDataStorage.Side != EarSide.NO_EARS)
                    {
                        cHelper = new CurveStorageHelper();                        
                        remData = new RealEarMeasurementData(remDataStorage.Side, remDataStorage.DataType);
                        remData.CreationDate = remDataStorage.CreationDate;
                        remData.Transducer = remDataStorage.Transducer;
                        remData.UsingMeasured = remDataStorage.UsingMeasured;                        
                        if (cHelper != null)
                        {
                            remData.Measured = cHelper.GetSysCurve(remDataStorage.Measured);                            
                        }
                        
                    }

                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                // Resetting to null keeps a partly filled object from being returned when the
                // curve conversion fails.
                remData = null;
            }
            finally
            {
                cHelper = null;
            }
            return remData;
        }

        public static DateTime? GetFirstFittingDate(string serialNumber)
        {
            DateTime? fittingDate = null;
            try
            {
                var storage = GetStorage(serialNumber);
                // DateTime.MinValue marks "never set". A record whose FirstFittingDate is MinValue
                // yields null, and any other date is returned as it is.
                if (storage != null && storage.FirstFittingDate != DateTime.MinValue)
                    fittingDate = storage.FirstFittingDate;

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);

            }
            return fittingDate;
        }

        /// <summary>
        /// The date is stored as given. Storing DateTime.MinValue makes GetFirstFittingDate report
        /// null afterwards.
        /// </summary>
        public static void SetFirstFittingDate(string serialNumber, DateTime firstFittingDate)
        {
            try
            {
                var storage = GetStorage(serialNumber);
                if (storage != null)
                    storage.FirstFittingDate = firstFittingDate;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);

            }
        }


        /// <summary>
        /// A missing record counts as legacy.
        /// </summary>
        public static bool IsAllAroundLegacyDevice(string serialNumber)
        {
            bool isAllAroundLegacy = false;

            try
            {
                var storage = GetStorage(serialNumber);
                if (storage != null)
                {
                    // For example, DataVersion 2 gives true, and DataVersion 3 gives false because
                    // it is not below the current version of 3.
                    isAllAroundLegacy = storage.DataVersion < _InfoSpaceVersionCurrent;
                }
                else
                    isAllAroundLegacy = true;

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);

            }
            return isAllAroundLegacy;
        }

        /// <summary>
        /// Starts as true, so a missing record counts as old.
        /// </summary>
        public static bool ShouldUseAlgoInfoSpaceData(string serialNumber)
        {
            bool isItOld = true;

            try
            {
                var storage = GetStorage(serialNumber);
                if (storage != null)
                {
                    // Traced with the thresholds 2 and 3: version 1 gives true, version 2 gives
                    // false, version 3 with a null EnvironmentId gives true, and version 3 with
                    // EnvironmentId set gives false.
                    isItOld = storage.DataVersion < _AlgoInfoSpaceVersionCurrent || (storage.DataVersion == _InfoSpaceVersionCurrent && storage.EnvironmentId == null);
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return isItOld;
        }

        /// <summary>
        /// Uses exact equality, so both lower and higher versions give false, and so does a missing
        /// record.
        /// </summary>
        public static bool IsDataVersionCurrent(string serialNumber)
        {
            bool isCurrrent = false;

            try
            {
                var storage = GetStorage(serialNumber);
                if (storage != null)
                {
                    isCurrrent = (storage.DataVersion == _InfoSpaceVersionCurrent);
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return isCurrrent;
        }

        /// <summary>
        /// Stamps the current version and allocates any missing per-program arrays. Flag, rule and
        /// id arrays get 8 entries, matching program indexes 1 to 8 in the per-program accessors,
        /// and curve blocks get a fixed 296 bytes. Arrays that already exist are left untouched,
        /// whatever their length.
        /// </summary>
        private static void UpdateandInitializeStorage(ref InfoSpaceStorage storage )
        {
            if (storage != null)
            {
                storage.DataVersion = _InfoSpaceVersionCurrent;

                if (storage.SatisfyEnabled == null)
                    storage.SatisfyEnabled = new byte[8];

                if (storage.FittingRules == null)
                    storage.FittingRules = new long[8];

                if (storage.IsAutorelated == null)
                    storage.IsAutorelated = new byte[8];

                if (storage.EnvironmentId == null)
                    storage.EnvironmentId = new long[8];

                if (storage.Targets == null)
                    storage.Targets = new byte[296];

                if (storage.CustomEnvironmentOffsets == null)
                    storage.CustomEnvironmentOffsets = new byte[296];

                if (storage.CustomTargets == null)
                    storage.CustomTargets = new byte[296];

                if (storage.CompressionMode == null)
                    storage.CompressionMode = new byte[8];

                if( storage.LFBassBoost == null)
                    storage.LFBassBoost = new byte[8];

                if (storage.IsBinauralEnvironment == null)
                    storage.IsBinauralEnvironment = new byte[8];

                if (storage.TsgProfile == null)
                    storage.TsgProfile = new byte[8];
            }
        }

        /// <summary>
        /// Writes one program's entry. The record is upgraded first when its version is below
        /// current or EnvironmentId is null, so the arrays exist before they are indexed. An
        /// unknown featureId is ignored. An out-of-range index, a wrong value type or a failed
        /// conversion throws, and the exception goes to the handler.
        /// </summary>
        public static void SetFittingSoftWareDataItem(string serialNumber, string featureId, int ProgramIndex ,object value)
        {
            try
            {
                // ProgramIndex is 1-based: 1 maps to slot 0 and 8 maps to slot 7. Passing 0 gives
                // -1, and Array.SetValue then throws.
                int pI = ProgramIndex - 1;
                var storage = GetStorage(serialNumber);
                if (storage != null)
                {
                    if (storage.DataVersion < _InfoSpaceVersionCurrent || storage.EnvironmentId == null)
                    {                        
                        UpdateandInitializeStorage(ref storage);
                    }
                    switch (featureId)
                    {
                        case "FittingSoftwareData.IsAutorelated":
                            storage.IsAutorelated.SetValue(BoolToByte((bool)value), pI);
                            break;
                        case "FittingSoftwareData.SatisfyEnabled":
                            storage.SatisfyEnabled.SetValue(BoolToByte((bool)value), pI);
                            break;
                        case "FittingSoftwareData.EnvironmentId":
                            storage.EnvironmentId.SetValue(value, pI);
                            break;
                        case "FittingSoftwareData.FittingRule":
                            storage.FittingRules.SetValue(value, pI);
                            break;
                        case "FittingSoftwareData.Targets":
                            // The curves become bytes and are copied into this program's slice,
                            // which starts at pI * CurvesLength and is CurvesLength bytes long.
                            // For example, program 3 fills bytes 2*CurvesLength to
                            // 3*CurvesLength-1.
                            SetArrayValues(ref storage.Targets, AlgoInfoSpace.CurvesToByteArray(value as Curve[]), pI * AlgoInfoSpace.Sizes.CurvesLength, AlgoInfoSpace.Sizes.CurvesLength);
                            break;
                        case "FittingSoftwareData.CustomEnvironmentOffsets":
                            SetArrayValues(ref storage.CustomEnvironmentOffsets, AlgoInfoSpace.CurvesToByteArray(value as Curve[]), pI * AlgoInfoSpace.Sizes.CurvesLength, AlgoInfoSpace.Sizes.CurvesLength);
                            break;
                        case "FittingSoftwareData.CustomTargets":
                            SetArrayValues(ref storage.CustomTargets, AlgoInfoSpace.CurvesToByteArray(value as Curve[]), pI * AlgoInfoSpace.Sizes.CurvesLength, AlgoInfoSpace.Sizes.CurvesLength);
                            break;
                        case "FittingSoftwareData.CompressionMode":
                            storage.CompressionMode.SetValue(Convert.ToByte(value), pI);
                            break;
                        case "FittingSoftwareData.LFBassboost":
                            storage.LFBassBoost.SetValue(Convert.ToByte(value), pI);
                            break;
                        case "FittingSoftwareData.IsBinauralEnvironment":
                            // The upgrade above runs only for an old version or a null
                            // EnvironmentId, so a current record can still lack this array. It is
                            // therefore allocated here on demand.
                            if (storage.IsBinauralEnvironment == null)
                                storage.IsBinauralEnvironment = new byte[8];
                            storage.IsBinauralEnvironment.SetValue(BoolToByte((bool)value), pI);
                            break;
                        case "FittingSoftwareData.TsgProfile":
                            if (storage.TsgProfile == null)
                                storage.TsgProfile = new byte[8];
                            storage.TsgProfile.SetValue(Convert.ToByte(value), pI);
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);

            }
        }

        /// <summary>
        /// Writes the scalar fields that do not depend on a program, and does no version upgrade.
        /// Convert.ToInt16 throws OverflowException for values outside the short range, such as
        /// 40000. A null value makes the string cases throw on ToString. Both exceptions go to the
        /// handler, and the field keeps its old value.
        /// </summary>
        public static void SetFittingSoftWareDataItem(string serialNumber, string featureId, object value)
        {
            try
            {
                var storage = GetStorage(serialNumber);
                if (storage != null)
                {
                    switch (featureId)
                    {
                        case "FittingSoftwareData.ADLState":
                            storage.ADLState = Convert.ToInt16(value);
                            break;
                        case "FittingSoftwareData.PinCode":
                            storage.PinCode = Convert.ToInt16(value);
                            break;
                        case "FittingSoftwareData.PinCodePeriod":
                            storage.PinCodePeriod = Convert.ToInt16(value);
                            break;
                        case "FittingSoftwareData.BinarualCorrection":
                            storage.BinarualCorrection = Convert.ToInt16(value);
                            break;
                        case "FittingSoftwareData.UserExpLevel":
                            storage.UserExpLevel = Convert.ToInt16(value);
                            break;
                        case "FittingSoftwareData.SpeechTestResult":
                            storage.SpeechTestResult = Convert.ToInt16(value);
                            break;
                        case "FittingSoftwareData.SNR":
                            storage.SNR = Convert.ToInt16(value);
                            break;
                        case "FittingSoftwareData.WRS":
                            storage.WRS = Convert.ToInt16(value);
                            break;
                        case "FittingSoftwareData.TubeSize":
                            storage.TubeSize = Convert.ToInt16(value);
                            break;
                        case "FittingSoftwareData.DomeSize":
                            storage.DomeSize = Convert.ToInt16(value);
                            break;
                        case "FittingSoftwareData.ADLResetDate":
                            // The value must be a boxed DateTimeOffset, or the unboxing throws.
                            // Only its Ticks are kept, so the offset itself is lost.
                            DateTimeOffset dtOffset = (DateTimeOffset)value;
                            storage.ADLResetDate = dtOffset.Ticks;
                            break;
                        case "FittingSoftwareData.CircuitType":
                            storage.CircuitType = Convert.ToInt16(value);
                            break;
                        case "FittingSoftwareData.HIExpLevel":
                            storage.HIExpLevel = Convert.ToInt16(value);;
                            break;
                        case "FittingSoftwareData.ClientName":
                            storage.ClientName = value.ToString();
                            break;
                        case "FittingSoftwareData.ProgrammingSoftware":
                            storage.ProgrammingSoftware = value.ToString();
                            break;
                        case "FittingSoftwareData.ProgrammingSoftwareVersion":
                            storage.ProgrammingSoftwareVersion = value.ToString();
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);

            }
        }

        /// <summary>
        /// Returns the boxed stored value, or null for an unknown featureId or a missing record.
        /// ADLResetDate comes back as the stored tick count, not as a DateTimeOffset.
        /// </summary>
        public static object GetFittingSoftWareDataItem(string serialNumber, string featureId)
        {
            object obj = null;

            try
            {
                var storage = GetStorage(serialNumber);
                if (storage != null)
                {
                    switch (featureId)
                    {
                        case "FittingSoftwareData.ADLState":
                            obj = storage.ADLState;
                            break;
                        case "FittingSoftwareData.PinCode":
                            obj = storage.PinCode;
                            break;
                        case "FittingSoftwareData.PinCodePeriod":
                            obj = storage.PinCodePeriod;
                            break;
                        case "FittingSoftwareData.BinarualCorrection":
                            obj = storage.BinarualCorrection;
                            break;
                        case "FittingSoftwareData.UserExpLevel":
                            obj = storage.UserExpLevel;
                            break;
                        case "FittingSoftwareData.SpeechTestResult":
                            obj = storage.SpeechTestResult;
                            break;
                        case "FittingSoftwareData.SNR":
                            obj = storage.SNR;
                            break;
                        case "FittingSoftwareData.WRS":
                            obj = storage.WRS;
                            break;
                        case "FittingSoftwareData.TubeSize":
                            obj = storage.TubeSize;
                            break;
                        case "FittingSoftwareData.DomeSize":
                            obj = storage.DomeSize;
                            break;
                        case "FittingSoftwareData.ClientName":
                            obj = storage.ClientName;
                            break;
                        case "FittingSoftwareData.ProgrammingSoftware":
                            obj = storage.ProgrammingSoftware;
                            break;
                        case "FittingSoftwareData.ProgrammingSoftwareVersion":
                            obj = storage.ProgrammingSoftwareVersion;
                            break;
                        case "FittingSoftwareData.ADLResetDate":
                            obj = storage.ADLResetDate;
                            break;
                        case "FittingSoftwareData.CircuitType":
                            obj = storage.CircuitType;
                            break;
                        case "FittingSoftwareData.HIExpLevel":
                            obj = storage.HIExpLevel;
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);

            }

            return obj;
        }

        /// <summary>
        /// Reads one program's entry without upgrading the record, so an array that was never
        /// allocated throws and the result stays null. Flags come back as bool, EnvironmentId and
        /// FittingRule as the boxed array element, and byte settings as strings. For example, a
        /// stored CompressionMode of 3 returns "3", which Convert.ToByte accepts again when the
        /// value is set.
        /// </summary>
        public static object GetFittingSoftWareDataItem(string serialNumber, string featureId, int ProgramIndex)
        {
            object obj = null;
            try
            {
                var storage = GetStorage(serialNumber);
                if (storage != null)
                {
                    // Applies the same 1-based to 0-based mapping as the setter, so the same
                    // ProgramIndex addresses the same slot.
                    int pI = ProgramIndex - 1;
                    switch (featureId)
                    {
                        case "FittingSoftwareData.IsAutorelated":
                            obj = BoolFromByte((byte)storage.IsAutorelated.GetValue(pI));
                            break;
                        case "FittingSoftwareData.SatisfyEnabled":
                            obj = BoolFromByte((byte)storage.SatisfyEnabled.GetValue(pI));
                            break;
                        case "FittingSoftwareData.EnvironmentId":
                            obj = storage.EnvironmentId.GetValue(pI);
                            break;
                        case "FittingSoftwareData.FittingRule":
                            obj = storage.FittingRules.GetValue(pI);
                            break;
                        case "FittingSoftwareData.Targets":
                            // Decodes only the slice that belongs to this program, matching the
                            // offset used when the targets were written.
                            obj = AlgoInfoSpace.GetCurvesFromByteArrayProgramIndex(storage.Targets, pI);
                            break;
                        case "FittingSoftwareData.CustomEnvironmentOffsets":
                            // Environment offsets are read back as a set of curves per program,
                            // as are targets and custom targets.
                            obj = AlgoInfoSpace.GetCurvesFromByteArrayProgramIndex(storage.CustomEnvironmentOffsets, pI);
                            break;
                        case "FittingSoftwareData.CustomTargets":
                            obj = AlgoInfoSpace.GetCurvesFromByteArrayProgramIndex(storage.CustomTargets, pI);
                            break;
                        case "FittingSoftwareData.CompressionMode":
                            obj = storage.CompressionMode.GetValue(pI).ToString();
                            break;
                        case "FittingSoftwareData.LFBassboost":
                            obj = storage.LFBassBoost.GetValue(pI).ToString();
                            break;
                        case "FittingSoftwareData.IsBinauralEnvironment":
                            // Allocating on a read changes the cached record. The new zeroed array
                            // is included in the next Write, and this program reads back as false.
                            if (storage.IsBinauralEnvironment == null)
                                storage.IsBinauralEnvironment = new byte[8];
                            obj = BoolFromByte((byte) storage.IsBinauralEnvironment.GetValue(pI));
                            break;
                        case "FittingSoftwareData.TsgProfile":
                            if (storage.TsgProfile == null)
                                storage.TsgProfile = new byte[8];
                            obj = storage.TsgProfile.GetValue(pI).ToString();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);

            }
            return obj;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Maps true to 1 and false to 0, the only byte values the setters store for flags.
        /// </summary>
        private static byte BoolToByte(bool val)
        {
            if (val == true) return 1;
            return 0;
        }

        /// <summary>
        /// Any non-zero byte reads as true; for example, a stored 2 gives true, just as 1 does.
        /// </summary>
        private static bool BoolFromByte(byte val)
        {
            if (val == 0) return false; 
            return true;
        }

        /// <summary>
        /// Copies the first valueCount bytes of values into the array, starting at startIndex.
        /// There are no length checks, so a short source or a slice that runs past the end of the
        /// array throws IndexOutOfRangeException, which the calling method catches.
        /// </summary>
        private static void SetArrayValues(ref byte[] array, byte[] values, int startIndex, int valueCount)
        {
            for (int i = 0; i < valueCount; i++)
            {
                array[i + startIndex] = values[i];
            }
        }

        #endregion
    }
}
