/*
 * Runs the DFS workflow of a hearing instrument, one ear side at a time, through a
 * DfsInitialization program wrapper. It covers calibration, reading and writing raw DFS data,
 * clearing, aborting, reading logs and progress, and building a maximum allowed calibration curve.
 * Most methods get the wrapper from DevicePrograms.CreateProgram for the side and run named
 * commands on it, passing the session's HearingInstrument where a command takes one. The one field
 * here, _IsAborted, links AbortDFSAsync to CalibrateDFSAsync. Raw data reads and writes are traced
 * by LogDFSData, which adds stable-gain values taken from the program's blackboard.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Fitting;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.DomainSupport;
using Curve = CyveZo.Ratatosk.Numeric.Curve;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    internal class DeviceDfs : DeviceHandler, IDeviceDfs
    {
        /// <summary>
        /// Cleared at the start of each CalibrateDFSAsync and set by AbortDFSAsync. It is a single
        /// flag with no side attached, so an abort on any side is seen by the next calibration
        /// check.
        /// </summary>
        private bool _IsAborted;

        internal DeviceDfs(DeviceManager deviceManager)
            : base(deviceManager)
        {
        }

        /// <summary>
        /// Begins a data transfer, fills the program's DFS properties, starts the program and then,
        /// unless aborted, runs StartInitialization and finalizes the transfer. The program is
        /// returned even after an abort, so callers can still poll it with
        /// GetDFSInitializationProgressAsync.
        /// </summary>
        public async Task<IProgramWrapper> CalibrateDFSAsync(EarSide side,
            double length, double intensity, string type,
            bool autoLevelEnabled, bool logIsEnabled, string logFileName)
        {
            // When IsMonaural is false, null is returned before the flag, the transfer or any
            // program is touched.
            if (!side.IsMonaural()) return null;

            // Reset before the transfer begins so an abort left over from an earlier run does not
            // skip this calibration.
            _IsAborted = false;
            // Paired with FinalizeDataTransfer below, which runs only on the not-aborted path.
            this.DeviceManager.DeviceFittingSession.DeviceCommunicator.BeginDataTransfer(side.ToRatatoskSide());

            IProgramWrapper dfsProgram = this.DevicePrograms
                .CreateProgram(side,
                    Common.ProgramWrapperType.DfsInitialization);

            // Set the data.
            dfsProgram.GetProperty("DfsInitialization.DfsType")?.Set(type);
            // Each ?.Set skips a property the program does not expose. For example, a program
            // without AutoLevelEnabled still gets the type, amplitude and duration.
            dfsProgram.GetProperty("DfsInitialization.NoiseAmplitude")
                ?.Set(intensity);
            dfsProgram.GetProperty("DfsInitialization.NoiseDuration")
                ?.Set(length);
            dfsProgram.GetProperty("DfsInitialization.AutoLevelEnabled")
                ?.Set(autoLevelEnabled);
            // The logging settings sit under the InternalDfsInitialization prefix, not the
            // DfsInitialization one used above.
            dfsProgram.GetProperty("InternalDfsInitialization.LoggingEnabled")
                ?.Set(logIsEnabled);
            dfsProgram.GetProperty("InternalDfsInitialization.LogFileName")
                ?.Set(logFileName);

            CyveZoLogger.Instance.Log(
                $"DFSCalibration:: Start program for {side} Type={type} Intesity={intensity} Lenght={length} AutoLevelEnabled={autoLevelEnabled} LogIsEnabled={logIsEnabled} LogFileName={logFileName}",
                XPlatform.Logging.Interfaces.Category.Information);

            // Start the program.
            await this.DevicePrograms.StartProgramsAsync(side,
                Common.ProgramWrapperType.DfsInitialization);

            CyveZoLogger.Instance.Log(
                $"DFSCalibration:: Started program for {side} Type={type} Intesity={intensity} Lenght={length} AutoLevelEnabled={autoLevelEnabled} LogIsEnabled={logIsEnabled} LogFileName={logFileName}",
                XPlatform.Logging.Interfaces.Category.Information);

            // Checked only after StartProgramsAsync has completed. An AbortDFSAsync that sets the
            // flag while the programs start prevents both the calibration command and the
            // finalization.
            if (!_IsAborted)
            {
                CyveZoLogger.Instance.Log(
                    $"DFSCalibration:: Start Calibration for {side}",
                    XPlatform.Logging.Interfaces.Category.Information);

                // Awaited so FinalizeDataTransfer follows the completion of the calibration
                // command's task.
                await dfsProgram.ExecuteCommandAsync(
                    "DfsInitialization.StartInitialization");

                CyveZoLogger.Instance.Log(
                    $"DFSCalibration:: Started Calibration for {side}",
                    XPlatform.Logging.Interfaces.Category.Information);
                CyveZoLogger.Instance.Log(
                    $"DFSCalibration:: Start FinalizeDataTransfer for {side}",
                    XPlatform.Logging.Interfaces.Category.Information);

                this.DeviceManager.DeviceFittingSession.DeviceCommunicator
                    .FinalizeDataTransfer(side.ToRatatoskSide());

                CyveZoLogger.Instance.Log(
                    $"DFSCalibration:: End FinalizeDataTransfer for {side}",
                    XPlatform.Logging.Interfaces.Category.Information);
            }

            return dfsProgram;
        }

        /// <summary>
        /// Returns the GetInitializationData result as text, or an empty string when the program is
        /// null or the command yields null. The result is logged in either case.
        /// </summary>
        public async Task<string> GetRawDFSDataAsync(EarSide side)
        {
            IProgramWrapper dfsProgram = this.DevicePrograms.CreateProgram(side,
                Common.ProgramWrapperType.DfsInitialization);

            string rawDfsData = string.Empty;
            if (dfsProgram != null)
            {
                // With ConfigureAwait(false), the logging and return that follow may run without
                // the captured context.
                rawDfsData =
                    (await dfsProgram.ExecuteCommandAsync(
                            "DfsInitialization.GetInitializationData")
                        .ConfigureAwait(false))?.ToString() ?? string.Empty;
            }

            // Called even when dfsProgram is null. LogDFSData then logs only the title and the raw
            // data, because its cast yields null.
            LogDFSData(dfsProgram, rawDfsData,
                $"DFSData:: GetRawDFSData for {side}");

            return rawDfsData;
        }

        /// <summary>
        /// Returns the text form of the LogString command result.
        /// </summary>
        public async Task<string> GetDFSLogDataAsync(EarSide side)
        {
            IProgramWrapper dfsProgram = this.DevicePrograms
                .CreateProgram(side,
                    Common.ProgramWrapperType.DfsInitialization);

            object log =
                (await dfsProgram.ExecuteCommandAsync(
                    "DfsInitialization.LogString"));
            return log.ToString();
        }

        /// <summary>
        /// Nothing happens when the session has no HearingInstrument for the side. Otherwise the
        /// data is always written offline, and it is committed to the device only when the side is
        /// connected and not in DFU mode. For example, a normally connected Left gets
        /// SetInitializationData and then CommitDfsInit, while a Left in DFU mode gets only the
        /// offline write and is logged as Mode=DFU.
        /// </summary>
        public async Task SetDFSDataAsync(EarSide side, string rawDfsData)
        {
            IProgramWrapper dfsProgram = this.DevicePrograms
                .CreateProgram(side,
                    Common.ProgramWrapperType.DfsInitialization);

            HearingInstrument hi = this.DeviceSession.GetHearingInstrument(side);

            if (hi != null)
            {
                // The DFU state is read before the offline write, so the same value decides the
                // commit and the logged mode.
                EarSide connectedSideInDfu = DeviceConnect.GetConnectedDeviceInDFUModeSide();
                bool isInDFUMode = connectedSideInDfu.ContainsSide(side);

                await dfsProgram.ExecuteCommandOffline(
                        "DfsInitialization.SetInitializationData", rawDfsData)
                    .ConfigureAwait(false);
                
                if (DeviceConnect.IsConnected(side) && !isInDFUMode)
                {
                    await dfsProgram.ExecuteCommandAsync(
                            "DfsInitialization.CommitDfsInit", hi)
                        .ConfigureAwait(false);
                }

                string mode = isInDFUMode ? "DFU" : "Normal";

                LogDFSData(dfsProgram, rawDfsData,
                    $"DFSData:: SetDFSData for {side} Mode={mode}");
            }
        }

        /// <summary>
        /// Reads the log file name through the InternalDfsInitialization.LogFileName command;
        /// CalibrateDFSAsync sets a property of the same name.
        /// </summary>
        public async Task<string> GetDFSLogFileNameAsync(EarSide side)
        {
            IProgramWrapper dfsProgram = this.DevicePrograms
                .CreateProgram(side,
                    Common.ProgramWrapperType.DfsInitialization);
            object logFileName =
                await dfsProgram
                    .ExecuteCommandAsync(
                        "InternalDfsInitialization.LogFileName");
            return logFileName.ToString();
        }

        /// <summary>
        /// Uses the existing DFS program from GetDFSProgram rather than creating one. The method
        /// silently does nothing when the side is not connected or no such program exists.
        /// </summary>
        public async Task ClearDFSAsync(EarSide side)
        {
            EarSide connectedSide = this.DeviceConnect.ConnectedSide;
            if (connectedSide.ContainsSide(side))
            {
                IProgramWrapper dfsProgram =
                    this.DevicePrograms.GetDFSProgram(side);
                if (dfsProgram != null)
                {
                    HearingInstrument hi =
                        this.DeviceSession.GetHearingInstrument(side);
                    await
                        dfsProgram.ExecuteCommandAsync(
                            "DfsInitialization.ResetInitData", hi);
                }
            }
        }

        /// <summary>
        /// The flag is set before AbortInitialization is sent, so a calibration still awaiting
        /// program start sees it. The flag stays unchanged when the side is not connected or has no
        /// DFS program.
        /// </summary>
        public async Task AbortDFSAsync(EarSide side)
        {
            EarSide connectedSide = this.DeviceConnect.ConnectedSide;
            if (connectedSide.ContainsSide(side))
            {
                IProgramWrapper dfsProgram =
                    this.DevicePrograms.GetDFSProgram(side);
                if (dfsProgram != null)
                {
                    _IsAborted = true;
                    CyveZoLogger.Instance.Log(
                        $"DFSCalibration:: Abort calibration for {side}",
                        XPlatform.Logging.Interfaces.Category.Information);

                    await
                        dfsProgram.ExecuteCommandAsync(
                            "DfsInitialization.AbortInitialization");
                }
            }
        }

        public async Task UpdateTelDFSDataAsync(EarSide side)
        {
            IProgramWrapper dfsProgram = this.DevicePrograms
                .CreateProgram(side,
                    Common.ProgramWrapperType.DfsInitialization);

            // Guarded by CommandExist, so a program without the telecoil command is left
            // untouched.
            if (dfsProgram.CommandExist("DfsInitialization.UpdateTelecoilDfsData"))
            {
                HearingInstrument hi = this.DeviceSession.GetHearingInstrument(side);
                await dfsProgram.ExecuteCommandAsync(
                    "DfsInitialization.UpdateTelecoilDfsData", hi);
            }
        }

        /// <summary>
        /// Runs synchronously. It returns null when the program is null, lacks the property, or
        /// holds a value that is not a Curve. Otherwise the value is converted to a gain domain
        /// curve at soft input level.
        /// </summary>
        public DomainCurve GetMaximumAllowedCalibrationCurve(EarSide side)
        {
            DomainCurve curve = null;
            IProgramWrapper dfsProgram = this.DevicePrograms
                .CreateProgram(side,
                    Common.ProgramWrapperType.DfsInitialization);
            if (dfsProgram != null &&
                dfsProgram.PropertyExist(
                    "DfsInitialization.MaxAllowableCalibrationCurve"))
            {
                Curve ratatoskCurve =
                    dfsProgram
                        .GetProperty(
                            "DfsInitialization.MaxAllowableCalibrationCurve")
                        .Get() as Curve;
                if (ratatoskCurve != null)
                {
                    curve = this.DeviceGains.CreateDomainCurveFromRatatoskCurve(
                        ratatoskCurve, CurveType.Gain, InputLevel.Soft, true);
                }
            }

            return curve;
        }

        /// <summary>
        /// The HearingInstrument is looked up by the program's own Side. The result is null when
        /// the program is null or the session has no instrument for that side.
        /// </summary>
        public async Task<object> GetDFSInitializationProgressAsync(
            IProgramWrapper dfsProgram)
        {
            object result = null;
            if (dfsProgram != null)
            {
                HearingInstrument hi =
                    this.DeviceSession.GetHearingInstrument(dfsProgram.Side);
                if (hi != null)
                {
                    result = await dfsProgram.ExecuteCommandAsync(
                        "DfsInitialization.InitializationProgress", hi);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the SoundProcessing program, not the DFS program. The result is true only when
        /// its MaximumStableGain value is a Curve after an offline synchronization. A null
        /// DevicePrograms or a missing program returns false without synchronizing.
        /// </summary>
        public async Task<bool> DoesHIHaveDFS(EarSide side)
        {
            ProgramWrapper program =
                this.DevicePrograms?.GetProgram(side,
                    (int)Common.ProgramWrapperType.SoundProcessing) as ProgramWrapper;

            Curve maxStableGain = null;

            if (program != null)
            {
                // Awaited before the property read, so the read happens only after synchronization
                // completes.
                await this.DevicePrograms.SynchronizeOffline();
                maxStableGain =
                    program.GetProperty("MaximumStableGain").Get() as Curve;
            }

            return maxStableGain != null;
        }

        /// <summary>
        /// Nothing is released; the class declares no disposable fields.
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// Builds one multi-line trace message: the title, the raw data, then any stable-gain
        /// values found. A DfsInitData entry takes precedence; its calibration type decides the
        /// fields, with Dooku1 giving Omni and Dual, and Dooku2 and Dooku3 adding Mie. Without that
        /// entry, flat keys are read one by one.
        /// </summary>
        void LogDFSData(IProgramWrapper dfsProgram, string rawDfsData, string logTitle)
        {
            try
            {
                System.Text.StringBuilder logDfsSB = new System.Text.StringBuilder(logTitle);
                logDfsSB.Append($"{Environment.NewLine}RawDfsData={rawDfsData}");

                // The cast gives null for a wrapper of another type, and the ?. chain then skips
                // all gain values.
                var program = dfsProgram as ProgramWrapper;
                if (program?.Program?.Blackboard?.Properties != null)
                {
                    if (program.Program.Blackboard.Properties.ContainsKey("DfsInitData"))
                    {
                        object dfsInitData = program.Program.Blackboard.Properties["DfsInitData"].Value;

                        // A DfsInitData value of any other type adds no gain lines, yet the
                        // message is still logged.
                        if (dfsInitData is CyveZo.Algorithm.Dooku1.DfsCalibration)
                        {
                            CyveZo.Algorithm.Dooku1.DfsCalibration dfsCalibration = dfsInitData as CyveZo.Algorithm.Dooku1.DfsCalibration;
                            if (dfsCalibration != null)
                            {
                                logDfsSB.Append($"{Environment.NewLine}MaximumStableGainOmni={dfsCalibration.MaximumStableGainOmni}");
                                logDfsSB.Append($"{Environment.NewLine}MaximumStableGainDual={dfsCalibration.MaximumStableGainDual}");
                            }
                        }
                        else if (dfsInitData is CyveZo.Algorithm.Dooku2.DfsCalibration)
                        {
                            CyveZo.Algorithm.Dooku2.DfsCalibration dfsCalibration = dfsInitData as global::CyveZo.Algorithm.Dooku2.DfsCalibration;
                            if (dfsCalibration != null)
                            {
                                logDfsSB.Append($"{Environment.NewLine}MaximumStableGainOmni={dfsCalibration.MaximumStableGainOmni}");
                                logDfsSB.Append($"{Environment.NewLine}MaximumStableGainDual={dfsCalibration.MaximumStableGainDual}");
                                logDfsSB.Append($"{Environment.NewLine}MaximumStableGainMie={dfsCalibration.MaximumStableGainMie}");
                            }
                        }
                        else if (dfsInitData is CyveZo.Algorithm.Dooku3.DfsCalibration)
                        {
                            CyveZo.Algorithm.Dooku3.DfsCalibration dfsCalibration = dfsInitData as global::CyveZo.Algorithm.Dooku3.DfsCalibration;
                            if (dfsCalibration != null)
                            {
                                logDfsSB.Append($"{Environment.NewLine}MaximumStableGainOmni={dfsCalibration.MaximumStableGainOmni}");
                                logDfsSB.Append($"{Environment.NewLine}MaximumStableGainDual={dfsCalibration.MaximumStableGainDual}");
                                logDfsSB.Append($"{Environment.NewLine}MaximumStableGainMie={dfsCalibration.MaximumStableGainMie}");
                            }
                        }
                    }
                    else
                    {
                        // Each flat key is checked separately. For example, a blackboard with only
                        // the Omni and TC keys adds two lines. The interpolated text is the
                        // blackboard entry itself, not its Value.
                        if (program.Program.Blackboard.Properties.ContainsKey("DfsInitData.MaximumStableGainOmni"))
                        {
                            logDfsSB.Append($"{Environment.NewLine}MaximumStableGainOmni={program?.Program.Blackboard.Properties["DfsInitData.MaximumStableGainOmni"]}");
                        }

                        if (program.Program.Blackboard.Properties.ContainsKey("DfsInitData.MaximumStableGainDual"))
                        {
                            logDfsSB.Append($"{Environment.NewLine}MaximumStableGainDual={program?.Program.Blackboard.Properties["DfsInitData.MaximumStableGainDual"]}");
                        }

                        if (program.Program.Blackboard.Properties.ContainsKey("DfsInitData.MaximumStableGainTC"))
                        {
                            logDfsSB.Append($"{Environment.NewLine}MaximumStableGainTC={program?.Program.Blackboard.Properties["DfsInitData.MaximumStableGainTC"]}");
                        }
                    }
                }

                // Logged once, after all parts are appended, under the OpenRatatoskTrace category.
                CyveZoLogger.Instance.Log(logDfsSB.ToString(), XPlatform.Logging.Interfaces.Category.OpenRatatoskTrace);
            }
            catch(Exception exc)
            {
                // The exception is logged and not rethrown, so a tracing failure does not fail the
                // data read or write that called this method.
                CyveZoLogger.Instance.LogException(exc);
            }
        }
    }
}
