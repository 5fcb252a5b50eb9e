namespace CyveZo.XPlatform.ADL.Interface
{
    /// <summary>
    /// Dooku3 layout version 2 adds the tap counts.
    /// </summary>
    public interface IAdlPropertiesDooku3V2 : IAdlPropertiesTappingOnDevice
    {
    }
}
