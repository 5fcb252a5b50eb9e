/*
 * Builds assist-app settings from the fitting session and writes them to BLE hearing instruments,
 * one ear side at a time. PreWriteAssistAppValues is the entry point. When the side is a BLE
 * device, it sets the app-interface flag and then calls each writer in a fixed order. Each writer
 * returns early unless an instrument object exists for the side, reads data from _Session or the
 * active product, and sends it with SetInstrumentFeature under its own feature ID. When isReset is
 * true, the writers send 255 or 0xFF placeholders instead of patient data. The file also fits a
 * patient name into byte and length limits, reads the name back from the device, and starts
 * accessory writes or pairing-table reads.
 */
using System;
using System.Linq;
using System.Text;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.FrameWorkController
{
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        /// <summary>
        /// These lock objects are static, so every controller instance shares the same three locks.
        /// </summary>
        internal static readonly object _DFSSyncLock = new object();
        internal static readonly object _SyncSimulationLock = new object();
        internal static readonly object _SyncReadLock = new object();


        private class DataHolder
        {
            public double Key;
            public double Value;
            public DataHolder(double key, double value)
            {
                Key = key;
                Value = value;
            }
        }

        /// <summary>
        /// Data class.
        /// </summary>
        private class LocalReconfiguringStrings
        {
            /// <summary>
            /// This represents the string "Reconfiguring...".
            /// </summary>
            public const string Reconfiguring = "4020";

            /// <summary>
            /// Empty default constructor.
            /// </summary>
            public LocalReconfiguringStrings()
            {
            }
        }

        /// <summary>
        /// This method returns the offseted audiogram curves for the given side.
        /// If audiogram is not available for the ear, then flat audiogram will be returned with offset intensity value.
        /// If isReset is true, then flat audiogram curves are returned with offset intensity value.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="isReset"></param>
        /// <returns></returns>
        private CurveCollection GetOffsetedAudiogramCurves(EarSide side, bool isReset)
        {
            // Curves exist only for a single ear, so these two values return null. Callers ask for
            // the given side and then for its opposite.
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return null;
            }
            CurveCollection audiogramCurves = new CurveCollection();
            // Each template curve covers AssistAppAudiogramFrequencies with every point set to
            // 255. Any frequency with no measured data keeps that value. Air and bone curves are
            // typed UCL, and the LDL curve is typed InSituUCL.
            SysCurve airCurve = new SysCurve(FittingRuleConstants.AssistAppAudiogramFrequencies, CurveTypes.UCL, InputLevels.DB50, 255d);
            SysCurve boneCurve = new SysCurve(FittingRuleConstants.AssistAppAudiogramFrequencies, CurveTypes.UCL, InputLevels.DB50, 255d);
            SysCurve ldlCurve = new SysCurve(FittingRuleConstants.AssistAppAudiogramFrequencies, CurveTypes.InSituUCL, InputLevels.DB50, 255d);
            if (isReset == false)
            {
                Audiogram audiogram = _Session.Audiograms[side];
                if (audiogram != null)
                {
                    // The offset is applied to the clone, not to the session curve.
                    // CopyAssignedValues then lays only the assigned points over the 255 template.
                    // A curve with no assigned frequencies is skipped, so its template stays
                    // entirely at 255.
                    SysCurve sideAirCurve = audiogram.AirConduction.Clone();
                    if (sideAirCurve.AssignedFrequencies.Count() > 0)
                    {
                        sideAirCurve.OffsetValues(OFFSET_AUDIOGRAM_INTENSITY_VALUE);
                        airCurve.CopyAssignedValues(sideAirCurve);
                    }
                    SysCurve sideBoneCurve = audiogram.BoneConduction.Clone();
                    if (sideBoneCurve.AssignedFrequencies.Count() > 0)
                    {
                        sideBoneCurve.OffsetValues(OFFSET_AUDIOGRAM_INTENSITY_VALUE);
                        boneCurve.CopyAssignedValues(sideBoneCurve);
                    }
                    SysCurve sideLDLCurve = audiogram.LoudnessDiscomfort.Clone();
                    if (sideLDLCurve.AssignedFrequencies.Count() > 0)
                    {
                        sideLDLCurve.OffsetValues(OFFSET_AUDIOGRAM_INTENSITY_VALUE);
                        ldlCurve.CopyAssignedValues(sideLDLCurve);
                    }
                }
            }
            // The order air, bone, LDL sets the layout of the bytes that ToBytes produces for this
            // side.
            audiogramCurves.Add(airCurve);
            audiogramCurves.Add(boneCurve);
            audiogramCurves.Add(ldlCurve);
            return audiogramCurves;
        }

        /// <summary>
        /// Rounds each assigned point key to the nearest multiple of 10, with half rounding up, and
        /// keeps the original value for that key. Only keys above 40 are kept; the first test adds
        /// nothing. Examples: 47 has remainder 7 and becomes 50, 44 becomes 40, 45 becomes 50, and
        /// 40 itself is dropped. The int cast truncates first, so 44.9 is treated as 44 and becomes
        /// 40. Returns null for a null input, an empty input, or one where no key is above 40.
        /// </summary>
        private SysCurve GetCorrectedWordRecognitionScores(SysCurve curveToAdjust)
        {
            SysCurve correctedPairs = null;

            if (curveToAdjust != null && curveToAdjust.AssignedFrequencies.Count > 0)
            {
                foreach (double frequency in curveToAdjust.AssignedFrequencies)
                {
                    if (frequency >= 0 && frequency > 40)
                    {
                        int remainder = (int)frequency % 10;
                        double correctedFreequeny = remainder >= 5 ? ((int)frequency / 10 + 1) * 10 : ((int)frequency / 10) * 10;
                        SysCurvePoint point = new SysCurvePoint(correctedFreequeny, curveToAdjust[frequency]);
                        if (correctedPairs == null)
                        {
                            // The result curve is created only when the first key passes, which is
                            // why null is returned when none pass.
                            correctedPairs = new SysCurve(CurveTypes.SpeechWR, InputLevels.DB50);
                        }
                        // When two keys round to the same value, the first one kept wins. For
                        // example, 48 and 52 both become 50, and 48's value is stored.
                        if (correctedPairs != null && correctedPairs.Pairs != null &&
                            !correctedPairs.Pairs.ContainsKey(correctedFreequeny))
                        {
                            correctedPairs.Pairs.Add(correctedFreequeny, point);
                        }
                    }
                }
            }
            return correctedPairs;
        }


        /// <summary>
        /// This method returns the WR score curves for the given side.
        /// If isReset is true, flat lines will be returned.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="isReset"></param>
        /// <returns></returns>
        private CurveCollection GetWordRecognitionScores(EarSide side, bool isReset)
        {

            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return null;
            }
            CurveCollection wrCurves = new CurveCollection();
            // There are three templates over AssistAppWRDecibels, all filled with 255: the WR, WRN
            // and WRB curves. Reset sends them as they are.
            SysCurve wrCurve = new SysCurve(FittingRuleConstants.AssistAppWRDecibels, CurveTypes.SpeechWR, InputLevels.DB50, 255d);
            SysCurve wrNCurve = new SysCurve(FittingRuleConstants.AssistAppWRDecibels, CurveTypes.SpeechWR, InputLevels.DB50, 255d);
            SysCurve wrBCurve = new SysCurve(FittingRuleConstants.AssistAppWRDecibels, CurveTypes.SpeechWR, InputLevels.DB50, 255d);
            if (isReset == false)
            {
                // A right-ear side picks the right-ear session curves, and any other side picks
                // the left ones. NO_EARS and BOTH_EARS have already returned above.
                SysCurve wr = side == EarSide.RIGHT_EAR ? (_Session.WRRight != null ? _Session.WRRight.Clone() : null) : (_Session.WRLeft != null ? _Session.WRLeft.Clone() : null);
                SysCurve wrn = side == EarSide.RIGHT_EAR ? (_Session.WRNRight != null ? _Session.WRNRight.Clone() : null) : (_Session.WRNLeft != null ? _Session.WRNLeft.Clone() : null);
                // The binaural curve does not depend on side, so both ears receive the same data
                // in this slot.
                SysCurve wrb = _Session.WRBinaural != null ? _Session.WRBinaural.Clone() : null;
                if (wr != null)
                {
                    if (wr.AssignedFrequencies.Count > 0)
                    {
                        // The curve is replaced by its rounded form before its assigned points are
                        // copied onto the 255 template.
                        wr = GetCorrectedWordRecognitionScores(wr.Clone());
                        wrCurve.CopyAssignedValues(wr);
                    }
                }
                if (wrn != null)
                {
                    if (wrn.AssignedFrequencies.Count > 0)
                    {
                        wrn = GetCorrectedWordRecognitionScores(wrn.Clone());
                        wrNCurve.CopyAssignedValues(wrn);
                    }
                }
                if (wrb != null)
                {
                    if (wrb.AssignedFrequencies.Count > 0)
                    {
                        wrb = GetCorrectedWordRecognitionScores(wrb.Clone());
                        wrBCurve.CopyAssignedValues(wrb);
                    }
                }
            }
            // The order WR, WRN, WRB sets the byte layout for this side.
            wrCurves.Add(wrCurve);
            wrCurves.Add(wrNCurve);
            wrCurves.Add(wrBCurve);
            return wrCurves;
        }

        /// <summary>
        /// This method writes WordRecognitionScore Curves to BLE devices.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="isReset"></param>
        private void PreWriteAssistAppWordRecognitionScoreValues(EarSide side, bool isReset)
        {
            if (IsInstrumentObjectExists(side) == true)
            {
                // The message holds the requested side's curves first, then the opposite side's.
                // Each device therefore carries both ears' scores, with its own ear first.
                CurveCollection sideWRCuves = GetWordRecognitionScores(side, isReset);
                CurveCollection oppositeSideWRCurves = GetWordRecognitionScores(side.GetOppositeSide(), isReset);
                byte[] wrMessageBytes = DataConversions.Combine(sideWRCuves.ToBytes(), oppositeSideWRCurves.ToBytes());
                if (wrMessageBytes != null)
                {
                    SetInstrumentFeature(side, BLE_FEATURE_ID_WRSCORES, wrMessageBytes);
                }
            }
        }

        /// <summary>
        /// This method writes AssistApp audiogram curves to BLE devices.
        /// </summary>
        /// <param name="side"></param>
        private void PreWriteAssistAppAudiogramValues(EarSide side, bool isReset)
        {
            if (IsInstrumentObjectExists(side) == true)
            {
                // Audiogram bytes follow the same layout as the word recognition message: own side
                // first, then the opposite side.
                CurveCollection sideCurves = GetOffsetedAudiogramCurves(side, isReset);
                CurveCollection oppositeSideCurves = GetOffsetedAudiogramCurves(side.GetOppositeSide(), isReset);
                byte[] audiogramMessageBytes = DataConversions.Combine(
                    sideCurves.ToBytes(), oppositeSideCurves.ToBytes());
                if (audiogramMessageBytes != null)
                {
                    SetInstrumentFeature(side, BLE_FEATURE_ID_AUDIOGRAMS, audiogramMessageBytes);
                }
            }
        }

        /// <summary>
        /// This method writes Last FittedID to BLE devices.
        /// </summary>
        /// <param name="side"></param>
        private void PreWriteAssistAppLastFittingID(EarSide side)
        {
            if (IsInstrumentObjectExists(side) == true)
            {
                // The ID packs AssistAppVersion into the upper 32 bits and the save timestamp in
                // milliseconds into the lower bits. For example, version 3 and timestamp 1000 give
                // 3 × 4294967296 + 1000 = 12884902888. The timestamp is added, not masked, so the
                // version bits stay intact only when it is below 2^32.
                long fittedID = _Session.AssistAppVersion;
                fittedID <<= 32;

                fittedID += _AssistAppSaveTimeStampInMilliSeconds;

                SetInstrumentFeature(side, BLE_FEATURE_ID_LAST_FITTED_ID, fittedID);
            }
        }

        /// <summary>
        /// This method writes Speech Noise Ratio to BLE devices.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="isReset"></param>
        private void PreWriteAssistAppSpeechNoiseRatioValues(EarSide side, bool isReset)
        {
            if (IsInstrumentObjectExists(side) == true)
            {
                // 0xFF stays in place when resetting, when there is no patient, or when the SNR is
                // NaN.
                byte ownSpeechNoiseRatio = 0xFF, otherSpeechNoiseRatio = 0xFF;
                if (isReset == false && _Session.Patient != null) //If Reset is pressed then 0xFFs will be written to SNR_Own & SNR_Other
                {
                    //1. Get the Own and Other SNR depending on the side.
                    double ownSNR = (side == EarSide.RIGHT_EAR) ? _Session.Patient.SNRRight : _Session.Patient.SNRLeft;
                    // Own means this device's ear, and other means the opposite ear.
                    double otherSNR = (side == EarSide.RIGHT_EAR) ? _Session.Patient.SNRLeft : _Session.Patient.SNRRight;

                    //2. If ownSNR is a value then add 40dB to it and save it to ownSpeechNoiseRatio
                    if (!double.IsNaN(ownSNR))
                        ownSpeechNoiseRatio = (byte)(ownSNR + 40d);

                    //3. If other value then add 40dB to it and save it to otherSpeechNoiseRatio
                    if (!double.IsNaN(otherSNR))
                        otherSpeechNoiseRatio = (byte)(otherSNR + 40d);
                }
                // Each SNR is sent with 40 dB added and cast to a byte, which truncates. For
                // example, 5.7 becomes 45.7 and is sent as 45. Both features are written even when
                // they hold 0xFF.
                SetInstrumentFeature(side, BLE_FEATURE_ID_SNR_OWN, ownSpeechNoiseRatio);
                SetInstrumentFeature(side, BLE_FEATURE_ID_SNR_OTHER, otherSpeechNoiseRatio);
            }
        }

        /// <summary>
        /// This method writes Ear Piece Information(Tube and Dome Lengths) to BLE devices.
        /// Equals to 0xFF means, "Not Specified"
        /// </summary>
        /// <param name="side"></param>
        /// <param name="isReset"></param>
        private void PreWriteAssistAppEarPieceInformation(EarSide side, bool isReset)
        {
            if (IsInstrumentObjectExists(side) == true)
            {
                byte tubeLength = 0xFF, domeSize = 0xFF;
                // The active product for this side supplies the tube and dome feature values.
                ActiveProduct product = _Session.GetActiveProduct(side);

                if (isReset == false && product != null && product.HIFeatures != null)
                {
                    // The RatatoskID text is parsed as a byte. byte.TryParse sets its output to 0
                    // when it fails, so an ID that is not a number or is above 255 sends 0, not
                    // 0xFF.
                    if (product.HIFeatures.ContainsKey("JALLERIX.TubeSize"))
                    {
                        // The as cast gives null when the feature value is not a FeatureValue. In
                        // that case the 0xFF default stays.
                        FeatureValue featureValue = product.HIFeatures["JALLERIX.TubeSize"].Value as FeatureValue;
                        if (featureValue != null && !string.IsNullOrEmpty(featureValue.RatatoskID))
                        {
                            byte.TryParse(featureValue.RatatoskID, out tubeLength);
                        }
                    }
                    if (product.HIFeatures.ContainsKey("JALLERIX.DomeSize"))
                    {
                        FeatureValue featureValue = product.HIFeatures["JALLERIX.DomeSize"].Value as FeatureValue;
                        if (featureValue != null && !string.IsNullOrEmpty(featureValue.RatatoskID))
                        {
                            byte.TryParse(featureValue.RatatoskID, out domeSize);
                        }
                    }
                }
                SetInstrumentFeature(side, BLE_FEATURE_ID_EARCONFIG_TUBELENGTH, tubeLength);
                SetInstrumentFeature(side, BLE_FEATURE_ID_EARCONFIG_DOMESIZE, domeSize);
            }
        }

        /// <summary>
        /// This method writes AssistApp default volume values to BLE devices.
        /// </summary>
        /// <param name="side"></param>
        private void PreWriteAssistAppAttenuationDefaults(EarSide side)
        {
            if (IsInstrumentObjectExists(side) == true)
            {
                // The two bytes carry the same step value. Nothing is written when the side has no
                // active product.
                byte[] attenuationDefaults = new byte[2];
                ActiveProduct majicProduct = _Session.GetActiveProduct(side);
                if (majicProduct != null)
                {
                    // The defaults are TOTAL_RESET_STEPS and -18. Product features named
                    // MaxVolIncreaseHI and MaxVolDecreaseHI replace them and must hold boxed int
                    // values for the unboxing casts to work.
                    int maxHIIncrease = TOTAL_RESET_STEPS;
                    int maxHIDecrease = -18;
                    if (majicProduct.HIFeatures.ContainsKey("MaxVolIncreaseHI"))
                        maxHIIncrease = (int)(object)majicProduct.HIFeatures["MaxVolIncreaseHI"].Value;
                    if (majicProduct.HIFeatures.ContainsKey("MaxVolDecreaseHI"))
                        maxHIDecrease = (int)(object)majicProduct.HIFeatures["MaxVolDecreaseHI"].Value;
                    // The formula uses integer arithmetic, so the division truncates before
                    // Math.Round sees the result. For example, an increase of 12 and a decrease of
                    // -18 give -4572 / 30 = -152, and 1 - (-152) = 153.
                    byte stepValue = (byte)Math.Round
                        ((double)(1 - (maxHIDecrease * 254) / (maxHIIncrease - maxHIDecrease)), 0);
                    attenuationDefaults[0] = stepValue;
                    attenuationDefaults[1] = stepValue;
                    SetInstrumentFeature(side, BLE_FEATURE_ID_ATTENUATION_DEFAULTS, attenuationDefaults);
                }
            }
        }


        private void PreWriteAssistAppValues(EarSide side, bool isReset)
        {
            if (IsBLEDevice(side) == true)
            {
                // The interface flag is written first and set to the opposite of isReset, so a
                // reset turns it off.
                SetInstrumentFeature(side, BLE_FEATURE_ID_ISAPP_INTERFACE_ENABLED, !isReset);
                PreWriteAssistAppAudiogramValues(side, isReset);
                PreWriteAssistAppWordRecognitionScoreValues(side, isReset);
                PreWriteAssistAppEarPieceInformation(side, isReset);
                PreWriteAssistAppSpeechNoiseRatioValues(side, isReset);
                // The last fitted ID and the attenuation defaults take no isReset argument and are
                // written the same way on reset.
                PreWriteAssistAppLastFittingID(side);
                PreWriteAssistAppAttenuationDefaults(side);
            }
        }

        /// <summary>
        /// This method formats the patient name to be used by Third Party solutions correctly.
        /// Account for ellipses and check if byte string is correct.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private string ValidateAndReturnName(string name)
        {
            // The first choice formats the name with resource 7812. An empty name instead formats
            // resource 7813 with resource 7529.
            string returnName = string.Format(GetStringValueByID("7812"), name);
            if (name == string.Empty)  // Empty patient name
                returnName = string.Format(GetStringValueByID("7813"), GetStringValueByID("7529"));
            // The bytes of IPhoneUserEnglish in the system default encoding are decoded as UTF-8
            // and stored back. The last fallback below uses this value.
            byte[] ipUserBites = Encoding.Default.GetBytes(IPhoneUserEnglish);
            IPhoneUserEnglish = Encoding.UTF8.GetString(ipUserBites);

            IByteString byteString = null;
            try
            {
                byteString = new ByteString();
                if (byteString != null)
                {
                    // is output string too long?
                    if (!byteString.IsStringWithinByteLimit(returnName, FIRST_NAME_BYTE_COUNT) ||
                        returnName.Length > FIRST_NAME_LENGTH)
                    {
                        returnName = string.Format(GetStringValueByID("7813"), name);

                        if (!byteString.IsStringWithinByteLimit(returnName, FIRST_NAME_BYTE_COUNT) ||
                            returnName.Length > FIRST_NAME_LENGTH)
                        {
                            returnName = string.Format(GetStringValueByID("7813"), GetStringValueByID("7529"));
                        }

                        if (!byteString.IsStringWithinByteLimit(returnName, FIRST_NAME_BYTE_COUNT) ||
                            returnName.Length > FIRST_NAME_LENGTH)
                        {
                            returnName = IPhoneUserEnglish;
                        }
                    }
                }
            }
            finally
            {
                byteString = null;
            }

            return returnName;
        }

        /// <summary>
        /// This method reads the first name from teh BLE device.
        /// </summary>
        /// <param name="side"></param>
        private string ReadDevicePatientFirstName(EarSide side)
        {
            string devName = string.Empty;
            if (IsBLEDevice(side) == true)
            {
                // A non-BLE side returns the empty string. A feature that is not a string becomes
                // null through the as cast, so callers can receive null.
                devName = GetInstrumentFeature(side, BLE_FEATURE_ID_PATIENTNAME) as string;
                Logger.LogData("Device's Patient First Name is: " + devName, false);
            }
            return devName;
        }


        /// <summary>
        /// Writes accessories only when this side is a BLE device and the session has at least one
        /// accessory. WriteAccessories itself takes no side.
        /// </summary>
        private void WriteBLEDevices(EarSide side)
        {
            if (IsBLEDevice(side) == true &&
                _Session.Accessories != null && _Session.Accessories.Count() > 0)
            {
                WriteAccessories();
            }
            return;
        }

        /// <summary>
        /// For a BLE side, the device manager reads that side's pairing table. Other sides do
        /// nothing.
        /// </summary>
        private void ReadBLEDevices(EarSide side)
        {
            if (IsBLEDevice(side) == true)
            {
                _DeviceManager.ReadPairingTable(side);
            }
            return;
        }

        /// <summary>
        /// Every PreWrite writer uses this check as its guard before calling SetInstrumentFeature.
        /// </summary>
        private bool IsInstrumentObjectExists(EarSide side)
        {
            return GetInstrumentObject(side) != null;
        }
    }
}
