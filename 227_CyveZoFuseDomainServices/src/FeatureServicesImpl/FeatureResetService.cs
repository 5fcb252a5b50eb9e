/*
 * Resets feature values for one ear: each id is looked up through the locator and the feature's
 * default or factory default value is written back into its Value. After the loop,
 * MismatchDetected is raised once per call, even when no ids are given. RegisterSave only raises
 * SaveDetected. Parameters are validated before any feature is touched.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using System;

namespace CyveZo.Fuse.DomainServices.FeatureServicesImpl
{
	internal class FeatureResetService : IFeatureResetService
	{
		public event Action MismatchDetected;
		public event Action SaveDetected;

		private readonly ArgumentValidator _Validator = new ArgumentValidator();
		private readonly IFeatureLocator _Locator;

		public FeatureResetService(IFeatureLocator locator)
		{
			_Validator.VerifyParamsNonNull(locator);
			_Locator = locator;
		}

	    // ----
		// Reset
		// ----
		public void ResetFeaturesToDefault(EarSide side, params string[] featureIds)
		{
			// The selector decides which stored value is copied into Value; the reset loop is
			// shared with the factory variant.
			PerformReset((fea) => fea.DefaultFeatureValue, side, featureIds);
		}

		public void ResetFeaturesToFactoryDefault(EarSide side, params string[] featureIds)
		{
			PerformReset((fea) => fea.DefaultFactoryFeatureValue, side, featureIds);
		}

		public void RegisterSave()
		{
			SaveDetected?.Invoke();
		}

		// ----
		// Helpers
		// ----
		private void PerformReset(Func<IFeature, object> getFeatureProperty, EarSide side, string[] featureIds)
		{
			ValidateResetParametersOrThrow(side, featureIds);
			foreach (var id in featureIds)
			{
				// An id the locator cannot find is replaced by a new EmptyFeature, so the loop
				// carries on instead of failing.
				var feature = _Locator.FindFeature(id, side) ?? new EmptyFeature();
				feature.Value                 = getFeatureProperty(feature);
			}
			// Raised even for an empty id list, for example
			// ResetFeaturesToDefault(EarSide.LEFT_EAR) with no ids.
			RaiseMismatchDetected();
		}

		private void ValidateResetParametersOrThrow(EarSide side, string[] featureIds)
		{
			// NO_EARS and BOTH_EARS are rejected with a bare ArgumentException before any value
			// changes.
			if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS) throw new ArgumentException();

			// An explicitly null array is rejected here, so a failing call changes no feature.
			_Validator.VerifyNonNull(featureIds);
		}

		private void RaiseMismatchDetected()
		{
			MismatchDetected?.Invoke();
		}
	}
}
