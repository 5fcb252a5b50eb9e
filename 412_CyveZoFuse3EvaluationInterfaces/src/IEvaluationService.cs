using CyveZo.Fuse3.Evaluation.Interfaces.Models;

namespace CyveZo.Fuse3.Evaluation.Interfaces;

/// <summary>
/// Loads and saves the evaluation (trial) record of a brand and version.
/// </summary>
public interface IEvaluationService
{
    Task<IEvaluationItemModel?> LoadEvaluationModel(string path, byte[] password, byte[] salt, string brand, string version);

    Task SaveEvaluationModel(string path, byte[] password, byte[] salt);
}
