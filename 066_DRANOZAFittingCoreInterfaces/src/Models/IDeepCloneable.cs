namespace DRANOZA.Fitting.Core.Interfaces.Models;

/// <summary>
/// Marks a model that DeepClone may copy by a JSON round trip.
/// </summary>
public interface IDeepCloneable
{
}
