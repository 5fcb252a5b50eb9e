/*
 * Builds a side-by-side specification table from optional left and right lists. Left entries
 * become rows first. Each right entry then fills the right side of the first row with the same
 * NameId and MeasurementUnitNameId, or adds a right-only row. A side keeps its measurement unit
 * only when its value differs from the localized not-available text. Rows accumulate across calls
 * until Clear is called.
 */
using DRANOZA.Markets.Products;
using DRANOZA.Web.Localization.Resources;
using Microsoft.Extensions.Localization;
namespace DRANOZA.Fitting.LaunchPad.Models;
public class SpecificationsContext
{
    public List<DisplaySpecification> DisplaySpecifications { get; set; } = [];

    private const string _NotAvailableValue = "2881";

    public void CreateSpecificationsContext(List<Specification>? leftSpecifications, List<Specification>? rightSpecifications, IStringLocalizer<FittingLanguage> lang)
    {
        // A null list is skipped, so either side can be absent.
        if (leftSpecifications != null)
        {
            foreach (Specification spec in leftSpecifications)
            {
                DisplaySpecifications.Add(new DisplaySpecification()
                {
                    Name = spec.NameId,
                    MeasurementUnit = spec.MeasurementUnitNameId,

                    LeftValue = spec.SpecValue,
                    LeftMeasurementUnit = spec.SpecValue != lang[_NotAvailableValue] ? spec.MeasurementNameId : string.Empty,
                });
            }
        }

        if (rightSpecifications != null)
        {
            foreach (Specification spec in rightSpecifications)
            {
                // Matching uses both name and unit, so the same name with a different unit becomes
                // a separate row. If several rows match, only the first gets the right value.
                DisplaySpecification? displaySpec = DisplaySpecifications.FirstOrDefault(s => s.Name == spec.NameId && s.MeasurementUnit == spec.MeasurementUnitNameId);
                if (displaySpec != null)
                {
                    displaySpec.RightValue = spec.SpecValue;
                    // The comparison is against localized text, so its result depends on the
                    // culture used by lang.
                    displaySpec.RightMeasurementUnit = spec.SpecValue != lang[_NotAvailableValue] ? spec.MeasurementNameId : string.Empty;
                }
                else
                {
                    DisplaySpecifications.Add(new DisplaySpecification()
                    {
                        Name = spec.NameId,
                        MeasurementUnit = spec.MeasurementUnitNameId,

                        RightValue = spec.SpecValue,
                        RightMeasurementUnit = spec.SpecValue != lang[_NotAvailableValue] ? spec.MeasurementNameId : string.Empty,
                    });
                }

            }
        }
    }

    public bool Any()
    {
        return DisplaySpecifications.Any();
    }

    public void Clear()
    {
        DisplaySpecifications.Clear();
    }
}
