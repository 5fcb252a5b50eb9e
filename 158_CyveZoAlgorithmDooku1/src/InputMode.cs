/*
 * Converts the input-mode balance and remote-control mute properties declared on InputMode into
 * DSP commands and back. The encoders pack property values into the payload of a DspCommand. That
 * command's id comes from the MuteCommandId or BalanceCommandId property. Each decoder searches a
 * command list for the first custom command with that id and pulls one property out of its
 * payload, or returns null when no such command is present. Balances travel as signed bytes, two
 * to a 16-bit word, and mute flags as single bits of one word, so the bit and byte positions in
 * encoders and decoders must stay in step.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    // The balance properties are integers from -90 to 0. BalanceEncoder packs each stream balance
    // into one word together with its microphone partner, so this range has to fit in a signed
    // byte.
    [Property("MicTelDaiTsgBalance", typeof(int), IsShared = false, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
    [Property("MicStreamingBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
    [Property("TelDaiTsgBalance", typeof(int), IsShared = false, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
    [Property("StreamingBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
    [Property("MicStreamingSMBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
    [Property("StreamingSMBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
    [Property("MicStreamingBTBBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
    [Property("StreamingBTBBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
    [Property("MicStreamingPhoneBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
    [Property("DaiRearFilterCoefficients", typeof(FilterCoefficients), CustomSerializerType = typeof (FilterCoefficientsSerializer), FromConfiguration = true, DefaultValue = "{1, 0, 0, 0, 0, 0, 0, 0},{0}")]
    [Property("TelecoilRearFilterCoefficients", typeof(FilterCoefficients), CustomSerializerType = typeof (FilterCoefficientsSerializer), FromConfiguration = true, DefaultValue = "{1, 0, 0, 0, 0, 0, 0, 0},{0}")]
    [Property("RearChannelDelay", typeof(float), IsShared = true, DefaultValue = 53f, IsVisibleOn = "", FromConfiguration = true)]
    [Property("RemoteControlMute.Master", typeof(bool), IsShared = false, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
    [Property("RemoteControlMute.Sas", typeof(bool), IsShared = true, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
    [Property("RemoteControlMute.Sm", typeof(bool), IsShared = true, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
    [Property("RemoteControlMute.Btb", typeof(bool), IsShared = true, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
    [Property("RemoteControlMute.Phone", typeof(bool), IsShared = true, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
    [Property("CodecVolumeOffset", typeof(int), FromConfiguration = true, DefaultValue = -10, MinValue = -20, MaxValue = 0)]
    [ModelDataProperties("InputMode")]
    public class InputMode : BlackboardComponent
    {
        // Floor used when a balance byte is decoded: any byte that decodes below -90 is returned
        // as -90.
        private const short MicrophoneOff = -90;
        private const short MicrophoneOn = 0;

        // Puts the low byte of strBal in the high byte and the low byte of micBal in the low byte,
        // dropping any higher bits. Example: strBal -10 gives 0xF6 and micBal -90 gives 0xA6, so
        // the word is 0xF6A6, which as a short is -2394.
        private static short PackOneWord(int strBal, int micBal)
        {
            return (short) ((strBal & 0xFF) << 8 | (micBal & 0xFF));
        }

        // Reads the low byte and treats any nonzero value as negative by subtracting 256, so 0xA6
        // (166) becomes -90 and 0 stays 0. Only values from -90 to 0 come back unchanged: a byte
        // of 5 decodes to -251, which is then clamped to -90.
        private static int GetBalanceLow(int word)
        {
            var result = word & 0xFF;
            if (result != 0)
                result -= 256;
            return result < MicrophoneOff ? MicrophoneOff : result;
        }

        // Same decoding as GetBalanceLow, applied to bits 8 to 15. Masking after the shift keeps
        // the result right even when the word arrives sign-extended; for example, -2394 yields
        // 0xF6, which decodes to -10.
        private static int GetBalanceHigh(int word)
        {
            var result = (word >> 8) & 0xFF;
            if (result != 0)
                result -= 256;
            return result < MicrophoneOff ? MicrophoneOff : result;
        }

        // Builds a one-word mute command in which each flag takes one bit, from Master at bit 0 to
        // Phone at bit 4, while bits 5 to 15 stay zero. This bit order must match the indices read
        // by the five mute decoders.
        [PropertyEncoder("RemoteControlMute.Master", "RemoteControlMute.Sas", "RemoteControlMute.Sm", "RemoteControlMute.Btb", "RemoteControlMute.Phone", "MuteCommandId")]
        public static DspCommand MuteEncoder(bool remoteControlMute_Master, bool remoteControlMute_Sas, bool remoteControlMute_Sm, bool remoteControlMute_Btb, bool remoteControlMute_Phone, short muteCommandId)
        {
            var bits = new BitArray(16);
            bits.Set(0, remoteControlMute_Master);
            bits.Set(1, remoteControlMute_Sas);
            bits.Set(2, remoteControlMute_Sm);
            bits.Set(3, remoteControlMute_Btb);
            bits.Set(4, remoteControlMute_Phone);
            // CopyTo puts bit 0 in the least significant bit of data[0], so setting Master and Btb
            // gives 1 + 8 = 9. The value fits in a short because only the low five bits can be
            // set.
            var data = new int[1];
            bits.CopyTo(data, 0);
            return new DspCommand(muteCommandId, false, new[] { (short) data[0] });
        }

        // Packs nine balances into five words, with each stream balance in the high byte and its
        // microphone balance in the low byte. The word order is TelDaiTsg, Streaming, StreamingSM,
        // StreamingBTB, then Phone, and the decoders read the same indices.
        [PropertyEncoder("TelDaiTsgBalance", "MicTelDaiTsgBalance", "StreamingBalance", "MicStreamingBalance", "StreamingSMBalance", "MicStreamingSMBalance", "StreamingBTBBalance", "MicStreamingBTBBalance", "MicStreamingPhoneBalance", "BalanceCommandId")]
        public static DspCommand BalanceEncoder(int TelDaiTsgBalance, int MicTelDaiTsgBalance, int StreamingBalance, int MicStreamingBalance, int StreamingSMBalance, int MicStreamingSMBalance, int StreamingBTBBalance, int MicStreamingBTBBalance, int MicStreamingPhoneBalance, short balanceCommandId)
        {
            var data = new short[5];
            data[0] = PackOneWord(TelDaiTsgBalance, MicTelDaiTsgBalance);
            data[1] = PackOneWord(StreamingBalance, MicStreamingBalance);
            data[2] = PackOneWord(StreamingSMBalance, MicStreamingSMBalance);
            data[3] = PackOneWord(StreamingBTBBalance, MicStreamingBTBBalance);
            // The phone word has no stream balance, so its high byte is always zero.
            data[4] = PackOneWord(0, MicStreamingPhoneBalance);
            return new DspCommand(balanceCommandId, false, data);
        }


        // Returns bit 0 of the first payload word of the first custom command that carries the
        // mute id. Any later commands with the same id are ignored, and null means no matching
        // command was found.
        [PropertyDecoder("RemoteControlMute.Master")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public static bool? TcDaiMuteDecoder(ReadOnlyCollection<DspCommand> commands, short muteCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == muteCommandId && c.IsCustom);
            if (command != null)
            {
                // The payload word is widened to int to build the BitArray, which leaves bits 0 to
                // 4 where MuteEncoder set them.
                var blArray = new BitArray(new int[] { command.CustomData[0] });
                return blArray.Get(0);
            }
            return null;
        }

        // Same lookup as TcDaiMuteDecoder, but reads bit 1, where MuteEncoder stores the Sas flag.
        [PropertyDecoder("RemoteControlMute.Sas")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public static bool? SasMuteDecoder(ReadOnlyCollection<DspCommand> commands, short muteCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == muteCommandId && c.IsCustom);
            if (command != null)
            {
                var blArray = new BitArray(new int[] { command.CustomData[0] });
                return blArray.Get(1);
            }
            return null;
        }

        // Reads bit 2, where MuteEncoder stores the Sm flag.
        [PropertyDecoder("RemoteControlMute.Sm")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public static bool? SmMicMuteDecoder(ReadOnlyCollection<DspCommand> commands, short muteCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == muteCommandId && c.IsCustom);
            if (command != null)
            {
                var blArray = new BitArray(new int[] { command.CustomData[0] });
                return blArray.Get(2);
            }
            return null;
        }

        // Reads bit 3, where MuteEncoder stores the Btb flag.
        [PropertyDecoder("RemoteControlMute.Btb")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public static bool? BtbMuteDecoder(ReadOnlyCollection<DspCommand> commands, short muteCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == muteCommandId && c.IsCustom);
            if (command != null)
            {
                var blArray = new BitArray(new int[] { command.CustomData[0] });
                return blArray.Get(3);
            }
            return null;
        }

        // Reads bit 4, where MuteEncoder stores the Phone flag.
        [PropertyDecoder("RemoteControlMute.Phone")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public static bool? PhoneMuteDecoder(ReadOnlyCollection<DspCommand> commands, short muteCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == muteCommandId && c.IsCustom);
            if (command != null)
            {
                var blArray = new BitArray(new int[] { command.CustomData[0] });
                return blArray.Get(4);
            }
            return null;
        }

        // Each balance decoder finds the first custom command with the balance id and decodes one
        // byte of one payload word. This one takes the high byte of word 0, where BalanceEncoder
        // puts TelDaiTsgBalance. Null means no matching command.
        [PropertyDecoder("TelDaiTsgBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? TelBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == balanceCommandId && c.IsCustom);
            if (command != null)
                return GetBalanceHigh(command.CustomData[0]);
            return null;
        }

        // Low byte of word 0, the microphone half of the TelDaiTsg pair.
        [PropertyDecoder("MicTelDaiTsgBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? MicTelBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == balanceCommandId && c.IsCustom);
            if (command != null)
                return GetBalanceLow(command.CustomData[0]);
            return null;
        }

        // High byte of word 1, where BalanceEncoder puts StreamingBalance.
        [PropertyDecoder("StreamingBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? StreamingBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == balanceCommandId && c.IsCustom);
            if (command != null)
                return GetBalanceHigh(command.CustomData[1]);
            return null;
        }

        // Low byte of word 1, the microphone half of the Streaming pair.
        [PropertyDecoder("MicStreamingBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? MicStreamingBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == balanceCommandId && c.IsCustom);
            if (command != null)
                return GetBalanceLow(command.CustomData[1]);
            return null;
        }

        // High byte of word 2, where BalanceEncoder puts StreamingSMBalance.
        [PropertyDecoder("StreamingSMBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? StreamingSMBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == balanceCommandId && c.IsCustom);
            if (command != null)
                return GetBalanceHigh(command.CustomData[2]);
            return null;
        }

        // Low byte of word 2, the microphone half of the StreamingSM pair.
        [PropertyDecoder("MicStreamingSMBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? MicStreamingSMBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == balanceCommandId && c.IsCustom);
            if (command != null)
                return GetBalanceLow(command.CustomData[2]);
            return null;
        }

        // High byte of word 3, where BalanceEncoder puts StreamingBTBBalance.
        [PropertyDecoder("StreamingBTBBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? StreamingBTBBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == balanceCommandId && c.IsCustom);
            if (command != null)
                return GetBalanceHigh(command.CustomData[3]);
            return null;
        }

        // Low byte of word 3, the microphone half of the StreamingBTB pair.
        [PropertyDecoder("MicStreamingBTBBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? MicStreamingBTBBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == balanceCommandId && c.IsCustom);
            if (command != null)
                return GetBalanceLow(command.CustomData[3]);
            return null;
        }

        // Low byte of word 4. The high byte of that word, always zero from the encoder, is not
        // decoded into any property.
        [PropertyDecoder("MicStreamingPhoneBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? MicStreamingPhoneBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
        {
            var command = commands.FirstOrDefault(c => c.Id == balanceCommandId && c.IsCustom);
            if (command != null)
                return GetBalanceLow(command.CustomData[4]);
            return null;
        }
    }
}
