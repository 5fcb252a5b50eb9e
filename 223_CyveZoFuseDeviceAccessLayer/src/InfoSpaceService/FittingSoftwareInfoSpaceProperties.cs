#region

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

#endregion

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    /// <summary>
    /// Contains information stored in TestBox service
    /// </summary>
    [Serializable]
    public class FittingSoftwareInfoSpaceProperties : ISerializable
    {
        /// <summary>
        /// Written into every save, both here and in each program entry, and used on load to choose
        /// which Deserialize steps run; raising it needs a matching case below.
        /// </summary>
        public static readonly short LatestVersion = 2;

        public FittingSoftwareInfoSpaceProperties()
        {
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected FittingSoftwareInfoSpaceProperties(SerializationInfo info, StreamingContext context)
        {
            // The version is read under "Vrs", while program entries use "Version"; the two ids
            // must stay distinct in their own writers and readers.
            FittingSoftwareInfoSpacePropertiesVersion = info.GetValue<short>("Vrs");
            // The program list is read before the version switch, so it is restored even when the
            // version is unknown; it can be null if null was saved.
            ProgramProperties = info.GetValue<List<FittingSoftwareInfoSpaceProgramProperties>>("PrgProps");

            // An unknown version skips all scalar fields, which then keep their defaults, with
            // FirstFitDate left at DateTime.MinValue.
            switch (this.FittingSoftwareInfoSpacePropertiesVersion)
            {
                case 1:
                    this.DeserializeVersion1(info);
                    break;
                // Version 2 data is a superset of version 1, so both readers run in order;
                // DeserializeVersion2 reads only the two fields added in version 2.
                case 2:
                    this.DeserializeVersion1(info);
                    this.DeserializeVersion2(info);
                    break;
            }
        }

        /// <summary>
        /// This holds the version that was read; GetObjectData ignores it and always writes
        /// LatestVersion.
        /// </summary>
        public short FittingSoftwareInfoSpacePropertiesVersion { get; set; }

        public List<FittingSoftwareInfoSpaceProgramProperties> ProgramProperties { get; set; }

        /// <summary>
        /// Gets or sets the maximum volume increase.
        /// </summary>
        /// <value>The maximum volume increase.</value>
        public short MaximumVolumeIncrease { get; set; }

        /// <summary>
        /// Gets or sets the maximum volume decrease.
        /// </summary>
        /// <value>The maximum volume decrease.</value>
        public short MaximumVolumeDecrease { get; set; }

        /// <summary>
        /// Gets or sets the ADL state.
        /// </summary>
        /// <value>The ADL state.</value>
        public short ADLState { get; set; }

        /// <summary>
        /// Gets or sets the pin code.
        /// </summary>
        /// <value>The pin code.</value>
        public short PinCode { get; set; }

        /// <summary>
        /// Gets or sets the binarual correction.
        /// </summary>
        /// <value>The binarual correction.</value>
        public short BinarualCorrection { get; set; }

        /// <summary>
        /// Gets or sets the speech test result.
        /// </summary>
        /// <value>The speech test result.</value>
        public short SpeechTestResult { get; set; }

        /// <summary>
        /// Gets or sets the SNR.
        /// </summary>
        /// <value>The SNR.</value>
        public short SNR { get; set; }

        /// <summary>
        /// Gets or sets the WRS.
        /// </summary>
        /// <value>The WRS.</value>
        public short WRS { get; set; }

        /// <summary>
        /// Gets or sets the size of the tube.
        /// </summary>
        /// <value>The size of the tube.</value>
        public short TubeSize { get; set; }

        /// <summary>
        /// Gets or sets the size of the dome.
        /// </summary>
        /// <value>The size of the dome.</value>
        public short DomeSize { get; set; }

        /// <summary>
        /// Gets or sets the delayed activation reference value.
        /// </summary>
        /// <value>The delayed activation reference value.</value>
        public short DelayedActivationReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the low battery warning reference value.
        /// </summary>
        /// <value>The low battery warning reference value.</value>
        public short LowBatteryWarningReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the power down reference value.
        /// </summary>
        /// <value>The power down reference value.</value>
        public short PowerDownReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the preset1 reference value.
        /// </summary>
        /// <value>The preset1 reference value.</value>
        public short Preset1ReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the preset2 reference value.
        /// </summary>
        /// <value>The preset2 reference value.</value>
        public short Preset2ReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the preset3 reference value.
        /// </summary>
        /// <value>The preset3 reference value.</value>
        public short Preset3ReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the preset4 reference value.
        /// </summary>
        /// <value>The preset4 reference value.</value>
        public short Preset4ReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the volume change reference value.
        /// </summary>
        /// <value>The volume change reference value.</value>
        public short VolumeChangeReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the volume limit reference value.
        /// </summary>
        /// <value>The volume limit reference value.</value>
        public short VolumeLimitReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the auto phone reference value.
        /// </summary>
        /// <value>The auto phone reference value.</value>
        public short AutoPhoneReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the DAI reference value.
        /// </summary>
        /// <value>The DAI reference value.</value>
        public short DAIReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the BTB streaming reference value.
        /// </summary>
        /// <value>The BTB streaming reference value.</value>
        public short BTBStreamingReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the external streaming enabled reference value.
        /// </summary>
        /// <value>The external streaming enabled reference value.</value>
        public short ExternalStreamingEnabledReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the wireless pairing succeeded reference value.
        /// </summary>
        /// <value>The wireless pairing succeeded reference value.</value>
        public short WirelessPairingSucceededReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the bluetooth phone ringing reference value.
        /// </summary>
        /// <value>The bluetooth phone ringing reference value.</value>
        public short BluetoothPhoneRingingReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the delayed activation flight mode reference value.
        /// </summary>
        /// <value>The delayed activation flight mode reference value.</value>
        public short DelayedActivationFlightModeReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the wireless exit reference value.
        /// </summary>
        /// <value>The wireless exit reference value.</value>
        public short WirelessExitReferenceValue { get; set; }

        /// <summary>
        /// Gets or sets the name of the client.
        /// </summary>
        /// <value>The name of the client.</value>
        public string ClientName { get; set; }

        /// <summary>
        /// Gets or sets the programming software.
        /// </summary>
        /// <value>The use go programming software.</value>
        public string ProgrammingSoftware { get; set; }

        /// <summary>
        /// Gets or sets the programming software version.
        /// </summary>
        /// <value>The programming software version.</value>
        public string ProgrammingSoftwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the audiogram thr.
        /// </summary>
        /// <value>The audiogram thr.</value>
        public byte[] AudiogramThr { get; set; }

        /// <summary>
        /// Gets or sets the audiogram BCL.
        /// </summary>
        /// <value>The audiogram BCL.</value>
        public byte[] AudiogramBCL { get; set; }

        /// <summary>
        /// Gets or sets the audiogram LDL.
        /// </summary>
        /// <value>The audiogram LDL.</value>
        public byte[] AudiogramLDL { get; set; }

        /// <summary>
        /// Gets or sets the audiogram MCL.
        /// </summary>
        /// <value>The audiogram MCL.</value>
        public byte[] AudiogramMCL { get; set; }

        /// <summary>
        /// Gets or sets the ADL reset date.
        /// </summary>
        /// <value>The ADL reset date.</value>
        public long ADLResetDate { get; set; }

        /// <summary>
        /// Gets or sets the type of the circuit.
        /// </summary>
        /// <value>The type of the circuit.</value>
        public short CircuitType { get; set; }

        /// <summary>
        /// Gets or sets the HI exp level.
        /// </summary>
        /// <value>The HI exp level.</value>
        public short HIExpLevel { get; set; }

        /// <summary>
        /// Gets or sets the hearing instrument MSC.
        /// </summary>
        /// <value>The hearing instrument MSC.</value>
        public string HearingInstrumentMisc { get; set; }

        /// <summary>
        /// Gets or sets the first fit date.
        /// </summary>
        /// <value>The first fit date.</value>
        public DateTime FirstFitDate { get; set; }

        /// <summary>
        /// Gets or sets the type of the audiogram.
        /// </summary>
        /// <value>The type of the audiogram.</value>
        public short AudiogramType { get; set; }

        /// <summary>
        /// Deserializes the version1.
        /// </summary>
        /// <param name="info">info</param>
        protected void DeserializeVersion1(SerializationInfo info)
        {
            // All ids here must exist in the saved data; a missing one throws and the whole object
            // fails to load.
            this.MaximumVolumeIncrease = info.GetValue<short>("MaxVolInc");
            this.MaximumVolumeDecrease = info.GetValue<short>("MaxVolDec");
            this.ADLState = info.GetValue<short>("ADLState");
            this.PinCode = info.GetValue<short>("PinCode");
            this.BinarualCorrection = info.GetValue<short>("BinCor");
            this.SpeechTestResult = info.GetValue<short>("SpchTstRslt");
            this.SNR = info.GetValue<short>("SNR");
            this.WRS = info.GetValue<short>("WRS");
            this.TubeSize = info.GetValue<short>("TubeSz");
            this.DomeSize = info.GetValue<short>("DomeSz");
            this.DelayedActivationReferenceValue = info.GetValue<short>("DelActRefVal");
            this.LowBatteryWarningReferenceValue = info.GetValue<short>("LowBatWrnRefVal");
            this.PowerDownReferenceValue = info.GetValue<short>("PwrDwnRefVal");
            this.Preset1ReferenceValue = info.GetValue<short>("Prst1RefVal");
            this.Preset2ReferenceValue = info.GetValue<short>("Prst2RefVal");
            this.Preset3ReferenceValue = info.GetValue<short>("Prst3RefVal");
            this.Preset4ReferenceValue = info.GetValue<short>("Prst4RefVal");
            this.VolumeChangeReferenceValue = info.GetValue<short>("VolChngRefVal");
            this.VolumeLimitReferenceValue = info.GetValue<short>("VolLimRefVal");
            this.AutoPhoneReferenceValue = info.GetValue<short>("AutoPhnRefVal");
            this.DAIReferenceValue = info.GetValue<short>("DAIRefVal");
            this.BTBStreamingReferenceValue = info.GetValue<short>("BTBStrmngRefVal");
            this.ExternalStreamingEnabledReferenceValue = info.GetValue<short>("ExtStrmgEnbldRefVal");
            this.WirelessPairingSucceededReferenceValue = info.GetValue<short>("WlssPrngSucRefVal");
            this.BluetoothPhoneRingingReferenceValue = info.GetValue<short>("BltthPhnRngRefVal");
            this.DelayedActivationFlightModeReferenceValue = info.GetValue<short>("DlayedActFlghtModeRefVal");
            this.WirelessExitReferenceValue = info.GetValue<short>("WlssExitRefVal");
            this.ClientName = info.GetValue<string>("ClntNm");
            this.ProgrammingSoftware = info.GetValue<string>("PrgSW");
            this.ProgrammingSoftwareVersion = info.GetValue<string>("PrgSWVer");
            // The audiogram arrays are restored as stored; null is kept as null and their lengths
            // are not checked.
            this.AudiogramThr = info.GetValue<byte[]>("AdgrThr");
            this.AudiogramBCL = info.GetValue<byte[]>("AdgrBCL");
            this.AudiogramLDL = info.GetValue<byte[]>("AdgrLDL");
            this.AudiogramMCL = info.GetValue<byte[]>("AdgrMCL");
            this.ADLResetDate = info.GetValue<long>("ADLRstDate");
            this.CircuitType = info.GetValue<short>("CrctType");
            this.HIExpLevel = info.GetValue<short>("HIExpLevel");
            this.HearingInstrumentMisc = info.GetValue<string>("HrngInstMsc");
        }

        /// <summary>
        /// Deserializes the version2.
        /// </summary>
        /// <param name="info">info</param>
        protected void DeserializeVersion2(SerializationInfo info)
        {
            // Called only when the saved version is 2, since version 1 data has no such ids and
            // reading them would throw.
            this.FirstFitDate = info.GetValue<DateTime>("FrstFitDate");
            this.AudiogramType = info.GetValue<short>("AdgrTyp");
        }

        /// <summary>
        /// GetObjectData
        /// </summary>
        /// <param name="info">serializationinfo</param>
        /// <param name="context">streamingcontext</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Always writes the latest version, so a load reads back every field written below,
            // version 2 fields included.
            info.AddValue<short>("Vrs", LatestVersion);
            // The list is written as a whole, so each entry writes itself through its own
            // GetObjectData, tagged with the same version.
            info.AddValue<List<FittingSoftwareInfoSpaceProgramProperties>>("PrgProps", this.ProgramProperties);
            info.AddValue<short>("MaxVolInc", this.MaximumVolumeIncrease);
            info.AddValue<short>("MaxVolDec", this.MaximumVolumeDecrease);
            info.AddValue<short>("ADLState", this.ADLState);
            info.AddValue<short>("PinCode", this.PinCode);
            info.AddValue<short>("BinCor", this.BinarualCorrection);
            info.AddValue<short>("SpchTstRslt", this.SpeechTestResult);
            info.AddValue<short>("SNR", this.SNR);
            info.AddValue<short>("WRS", this.WRS);
            info.AddValue<short>("TubeSz", this.TubeSize);
            info.AddValue<short>("DomeSz", this.DomeSize);
            info.AddValue<short>("DelActRefVal", this.DelayedActivationReferenceValue);
            info.AddValue<short>("LowBatWrnRefVal", this.LowBatteryWarningReferenceValue);
            info.AddValue<short>("PwrDwnRefVal", this.PowerDownReferenceValue);
            info.AddValue<short>("Prst1RefVal", this.Preset1ReferenceValue);
            info.AddValue<short>("Prst2RefVal", this.Preset2ReferenceValue);
            info.AddValue<short>("Prst3RefVal", this.Preset3ReferenceValue);
            info.AddValue<short>("Prst4RefVal", this.Preset4ReferenceValue);
            info.AddValue<short>("VolChngRefVal", this.VolumeChangeReferenceValue);
            info.AddValue<short>("VolLimRefVal", this.VolumeLimitReferenceValue);
            info.AddValue<short>("AutoPhnRefVal", this.AutoPhoneReferenceValue);
            info.AddValue<short>("DAIRefVal", this.DAIReferenceValue);
            info.AddValue<short>("BTBStrmngRefVal", this.BTBStreamingReferenceValue);
            info.AddValue<short>("ExtStrmgEnbldRefVal", this.ExternalStreamingEnabledReferenceValue);
            info.AddValue<short>("WlssPrngSucRefVal", this.WirelessPairingSucceededReferenceValue);
            info.AddValue<short>("BltthPhnRngRefVal", this.BluetoothPhoneRingingReferenceValue);
            info.AddValue<short>("DlayedActFlghtModeRefVal", this.DelayedActivationFlightModeReferenceValue);
            info.AddValue<short>("WlssExitRefVal", this.WirelessExitReferenceValue);
            info.AddValue<string>("ClntNm", this.ClientName);
            info.AddValue<string>("PrgSW", this.ProgrammingSoftware);
            info.AddValue<string>("PrgSWVer", this.ProgrammingSoftwareVersion);
            info.AddValue<byte[]>("AdgrThr", this.AudiogramThr);
            info.AddValue<byte[]>("AdgrBCL", this.AudiogramBCL);
            info.AddValue<byte[]>("AdgrLDL", this.AudiogramLDL);
            info.AddValue<byte[]>("AdgrMCL", this.AudiogramMCL);
            info.AddValue<long>("ADLRstDate", this.ADLResetDate);
            info.AddValue<short>("CrctType", this.CircuitType);
            info.AddValue<short>("HIExpLevel", this.HIExpLevel);
            info.AddValue<string>("HrngInstMsc", this.HearingInstrumentMisc);
            // These two fields are read back only when the saved version is 2 or higher; a reader
            // that saw version 1 would not look for them.
            info.AddValue<DateTime>("FrstFitDate", this.FirstFitDate);
            // Each id and type here must match its read in DeserializeVersion1 or
            // DeserializeVersion2, or loading fails.
            info.AddValue<short>("AdgrTyp", this.AudiogramType);
        }

        /// <summary>
        /// Initializes this instance with reasonable data.
        /// 
        /// On loading from device we don't have any programND name.
        /// to save space, we don't have the programND description either.
        /// correction ids has no meaning "out of the box"
        /// </summary>
        /// <param name="numberOfPrograms">The number of programs.</param>
        public virtual void Initialize(int numberOfPrograms)
        {
            // Any existing list is replaced, not cleared, so another holder of the old list keeps
            // its entries.
            ProgramProperties = new List<FittingSoftwareInfoSpaceProgramProperties>();
            // Zero or a negative count leaves an empty list, with no program entries.
            for (int i = 0; i < numberOfPrograms; i++)
            {
                var programUserInterfaceProperty = new FittingSoftwareInfoSpaceProgramProperties();
                // Each entry gets Initialize before it is added, so a derived entry sets its
                // defaults first.
                programUserInterfaceProperty.Initialize();
                ProgramProperties.Add(programUserInterfaceProperty);
            }

            // MinValue marks that no first fit has been recorded; the other fields are left as
            // they are.
            this.FirstFitDate = DateTime.MinValue;
        }
    }
}
