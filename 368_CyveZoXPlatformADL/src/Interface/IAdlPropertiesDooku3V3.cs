namespace CyveZo.XPlatform.ADL.Interface
{
    /// <summary>
    /// Dooku3 layout version 3 adds microphone clogging to version 2.
    /// </summary>
    public interface IAdlPropertiesDooku3V3 : IAdlPropertiesDooku3V2, IAdlPropertiesMicrophoneClogging
    {
    }
}
