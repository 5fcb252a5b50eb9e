namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A generic structure containing three values.
    /// </summary>
    /// <typeparam name="TFirst">
    /// The type param of the first value.
    /// </typeparam>
    /// <typeparam name="TSecond">
    /// The type param of the second value.
    /// </typeparam>
    /// <typeparam name="TThird">
    /// The type param of the third value.
    /// </typeparam>
    public struct Triple<TFirst, TSecond, TThird>
    {
        /// <summary>
        /// The fields are public and mutable; the serializer sets them directly through an object
        /// initializer.
        /// </summary>
        public TFirst First;
        public TSecond Second;
        public TThird Third;

        public Triple(TFirst first, TSecond second, TThird third)
        {
            First = first;
            Second = second;
            Third = third;
        }
    }
}
