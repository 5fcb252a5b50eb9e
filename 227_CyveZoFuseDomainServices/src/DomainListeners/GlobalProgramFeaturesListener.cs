/*
 * Relays each ear's GlobalProgramFeatureValueChanged notifications from the active product as
 * GlobalProgramFeatureChanged, together with the side and the feature id. When the base reports a
 * new active product, the side is rehooked. The event is then raised once for every global program
 * feature id of the new product, so subscribers can refresh all values. A side without a valid
 * product is not hooked and raises nothing on that refresh.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.DomainServices.DomainListeners
{
	internal class GlobalProgramFeaturesListener : ActiveProductListener
	{
		public event Action<EarSide, string> GlobalProgramFeatureChanged;

		public GlobalProgramFeaturesListener(ISession session, SessionValidator sessionValidator = null) :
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

		public bool IsFeaturesValid(EarSide side)
		{
			// Uses the same check that Attach uses before hooking a side.
			return SessionValidator.IsActiveProductValid(side);
		}

		// ----
		// Attach and Detachables
		// ----
		private readonly Dictionary<EarSide, Action<string>> _Handlers     = new Dictionary<EarSide, Action<string>>();
		private readonly Dictionary<EarSide, ActiveProduct>  _CachedProducts = new Dictionary<EarSide, ActiveProduct>();

		private void Attach(EarSide side)
		{
			if (!SessionValidator.IsActiveProductValid(side)) return;

			// Forwards the feature id it receives, unchanged, with the captured side.
			_Handlers[side]     = s => RaiseGlobalProgramFeatureChanged(side, s);
			_CachedProducts[side] = SessionReference.GetActiveProduct(side);
			_CachedProducts[side].GlobalProgramFeatureValueChanged += _Handlers[side];
		}

		private void Detach(EarSide side)
		{
			if (_CachedProducts.ContainsKey(side) && _CachedProducts[side] != null &&
			    _Handlers.ContainsKey(side) && _Handlers[side] != null)
			{
				_CachedProducts[side].GlobalProgramFeatureValueChanged -= _Handlers[side];
				_CachedProducts[side] = null;
			}
		}

		// ----
		// Events
		// ----
		private void HandleParentChanged(EarSide side)
		{
			Detach(side);
			Attach(side);
			RaiseChangedForAll(side);
		}

		// ----
		// Helpers
		// ----
		private void RaiseChangedForAll(EarSide side)
		{
			// A side that Attach skipped has a missing or null entry, so nothing is raised for it.
			if (!_CachedProducts.ContainsKey(side) || _CachedProducts[side] == null) return;

			// ToList takes a copy of the ids before any subscriber runs, so the loop walks that
			// fixed snapshot.
			foreach (var id in _CachedProducts[side].GetGlobalProgramFeatureIds().ToList())
			{
				RaiseGlobalProgramFeatureChanged(side, id);
			}
		}
		private void RaiseGlobalProgramFeatureChanged(EarSide side, string featureId)
		{
			GlobalProgramFeatureChanged?.Invoke(side, featureId);
		}
	}
}
