using System;
using System.Collections.Generic;

namespace CyveZo.Fuse3.Presentation.Interfaces;

/// <summary>
/// Observable regions container using the 
/// observelr pattern
/// </summary>
public interface IRegionsContainerLoaded
{
    /// <summary>
    /// Dictionary that contain Region Name and IsLoaded flag
    /// </summary>
    IDictionary<string, bool> RegionsLoaded { get; }

    /// <summary>
    /// Function that is called when Region is loaded
    /// </summary>
    Action<string> RegionLoaded { get; }

    /// <summary>
    /// Function that is called when Region has loading completed
    /// for all the regions and children
    /// </summary>
    Action RegionLoadedCompleted { get; }
}
