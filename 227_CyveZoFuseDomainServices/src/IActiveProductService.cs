/*
 * Exposes the active product fitted on one given ear.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.DomainServices
{
    public interface IActiveProductService
    {
        IActiveProduct Fetch(EarSide side);
    }
}
