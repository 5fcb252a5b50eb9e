using CyveZo.Ratatosk.Core.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A specialised serializer class for serializing multi-dimensional arrays.
    /// </summary>
    /// <remarks>
    /// The .net System.Xml.Serialization.XmlSerializer does not support serializing multi-dimensional arrays. 
    /// This class is used to achieve the serialization of these objects.
    /// </remarks>
    [Obsolete]
    internal class ArrayXmlSerializer
    {
        private const string Tag = "ArrayItem"; // serializing xml tag
        private readonly Type elementType;
        private XmlSerializer serializer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayXmlSerializer"/> class.
        /// </summary>
        /// <param name="type">
        /// The type of the array which is supposed to be serialized.
        /// </param>
        public ArrayXmlSerializer(Type type)
        {
            // Only array types are accepted; the element type is captured once and every Serialize
            // and Deserialize call is checked against it or uses it.
            if (!type.IsArray) throw new ArgumentException(Resources.MustBeArray);
            elementType = type.GetElementType();
        }

        /// <summary>
        /// The actual serialization method.
        /// </summary>
        /// <param name="writer">
        /// The xml writer.
        /// </param>
        /// <param name="array">
        /// The array to be serialized.
        /// </param>
        public void Serialize(XmlWriter writer, Array array)
        {
            if (array == null) throw new ArgumentNullException("array");
            // Only the element type is compared, not the rank, so arrays of any number of
            // dimensions with the matching element type pass this check.
            if (elementType != array.GetType().GetElementType())
                throw new ArgumentException(string.Format(
                    CultureInfo.InvariantCulture, Resources.WrongArrayType, elementType.Name));

            // The index list starts with one slot for dimension 0; RecursiveSerialize adds one
            // slot per deeper dimension before descending.
            var indices = new List<int> { 0 };
            // The outer element wraps the whole array, so the written XML nests one ArrayItem
            // level per dimension.
            writer.WriteStartElement(Tag);
            RecursiveSerialize(writer, array, 0, indices);
            writer.WriteEndElement();
        }

        private void RecursiveSerialize(XmlWriter writer, Array array, int dim, List<int> indices)
        {
            // if this is the last dimension, do the actual serialization
            if (dim == array.Rank - 1)
            {
                // Only the innermost dimension writes values; each element becomes its own
                // XmlSerializer document inside the innermost ArrayItem.
                serializer = new XmlSerializer(array.GetType().GetElementType());
                for (int x = 0; x < array.GetLength(dim); x++)
                {
                    indices[dim] = x;
                    serializer.Serialize(writer, array.GetValue(indices.ToArray()));
                }
                return;
            }

            // if it is a layer in between, recursively call this method
            indices.Add(0);
            for (var i = 0; i < array.GetLength(dim); i++)
            {
                indices[dim] = i;
                writer.WriteStartElement(Tag);
                RecursiveSerialize(writer, array, dim + 1, indices);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The actual deserialization method.
        /// </summary>
        /// <param name="reader">
        /// The xml reader.
        /// </param>
        /// <returns>
        /// The deserialized array.
        /// </returns>
        public Array Deserialize(XmlReader reader)
        {
            var lengths = new List<int>();
            var rawvalues = new List<object>();

            // recursively parse the xml. Determine the raw array lengths as well as the state of the serialized data.
            RecursiveDeserialize(reader, -1, lengths, rawvalues);

            // turn the per-dimension item totals into the length of each dimension
            for (var k = lengths.Count - 1; k > 0; k--)
                if (lengths[k - 1] > 0) lengths[k] /= lengths[k - 1];

            // build an array with the parsed lengths
            var array = Array.CreateInstance(elementType, lengths.ToArray());
            var indices = new int[lengths.Count];

            // recursivley fill array with values
            RecursiveConvertToArray(array, lengths, rawvalues, indices);

            // return array
            return array;
        }

        /// <summary>
        /// Reads the serialized xml.
        /// </summary>
        /// <param name="reader">
        /// The xml reader.
        /// </param>
        /// <param name="dim">
        /// The current dimension depth.
        /// </param>
        /// <param name="lengths">
        /// Holder for array lengths.
        /// </param>
        /// <param name="values">
        /// Holder for the values.
        /// </param>
        private void RecursiveDeserialize(XmlReader reader, int dim, IList<int> lengths, ICollection<object> values)
        {
            // One pass of the loop per xml node, so long arrays do not grow the stack.
            while (!reader.EOF) // until finished reading xml
            {
                // On closing an ArrayItem the reader steps up one level and keeps parsing siblings; at
                // the root level it stops.
                if (reader.NodeType == XmlNodeType.EndElement) // end of an ArrayItem xml tag
                {
                    reader.ReadEndElement();
                    if (dim <= 0) // this is the root tag
                        return;

                    dim--; // go up a level
                    continue;
                }

                if (reader.Name == Tag) // a new dimension level was reached
                {
                    // Each ArrayItem below the root is counted as an item of its parent dimension.
                    // A dimension is added the first time its depth is reached; later ArrayItem tags
                    // reuse the dimensions already found.
                    if (dim >= 0) lengths[dim]++;
                    dim++;
                    if (dim == lengths.Count)
                    {
                        lengths.Add(0); // add a new dimension length
                    }

                    // go down one xml level
                    reader.Read();
                    continue;
                }

                // now do the actual deserialization
                serializer = new XmlSerializer(elementType);

                // Totals are counted per dimension; for a 2x3 array the innermost dimension counts
                // all 6 values and the outer one 2 items, and Deserialize divides them into lengths.
                lengths[dim]++;
                values.Add(serializer.Deserialize(reader));
            }
        }

        /// <summary>
        /// Converts the deserialized data into the target array.
        /// </summary>
        /// <param name="array">
        /// The array to fill.
        /// </param>
        /// <param name="lengths">
        /// The lengths of the respective dimensions of the target array.
        /// </param>
        /// <param name="values">
        /// The deserialized values.
        /// </param>
        /// <param name="indices">
        /// The current indices to fill in the target array.
        /// </param>
        private static void RecursiveConvertToArray(Array array, IList<int> lengths, IList<object> values, int[] indices)
        {
            // Values are consumed from the front in row-major order, matching the order Serialize
            // wrote them.
            while (values.Count > 0)
            {
                array.SetValue(values[0], indices);
                values.RemoveAt(0);

                NextIndex(lengths, indices);
            }
        }

        /// <summary>
        /// Calulate next set of indices to fill the target array.
        /// </summary>
        /// <param name="lengths">
        /// The lengths of the respective dimensions of the array.
        /// </param>
        /// <param name="indices">
        /// The current indices.
        /// </param>
        private static void NextIndex(IList<int> lengths, IList<int> indices)
        {
            RecursiveNextIndex(lengths, indices.Count - 1, indices);
        }

        private static void RecursiveNextIndex(IList<int> lengths, int dim, IList<int> indices)
        {
            // Past dimension 0 the carry is dropped, so after the last element the indices wrap to
            // all zeros.
            if (dim < 0) return;

            // This works like an odometer: the last index moves fastest and carries into the
            // previous dimension when it reaches its length. For lengths {2,3}, {0,2} becomes
            // {1,0}.
            if (indices[dim] < lengths[dim] - 1) // if possible
            {
                indices[dim]++; // increase this dimension..
                return;
            }

            indices[dim] = 0; // ..else reset this dimension and goto next one
            dim--;
            RecursiveNextIndex(lengths, dim, indices);
        }
    }
}
