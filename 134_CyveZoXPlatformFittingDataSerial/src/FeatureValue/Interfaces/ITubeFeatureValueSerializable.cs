using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.FittingDataSerializable.FeatureValue.Interfaces
{
	/// <summary>
	/// A tube feature value tied to one hearing device side, on top of the shared feature value
	/// data.
	/// </summary>
	public interface ITubeFeatureValueSerializable : IFeatureValueSerializable
    {
		/// <summary>
		/// The hearing device side where this extra tube would be used
		/// </summary>
		public EarSide Side { get; set; }
    }
}
