using CyveZo.Fuse2.StringService.Interfaces;

namespace CyveZo.Fuse3.Configuration.Interfaces
{
    /// <summary>
    /// The program's configuration: its application preferences and the string service of the
    /// current language.
    /// </summary>
    public interface IConfigMan
    {
        IStringServiceManager StrServiceManager { get; set; }

        string GetApplicationPreference(string sPrefName);
    }
}
