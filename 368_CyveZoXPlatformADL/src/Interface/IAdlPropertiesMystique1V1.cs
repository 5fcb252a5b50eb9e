namespace CyveZo.XPlatform.ADL.Interface
{
    /// <summary>
    /// Mystique1 layout version 1 carries the versioned Dooku2 statistics.
    /// </summary>
    public interface IAdlPropertiesMystique1V1 : IAdlPropertiesVersion
    {
    }
}
