using System.Text.Json.Serialization;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// One value of a curve at one frequency. JSON (the web pages' charts) writes an audiogram point with its masked and
    /// no-response flags.
    /// </summary>
    [JsonPolymorphic(UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FallBackToNearestAncestor)]
    [JsonDerivedType(typeof(AudiogramPoint))]
    public interface IPoint
    {
        short Frequency { get; set; }

        double Intensity { get; set; }
    }
}
