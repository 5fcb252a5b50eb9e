using System.Collections.Generic;
using System.IO;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;

namespace CyveZo.Fuse.Library.RealEarMeasurement.AuricalPlusImpl
{
    /// <summary>
    /// An interpreter for the format of Auricle Plus save files.
    /// </summary>
    internal class AuricalFileReader
    {
        #region Constants

        private const int AuricleDataLength = 161;
        private const int HeaderSize = 5;

        #endregion

        #region Fields and Properties

        private readonly BinaryReader _Reader;

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        #endregion

        #region Construction

        /// <summary>
        /// Construct an instance of an Auricle Plus reader.
        /// </summary>
        ///  <param name="reader">The binary reader which will read the BCF.</param>
        internal AuricalFileReader(BinaryReader reader)
        {
            _Validator.VerifyNonNull(reader);
            _Reader = reader;
        }
        #endregion
        #region Methods

        #region Public Methods

        /// <summary>
        /// Read the measurement values of this BCF.
        /// </summary>
        /// <returns>The file's measurement values; or, an empty array.</returns>
        internal int[] ReadData()
        {
            VerifyOrThrow();

            // The file must hold at least 166 bytes, which is 161 plus the 5-byte header. Shorter
            // files give an empty array.
            if (_Reader.BaseStream == null || _Reader.BaseStream.Length < AuricleDataLength + HeaderSize)
            {
                return new int[0];
            }

            return ReadMeasurementBytes();
        }

        /// <summary>
        /// Return the data in this file as an array of bytes.
        /// </summary>
        /// <returns>An array of bytes.</returns>
        internal byte[] ReadEntireFileContents()
        {
            VerifyOrThrow();

            List<byte> data = new List<byte>();

            try
            {
                for (int i = 0; i < _Reader.BaseStream.Length; i++)
                {
                    data.Add(_Reader.ReadByte());
                }
            }
            catch
            {
                data.Clear();
            }

            return data.ToArray();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Assumes correctly aligned binary readers.
        /// </summary>
        /// <returns>The audiogram pins.</returns>
        private int[] ReadMeasurementBytes()
        {
            VerifyOrThrow();

            int[] pins = new int[AuricleDataLength];

            try
            {
                // The 5-byte header is skipped. Values are read as 161 little-endian int16s
                // widened to int, and a short read yields an empty array.
                _Reader.ReadBytes(HeaderSize);
                for (int i = 0; i < pins.Length; i++)
                {
                    pins[i] = _Reader.ReadInt16();
                }
            }
            catch
            {
                pins = new int[0];
            }

            return pins;
        }

        private void VerifyOrThrow()
        {
            _Validator.VerifyNonNull(_Reader);
        }

        #endregion

        #endregion
    }
}
