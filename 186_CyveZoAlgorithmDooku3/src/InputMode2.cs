/*
 * Converts input-mode settings to and from DSP commands. Encoder methods take property values and
 * build one mute command and one balance command, and decoder methods find those commands again by
 * id and recover each property. Mute flags travel as bits of a single word, and balances travel as
 * seven words, most of which pair a streaming value with a mic value. The bit or index each
 * encoder writes must match what its decoder reads, so a layout change has to be made on both
 * sides. Decoders for the older properties forward to InputMode, while the Cros and LeAudio ones
 * are decoded here.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;
using static CyveZo.Algorithm.Dooku3.ConversionsExtensions;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// The Cros mic balance runs from -90 to 6 and is not shared, while both LeAudio balances stop
    /// at 0, so after negation in BalanceEncoder they reach the packer as 0 to 90.
    /// </summary>
    [Property("MicCrosBalance", typeof (int), IsShared = false, DefaultValue = 0, MinValue = -90, MaxValue = 6, IsVisibleOn = "SoundProcessing")]
    [Property("MicStreamingLeAudioBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
    [Property("StreamingLeAudioBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
    [Property("RemoteControlMute.Cros", typeof(bool), IsShared = false, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
    [Property("RemoteControlMute.LeAudio", typeof(bool), IsShared = true, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
    [ModelDataProperties("InputMode", "ForceDirectFrmFilter", "CrosBiCrosSelected")]
    public class InputMode2 : InputMode
    {
        /// <summary>
        /// Bit positions of the Cros and LeAudio flags in the mute word, matching bits 5 and 6 that
        /// MuteEncoder sets for those flags.
        /// </summary>
        private const short IdxCros = 5;
        private const short IdxLeAudio = 6;

        /// <summary>
        /// Copies the phone mic balance into the Mfiv2 balance, so both halves of balance word 4
        /// carry the same value whenever this transformation is applied.
        /// </summary>
        [PropertyTransformation]
        public static void SetMFiV2Balance(
            int micStreamingPhoneBalance,
            out int micStreamingPhoneMfiv2Balance)
        {
            micStreamingPhoneMfiv2Balance = micStreamingPhoneBalance;
        }

        /// <summary>
        /// Packs the seven mute flags into one word and sends it as the only data word of the mute
        /// command.
        /// </summary>
        [PropertyEncoder("RemoteControlMute.Master",
            "RemoteControlMute.Sas",
            "RemoteControlMute.Sm",
            "RemoteControlMute.Btb",
            "RemoteControlMute.Phone",
            "RemoteControlMute.Cros",
            "RemoteControlMute.LeAudio",
            "MuteCommandId")]
        public static DspCommand MuteEncoder(
            bool remoteControlMute_Master,
            bool remoteControlMute_Sas,
            bool remoteControlMute_Sm,
            bool remoteControlMute_Btb,
            bool remoteControlMute_Phone,
            bool remoteControlMute_Cros,
            bool remoteControlMute_LeAudio,
            short muteCommandId)
        {
            // Sixteen bits so the packed value fits one short; bits 0 to 6 hold the flags in
            // parameter order and bits 7 to 15 stay clear.
            var muteValue = new BitArray(16);
            muteValue.Set(0, remoteControlMute_Master);
            muteValue.Set(1, remoteControlMute_Sas);
            muteValue.Set(2, remoteControlMute_Sm);
            muteValue.Set(3, remoteControlMute_Btb);
            muteValue.Set(4, remoteControlMute_Phone);
            muteValue.Set(5, remoteControlMute_Cros);
            muteValue.Set(6, remoteControlMute_LeAudio);

            var muteValueInt = new int[1];
            // CopyTo puts bit 0 in the least significant position of the int, so Master and Cros
            // set gives 1 + 32 = 33, and all seven set gives 127.
            muteValue.CopyTo(muteValueInt, 0);

            // The cast to short cannot change the value, because only bits 0 to 6 can be set.
            return new DspCommand(muteCommandId, false, new[] { (short)muteValueInt[0] });
        }

        /// <summary>
        /// Builds the balance command from thirteen balance settings packed into seven words.
        /// </summary>
        [PropertyEncoder("TelDaiTsgBalance",
            "MicTelDaiTsgBalance",
            "StreamingBalance",
            "MicStreamingBalance",
            "StreamingSMBalance",
            "MicStreamingSMBalance",
            "StreamingBTBBalance",
            "MicStreamingBTBBalance",
            "MicStreamingPhoneBalance",
            "MicStreamingPhoneMfiv2Balance",
            "MicCrosBalance",
            "StreamingLeAudioBalance",
            "MicStreamingLeAudioBalance",
            "BalanceCommandId")]
        public static DspCommand BalanceEncoder(
            int telDaiTsgBalance,
            int micTelDaiTsgBalance,
            int streamingBalance,
            int micStreamingBalance,
            int streamingSMBalance,
            int micStreamingSMBalance,
            int streamingBTBBalance,
            int micStreamingBTBBalance,
            int micStreamingPhoneBalance,
            int micStreamingPhoneMfiv2Balance,
            int micCrosBalance,
            int streamingLeAudioBalance,
            int micStreamingLeAudioBalance,
            short balanceCommandId)
        {
            // Words 0 to 4 and 6 each pack two balances, and word 5 holds the Cros mic balance
            // alone; the decoders below read these same indexes.
            var balanceValues = new short[7];

            // Balances are negated before packing, so a setting of -12 is handed to PackOneWord as
            // 12.
            balanceValues[0] = PackOneWord(-telDaiTsgBalance, -micTelDaiTsgBalance);
            balanceValues[1] = PackOneWord(-streamingBalance, -micStreamingBalance);
            balanceValues[2] = PackOneWord(-streamingSMBalance, -micStreamingSMBalance);
            balanceValues[3] = PackOneWord(-streamingBTBBalance, -micStreamingBTBBalance);
            // Here the Mfiv2 balance comes first and the phone mic balance second, the reverse of
            // the streaming-then-mic order in the other packed words.
            balanceValues[4] = PackOneWord(-micStreamingPhoneMfiv2Balance, -micStreamingPhoneBalance);
            // The Cros balance fills a whole word, is not negated and goes through ToDSPdB instead
            // of PackOneWord; MicCrosBalanceDecoder reverses it with FromDSPdB and ToInt24.
            balanceValues[5] = micCrosBalance.ToDSPdB();
            // The LeAudio decoders read the streaming value with GetBalanceHigh and the mic value
            // with GetBalanceLow, so the first argument here belongs to the high part and the
            // second to the low part.
            balanceValues[6] = PackOneWord(-streamingLeAudioBalance, -micStreamingLeAudioBalance);

            return new DspCommand(balanceCommandId, false, balanceValues);
        }

        /// <summary>
        /// Redeclared with new so this class carries its own decoder attribute for the property,
        /// while decoding stays in the InputMode method it calls; the Sas, Sm, Btb and Phone
        /// decoders below follow the same pattern.
        /// </summary>
        [PropertyDecoder("RemoteControlMute.Master")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public new static bool? TcDaiMuteDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short muteCommandId)
        {
            return InputMode.TcDaiMuteDecoder(commands, muteCommandId);
        }

        [PropertyDecoder("RemoteControlMute.Sas")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public new static bool? SasMuteDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short muteCommandId)
        {
            return InputMode.SasMuteDecoder(commands, muteCommandId);
        }

        [PropertyDecoder("RemoteControlMute.Sm")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public new static bool? SmMicMuteDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short muteCommandId)
        {
            return InputMode.SmMicMuteDecoder(commands, muteCommandId);
        }

        [PropertyDecoder("RemoteControlMute.Btb")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public new static bool? BtbMuteDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short muteCommandId)
        {
            return InputMode.BtbMuteDecoder(commands, muteCommandId);
        }

        [PropertyDecoder("RemoteControlMute.Phone")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public new static bool? PhoneMuteDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short muteCommandId)
        {
            return InputMode.PhoneMuteDecoder(commands, muteCommandId);
        }

        /// <summary>
        /// Reads bit 5 of the first data word of the first custom command with the mute id; word 33
        /// gives true. Returns null, not false, when the list holds no such command.
        /// </summary>
        [PropertyDecoder("RemoteControlMute.Cros")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public static bool? CrosMuteDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short muteCommandId)
        {
            var muteCommand =
                commands.FirstOrDefault(
                    c => c.Id == muteCommandId && c.IsCustom);

            if (muteCommand != null)
            {
                // BitArray numbers bits from the least significant end of the int, the same order
                // MuteEncoder used when packing.
                var muteValue = new BitArray(new int[] { muteCommand.CustomData[0] });
                return muteValue.Get(IdxCros);
            }

            return null;
        }

        /// <summary>
        /// Same lookup as CrosMuteDecoder but reads bit 6, so word 64 or 127 gives true and word 33
        /// gives false.
        /// </summary>
        [PropertyDecoder("RemoteControlMute.LeAudio")]
        [PropertyDecoderDependencies("MuteCommandId")]
        public static bool? LeAudioMuteDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short muteCommandId)
        {
            var muteCommand =
                commands.FirstOrDefault(
                    c => c.Id == muteCommandId && c.IsCustom);

            if (muteCommand != null)
            {
                var muteValue = new BitArray(new int[] { muteCommand.CustomData[0] });
                return muteValue.Get(IdxLeAudio);
            }

            return null;
        }
        
        /// <summary>
        /// This and the balance decoders down to MicStreamingPhoneMfiv2BalanceDecoder pass the same
        /// commands and id to the matching InputMode decoder.
        /// </summary>
        [PropertyDecoder("TelDaiTsgBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public new static int? TelBalanceDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short balanceCommandId)
        {
            return InputMode.TelBalanceDecoder(commands, balanceCommandId);
        }

        [PropertyDecoder("MicTelDaiTsgBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public new static int? MicTelBalanceDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short balanceCommandId)
        {
            return InputMode.MicTelBalanceDecoder(commands, balanceCommandId);
        }

        [PropertyDecoder("StreamingBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public new static int? StreamingBalanceDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short balanceCommandId)
        {
            return InputMode.StreamingBalanceDecoder(commands, balanceCommandId);
        }

        [PropertyDecoder("MicStreamingBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public new static int? MicStreamingBalanceDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short balanceCommandId)
        {
            return InputMode.MicStreamingBalanceDecoder(commands, balanceCommandId);
        }

        [PropertyDecoder("StreamingSMBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public new static int? StreamingSMBalanceDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short balanceCommandId)
        {
            return InputMode.StreamingSMBalanceDecoder(commands, balanceCommandId);
        }

        [PropertyDecoder("MicStreamingSMBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public new static int? MicStreamingSMBalanceDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short balanceCommandId)
        {
            return InputMode.MicStreamingSMBalanceDecoder(commands, balanceCommandId);
        }

        [PropertyDecoder("StreamingBTBBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public new static int? StreamingBTBBalanceDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short balanceCommandId)
        {
            return InputMode.StreamingBTBBalanceDecoder(commands, balanceCommandId);
        }

        [PropertyDecoder("MicStreamingBTBBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public new static int? MicStreamingBTBBalanceDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short balanceCommandId)
        {
            return InputMode.MicStreamingBTBBalanceDecoder(commands, balanceCommandId);
        }

        [PropertyDecoder("MicStreamingPhoneBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public new static int? MicStreamingPhoneBalanceDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short balanceCommandId)
        {
            return InputMode.MicStreamingPhoneBalanceDecoder(commands, balanceCommandId);
        }

        [PropertyDecoder("MicStreamingPhoneMfiv2Balance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public new static int? MicStreamingPhoneMfiv2BalanceDecoder(
            ReadOnlyCollection<DspCommand> commands,
            short balanceCommandId)
        {
            return InputMode.MicStreamingPhoneMfiv2BalanceDecoder(commands, balanceCommandId);
        }
        
        /// <summary>
        /// Reads word 5 of the first custom command with the balance id and undoes ToDSPdB; returns
        /// null when no such command exists.
        /// </summary>
        [PropertyDecoder("MicCrosBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? MicCrosBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
        {
            // If several commands share the id, only the first custom one is used; its data must
            // hold at least six words, as the seven-word command from BalanceEncoder does.
            var balane =
                commands.FirstOrDefault(
                    c =>
                    c.Id == balanceCommandId &&
                    c.IsCustom);

            if (balane != null)
            {
                return balane.CustomData[5].FromDSPdB().ToInt24();
            }

            return null;
        }

        /// <summary>
        /// Takes the high part of word 6, the part BalanceEncoder packs from the negated streaming
        /// LeAudio balance.
        /// </summary>
        [PropertyDecoder("StreamingLeAudioBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? StreamingLeAudioBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
        {
            var balane =
                commands.FirstOrDefault(
                    c =>
                    c.Id == balanceCommandId && 
                    c.IsCustom);

            if (balane != null)
            {
                return GetBalanceHigh(balane.CustomData[6]);
            }

            return null;
        }

        /// <summary>
        /// Takes the low part of word 6, filled from the negated mic LeAudio balance, with the same
        /// lookup and null result as the streaming decoder.
        /// </summary>
        [PropertyDecoder("MicStreamingLeAudioBalance")]
        [PropertyDecoderDependencies("BalanceCommandId")]
        public static int? MicStreamingLeAudioBalanceDecoder(
            ReadOnlyCollection<DspCommand> commands, 
            short balanceCommandId)
        {
            var balane =
                commands.FirstOrDefault(
                    c =>
                    c.Id == balanceCommandId &&
                    c.IsCustom);

            if (balane != null)
            {
                return GetBalanceLow(balane.CustomData[6]);
            }

            return null;
        }
    }
}
