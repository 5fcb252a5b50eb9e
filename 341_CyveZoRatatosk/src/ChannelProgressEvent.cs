using System;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Passed in channel progress events.
    /// </summary>
    public class ChannelProgressEvent : EventArgs
    {
        /// <summary>
        /// The percentage complete.
        /// </summary>
        public int Percentage { get; }

        /// <summary>
        /// Briefly, what is the channel doing while reporting progress.
        /// </summary>
        public string WhatAmIDoing { get; }

        /// <summary>
        /// The channel id of the channel associated with the event.
        /// </summary>
        public ChannelId ChannelId { get; }

        /// <summary>
        /// Instantiate a new progress event for the given channel.
        /// </summary>
        /// <param name="percentage">Value between 0 and 100. Note that passing a percentage of 100 will result in a ProgressEnded event.</param>
        /// <param name="channelId">The channel id of the channel.</param>
        /// <param name="whatAmIDoing">Brief description of what the channel is currently doing.</param>
        public ChannelProgressEvent(int percentage, ChannelId channelId, string whatAmIDoing)
        {
            // No range check is done here; the 0 to 100 range and the meaning of 100 rest on the
            // callers.
            Percentage = percentage;
            WhatAmIDoing = whatAmIDoing;
            ChannelId = channelId;
        }

        /// <summary>
        /// ChannelId may be null and is then rendered as empty text.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(Percentage)}: {Percentage}, {nameof(WhatAmIDoing)}: {WhatAmIDoing}, {nameof(ChannelId)}: {ChannelId}";
        }
    }
}
