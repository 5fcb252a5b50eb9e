using System;

using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Hosts.Common
{
    /// <summary>
    /// A host object a host fills to store it (the stand-alone host's fittings, questions and host data);
    /// like HostObject it is not read back from XML.
    /// </summary>
    public class PersistableObject : IPersistableHostObject
    {
        public string Version { get; set; }

        public HostObjectTypes DataType { get; set; }

        public string XMLData { get; set; }

        public void Load(string xml) { throw new NotSupportedException(); }
    }
}
