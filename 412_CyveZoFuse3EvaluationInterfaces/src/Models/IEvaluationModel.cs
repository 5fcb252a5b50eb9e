namespace CyveZo.Fuse3.Evaluation.Interfaces.Models;

/// <summary>
/// The evaluation records of every brand and version.
/// </summary>
public interface IEvaluationModel
{
    List<IEvaluationItemModel> EvaluationItemCollection { get; set; }

    IEvaluationItemModel? FindEvaluationItem(string brand, string version);

    void ReplaceEvaluationItem(IEvaluationItemModel model);
}
