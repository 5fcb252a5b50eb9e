namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// One AGC-O offset entry of frequency lowering. Properties holding an array of these name a
    /// custom serializer, which AttributeExtensions registers for the element and the array.
    /// </summary>
    public class FreqLowAgcoOffset
    {
    }
}
