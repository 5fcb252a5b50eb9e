namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Provides the result of SendCommand.
    /// </summary>
    public class SendResult
    {
        /// <summary>
        /// <para>Get whether destination has acknowledged command.</para>
        /// <para>Will return <c>true</c> if acknowledged, and <c>false</c> if not.</para>
        /// </summary>
        public bool Acknowledged { get; }

        /// <summary>
        /// <para>Get length of data received from destination.</para>
        /// <para>Return <c>0</c> if not acknowledged or none received.</para>
        /// </summary>
        public int Length { get; }

        /// <summary>
        /// <para>Get data received from destination.</para>
        /// <para>Return <c>null</c> if not acknowledged or none received.</para>
        /// </summary>
        public byte[] Data { get; }

        /// <summary>
        /// <para>Initializes a new instance of <c>SendResult</c>.</para>
        /// </summary>
        /// <param name="acknowledged">A value indicating whether destination has acknowledged.</param>
        /// <param name="length">Length of data received from destination.</param>
        /// <param name="data">Data received from destination.</param>
        public SendResult(bool acknowledged, int length, byte[] data)
        {
            Acknowledged = acknowledged;
            Length = length;
            Data = data;
        }

        /// <summary>
        /// <para>Initializes a new instance of <c>SendResult</c>.</para>
        /// </summary>
        /// <param name="acknowledged">A value indicating whether destination has acknowledged.</param>
        public SendResult(bool acknowledged)
        {
            // Length stays 0 and Data stays null.
            Acknowledged = acknowledged;
        }

        /// <summary>
        /// <para>Initializes a new instance of <c>SendResult</c>.</para>
        /// </summary>
        /// <param name="acknowledged">A value indicating whether destination has acknowledged.</param>
        /// <param name="length">Length of data received from destination.</param>
        public SendResult(bool acknowledged, int length)
        {
            Acknowledged = acknowledged;
            Length = length;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"{nameof(Acknowledged)}: {Acknowledged}, {nameof(Length)}: {Length}";
        }
    }
}
