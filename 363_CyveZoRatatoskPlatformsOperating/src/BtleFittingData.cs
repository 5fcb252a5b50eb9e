/*
 * Converts the hearing-instrument fitting properties declared on the class to and from named GATT
 * variables, and writes derived values into the GATT layout item that belongs to the fitting
 * block. Each property has a static encoder that wraps a value under a fixed characteristic name,
 * and a decoder that finds the variable with that same name in a stream. Brand, vent and ear piece
 * values pass through transform methods before they are encoded. The two instance methods marked
 * RunBefore "StartHandler.FinalizeHearingInstrument" pack program flags and hash the passcode into
 * the GATT item. The remaining methods read identity, authentication and firmware data over a
 * Channel and branch on whether it uses BLE or I2C.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Specialized;
using CyveZo.XPlatform.BleIdentifier;
using NLog;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    // Dotted names such as EarPieceConfiguration.DomeSize are parts of one property, each decoded
    // from one byte of a shared characteristic. FittedProgramsBitVector defaults to 32 false
    // entries, one for each bit of the int that PackFittedPrograms writes.
    [Property("PatientName", typeof(string), IsVisibleOn = "*", IsNotForPreset = true)]
    [Property("Brand", typeof(string), IsVisibleOn = "*", FromConfiguration = true, IsNotForPreset = true, IsShared = true, DefaultValue = "CyveZo")]
    [Property("BrandId", typeof(byte), Description = "Underlying byte value stored in device and broadcast over BLE", IsNotForPreset = true)]
    [Property("ModelName", typeof(string), IsVisibleOn = "*", Description = "Name of the HI model localized for the market.", IsNotForPreset = true)]
    [Property("HardwareRevision", typeof(string), IsVisibleOn = "*", IsNotForPreset = true)]
    [Property("FirmwareRevision", typeof (string), IsVisibleOn = "*", IsNotForPreset = true)]
    [Property("LastFittedID", typeof(long), IsVisibleOn = "*", Description = "A unique identifier for the last fitting session.", IsNotForPreset = true)]
    [Property("FittedPrograms", typeof(int), IsVisibleOn = "GlobalPropertiesProgram", IsShared = true, Description = "Total list of fitted programs.", IsNotForPreset = true)]
    [Property("FittedProgramsBitVector", typeof(bool[]), IsShared = true, Description = "Internal bit vector used to compute FittedPrograms", DefaultValue = new[] { false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false })]
    [Property("EarPieceConfiguration", typeof(EarPieceConfiguration), CustomSerializerType = typeof (EarPieceConfigurationSerializer), IsVisibleOn = "*", Description = "Specifies vent, tube and dome. This is a calculated property.", IsNotForPreset = true)]
    [Property("EarPieceConfiguration.VentConfiguration", typeof(byte), IsVisibleOn = "*", Description = "Specifies the vent configuration", IsNotForPreset = true)]
    [Property("EarPieceConfiguration.TubeLength", typeof(byte), IsVisibleOn = "*", Description = "Specifies tube length", IsNotForPreset = true)]
    [Property("EarPieceConfiguration.DomeSize", typeof(byte), IsVisibleOn = "*", Description = "Specifies the dome size", IsNotForPreset = true)]
    [Property("Audiograms", typeof(byte[]), IsNotForPreset = true, IsVisibleOn = "*", Description = "AC, BC and UCL for left and right side")]
    [Property("WordRecognitionScores", typeof(byte[]), IsNotForPreset = true, IsVisibleOn = "*", Description = "WR, WRN, ARBinaural for left and right side.")]
    [Property("SpeechNoiseRatio", typeof(short), IsNotForPreset = true, IsVisibleOn = "*", Description = "The combined SNR, calculated by combining SpeeechNoiseRatio.Own and SpeechNoiseRatio.Other")]
    [Property("SpeechNoiseRatio.Own", typeof(byte), IsNotForPreset = true, IsVisibleOn = "*", Description = "The speech to noise ratio of the current HI")]
    [Property("SpeechNoiseRatio.Other", typeof(byte), IsNotForPreset = true, IsVisibleOn = "*", Description = "The speech to noise ration in the other HI")]
    [Property("OwnAddress", typeof(string), IsNotForPreset = true, IsVisibleOn = "*", Description = "The own address used for Proximity2 pairing.")]
    [Property("OtherAddress", typeof(string), IsNotForPreset = true, IsVisibleOn = "*", Description = "The address of the other hearing aid this instance is paired with.")]
    [Property("Passcode", typeof(string), IsNotForPreset = true, IsVisibleOn = "*", Description = "The app passcode used for authentication.")]
    public class BtleFittingData : BlackboardComponent
    {
        #region Private fields

        private static Logger Logger = LogManager.GetLogger("Ratatosk.Ble");

        #endregion

        #region Constants

        // Each constant is the characteristic name that one property's encoder writes and its
        // decoder looks up. Both sides must use the same name, or a written value is never found
        // when decoding.
        private const string GattPatientName = "GapDeviceName";
        private static string GattBrandId = "GNDevInfoBrandID";
        private const string GattBrand = "DevInfoManufacturerName";
        private const string GattModelName = "DevInfoModelNumber";
        private const string GattHWRevision = "DevInfoHWRevision";
        private const string GattFWRevision = "DevInfoFWRevision";
        private const string GattLastFitted = "GNLastFittedID";
        private const string GattFittedPrograms = "GNFittedPrograms";
        private const string GattEarPiece = "GNEarPieceConfiguration";
        private const string GattAudiogram = "GNAudiograms";
        private const string GattWrs = "GNWR";
        // Own and Other speech-to-noise ratios share this single characteristic, one byte each.
        private const string Snr = "GNSNR";
        private const string GattOwnAddress = "LEAOwnID";
        private const string GattOtherAddress = "LEAOtherID";

        #endregion

        #region Properties encoders and decoders

        [PropertyEncoder("PatientName")]
        public static GattVariable PatientNameEncoder(string name)
        {
            return new GattVariable(GattPatientName, name);
        }

        [PropertyDecoder("PatientName")]
        public static string PatientNameDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeString(GattPatientName, stream);
        }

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

        // Enum.TryParse without ignoreCase is case-sensitive and also accepts numeric strings. A
        // name that does not match, such as "Foo", or a null brand, falls back to the enum's zero
        // value, so brandId becomes 0 instead of an exception being thrown.
        public static void TransformBrand(string brand, out byte brandId)
        {
            Brand localBrand;
            if (!Enum.TryParse<Brand>(brand, out localBrand)) localBrand = default(Brand);
            brandId = (byte)localBrand;
        }

        [PropertyEncoder("BrandId")]
        public static GattVariable EncodeBrandId(byte brandId)
        {
            return new GattVariable(GattBrandId, brandId);
        }

        [PropertyDecoder("BrandId")]
        public static byte? DecodeBrandId(ReadOnlyCollection<GattVariable> stream)
        {
            // The nullable return type lets the decoder report a missing characteristic without
            // inventing a number.
            return GattVariableHelper.DecodeNumber<byte>(GattBrandId, stream);
        }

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

        [PropertyEncoder("HardwareRevision")]
        public static GattVariable HardwareRevisionEncoder(string hw)
        {
            return new GattVariable(GattHWRevision, hw);
        }

        [PropertyDecoder("HardwareRevision")]
        public static string HardwareRevisionDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeString(GattHWRevision, stream);
        }

        [PropertyEncoder("FirmwareRevision")]
        public static GattVariable FirmwareRevisionEncoder(string fw)
        {
            return new GattVariable(GattFWRevision, fw);
        }

        [PropertyDecoder("FirmwareRevision")]
        public static string FirmwareRevisionDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeString(GattFWRevision, stream);
        }

        [PropertyEncoder("LastFittedID")]
        public static GattVariable LastFittedIdEncoder(long value)
        {
            return new GattVariable(GattLastFitted, value);
        }

        [PropertyDecoder("LastFittedID")]
        public static long? LastFittedIdDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeNumber<long>(GattLastFitted, stream);
        }

        // Does nothing when the storage layout has no GATT item inside the fitting block.
        // Otherwise it turns the 32-entry program vector into an int in which entry i sets bit i.
        // For example, a vector with only entries 0 and 2 true packs to 1 | 4 = 5, and entry 31
        // true makes the result negative, because 1 << 31 is int.MinValue.
        [RunBefore("StartHandler.FinalizeHearingInstrument")]
        public void PackFittedPrograms()
        {
            GattDatabaseLayoutItem gatt = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is GattDatabaseLayoutItem && l.IsInFittingBlock) as GattDatabaseLayoutItem;
            if (gatt != null)
            {
                var index = 0;
                var result = 0;
                // When the property holds a bool[], the `as` cast returns that same array object,
                // so the DAI and phone changes below modify it directly. Any other value is
                // replaced by 32 false entries.
                var programs = Blackboard.Properties["FittedProgramsBitVector"].Value as bool[] ?? new bool[32];
                var phoneProgram = (int) Blackboard.Properties["MaximumNumberOfAutoPresets"].Value;
                // Both casts unbox, so the stored values must be boxed as int and as short
                // exactly, or InvalidCastException is thrown. A positive DAI preset number is used
                // as an index and must be smaller than the vector's length.
                var daiProgram = (short) Blackboard.Properties["Os.DaiPresetNumber"].Value;
                if (daiProgram > 0) programs[daiProgram] = true;

                // disable the phone program, which we don't want.
                programs[(int)ProgramPosition.Phone] = false;
                
                // convert the bool array to a NVRAM-compatible format.
                foreach (var val in programs)
                {
                    // C# masks int shift counts to five bits, so a vector longer than 32 entries
                    // would wrap back to bit 0.
                    var mask = 1 << index;
                    if (val)
                    {
                        result |= mask;
                    }
                    else
                    {
                        // result starts at zero, so clearing a bit only matters if an earlier,
                        // wrapped entry already set the same bit.
                        result &= ~mask;
                    }
                    index++;
                }

                // FittedProgramsDecoder reads this int back from the same characteristic.
                gatt[GattFittedPrograms] = result;
            }
        }
        
        [PropertyDecoder("FittedPrograms")]
        public static int? FittedProgramsDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeNumber<int>(GattFittedPrograms, stream);
        }

        // The byte produced here is the vent value that CombineEarPiece receives, and the one
        // EarPieceVentDecoder reads back from byte 0.
        public static void VentEarPieceTrafo(string ventConfiguration, out byte earPieceConfiguration_VentConfiguration)
        {
            // fitting software works with a concept of CommonVentType - which is actually only the Vent type itself
            var ventType = VentHelper.FromString(ventConfiguration);
            earPieceConfiguration_VentConfiguration = (byte) ventType;
        }

        /// <summary>
        /// Combines dome, tube and vent to an ear piece
        /// </summary>
        public static void CombineEarPiece(byte earPieceConfiguration_VentConfiguration, byte earPieceConfiguration_TubeLength, byte earPieceConfiguration_DomeSize, out EarPieceConfiguration earPieceConfiguration)
        {
            // The decoders below read vent, tube and dome from bytes 0, 1 and 2 of the encoded
            // array, so all three must fit in one byte each.
            earPieceConfiguration = new EarPieceConfiguration
            {
                VentConfiguration = earPieceConfiguration_VentConfiguration,
                TubeLength = earPieceConfiguration_TubeLength,
                DomeSize = earPieceConfiguration_DomeSize
            };
        }

        // Rejects a null configuration and any configuration that does not serialize to exactly 3
        // bytes. This is the same shape that ExtractByteFromStream demands when decoding.
        [PropertyValidator("EarPieceConfiguration")]
        public static void ValidateEarPieceConfiguration(EarPieceConfiguration data)
        {
            if (data == null)
                throw new PropertyValidationException("Must not be null");
            if (data.ToByteArray().Length != 3)
                throw new PropertyValidationException("Must be convertible to 3 bytes.");
        }

        [PropertyEncoder("EarPieceConfiguration")]
        public static GattVariable EarPieceEncoder(EarPieceConfiguration data)
        {
            // ToByteArray is called without a null check, and the validator above is what rejects
            // null values.
            return new GattVariable(GattEarPiece, data.ToByteArray());
        }

        [PropertyDecoder("EarPieceConfiguration.VentConfiguration")]
        public static byte? EarPieceVentDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return ExtractByteFromStream(stream, 0);
        }

        [PropertyDecoder("EarPieceConfiguration.TubeLength")]
        public static byte? EarPieceTubeDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return ExtractByteFromStream(stream, 1);
        }

        [PropertyDecoder("EarPieceConfiguration.DomeSize")]
        public static byte? EarPieceDomeDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return ExtractByteFromStream(stream, 2);
        }

        // Shared by the three ear-piece part decoders. It returns null when the characteristic is
        // missing or its value is not a byte[], and throws when the length is not 3. For example,
        // a value of [2, 5, 1] decodes to vent 2, tube 5 and dome 1.
        private static byte? ExtractByteFromStream(System.Collections.Generic.IEnumerable<GattVariable> stream, int index)
        {
            var variable = stream.FirstOrDefault(vv => vv.Name == GattEarPiece);
            if (variable == null) return null;
            var bu = variable.Value as byte[];
            if (bu == null) return null;
            if (bu.Length != 3)
                throw new BlackboardException("Illegal format for EarPieceConfiguration encountered. Expected 3 bytes.");
            return bu[index];
        }

        [PropertyEncoder("Audiograms")]
        public static GattVariable AudiogramsEncoder(byte[] audiogram)
        {
            if (audiogram == null) throw new ArgumentNullException("audiogram");
            // A null audiogram throws ArgumentNullException, and any length other than 48 bytes
            // throws ArgumentException, before a GATT variable is built.
            if (audiogram.Length != 48) throw new ArgumentException("Must have exactly 48 items.", "audiogram");
            return new GattVariable(GattAudiogram, audiogram);
        }

        [PropertyDecoder("Audiograms")]
        public static byte[] AudiogramsDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeArray<byte>(GattAudiogram, stream);
        }

        [PropertyEncoder("WordRecognitionScores")]
        public static GattVariable WrEncoder(byte[] wr)
        {
            if (wr == null) throw new ArgumentNullException("wr");
            // Enforces the same 48-byte rule as the audiogram encoder.
            if (wr.Length != 48) throw new ArgumentException("Must have exactly 48 items.", "wr");
            return new GattVariable(GattWrs, wr);
        }

        [PropertyDecoder("WordRecognitionScores")]
        public static byte[] WrDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeArray<byte>(GattWrs, stream);
        }

        [PropertyEncoder("SpeechNoiseRatio.Own")]
        public static GattVariable EncodeSnrOwn(byte snr)
        {
            // Own passes 0 and Other passes 1 as the third argument, which match the byte indexes
            // that DecodeSnrOwn and DecodeSnrOther read from the shared characteristic.
            return new GattByteVariable(Snr, snr, 0);
        }

        [PropertyEncoder("SpeechNoiseRatio.Other")]
        public static GattVariable EncodeSnrOther(byte snr)
        {
            return new GattByteVariable(Snr, snr, 1);
        }

        [PropertyDecoder("SpeechNoiseRatio.Own")]
        public static byte? DecodeSnrOwn(ReadOnlyCollection<GattVariable> stream)
        {
            var variable = stream.FirstOrDefault(g => g.Name == Snr);
            if (variable == null) return null;

            // The value must be boxed as a short for this unboxing cast. BitConverter.GetBytes
            // uses the platform's byte order. On a little-endian machine, a value of 0x0A05 gives
            // [0x05, 0x0A], so Own decodes to 5 and Other decodes to 10.
            return BitConverter.GetBytes((short) variable.Value)[0];
        }

        [PropertyDecoder("SpeechNoiseRatio.Other")]
        public static byte? DecodeSnrOther(ReadOnlyCollection<GattVariable> stream)
        {
            var variable = stream.FirstOrDefault(g => g.Name == Snr);
            if (variable == null) return null;

            // Reads the second byte of the same short that DecodeSnrOwn splits.
            return BitConverter.GetBytes((short) variable.Value)[1];
        }
        
        [PropertyEncoder("OwnAddress")]
        public static GattVariable EncodeOwnAddress(string ownAddress)
        {
            return new GattVariable(GattOwnAddress, ownAddress);
        }

        [PropertyDecoder("OwnAddress")]
        public static string DecodeOwnAddress(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeString(GattOwnAddress, stream);
        }

        [PropertyEncoder("OtherAddress")]
        public static GattVariable EncodeOtherAddress(string otherAddress)
        {
            return new GattVariable(GattOtherAddress, otherAddress);
        }

        [PropertyDecoder("OtherAddress")]
        public static string DecodeOtherAddress(ReadOnlyCollection<GattVariable> stream)
        {
            return GattVariableHelper.DecodeString(GattOtherAddress, stream);
        }

        // Accepts only a non-null string of exactly 6 characters that are all digits. For example,
        // "012345" passes, while "12a456" and "12345" throw. char.IsDigit also accepts Unicode
        // decimal digits outside 0-9.
        [PropertyValidator("Passcode")]
        public static void PasscodeValidator(string passcode)
        {
            if (passcode == null)
            {
                throw new PropertyValidationException("The passcode cannot be null.");
            }

            if (passcode.Length != 6)
            {
                throw new PropertyValidationException("The passcode must have a length of 6 characters. The supplied passcode has a length of " + passcode.Length);
            }

            if (!passcode.All(char.IsDigit))
            {
                throw new PropertyValidationException("The passcode must only have numerical characters.");
            }
        }

        // Returns without writing anything when there is no channel, no passcode, or no
        // fitting-block GATT item. Otherwise it builds a base of identity bytes, appends the UTF-8
        // passcode, and stores the SHA-256 of that sequence. A 20-byte base plus a 6-digit
        // passcode gives 26 input bytes and a 32-byte hash.
        [HiddenAttribute]
        [RunBefore("StartHandler.FinalizeHearingInstrument")]
        public void HashPasscode(Channel channel)
        {
            if (channel == null)
            {
                return;
            }

            if (Blackboard.Properties["Passcode"].Value == null)
            {
                return;
            }

            GattDatabaseLayoutItem gatt = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is GattDatabaseLayoutItem && l.IsInFittingBlock) as GattDatabaseLayoutItem;
            if (gatt == null)
            {
                return;
            }

            // The passcode itself is not sent with the characteristics, but it is added to the hashBase before the hash function
            // is used.
            byte[] hashBase = new byte[20];

            if (channel.CurrentProtocol == Protocols.Ble)
            {
                // Over BLE, the base is the HybridIdentifier of the channel's token, and its
                // length is not checked here.
                hashBase = channel.GetToken().HybridIdentifier;
            }
            else
            {
                // On any protocol other than BLE, the base comes from the HiId in hardware
                // calibration. GenerateAuthenticationToken fills HybridIdentifier from the same
                // HiId, short by short in platform byte order, which is the layout
                // Buffer.BlockCopy produces here.
                var hardware = Blackboard.StorageLayout.LayoutItems.Values.OfType<HardwareCalibrationDataItem>().FirstOrDefault();
                if (hardware == null)
                {
                    throw new LayoutException("Could not find hardware calibration.");
                }

                if (hardware.HardwareConfigurationInt16Array == null)
                {
                    throw new LayoutException("HardwareConfigurationInt16Array dictionary in HardwareCalibrationDataItem was null. Cannot generate passcode.");
                }

                // Reads from the device before the lookup, so the HiId comes from the instrument
                // and not from earlier contents.
                hardware.Read(channel);
                short[] hiId;
                if (!hardware.HardwareConfigurationInt16Array.TryGetValue("HiId", out hiId))
                {
                    throw new LayoutException("HiId element not found in HardwareConfigurationInt16Array dictionary. Cannot generate passcode");
                }

                // Copies 20 bytes, which are the first ten shorts. Buffer.BlockCopy throws
                // ArgumentException if hiId holds fewer than ten elements.
                Buffer.BlockCopy(hiId, 0, hashBase, 0, 20);

                if (hashBase.Length != 20)
                {
                    throw new FirmwareException(string.Format("HiId is corrupted. Should have been {0} bytes. It was {1} bytes.", 20, hashBase.Length));
                }
            }

            string passcode = (string) Blackboard.Properties["Passcode"].Value;
            byte[] passcodeBytes = Encoding.UTF8.GetBytes(passcode);

            SHA256 sha = SHA256.Create();
            sha.Initialize();

            // The combination of passcode and hashBase is used to build the hash
            var hash = sha.ComputeHash(hashBase.Concat(passcodeBytes).ToArray(), 0, hashBase.Length + passcodeBytes.Length);

            // Written under a literal name, not one of the constants above. The passcode itself is
            // never written here, only its hash.
            gatt["GNPassCode"] = hash;            
        }

        #endregion
        
        // Throws for a null channel and for any protocol other than I2C or BLE. Both supported
        // paths build the identity from two parts: the HiId and a second block, which is btAddress
        // over I2C and the tail of the challenge response over BLE.
        public CloudIdentityData GetCloudIdentityData(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (channel.CurrentProtocol == Protocols.I2c)
            {
                var hardware = Blackboard.StorageLayout.LayoutItems.Values.OfType<HardwareCalibrationDataItem>().FirstOrDefault();
                if (hardware == null)
                {
                    throw new BlackboardException("Could not find hardware calibration.");
                }

                hardware.Read(channel);
                // The dictionary indexer throws KeyNotFoundException if either "HiId" or
                // "btAddress" is missing after the read.
                return new CloudIdentityData(hardware.HardwareConfigurationInt16Array["HiId"], hardware.HardwareConfigurationInt16Array["btAddress"]);
            }

            if (channel.CurrentProtocol == Protocols.Ble)
            {
                var array = new byte[42];
                // Fills a 42-byte buffer. The first 20 bytes and the last 6 bytes, from offset 36
                // on, are each passed through Convert with BitConverter.ToInt16. Bytes 20 to 35
                // are not used here.
                channel.ReadGatt(BleFitCharacteristics.SecurityChallengeResponseName, array);
                Logger.Trace("I recieved the challenge: " + array.ToHexString());
                return new CloudIdentityData(array.Take(20).ToArray().Convert(s => BitConverter.ToInt16(s, 0)),
                    array.Skip(36).ToArray().Convert(s => BitConverter.ToInt16(s, 0)));
            }

            throw new System.NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol);

        }

        // Supports I2C only. It reads the security area and derives a token base key from it,
        // reads hardware calibration for the key version, fitting key index and HiId, and writes
        // the security area back last. If any earlier step throws, nothing is written back to the
        // device.
        public BleAuthenticationToken GenerateAuthenticationToken(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (channel.CurrentProtocol != Protocols.I2c)
            {
                throw new System.NotSupportedException("Only I2C is supported.");
            }

            HardwareCalibrationDataItem hardware = Blackboard.StorageLayout.LayoutItems.Values.OfType<HardwareCalibrationDataItem>().FirstOrDefault();
            if (hardware == null)
            {
                throw new BlackboardException("Could not find hardware calibration.");
            }

            SecurityDataAreaItem security = Blackboard.StorageLayout.LayoutItems.Values.OfType<SecurityDataAreaItem>().FirstOrDefault();
            if (security == null)
            {
                throw new BlackboardException("Could not find security data.");
            }

            security.Read(channel);
            var tokenBaseKey = security.GenerateTokenBaseKey(true);
            hardware.Read(channel);
            // The two HardwareConfiguration entries are unboxed, so they must be stored as boxed
            // ints or the cast throws.
            var result = new BleAuthenticationToken
            {
                SharedIndex = tokenBaseKey.Index, 
                TokenBaseKey = tokenBaseKey.Key, 
                AesBaseKeyVersion = (int) hardware.HardwareConfiguration["tabletAesBaseKeyVersion"], 
                FittingKeyIndex = (int) hardware.HardwareConfiguration["tabletFittingKeyIndex"],
                FittingType = 3
            };

            // Each HiId short becomes two bytes in platform order, so ten shorts give a 20-byte
            // identifier, the same size as the base HashPasscode builds over I2C.
            result.HybridIdentifier = hardware.HardwareConfigurationInt16Array["HiId"].SelectMany(d => BitConverter.GetBytes(d)).ToArray();

            security.Write(channel);

            return result;
        }

        // Despite taking any protocol, it only sets the FirmwareRevision property, and the value
        // it stores depends on where it was read from. A null channel throws
        // ArgumentNullException.
        public void ReadFirmwareAndConfigurationVersions(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            string firmwareRevision;
            if (channel.CurrentProtocol != Protocols.Ble)
            {
                // Off BLE, the revision comes from the GATT item outside the fitting block, which
                // is read from the device first.
                GattDatabaseLayoutItem staticGatt = Blackboard.StorageLayout.LayoutItems.Values.FirstOrDefault(l => l is GattDatabaseLayoutItem && !l.IsInFittingBlock) as GattDatabaseLayoutItem;
                if (staticGatt == null)
                {
                    throw new BlackboardException("Could not find the static gatt.");
                }

                staticGatt.Read(channel);

                // Whatever object the characteristic holds is converted with ToString.
                firmwareRevision = staticGatt[GattFWRevision].ToString();
            }
            else
            {
                var array = new byte[14];
                channel.ReadGatt(GattFWRevision, array);
                // Over BLE, a fixed 14-byte read is decoded as UTF-8, and NUL padding is trimmed
                // from both ends. For example, "1.2.3" followed by nine zero bytes becomes
                // "1.2.3".
                firmwareRevision = Encoding.UTF8.GetString(array).Trim('\x00');
            }

            // Both branches store their result here, so later readers of FirmwareRevision see the
            // value from the most recent call.
            Blackboard.Properties["FirmwareRevision"].Value = firmwareRevision;
            
            Logger.Trace("I LPC Version is {0}", firmwareRevision);
        }
    }
}
