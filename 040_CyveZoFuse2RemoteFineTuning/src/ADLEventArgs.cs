using System;
using System.Collections.Generic;

namespace CyveZo.Fuse2.RemoteFineTuning
{
    /// <summary>
    /// Provides event args for the ADLChanged event
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class ADLEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the binaural item containing ADL properties for left and right instruments.
        /// </summary>
        /// <value>
        /// The ADL items, if internet is unavailable, the list will be empty
        /// </value>
        public List<ADLData> BinauralADLItems { get; set; }
    }
}
