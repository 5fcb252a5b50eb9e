/*
 * Keeps two ReceiverData blackboard properties, a fitted value and an accepted value, in step
 * during instrument start and supplies the fitted value's GATT encoding.
 * TransformReceiverTypeAndPowerlevelToFittedReceiverData builds the fitted value from seven
 * configuration properties; SetAcceptedReceiverData then copies it into an accepted value still at
 * its default; SetFittedReceiverData copies a changed accepted value back before
 * StartHandler.FinalizeHearingInstrument. The RunAfter and RunBefore attributes set this order.
 * The encoder and decoder map the fitted value to and from the GNFittedRieData GATT variable, and
 * AcceptReceiver starts the single active program on a channel.
 */
using System;
using System.Collections.ObjectModel;
using NLog;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using Log = NLog.LogManager;
using CyveZo.XPlatform.HardwareExtensions;
using System.Linq;
using InstrumentChannel = CyveZo.Ratatosk.Channel;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    // Only AcceptedReceiverData has a custom serializer; the seven FromConfiguration properties
    // are read back in TransformReceiverTypeAndPowerlevelToFittedReceiverData, with declared
    // defaults such as tube length 2, serial number 0 and ROM version 1.0.
    [Property(ACCEPTED_RECEIVERDATA_NAME, typeof(ReceiverData), IsVisibleOn = "*", CustomSerializerType = typeof(ReceiverDataSerializer), IsNotForPreset = true, Description  = "Current receiver data accepted by fitting client")]
    [Property(FITTED_RECEIVERDATA_NAME,   typeof(ReceiverData), IsVisibleOn = "*",                                                        IsNotForPreset = true, Description  = "Fitted receiver data from HI")]
    [Property("ReceiverType"            , typeof(ReceiverType), FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram",        IsNotForPreset = true, DefaultValue = default(ReceiverType),               Description = "Default receiver type")]
    [Property("ReceiverPowerLevel"      , typeof(PowerLevel)  , FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram",        IsNotForPreset = true, DefaultValue = default(PowerLevel),                 Description = "Default power level")]
    [Property("ReceiverSerialNumber"    , typeof(UInt64)      , FromConfiguration = true, IsVisibleOn = "",                               IsNotForPreset = true, DefaultValue = (UInt64)0,                           Description = "Default serial number")]
    [Property("ReceiverRomMajorVersion" , typeof(byte)        , FromConfiguration = true, IsVisibleOn = "",                               IsNotForPreset = true, DefaultValue = (byte)1,                             Description = "Default major version")]
    [Property("ReceiverRomMinorVersion" , typeof(byte)        , FromConfiguration = true, IsVisibleOn = "",                               IsNotForPreset = true, DefaultValue = (byte)0,                             Description = "Default minor version")]
    [Property("ReceiverSide"            , typeof(TransducerSide), FromConfiguration = true, IsVisibleOn = "",                             IsNotForPreset = true, DefaultValue = TransducerSide.Unassigned,              Description = "Default side")]
    [Property("ReceiverTubeLength"      , typeof(byte)        , FromConfiguration = true, IsVisibleOn = "",                               IsNotForPreset = true, DefaultValue = (byte)2,                             Description = "Default tube length")]
    public class TransducerModule : BlackboardComponent
    {
        private static readonly Logger Logger = Log.GetLogger("Ratatosk.TransducerModule");
        private const string GattName                      = "GNFittedRieData";
        private const string ACCEPTED_RECEIVERDATA_NAME    = "AcceptedReceiverData";
        private const string FITTED_RECEIVERDATA_NAME      = "FittedReceiverData";

        // Prefixes messages with "TM " and writes them only when trace logging is enabled.
        private static void LogTrace(string message)
        {
            if (Logger.IsTraceEnabled) Logger.Trace("TM " + message);
        }

        [PropertyEncoder(FITTED_RECEIVERDATA_NAME)]
        public static GattVariable ReceiverDataEncoder(ReceiverData receiverData)
        {
            // Stores the raw ToBytes output under GNFittedRieData, the same name
            // ExtractByteFromStream searches for when decoding.
            return new GattVariable(GattName, receiverData.ToBytes());
        }

        // Any exception while finding or parsing the variable yields null, the same result as when
        // the variable is absent, so callers cannot tell the two cases apart.
        [PropertyDecoder(FITTED_RECEIVERDATA_NAME)]
        public static ReceiverData ReceiverDataDecoder(ReadOnlyCollection<GattVariable> stream)
        {
            ReceiverData receiverData;
            try
            {
                receiverData = ExtractByteFromStream(stream);
            }
            catch (Exception)
            {
                return null;
            }
            return receiverData;
        }

        private static ReceiverData ExtractByteFromStream(System.Collections.Generic.IEnumerable<GattVariable> stream)
        {
            // Only the first variable named GNFittedRieData is used; a Value that is not a byte[]
            // reaches FromBytes as null through the as cast.
            var gattVariable = stream.FirstOrDefault(vv => vv.Name == GattName);
            if (gattVariable == null)
                return null;
            return ReceiverData.FromBytes(gattVariable.Value as byte[], (byte)2);
        }

        [RunAfter("BtleConfiguration.LoadGattDBFromFittingBlock")]
        public void SetAcceptedReceiverData()
        {
            BlackboardProperty acceptedReceiver = Blackboard.Properties[ACCEPTED_RECEIVERDATA_NAME];
            // Only an accepted value still equal to its default is overwritten, so a receiver that
            // was already accepted is kept.
            if (acceptedReceiver.Value == acceptedReceiver.DefaultValue)
                acceptedReceiver.Value = Blackboard.Properties[FITTED_RECEIVERDATA_NAME].Value;
        }

        [RunAfter("StartHandler.FixupZeroPagePointers")]
        public void TransformReceiverTypeAndPowerlevelToFittedReceiverData()
        {
            // Builds a new ReceiverData every time, replacing any earlier fitted value. Each
            // unboxing cast needs the property to hold exactly its declared type, e.g. a byte for
            // the ROM versions, otherwise InvalidCastException is thrown; the defaults 1 and 0
            // give Version 1.0.
            Blackboard.Properties[FITTED_RECEIVERDATA_NAME].Value = new ReceiverData((byte)2)
            {
                ReceiverType    = (ReceiverType)Blackboard.Properties["ReceiverType"].Value,
                PowerLevel      = (PowerLevel)Blackboard.Properties["ReceiverPowerLevel"].Value,
                RomVersion      = new Version((byte)Blackboard.Properties["ReceiverRomMajorVersion"].Value, (byte)Blackboard.Properties["ReceiverRomMinorVersion"].Value),
                Side            = (TransducerSide)Blackboard.Properties["ReceiverSide"].Value,
                TubeLength      = (byte)Blackboard.Properties["ReceiverTubeLength"].Value,
                SerialNumber    = (UInt64)Blackboard.Properties["ReceiverSerialNumber"].Value
            };
        }

        [RunBefore("StartHandler.FinalizeHearingInstrument")]
        public void SetFittedReceiverData()
        {
            BlackboardProperty acceptedReceiver = Blackboard.Properties[ACCEPTED_RECEIVERDATA_NAME];
            // The accepted value is logged before the comparison, whether or not it is copied.
            Log.GetLogger("Ratatosk.Receiver").Trace(String.Format("I Transferring the value from the accepted receiver to the fitted receiver. The accepted receiver data is: {0}", acceptedReceiver.Value));
            // When acceptedReceiver property has been changed (ie. receiver has been accepted) transfer value to fitted receiver
            if (acceptedReceiver.Value != acceptedReceiver.DefaultValue)
                Blackboard.Properties[FITTED_RECEIVERDATA_NAME].Value = acceptedReceiver.Value;
        }

        // Returns quietly when no program is active and throws when more than one is. Otherwise
        // Start, Synchronize and VolumeControl.SetMuteEnable run in that order on the same
        // channel, and id is updated before each step so a failure message names the step that was
        // running.
        public void AcceptReceiver(InstrumentChannel channel, bool MuteHi)
        {
            LogTrace($"Side: {channel.Side} => TransducerModule.AcceptReceiver called");

            if (Blackboard.Program.HearingInstrument.Programs.Where(pgm => pgm.IsActive).ToArray().Count() == 0)
            {
                LogTrace($"Side: {channel.Side} =>   There is NO active Programs in Hearinginstrument (could be that Hi is not connected)");
                return;
            }

            if (Blackboard.Program.HearingInstrument.Programs.Where(pgm => pgm.IsActive).ToArray().Count() > 1)
            {
                LogTrace($"Side: {channel.Side} =>   There is more than 1 active Program in Hearinginstrument (this shouldn't be possible)");
                throw new BlackboardException($"Side: {channel.Side} => There is more than 1 active Program in Hearinginstrument (this shouldn't be possible)");
            }

            var activeProgram = Blackboard.Program.HearingInstrument.Programs.Where(pgm => pgm.IsActive).First();
            string id = "";
            try
            {
                id = $"Side: {channel.Side} =>   Start Program: {activeProgram.Name}, PresetNo: {activeProgram.PresetNumber}";
                LogTrace(id);
                activeProgram.Start(channel);

                id = $"Side: {channel.Side} =>   Synchronize: Program: {activeProgram.Name}, PresetNo: {activeProgram.PresetNumber}";
                LogTrace(id);
                activeProgram.Synchronize(channel);

                id = $"Side: {channel.Side} =>   Calling VolumeControl.SetMuteEnable with muteHi={MuteHi}";
                LogTrace(id);
                Blackboard.Commands["VolumeControl.SetMuteEnable"].Invoke(channel, MuteHi);
            }
            catch (Exception ex)
            {
                // Each failure in the three steps is rethrown as a BlackboardException carrying
                // only the step text and the original message; the original exception object and
                // its stack trace are not attached.
                LogTrace(id + " FAILED");
                LogTrace($"Side: {channel.Side} =>   Exception: {ex.Message}");
                throw new BlackboardException(id + " FAILED \n(Original error: " + ex.Message + ")");
            }
        }
    }
}
