using PrileNor;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Common
{
	/// <summary>
	/// The listener's hook onto the IMC client: it takes each data packet the client raises until it stops listening.
	/// </summary>
	internal partial class SweepListener
	{
		internal SweepListener(IMCClientCtrl imcClient) : base(imcClient)
		{
			_Data = new SweepData();
			ImcClient.ServerDataReady += DataReady;
		}

		internal override void StopListening()
		{
			ImcClient.ServerDataReady -= DataReady;
		}

		internal override MeasurementData GetLeftData()
		{
			return _Data;
		}

		internal override MeasurementData GetRightData()
		{
			return SweepData.Null;
		}
	}
}
