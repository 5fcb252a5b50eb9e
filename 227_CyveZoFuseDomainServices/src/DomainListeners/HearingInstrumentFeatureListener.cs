/*
 * Watches one hearing instrument feature, chosen by id at construction, on each ear's active
 * product. It raises HearingInstrumentFeatureChanged for any property change of that feature. When
 * the base reports a new active product, the side is unhooked from the old feature object, hooked
 * to the feature with the same id on the new product, and the event is raised. A product lacking
 * the id leaves that side unhooked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;

namespace CyveZo.Fuse.DomainServices.DomainListeners
{
	internal class HearingInstrumentFeatureListener : ActiveProductListener
	{
		private readonly string _FeatureId;

		public event Action<EarSide> HearingInstrumentFeatureChanged;

		public HearingInstrumentFeatureListener(ISession session, string featureId, SessionValidator sessionValidator = null) : base(session, sessionValidator)
		{
			// A null id is rejected at construction; an empty one is not checked here.
			Validator.VerifyParamsNonNull(featureId);
			_FeatureId = featureId;
			ActiveProductChanged += HandleParentChanged;
		}

		// ----
		// Listener
		// ----
		public override void Attach()
		{
			base.Attach();
			Attach(EarSide.LEFT_EAR);
			Attach(EarSide.RIGHT_EAR);
		}

		public override void Detach()
		{
			base.Detach();
			Detach(EarSide.LEFT_EAR);
			Detach(EarSide.RIGHT_EAR);
		}

		// ----
		// Attach and Dictachables
		// ----
		private readonly Dictionary<EarSide, PropertyChangedEventHandler> _Handlers = new Dictionary<EarSide, PropertyChangedEventHandler>();
		private readonly Dictionary<EarSide, IFeature> _FeatureCaches = new Dictionary<EarSide, IFeature>();

		private void Attach(EarSide side)
		{
			if (!SessionValidator.IsHiFeaturesValid(side)) return;

			// The property name is ignored, so any change on the feature raises the event.
			_Handlers[side] = (o, e) => { RaiseFeatureChanged(side); };
			// When the id is absent, the handler is stored but nothing is subscribed and no cache
			// entry is made, so Detach finds nothing to undo.
			if (SessionReference.GetActiveProduct(side).HIFeatures.ContainsKey(_FeatureId))
			{
				var feature = SessionReference.GetActiveProduct(side).HIFeatures[_FeatureId];
				_FeatureCaches[side] = feature;
				feature.PropertyChanged += _Handlers[side];
			}
		}

		private void Detach(EarSide side)
		{
			IFeature feature;
			if (_FeatureCaches.TryGetValue(side, out feature) && feature != null && _Handlers.ContainsKey(side) && _Handlers[side] != null)
			{
				feature.PropertyChanged -= _Handlers[side];
				// The entry is removed rather than set to null, so TryGetValue fails on the next
				// Detach.
				_FeatureCaches.Remove(side);
			}
		}

		// ----
		// Events
		// ----
		private void HandleParentChanged(EarSide side)
		{
			Detach(side);
			Attach(side);
			RaiseFeatureChanged(side);
		}

		private void RaiseFeatureChanged(EarSide side)
		{
			HearingInstrumentFeatureChanged?.Invoke(side);
		}
	}
}
