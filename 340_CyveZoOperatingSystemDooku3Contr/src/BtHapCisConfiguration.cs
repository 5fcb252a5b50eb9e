/*
 * Maps the BT-HAP CIS settings onto the single firmware variable osBtHapCisConfiguration, where
 * the value 0 also means disabled, so the enabled flag is derived from that variable when
 * decoding.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Product;
namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    /// <summary>
    /// Controls the BT-HAP CIS configuration.
    /// </summary>
    [Property(
         "Os.BtHapCisConfiguration",
         typeof(int),
         FromConfiguration = true, 
        DefaultValue = 2,
        MinValue = 0, MaxValue = 2,
        IsVisibleOn = "GlobalPropertiesProgram")]
    [Property(
        "Os.BtHapCisEnabled",
        typeof(bool),
        FromConfiguration = false,
        DefaultValue = true,
        IsVisibleOn = "GlobalPropertiesProgram")]
    public class BtHapCisConfiguration : BlackboardComponent
    {
        private const string OsBtHapCisConfiguration = "osBtHapCisConfiguration";

        [PropertyEncoder(PropertyNames         = new []{ "Os.BtHapCisConfiguration", "Os.IsMFIV2OwnVoicePickupEnabled", "Os.BtHapCisEnabled" })]
        public static FirmwareVariable BtHapCisConfigurationEncoder(int btHapCisConfig, bool isMfiV2OwnVoicePickupEnabled, bool btHapCisEnabled)
        {
            if (!btHapCisEnabled)
                return new FirmwareVariable(OsBtHapCisConfiguration, (short)0); // disabled
            // When enabled, the configured value is capped at 2 if MFi v2 own-voice pickup is on
            // and at 1 if it is off. For example, configuration 2 with own-voice off encodes 1,
            // and configuration 0 encodes 0, which then decodes as disabled.
            return new FirmwareVariable(OsBtHapCisConfiguration, (short)Math.Min(btHapCisConfig, isMfiV2OwnVoicePickupEnabled ? 2 : 1));
        }

        [PropertyDecoder("Os.BtHapCisEnabled")]
        public static bool BtHapCisEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var btHapCisCfg = vars.FirstOrDefault(va => va.Name == OsBtHapCisConfiguration);
            // A missing variable decodes as disabled rather than failing.
            if (btHapCisCfg == null)
                return false;
            return (short)btHapCisCfg.Value != 0; // value of 0 means disabled, and hence not-enabled
        }
    }
}
