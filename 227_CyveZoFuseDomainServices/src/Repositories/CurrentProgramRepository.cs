/*
 * Gives out the current program of one ear's active product and forwards change notifications from
 * a CurrentProgramListener that the repository owns.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.DomainListeners;

namespace CyveZo.Fuse.DomainServices.Repositories
{

	internal class CurrentProgramRepository : DomainRepositoryBase, IDomainRepository<IProgram>, IDisposable
    {
        private readonly CurrentProgramListener _Listener;

        /// <summary>Creates a new instance of the <see cref="CurrentProgramRepository"/> class.</summary>
        /// <param name="session">An <see cref="ISession"/> instance to retrieve data from.</param>
        public CurrentProgramRepository(ISession session) : base(session)
        {
            _Listener = new CurrentProgramListener(Session);
            _Listener.Attach();
            // Each ear reported by the listener is passed to RaiseChanged, which is what program
            // services subscribe to.
            _Listener.CurrentProgramChanged += RaiseChanged;
        }

        public IProgram Fetch(EarSide side)
        {
            // The CurrentProgram dereference below runs only after IsProgramValid accepts the
            // side; otherwise callers get null and treat the program as missing.
            if(!SessionValidator.IsProgramValid(side))
            {
                return null;
            }
            return Session.GetActiveProduct(side).CurrentProgram;
        }


        public void Dispose()
        {
            // Disposing removes the listener's handlers, after which this repository reports no
            // more program changes.
            _Listener.Detach();
        }
    }
}
