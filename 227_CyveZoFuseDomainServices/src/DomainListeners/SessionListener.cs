/*
 * Base of the listener chain: it holds the session, a SessionValidator, a name resolver and an
 * argument validator, and exposes them to subclasses. The validator passed in is used if there is
 * one; otherwise one is built on the session. Attach calls the virtual Detach first, so
 * reattaching an attached listener runs the full override chain of unhooking before any subclass
 * hooks again.
 */
using CyveZo.Fuse.Common.Reflection;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.Common;

namespace CyveZo.Fuse.DomainServices.DomainListeners
{
	internal class SessionListener
	{
		private readonly NameResolver _Resolver = new NameResolver();
		private readonly ArgumentValidator _Validator = new ArgumentValidator();
		private readonly ISession _Session;
		private readonly SessionValidator _SessionValidator;

		protected NameResolver Resolver => _Resolver;
		protected ISession SessionReference => _Session;
		protected SessionValidator SessionValidator => _SessionValidator;
		protected ArgumentValidator Validator => _Validator;

		// ----
		// C'tor
		// ----
		public SessionListener(ISession session, SessionValidator sessionValidator = null)
		{
			// A null session is rejected before anything is stored.
			_Validator.VerifyNonNull(session);
			_Session = session;
			// A null validator argument is replaced by one built on the same session.
			_SessionValidator = sessionValidator ?? new SessionValidator(_Session);
		}

		// ----
		// Listener
		// ----
		public virtual void Attach()
		{
			// Virtual dispatch runs the most derived Detach, which clears every level before the
			// subclasses' Attach overrides hook again.
			Detach();
		}

		/// <summary>
		/// Empty here; it ends the chain of base.Detach calls.
		/// </summary>
		public virtual void Detach()
		{
		}

		public bool IsSessionValid()
		{
			return _SessionValidator.IsSessionValid();
		}
	}
}
