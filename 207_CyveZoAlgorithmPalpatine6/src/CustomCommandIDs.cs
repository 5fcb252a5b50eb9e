using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    // Each default command id has to match the id the device firmware expects; FromConfiguration
    // lets configuration override it.
    [Property("InitialGainCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x00)]
    [Property("TargetGainCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x01)]
    [Property("OutputKneePointCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x02)]
    [Property("AdaptiveAgcoCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x03)]

    //HOUDINI8_UTILITY_EVENTS
    [Property("MelodyPlayer.InvocationCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x05)]
    [Property("MelodyPlayer.CommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x06)]

    [Property("FineTuner.VolumeCommandId", typeof(int), FromConfiguration = true, DefaultValue = 0x07)]
    [Property("FineTuner.GainDepthCommandId", typeof(int), FromConfiguration = true, DefaultValue = 0x08)]
    [Property("FineTuner.ReserveGainCommandId", typeof(int), FromConfiguration = true, DefaultValue = 0x09)]
    [Property("Tsg.NoiseLevelCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x0a)]
    [Property("Afxdfs.ParametersCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x0b)]
    [Property("BalanceCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x0c)]
    [Property("BalanceTCDAICommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x0d)]

    //PhoneMicAGCO
    [Property("AutoPhoneLevelCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x0e)]

    [Property("SatisfyCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x28)]
    [Property("FreqLow.SyscalCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x2a)]
    [Property("FreqLow.FbrefgainCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x2b)]
    [Property("FreqLow.MaxGainLimitationCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x2c)]

    //  Only used for WND
    [Property("DirectReadCommandId", typeof(short), FromConfiguration = true, DefaultValue = (short)0x2f)]

    public class CustomCommandIDs : BlackboardComponent
    {
        
      /// <summary>
      /// Mapping of library direct read commands to command ids
      /// </summary>
      public enum DirectReadId : short
      {
          ///<summary> Command Center status library direct read command id</summary>
          CommandCenterStatusId = 0x0000,

          ///<summary> Classifier library direct read command id</summary>
          ClassifierId = 0x0004,

          ///<summary> Melody player library direct read command id</summary>
          MelodyPlayerId = 0x0008,

          ///<summary> PNR library direct read command id</summary>
          PnrId = 0x000C,

          ///<summary> Telecoil noise gate library direct read command id</summary>
          TelecoilNoiseGateId = 0x0010,

          ///<summary> Fitting software calibration library direct read command id</summary>
          FittingSoftwareCalibrationId = 0x0014,

          ///<summary> Wind noise reduction read direct read command id</summary>
          WindNoiseReductionId = 0x0018,
      }
    }
}
