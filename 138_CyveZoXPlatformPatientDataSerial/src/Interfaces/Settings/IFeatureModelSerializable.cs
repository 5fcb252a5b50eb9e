/*
 * Contract for one feature entry of a program: two identifiers and a value, all as text.
 */
namespace CyveZo.XPlatform.PatientDataSerializable.Interfaces.Settings
{
    public interface IFeatureModelSerializable
    {
        string FeatureId { get; set; }

        string FeatureStringId { get; set; }

        string Value { get; set; }
    }
}
