namespace CyveZo.Algorithm.Dooku3
{
    using System.Linq;
    using CyveZo.Ratatosk.Product;

    /// <summary>
    /// Model of MPO level offset.
    /// </summary>
    [Property("MpoLevelOffset", typeof(short), IsShared = false, MinValue = -12, MaxValue = 0, DefaultValue = 0, IsVisibleOn = "SoundProcessing")]
    public class MpoLevelOffset : BlackboardComponent
    {
        /// <summary>
        /// MPO level offset commands encoder.
        /// </summary>
        /// <param name="mpoLevelOffset">MPO level offset value.</param>
        /// <param name="mpoLevelOffsetCommandId">MPO level command ID.</param>
        /// <param name="gnPlatformVariant">GN platform variant.</param>
        /// <returns>Command with the encoded value.</returns>
        [PropertyEncoder("MpoLevelOffset", "MpoLevelOffsetCommandId", "GnPlatformVariant")]
        public static DspCommand MpoOffsetEncoder(short mpoLevelOffset, short mpoLevelOffsetCommandId, string gnPlatformVariant)
        {
            // Any variant other than "BAHA" always encodes an offset of 0, so a stored nonzero
            // value never reaches a device that does not accept it.
            if (gnPlatformVariant != "BAHA")
            {
                mpoLevelOffset = 0;
            }

            // The offset is sent as a single custom data word in DSP dB units; the decoder reads
            // back only the first element.
            return new DspCommand(mpoLevelOffsetCommandId, false, new short[] { ConversionsExtensions.ToDSPdB(mpoLevelOffset) });
        }

        /// <summary>
        /// MPO level offset commands decoder.
        /// </summary>
        /// <param name="commands">Commands to be decoded.</param>
        /// <param name="mpoLevelOffsetCommandId">MPO level command ID.</param>
        /// <returns>The decoded value.</returns>
        [PropertyDecoder("MpoLevelOffset")]
        [PropertyDecoderDependencies("MpoLevelOffsetCommandId")]
        public static short? MpoLevelOffsetDecoder(System.Collections.ObjectModel.ReadOnlyCollection<DspCommand> commands, short mpoLevelOffsetCommandId)
        {
            // Only custom commands with the matching ID count; if several match, the first one
            // wins.
            var mpoLevelOffsetCommand = commands.FirstOrDefault(c => c.Id == mpoLevelOffsetCommandId && c.IsCustom);
            if (mpoLevelOffsetCommand != null)
            {
                // Converts back from DSP dB units, then truncates to short; the inverse of the
                // encoding step.
                return (short)(mpoLevelOffsetCommand.CustomData[0].FromDSPdB());
            }

            // Null means no matching command was found, which differs from a decoded offset of 0.
            return null;
        }

        /// <summary>
        /// Validates the GN platform variant and MPO level offset values.
        /// Platforms other than BAHA only accept a value of 0, throwing a PropertyValidationException otherwise.
        /// </summary>
        /// <param name="mpoLevelOffset">mpoLevelOffset.</param>
        /// <param name="gnPlatformVariant">Target GN platform.</param>
        [PropertyValidator("MpoLevelOffset", "GnPlatformVariant")]
        public static void ValidateMpoLevelOffset(short mpoLevelOffset, string gnPlatformVariant)
        {
            // Zero is accepted on every variant, so resetting the offset never fails validation.
            if (mpoLevelOffset != 0 && gnPlatformVariant != "BAHA")
            {
                throw new PropertyValidationException("MpoLevelOffset can only be set for BAHA devices");
            }
        }
    }
}
