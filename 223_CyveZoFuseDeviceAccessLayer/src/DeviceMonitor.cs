using System;
using System.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Fuse.DeviceAccessLayer
{
    /// <summary>
    /// Polls a connected instrument's side: the connection through
    /// the channel's own check, the signal strength through the fitting dongle. The results are posted
    /// to the synchronization context given; a change of connection state is reported, as is each
    /// signal strength read. This version's channel reports no battery state, so the battery check
    /// raises nothing.
    /// </summary>
    internal sealed class DeviceMonitor : IDeviceMonitor
    {
        private readonly EarSide _Side;
        private readonly CommunicationDevice _Device;
        private readonly SynchronizationContext _Context;
        private Timer _ConnectionTimer;
        private Timer _SignalStrengthTimer;
        private bool _ConnectionPaused;
        private bool? _IsConnected;

        public DeviceMonitor(EarSide side, CommunicationDevice device, RatatoskProduct product, SynchronizationContext context)
        {
            _Side = side;
            _Device = device;
            _Context = context;
        }

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;
        public event EventHandler<BatteryStatusEventArgs> BatteryStatus;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<SignalStrengthEventArgs> SignalStrengthStatus;

        public int SignalStrength { get; private set; }

        public void Start(short connectionInterval, short batteryInterval, short wirelessStrengthInterval = 1000)
        {
            Stop();
            _ConnectionTimer = new Timer(_ => CheckConnection(), null, connectionInterval, connectionInterval);
            if (_Device is FittingDongle)
            {
                _SignalStrengthTimer = new Timer(_ => CheckSignalStrength(), null, wirelessStrengthInterval, wirelessStrengthInterval);
            }
        }

        public void Stop()
        {
            _ConnectionTimer?.Dispose();
            _ConnectionTimer = null;
            _SignalStrengthTimer?.Dispose();
            _SignalStrengthTimer = null;
        }

        public void PauseConnectionMonitoring() { _ConnectionPaused = true; }
        public void ResumeConnectionMonitoring() { _ConnectionPaused = false; }
        public void PauseBatteryMonitoring() { }
        public void ResumeBatteryMonitoring() { }

        private Side RatatoskSide => _Side == EarSide.RIGHT_EAR ? Side.Right : Side.Left;

        private void CheckConnection()
        {
            if (_ConnectionPaused)
                return;
            try
            {
                bool isConnected = Channel.CreateChannel(_Device, RatatoskSide).CheckConnection();
                if (_IsConnected != isConnected)
                {
                    _IsConnected = isConnected;
                    Post(() => ConnectionStatus?.Invoke(this, new ConnectionStatusEventArgs(_Side, isConnected)));
                }
            }
            catch (Exception ex)
            {
                Post(() => Error?.Invoke(this, new ErrorEventArgs(ex)));
            }
        }

        private void CheckSignalStrength()
        {
            try
            {
                SignalStrength = (int)((FittingDongle)_Device).GetSignalStrength()[RatatoskSide].NormalizedSignalStrength;
                int signalStrength = SignalStrength;
                Post(() => SignalStrengthStatus?.Invoke(this, new SignalStrengthEventArgs(_Side, signalStrength)));
            }
            catch (Exception ex)
            {
                Post(() => Error?.Invoke(this, new ErrorEventArgs(ex)));
            }
        }

        private void Post(Action raise)
        {
            if (_Context != null)
                _Context.Post(_ => raise(), null);
            else
                raise();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
