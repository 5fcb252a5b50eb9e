namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Values start at 1, so default(ProductPropertyId) is 0 and names no member.
    /// </summary>
    public enum ProductPropertyId
    {
        // want to map the selected User Frequency with a crossover to the related settings 
        FrequencySet = 1,
    }
}
