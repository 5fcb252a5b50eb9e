using System;

namespace CyveZo.Fuse2.Noah4Host.Interfaces
{
    /// <summary>
    /// The version of a program or file found on this machine.
    /// </summary>
    public interface IVersionInfo
    {
        Version Version { get; }
    }
}
