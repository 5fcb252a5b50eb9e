using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// ProgramService looks up features that are tied to the currently selected program on the instrument.
    /// This is only used for retrieval of iPC features, Fe2 synchronized features, and hi-connect features that rely on
    /// active program.  The rest of the time, FeatureService is used which is the more common service.
    /// </summary>
    public interface IInstrumentProgramService
    {
        /// <summary>
        /// Reads a property of a feature in the program currently selected on the given ear.
        /// </summary>
        T GetPropertyObjectValue<T>(string featureId, EarSide side, string propertyId);
    }
}
