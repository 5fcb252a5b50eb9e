// Stand-in for the REM equipment behind a measurement module's IMC2 server (the real-ear measurement module the
// office system launches for a module that speaks IMC protocol 2), with its probe microphone in the ear. It keeps
// what the commands set (protocol, measurement mode, conditions) and answers the IMC2 commands
// (Privevex.IMC2.DataDefinitions' command numbers): a system preparation reports the server ready; a start measures
// the side the conditions name (unaided or aided gains by frequency, left then right for both ears), sending one
// data packet a side and the end of the measurement; a probe-tube calibration sweeps the tube (output equal to input)
// and reports its end. Its data go out serialized, as the office system sends them (SharedLib.Helpers reads them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privevex.IMC2.DataDefinitions;
using SharedLib.Helpers;
using SharedLib.Models;

namespace ModuleApiProxyLib
{
    public class ImcRemServer
    {
        /// <summary>The ears' gains (dB by frequency) the probe measures without and with the instrument.</summary>
        public IDictionary<int, double> LeftUnaided { get; } = new SortedDictionary<int, double>();
        public IDictionary<int, double> LeftAided { get; } = new SortedDictionary<int, double>();
        public IDictionary<int, double> RightUnaided { get; } = new SortedDictionary<int, double>();
        public IDictionary<int, double> RightAided { get; } = new SortedDictionary<int, double>();

        public int ProtocolNumber { get; private set; }
        public int MeasurementMode { get; private set; }
        public MeasurementConditions Conditions { get; private set; }
        public bool IsMeasuring { get; private set; }
        public int StoredCount { get; private set; }
        public TimeSpan SweepTime { get; set; } = TimeSpan.FromMilliseconds(100);

        /// <summary>A notification the server sends through the office system.</summary>
        internal event Action<NotifyEventArgs> Notify;

        internal IMCServerCommand Execute(IMCServerCommand command)
        {
            var result = IMC2RetParam.OcerOk;
            switch ((IMCCommandEnum)command.CommandID)
            {
                case IMCCommandEnum.oc_SetProtocolNo: ProtocolNumber = command.Info; break;
                case IMCCommandEnum.ic_MeasurementMode: MeasurementMode = command.Info; break;
                case IMCCommandEnum.ic_SetMeasurementConditions: Conditions = (MeasurementConditions)command.Data; break;
                case IMCCommandEnum.ic_GetCSignals:
                    command.Data = new SignalProperties
                    {
                        Properties = new[] { new SignalProperty { SignalType = TSignalType.SpeechNoise, SignalName = "Speech noise", LevelSplMin = 40, LevelSplMax = 90 } }
                    };
                    break;
                case IMCCommandEnum.ic_PrepareSystem:
                    // The system reports itself ready once prepared, after the command is answered.
                    Task.Delay(SweepTime).ContinueWith(_ => Send(NotificationType.IMCServerReady, null));
                    break;
                case IMCCommandEnum.ic_ProbeCalibration:
                    if (IsMeasuring) { result = IMC2RetParam.OcerRunning; break; }
                    IsMeasuring = true;
                    var side = ((ProbeCalibration)command.Data).Side;
                    Task.Run(() => Sweep(side));
                    break;
                case IMCCommandEnum.ic_StartMeasurement:
                    if (IsMeasuring) { result = IMC2RetParam.OcerRunning; break; }
                    IsMeasuring = true;
                    Task.Run(Measure);
                    break;
                case IMCCommandEnum.ic_StopMeasurement: IsMeasuring = false; break;
                case IMCCommandEnum.ic_StoreData: StoredCount++; break;
                case IMCCommandEnum.ic_SetTargetCurve:
                case IMCCommandEnum.ic_ClrCurve:
                case IMCCommandEnum.ic_ShowSide:
                case IMCCommandEnum.oc_ShowModule:
                case IMCCommandEnum.ic_Comment:
                case IMCCommandEnum.ic_PerformInSituCalibration:
                case IMCCommandEnum.ic_SuppressInSituCalibration:
                    break;
                default: result = IMC2RetParam.OcerNotSupported; break;
            }
            command.Result = (int)result;
            return command;
        }

        /// <summary>
        /// The measurement runs after the command is answered, a sweep taking SweepTime: both ears are swept at once.
        /// </summary>
        private async Task Measure()
        {
            await Task.Delay(SweepTime);
            var side = Conditions.Side;
            bool aided = Conditions.MeasurementIdentification == TMeasurementIdentification.AidedResponse;
            if (side != TSide.Right)
                SendPoints(TSide.Left, aided ? LeftAided : LeftUnaided, DataReadyType.SweepEnded);
            if (side != TSide.Left)
                SendPoints(TSide.Right, aided ? RightAided : RightUnaided, DataReadyType.SweepEnded);
            await Task.Delay(SweepTime);
            if (IsMeasuring)
                SendDataReady(new DataReady { Status = DataReadyType.MeasurementEnded, Side = side });
            IsMeasuring = false;
        }

        private async Task Sweep(TSide side)
        {
            await Task.Delay(SweepTime);
            SendPoints(side, (side == TSide.Right ? RightUnaided : LeftUnaided).ToDictionary(p => p.Key, p => 0d), DataReadyType.SweepEnded);
            await Task.Delay(SweepTime);
            if (IsMeasuring)
                SendDataReady(new DataReady { Status = DataReadyType.PropeCalibrationEnded, Side = side });
            IsMeasuring = false;
        }

        private void SendPoints(TSide side, IDictionary<int, double> gains, DataReadyType status)
        {
            if (!IsMeasuring)
                return;
            var level = Conditions.SignalLevel;
            SendDataReady(new DataReady
            {
                Status = status,
                Side = side,
                Data = gains.Select(g => new MeasurementPoint { Frequency = g.Key, Input = level, Output = level + (decimal)g.Value, Status = TPointStatus.Normal }).ToList()
            });
        }

        private void SendDataReady(DataReady data) => Send(NotificationType.IMCDataReady, data);

        private void Send(NotificationType type, object data) =>
            Notify?.Invoke(new NotifyEventArgs { Notification = type, CmdData = data == null ? null : ImcDataSerializer.Serialize(data) });
    }
}
