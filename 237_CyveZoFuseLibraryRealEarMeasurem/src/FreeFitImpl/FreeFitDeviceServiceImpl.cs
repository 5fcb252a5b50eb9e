using System;
using PrileNor;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.RealEarMeasurement.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.FreeFitImpl
{
	internal class FreeFitDeviceServiceImpl : IRemDeviceService
	{
		private readonly IMCClientCtrl _Client;
		private readonly ArgumentValidator _Validator = new ArgumentValidator();
		private ImcDataListener _Listener;
		private readonly ICommandSequenceProvider _SequenceProvider;

		public ICalibrationDao CalibrationDao { get; set; }
		public RemDeviceID RemDevice
		{
			get { return RemDeviceID.AuricalFreeFit; }
			private set { }
		}

		/// <summary>
		/// With no listener this reports left, matching the default of the listeners.
		/// </summary>
		public bool IsLeftSideMeasurement { get { return _Listener == null || _Listener.IsLeftSideMeasurement; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="FreeFitDeviceServiceImpl"/> class.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="provider">The provider.</param>
		/// <param name="listener">The listener.</param>
		public FreeFitDeviceServiceImpl(IMCClientCtrl client, ICommandSequenceProvider provider, ImcDataListener listener)
		{
			_Validator.VerifyNonNull(listener);
			_Validator.VerifyNonNull(client);
			_Validator.VerifyNonNull(provider);

			_Client = client;
			_SequenceProvider = provider;
			_Listener = listener;
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		/// <param name="side"></param>
		/// <returns></returns>
		public RemDevice Initialize(EarSide side)
		{
			VerifyOrThrow();
			_SequenceProvider.Side = side;
			return new RemDevice
			{
				DriverType = RemDriverType.FreeFitAurical
			};
		}

        /// <summary>
        /// Performs the measurement.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="level">The level.</param>
        /// <param name="uncomfortableLevel">The uncomfortable level.</param>
        /// <returns></returns>
        public RemOperationResult PerformMeasurement(MeasurementMode mode, int level, int uncomfortableLevel)
        {
            VerifyOrThrow();
            // UpdateState stops the current listener and returns a new one, or null for None; a
            // null then makes the next VerifyOrThrow call fail.
            _Listener = _Listener.UpdateState(mode);
            // Level must be set before the sequence is fetched so the sequence is built with it;
            // uncomfortableLevel is not used.
            _SequenceProvider.SignalLevel = level;
            return _SequenceProvider.GetMeasurementSequence(mode).ExecuteAll(_Client);
        }

        /// <summary>
        /// Performs the measurement.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="level">The level.</param>
        /// <param name="uncomfortableLevel">The uncomfortable level.</param>
        /// <param name="side">The ear side path.</param>
        /// <returns></returns>
        public RemOperationResult PerformMeasurement(MeasurementMode mode, int level, int uncomfortableLevel, EarSide side)
        {
            VerifyOrThrow();
            _Listener = _Listener.UpdateState(mode);
            _SequenceProvider.SignalLevel = level;
            // Side is updated before the sequence is built so the commands target the requested
            // ear.
            _SequenceProvider.Side = side;
            return _SequenceProvider.GetMeasurementSequence(mode).ExecuteAll(_Client);
        }

        /// <summary>
        /// Stops the measuring.
        /// </summary>
        /// <returns></returns>
        public RemOperationResult StopMeasuring()
		{
			VerifyOrThrow();
			// The terminate commands run first and the listener is stopped afterwards; the result
			// reflects only the command execution.
			var result = _SequenceProvider.GetTerminateSequence().ExecuteAll(_Client);
			if (_Listener != null)
				_Listener.StopListening();
			return result;
		}

		/// <summary>
		/// Gets the measurement.
		/// </summary>
		/// <param name="mode">The mode.</param>
		/// <returns></returns>
		public MeasurementData GetMeasurementData(MeasurementMode mode)
		{
			VerifyOrThrow();
			var data = _Listener.GetData();
			// A finished result also stops the listener, so it receives no further data until the
			// next PerformMeasurement creates a new one.
			if (data.IsFinished())
				_Listener.StopListening();

			return data;
		}

        /// <summary>
        /// Gets the left measurement.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        public MeasurementData GetLeftMeasurementData(MeasurementMode mode)
	    {
            VerifyOrThrow();
            var data = _Listener.GetLeftData();
            if (data.IsFinished())
                _Listener.StopListening();

            return data;
        }

        /// <summary>
        /// Gets the right measurement.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        public MeasurementData GetRightMeasurementData(MeasurementMode mode)
        {
            VerifyOrThrow();
            var data = _Listener.GetRightData();
            if (data.IsFinished())
                _Listener.StopListening();

            return data;
        }

        /// <summary>
        /// Gets the last error.
        /// </summary>
        /// <returns></returns>
        public RemError GetLastError()
		{
			return new RemError();
		}

		/// <summary>
		/// Gets the saved calibration.
		/// </summary>
		/// <returns></returns>
		public MeasurementData GetSavedData()
		{
			// Returns an empty SweepData only as a marker that a calibration exists; none of its
			// values are loaded.
			if (CalibrationDao != null && !CalibrationDao.GetMeasurement().IsNullObject)
				return new SweepData();

			return SweepData.Null;
		}

		/// <summary>
		/// Releases the resources.
		/// </summary>
		/// <returns></returns>
		public RemOperationResult ReleaseResources()
		{
			// nothing to do here
			return RemOperationResult.SuccessOrReady;
		}

		/// <summary>
		/// Saves the calibration.
		/// </summary>
		public void SaveCalibration()
		{
			return;
		}

		/// <summary>
		/// Saves the calibration.
		/// </summary>
		/// <param name="data">The finished sweep data.</param>
		public void SaveCalibration(MeasurementData data)
		{
			return;
		}
        
		/// <summary>
		/// Sets the probe.
		/// </summary>
		/// <param name="probe">The probe.</param>
		public void SetProbe(int probe)
		{
		}

		/// <summary>
		/// Sets the type of the output.
		/// </summary>
		/// <param name="outputType">Type of the output.</param>
		public void SetOutputType(OutputPort outputType)
		{
		}

		/// <summary>
		/// Sets the probe configuration.
		/// </summary>
		/// <param name="config">The configuration.</param>
		public void SetProbeConfiguration(ProbeConfiguration config)
		{
		}

		/// <summary>
		/// Gets the measurement types.
		/// </summary>
		/// <returns></returns>
		public int GetMeasurementTypes()
		{
			// Stays 0 when there is no client; otherwise it is filled by IMC command 21 through
			// the ref argument.
			int types = 0;
			if (_Client != null)
			{
				object supported = new object();
				_Client.IMCCmd(21, 0, ref supported, ref types);
			}
			return types;
		}

		private void VerifyOrThrow()
		{
			_Validator.VerifyNonNull(_Client);
			_Validator.VerifyNonNull(_SequenceProvider);
			_Validator.VerifyNonNull(_Listener);
		}
	}
}
