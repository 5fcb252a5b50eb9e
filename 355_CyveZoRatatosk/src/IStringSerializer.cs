namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Converts values of one type to and from their text form.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the values.
    /// </typeparam>
    public interface IStringSerializer<T>
    {
        string ToString(T instance);

        T FromString(string text);
    }
}
