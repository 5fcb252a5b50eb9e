/*
 * Watches every feature of the current program's environment on each ear and raises
 * ProgramFeatureChanged with the side and feature id when a feature's "Value" property changes.
 * One handler per feature id is kept, along with a cache of the hooked feature objects, in nested
 * dictionaries seeded for the left and right ears. When the base reports an environment change,
 * the old features are unhooked, the current environment's features are hooked, and the event is
 * raised once per cached feature with "Value" so subscribers reload every value.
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
	internal class ProgramFeaturesListener : EnvironmentListener
	{
		public event Action<EarSide, string> ProgramFeatureChanged;

		public ProgramFeaturesListener(ISession session, SessionValidator sessionValidator = null) :
			base(session, sessionValidator)
		{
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

		public bool IsFeaturesValid(EarSide side)
		{
			return SessionValidator.IsFeaturesValid(side);
		}

		// ----
		// Attach and Dictachables
		// ----
		private readonly Dictionary<EarSide, Dictionary<string, PropertyChangedEventHandler>> _Handlers = new Dictionary<EarSide, Dictionary<string, PropertyChangedEventHandler>>
		{
			{ EarSide.LEFT_EAR, new Dictionary<string, PropertyChangedEventHandler>() },
			{ EarSide.RIGHT_EAR, new Dictionary<string, PropertyChangedEventHandler>() }
		};
		/// <summary>
		/// Only LEFT_EAR and RIGHT_EAR keys exist, so Attach expects one of those two sides.
		/// </summary>
		private readonly Dictionary<EarSide, Dictionary<string, DomainFeatures.Feature>> _FeaturesCache = new Dictionary<EarSide, Dictionary<string, DomainFeatures.Feature>>
		{
			{ EarSide.LEFT_EAR, new Dictionary<string, DomainFeatures.Feature>() },
			{ EarSide.RIGHT_EAR, new Dictionary<string, DomainFeatures.Feature>() }
		};

		private void Attach(EarSide side)
		{
			if (!SessionValidator.IsFeaturesValid(side)) return;

			// Attach does not clear the cache itself; it relies on Detach, which the base Attach
			// chain and HandleParentChanged both run first.
			var features = SessionReference.GetActiveProduct(side).CurrentProgram.Environment.Features;
			foreach (var feature in features.Values)
			{
				var id = feature.ID;
				// The id is held in a local so each lambda reports its own feature.
				_Handlers[side][id] = (o, e) => { RaiseFeatureChanged(side, id, e.PropertyName); };
				// The feature object is cached so Detach unsubscribes from the same instance even
				// if the environment is later replaced.
				_FeaturesCache[side][id] = feature;
				_FeaturesCache[side][id].PropertyChanged += _Handlers[side][id];
			}
		}

		private void Detach(EarSide side)
		{
			if (!_FeaturesCache.ContainsKey(side) || _FeaturesCache[side] == null) return;

			if (_Handlers.ContainsKey(side) && _Handlers[side] != null)
			{
				foreach (var feature in _FeaturesCache[side].Values)
				{
					if (feature != null)
					{
						var id = feature.ID;
						if (_Handlers[side].ContainsKey(id) && _Handlers[side][id] != null)
						{
							feature.PropertyChanged -= _Handlers[side][id];
						}
					}
				}
			}
			// Clearing makes repeated Detach calls harmless and leaves an empty cache for the next
			// Attach.
			_FeaturesCache[side].Clear();
		}

		// ----
		// Events
		// ----
		private void RaiseChangeForAll(EarSide side)
		{
			if (!_FeaturesCache.ContainsKey(side) || _FeaturesCache[side] == null) return;

			foreach (var feature in _FeaturesCache[side].Values)
			{
				RaiseFeatureChanged(side, feature.ID, "Value");
			}
		}

		private void HandleParentChanged(EarSide side)
		{
			// The handler leaves EnvironmentChanged while it rehooks, so an EnvironmentChanged
			// raised during this work does not re-enter it. The += at the end appends it to the
			// end of the invocation list.
			EnvironmentChanged -= HandleParentChanged;
			Detach(side);
			Attach(side);
			RaiseChangeForAll(side);
			EnvironmentChanged += HandleParentChanged;
		}

		private void RaiseFeatureChanged(EarSide side, string id, string propertyName)
		{
			// Only "Value" changes are forwarded; the replay in RaiseChangeForAll passes "Value"
			// so it always gets through.
			if (ProgramFeatureChanged != null && propertyName == "Value")
			{
				ProgramFeatureChanged(side, id);
			}
		}
	}
}
