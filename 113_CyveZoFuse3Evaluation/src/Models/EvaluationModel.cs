/*
 * Keeps the list of evaluation items and finds or merges items by brand and version, compared
 * ordinally and ignoring case.
 */
using Newtonsoft.Json;
using CyveZo.Fuse3.Evaluation.Interfaces.Models;
using CyveZo.XPlatform.Json;

namespace CyveZo.Fuse3.Evaluation.Models;

[JsonObject(MemberSerialization.OptOut)]
public class EvaluationModel : IEvaluationModel
{
    /// <summary>
    /// The converter is given EvaluationItemModel as the concrete type for the interface-typed list
    /// elements.
    /// </summary>
    [JsonConverter(typeof(ListConcreteTypeJsonConverter<IEvaluationItemModel, EvaluationItemModel>))]
    public List<IEvaluationItemModel> EvaluationItemCollection { get; set; }

    public EvaluationModel() => EvaluationItemCollection = new List<IEvaluationItemModel>();

    public IEvaluationItemModel? FindEvaluationItem(string brand, string version)
    {
        EvaluationItemModel? result = null;

        // Elements must be EvaluationItemModel instances or null because the loop casts each one;
        // nulls are skipped and the first match wins.
        foreach (EvaluationItemModel item in EvaluationItemCollection)
        {
            if (item is not null && item.Brand.Equals(brand, StringComparison.OrdinalIgnoreCase) && item.Version.Equals(version, StringComparison.OrdinalIgnoreCase))
            {
                result = item;
                break;
            }
        }

        return result;
    }

    public void ReplaceEvaluationItem(IEvaluationItemModel model)
    {
        // A null model is ignored.
        if (model is not null)
        {
            bool found = false;

            foreach (EvaluationItemModel existing in EvaluationItemCollection)
            {
                if (existing is not null && existing.Brand.Equals(model.Brand, StringComparison.OrdinalIgnoreCase) && existing.Version.Equals(model.Version, StringComparison.OrdinalIgnoreCase))
                {
                    // A match copies only use time and launch count, keeping the existing start
                    // date; with no match the model is appended as is.
                    existing.UseTime = model.UseTime;
                    existing.LaunchCount = model.LaunchCount;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                EvaluationItemCollection.Add(model);
            }
        }
    }
}
