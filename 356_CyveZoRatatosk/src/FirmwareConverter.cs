using System;
using System.IO;

namespace CyveZo.Ratatosk
{
    public abstract class FirmwareConverter
    {
        protected FirmwareConversion SupportedConversion;

        /// <summary>
        /// Converts a firmware to a different representation.
        /// </summary>
        /// <param name="fw">
        /// The firmware to convert
        /// </param>
        /// <param name="outPath">
        /// The optional parameter to use as the path for the converted firmware. If this 
        /// argument is null, the path will be generated based on the orginal firmware path 
        /// and conversion type.
        /// </param>
        /// <returns>
        /// The path of the converted firmware.
        /// </returns>
        internal abstract string Convert(Firmware fw, string outPath = null);

        /// <summary>
        /// Shorthand for conversions that need no certificate; a CLF conversion through this
        /// overload always throws because the certificate passed on is null.
        /// </summary>
        public static string Convert(Firmware fw, FirmwareConversion conversion, string outPath = null)
        {
            return Convert(fw, conversion, null, outPath);
        }

        /// <summary>
        /// Converts a Firmware object into a given form. 
        ///
        /// The certificate is necessary only for CLF conversions - if this parameter
        /// is set to null for any other conversion type, this method will produce the
        /// same output as if the certificate argument had been omitted
        /// </summary>
        /// <param name="fw">The Firmware object to convert</param>
        /// <param name="conversion">The firmware conversion to perform</param>
        /// <param name="certificate">The certificate used for CLF conversions</param>
        /// <param name="outPath">The optional parameter to use as the path for the convert firmware. If this 
        ///     argument is null, the path will be generated based on the orginal firmware path and conversion type.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     Raised when no Firmware object is provided when calling this method.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        ///     Raised in the following cases:
        ///
        ///     - A CLF conversion is requested but no certificate is provided;
        ///     - Received an unknown conversion type.
        /// </exception>
        /// <returns>The path of the converted firmware</returns>
        public static string Convert(Firmware fw, FirmwareConversion conversion, Certificate certificate, string outPath = null)
        {
            if (fw == null)
            {
                throw new ArgumentNullException("fw");
            }

            // The factory picks one concrete converter per conversion and hands the real work to
            // its instance Convert.
            FirmwareConverter converter;
            switch (conversion)
            {
                case FirmwareConversion.Stripped:
                    converter = new StripConverter();
                    break;
                case FirmwareConversion.Xlf:
                    converter = new XlfConverter();
                    break;
                case FirmwareConversion.Clf:
                    // The certificate check comes before the assignment, so a failed CLF request
                    // leaves the firmware's certificate untouched.
                    if (certificate == null)
                    {
                        throw new ArgumentException("No certificate specified. A certificate is required for CLF conversions.");
                    }

                    converter = new ClfConverter();
                    // The certificate is stored on the firmware itself, so it stays set after the
                    // conversion returns.
                    fw.Certificate = certificate;
                    break;
                default:
                    throw new ArgumentException(String.Format("Unknown conversion type '{0}'", conversion));
            }

            return converter.Convert(fw, outPath);
        }

        /// <summary>
        /// With no requested path, the output sits beside the source with the new extension, e.g.
        /// "dir/app.elf" with ".strp" gives "dir/app.strp".
        /// </summary>
        protected string GetOutputFilePath(string sourceFilePath, string reqFilePath, string extension)
        {
            if (reqFilePath == null)
            {
                var file = Path.GetFileNameWithoutExtension(sourceFilePath) + extension;
                var dir = Path.GetDirectoryName(sourceFilePath);
                // GetDirectoryName returns null for a root path or a null input, so no output
                // directory can be built.
                if (dir == null)
                {
                    throw new FirmwareException("Invalid file path supplied: {0}", sourceFilePath);
                }

                return Path.Combine(dir, file);
            }

            // Full paths are compared so that relative and absolute spellings of the input file
            // are both refused; the comparison is case-sensitive.
            if (Path.GetFullPath(sourceFilePath).Equals(Path.GetFullPath(reqFilePath)))
            {
                throw new FirmwareException("Requested output file was same as input file");
            }

            return reqFilePath;
        }

        protected static readonly Byte[] GN = System.Text.Encoding.ASCII.GetBytes("KEY_PLACEHOLDER!");

        protected static readonly Byte[] SHA256Key = System.Security.Cryptography.SHA256.HashData(GN);
    }
}
