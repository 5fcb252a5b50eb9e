/*
 * Runs a DFS initialization measurement on a hearing instrument through the blackboard.
 * StartInitialization resets the status, opens the shared log writer, tells the device to start
 * and marks progress Started. Callers then poll InitializationProgress. While the time-weighted
 * module progress is nonzero it reports that value. When it reads zero, the state moves from
 * Started to AlmostFinish, and on the next zero reading from AlmostFinish to Finish. At Finish the
 * accumulated responses are read and, if the status is Ok, telecoil or DFS data is saved and the
 * log is closed. ReadAccumulatedResponse reads per-channel responses through the _varList cache,
 * scaling raw device integers to doubles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Algorithm.Dooku1.DfsModeller1;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    // The attributes declare the blackboard properties this component reads and writes, with
    // defaults and ranges, for example NoiseAmplitude 0–132 defaulting to 80 and NoiseDuration
    // 5–40 defaulting to 10.
    [ModelDataProperties(new[] { @"DfsInitialization.DfsType" })]
    [Property(@"DesiredDfsInitialization.AutoLevelEnabled", typeof(bool), DefaultValue = true, IsVisibleOn = "*", FromConfiguration = true)]
    [Property(@"ActualDfsInitialization.AutoLevelEnabled", typeof(bool), IsVisibleOn = "*")]
    [Property(@"DesiredDfsInitialization.NoiseAmplitude", typeof(int), DefaultValue = 80, MinValue = 0, MaxValue = 132, IsVisibleOn = "*", FromConfiguration = true)]
    [Property(@"ActualDfsInitialization.NoiseAmplitude", typeof(int), IsVisibleOn = "*")]
    [Property(@"DfsInitialization.NoiseDuration", typeof(int), DefaultValue = 10, MinValue = 5, MaxValue = 40, IsVisibleOn = "*", FromConfiguration = true)]
    [Property(@"DfsInitialization.VolumeRamp", typeof(bool), DefaultValue = true, FromConfiguration = true)]
    [Property(@"DfsInitialization.StatusCode", typeof(string), IsVisibleOn = "*")]
    [Property(@"DfsInitialization.MeasuredFrequencyResponse", typeof(Curve), CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "*")]
    [Property(@"DfsInitializationProgressState", typeof(ProgressState), DefaultValue = ProgressState.Stopped)]
    [Property(@"DfsInitializationStatusCodeEnum", typeof(DfsInitErrorCode), DefaultValue = DfsInitErrorCode.Uninitialized)]
    [Property(@"DfsInitializationRear", typeof(Vector))]
    [Property(@"DfsInitializationFront", typeof(Vector))]
    [Property(@"DfsInitializationExtra", typeof(Vector))]
    [Property(@"DfsInitializationExtraLength", typeof(int), DefaultValue = 0)]
    [Property(@"DfsInitializationProgressModuleState", typeof(Dictionary<string, ProgressModuleState>))]
    [Property(@"DfsInitInitRespFront", typeof(Vector))]
    [Property(@"DfsInitInitRespRear", typeof(Vector))]
    [Property(@"DfsInitFixedFbcFilter", typeof(FixedFeedbackCorrectionFilter))]
    [Property(@"DfsInitPeakShift", typeof(int), DefaultValue = 0, FromConfiguration = true)]
    [Property(@"DfsInitialization.LogString", typeof(string), IsVisibleOn = "*")]
    [Property(@"DfsInitializationInternalTelecoilDfs", typeof(bool), DefaultValue = true,
        Description = "The property DfsInitialization.InternalTelecoilDfs defines whether an internal telecoil (value True) or an external telecoil attached to the DAI port will be used (value False)")]
    [Property(@"InvocationCommandId", typeof(short), DefaultValue = (short)0x2E, FromConfiguration = true)]
    [Property(@"DirectReadCommandId", typeof(short), DefaultValue = (short)0x2F, FromConfiguration = true)]
    [Property(@"CustomListId", typeof(String[]), DefaultValue = @"{setup_dfs_init_list,start_dfs_init_list,progress_abort_list}", FromConfiguration = true,
        Description = @"This list shall match tha same order as the audio_directwrite_list in FW ")]
    /// <summary>
    /// Module for controlling the DFS initialization which essentially is the LEM logics.
    /// </summary>
    public class DfsInitialization : BlackboardComponent
    {
        // Maps each response symbol to the device lists that hold it. Only init_response_3 has
        // several lists, so only it can take the split BLE read. A channel number with no entry
        // makes the indexer throw KeyNotFoundException.
        private readonly Dictionary<string, List<string>> _responseList = new Dictionary<string, List<string>>
        {
            { "init_response_1", new List<string> { "response_1_list" } },
            { "init_response_2", new List<string> { "response_2_list" } },
            { "init_response_3", new List<string> { "response_3_1_list", "response_3_2_list", "response_3_3_list", "response_3_4_list", "response_3_5_list", "response_3_6_list", "response_3_7_list", "response_3_8_list" } },

        };
        // Caches scaled response vectors by symbol within one ReadAccumulatedResponse call. On the
        // single-list path it also holds every other key the device returned.
        private readonly Dictionary<string, Vector> _varList = new Dictionary<string, Vector>();
        // Log writer shared by the methods below, taken from the
        // DfsModellerScriptWriter.GetInstance singleton in OpenDfsLog and ReadAccumulatedResponse.
        DfsModellerScriptWriter _log;

        public string GetInitializationData()
            => Blackboard.Commands.Dump();

        public void CommitDfsInit(Channel channel, HearingInstrument hi) => Blackboard.Commands.SaveDfsData(channel, hi);

        // The whole string is passed as the single argument of the DfsInitData.PumpToBlackboard
        // command.
        public void SetInitializationData(string dfsInitData)
            =>
                Blackboard.Commands[@"DfsInitData.PumpToBlackboard"].Invoke(new object[] { dfsInitData });

        public void ResetInitData(Channel channel, HearingInstrument hi)
        {
            // Reset runs before the save so that the stored data reflects the reset state rather
            // than the previous data.
            Blackboard.Commands[@"DfsInitData.Reset"].Invoke(new object[0]);
            Blackboard.Commands.SaveDfsData(channel, hi);
        }

        // Derives the string StatusCode property from the enum name, e.g. DfsInitErrorCode.Ok
        // becomes "Ok".
        [PropertyTransformation]
        public static void TransformStatusCode(DfsInitErrorCode dfsInitializationStatusCodeEnum, out string dfsInitialization_StatusCode)
            => dfsInitialization_StatusCode = dfsInitializationStatusCodeEnum.ToString();


        /// <summary>
        /// Setup the DFS initialization and start sending the stimuli MLS.
        /// </summary>
        /// <param name="channel">Communication channel used for the operation</param>
        public void StartInitialization(Channel channel)
        {
            // Clears the previous run's module state and status. The finish step in
            // InitializationProgress reads responses only while the status is still Uninitialized,
            // so an old error would otherwise block this run.
            Blackboard.Properties.SetInitializationProgressModuleState(null);
            Blackboard.Properties.SetStatusCodeEnum(DfsInitErrorCode.Uninitialized);
            // OpenDfsLog may set an error status from a DfsModellerException. It runs after the
            // reset above so that such an error survives until the finish step.
            OpenDfsLog();

            _log.StructureHeader(LogStructure);
            _log.Write(@"clear DFSInit;");


            // Routed through the blackboard command table rather than called directly; the local
            // InitializationSetupEvent has an empty body.
            Blackboard.Commands.InitializationSetupEvent(channel);

            // The start list is written with value 1, whereas AbortInitialization writes
            // progress_abort_list with 0.
            Blackboard.Commands.InvokeWriteToDevice(channel, "start_dfs_init_list", (short)1);

            Blackboard.Properties.SetStartTime(DateTime.Now);
            // Progress is marked Started only after the device has been told to start, so polling
            // begins counting from this point.
            Blackboard.Properties.SetProgressState(ProgressState.Started);
        }


        public void InitializationSetupEvent(Channel channel)
        {

        }


        public void AbortInitialization(Channel channel)
        {
            Blackboard.Commands.InvokeWriteToDevice(channel, "progress_abort_list", (short)0);
            Blackboard.Properties.SetProgressState(ProgressState.Stopped);
        }


        /// <summary>
        /// Progress the initialization if in progress.
        /// </summary>
        /// <param name="channel">Communication channel used for the operation</param>
        /// <param name="hi">Actual hearing instrument</param>
        /// <returns>100 when done. 
        /// 1-99 when operation is in progress.
        /// Can be used for updating a progress bar.
        /// </returns>
        public int InitializationProgress(Channel channel, HearingInstrument hi)
        {
            // Stopped, Finish or any other state reports 100 without touching the device.
            if (Blackboard.Properties.GetProgressState() != ProgressState.Started &&
                Blackboard.Properties.GetProgressState() != ProgressState.AlmostFinish)
                return 100; // Ready

            // Progress computation
            var progressModuleState = Blackboard.Properties.GetInitializationProgressModuleState();
            var totalTimeSecond = progressModuleState.Sum(p => p.Value.TimeSecond);

            // Each module contributes its progress weighted by its share of the total time.
            // Example: modules of 30 s at 50% and 10 s at 100% give 0.75*50 = 37.5, which
            // Convert.ToInt32 rounds to 38, plus 0.25*100 = 25, for 63.
            int progress = (from p in progressModuleState
                            select new { progressModuleState = p, part = p.Value.TimeSecond / (double)totalTimeSecond })
                .Select((a) => Convert.ToInt32(a.part * a.progressModuleState.Value.Progress)).Sum();

            // Clip the calculated progress to 0% and 100%.
            progress = Math.Max(0, Math.Min(100, progress)); // Clip progress

            // Only a computed progress of 0 falls through to the state transitions below.
            if (progress != 0) return progress;

            // Progresss is done  
            if (Blackboard.Properties.GetProgressState() == ProgressState.AlmostFinish) // Last measurements are being preformed
            {
                // Finish is set before the read, so any later poll returns 100 at the first check.
                Blackboard.Properties.SetProgressState(ProgressState.Finish);

                // Only if no previous error
                if (Blackboard.Properties.GetStatusCodeEnum() == DfsInitErrorCode.Uninitialized)
                {

                    // Saving below happens only if the status has become Ok by the time this read
                    // returns.
                    Blackboard.Commands.ReadAccumulatedResponse(channel);

                    if (Blackboard.Properties.GetStatusCodeEnum() == DfsInitErrorCode.Ok)
                    {

                        // Telecoil setups save telecoil data; every other DFS type builds the
                        // layout item and saves DFS data.
                        if (Blackboard.Properties.GetDfsType() == DfsInitProp.DfsType.TypeTeleCoil)
                        {
                            Blackboard.Commands.WriteTeleCoilData();
                            Blackboard.Commands.SaveTeleCoilData(channel, hi);
                        }
                        else
                        {
                            Blackboard.Commands.CreateDfsInitLayoutItem();
                            Blackboard.Commands.SaveDfsData(channel, hi);
                        }

                    }
                    // The log string is published and the log closed only on the path that had no
                    // earlier error.
                    Blackboard.Properties.SetLogString(_log.GetLogString());
                    _log.Close();
                }
            }

            // From Finish or Stopped this returns the clipped value (0 here). Only Started moves
            // on to AlmostFinish.
            if (Blackboard.Properties.GetProgressState() != ProgressState.Started) return progress; // It was probably aborted so stop here and show the current progress.

            Blackboard.Properties.SetProgressState(ProgressState.AlmostFinish);
            // Reporting 1 rather than 0 keeps callers from treating the AlmostFinish step as
            // complete.
            progress = 1; //Start with 1% when "AlmostFinish" state

            return progress;
        }


        /// <summary>
        /// Read the accumulated response from the hearing instruments and save it to the state, from
        /// which the initial responses can be modelled.
        /// </summary>
        /// <param name="channel">Communication channel used for the operation</param>
        [Hidden()]
        public void ReadAccumulatedResponse(Channel channel)
        {
            // The setup for the current DfsType names the front, rear and extra channel numbers; 0
            // means that channel is not used.
            var setup = DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()];


            // Get the log writer
            _log = DfsModellerScriptWriter.GetInstance;
            _log.StructureHeader(LogStructure);

            // Clearing forces fresh device reads on every call while still sharing reads between
            // channels within this call.
            _varList.Clear(); // Clear the variable list
            Vector initFront;
            if (setup.FrontChannel != 0)
            {
                // Front and rear are sized by the MLS sequence length, while extra uses its own
                // configured length, which defaults to 0.
                initFront = ReadAccumulatedResponseForChannel(
                    channel,
                    setup.FrontChannel,
                    Blackboard.Properties.GetMlsSequenceLength());
                _log.Write("init_front", initFront);

                Blackboard.Properties.SetDfsInitializationFront(initFront);
            }

            Vector initRear;
            if (setup.RearChannel != 0)
            {
                initRear = ReadAccumulatedResponseForChannel(
                    channel,
                    setup.RearChannel,
                    Blackboard.Properties.GetMlsSequenceLength());
                _log.Write("init_rear", initRear);
                Blackboard.Properties.SetDfsInitializationRear(initRear);
            }

            // Without an extra channel the method returns here. Front or rear properties for
            // unused channels are left with whatever value they already held.
            if (setup.ExtraChannel == 0) return;

            var initExtra = ReadAccumulatedResponseForChannel(
                channel,
                setup.ExtraChannel,
                Blackboard.Properties.GetDfsInitializationExtraLength());
            Blackboard.Properties.SetDfsInitializationExtra(initExtra);
        }

        // Returns the response for one channel number, reading from the device only on a cache
        // miss, then cutting the cached vector to the requested size.
        private Vector ReadAccumulatedResponseForChannel(Channel channel, int channelNumber, int size)
        {
            Vector symbolValue;
            // Channel number 3, for example, gives the symbol "init_response_3", which must be a
            // key of _responseList.
            string symbol = $@"init_response_{channelNumber}";

            if (!_varList.ContainsKey(symbol))
            {
                // The split read into several lists is used only on BLE, whose direct read returns
                // each list by its index, and only for symbols with more than one list; otherwise
                // the first list is read in one call.
                if (channel.CurrentProtocol.HasFlag(Protocols.Ble) &&
                    _responseList[symbol].Count > 1)
                {
                    symbolValue = new Vector();
                    _responseList[symbol].ForEach(symbolList =>
                    {
                        // Each list read returns a dictionary. The entry keyed by the symbol is a
                        // long[], and each value is divided by 0xFFFFFF (16777215), so 8388608
                        // becomes about 0.5.
                        var t = Vector.Create(((long[])((Dictionary<string, object>)Blackboard.Commands.InvokeReadFromDevice(channel, symbolList))[symbol])
                                .Select((s) =>
                                    s / (double)0xFFFFFF).ToArray());

                        // Parts are concatenated in the order the lists appear in _responseList.
                        symbolValue = Matlab.valcat(symbolValue, t);
                    });

                    _varList.Add(symbol, symbolValue);
                }
                else
                {
                    // A single read of the first list. Every key in the returned dictionary is
                    // cached, and Dictionary.Add throws if a key is already cached.
                    var response = (Dictionary<string, object>)Blackboard.Commands.InvokeReadFromDevice(channel, _responseList[symbol].First());
                    foreach (var pair in response)
                    {
                        var m = Vector.Create(((long[])pair.Value).Select((s) => s / (double)0xFFFFFF).ToArray());

                        _varList.Add(pair.Key, m);
                    }

                }
            }

            // The same cache entry can serve callers asking for different sizes, since only the
            // returned slice(0, size, 1) depends on size.
            return _varList[symbol][new MathNet.Numerics.LinearAlgebra.slice(0, size, 1)];
        }

        private void OpenDfsLog()
        {
            // Get the log writer
            _log = DfsModellerScriptWriter.GetInstance;
            // With logging disabled, the full file name is set to an empty string.
            if (Blackboard.Properties.GetLoggingEnabled())
            {
                string logFullName = null;
                try
                {
                    logFullName = _log.Open(Blackboard.Properties.GetLogFileName());
                }
                catch (DfsModellerException e)
                {
                    // Iterating e.Data yields DictionaryEntry items. Only the StatusCode entry is
                    // copied into the status enum, and logFullName stays null, so null is stored
                    // below.
                    foreach (var key in e.Data)
                    {
                        var d = ((System.Collections.DictionaryEntry)key);

                        if ((string)d.Key == @"StatusCode")
                            Blackboard.Properties.SetStatusCodeEnum((DfsInitErrorCode)d.Value);
                    }
                }
                Blackboard.Properties.SetLogFullFileName(logFullName);
            }
            else
            {
                Blackboard.Properties.SetLogFullFileName(string.Empty);
            }
        }
        // Structure name passed to StructureHeader before each block of log output.
        private const string LogStructure = "DFSInit";

    }
}
