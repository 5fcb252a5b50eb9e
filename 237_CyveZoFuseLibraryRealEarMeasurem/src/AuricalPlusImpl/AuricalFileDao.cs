using System.IO;
using CyveZo.Fuse.Library.RealEarMeasurement.Common;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;
using CyveZo.Fuse.Common.Validation;

namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    /// <summary>
    /// A get and/or save calibration file for the Auricle Plus.
    /// </summary>
    internal class AuricalFileDao : ICalibrationDao
    {
        /// <summary>
        /// The length in bytes of a File's header.
        /// </summary>
        public const int FileHeaderSize = 5;
        private readonly FileInfo _File;

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        #region Construction
        internal AuricalFileDao(FileInfo file)
        {
            _Validator.VerifyNonNull(file);
            _File = file;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Load measurement values from persistent storage.
        /// </summary>
        /// <returns>The loaded measurement; or, <see cref="Measurement.Null"/>.</returns>
        public Measurement GetMeasurement()
        {
            VerifyOrThrow();

            // A missing file yields Measurement.Null instead of an exception.
            if (!_File.Exists) { return Measurement.Null; }

            using (BinaryReader reader = new BinaryReader(_File.OpenRead()))
            {
                AuricalFileReader auricalReader = new AuricalFileReader(reader);
                return new Measurement(auricalReader.ReadData());
            }
        }

        /// <summary>
        /// Saves all available data at once to persistent storage.
        /// </summary>
        /// <param name="measurement">The measurement values.</param>
        /// <param name="parameters">Parameters associated with the measurement.</param>
        /// <param name="instrument">Details about the device taking the measurement.</param>
        /// <param name="id">The measurement's id.</param>
        /// <returns>True if all of the data are saved; otherwise, false.</returns>
        public bool SaveAll(Measurement measurement, MeasurementParameters parameters, HearingInstrument instrument, int id)
        {
            _Validator.ValidateArgument(measurement);
            _Validator.ValidateArgument(parameters);
            VerifyOrThrow();

            // FileMode.Create truncates an existing file. The result of WriteAll is returned.
            using (BinaryWriter writer = new BinaryWriter(_File.Open(FileMode.Create)))
            {
                AuricalFileWriter auricalWriter = new AuricalFileWriter(writer);
                return auricalWriter.WriteAll(measurement, parameters, instrument, id);
            }
        }

        /// <summary>
        /// Save a measurement to persistent storage.
        /// </summary>
        /// <param name="measurement">The measurement values.</param>
        /// <returns><c>True</c> if the data are successfully saved; otherwise, <c>false</c>.</returns>
        public bool SaveMeasurement(Measurement measurement)
        {
            VerifyOrThrow();
            _Validator.ValidateArgument(measurement);

            // Only an existing file is updated, because the header and trailing fields come from
            // its current bytes.
            if (!_File.Exists) { return false; }

            return WriteMeasurement(measurement);
        }
        #endregion

        #region Helper Methods
        private bool WriteMeasurement(Measurement measurement)
        {
            VerifyOrThrow();

            // The whole file is read before it is reopened with FileMode.Create, because Create
            // truncates it. Only the measurement bytes after the 5-byte header are replaced, and
            // the rest is written back unchanged.
            byte[] currentContents;
            using (BinaryReader reader = new BinaryReader(_File.OpenRead()))
            {
                AuricalFileReader fileReader = new AuricalFileReader(reader);
                currentContents = fileReader.ReadEntireFileContents();
            }

            using (BinaryWriter writer = new BinaryWriter(_File.Open(FileMode.Create)))
            {
                AuricalFileWriter fileWriter = new AuricalFileWriter(writer);
                // The result is returned to the caller. If the bytes were too short to hold the data, the old
                // contents are written back as they were.
                bool written = fileWriter.PutDataIntoFileBytes(measurement.GetMeasurements(), currentContents, FileHeaderSize);
                writer.Write(currentContents);
                return written;
            }
        }

        private void VerifyOrThrow()
        {
            _Validator.VerifyNonNull(_File);
        }
        #endregion
    }
}
