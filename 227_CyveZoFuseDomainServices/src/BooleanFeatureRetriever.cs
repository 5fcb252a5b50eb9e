/*
 * Reads, writes and checks the availability of boolean features per ear through the injected
 * feature service. BOTH_EARS is turned into separate right-ear and left-ear calls, and NO_EARS is
 * rejected or answered as false.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;

namespace CyveZo.Fuse.DomainServices
{
	public class BooleanFeatureRetriever
	{
		readonly ArgumentValidator _Validator = new ArgumentValidator();
		readonly IFeatureService _FeatureService;

		public BooleanFeatureRetriever(IFeatureService featureService)
		{
			_Validator.VerifyNonNull(featureService);
			_FeatureService = featureService;
		}

		/// <summary>
		/// For BOTH_EARS the right ear is written before the left, so if the right write throws,
		/// the left is never written. NO_EARS throws here, while the getters below return false.
		/// The service must also implement ISetFeatures, or the cast throws InvalidCastException.
		/// </summary>
		public virtual void SetFeatureValue(string featureId, bool value, EarSide side)
		{
			if (string.IsNullOrEmpty(featureId)) { throw new ArgumentNullException(); }
			if (side == EarSide.NO_EARS) { throw new ArgumentException("No EarSide Specified For Value"); }
			if (side == EarSide.BOTH_EARS)
			{
				SetFeatureValue(featureId, value, EarSide.RIGHT_EAR);
				SetFeatureValue(featureId, value, EarSide.LEFT_EAR);
				return;
			}
			((ISetFeatures)_FeatureService).SetFeatureValue(featureId, side, value);
		}

		/// <summary>
		/// For BOTH_EARS the result is true only when both ears read true. Because &amp;&amp;
		/// short-circuits, the left ear is not read when the right ear is false.
		/// </summary>
		public virtual bool GetFeatureValue(string featureId, EarSide side)
		{
			if (string.IsNullOrEmpty(featureId)) { throw new ArgumentNullException(); }
			if (side == EarSide.NO_EARS) { return false; }
			if (side == EarSide.BOTH_EARS)
			{
				return GetFeatureValue(featureId, EarSide.RIGHT_EAR) && GetFeatureValue(featureId, EarSide.LEFT_EAR);
			}
			return _FeatureService.GetFeatureValue<bool>(featureId, side);
		}

		/// <summary>
		/// Uses the same BOTH_EARS rule as GetFeatureValue: the feature counts as available only
		/// when both the right ear and the left ear report it available.
		/// </summary>
		public virtual bool IsFeatureAvailable(string featureId, EarSide side)
		{
			if (string.IsNullOrEmpty(featureId)) { throw new ArgumentNullException();}
			if (side == EarSide.NO_EARS) { return false; }
			if (side == EarSide.BOTH_EARS) { return IsFeatureAvailable(featureId, EarSide.RIGHT_EAR) && IsFeatureAvailable(featureId, EarSide.LEFT_EAR); }
			return _FeatureService.IsFeatureAvailable(featureId, side);
		}
	}
}
