/*
 * Lists measurement modes: none, sweep, Fourier and insertion.
 */
namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public enum MeasurementMode
    {
        None,
        Sweep,
        Fourier,
        Insertion
    }
}
