/*
 * Gives repositories a shared base that rejects a null session, keeps it, and builds a session
 * validator over it for subclasses; subclasses call RaiseChanged to notify Changed subscribers
 * with an EarSide.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.Common;

namespace CyveZo.Fuse.DomainServices.Repositories
{
    internal abstract class DomainRepositoryBase
    {
        private readonly ArgumentValidator _Validator = new ArgumentValidator();
        private readonly SessionValidator _SessionValidator;
        private readonly ISession _Session;
        protected ArgumentValidator Validator => _Validator;
        protected SessionValidator SessionValidator => _SessionValidator;
        protected ISession Session => this._Session;

        public DomainRepositoryBase(ISession session)
        {
            // Checked first so a null session fails before the SessionValidator is built from it.
            _Validator.VerifyNonNull(session);
            _Session = session;
            _SessionValidator = new SessionValidator(Session);
        }

        public event Action<EarSide> Changed;
        protected void RaiseChanged(EarSide side)
        {
            // With no subscribers the event is null, and the call is skipped.
            this.Changed?.Invoke(side);
        }
    }
}
