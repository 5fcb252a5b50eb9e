using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainServices
{
    /// <summary>
    /// Demos LEDs on one ear and reports when a demo becomes possible or impossible.
    /// </summary>
    public interface ILedDemoService
    {
        /// <summary>
        /// Fired when the possibility of demoing a LED changes
        /// </summary>
        event Action<bool> CanDemoChanged;

        /// <summary>
        /// Demos a LED
        /// </summary>
        /// <param name="ledId">The LED ID to demo</param>
        void DemoLed(string ledId);

        /// <summary>
        /// Determines if demoing a LED is possible
        /// </summary>
        /// <returns>True if a LED demo is possible: False otherwise</returns>
        bool IsDemoPossible();
    }
}
