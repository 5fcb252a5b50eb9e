namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A generic structure containing two values.
    /// </summary>
    /// <typeparam name="TFirst">
    /// The type param of the first value.
    /// </typeparam>
    /// <typeparam name="TSecond">
    /// The type param of the second value.
    /// </typeparam>
    public struct Pair<TFirst, TSecond>
    {
        public TFirst First;
        public TSecond Second;

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }
    }
}
