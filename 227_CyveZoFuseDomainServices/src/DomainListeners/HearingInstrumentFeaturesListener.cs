/*
 * Watches every hearing instrument feature on each ear's active product and raises
 * HearingInstrumentFeatureChanged with the side and feature id when a feature's "Value" property
 * changes. Per ear it keeps a copy of the product's feature map and one handler per feature id,
 * held in nested dictionaries seeded for the left and right ears. When the base reports a new
 * product, old features are unhooked, the new map is copied and hooked, and the event is raised
 * once per cached feature so subscribers reload. The event and IsHiFeaturesValid are virtual and
 * can be overridden.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyveZo.Fuse.DomainServices.DomainListeners
{
	internal class HearingInstrumentFeaturesListener : ActiveProductListener
	{
		public virtual event Action<EarSide, string> HearingInstrumentFeatureChanged;

		public HearingInstrumentFeaturesListener(ISession session, SessionValidator sessionValidator = null) :
			base(session, sessionValidator)
		{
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

		public virtual bool IsHiFeaturesValid(EarSide side)
		{
			return SessionValidator.IsHiFeaturesValid(side);
		}

	    // ----
		// Attach and Detachables
		// ----
		private readonly Dictionary<EarSide, Dictionary<string, PropertyChangedEventHandler>> _Handlers = new Dictionary<EarSide, Dictionary<string, PropertyChangedEventHandler>>
		{
			{ EarSide.LEFT_EAR, new Dictionary<string, PropertyChangedEventHandler>() },
			{ EarSide.RIGHT_EAR, new Dictionary<string, PropertyChangedEventHandler>() }
		};
		/// <summary>
		/// Both maps only have LEFT_EAR and RIGHT_EAR keys, so the indexers in Attach and in the
		/// handler loop expect one of those two sides.
		/// </summary>
		private readonly Dictionary<EarSide, Dictionary<string, DomainFeatures.Feature>> _HiFeaturesCache = new Dictionary<EarSide, Dictionary<string, DomainFeatures.Feature>>
		{
			{ EarSide.LEFT_EAR, new Dictionary<string, DomainFeatures.Feature>() },
			{ EarSide.RIGHT_EAR, new Dictionary<string, DomainFeatures.Feature>() }
		};

		private void Attach(EarSide side)
		{
			if (!SessionValidator.IsHiFeaturesValid(side)) return;

			if (_HiFeaturesCache[side] == null)
			{
				 _HiFeaturesCache[side] = new Dictionary<string, DomainFeatures.Feature>();
			}

			// Cleared before copying so features of a previous product do not stay hooked or
			// cached; it also keeps Add from meeting a key that is already there.
			_HiFeaturesCache[side].Clear();
			foreach (var kvp in SessionReference.GetActiveProduct(side).HIFeatures)
			{
				// The copy means Detach unsubscribes exactly the features that were hooked,
				// whatever later happens to the product's own map.
				_HiFeaturesCache[side].Add(kvp.Key, kvp.Value);
			}

			foreach (var feature in _HiFeaturesCache[side].Values)
			{
				// The id is copied into a local so each lambda captures its own feature id.
				var id = feature.ID;
				// Handler entries are overwritten by id; entries for ids missing from the new
				// product stay in _Handlers but are not used, because Detach only walks cached
				// features.
				_Handlers[side][id] = (o, e) => { RaiseFeatureChanged(side, id, e.PropertyName); };
				feature.PropertyChanged += _Handlers[side][id];
			}
		}

		private void Detach(EarSide side)
		{
			if (!_HiFeaturesCache.ContainsKey(side) || _HiFeaturesCache[side] == null) return;

			if (_Handlers.ContainsKey(side) && _Handlers[side] != null)
			{
				foreach (var feature in _HiFeaturesCache[side].Values)
				{
					if (feature == null) continue;
					var id = feature.ID;
					if (_Handlers[side].ContainsKey(id) && _Handlers[side][id] != null)
					{
						feature.PropertyChanged -= _Handlers[side][id];
					}
				}
			}

			// Clearing the cache makes a second Detach a no-op and prepares the map for the next
			// Attach.
			_HiFeaturesCache[side].Clear();
		}

		// ----
		// Events
		// ----
		private void RaiseChangeForAll(EarSide side)
		{
			if (!_HiFeaturesCache.ContainsKey(side) || _HiFeaturesCache[side] == null) return;

			foreach (var feature in _HiFeaturesCache[side].Values)
			{
				// Passing "Value" lets these synthetic notifications through the filter in
				// RaiseFeatureChanged.
				RaiseFeatureChanged(side, feature.ID, "Value");
			}
		}

		private void HandleParentChanged(EarSide side)
		{
			Detach(side);
			Attach(side);
			RaiseChangeForAll(side);
		}

		private void RaiseFeatureChanged(EarSide side, string id, string propertyName)
		{
			// Only "Value" changes reach subscribers; for example, a PropertyChanged for any other
			// name on a feature is dropped here.
			if (HearingInstrumentFeatureChanged != null && propertyName == "Value")
			{
				HearingInstrumentFeatureChanged(side, id);
			}
		}
	}
}
