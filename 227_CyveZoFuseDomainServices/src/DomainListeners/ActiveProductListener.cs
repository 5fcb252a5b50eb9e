using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.Common;

namespace CyveZo.Fuse.DomainServices.DomainListeners
{
    /// <summary>
    /// Provides a centralized type to listen for singleton Session changes 
    /// and to package and raise normalized events for those changes.
    /// </summary>
    internal class ActiveProductListener: SessionListener
    {
        public event Action<EarSide> ActiveProductChanged;

        /// <summary>
        /// One session handler per ear is kept so the exact delegate can be removed in Detach.
        /// </summary>
        private readonly Dictionary<EarSide, PropertyChangedEventHandler> _Handlers = new Dictionary<EarSide, PropertyChangedEventHandler>();

        /// <summary>Creates a new instance of the <see cref="ActiveProductListener"/> class.</summary>
        /// <param name="session">A <see cref="ISession"/> instance to work with.</param>
        /// <param name="sessionValidator">A <see cref="SessionValidator"/> instance to use for error checking.</param>
        public ActiveProductListener(ISession session, SessionValidator sessionValidator = null) : base(session, sessionValidator) { }

        public override void Attach()
        {
            base.Attach();

            Attach(EarSide.LEFT_EAR);
            Attach(EarSide.RIGHT_EAR);
        }

        /// <remark>Removes ALL the delegates.</remark>
        public override void Detach()
        {
            base.Detach();

            Detach(EarSide.LEFT_EAR);
            Detach(EarSide.RIGHT_EAR);
        }

        private void Attach(EarSide side)
        {
            // Re-attaching overwrites the stored handler, so a handler added earlier could no
            // longer be removed.
            _Handlers[side] = (o, e) => RaiseActiveProductChanged(side, e.PropertyName);
            SessionReference.PropertyChanged += _Handlers[side];
        }

        private void Detach(EarSide side)
        {
            // Only ears that were attached are detached; the handler stays in the dictionary
            // afterwards.
            if(_Handlers.ContainsKey(side) && _Handlers[side] != null)
            {
                SessionReference.PropertyChanged -= _Handlers[side];
            }
        }

        private void RaiseActiveProductChanged(EarSide side, string propertyName)
        {
            var handler = ActiveProductChanged;
            if (handler != null)
            {
                // Every session property change reaches both handlers; only the property matching
                // this ear's product raises the event.
                if ((propertyName == "ActiveProductLeft" && side == EarSide.LEFT_EAR) || (propertyName == "ActiveProductRight" && side == EarSide.RIGHT_EAR))
                {
                    handler(side);
                }
            }
        }
    }
}
