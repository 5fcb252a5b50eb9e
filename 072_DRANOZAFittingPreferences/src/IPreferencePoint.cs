/*
 * One curve point: a frequency stored as short and a double intensity.
 */
namespace DRANOZA.Fitting.Preferences
{
    public interface IPreferencePoint
    {
        short Frequency { get; set; }
        double Intensity { get; set; }
    }
}
