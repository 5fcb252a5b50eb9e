/*
 * Maps the component's mute flags and channel balances to and from DSP commands, and limits which
 * input modes are offered. Each encoder packs a group of properties into one command: the five
 * mute flags become bits 0 to 4 of a single word, and the ten balances become five words, each
 * with one balance in the high byte and another in the low byte. Each decoder finds the first
 * custom command with the matching command id and reads back one bit or one byte. Encoders and
 * decoders must therefore agree on the Idx slot constants and the byte order. Decoders return null
 * when no such command is in the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JetBrains.Annotations;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
  // Balances are declared as attenuations from -90 to 0. BalanceEncoder negates them to 0..90 so
  // each fits in one unsigned byte of a packed word, and the decoders negate them back and clamp
  // at -90.
  [Property("MicTelDaiTsgBalance", typeof(int), IsShared = false, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
  [Property("MicStreamingBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
  [Property("TelDaiTsgBalance" , typeof(int), IsShared = false, DefaultValue =  0 , MinValue = -90, MaxValue = 0 , IsVisibleOn = "SoundProcessing" )]
  [Property("StreamingBalance" , typeof(int), IsShared = true , DefaultValue =  0 , MinValue = -90, MaxValue = 0 , IsVisibleOn = "SoundProcessing" )]
  [Property("MicStreamingSMBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90 , MaxValue = 0, IsVisibleOn = "SoundProcessing")]
  [Property("StreamingSMBalance" , typeof(int), IsShared = true , DefaultValue =  0 , MinValue = -90, MaxValue = 0 , IsVisibleOn = "SoundProcessing" )]
  [Property("MicStreamingBTBBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0, IsVisibleOn = "SoundProcessing")]
  [Property("StreamingBTBBalance" , typeof(int), IsShared = true , DefaultValue =  0 , MinValue = -90, MaxValue = 0 , IsVisibleOn = "SoundProcessing" )]
  [Property("MicStreamingPhoneBalance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90 , MaxValue = 0, IsVisibleOn = "SoundProcessing")]
  [Property("MicStreamingPhoneMfiv2Balance", typeof(int), IsShared = true, DefaultValue = 0, MinValue = -90, MaxValue = 0)]
  [Property("DaiFmmFilterCoefficients", typeof(FilterCoefficients), UseEqualForComparison = true, CustomSerializerType = typeof(FilterCoefficientsSerializer), FromConfiguration = true, DefaultValue = "{1, 0, 0, 0, 0, 0, 0, 0},{0}")]
  [Property("TelecoilFmmFilterCoefficients", typeof(FilterCoefficients), UseEqualForComparison = true, CustomSerializerType = typeof(FilterCoefficientsSerializer), FromConfiguration = true, DefaultValue = "{1, 0, 0, 0, 0, 0, 0, 0},{0}", IsShared = true)]
  [Property("InverseMieCompensationFilterCoefficients", typeof(FilterCoefficients), UseEqualForComparison = true, CustomSerializerType = typeof(FilterCoefficientsSerializer), FromConfiguration = true, DefaultValue = "{1, 0, 0, 0, 0, 0, 0, 0},{0}")]
  [Property("FrmFilterCoefficients", typeof(FilterCoefficients), UseEqualForComparison = true, CustomSerializerType = typeof(FilterCoefficientsSerializer), FromConfiguration = true, DefaultValue = "{1, 0, 0, 0, 0, 0, 0, 0},{0}", IsShared = true)]
  [Property("RearChannelDelay", typeof(float), IsShared = true, DefaultValue = 53f, IsVisibleOn = "", FromConfiguration = true)]
  [Property("RemoteControlMute.Master", typeof(bool), IsShared = false, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
  [Property("RemoteControlMute.Sas", typeof(bool), IsShared = true, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
  [Property("RemoteControlMute.Sm", typeof(bool), IsShared = true, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
  [Property("RemoteControlMute.Btb", typeof(bool), IsShared = true, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
  [Property("RemoteControlMute.Phone", typeof(bool), IsShared = true, DefaultValue = false, IsVisibleOn = "SoundProcessing")]
  [Property("CodecVolumeOffset", typeof(int), FromConfiguration = true, DefaultValue = -10, MinValue = -20, MaxValue = 0)]
  [ModelDataProperties(new[] {"InputMode", "ForceDirectFrmFilter"})]
  public class InputMode : BlackboardComponent
  {
    // Lowest balance any decoder returns. It equals the MinValue declared for every balance
    // property, so a received byte above 90 is read as -90.
    private const short MicrophoneOff = -90;

    // These indexes serve twice: as bit positions in the mute word and as slots in the five-word
    // balance array. A channel therefore has the same index in both commands.
    protected const short IdxMaster = 0;
    protected const short IdxSas = 1;
    protected const short IdxSm = 2;
    protected const short IdxBtb = 3;
    protected const short IdxPhone = 4;

    // Packs two 0..90 attenuations into one 16-bit word, with strBal in the high byte and micBal
    // in the low byte. For example, strBal 20 and micBal 45 give (20 << 8) | 45 = 5165 (0x142D).
    // Masking with 0xFF keeps only the low 8 bits of each input, so a value outside 0..255 would
    // wrap rather than fail. The largest legal result, (90 << 8) | 90 = 23130, stays positive as a
    // short.
    protected static short PackOneWord( int strBal, int micBal )
    {
      return (short) ((strBal & 0xFF) << 8 | (micBal & 0xFF));
    }

    // Reads the low byte of a packed word back as a negative balance, the inverse of the low half
    // of PackOneWord: 0x142D gives -45. A low byte above 90, such as 200, would give -200 and is
    // clamped to MicrophoneOff (-90).
    protected static int GetBalanceLow( int word )
    {
      int grte = -(word & 0xFF);
      int grtw = grte >= MicrophoneOff ? grte : MicrophoneOff;

      return grtw;
    }

    // Works like GetBalanceLow but on the high byte: 0x142D shifts to 0x14 and gives -20. Masking
    // after the shift drops any sign-extension bits when the word came from a negative short.
    protected static int GetBalanceHigh( int word )
    {
      int grte = -((word >> 8) & 0xFF);
      int grtw = grte >= MicrophoneOff ? grte : MicrophoneOff;

      return grtw;
    }
    // Copies the phone microphone balance into the Mfiv2 balance, so after this transformation
    // both bytes of the phone balance word carry the same value.
    [PropertyTransformation]
    public static void SetMFiV2Balance(int micStreamingPhoneBalance, out int micStreamingPhoneMfiv2Balance)
    {
      micStreamingPhoneMfiv2Balance = micStreamingPhoneBalance;
    }

    // Builds the mute command: each flag sets its bit in a 16-bit BitArray, and CopyTo packs the
    // bits into an int with bit 0 as the least significant. Muting only Master and Btb sets bits 0
    // and 3, giving 1 + 8 = 9. Only the low 16 bits can ever be set, so the cast to short keeps
    // every flag.
    [PropertyEncoder("RemoteControlMute.Master", "RemoteControlMute.Sas", "RemoteControlMute.Sm",
      "RemoteControlMute.Btb", "RemoteControlMute.Phone", "MuteCommandId")]
    public static DspCommand MuteEncoder( bool remoteControlMute_Master, bool remoteControlMute_Sas, bool remoteControlMute_Sm, bool remoteControlMute_Btb, bool remoteControlMute_Phone, short muteCommandId)
    {
      BitArray bits = new BitArray( 16, false );
      bits.Set( IdxMaster, remoteControlMute_Master );
      bits.Set( IdxSas, remoteControlMute_Sas );
      bits.Set( IdxSm, remoteControlMute_Sm );
      bits.Set( IdxBtb, remoteControlMute_Btb );
      bits.Set( IdxPhone, remoteControlMute_Phone );
      // One int has room for all 16 bits, so a single-element array is enough for CopyTo.
      int[] res = new int[1];
      bits.CopyTo( res, 0 );

      return new DspCommand( muteCommandId, false, new[] { (short)res[0] } );

    }

    // Builds the balance command as five packed words, one per channel slot. Each property is
    // negated before packing, so telDaiTsgBalance -20 with micTelDaiTsgBalance -45 becomes word
    // 0x142D in slot IdxMaster. The decoders below read these same slots and bytes, so moving a
    // value to another slot or byte means changing its decoder as well.
    [PropertyEncoder("TelDaiTsgBalance", "MicTelDaiTsgBalance",
      "StreamingBalance", "MicStreamingBalance",
      "StreamingSMBalance", "MicStreamingSMBalance",
      "StreamingBTBBalance", "MicStreamingBTBBalance",
      "MicStreamingPhoneBalance", "MicStreamingPhoneMfiv2Balance", "BalanceCommandId")]
    public static DspCommand BalanceEncoder( int telDaiTsgBalance, int micTelDaiTsgBalance,
                                             int streamingBalance, int micStreamingBalance,
                                             int streamingSMBalance, int micStreamingSMBalance,
                                             int streamingBTBBalance, int micStreamingBTBBalance,
                                             int micStreamingPhoneBalance, int micStreamingPhoneMfiv2Balance, short balanceCommandId)
    {
      var balances = new short[5];

      balances[IdxMaster] = PackOneWord( -telDaiTsgBalance, -micTelDaiTsgBalance );
      balances[IdxSas]    = PackOneWord( -streamingBalance, -micStreamingBalance );
      balances[IdxSm]     = PackOneWord( -streamingSMBalance, -micStreamingSMBalance );
      balances[IdxBtb]    = PackOneWord( -streamingBTBBalance, -micStreamingBTBBalance );
      // The phone slot has no stream balance. Its high byte holds the Mfiv2 microphone balance and
      // its low byte the plain phone microphone balance, matching the two phone decoders.
      balances[IdxPhone]  = PackOneWord( -micStreamingPhoneMfiv2Balance, -micStreamingPhoneBalance );

      return new DspCommand(balanceCommandId, false, balances);
    }

    // Takes the first custom command with the mute id and tests the Master bit of its first data
    // word. Rebuilding a BitArray from that word reverses MuteEncoder, so a stored 9 reads true
    // here.
    [PropertyDecoder("RemoteControlMute.Master")]
    [PropertyDecoderDependencies(new[] { "MuteCommandId" })]
    public static bool? TcDaiMuteDecoder(ReadOnlyCollection<DspCommand> commands, short muteCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == muteCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return new BitArray(new[] { (int)(customCommand.CustomData[0]) }).Get(IdxMaster);
      }
      return null; // it is a standard command
    }

    // Uses the same lookup as TcDaiMuteDecoder but reads bit IdxSas (1); for a stored 9 this is
    // false.
    [PropertyDecoder("RemoteControlMute.Sas")]
    [PropertyDecoderDependencies(new[] { "MuteCommandId" })]
    public static bool? SasMuteDecoder(ReadOnlyCollection<DspCommand> commands, short muteCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == muteCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return new BitArray(new[] { (int)(customCommand.CustomData[0]) }).Get(IdxSas);
      }
      return null; // it is a standard command
    }

    // Reads bit IdxSm (2) of the first custom mute command's word; for a stored 9 this is false.
    [PropertyDecoder("RemoteControlMute.Sm")]
    [PropertyDecoderDependencies(new[] { "MuteCommandId" })]
    public static bool? SmMicMuteDecoder(ReadOnlyCollection<DspCommand> commands, short muteCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == muteCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return new BitArray(new[] { (int)(customCommand.CustomData[0]) }).Get(IdxSm);
      }
      return null; // it is a standard command
    }

    // Reads bit IdxBtb (3); for a stored 9 this is true.
    [PropertyDecoder("RemoteControlMute.Btb")]
    [PropertyDecoderDependencies(new[] { "MuteCommandId" })]
    public static bool? BtbMuteDecoder(ReadOnlyCollection<DspCommand> commands, short muteCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == muteCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return new BitArray(new[] { (int)(customCommand.CustomData[0]) }).Get(IdxBtb);
      }
      return null; // it is a standard command
    }

    // Reads bit IdxPhone (4), the highest bit MuteEncoder sets.
    [PropertyDecoder("RemoteControlMute.Phone")]
    [PropertyDecoderDependencies(new[] { "MuteCommandId" })]
    public static bool? PhoneMuteDecoder(ReadOnlyCollection<DspCommand> commands, short muteCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == muteCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return new BitArray(new[] { (int)(customCommand.CustomData[0]) }).Get(IdxPhone);
      }
      return null; // it is a standard command
    }

    // Each balance decoder finds the first custom command with the balance id and reads one byte
    // of one word. This one takes the high byte of slot 0, so a stored 0x142D gives -20.
    // CustomData is indexed directly, so the command must hold at least as many words as the slot
    // read.
    [PropertyDecoder("TelDaiTsgBalance")]
    [PropertyDecoderDependencies(new[] { "BalanceCommandId" })]
    public static int? TelBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == balanceCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return GetBalanceHigh( customCommand.CustomData[0] );
      }
      return null; // it is a standard command
    }

    // Reads the low byte of slot 0, the microphone half of the same word: 0x142D gives -45.
    [PropertyDecoder("MicTelDaiTsgBalance")]
    [PropertyDecoderDependencies(new[] { "BalanceCommandId" })]
    public static int? MicTelBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == balanceCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return GetBalanceLow( customCommand.CustomData[0] );
      }
      return null; // it is a standard command
    }

    // Reads the high byte of slot IdxSas (1), where BalanceEncoder puts the negated streaming
    // balance.
    [PropertyDecoder("StreamingBalance")]
    [PropertyDecoderDependencies(new[] { "BalanceCommandId" })]
    public static int? StreamingBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == balanceCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return GetBalanceHigh( customCommand.CustomData[1] );
      }
      return null; // it is a standard command
    }

    // Reads the low byte of slot IdxSas (1), the streaming microphone half.
    [PropertyDecoder("MicStreamingBalance")]
    [PropertyDecoderDependencies(new[] { "BalanceCommandId" })]
    public static int? MicStreamingBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == balanceCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return GetBalanceLow( customCommand.CustomData[1] );
      }
      return null; // it is a standard command
    }

    // Reads the high byte of slot IdxSm (2).
    [PropertyDecoder("StreamingSMBalance")]
    [PropertyDecoderDependencies(new[] { "BalanceCommandId" })]
    public static int? StreamingSMBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == balanceCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return GetBalanceHigh( customCommand.CustomData[2] );
      }
      return null; // it is a standard command
    }

    // Reads the low byte of slot IdxSm (2).
    [PropertyDecoder("MicStreamingSMBalance")]
    [PropertyDecoderDependencies(new[] { "BalanceCommandId" })]
    public static int? MicStreamingSMBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == balanceCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return GetBalanceLow( customCommand.CustomData[2] );
      }
      return null; // it is a standard command
    }

    // Reads the high byte of slot IdxBtb (3).
    [PropertyDecoder("StreamingBTBBalance")]
    [PropertyDecoderDependencies(new[] { "BalanceCommandId" })]
    public static int? StreamingBTBBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == balanceCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return GetBalanceHigh( customCommand.CustomData[3] );
      }
      return null; // it is a standard command
    }

    // Reads the low byte of slot IdxBtb (3).
    [PropertyDecoder("MicStreamingBTBBalance")]
    [PropertyDecoderDependencies(new[] { "BalanceCommandId" })]
    public static int? MicStreamingBTBBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == balanceCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return GetBalanceLow( customCommand.CustomData[3] );
      }
      return null; // it is a standard command
    }

    // The phone microphone balance comes from the low byte of slot IdxPhone (4).
    [PropertyDecoder("MicStreamingPhoneBalance")]
    [PropertyDecoderDependencies(new[] { "BalanceCommandId" })]
    public static int? MicStreamingPhoneBalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == balanceCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return GetBalanceLow( customCommand.CustomData[4] );
      }
      return null; // it is a standard command
    }

    // The Mfiv2 balance comes from the high byte of slot IdxPhone (4), where BalanceEncoder places
    // it.
    [PropertyDecoder("MicStreamingPhoneMfiv2Balance")]
    [PropertyDecoderDependencies(new[] { "BalanceCommandId" })]
    public static int? MicStreamingPhoneMfiv2BalanceDecoder(ReadOnlyCollection<DspCommand> commands, short balanceCommandId)
    {
      var customCommand = commands.FirstOrDefault( c => c.Id == balanceCommandId && c.IsCustom );
      if (customCommand != null)
      {
        return GetBalanceHigh( customCommand.CustomData[4] );
      }
      return null; // it is a standard command
    }

    // Returns the allowed input modes as strings by applying ToString to each InputModeType from
    // SetInputModeDomainType. ToArray builds the sequence once, before it is returned.
    [ValueDomainCoordinator("InputMode", "ForceDirectFrmFilter", nameof(FrmFilterMode))]
    [UsedImplicitly]
    public static IEnumerable<string> SetInputModeDomain(bool forceDirectFrmFilter, FrmFilterMode frmFilterMode)
    {
      return SetInputModeDomainType( forceDirectFrmFilter, frmFilterMode ).Select( s => s.ToString() ).ToArray();
    }

    // All input modes are offered when FRM filtering is off. They are also offered when the filter
    // mode matches the forcing: forced with direct filtering, or no forcing with the FRM filter.
    // Every other combination is limited to the one-microphone modes.
    protected static InputModeType[] SetInputModeDomainType(bool forceDirectFrmFilter, FrmFilterMode frmFilterMode)
    {
      // This check runs first, so with no FRM filtering the forcing flag has no effect.
      if (frmFilterMode == FrmFilterMode.None)
        return InputModeSetups.GetAllInputModes;

      if ((forceDirectFrmFilter && frmFilterMode == FrmFilterMode.Direct) || (!forceDirectFrmFilter && frmFilterMode == FrmFilterMode.FrmFilter))
        return InputModeSetups.GetAllInputModes;

      // For instance, forcing direct filtering while the mode is FrmFilter, or not forcing while
      // it is Direct, reaches this line.
      return InputModeSetups.GetAllOneMic(true);
    }
  }
}
