/*
 * Names three gain adjustment properties: band quantity, maximum gain and maximum output.
 */
namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public enum GainAdjustmentPropertyTypes
    {
        BandQuantity,
        MaxGain,
        MaxOutput
    }
}
