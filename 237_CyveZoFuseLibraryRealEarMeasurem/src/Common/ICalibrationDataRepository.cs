/*
 * Keeps an instrument and sweep parameters as settable properties and offers two data lookups by
 * mode, stored and current. UpdateData takes new data, and Persist is a separate save step.
 */
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Common
{
    public interface ICalibrationDataRepository
    {
        HearingInstrument Instrument { get; set; }
        SweepParameters Parameters { get; set; }
        void Persist();
        MeasurementData GetStoredData(MeasurementMode mode);
        MeasurementData GetData(MeasurementMode mode);
        void UpdateData(MeasurementData data);
    }
}
