/*
 * Measurement modes; None = 0 is the value an unset field holds.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums
{
    public enum MeasurementMode
    {
        None = 0,
        Sweep = 1,
        Fourier = 2,
        Insertion = 3
    }
}
