/*
 * Two wizard view names; "TextbasedWizardPrograms" has a lower-case b, unlike
 * "TextBasedWizardCharts".
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class TextBasedWizardNames
    {
        public const string Charts = "TextBasedWizardCharts";
        public const string Programs = "TextbasedWizardPrograms";
    }
}
