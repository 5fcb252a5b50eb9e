/*
 * Holds the total use time spent streaming from a phone.
 */
namespace CyveZo.XPlatform.ADL.Interface
{
    public interface IAdlPropertiesPhone
    {
        double UseTimeInPhoneStreaming { get; set; }
    }
}
