/*
 * Named IMC data markers for end of measurement, sweep and frequency.
 */
namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public enum ImcDataConstants
    {
        EndOfMeasurement = 0x0001,
        EndOfSweep = 0x0002,
        EndOfMeasurementFrequency = -32767 // 0x8001
    } 
}
