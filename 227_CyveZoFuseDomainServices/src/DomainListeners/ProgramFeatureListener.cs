/*
 * Watches one feature, chosen by id, among the features of the current program's environment on
 * each ear, and raises ProgramFeatureChanged for any property change of it. It sits on
 * EnvironmentListener, so when the base reports an environment change the side is rehooked to the
 * feature with the same id in the environment now reachable from the session, and the event is
 * raised. An environment without that id leaves the side unhooked.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyveZo.Fuse.DomainServices.DomainListeners
{
	internal class ProgramFeatureListener : EnvironmentListener
	{
		private readonly   string        _FeatureId;

		public event Action<EarSide> ProgramFeatureChanged;

		public ProgramFeatureListener(ISession session, string featureId, SessionValidator sessionValidator = null) :
			base(session, sessionValidator)
		{
			// Both null and empty ids are rejected at construction.
			Validator.VerifyNotNullOrEmpty(featureId);
			_FeatureId = featureId;
			
			EnvironmentChanged += HandleParentChanged;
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
		private readonly Dictionary<EarSide, IFeature> _CachedFeatures = new Dictionary<EarSide, IFeature>();

		private void Attach(EarSide side)
		{
			// The guard must pass before the chain from product to program, environment and
			// features is walked.
			if (!SessionValidator.IsFeaturesValid(side)) return;

			_Handlers[side] = (o, e) => { RaiseFeatureChanged(side); };
			Domain.Features features = SessionReference.GetActiveProduct(side).CurrentProgram.Environment.Features;
			// When the id is absent, the handler is stored but nothing is subscribed or cached.
			if (features.ContainsKey(_FeatureId))
			{
				var feature = features[_FeatureId];
				_CachedFeatures[side] = feature;
				feature.PropertyChanged += _Handlers[side];
			}
		}

		private void Detach(EarSide side)
		{
			IFeature feature;
			if (_CachedFeatures.TryGetValue(side, out feature) && feature != null && _Handlers.ContainsKey(side) && _Handlers[side] != null)
			{
				feature.PropertyChanged -= _Handlers[side];
				// The entry is removed, so the next Detach finds nothing and does nothing.
				_CachedFeatures.Remove(side);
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
			ProgramFeatureChanged?.Invoke(side);
		}
	}
}
