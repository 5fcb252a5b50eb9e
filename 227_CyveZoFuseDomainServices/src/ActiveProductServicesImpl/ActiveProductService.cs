using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DomainServices.Repositories;

namespace CyveZo.Fuse.DomainServices.ActiveProductServicesImpl
{
    /// <summary>
    /// Returns the active product for a single ear through the repository.
    /// </summary>
    internal class ActiveProductService : IActiveProductService
    {
        private readonly IDomainRepository<IActiveProduct> _Repository;
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// Internal constructor.  External access is only through the factory
        /// </summary>
        /// <param name="activeProductRepository">The repository used to retrieve active product information</param>
        internal ActiveProductService(IDomainRepository<IActiveProduct> activeProductRepository)
        {
            _Validator.VerifyNonNull(activeProductRepository);
            _Repository = activeProductRepository;
        }

        /// <summary>
        /// Throws unless the side is one ear; a null from the repository is returned unchanged.
        /// </summary>
        public IActiveProduct Fetch(EarSide side)
        {
            _Validator.VerifySingleEarSide(side);
            return _Repository.Fetch(side);
        }
    }
}
