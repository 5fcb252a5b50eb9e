/*
 * Stores a host object's version, data type and XML as settable values; loading from XML throws
 * NotSupportedException.
 */
using System;

using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Hosts.Common
{
    /// <summary>
    /// Members are implemented explicitly, so they are reachable only through an
    /// IPersistableHostObject reference.
    /// </summary>
    internal class HostObject : IPersistableHostObject
    {
        string IPersistableHostObject.Version { get; set; }

        HostObjectTypes IPersistableHostObject.DataType { get; set; }

        string IPersistableHostObject.XMLData { get; set; }

        void IPersistableHostObject.Load(string xml) { throw new NotSupportedException(); }
    }
}
