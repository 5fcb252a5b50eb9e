using System.Collections.Generic;

namespace CyveZo.Fuse3.Presentation.Interfaces;

/// <summary>
/// Contract to hold Regions and bind to data
/// </summary>
public interface IRegionsContainer
{
    /// <summary>
    /// Names of the regions this container holds; read-only reference, contents may change.
    /// </summary>
    IList<string> Regions { get; }
    bool NotAutoPopulate { get; set; }
    bool IsPopulated { get; set; }
}
