/*
 * Preset categories with no explicit values, so Unknown is 0 and BtbPreset is 5.
 */
namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku2
{
    public enum PresetCategory
    {
        Unknown,
        NormalPreset,
        DaiPreset,
        AutoPhonePreset,
        SasPreset,
        BtbPreset
    }
}
