namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    using System;

    /// <summary>
    /// Class for Ear Piece serializer
    /// </summary>
    public class EarPieceConfigurationSerializer : ValueSerializer, IStringSerializer<EarPieceConfiguration>
    {
        /// <summary> Serializes the specified value. </summary>
        /// <param name="value"> The value. </param>
        /// <returns> The string. </returns>
        public override string Serialize(object value)
        {
            return this.ToString((EarPieceConfiguration)value);
        }

        /// <summary> De-serializes the specified text. </summary>
        /// <param name="text"> The text. </param>
        /// <returns> The object. </returns>
        public override object Deserialize(string text)
        {
            return this.FromString(text);
        }

        /// <summary>
        /// To the string.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>string.</returns>
        public string ToString(EarPieceConfiguration instance)
        {
            // The text form is whatever the registered byte[] serializer produces for the three
            // bytes.
            return CreateSerializer(typeof(byte[])).Serialize(instance.ToByteArray());
        }

        /// <summary>
        /// Froms the string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>EarPieceConfiguration.</returns>
        /// <exception cref="FormatException">The text is not an array of 3 bytes.</exception>
        public EarPieceConfiguration FromString(string text)
        {
            var instance = (byte[])CreateSerializer(typeof(byte[])).Deserialize(text);

            // A null result or any length other than 3 is rejected, so a partial or padded array
            // never yields a configuration.
            if (instance == null || instance.Length != 3)
            {
                throw new FormatException($"Bad format. '{text}' is not an array of 3 bytes.");
            }

            return new EarPieceConfiguration
                       {
                           VentConfiguration = instance[0], 
                           TubeLength = instance[1],
                           DomeSize = instance[2]
                       };
        }
    }
}
