/*
 * Raw up and down link use-time counters, each with a read-only hours view.
 */
namespace CyveZo.XPlatform.ADL.Interface
{ 
    public interface IAdlPropertiesMagneticInduction
    {
        int UseTimeMiLinkDown { get; set; }
        double UseTimeMiLinkDownHours { get; }
        int UseTimeMiLinkUp { get; set; }
        double UseTimeMiLinkUpHours { get; }
    }
}
