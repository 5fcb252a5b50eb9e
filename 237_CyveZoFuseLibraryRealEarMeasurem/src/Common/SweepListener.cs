using System;
using System.Linq;
using PrileNor;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Common
{
    /// <summary>
    /// Behavior for listening for Sweep sounds while measuring
    /// </summary>
    internal partial class SweepListener : ImcDataListener
	{
		private readonly SweepData _Data;


		public override bool IsLeftSideMeasurement
		{
			get
			{
				// A sweep is always reported as left.
				return true;
			}
		}

        /// <summary>
        /// Unlike FourierListener, malformed packets are ignored here and do not end the
        /// measurement.
        /// </summary>
        internal override void DataReady(object data)
		{
			var bytes = data as byte[];
			if (bytes == null || bytes.Count() != 6)
				return;

			if (IsEndOfSweep(bytes) || IsEndOfMeasurement(bytes))
			{
				_Data.Status = PublicApi.Enums.MeasurementStatus.StoppedEnd;
				return;
			}
            // Raw needs to be set also because the IMC can send EndOfDataOrSweep when setting Smooth thus we can never actually return a full set of data.
			var curve = _Data.Raw.GetMeasurements();
			var index = Measurement.CalculateIndexForFrequency(GetFrequency(bytes));
			// Indexes outside the curve are dropped, but the curve is still reassigned below.
			if (index >= 0 && index < curve.Length)
				curve[index] = GetOutput(bytes);

			_Data.Raw = _Data.Smooth = new Measurement(curve);
		}

		internal override MeasurementData GetData()
		{
			return _Data;
		}
    }
}
