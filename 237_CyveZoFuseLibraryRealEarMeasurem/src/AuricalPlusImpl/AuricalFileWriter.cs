/*
 * Writes Auricle Plus save files through a BinaryWriter, and patches measurement values into a
 * byte copy of an existing file. WriteAll writes the header and 161 measurement values, then the
 * frequency range and id, then the instrument and stimulus settings, stopping at the first part
 * that fails. The write methods catch exceptions from writing and return false, and bytes already
 * written stay in the stream.
 */
using System;
using System.IO;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer;

namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    /// <summary>
    /// An interpreter for the format of Auricle Plus save files.
    /// </summary>
    internal class AuricalFileWriter
    {
        #region Constants

        /// <summary>
        /// This is the number of values in a file's data block, and WriteData rejects an array of
        /// any other length.
        /// </summary>
        private const int MeasurementCount = 161;
        private const byte AcriHeader = 138;

        #endregion

        #region Fields and Properties

        private readonly BinaryWriter _Writer;

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        #endregion

        #region Construction

        /// <summary>
        /// Construct an instance of an Auricle Plus writer.
        /// </summary>
        ///  <param name="writer">The binary writer which will write the BCF.</param>
        internal AuricalFileWriter(BinaryWriter writer)
        {
            _Validator.VerifyNonNull(writer);
            _Writer = writer;
        }
        #endregion
        #region Methods

        #region Public Methods

        internal bool WriteAll(Measurement measurement, MeasurementParameters parameters, HearingInstrument instrument,
                               int id)
        {
            return WriteMeasurements(measurement, parameters, id) && WriteHearingInstrument(instrument, parameters);
        }

        internal bool WriteMeasurements(Measurement measurement, MeasurementParameters parameters, int id)
        {
            _Validator.ValidateArgument(measurement);
            _Validator.ValidateArgument(parameters);
            VerifyOrThrow();

            try
            {
                if (!WriteData(measurement.GetMeasurements())) { return false; }

                _Writer.Write((short) parameters.StartFrequency);
                _Writer.Write((short) parameters.StopFrequency);
                _Writer.Write((short) 1); //unknown
                // Only the low byte of the id is kept; for example, id 300 is stored as 44.
                _Writer.Write((byte) id);

                return true;
            }
            catch
            {
                return false;
            }
        }

        internal bool WriteHearingInstrument(HearingInstrument instrument, MeasurementParameters parameters)
        {
            _Validator.ValidateArgument(parameters);
            VerifyOrThrow();

            try
            {
                // A null instrument throws inside the try and is reported as false.
                _Writer.Write((short) instrument.TargetRuleNumber);
                _Writer.Write((short) parameters.StimulusType);
                _Writer.Write(ConvertNoiseLevelToFileEnum(parameters.NoiseLevel));
                _Writer.Write((short) instrument.Coupler.UseRealEarCoupler.IntValue);
                _Writer.Write((short) instrument.SignalOutputId);
                _Writer.Write((short) instrument.Battery.TypeId);
                _Writer.Write((short) instrument.Coupler.CouplerTypeId);
                _Writer.Write((short) instrument.TypeId);
                _Writer.Write((short)instrument.Battery.Voltage);
                _Writer.Write((short) instrument.Battery.Impedance);
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal bool WriteData(int[] data)
        {
            _Validator.VerifyNonNull(data);
            VerifyOrThrow();

            if (data.Length != MeasurementCount) { return false; }

            try
            {
                // An int 0 takes four bytes and is followed by the header byte, giving the five
                // header bytes that AuricalFileReader skips before reading 161 shorts, 322 bytes
                // in all.
                _Writer.Write(0);
                _Writer.Write(AcriHeader);
                for (int i = 0; i < MeasurementCount; i++)
                {
                    _Writer.Write((short) data[i]);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal bool PutDataIntoFileBytes(int[] data, byte[] filebytes, int offset)
        {
            _Validator.VerifyNonNull(data);
            _Validator.VerifyNonNull(filebytes);
            VerifyOrThrow();

            // Each value takes two bytes, so the whole span must fit. For example, 161 values at
            // offset 5 need at least 327 bytes and fill bytes 5 through 326. A negative offset or
            // a short array returns false and leaves filebytes untouched.
            if (offset < 0 || filebytes.Length < offset + data.Length*2) { return false; }

            int arrayIndex = 0;
            for (int i = offset; i < offset + data.Length*2; i += 2)
            {
                // Each value is narrowed to short and copied in the platform's byte order from
                // BitConverter.
                Array.Copy(BitConverter.GetBytes((short)data[arrayIndex++]), 0, filebytes, i, 2);
            }

            return true;
        }
        #endregion

        #region Helper Methods

        private static short ConvertNoiseLevelToFileEnum(int noiseLevel)
        {
            // Integer division truncates toward zero, and results outside 0 to 10 become 14. So
            // 650 gives 5 and 920 gives 10, while 950 gives 11 and 300 gives -2, which both become
            // 14. 375 gives 0, since -25/50 is 0.
            int result = (noiseLevel - 400)/50;
            return (short) ((result >= 0 && result <= 10) ? result : 14);
        }

        private void VerifyOrThrow()
        {
            _Validator.VerifyNonNull(_Writer);
        }
        #endregion

        #endregion
    }
}
