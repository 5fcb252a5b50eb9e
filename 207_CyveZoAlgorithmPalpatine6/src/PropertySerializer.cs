using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Provides serialization of dictionaries:
    /// </summary>
    /// <typeparam name="T">
    /// </typeparam>
    public class DictionarySerializer<T> : ValueSerializer, IStringSerializer<Dictionary<string, T>>
    {
        /// <summary>
        /// Parses text to create a reference type based.
        /// </summary>
        /// <param name="text">
        /// The text to parse. Example: "key0:value0;key1:value1"
        /// </param>
        /// <returns>
        /// A reference type instance.
        /// </returns>
        public Dictionary<string, T> FromString(string text)
        {
            // Braces become spaces so that the "{...}" produced by ToString parses back. Keys and
            // values must not contain ':' or ';'.
            var objects = from string s in text.Replace('{', ' ').Replace('}', ' ').Split(';')
                          select s.Trim().Split(':');

            var result = new Dictionary<string, T>();
            foreach (var stringArray in objects)
            {
                // Entries that do not split into exactly two parts, such as empty ones, are
                // skipped without any error.
                if (stringArray.Length == 2)
                {
                    // A repeated key throws through Dictionary.Add, and the conversion uses the
                    // current culture.
                    result.Add(stringArray[0].Trim(), (T)Convert.ChangeType(stringArray[1].Trim(), typeof(T)));
                }                
            }

            return result;
        }

        /// <summary>
        /// Gets a text representation of the given dictionary instance.
        /// </summary>
        /// <param name="instance">
        /// The instance to serialize.
        /// </param>
        /// <returns>
        /// A text representing the instance. Example: "{key0:value0;key1:value1}"
        /// </returns>
        public string ToString(Dictionary<string, T> instance)
        {
            var text = "";
            foreach (var key in instance.Keys)
            {
                // Strings are built by concatenation, so the cost grows quadratically with the
                // number of entries.
                text = text + key.Trim() + ":" + instance[key].ToString().Trim() + ";";
            }
            // An empty dictionary gives "{}", and FromString reads that back as an empty
            // dictionary.
            return "{" + text.TrimEnd(';') + "}";
        }

        /// <summary>
        /// Gets a .NET instance based on its string representation.
        /// </summary>
        /// <param name="text">
        /// The string to deserialize.
        /// </param>
        /// <returns>
        /// An instance of a .NET type.
        /// </returns>
        public override object Deserialize(string text)
        {
            return this.FromString(text);
        }

        /// <summary>
        /// Gets a string representation of the given .NET instance.
        /// </summary>
        /// <param name="value">
        /// The value to serialize.
        /// </param>
        /// <returns>
        /// A string representing the .NET instance.
        /// </returns>
        public override string Serialize(object value)
        {
            return this.ToString((Dictionary<string, T>)value);
        }
    }

    /// <summary>
    /// Provides serialization of enums:
    /// </summary>
    /// <typeparam name="T">
    /// The type of enum.
    /// </typeparam>
    public class EnumSerializer<T> : ValueSerializer, IStringSerializer<T>
    {
        /// <summary>
        /// Parses text to create a reference type based.
        /// </summary>
        /// <param name="text">
        /// The text to parse.
        /// </param>
        /// <returns>
        /// A reference type instance.
        /// </returns>
        public T FromString(string text)
        {
            // Parsing is case-sensitive; an unknown name throws, and so does a null or empty one.
            return (T)Enum.Parse(typeof(T), text);
        }

        /// <summary>
        /// Gets a text representation of the given enum instance.
        /// </summary>
        /// <param name="instance">
        /// The instance to serialize.
        /// </param>
        /// <returns>
        /// A text representing the instance.
        /// </returns>
        public string ToString(T instance)
        {
            // A value that is not a named member comes out as a number, and Enum.Parse still
            // accepts that number.
            return instance.ToString();
        }

        /// <summary>
        /// Gets a .NET instance based on its string representation.
        /// </summary>
        /// <param name="text">
        /// The string to deserialize.
        /// </param>
        /// <returns>
        /// An instance of a .NET type.
        /// </returns>
        public override object Deserialize(string text)
        {
            return this.FromString(text);
        }

        /// <summary>
        /// Gets a string representation of the given .NET instance.
        /// </summary>
        /// <param name="value">
        /// The value to serialize.
        /// </param>
        /// <returns>
        /// A string representing the .NET instance.
        /// </returns>
        public override string Serialize(object value)
        {
            return this.ToString((T)value);
        }
    }

    /// <summary>
    /// Provides generic conversion methods
    /// </summary>
    public class GenericConverter
    {
        /// <summary>
        /// Parses a value of type T1 into a value of type T2
        /// </summary>
        /// <typeparam name="T">The IConvertible to convert to</typeparam>
        /// <param name="sourceValue">The value to parse</param>
        /// <returns>An instance of type T</returns>
        public static T Parse<T>(string sourceValue) where T : IConvertible
        {
            // Uses the current culture, so how decimal separators are read depends on the machine.
            return (T) Convert.ChangeType(sourceValue, typeof (T));
        }

        /// <summary>
        /// Parses a value of type T1 into a value of type T2
        /// </summary>
        /// <typeparam name="T">The IConvertible to convert to</typeparam>
        /// <param name="sourceValue">The value to parse</param>
        /// <param name="provider"></param>
        /// <returns>An instance of type T</returns>
        public static T Parse<T>(string sourceValue, IFormatProvider provider) where T : IConvertible
        {
            // Pass CultureInfo.InvariantCulture when the text has to be read the same way on every
            // machine.
            return (T) Convert.ChangeType(sourceValue, typeof (T), provider);
        }
    }

    /// <summary>
    /// Provides serialization of <see cref="System.Collections.Generic.List{T}"/>.
    /// </summary>
    public class ListSerializer<T> : ValueSerializer, IStringSerializer<List<T>>
    {
        /// <summary>
        /// Parses text to create a List of type T based.
        /// </summary>
        /// <param name="text">
        /// The text to parse.
        /// </param>
        /// <returns>
        /// A interval.
        /// </returns>
        public List<T> FromString(string text)
        {
            // Uses the non-generic array serializer and casts its result to T[].
            return ((T[])ArrayStringSerializer.FromString(text, typeof(T))).ToList();
        }

        /// <summary>
        /// Gets a text representation of the given List.
        /// </summary>
        /// <param name="instance">
        /// The instance to serialize.
        /// </param>
        /// <returns>
        /// A text representing the instance.
        /// </returns>
        public string ToString(List<T> instance)
        {
            // Copies the list to an array; throws if the list is null.
            return ArrayStringSerializer.ToString(instance.ToArray());
        }

        /// <summary>
        /// Gets a .NET instance based on its string representation.
        /// </summary>
        /// <param name="text">
        /// The string to deserialize.
        /// </param>
        /// <returns>
        /// An instance of a .NET type.
        /// </returns>
        public override object Deserialize(string text)
        {
            return this.FromString(text);
        }

        /// <summary>
        /// Gets a string representation of the given .NET instance.
        /// </summary>
        /// <param name="value">
        /// The value to serialize.
        /// </param>
        /// <returns>
        /// A string representing the .NET instance.
        /// </returns>
        public override string Serialize(object value)
        {
            return this.ToString((List<T>)value);
        }
    }

    /// <summary>
    /// Provides serialization of <see cref="MathNet.Numerics.LinearAlgebra.Matrix"/>.
    /// </summary>
    public class MatrixSerializer : ValueSerializer, IStringSerializer<Matrix>
    {
        /// <summary>
        /// Parses text to create a Matrix object.
        /// </summary>
        /// <param name="text">
        /// The text to parse.
        /// </param>
        /// <returns>
        /// A Matrix object.
        /// </returns>
        public Matrix FromString(string text)
        {
            // The text has to describe a two-dimensional array, or the cast to double[,] fails.
            return (Matrix)Matrix.Create((double[,])ArrayStringSerializer<double>.FromString(text));
        }

        /// <summary>
        /// Gets a text representation of a Matrix.
        /// </summary>
        /// <param name="instance">
        /// The Matrix instance to serialize.
        /// </param>
        /// <returns>
        /// A text representation of the Matrix.
        /// </returns>
        public string ToString(Matrix instance)
        {
            // Writes out a copy of the matrix data; the matrix itself is left untouched.
            return ArrayStringSerializer<double>.ToString(instance.CopyToArray());
        }

        /// <summary>
        /// Gets a .NET instance based on its string representation.
        /// </summary>
        /// <param name="text">
        /// The string to deserialize.
        /// </param>
        /// <returns>
        /// A Matrix instance.
        /// </returns>
        public override object Deserialize(string text)
        {
            return this.FromString(text);
        }

        /// <summary>
        /// Gets a string representation of the given Matrix instance.
        /// </summary>
        /// <param name="value">
        /// The Matrix instance to serialize.
        /// </param>
        /// <returns>
        /// A text representation of the Matrix instance.
        /// </returns>
        public override string Serialize(object value)
        {
            return ToString((Matrix)value);
        }
    }

    /// <summary>
    /// Provides serialization of <see cref="MathNet.Numerics.LinearAlgebra.Vector"/>.
    /// </summary>
    public class VectorSerializer : ValueSerializer, IStringSerializer<Vector>
    {
        /// <summary>
        /// Parses text to create a Vector object.
        /// </summary>
        /// <param name="text">
        /// The text to parse.
        /// </param>
        /// <returns>
        /// A Vector object.
        /// </returns>
        public Vector FromString(string text)
        {
            // The text has to describe a one-dimensional array of doubles.
            return new Vector((double[])ArrayStringSerializer.FromString(text, typeof(double)));
        }

        /// <summary>
        /// Gets a text representation of a Vector.
        /// </summary>
        /// <param name="instance">
        /// The Vector instance to serialize.
        /// </param>
        /// <returns>
        /// A text representation of the Vector.
        /// </returns>
        public string ToString(Vector instance)
        {
            // Relies on Vector's explicit conversion to double[].
            return ArrayStringSerializer.ToString((double[])instance);
        }


        /// <summary>
        /// Gets a .NET instance based on its string representation.
        /// </summary>
        /// <param name="text">
        /// The string to deserialize.
        /// </param>
        /// <returns>
        /// A Vector instance.
        /// </returns>
        public override object Deserialize(string text)
        {
            return this.FromString(text);
        }

        /// <summary>
        /// Gets a string representation of the given Vector instance.
        /// </summary>
        /// <param name="value">
        /// The Vector instance to serialize.
        /// </param>
        /// <returns>
        /// A text representation of the Vector instance.
        /// </returns>
        public override string Serialize(object value)
        {
            return ToString((Vector)value);
        }
    }
}
