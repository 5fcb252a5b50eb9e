// Stand-in for the REM equipment behind the IMC client control (PrileNor's IMCClientCtrl): the real-ear
// measurement module a Noah host launches and forwards IMC commands to, with its probe microphone in the
// ear. It keeps what the commands set (protocol, module option, measurement, signal type and level) and,
// on a start, measures the ear it is given: for each frequency of the side's unaided or aided gains it
// raises a data packet (frequency, input and output level in tenths of a dB, three little-endian Int16),
// then the end-of-measurement packet; a calibration sweeps the probe tube (output equal to input) and
// ends with the end-of-sweep packet. The status query always answers ready (0).
using System;
using System.Collections.Generic;
using PrileNor;

namespace ImcRemEquipment
{
    public class ImcRemEquipment : IMCClientCtrl
    {
        private const int GetStatusListIndex = 3, SetProtocolNumber = 1, ShowModule = 2, GetMeasurementTypes = 21,
            SetSignalLevel = 33, SetSignalType = 34, SetMeasurement = 37, StartCalibration = 48,
            StartMeasurement = 49, StopMeasurement = 50, StoreData = 51;
        private const short EndFrequency = -32767;

        public ImcRemEquipment(int measurementTypes)
        {
            MeasurementTypes = measurementTypes;
        }

        public int MeasurementTypes { get; }
        /// <summary>The ears' gains (dB by frequency) the probe measures without and with the instrument.</summary>
        public IDictionary<int, double> LeftUnaided { get; } = new SortedDictionary<int, double>();
        public IDictionary<int, double> LeftAided { get; } = new SortedDictionary<int, double>();
        public IDictionary<int, double> RightUnaided { get; } = new SortedDictionary<int, double>();
        public IDictionary<int, double> RightAided { get; } = new SortedDictionary<int, double>();

        public int ProtocolNumber { get; private set; }
        public int ModuleOption { get; private set; }
        public int Measurement { get; private set; }
        public int SignalType { get; private set; }
        public int SignalLevel { get; private set; } = 650;
        public bool IsMeasuring { get; private set; }
        public int StoredCount { get; private set; }

        public event IMCClientEvents_ServerDataReadyEventHandler ServerDataReady;
        public event IMCClientEvents_IMCServerReadyEventHandler IMCServerReady;

        public void IMCCmd(int CommandID, int lParam, ref object pvData, ref int pResult)
        {
            switch (CommandID)
            {
                case GetStatusListIndex: pResult = 0; break;
                case SetProtocolNumber: ProtocolNumber = lParam; break;
                case ShowModule: ModuleOption = lParam; break;
                case GetMeasurementTypes: pResult = MeasurementTypes; break;
                case SetSignalLevel: SignalLevel = lParam; pResult = lParam; break;
                case SetSignalType: SignalType = lParam; pResult = lParam; break;
                case SetMeasurement: Measurement = lParam; break;
                case StartCalibration: Sweep(); pResult = 1; break;
                case StartMeasurement: Measure(); pResult = 1; break;
                case StopMeasurement: IsMeasuring = false; break;
                case StoreData: StoredCount++; pResult = 1; break;
            }
        }

        public void GetClientPtr(out object pDispClient)
        {
            pDispClient = null;
        }

        public void LaunchIMC(object pDispModuleServer, string bstrServerName)
        {
            IMCServerReady?.Invoke();
        }

        public void StopServer()
        {
            IsMeasuring = false;
        }

        /// <summary>
        /// The measurement codes: unaided left 1, right 2; aided left 3, right 4; both ears unaided 259, aided 260
        /// (left first, then right).
        /// </summary>
        private void Measure()
        {
            IsMeasuring = true;
            bool aided = Measurement == 3 || Measurement == 4 || Measurement == 260;
            if (Measurement != 2 && Measurement != 4)
                Send(aided ? LeftAided : LeftUnaided);
            if (Measurement != 1 && Measurement != 3)
                Send(aided ? RightAided : RightUnaided);
            Raise(EndFrequency, 1, 1);
        }

        private void Sweep()
        {
            IsMeasuring = true;
            foreach (var frequency in LeftUnaided.Keys)
                Raise((short)frequency, (short)SignalLevel, (short)SignalLevel);
            Raise(EndFrequency, 2, 2);
        }

        private void Send(IDictionary<int, double> gains)
        {
            foreach (var gain in gains)
                Raise((short)gain.Key, (short)SignalLevel, (short)(SignalLevel + Math.Round(gain.Value * 10)));
        }

        private void Raise(short frequency, short input, short output)
        {
            if (!IsMeasuring)
                return;
            var packet = new byte[6];
            BitConverter.GetBytes(frequency).CopyTo(packet, 0);
            BitConverter.GetBytes(input).CopyTo(packet, 2);
            BitConverter.GetBytes(output).CopyTo(packet, 4);
            ServerDataReady?.Invoke(packet);
        }
    }
}
