/*
 * Pairs one audiogram with its fitting ranges. Audiogram must be set by the creator, and
 * FittingRanges defaults to an empty sequence.
 */
using DRANOZA.Markets.Products;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Web.CommonComponents.Data;

public class AudiogramData
{
    public Audiogram Audiogram { get; set; } = null!;

    public IEnumerable<FittingRange> FittingRanges { get; set; } = Enumerable.Empty<FittingRange>();
}
