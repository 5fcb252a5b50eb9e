using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.Hosts.Interfaces
{
    /// <summary>
    /// One stored piece of a fitting (a product side, the questions or the others data) as the
    /// host keeps it: XMLData holds the content, DataType and Version say what it is.
    /// </summary>
    public interface IPersistableHostObject
    {
        HostObjectTypes DataType { get; set; }
        string Version { get; set; }
        string XMLData { get; set; }
    }
}
