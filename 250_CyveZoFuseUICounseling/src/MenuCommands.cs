/*
 * String names of the six menu commands, from closing the file to showing help, which can be
 * listed through the inherited GetConstants.
 */
namespace CyveZo.Fuse.UI.Counseling
{
    public class MenuCommands : Constants
    {
        public const string FileClose = "FileClose";
        public const string EditSettings = "EditSettings";
        public const string EditLanguage = "EditLanguage";
        public const string ToolsCalibrateSpeakers = "ToolsCalibrateSpeakers";
        public const string HelpContents = "HelpContents";
        public const string HelpAbout = "HelpAbout";
    }
}
