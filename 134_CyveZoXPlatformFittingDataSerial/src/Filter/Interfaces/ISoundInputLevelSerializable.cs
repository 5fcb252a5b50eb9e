using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.FittingDataSerializable.Filter.Interfaces
{
    /// <summary>
    /// Attributes and methods needed for Target experiences based on sound input level.
    /// </summary>
    public interface ISoundInputLevelSerializable : IFilterSerializable
    {
        /// <summary>
        /// Input level for which the filter value applies
        /// </summary>
        public InputLevelDecibels SoundLevel { get; set; }

        /// <summary>
        /// Value that the algorithms expect for a particular technology filter
        /// </summary>
        public string Value { get; set; }
    }
}
