using PrileNor;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Common
{
	/// <summary>
	/// The listener's hook onto the IMC client: it takes each data packet the client raises until it stops listening.
	/// A measurement starts on the left side.
	/// </summary>
	internal partial class FourierListener
	{
		internal FourierListener(IMCClientCtrl imcClient) : base(imcClient)
		{
			_Data = new FourierData();
			_LeftData = new FourierData();
			_RightData = new FourierData();
			_IsLeftSideMeasurement = true;
			ImcClient.ServerDataReady += DataReady;
		}

		internal override void StopListening()
		{
			ImcClient.ServerDataReady -= DataReady;
		}
	}
}
