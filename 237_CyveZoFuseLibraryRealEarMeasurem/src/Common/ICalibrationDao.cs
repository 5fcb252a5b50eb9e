/*
 * Reads one Measurement and saves either the measurement alone or the measurement with its
 * parameters, instrument and an integer id, reporting success as a bool.
 */
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Common
{
    public interface ICalibrationDao
    {
        Measurement GetMeasurement();
        bool SaveAll(Measurement measurement, MeasurementParameters parameters, HearingInstrument instrument, int id);
        bool SaveMeasurement(Measurement measurement);
    }
}
