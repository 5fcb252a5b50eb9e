namespace CyveZo.Algorithm.Dooku3
{
    using System.Collections.Generic;

    /// <summary>
    /// This class handles direct readings
    /// </summary>
    public interface IDirectReadHandler
    {
        /// <summary>
        /// Parses the HIMA files to extract all signals to direct read.
        /// </summary>
        void Setup(Dictionary<string, object> varList);
    }
}
