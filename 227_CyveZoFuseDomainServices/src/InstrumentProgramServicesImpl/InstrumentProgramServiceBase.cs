/*
 * Keeps one ear's current active product and current program cached for derived services,
 * refreshing each cache from its repository when that repository raises Changed for this
 * instance's side. Derived services read the caches through the protected properties and use
 * IsConnected to decide whether instrument commands may run. Overrides of the change handlers
 * should call the base first, so the cache is refreshed before they read it.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainServices.Repositories;

namespace CyveZo.Fuse.DomainServices.InstrumentProgramServicesImpl
{
    internal class InstrumentProgramServiceBase
    {
        private readonly IDomainRepository<IActiveProduct> _ActiveProductRepository;
        private readonly EarSide _Side;
        private IActiveProduct _ActiveProduct;
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        private readonly IDomainRepository<IProgram> _ProgramRepository;
        private IProgram _Program;

        protected EarSide Side { get { return _Side; } }

        protected IActiveProduct ActiveProduct { get { return _ActiveProduct; } }

        protected IProgram Program { get { return _Program; } }

        protected ArgumentValidator Validator { get { return _Validator; } }

        protected InstrumentProgramServiceBase(IDomainRepository<IActiveProduct> activeProductRepository, IDomainRepository<IProgram> programRepository, EarSide side)
        {
            _Validator.VerifyParamsNonNull(activeProductRepository, programRepository);
            // The side is stored once and compared against every Changed notification, so each
            // instance follows a single ear only.
            _Validator.VerifySingleEarSide(side);

            _Side = side;

            // Set active product
            _ActiveProductRepository = activeProductRepository;
            // Subscribing before the first fetch means any change raised after this point
            // refreshes the cache.
            _ActiveProductRepository.Changed += HandleActiveProductChanged;
            FetchActiveProduct();

            // Set program
            _ProgramRepository = programRepository;
            _ProgramRepository.Changed += HandleInstrumentProgramChanged;
            FetchInstrumentProgram();
        }

        protected bool IsConnected()
        {
            // The repository's Fetch returns null when the session rejects the side, which counts
            // here as not connected.
            return _ActiveProduct != null && _ActiveProduct.IsConnected;
        }

        protected void FetchActiveProduct()
        {
            _ActiveProduct = _ActiveProductRepository.Fetch(_Side);
        }

        protected void FetchInstrumentProgram()
        {
            _Program = _ProgramRepository.Fetch(_Side);
        }

        protected virtual void HandleActiveProductChanged(EarSide side)
        {
            // Notifications for the other ear are ignored and leave the cache as it is.
            if (side == _Side)
            {
                FetchActiveProduct();
            }
        }

        protected virtual void HandleInstrumentProgramChanged(EarSide side)
        {
            if (side == _Side)
            {
                FetchInstrumentProgram();
            }
        }
    }
}
