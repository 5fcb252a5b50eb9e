/*
 * Holds one entry of the About dialog's component list. The constructor fixes the display name,
 * folder, version text, date and size in bytes, and the private setters keep them read-only to
 * outside code afterwards.
 */
namespace CyveZo.Fuse2.JALLERIX.ViewModels
{
    using System;
    using System.Runtime;

    public class AboutComponentViewModel
    {
        public static readonly string VersionPropertyName = "Version";
        public AboutComponentViewModel(string componentName, string path, string version, DateTime date, long size)
        {
            this.ComponentName = componentName;
            this.Path = path;
            this.Version = version;
            this.Date = date;
            this.Size = size;
        }

        public string ComponentName { get; private set; }

        public string Path { get; private set; }

        public string Version { get; private set; }

        public DateTime Date { get; private set; }

        public long Size { get; private set; }
    }
}
