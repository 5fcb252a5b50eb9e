/*
 * Exposes four accelerometer tap settings as boolean product properties that share one 16-bit GATT
 * variable. Each decoder reads that variable from a GATT stream and tests its own bit. The single
 * encoder takes all four flags together and rebuilds the whole word, so this encoder writes the
 * four properties as a group. GetAppUpdatedDataFromFittingBlock reads the stream from the
 * blackboard and runs every decoder over it, while GetBit and SetBit do the bit work for both
 * directions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    [Property("AccelerometerProgramChange.Enabled", typeof(bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("AccelerometerProgramChange.Allowed", typeof(bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("AccelerometerCallControl.Enabled", typeof(bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("AccelerometerCallControl.Allowed", typeof(bool), FromConfiguration = true, DefaultValue = false, IsVisibleOn = "GlobalPropertiesProgram")]

    public class AccelerometerHandler : BlackboardComponent
    {
        /// <summary>
        /// Bit positions inside the shared 16-bit word: the two Enabled flags use the low byte
        /// (bits 0 and 1) and the two Allowed flags use the high byte (bits 8 and 9).
        /// </summary>
        public const int AccelerometerProgramChangeEnabledBitNumber = 0;
        public const int AccelerometerCallControlEnabledBitNumber = 1;
        public const int AccelerometerProgramChangeAllowedBitNumber = 8;
        public const int AccelerometerCallControlAllowedBitNumber = 9;
        
        /// <summary>
        /// Name of the GATT variable that holds all four flags; both the decoders and the encoder
        /// address it by this name.
        /// </summary>
        public const string GattGnAccelerometerTapConfig = "GNAccelerometerTapConfig";
        
        #region Property support

        #region Decoders

        [PropertyDecoder("AccelerometerProgramChange.Enabled")]
        public static bool AccelerometerProgramChangeEnabledDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            // Decodes the variable as a signed 16-bit number and widens it to ushort before
            // testing bit 0; the other three decoders differ only in the bit they test.
            return GetBit(System.Convert.ToUInt16(GattVariableHelper.DecodeNumber<short>(GattGnAccelerometerTapConfig, stream).Value), AccelerometerProgramChangeEnabledBitNumber);
        }
        [PropertyDecoder("AccelerometerCallControl.Enabled")]
        public static bool AccelerometerCallControlEnabledDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GetBit(System.Convert.ToUInt16(GattVariableHelper.DecodeNumber<short>(GattGnAccelerometerTapConfig, stream).Value), AccelerometerCallControlEnabledBitNumber);
        }
        [PropertyDecoder("AccelerometerProgramChange.Allowed")]
        public static bool AccelerometerProgramChangeAllowedDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GetBit(System.Convert.ToUInt16(GattVariableHelper.DecodeNumber<short>(GattGnAccelerometerTapConfig, stream).Value), AccelerometerProgramChangeAllowedBitNumber);
        }
        [PropertyDecoder("AccelerometerCallControl.Allowed")]
        public static bool AccelerometerCallControlAllowedDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return GetBit(System.Convert.ToUInt16(GattVariableHelper.DecodeNumber<short>(GattGnAccelerometerTapConfig, stream).Value), AccelerometerCallControlAllowedBitNumber);
        }
        #endregion

        #region Encoders

        /// <summary>
        /// One encoder serves all four property names, so it receives every flag at once, in the
        /// order listed here.
        /// </summary>
        [PropertyEncoder("AccelerometerProgramChange.Enabled",
                            "AccelerometerCallControl.Enabled",
                            "AccelerometerProgramChange.Allowed",
                            "AccelerometerCallControl.Allowed")]
        public static GattVariable AccelerometerProgramChangeEnabledEncoder(bool accelerometerProgramChangeEnabled,
                                                                            bool accelerometerCallControlEnabled,
                                                                            bool accelerometerProgramChangeAllowed,
                                                                            bool accelerometerCallControlAllowed)
        {
            // Starts from zero, so any bit other than 0, 1, 8 and 9 is written as clear. Example:
            // ProgramChange.Enabled and CallControl.Allowed true and the rest false gives 1 + 512
            // = 0x0201.
            ushort accelerometerValue = 0;
            SetBit(ref accelerometerValue, AccelerometerProgramChangeEnabledBitNumber, accelerometerProgramChangeEnabled);
            SetBit(ref accelerometerValue, AccelerometerCallControlEnabledBitNumber, accelerometerCallControlEnabled);
            SetBit(ref accelerometerValue, AccelerometerProgramChangeAllowedBitNumber, accelerometerProgramChangeAllowed);
            SetBit(ref accelerometerValue, AccelerometerCallControlAllowedBitNumber, accelerometerCallControlAllowed);

            // Cast back to short to match the signed type the decoders read; with at most 0x0303
            // set, the value stays positive.
            return new GattVariable(GattGnAccelerometerTapConfig, (short)accelerometerValue);
        }
        #endregion

        public Dictionary<string, object> GetAppUpdatedDataFromFittingBlock()
        {
            // A missing stream is reported as ArgumentNullException before any decoder runs.
            var gattStream = OsFunctions.ReadOnlyGattStream(Blackboard);
            if (gattStream == null) throw new System.ArgumentNullException("gattStream");

            // All four decoders read the same stream, so every key reflects the same stored word.
            var result = new Dictionary<string, object>
            {
                { "AccelerometerProgramChange.Enabled", AccelerometerProgramChangeEnabledDecoder(gattStream) },
                { "AccelerometerProgramChange.Allowed", AccelerometerProgramChangeAllowedDecoder(gattStream) },
                { "AccelerometerCallControl.Enabled", AccelerometerCallControlEnabledDecoder(gattStream) },
                { "AccelerometerCallControl.Allowed", AccelerometerCallControlAllowedDecoder(gattStream) }
            };
            return result;
        }

        #endregion


        private static bool GetBit(ushort b, int bitNumber)
        {
            // Bit numbers outside 0..15 are reported as clear instead of shifting past the 16-bit
            // word.
            if (bitNumber < 0 || bitNumber > 15) return false;

            // The shift binds tighter than &, so this tests b & (1 << bitNumber); for example
            // 0x0201 with bit 9 gives 0x0200, which is greater than zero.
            return (b & 1 << bitNumber) > 0;
        }

        private static void SetBit(ref ushort b, int bitNumber, bool state)
        {
            // Out-of-range bit numbers leave the word unchanged.
            if (bitNumber < 0 || bitNumber > 15) return;

            if (state)
                b = (ushort)(b | (ushort)(1 << bitNumber));
            else
            {
                // Clearing goes through int because ~ on the shifted mask yields an int; the cast
                // back keeps only the low 16 bits. Example: clearing bit 8 of 0x0301 gives 0x0201.
                int tmp = b;
                tmp &= ~((1 << bitNumber));
                b = (ushort)tmp;
            }
        }
    }
}
