/*
 * Maps hearing-instrument fitting properties to and from named GATT variables, and prepares
 * BLE-related data on the device during a fitting. Static methods marked as encoders wrap one
 * property value in a GattVariable under a fixed GATT name. Decoders look that name up in a stream
 * of variables and return null when it is absent, and validators throw PropertyValidationException
 * on values of the wrong shape. Instance methods reach the device through a Channel and through
 * layout items found on the Blackboard's StorageLayout, most often the GATT database item that
 * sits in the fitting block. Several instance methods are marked to run before
 * "StartHandler.FinalizeHearingInstrument", so the GATT values they write are already in place
 * when the fitting is finalized.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Collections.Specialized;
using System.Security.Cryptography;
using NLog;
using PropertyDescriptionAttribute = CyveZo.Ratatosk.Product.PropertyAttribute;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// Shared block used for communication with the HA.
    /// </summary>
    [PropertyDescription("PatientName", typeof(string), IsVisibleOn = "*", IsNotForPreset = true, Description = "Patient name must be at most 22 characters or 42 bytes")]
    [PropertyDescription("Brand", typeof(string), IsVisibleOn = "*", FromConfiguration = true, IsNotForPreset = true, IsShared = true, DefaultValue = "CyveZo")]
    [PropertyDescription("BrandId", typeof(byte), Description = "Underlying byte value stored in device and broadcast over BLE", IsNotForPreset = true)]
    [PropertyDescription("ModelName", typeof(string), IsVisibleOn = "*", Description = "Name of the HI model localized for the market.", IsNotForPreset = true)]
    [PropertyDescription("HardwareRevision", typeof(string), IsVisibleOn = "*", IsNotForPreset = true)]
    [PropertyDescription("FirmwareRevision", typeof(string), IsVisibleOn = "*", IsNotForPreset = true)]
    [PropertyDescription("EarPieceConfiguration", typeof(EarPieceConfiguration), CustomSerializerType = typeof(EarPieceConfigurationSerializer), IsVisibleOn = "*", Description = "Specifies vent, tube and dome. This is a calculated property.", IsNotForPreset = true)]
    [PropertyDescription("EarPieceConfiguration.VentConfiguration", typeof(byte), IsVisibleOn = "*", Description = "Specifies the vent configuration", IsNotForPreset = true)]
    [PropertyDescription("EarPieceConfiguration.TubeLength", typeof(byte), IsVisibleOn = "*", Description = "Specifies tube length", IsNotForPreset = true)]
    [PropertyDescription("EarPieceConfiguration.DomeSize", typeof(byte), IsVisibleOn = "*", Description = "Specifies the dome size", IsNotForPreset = true)]
    [PropertyDescription("Audiograms", typeof(byte[]), IsNotForPreset = true, IsVisibleOn = "*", Description = "AC, BC and UCL for left and right side")]
    [PropertyDescription("WordRecognitionScores", typeof(byte[]), IsNotForPreset = true, IsVisibleOn = "*", Description = "WR, WRN, ARBinaural for left and right side.")]
    [PropertyDescription("SpeechNoiseRatio.Own", typeof(byte), IsNotForPreset = true, IsVisibleOn = "*", Description = "The speech to noise ratio of the current HI")]
    [PropertyDescription("SpeechNoiseRatio.Other", typeof(byte), IsNotForPreset = true, IsVisibleOn = "*", Description = "The speech to noise ration in the other HI")]
    [PropertyDescription("LEASubstantiallyDifferent", typeof(byte[]), FromConfiguration = false, IsVisibleOn = "GlobalPropertiesProgram")]
    [PropertyDescription("E2EBimodalEnable", typeof(bool), IsNotForPreset = true, IsVisibleOn = "*", Description = "Enables E2EPairingService")]
    [PropertyDescription("LastFittedID", typeof(long), IsVisibleOn = "*", Description = "A unique identifier for the last fitting session.", IsNotForPreset = true)]
    [PropertyDescription("FittedPrograms", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", IsShared = true, Description = "Total list of fitted programs.", IsNotForPreset = true)]
    [PropertyDescription("FittedProgramsBitVector", typeof(BitVector32), IsShared = true, Description = "Internal bit vector used to compute FittedPrograms")]
    [PropertyDescription("OwnAddress", typeof(string), IsNotForPreset = true, IsVisibleOn = "*", Description = "The own address used for Proximity2 pairing.")]
    [PropertyDescription("OtherAddress", typeof(string), IsNotForPreset = true, IsVisibleOn = "*", Description = "The address of the other hearing aid this instance is paired with.")]
    [PropertyDescription("Passcode", typeof(string), IsNotForPreset = true, IsVisibleOn = "*", Description = "The app passcode used for authentication.")]
    public class BtleFittingData : BlackboardComponent
    {
        #region Fields

        // Logger shared by all instances; it is used only for trace output of BLE reads and
        // version strings.
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Ble");
        // GATT variable names that each property is encoded under; an encoder and its decoder must
        // use the same constant, or decoding will not find the value.
        private const string GattPatientName = "GapDeviceName";
        // Limit shared by the decoder, which cuts longer names down, and the validator, which
        // rejects them.
        private const int PatientNameMaxLength = 22;
        private const string GattBrand = "DevInfoManufacturerName";
        private const string GattBrandId = "GNDevInfoBrandID";
        private const string GattModelName = "DevInfoModelNumber";
        private const string GattHardwareRevision = "DevInfoHWRevision";
        private const string GattFirmwareRevision = "DevInfoFWRevision";
        private const string GattLastFitted = "GNLastFittedID";
        private const string GattFittedPrograms = "GNFittedPrograms";
        private const string GattDatabaseLayoutName = "GattDatabase";
        private const string GattEarPiece = "GNEarPieceConfiguration";
        private const string GattAudiogram = "GNAudiograms";
        private const string GattWrs = "GNWR";
        private const string GattLea = "LEASubstantiallyDifferent";
        // Own and Other speech-to-noise ratios share this single variable and sit in different
        // bytes of it.
        private const string Snr = "GNSNR";
        private const string GattOwnAddress = "LEAOwnID";
        private const string GattOtherAddress = "LEAOtherID";
        private const string ProductConfigurationVersionName = "ProductConfigurationVersion";
        // Public alias of the layout item's display name, so that callers use the same string the
        // lookups in this class match on.
        public const string GattDatabaseName = GattDatabaseLayoutName;
        public const string GattGnAllStdFeaturesName = "GNAllStdFeatures";
        public const string GattGnAllStdFeaturesFirstFitName = "GNAllStdFeaturesFirstFit";
        private const string GattBimodalServiceEnable = "FITBimodalServiceEnable";
        // Key of the eight-byte entry that ClearBimodalPairing fills with zeros.
        public const string E2EAccessConfigKeyName = "E2EAccessConfig";

        #endregion

        #region Patient name
        [PropertyEncoder("PatientName")]
        public static GattVariable PatientNameEncoder(string name)
        {
            // The name is wrapped as it is; length is enforced by ValidateProgramName, not here.
            return new GattVariable(GattPatientName, name);
        }

        [PropertyDecoder("PatientName")]
        public static string PatientNameDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            // DecodeString gives null when the variable is missing, and that null is passed on
            // without truncation.
            var ret = GattVariableHelper.DecodeString(GattPatientName, stream);
            if (ret != null)
            {
                // A name read from the device that is longer than 22 characters is cut to its
                // first 22, so the decoder never hands back a value the validator would reject.
                ret = SetName(ret, PatientNameMaxLength);
            }
            return ret;
        }

        // Returns n unchanged when it fits, otherwise its first maxLen characters; for example a
        // 30-character name with maxLen 22 keeps characters 0 to 21.
        private static string SetName(string n, int maxLen)
        {
            if (n == null)
            {
                throw new ArgumentNullException("n", "Patient name should not be null");
            }

            if (n.Length > maxLen)
            {
                return n.Substring(0, maxLen);
            }

            return n;
        }

        [PropertyValidator("PatientName")]
        public static void ValidateProgramName(string val)
        {
            if (val == null)
            {
                throw new PropertyValidationException("PatientName must be not be null");
            }

            // The limit is on .NET characters (UTF-16 code units), not on encoded bytes.
            if (val.Length > PatientNameMaxLength)
            {
                throw new PropertyValidationException("PatientName must be at most 22 characters long");
            }
        }
        #endregion

        #region BrandID
        [PropertyEncoder("Brand")]
        public static GattVariable BrandEncoder(string brand)
        {
            return new GattVariable(GattBrand, brand);
        }

        [PropertyDecoder("Brand")]
        public static string BrandDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeString(GattBrand, stream);
        }

        /// <remarks> 
        /// This must be set in the configuration section 
        /// </remarks>
        public static void TransformBrand(string brand, out byte brandId)
        {
            // Converts the configured brand text into the byte stored on the device and broadcast
            // over BLE.
            Brand brandEnum;
            // Enum.TryParse is case-sensitive here and also accepts numeric text; a null, empty or
            // unknown brand name fails to parse.
            if (!Enum.TryParse(brand, out brandEnum))
            {
                // A name that does not parse falls back to the enum's zero value rather than
                // throwing, so the resulting brandId is 0.
                brandEnum = default(Brand);
            }
            // The cast keeps only the low byte of the enum's underlying value.
            brandId = (byte)brandEnum;
        }
        #endregion

        #region BT: BrandId
        [PropertyEncoder("BrandId")]
        public static GattVariable EncodeBrandId(byte brandId)
        {
            return new GattVariable(GattBrandId, brandId);
        }

        [PropertyDecoder("BrandId")]
        public static byte? DecodeBrandId(ReadOnlyCollection<GattVariable> stream)
        {
            // Returns null when the brand ID variable is absent from the stream.
            return GattVariableHelper.DecodeNumber<byte>(GattBrandId, stream);
        }
      
        #endregion

        #region Model name
        [PropertyEncoder("ModelName")]
        public static GattVariable ModelNameEncoder(string name)
        {
            return new GattVariable(GattModelName, name);
        }

        [PropertyDecoder("ModelName")]
        public static string ModelNameDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeString(GattModelName, stream);
        }
        #endregion

        #region BT: Hw revision
        [PropertyEncoder("HardwareRevision")]
        public static GattVariable HardwareRevisionEncoder(string hw)
        {
            return new GattVariable(GattHardwareRevision, hw);
        }

        [PropertyDecoder("HardwareRevision")]
        public static string HardwareRevisionDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeString(GattHardwareRevision, stream);
        }
        #endregion

        #region BT: FW revision
        [PropertyEncoder("FirmwareRevision")]
        public static GattVariable FirmwareRevisionEncoder(string fw)
        {
            return new GattVariable(GattFirmwareRevision, fw);
        }

        [PropertyDecoder("FirmwareRevision")]
        public static string FirmwareRevisionDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeString(GattFirmwareRevision, stream);
        }
        #endregion

        #region BT: Last fitted id
        [PropertyEncoder("LastFittedID")]
        public static GattVariable LastFittedIdEncoder(long value)
        {
            // The 64-bit fitting session ID is stored as a single numeric GATT variable.
            return new GattVariable(GattLastFitted, value);
        }

        [PropertyDecoder("LastFittedID")]
        public static long? LastFittedIdDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            // A missing variable decodes to null, which is why the return type is nullable.
            return GattVariableHelper.DecodeNumber<long>(GattLastFitted, stream);
        }
        #endregion

        #region BT: Fitted programs

        /// <remarks> 
        /// WARNING: This pack needs to be done before 
        /// calling the normal fitting-pack. 
        /// </remarks> 
        [RunBefore("StartHandler.FinalizeHearingInstrument")]
        public void PackFittedPrograms()
        {
            // Only the GATT database named "GattDatabase" that lies in the fitting block is
            // updated; without one, the method returns without touching the blackboard.
            var gatt = Blackboard.StorageLayout.LayoutItems.Values.OfType<GattDatabaseLayoutItem>().FirstOrDefault(
                            l => l.DisplayName == GattDatabaseLayoutName && l.IsInFittingBlock);
            if (gatt == null)
            {
                //we are a device without BT
                return;
            }

            // Starts from the current bit vector property, so bits not set below keep the values
            // they already had.
            var bitVec = (BitVector32)Blackboard.Properties["FittedProgramsBitVector"].Value;
            int maxNumberOfNormalPresets = (int)Blackboard.Properties["MaximumNumberOfNormalPresets"].Value;
            // Counts the active normal presets returned by the preset table command; the count is
            // truncated to short.
            short numberOfNormalPresets = (short)((IEnumerable<int>)Blackboard.Commands["PresetTableHandler.ActivePresets"].Invoke(PresetType.NormalPresets)).Count();

            // Bit i is set for the first numberOfNormalPresets slots and cleared for the remaining
            // slots up to the maximum; for example, with a maximum of 4 and 2 active presets, bits
            // 0 and 1 are set and bits 2 and 3 are cleared.
            for (int i = 0; i < maxNumberOfNormalPresets; i++)
            {
                // CreateMask() with no argument returns 1, so the shift yields the single-bit mask
                // 1 << i.
                var mask = BitVector32.CreateMask() << i;
                bitVec[mask] = (i < numberOfNormalPresets);
            }
            short otherDai = (short)Blackboard.Properties["Os.DaiPresetNumber"].Value;
            // A DAI preset number of zero or less means there is none, so this step never marks
            // bit 0.
            if (otherDai > 0)
            {
                var mask = BitVector32.CreateMask() << otherDai;
                bitVec[mask] = true;
            }

            // The assignments below come after the loop, so they override whatever it wrote for
            // bits 5 and 4.
            var isRecAutophoneValid = (bool)Blackboard.Properties["Os.IsAutoPhonePresetEnabled"].Value;
            var recAutophoneIndex = 5;
            var mask5 = BitVector32.CreateMask() << recAutophoneIndex;
            // Bit 5 follows the auto-phone preset flag whether or not it lies within the normal
            // preset range.
            bitVec[mask5] = isRecAutophoneValid;
            var hwApfIndex = 4;
            var mask4 = BitVector32.CreateMask() << hwApfIndex;
            // Bit 4 is always cleared, even if the loop or the DAI step set it.
            bitVec[mask4] = false;

            // Continuing the example with DAI preset 3 and auto-phone enabled, bits 0, 1, 3 and 5
            // are set, so the stored value is 1 + 2 + 8 + 32 = 43.
            gatt[GattFittedPrograms] = bitVec.Data;
        }
        [PropertyDecoder("FittedPrograms")]
        public static int? FittedProgramsDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            // FittedPrograms has only a decoder here; the value on the device is the one
            // PackFittedPrograms writes from the bit vector.
            return GattVariableHelper.DecodeNumber<int>(GattFittedPrograms, stream);
        }

      
        #endregion

        #region BT: EarPiece

        public static void VentEarPieceTrafo(string ventConfiguration, out byte earPieceConfiguration_VentConfiguration)
        {
            // Turns the textual vent setting into its numeric code; the cast keeps only the low
            // byte of the VentHelper result.
            var ventNo = VentHelper.FromString(ventConfiguration);
            earPieceConfiguration_VentConfiguration = (byte)ventNo;
        }

        public static void CombineEarPiece(byte earPieceConfiguration_VentConfiguration, byte earPieceConfiguration_TubeLength, byte earPieceConfiguration_DomeSize, out EarPieceConfiguration earPieceConfiguration)
        {
            // Builds the calculated EarPieceConfiguration from its three single-byte parts, which
            // decode separately from the same GATT variable.
            earPieceConfiguration = new EarPieceConfiguration
            {
                VentConfiguration = earPieceConfiguration_VentConfiguration,
                TubeLength = earPieceConfiguration_TubeLength,
                DomeSize = earPieceConfiguration_DomeSize
            };
        }

        [PropertyValidator("EarPieceConfiguration")]
        public static void ValidateEarPieceConfiguration(EarPieceConfiguration data)
        {
            if (data == null)
            {
                throw new PropertyValidationException("Must not be null");
            }

            // The three-byte length is what ExtractByteFromStream requires when it decodes, so a
            // value that passes here can be read back.
            if (data.ToByteArray().Length != 3)
            {
                throw new PropertyValidationException("Must be convertible to 3 bytes.");
            }
        }

        [PropertyEncoder("EarPieceConfiguration")]
        public static GattVariable EarPieceEncoder(EarPieceConfiguration data)
        {
            // All three fields travel as one byte array in a single GATT variable, in the order
            // vent, tube, dome.
            return new GattVariable(GattEarPiece, data.ToByteArray());
        }

        [PropertyDecoder("EarPieceConfiguration.VentConfiguration")]
        public static byte? EarPieceVentDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            // Byte 0 of the ear piece array holds the vent configuration.
            return ExtractByteFromStream(stream, 0);
        }

        [PropertyDecoder("EarPieceConfiguration.TubeLength")]
        public static byte? EarPieceTubeDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            // Byte 1 holds the tube length.
            return ExtractByteFromStream(stream, 1);
        }

        [PropertyDecoder("EarPieceConfiguration.DomeSize")]
        public static byte? EarPieceDomeDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            // Byte 2 holds the dome size.
            return ExtractByteFromStream(stream, 2);
        }

        // Shared by the three ear piece decoders; it returns null when the variable is missing or
        // is not a byte array, and throws when the array is not exactly 3 bytes long.
        private static byte? ExtractByteFromStream(IEnumerable<GattVariable> stream, int index)
        {
            // Only the first variable with the ear piece name is examined.
            var v = stream.FirstOrDefault(vv => vv.Name == GattEarPiece);
            if (v == null)
            {
                //A device without BT will not have this property
                return null;
            }
            // A value of any other type is treated like a missing one instead of causing a cast
            // failure.
            var earPieceConfiguration = v.Value as byte[];
            if (earPieceConfiguration == null)
            {
                return null;
            }
            else
            {
                if (earPieceConfiguration.Length != 3)
                {
                    throw new BlackboardException(
                        "Illegal format for EarPieceConfiguration encountered. Expected 3 bytes.");
                }
            }
            // Callers pass an index of 0, 1 or 2, so once the length check has passed this
            // indexing stays in range.
            return earPieceConfiguration[index];
        }
        #endregion

        #region BT: Audiogram

        [PropertyEncoder("Audiograms")]
        public static GattVariable AudiogramsEncoder(byte[] audiogram)
        {
            if (audiogram == null)
            {
                throw new ArgumentNullException("audiogram");
            }

            // The array must hold exactly 48 bytes; any other length is rejected before a
            // GattVariable is created.
            if (audiogram.Length != 48)
            {
                throw new ArgumentException("Must have exactly 48 items.", "audiogram");
            }

            return new GattVariable(GattAudiogram, audiogram);
        }

        [PropertyDecoder("Audiograms")]
        public static byte[] AudiogramsDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            // The decoder applies no length check, so it returns whatever array length the device
            // holds.
            return GattVariableHelper.DecodeArray<byte>(GattAudiogram, stream);
        }
        #endregion

        #region BT: Word recognition

        [PropertyEncoder("WordRecognitionScores")]
        public static GattVariable WrEncoder(byte[] wr)
        {
            if (wr == null)
            {
                throw new ArgumentNullException("wr");
            }

            // Same 48-byte rule as the audiogram encoder.
            if (wr.Length != 48)
            {
                throw new ArgumentException("Must have exactly 48 items.", "wr");
            }

            return new GattVariable(GattWrs, wr);
        }

        [PropertyDecoder("WordRecognitionScores")]
        public static byte[] WrDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            // As with audiograms, the decoded array length is not checked.
            return GattVariableHelper.DecodeArray<byte>(GattWrs, stream);
        }
        #endregion

        #region BT: Lea

        [PropertyEncoder("LEASubstantiallyDifferent")]
        public static GattVariable LeaEncoder(byte[] lea)
        {
            // The encoder accepts any array; the four-byte rule is enforced only by LeaValidator.
            return new GattVariable(GattLea, lea);
        }

        [PropertyDecoder("LEASubstantiallyDifferent")]
        public static byte[] LeaDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeArray<byte>(GattLea, stream);
        }

        [PropertyValidator("LEASubstantiallyDifferent")]
        public static void LeaValidator(byte[] lea)
        {
            if (lea == null)
            {
                throw new PropertyValidationException("LEASubstantiallyDifferent cannot be null.");
            }
            else if (lea.Length != 4)
            {
                throw new PropertyValidationException(string.Format("LEASubstantiallyDifferent must be 4 bytes, the size is {0}", lea.Length));
            }

            //args are valid
        }
        #endregion

        #region BT: SNR

        [PropertyEncoder("SpeechNoiseRatio.Own")]
        public static GattVariable EncodeSnrOwn(byte snr)
        {
            // The trailing argument selects the byte within the shared GNSNR variable: 0 for the
            // own ratio, 1 for the other.
            return new GattByteVariable(Snr, snr, 0);
        }

        [PropertyEncoder("SpeechNoiseRatio.Other")]
        public static GattVariable EncodeSnrOther(byte snr)
        {
            // Writes to byte 1 of the same GNSNR variable that EncodeSnrOwn writes at byte 0.
            return new GattByteVariable(Snr, snr, 1);
        }

        [PropertyDecoder("SpeechNoiseRatio.Own")]
        public static byte? DecodeSnrOwn(ReadOnlyCollection<GattVariable> stream)
        {
            // The stored value must be a boxed short; unboxing any other type throws
            // InvalidCastException.
            var v = stream.FirstOrDefault(g => g.Name == Snr);
            // BitConverter splits the short in the machine's byte order; on a little-endian host
            // the value 0x0A05 gives 0x05 here.
            return v != null ? (byte?)BitConverter.GetBytes((short)v.Value)[0] : default(byte?);
        }

        [PropertyDecoder("SpeechNoiseRatio.Other")]
        public static byte? DecodeSnrOther(ReadOnlyCollection<GattVariable> stream)
        {
            var v = stream.FirstOrDefault(g => g.Name == Snr);
            // Takes byte 1 of the same short, so on a little-endian host 0x0A05 gives 0x0A as the
            // other side's ratio.
            return v != null ? (byte?)BitConverter.GetBytes((short)v.Value)[1] : default(byte?);
        }
        #endregion


        #region BT: OwnAddress
        [PropertyEncoder("OwnAddress")]
        public static GattVariable EncodeOwnAddress(string ownAddress)
        {
            // The address string is stored as it is, with no format check.
            return new GattVariable(GattOwnAddress, ownAddress);
        }

        [PropertyDecoder("OwnAddress")]
        public static string DecodeOwnAddress(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeString(GattOwnAddress, stream);
        }
        #endregion

        #region BT: OtherAddress
        [PropertyEncoder("OtherAddress")]
        public static GattVariable EncodeOtherAddress(string otherAddress)
        {
            // Like OwnAddress, the paired device's address is stored as a plain string without
            // validation.
            return new GattVariable(GattOtherAddress, otherAddress);
        }

        [PropertyDecoder("OtherAddress")]
        public static string DecodeOtherAddress(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeString(GattOtherAddress, stream);
        }
        #endregion

        #region BT: Passcode
        [PropertyValidator("Passcode")]
        public static void PasscodeValidator(string passcode)
        {
            if (passcode == null)
            {
                throw new PropertyValidationException("The passcode cannot be null.");
            }
            else if (passcode.Length != 6)
            {
                // A passcode must be exactly six characters long; for example, "12345" fails here
                // with length 5.
                throw new PropertyValidationException("The passcode must have a length of 6 characters. The supplied passcode has a length of " + passcode.Length);
            }
            else if (!passcode.All(char.IsDigit))
            {
                throw new PropertyValidationException("The passcode must only have numerical characters.");
            }
        }

        [Hidden]
        [RunBefore("StartHandler.FinalizeHearingInstrument")]
        public void HashPasscode(Channel channel)
        {
            // Without a channel there is no device identity to salt the hash with, so nothing is
            // written.
            if (channel == null)
                return; //Not a Bt fitting
            if (Blackboard.Properties["Passcode"].Value == null)
                return; //Passcode is not being set

            // Takes the first GATT database in the fitting block, whatever its display name.
            var gatt = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(l =>
                                                                                    l is GattDatabaseLayoutItem &&
                                                                                    l.IsInFittingBlock) as GattDatabaseLayoutItem;
            if (gatt == null)
            {
                return; //No gatt props with passcode exists
            }

            byte[] idBytes;
            // Over BLE the identifier comes from the channel's token; over other protocols the
            // certificate is read from the device, so this path needs a live connection.
            if (channel.CurrentProtocol == Protocols.Ble) //For bt devices
            {
                idBytes = channel.GetToken().HybridIdentifier;
            }
            else //Everything else has a certificate you can read
            {
                var certificate = Blackboard.StorageLayout.LayoutItems.Values.OfType<CertificateLayoutItem>().FirstOrDefault(li => li.DisplayName == "CalroVoFamilyCertificate");
                if (certificate == null)
                {
                    throw new BlackboardException("Could not find CalroVoFamilyCertificate.");
                }

                certificate.Read(channel);
                idBytes = ((DeviceFamilyCertificate)certificate.Certificate).HiId.ToArray();
            }

            string passcode = (string)Blackboard.Properties["Passcode"].Value;
            // The passcode is salted with the device identifier: the hash input is the ID bytes
            // followed by the UTF-8 passcode bytes.
            var passcodeBytes = Encoding.UTF8.GetBytes(passcode);
            var sha256Hash = SHA256.Create();
            sha256Hash.Initialize();
            // The offset and count cover the whole concatenated array, so every byte of both parts
            // is hashed; the result is 32 bytes.
            var hash = sha256Hash.ComputeHash(idBytes.Concat(passcodeBytes).ToArray(), 0, idBytes.Length + passcodeBytes.Length);

            // Only the hash is written to the GATT database; the plain passcode property is left
            // unchanged.
            gatt["GNPassCode"] = hash;
        }
        #endregion

        /// <summary>
        /// Get the cloud identity data that from the FG.
        /// This method implements all the special treatment needed for the different FG'es.
        /// </summary>
        public CloudIdentityData GetCloudIdentityData(Channel channel)
        {
            // The identity source depends on the transport, so a channel is required and its
            // protocol selects the branch below.
            if (channel == null) throw new ArgumentNullException("channel");

            switch (channel.CurrentProtocol)
            {
                case Protocols.Pipe:
                    {
                        // The certificate and the Bluetooth data items are each read from the
                        // device before use, so their contents reflect the connected instrument.
                        var certificate = Blackboard.StorageLayout.LayoutItems.Values.OfType<CertificateLayoutItem>().FirstOrDefault(li => li.DisplayName == "CalroVoFamilyCertificate");
                        if (certificate == null)
                        {
                            throw new BlackboardException("Could not find CalroVoFamilyCertificate.");
                        }

                        certificate.Read(channel);
                        var cert = (DeviceFamilyCertificate)certificate.Certificate;

                        var btData = Blackboard.StorageLayout.LayoutItems.Values.OfType<CyveZo.Hybrid.Dooku2.Controls.Shared.BluetoothDataLayoutItem>().FirstOrDefault();
                        if (btData == null)
                        {
                            throw new BlackboardException("Could not find BluetoothData.");
                        }

                        btData.Read(channel);

                        // The identity is built from the certificate's HiId and the BT data
                        // address, each passed through Convert with a 16-bit conversion.
                        return new CloudIdentityData(
                            cert.HiId.Convert(s => BitConverter.ToInt16(s, 0)),
                            btData.BTDataAddress.Convert(s => BitConverter.ToInt16(s, 0))
                        );
                    }
                case Protocols.Ble:
                    {
                        // The 42-byte buffer is filled by reading the security challenge response
                        // characteristic.
                        var fetchBuffer = new byte[42];
                        channel.ReadGatt(BleFitCharacteristics.SecurityChallengeResponseName, fetchBuffer);
                        Logger.Trace("I recieved the challenge: " + fetchBuffer.ToHexString());

                        // The first 20 bytes and the bytes from offset 36 to the end (6 bytes)
                        // supply the two identity parts.
                        return new CloudIdentityData(
                            fetchBuffer.Take(20).ToArray().Convert(s => BitConverter.ToInt16(s, 0)),
                            fetchBuffer.Skip(36).ToArray().Convert(s => BitConverter.ToInt16(s, 0))
                            );
                    }
                default:
                    throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol);
            }
        }

        /// <summary>
        /// Generates the authentication token.
        /// </summary>
        public BleAuthenticationToken GenerateAuthenticationToken(Channel channel)
        {
            if (channel == null) throw new ArgumentNullException("channel");

            // Tokens can be generated only over the Pipe protocol; a BLE channel is rejected.
            if (channel.CurrentProtocol != Protocols.Pipe)
            {
                throw new NotSupportedException("Only I2C is supported.");
            }

            var certificate = Blackboard.StorageLayout.LayoutItems.Values.OfType<CertificateLayoutItem>().FirstOrDefault(li => li.DisplayName == "CalroVoFamilyCertificate");
            if (certificate == null)
            {
                throw new BlackboardException("Could not find CalroVoFamilyCertificate.");
            }

            // The certificate supplies the key version, the fitting key index and the HiId placed
            // in the token.
            certificate.Read(channel);
            var cert = (DeviceFamilyCertificate)certificate.Certificate;

            var secDataLINeLi = Blackboard.StorageLayout.LayoutItems.Values.OfType<LightWeightSecurityDataAreaItem>().FirstOrDefault();
            if (secDataLINeLi == null)
            {
                throw new BlackboardException("Could not find security data.");
            }

            secDataLINeLi.Read(channel);
            // The returned key carries both the shared index and the key bytes used in the token.
            var tokenBaseKey = secDataLINeLi.GenerateTokenBaseKey(true);

            var ret = new BleAuthenticationToken
            {
                SharedIndex = tokenBaseKey.Index,
                TokenBaseKey = tokenBaseKey.Key,
                AesBaseKeyVersion = (int)cert.TabletAesBaseKeyVersion,
                FittingKeyIndex = (int)cert.TabletFittingKeyIndex,
                FittingType = 3, // This token is only used to fit Bt products.
                HybridIdentifier = cert.HiId.ToArray()
            };

            // The security data item is written back to the device after key generation and before
            // the token is returned.
            secDataLINeLi.Write(channel);

            return ret;
        }

        public void ReadFirmwareAndConfigurationVersions(Channel channel)
        {
            if (channel == null) throw new ArgumentNullException("channel");

            string version;
            if (channel.CurrentProtocol == Protocols.Ble)
            {
                // Reads a fixed 14-byte field; trimming removes NUL padding when the string is
                // shorter than the field.
                var versionBytes = new byte[14];
                channel.ReadGatt(GattFirmwareRevision, versionBytes);
                version = Encoding.UTF8.GetString(versionBytes).Trim('\0');
            }
            else
            {
                // Prefers the product configuration version item when the layout has one.
                var productConfigurationVersion = Blackboard.StorageLayout.LayoutItems.Values
                    .OfType<VersionLayoutItem>()
                    .FirstOrDefault(x => x.DisplayName == ProductConfigurationVersionName);

                if (productConfigurationVersion == null) // Old PRAXIS will not have this version.
                {
                    // Falls back to the GATT database outside the fitting block, which is read
                    // from the device before its firmware revision entry is used.
                    var gatt = Blackboard.StorageLayout.LayoutItems.Values.OfType<GattDatabaseLayoutItem>().FirstOrDefault(l => !l.IsInFittingBlock);
                    if (gatt == null)
                    {
                        throw new BlackboardException("Could not find the static gatt.");
                    }
                    gatt.Read(channel);

                    version = gatt[GattFirmwareRevision].ToString();
                }
                else
                {
                    productConfigurationVersion.Read(channel);
                    version = productConfigurationVersion.ToString();
                }
            }

            // Overwrites the FirmwareRevision property with whichever version string the chosen
            // branch produced.
            Blackboard.Properties["FirmwareRevision"].Value = version;
            Logger.Trace("I LPC Version is {0}", version);
        }

        [Hidden]
        [RunBefore("StartHandler.FinalizeHearingInstrument")]
        public void UpdateGnAllStdFeaturesFirstFit(Channel channel)
        {
            if (channel == null)
            {
                // not a bt fitting
                return;
            }

            // Matches by display name only, without checking whether the item lies in the fitting
            // block.
            var gattDb = Blackboard.StorageLayout.LayoutItems.Values.OfType<GattDatabaseLayoutItem>().FirstOrDefault(li => li.DisplayName == GattDatabaseLayoutName);
            if (gattDb == null)
            {
                throw new BlackboardException("Could not find layoutitem with name " + GattDatabaseLayoutName);
            }

            // SingleOrDefault throws if more than one entry has this name, and returns null
            // (handled below) if none does.
            var gattAllStdFeaturesEntry = gattDb.Entries.SingleOrDefault(p => p.Name.Equals(GattGnAllStdFeaturesName));
            if (gattAllStdFeaturesEntry == null)
            {
                throw new BlackboardException("Could not find Gatt-entry with name " + GattGnAllStdFeaturesName);
            }

            // The entry's value must be a byte array, or the cast throws.
            var gattValue = (byte[])gattAllStdFeaturesEntry.Value;

            // Don't read the FG's gnAllStdFeaturesFirstFit but write it.
            gattDb[GattGnAllStdFeaturesFirstFitName] = gattValue;
        }

        #region BT: BimodalServiceEnable
        [PropertyEncoder("E2EBimodalEnable")]
        public static GattVariable EncodeBimodalServiceEnable(bool e2EBimodalEnable)
        {
            // The flag is stored as a short, 1 for true and 0 for false.
            return new GattVariable(GattBimodalServiceEnable, (short)(e2EBimodalEnable ? 1 : 0));
        }

        [PropertyDecoder("E2EBimodalEnable")]
        public static bool? DecodeServiceEnable(ReadOnlyCollection<GattVariable> stream)
        {
            // Returns null when the variable is missing from the stream.
            var bimodalEnable = GattVariableHelper.DecodeNumber<short>(GattBimodalServiceEnable, stream);

            // Only a stored 1 decodes to true; a missing variable or any other value decodes to
            // false, so this decoder never returns null.
            return bimodalEnable == 1;
        }
        #endregion

        // Resets the bimodal access configuration in the fitting-block GATT database; it does
        // nothing if that database is absent.
        public void ClearBimodalPairing()
        {
            var gatt = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(l =>
                                                                                    l is GattDatabaseLayoutItem &&
                                                                                    l.DisplayName == GattDatabaseLayoutName &&
                                                                                    l.IsInFittingBlock) as GattDatabaseLayoutItem;
            if (gatt == null)
                return;

            // The entry is overwritten with eight zero bytes.
            gatt[E2EAccessConfigKeyName] = Enumerable.Repeat<byte>(0, 8).ToArray();
        }
    }
}
