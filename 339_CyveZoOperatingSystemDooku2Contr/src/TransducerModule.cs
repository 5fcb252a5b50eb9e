/*
 * Keeps receiver data in two blackboard properties: FittedReceiverData, carried on the device as a
 * GATT variable, and AcceptedReceiverData. After StartHandler.FixupZeroPagePointers, the
 * configuration-backed receiver properties are assembled into one ReceiverData and written to
 * FittedReceiverData. After the GATT database loads, accepted data that is still at its default is
 * seeded from the fitted data. Before FinalizeHearingInstrument, accepted data that differs from
 * its default is copied back into fitted. The encoder and decoder convert between ReceiverData and
 * the bytes of the named GATT variable.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using CyveZo.Ratatosk.Product;
    using CyveZo.XPlatform.HardwareExtensions;

    // Declares every property this class reads or writes, all marked IsNotForPreset. The
    // configuration-backed ones have declared defaults, such as power level Full, ROM version 1.0,
    // tube length 2 and side Unassigned.
    [Ratatosk.Product.Property(
        "FittedReceiverData", 
        typeof(ReceiverData),
        IsVisibleOn = "*",
        IsNotForPreset = true,
        Description = "Fitted receiver data from HI" 
        )]
    [Ratatosk.Product.Property(
        "AcceptedReceiverData",
        typeof(ReceiverData),
        IsVisibleOn = "*",
        CustomSerializerType = typeof(ReceiverDataSerializer),
        IsNotForPreset = true,
        Description = "Current receiver data accepted by fitting client"
        )]
    [Ratatosk.Product.Property(
        "ReceiverType", 
        typeof(ReceiverType),
        IsVisibleOn = "GlobalPropertiesProgram",
        FromConfiguration = true,
        IsNotForPreset = true,
        DefaultValue = ReceiverType.ConstantAge,
        Description = "Default receiver type"
        )]
    [Ratatosk.Product.Property(
        "ReceiverPowerLevel", 
        typeof(PowerLevel),
        IsVisibleOn = "GlobalPropertiesProgram",
        FromConfiguration = true,
        IsNotForPreset = true,
        DefaultValue = PowerLevel.Full,
        Description = "Default power level"
        )]
    [Ratatosk.Product.Property(
        "ReceiverSerialNumber",
        typeof(UInt64),
        IsVisibleOn = "",
        FromConfiguration = true,
        IsNotForPreset = true,
        DefaultValue = 0,
        Description = "Default serial number" 
        )]
    [Ratatosk.Product.Property(
        "ReceiverRomMajorVersion",
        typeof(Byte),
        IsVisibleOn = "",
        FromConfiguration = true,
        IsNotForPreset = true,
        DefaultValue = 1,
        Description = "Default major version"
        )]
    [Ratatosk.Product.Property(
        "ReceiverRomMinorVersion", 
        typeof(Byte),
        IsVisibleOn = "",
        FromConfiguration = true,
        IsNotForPreset = true,
        DefaultValue = 0,
        Description = "Default minor version"
        )]
    [Ratatosk.Product.Property(
        "ReceiverSide", 
        typeof(TransducerSide),
        IsVisibleOn = "",
        FromConfiguration = true,
        IsNotForPreset = true,
        DefaultValue = TransducerSide.Unassigned,
        Description = "Default side"
        )]
    [Ratatosk.Product.Property(
        "ReceiverTubeLength",
        typeof(Byte),
        IsVisibleOn = "",
        FromConfiguration = true,
        IsNotForPreset = true,
        DefaultValue = 2,
        Description = "Default tube length"
        )]
    public class TransducerModule : BlackboardComponent
    {
        // Both the encoder and the decoder use this GATT variable name, so fitted data round-trips
        // through it.
        private const string GattName = @"GNFittedRieData";
        private const string ACCEPTED_RECEIVERDATA_NAME = @"AcceptedReceiverData";
        private const string FITTED_RECEIVERDATA_NAME = @"FittedReceiverData";

        [PropertyEncoder("FittedReceiverData")]
        public static GattVariable ReceiverDataEncoder(ReceiverData receiverData)
        {
            return new GattVariable(GattName, receiverData.ToBytes());
        }

        [PropertyDecoder("FittedReceiverData")]
        public static ReceiverData ReceiverDataDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            return ExtractByteFromStream(stream);
        }

        // Returns null when no variable in the stream has GattName. Otherwise it parses the first
        // match's bytes with argument 2, the same value this class passes to the ReceiverData
        // constructor.
        private static ReceiverData ExtractByteFromStream(IEnumerable<GattVariable> stream)
        {
            var value = stream.FirstOrDefault(vv => vv.Name == GattName);
            if (value == null)
            {
                return null;
            }

            return ReceiverData.FromBytes(value.Value as Byte[], 2);
        }

        [RunAfter("BtleConfiguration.LoadGattDBFromFittingBlock")]
        public void SetAcceptedReceiverData()
        {
            var acceptedReceiverDataProperty = Blackboard.Properties[ACCEPTED_RECEIVERDATA_NAME];
            // Accepted data is seeded only while it still equals its default, so a value that is
            // already set is kept.
            if (acceptedReceiverDataProperty.Value == acceptedReceiverDataProperty.DefaultValue)
            {
                acceptedReceiverDataProperty.Value = Blackboard.Properties[FITTED_RECEIVERDATA_NAME].Value;
            }
        }

        [RunAfter("StartHandler.FixupZeroPagePointers")]
        public void TransformReceiverTypeAndPowerlevelToFittedReceiverData()
        {
            var oAdlBootData = new ReceiverData(2);

            // Each field is taken from one of the configuration properties declared on this class.
            oAdlBootData.PowerLevel = (PowerLevel)Blackboard.Properties["ReceiverPowerLevel"].Value;
            oAdlBootData.ReceiverType = (ReceiverType)Blackboard.Properties["ReceiverType"].Value;
            // The ROM version becomes major.minor, so the defaults 1 and 0 give Version 1.0.
            oAdlBootData.RomVersion = new Version((Byte)Blackboard.Properties["ReceiverRomMajorVersion"].Value, (Byte)Blackboard.Properties["ReceiverRomMinorVersion"].Value);
            oAdlBootData.SerialNumber = (UInt64)Blackboard.Properties["ReceiverSerialNumber"].Value;
            oAdlBootData.Side = (TransducerSide)Blackboard.Properties["ReceiverSide"].Value;
            oAdlBootData.TubeLength = (Byte)Blackboard.Properties["ReceiverTubeLength"].Value;

            // Replaces whatever FittedReceiverData held with the configuration-derived value.
            Blackboard.Properties[FITTED_RECEIVERDATA_NAME].Value = oAdlBootData;
        }

        [RunBefore("StartHandler.FinalizeHearingInstrument")]
        public void SetFittedReceiverData()
        {
            var acceptedReceiverDataProperty = Blackboard.Properties[ACCEPTED_RECEIVERDATA_NAME];
            // This is traced on every call, whether or not a copy follows.
            NLog.LogManager.GetLogger(@"Ratatosk.Receiver").Trace(string.Format(@"I Transferring the value from the accepted receiver to the fitted receiver. The accepted receiver data is: {0}", acceptedReceiverDataProperty.Value));
            // The copy happens only when accepted data differs from its default, the reverse of
            // the check in SetAcceptedReceiverData.
            if (acceptedReceiverDataProperty.Value != acceptedReceiverDataProperty.DefaultValue)
            {
                Blackboard.Properties[FITTED_RECEIVERDATA_NAME].Value = acceptedReceiverDataProperty.Value;
            }
        }
    }
}
