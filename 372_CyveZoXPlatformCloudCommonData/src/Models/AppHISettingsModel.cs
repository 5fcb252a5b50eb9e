namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Model class holding both Left and Right side hearing instruments
    /// </summary>
    public class AppHISettingsModel
    {
        /// <summary>
        /// Either side may be null when only one instrument is present.
        /// </summary>
        public AppHISettingModel RightHIModel { get; set; }

        public AppHISettingModel LeftHIModel { get; set; }
    }
}
