using System.Collections.Generic;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Describes information about the flash of a platform.
    /// </summary>
    public interface IFlashInfo
    {
        /// <summary>
        /// Gets the properties to display for the flash.
        /// </summary>
        /// <returns>The display properties as name/value pairs.</returns>
        IReadOnlyDictionary<string, string> GetDisplayProperties();
    }
}
