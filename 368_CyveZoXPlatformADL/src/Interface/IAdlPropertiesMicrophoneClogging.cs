/*
 * Holds the microphone clogging values as an optional array of doubles.
 */
namespace CyveZo.XPlatform.ADL.Interface
{
    public interface IAdlPropertiesMicrophoneClogging
    {
        double[]? Clogging { get; set; }
    }
}
