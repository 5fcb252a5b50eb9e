/*
 * Drives a DFS initialization run from the host side. StartInitialization clears the progress and
 * status properties, opens a log and writes the start list to the device. InitializationProgress
 * is then polled and reports a time-weighted percentage. Once that percentage drops to zero, the
 * poll moves the state from Started to AlmostFinish, then to Finish. On Finish it reads back the
 * accumulated responses per microphone role, stores them on the blackboard, and saves them or
 * writes telecoil data. State is shared through blackboard properties, the response cache in
 * _varList and the log writer in _log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Algorithm.Core.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Algorithm Extension for DfsInitialization
    /// </summary>
    [Property("DesiredDfsInitialization.AutoLevelEnabled", typeof(bool),
        IsVisibleOn = "*", FromConfiguration = true, DefaultValue = true)]
    [Property("ActualDfsInitialization.AutoLevelEnabled", typeof(bool),
        IsVisibleOn = "*")]
    [Property("DesiredDfsInitialization.NoiseAmplitude", typeof(int),
        IsVisibleOn = "*", FromConfiguration = true, MinValue = 0, MaxValue = 132, DefaultValue = 80)]
    [Property("ActualDfsInitialization.NoiseAmplitude", typeof(int),
        IsVisibleOn = "*")]
    [Property("DfsInitialization.NoiseDuration", typeof(int),
        IsVisibleOn = "*", FromConfiguration = true, MinValue = 5, MaxValue = 40, DefaultValue = 10)]
    [Property("DfsInitialization.VolumeRamp", typeof(bool),
        FromConfiguration = true, DefaultValue = true)]
    [Property("DfsInitialization.StatusCode", typeof(string),
        IsVisibleOn = "*")]
    [Property("DfsInitialization.MeasuredFrequencyResponse", typeof(Curve),
        CustomSerializerType = typeof(CurveSerializer), IsVisibleOn = "*")]
    [Property("DfsInitializationProgressState", typeof(ProgressState), DefaultValue = ProgressState.Stopped)]
    [Property("DfsInitializationStatusCodeEnum", typeof(DfsInitErrorCode),
        DefaultValue = DfsInitErrorCode.DFSInitNotInitialized)]
    [Property("DfsInitializationRear", typeof(Vector))]
    [Property("DfsInitializationFront", typeof(Vector))]
    [Property("DfsInitializationMie", typeof(Vector))]
    [Property("DfsInitializationMieLength", typeof(int), DefaultValue = 0)]
    [Property("DfsInitializationProgressModuleState", typeof(Dictionary<string, ProgressModuleState>))]
    [Property("DfsInitInitRespFront", typeof(Vector))]
    [Property("DfsInitInitRespRear", typeof(Vector))]
    [Property("DfsInitInitRespMie", typeof(Vector))]
    [Property("DfsInitFixedFbcFilter", typeof(FixedFeedbackCorrectionFilter))]
    [Property("DfsInitPeakShift", typeof(int), FromConfiguration = true, DefaultValue = 0)]
    [Property("DfsInitialization.LogString", typeof(string), IsVisibleOn = "*")]
    [Property("DfsInitializationInternalTelecoilDfs", typeof(bool), DefaultValue = true,
        Description =
            "The property DfsInitialization.InternalTelecoilDfs defines whether an internal telecoil (value True) or " +
            "an external telecoil attached to the DAI port will be used (value False)")]
    [Property("InvocationCommandId", typeof(short),
        FromConfiguration = true, DefaultValue = (short)0x2e)]
    [Property("DirectReadCommandId", typeof(short),
        FromConfiguration = true, DefaultValue = (short)0x2f)]
    [Property("CustomListId", typeof(string[]), FromConfiguration = true,
        DefaultValue = "{setup_dfs_init_list,start_dfs_init_list,progress_abort_list}",
        Description = "This list shall match tha same order as the audio_directwrite_list in FW ")]
    [ModelDataProperties("DfsInitialization.DfsType")]
    public class DfsInitialization : BlackboardComponent
    {
        private static readonly AlgoLogger Logger = new AlgoLogger();
        // Shared log writer: opened in StartInitialization, reassigned in ReadAccumulatedResponse
        // and closed by the finishing poll; the casts below require it to be a MatlabScriptWriter.
        private DfsModellerScriptWriter _log;
        private const string LogStructure = "DFSInit";

        /// <summary>
        /// currently we preserve ascending order for the ReadResponses
        /// </summary>
        private readonly Dictionary<string, List<IResponseList>> _responseList = new Dictionary<string, List<IResponseList>>
        {
            {"init_response_1", new List<IResponseList>{new Response1List()}},
            {"init_response_2", new List<IResponseList>{new Response2List()}},
              {"init_response_3", new List<IResponseList>{new Response3Part1List(), new Response3Part2List(), new Response3Part3List(), new Response3Part4List(), new Response3Part5List(), new Response3Part6List(), new Response3Part7List(), new Response3Part8List()}}
        };

        // Per-run cache of concatenated responses keyed by variable name, so roles mapped to the
        // same channel number trigger only one device read; cleared at each
        // ReadAccumulatedResponse.
        private readonly Dictionary<string, Vector> _varList = new Dictionary<string, Vector>();

        /// <summary>
        /// Extracts initialization parameters in a string in the string format
        /// </summary>
        public string GetInitializationData()
        {
            // Returns whatever the blackboard's Dump command produces; SetInitializationData
            // expects that same text back.
            return Blackboard.Commands.Dump();
        }

        /// <summary>
        /// Commits initialization response to channel and hearing instrument
        /// </summary>
        public void CommitDfsInit(Channel channel, HearingInstrument hi)
        {
            Blackboard.Commands.SaveDfsData(channel, hi);
        }

        /// <summary>
        /// Set the initialization data from string. The string is assumed to be in the same format as returned
        /// by <see cref="GetInitializationData"/>
        /// </summary>
        public void SetInitializationData(string dfsInitData)
        {
            // The command is invoked reflectively, so a failure inside it arrives wrapped in
            // TargetInvocationException; the catch rethrows the inner exception when there is one,
            // so callers see the original error type.
            try
            {
                Blackboard.Commands["DfsInitData.PumpToBlackboard"].Invoke(dfsInitData);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException ?? ex;
            }
        }

        /// <summary>
        /// Resets the DFS initialization responses
        /// </summary>
        public void ResetInitData(Channel channel, HearingInstrument hi)
        {
            try
            {
                // Reset runs before SaveDfsData, so the reset responses are what gets saved; if
                // Reset throws, nothing is saved.
                Blackboard.Commands["DfsInitData.Reset"].Invoke();
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException ?? ex;
            }
            Blackboard.Commands.SaveDfsData(channel, hi);
        }

        /// <summary>
        /// Property transformation of DfsInitializationStatusCodeEnum into a displayable/saveable string representation
        /// </summary>
        [PropertyTransformation]
        public static void TransformStatusCode(DfsInitErrorCode dfsInitializationStatusCodeEnum,
            out string dfsInitialization_StatusCode)
        {
            // Produces the enum member name, e.g. DFSInitNotInitialized, for the string StatusCode
            // property.
            dfsInitialization_StatusCode = dfsInitializationStatusCodeEnum.ToString();
        }

        /// <summary>
        /// User method for Initialization setup and started
        /// </summary>
        /// <param name="channel">which channel will have dfs init</param>
        public void StartInitialization(Channel channel)
        {
            // Clearing the module states and status first makes the finishing poll treat the run
            // as not yet read back (status DFSInitNotInitialized).
            Blackboard.Properties.SetInitializationProgressModuleState(null);
            Blackboard.Properties.SetStatusCodeEnum(DfsInitErrorCode.DFSInitNotInitialized);
            // A failed log open can overwrite the status set just above with the code carried by
            // the exception.
            OpenDfsLog();
            ((MatlabScriptWriter)_log).StructureHeader(LogStructure);
            ((MatlabScriptWriter)_log).Write("clear DFSInit;");
            Blackboard.Commands.InitializationSetupEvent(channel);
            // The device run starts only after the setup event; the progress state is set to
            // Started last, after the start time.
            Blackboard.Commands.InvokeWriteToDevice(channel, "start_dfs_init_list", 0x1);
            Blackboard.Properties.SetStartTime(DateTime.Now);
            Blackboard.Properties.SetProgressState(ProgressState.Started);
        }

        /// <summary>
        /// The part of initialization that modify the channel setup
        /// 1. in this algorithm this must be done before MUTE OFF and therefore before initialization start
        /// </summary>
        /// <param name="channel"></param>
        public void InitializationSetupEvent(Channel channel)
        {
            
        }

        /// <summary>
        /// Aborts a running initialization
        /// </summary>
        public void AbortInitialization(Channel channel)
        {
            // Sets the state to Stopped, so later polls of InitializationProgress return 100 and
            // never read responses.
            Blackboard.Commands.InvokeWriteToDevice(channel, "progress_abort_list", 0x0);
            Blackboard.Properties.SetProgressState(ProgressState.Stopped);
        }

        /// <summary>
        /// To be polled by the progress bar visual use <see cref="BlackboardComponent.Commands"/>
        /// </summary>
        public int InitializationProgress(Channel channel, HearingInstrument hi)
        {
            Logger.Trace("Parameter " + nameof(channel) + " = " + channel.Side);
            if (Blackboard.Properties.GetProgressState() != ProgressState.Started &&
                Blackboard.Properties.GetProgressState() != ProgressState.AlmostFinish)
            {
                // Stopped and Finish both land here, so a progress bar shows completion whenever
                // no run is active.
                return 100; // we return with 100% progress since we are not in a progress going state
            }
            Dictionary<string, ProgressModuleState> list = Blackboard.Properties.GetInitializationProgressModuleState();
            // Each module's share of the total is its TimeSecond divided by the sum of all
            // TimeSecond values.
            var totalTimeSecond = list.Sum((KeyValuePair<string, ProgressModuleState> p) => p.Value.TimeSecond);
            // Weighted sum, e.g. modules with 3 s at 50% and 1 s at 100% give
            // Convert.ToInt32(37.5)=38 plus 25, so 63.
            int result = list.Select(progressModuleState => new {progressModuleState, part = ((double) progressModuleState.Value.TimeSecond/(double) totalTimeSecond)}).Select(a => Convert.ToInt32(a.part*a.progressModuleState.Value.Progress)).Sum();
            // Clamped to 0..100 because per-module rounding and progress values can push the sum
            // outside that range.
            result = Math.Max(0, Math.Min(100, result));
            // A zero result is the device's signal that the run is over; any nonzero value is
            // reported as is.
            if (result != 0)
            {
                return result;
            }
            if (Blackboard.Properties.GetProgressState() == ProgressState.AlmostFinish)
            {
                // Moving to Finish before reading makes the read-back run at most once per run,
                // since later polls return 100 early.
                Blackboard.Properties.SetProgressState(ProgressState.Finish);
                if (Blackboard.Properties.GetStatusCodeEnum() == DfsInitErrorCode.DFSInitNotInitialized)
                {
                    // Reading only while the status is still DFSInitNotInitialized skips read-back
                    // when the log open already set an error status.
                    Blackboard.Commands.ReadAccumulatedResponse(channel);
                    // Results are saved only on success and when a hearing instrument is given;
                    // otherwise the responses stay on the blackboard only.
                    if (Blackboard.Properties.GetStatusCodeEnum() == DfsInitErrorCode.DFSInitSuccess && (object)hi != null)
                    {
                        if (Blackboard.Properties.GetDfsType() == DfsType.TypeTeleCoil)
                        {
                            Blackboard.Commands.WriteTeleCoilData();
                            Blackboard.Commands.SaveTeleCoilData(channel, hi);
                        }
                        else {
                            Blackboard.Commands.CreateDfsInitLayoutItem();
                            // Save the DfsInitialization to the device as ordered by the FW after DFSon 
                            Blackboard.Commands.SaveDfsData(channel, hi);
                        }
                    }
                    // The log text is copied to a property before Close, so it stays available
                    // after the writer is closed.
                    Blackboard.Properties.SetLogString(((MatlabScriptWriter)_log).GetLogString());
                    _log.Close();
                }
            }

            // In AlmostFinish or Finish a zero result is returned as 0.
            if (Blackboard.Properties.GetProgressState() != ProgressState.Started)
            {
                return result;
            }
            // The first zero poll while Started only moves the state to AlmostFinish and reports
            // 1, so read-back waits for a second zero poll.
            Blackboard.Properties.SetProgressState(ProgressState.AlmostFinish);
            return result = 1;
        }

        [Hidden]
        public void ReadAccumulatedResponse(Channel channel)
        {
            // The DFS type selects which channel numbers serve as front, rear and MIE; a channel
            // number of 0 means that role is absent.
            var setup = DfsInitProp.InitSetups[Blackboard.Properties.GetDfsType()];
            _log = DfsModellerScriptWriter.GetInstance;
            ((MatlabScriptWriter)_log).StructureHeader(LogStructure);
            // Clearing forces fresh device reads for this read-back instead of reusing responses
            // from an earlier run.
            _varList.Clear();
            if (setup.FrontChannel != 0)
            {
                // Each role is trimmed to the MLS sequence length held on the blackboard.
                var front = ReadAccumulatedResponseForChannel(channel, setup.FrontChannel, Blackboard.Properties.GetMlsSequenceLength());
                ((MatlabScriptWriter)_log).Write("init_front", front);
                Blackboard.Properties.SetDfsInitializationFront(front);
            }
            if (setup.RearChannel != 0)
            {
                var rear = ReadAccumulatedResponseForChannel(channel, setup.RearChannel,  Blackboard.Properties.GetMlsSequenceLength());
                ((MatlabScriptWriter)_log).Write("init_rear", rear);
                Blackboard.Properties.SetDfsInitializationRear(rear);
            }
            if (setup.MieChannel != 0)
            {
                var mie = ReadAccumulatedResponseForChannel(channel, setup.MieChannel, Blackboard.Properties.GetMlsSequenceLength());
                ((MatlabScriptWriter)_log).Write("init_mie", mie);
                Blackboard.Properties.SetDfsInitializationMie(mie);
            }
        }

        private Vector ReadAccumulatedResponseForChannel(Channel channel,
            int channelNumber, int size)
        {
            // Channel numbers other than 1, 2 or 3 have no entry in _responseList, so the lookup
            // below throws KeyNotFoundException.
            string variableName = "init_response_" + channelNumber;
            if (!_varList.ContainsKey(variableName))
            {
                Vector value = new Vector();
                // The Select is lazy, so each part is read from the device only when the loop
                // reaches it.
                var listResponses =_responseList[variableName]
                    .Select(symbolList => Blackboard.Commands.InvokeReadFromDevice(channel, symbolList));
                foreach (var responseList in listResponses)
                {
                    // Parts are appended in list order; once the vector reaches size, the break
                    // skips reading the remaining parts.
                    value = Matlab.valcat(value, responseList.Response);
                    if (value.Length >= size)
                    {
                        break;
                    }
                }
                // The cached vector may be longer than size, because the last part read can
                // overshoot.
                _varList.Add(variableName, value);
            }
            // Slices the cached vector with slice(0, size, 1), so a second role on the same
            // channel gets the same cut.
            return _varList[variableName][new slice(0, size, 1)];
        }

        private void OpenDfsLog()
        {
            // The writer is fetched even when logging is off, because later code casts it and
            // calls Close on it regardless.
            _log = DfsModellerScriptWriter.GetInstance;
            if (Blackboard.Properties.GetLoggingEnabled())
            {
                string fullLogFileName = null;
                try
                {
                    // Open returns the full path that is published below; on DfsModellerException
                    // it stays null.
                    fullLogFileName = _log.Open(Blackboard.Properties.GetLogFileName());
                }
                catch (DfsModellerException ex)
                {
                    // The exception is not rethrown; its Data entry keyed StatusCode, if present,
                    // becomes the status, which stops the finishing poll from reading responses.
                    foreach (System.Collections.DictionaryEntry de in ex.Data)
                    {
                        if ((string) de.Key == "StatusCode")
                        {
                            Blackboard.Properties.SetStatusCodeEnum((DfsInitErrorCode) de.Value);
                        }
                    }
                }
                Blackboard.Properties.SetLogFullFileName(fullLogFileName);
                return;
            }
            // With logging disabled the full file name is empty rather than null, unlike the
            // failed-open case.
            Blackboard.Properties.SetLogFullFileName(string.Empty);
        }

    }
}
