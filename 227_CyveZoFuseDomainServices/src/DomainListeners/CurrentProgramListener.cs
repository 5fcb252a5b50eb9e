/*
 * Tracks each ear's active product and raises CurrentProgramChanged when that product reports a
 * change to its CurrentProgram or State property. It also raises the event when the inherited
 * ActiveProductChanged event reports a new product for a side. Attach and Detach run the base
 * versions first, then hook or unhook one PropertyChanged handler per ear on the cached product.
 * On a product change the side is detached from the old product, attached to the one now in the
 * session, and the event is raised unconditionally so subscribers re-read the program.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Reflection;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace CyveZo.Fuse.DomainServices.DomainListeners
{
	internal class CurrentProgramListener : ActiveProductListener
	{
		public event Action<EarSide> CurrentProgramChanged;

		public CurrentProgramListener(ISession session, SessionValidator sessionValidator = null) :
			base(session, sessionValidator)
		{
			// Subscribed once for the object's lifetime, and never removed.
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
		private readonly Dictionary<EarSide, PropertyChangedEventHandler> _Handlers     = new Dictionary<EarSide, PropertyChangedEventHandler>();
		private readonly Dictionary<EarSide, ActiveProduct>               _CachedProducts = new Dictionary<EarSide, ActiveProduct>();

		private void Attach(EarSide side)
		{
			// If the side has no valid product, nothing is hooked and a cache entry left at null
			// by Detach stays null.
			if (!SessionValidator.IsActiveProductValid(side)) return;

			// The lambda captures the side so one handler method serves both ears; the delegate is
			// stored so Detach can remove the exact same instance.
			_Handlers[side]     = (o, e) => { HandleActiveProductPropertyChanged(side, o, e); };
			_CachedProducts[side] = SessionReference.GetActiveProduct(side);

			_CachedProducts[side].PropertyChanged += _Handlers[side];
		}

		private void Detach(EarSide side)
		{
			// Skips sides that were never attached; because the entry is then set to null, a
			// second Detach does nothing.
			if (_CachedProducts.ContainsKey(side) && _CachedProducts[side] != null &&
			    _Handlers.ContainsKey(side)       && _Handlers[side]       != null)
			{
				_CachedProducts[side].PropertyChanged -= _Handlers[side];
				_CachedProducts[side] =  null;
			}
		}

		// ----
		// Events
		// ----
		private void HandleActiveProductPropertyChanged(EarSide side, object sender, PropertyChangedEventArgs e)
		{
			// The event's property name is compared with the names Resolver derives from these
			// expressions; any other property name is ignored.
			if (PropertiesMatch<Program>(e, () => _CachedProducts[side].CurrentProgram) ||
			    PropertiesMatch<ActiveProductState>(e, () => _CachedProducts[side].State))
			{
				RaiseCurrentProgramChanged(side);
			}
		}

		private void HandleParentChanged(EarSide side)
		{
			Detach(side);
			Attach(side);
			RaiseCurrentProgramChanged(side);
		}

		private void RaiseCurrentProgramChanged(EarSide side)
		{
			CurrentProgramChanged?.Invoke(side);
		}

		// ----
		// Helpers
		// ----
		private bool PropertiesMatch<T>(PropertyChangedEventArgs e, Expression<Func<T>> expression)
		{
			// A null argument or a different property name yields false.
			return e != null && expression != null && e.PropertyName == Resolver.GetName(expression);
		}
	}
}
