/*
 * Carries one named specification with a general unit plus separate right and left values and
 * units, all as strings that default to empty rather than null.
 */
namespace DRANOZA.Fitting.LaunchPad.Models;

public class DisplaySpecification
{
    public string Name { get; set; } = string.Empty;
    public string MeasurementUnit { get; set; } = string.Empty;
    public string RightValue { get; set; } = string.Empty;
    public string LeftValue { get; set; } = string.Empty;
    public string RightMeasurementUnit { get; set; } = string.Empty;
    public string LeftMeasurementUnit { get; set; } = string.Empty;

    /// <summary>
    /// Lists every property in declaration order.
    /// </summary>
    public override string ToString()
    {
        return $"Name: {Name}, MeasurementUnit: {MeasurementUnit}, RightValue: {RightValue}, LeftValue: {LeftValue}, RightMeasurementUnit: {RightMeasurementUnit}, LeftMeasurementUnit: {LeftMeasurementUnit}";
    }
}
