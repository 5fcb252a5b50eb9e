/*
 * Builds on CurrentProgramListener to raise EnvironmentChanged per ear when the current program
 * reports an "Environment" property change, or when the parent reports that the current program
 * changed. On a parent change the side's handler is moved from the cached program to the program
 * the product now holds, and the event is raised. Attach and Detach chain to the base first, so
 * product-level hooks are in place before program-level ones.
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
	internal class EnvironmentListener : CurrentProgramListener
	{
		public event Action<EarSide> EnvironmentChanged;

		public EnvironmentListener(ISession session, SessionValidator sessionValidator = null) :
			base(session, sessionValidator)
		{
			CurrentProgramChanged += HandleParentChanged;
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
		// Attach and Detachables
		// ----
		private readonly Dictionary<EarSide, PropertyChangedEventHandler> _Handlers        = new Dictionary<EarSide, PropertyChangedEventHandler>();
		private readonly Dictionary<EarSide, Program>                     _ProgramsCache = new Dictionary<EarSide, Program>();

		private void Attach(EarSide side)
		{
			// Without a valid program for the side, nothing is hooked.
			if (!SessionValidator.IsProgramValid(side)) return;

			_Handlers[side] = (o, e) =>
			                  {
				                  // Only this exact property name is relayed; every other program
				                  // property change is dropped.
				                  if (e.PropertyName == "Environment")
								  {
									  RaiseEnvironmentChanged(side);
								  }
			                  };
			// The program instance is cached so Detach later unsubscribes from the same object,
			// even after the product's CurrentProgram points elsewhere.
			_ProgramsCache[side] = SessionReference.GetActiveProduct(side).CurrentProgram;
			_ProgramsCache[side].PropertyChanged += _Handlers[side];
		}

		private void Detach(EarSide side)
		{
			if (_ProgramsCache.ContainsKey(side) && _ProgramsCache[side] != null)
			{
				if (_Handlers.ContainsKey(side) && _Handlers[side] != null)
				{
					// The delegate stored in _Handlers is removed, since a fresh lambda would not
					// match the subscribed one.
					_ProgramsCache[side].PropertyChanged -= _Handlers[side];
					_ProgramsCache[side] =  null;
				}
			}
		}

		// ----
		// Events
		// ----
		private void HandleParentChanged(EarSide side)
		{
			Detach(side);
			Attach(side);
			RaiseEnvironmentChanged(side);
		}

		private void RaiseEnvironmentChanged(EarSide side)
		{
			EnvironmentChanged?.Invoke(side);
		}
	}
}
