/*
 * Decodes six-byte IMC packets from a Fourier or insertion measurement into three curves: one
 * combined curve, one for the left side and one for the right. DataReady either closes out all
 * three curves on a malformed packet or an end marker, or passes the packet to UpdateCachedData.
 * UpdateCachedData writes output minus input at the frequency's index. The side flag flips
 * whenever the frequency falls below the last one seen, and callers read the results through
 * GetData, GetLeftData and GetRightData.
 */
using System;
using System.Linq;
using PrileNor;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Common
{
	internal partial class FourierListener : ImcDataListener
	{
		private const int BYTE_COUNT = 6;
		/// <summary>
		/// This is the frequency of the last packet written; a lower frequency in the next packet
		/// marks the start of the other side's pass.
		/// </summary>
		private int _LastFrequency;
		private bool _IsLeftSideMeasurement;
		private readonly FourierData _Data;
		private readonly FourierData _LeftData;
		private readonly FourierData _RightData;

		public override bool IsLeftSideMeasurement
		{
			get { return _IsLeftSideMeasurement; }
		}

		internal override MeasurementData GetLeftData()
		{
			return _LeftData;
		}

		internal override MeasurementData GetRightData()
		{
			return _RightData;
		}

		internal override void DataReady(object data)
		{
			Validator.VerifyNonNull(_Data);
			var bytes = data as byte[];
			// Anything that is not a six-byte array counts as the end, as does the
			// end-of-measurement marker.
			if (bytes == null || bytes.Count() != BYTE_COUNT || IsEndOfMeasurement(bytes))
			{
				// we process these result objects with a TBI that may be attached to
				// the _Data object thus we shouldn't re-constitute it here.
				_Data.Status = PublicApi.Enums.MeasurementStatus.StoppedEnd;
				_Data.RecordsDone = 161;
				_LeftData.Status = PublicApi.Enums.MeasurementStatus.StoppedEnd;
				_LeftData.RecordsDone = 161;
				_RightData.Status = PublicApi.Enums.MeasurementStatus.StoppedEnd;
				_RightData.RecordsDone = 161;
				// The side goes back to left and the last frequency back to 0, so a later packet
				// with a non-negative frequency starts on the left curve without toggling.
				_IsLeftSideMeasurement = true;
				_LastFrequency = 0;
			}
			else
			{
				UpdateCachedData(bytes);
			}
		}

		internal override MeasurementData GetData()
		{
			return _Data;
		}

		private void UpdateCachedData(byte[] bytes)
		{
			Validator.VerifyNonNull(bytes);
			Validator.VerifyNonNull(_Data);
			Validator.VerifyNonNull(_Data.Raw);

			var frequency = GetFrequency(bytes);
			// The stored level is relative to the input; for example, output 900 and input 650
			// store 250.
			var output = GetOutput(bytes) - GetInput(bytes);

			// check for end of measurement indicator but don't change properties
			if (frequency == EndOfMeasurementFrequency)
				return;

			// the measured side switches whenever the frequency drops below the last one we've seen
			if (frequency < _LastFrequency)
				_IsLeftSideMeasurement = !_IsLeftSideMeasurement;

			_LastFrequency = frequency;

			var curves = _Data.Raw.GetMeasurements();
			int[] curve = null;

			if (_IsLeftSideMeasurement)
			{
				curve = _LeftData.Raw.GetMeasurements();
			}
			else
			{
				curve = _RightData.Raw.GetMeasurements();
			}

			var index = Measurement.CalculateIndexForFrequency(frequency);

			curves[index] = output;
			curve[index] = output;
			// New Measurement objects are assigned instead of only changing the arrays, and Raw
			// and Smooth both receive the same new instance.
			_Data.Raw = _Data.Smooth = new Measurement(curves);
			if (_IsLeftSideMeasurement)
			{
				_LeftData.Raw = _LeftData.Smooth = new Measurement(curve);
			}
			else
			{
				_RightData.Raw = _RightData.Smooth = new Measurement(curve);
			}
		}
	}

}
