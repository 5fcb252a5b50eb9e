using System;
using System.Xml.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models
{
    /// <summary>
    /// One sound of the hearing-loss simulator, read from a SoundAsset element of HLSim.xml (its
    /// Name string ID and SoundName file name, as the counseling sound pages read them).
    /// </summary>
    public class SoundInfo : IDisposable
    {
        public ObjectName Name { get; set; }
        public string SoundName { get; set; }
        public string SoundPath { get; set; }

        public void Parse(XElement source)
        {
            XAttribute name = source.Attribute("Name");
            if (name != null)
                Name = ConfigMan.Instance.StrServiceManager.GetString(name.Value);
            SoundName = (string)source.Attribute("SoundName") ?? string.Empty;
        }

        public void Dispose()
        {
            Name = null;
        }
    }
}
