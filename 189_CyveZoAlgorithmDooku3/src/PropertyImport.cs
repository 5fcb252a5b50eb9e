using System;
using System.Linq;
using System.Reflection;
using System.Text;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core;
using CyveZo.Algorithm.Core.LinearAlgebra;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Property import base class.
    /// A descendant class containing methods corresponding to the individual properties required to initialize an algorithm.
    /// </summary>
    public class PropertyImport
    {
        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly AlgoLogger Logger = new AlgoLogger();

        /// <summary>
        /// The parsed script and the hash of its source are static, so every import instance shares
        /// one cache; a new instance with the same compressed data reuses the parsed script.
        /// </summary>
        static MatlabScriptReader _matlabScript;
        static int _calibrationDataHashCode;

        /// <summary>
        /// A null string gives an empty stream rather than an exception.
        /// </summary>
        static System.IO.MemoryStream GenerateStreamFromString(string value)
        {
            return new System.IO.MemoryStream(Encoding.UTF8.GetBytes(value ?? ""), false);
        }

        /// <summary>
        /// Constructor for the PropertyImport class.
        /// Expects a serialized MatlabScript as calibrationData.
        /// </summary>
        /// <param name="calibrationData">Serialized MatlabScript.</param>
        /// <param name="compressed">If true, the calibration data is decompressed before reading.</param>
        protected PropertyImport(string calibrationData, bool compressed = true)
        {

            // Only the string hash is compared, so two different calibration strings with equal
            // hash codes would reuse the earlier parse. A null calibrationData throws here.
            var hash = calibrationData.GetHashCode();
            // Uncompressed data is always parsed again; the cache applies only to compressed
            // input.
            if (!compressed || _calibrationDataHashCode != hash)
                _matlabScript = null;

            if (_matlabScript != null)
                return;
            // The hash is stored before parsing, so if decompression or parsing throws, the hash
            // and a null script are left behind and the next call parses again.
            _calibrationDataHashCode = hash;

            Logger.Trace($"Parameter {nameof(calibrationData)} = {_calibrationDataHashCode}, {nameof(compressed)} = {compressed}");

            if (compressed)
            {
                calibrationData = Compress.DecompressString(calibrationData);
                // Only the leading lines that start with '%' are logged, as the calibration
                // header; logging stops at the first other line.
                var first = calibrationData.Split('\n').TakeWhile(t => t.StartsWith("%"));
                Logger.Debug(string.Join(Environment.NewLine, first)); // calibration header
            }

            _matlabScript = new MatlabScriptReader(GenerateStreamFromString(calibrationData));
        }

        /// <summary>
        /// Read and check all properties.
        /// </summary>
        public void ReadAndCheckAllProperties()
        {
            // Only public methods declared on DirectionalityCalibrationImport are invoked,
            // whatever the runtime type; each must take no parameters, or Invoke throws.
            var methodInfos = typeof(DirectionalityCalibrationImport)
                .GetMethods()
                .Where(m => m.DeclaringType == typeof(DirectionalityCalibrationImport));
            foreach (var method in methodInfos)
                // Read and check
                method.Invoke(this, null);
        }

        /// <summary>
        /// Read a scalar property.
        /// </summary>
        /// <typeparam name="T">Type of scalar.</typeparam>
        /// <param name="name">Name of scalar property.</param>
        /// <returns>Scalar value.</returns>
        protected T Read<T>(string name)
        {
            // A missing name is not an error: it logs a warning and returns default(T), e.g. 0 for
            // numbers.
            if (!Exists(name))
            {
                Logger.Warning($"The name '{name}' does not exist");
                return default(T);
            }

            // Convert.ChangeType rounds to even when narrowing to integers, e.g. 2.5 becomes 2,
            // and throws on overflow.
            return (T) Convert.ChangeType(_matlabScript.Read(name), typeof (T));
        }

        protected static bool Exists(string name)
        {
            return _matlabScript.Exists(name);
        }

        /// <summary>
        /// Read and validate a scalar property.
        /// </summary>
        /// <typeparam name="T">Type of scalar.</typeparam>
        /// <param name="name">Name of scalar property.</param>
        /// <param name="min">Lower limit.</param>
        /// <param name="max">Upper limit.</param>
        /// <returns>Scalar value.</returns>
        protected T ReadAndValidate<T>(string name, double min, double max) where T : struct
        {
            // Unlike a bad value, a missing name does not throw; the caller gets default(T), which
            // may lie outside [min, max].
            if (!Exists(name))
            {
                Logger.Warning($"The name '{name}' does not exist");
                return default(T);
            }
            var mValue = _matlabScript.Read(name);
            // Written as negations so a NaN value fails both comparisons and is rejected.
            if (!(mValue >= min) || !(mValue <= max))
            {
                throw new PropertyValidationException($"{name} shall be between {min} and {max}");
            }
            // The range check runs on the unconverted value, so a value in range may still be
            // rounded by the conversion to T.
            return (T)Convert.ChangeType(mValue, typeof(T));
        }

        /// <summary>
        /// Read and validate a scalar property.
        /// </summary>
        /// <typeparam name="T">Type of scalar.</typeparam>
        /// <param name="name">Name of scalar property.</param>
        /// <param name="acceptedValues">
        /// Property value must be one of the acceptedValues
        /// </param>
        /// <returns>Scalar value.</returns>
        protected T ReadAndValidate<T>(string name, T[] acceptedValues) where T : struct
        {
            if (!Exists(name))
            {
                Logger.Warning($"The name '{name}' does not exist");
                return default(T);
            }
            var mValue = _matlabScript.Read(name);
            // The value is converted before the comparison, so e.g. 2.4 read as int becomes 2 and
            // can match an accepted 2.
            var value = (T)Convert.ChangeType(mValue, typeof(T));

            var found = acceptedValues.Any(a => a.Equals(value));
            if (!found)
            {
                throw new PropertyValidationException($"{name} shall be between {string.Join(", ", acceptedValues)}");
            }
            return value;
        }

        /// <summary>
        /// Read and validate a vector property.
        /// </summary>
        /// <param name="name">Name of vector property.</param>
        /// <param name="arraySize">Expected number of elements.</param>
        /// <param name="min">Lower limit.</param>
        /// <param name="max">Upper limit.</param>
        /// <returns>Vector value.</returns>
        protected Vector ReadAndValidate(string name, int arraySize, double min, double max)
        {
            return ReadAndValidate(name, new[]{ arraySize},  min, max);
        }

        /// <summary>
        /// Read and validate a vector property.
        /// </summary>
        /// <param name="name">Name of vector property.</param>
        /// <param name="arraySize">Accepted numbers of elements.</param>
        /// <param name="min">Lower limit.</param>
        /// <param name="max">Upper limit.</param>
        /// <returns>Vector value.</returns>
        protected Vector ReadAndValidate(string name, int[] arraySize, double min, double max)
        {
            // A missing vector returns null rather than an empty vector; callers must check.
            if (!Exists(name))
            {
                Logger.Warning($"The name '{name}' does not exist");
                return null;
            }
            // Only the last accepted size decides whether an array or a single scalar is read; a
            // scalar read is wrapped as a one-element vector.
            var mValue = arraySize.Last() > 1 ? _matlabScript.ReadArray(name) : new Vector(1, _matlabScript.Read(name));
            // With one accepted size the length must match exactly, and that message is given
            // before the general one.
            if (arraySize.Length == 1 && mValue.Length != arraySize.First())
            {
                throw new PropertyValidationException($"{name} shall have {arraySize.First()} elements");
            }

            var found = arraySize.Contains(mValue.Length);
            if (!found)
            {
                var serializer = new CyveZo.Ratatosk.ValueSerializer.ArraySerializer<int>();
                string strArr = serializer.Serialize(arraySize);
                throw new PropertyValidationException($"{name} shall have elements in range {strArr}");
            }

            // Negated comparisons so that NaN from min or max fails validation.
            if (!(Matlab.min(mValue) >= min) || !(Matlab.max(mValue) <= max))
            {
                throw new PropertyValidationException($"{name} shall be between {min} and {max}");
            }

            return mValue;
        }
    }
}
