/*
 * Gives out the active product for one ear and turns session property changes into per-ear Changed
 * notifications through an ActiveProductListener that the repository owns.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.DomainListeners;

namespace CyveZo.Fuse.DomainServices.Repositories
{
    internal class ActiveProductRepository : DomainRepositoryBase, IDomainRepository<IActiveProduct>, IDisposable
    {
        private readonly ActiveProductListener _Listener;

        /// <summary>Creates a new instance of the <see cref="ActiveProductRepository"/> class.</summary>
        /// <param name="session">An <see cref="ISession"/> instance to retrieve data from.</param>
        public ActiveProductRepository(ISession session) : base(session)
        {
            // The listener registers one session PropertyChanged handler per ear and raises the
            // ear whose ActiveProductLeft or ActiveProductRight property changed; that ear is
            // forwarded to RaiseChanged.
            _Listener = new ActiveProductListener(Session);
            _Listener.Attach();
            _Listener.ActiveProductChanged += RaiseChanged;
        }

        public IActiveProduct Fetch(EarSide side)
        {
            if(!SessionValidator.IsActiveProductValid(side))
            {
                // A null result is what InstrumentProgramServiceBase treats as not connected.
                return null;
            }
            return Session.GetActiveProduct(side);
        }


        public void Dispose()
        {
            // Removes the listener's session handlers, so no more Changed notifications come from
            // this repository.
            _Listener.Detach();
        }
    }


}
