/*
 * Event data for a credit update on a dynamic channel: the source channel id, the credit count
 * before, the credits added and the count now available. All are stored as given, with no check
 * that they add up. ToString shows only the channel id and the available count.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public class DynamicChannelAdditionalCreditsEventArgs : EventArgs
    {
        public ushort SourceCid { get; }
        public ushort PreviousAvailable { get; }
        public ushort AdditionalCredits { get; }
        public ushort CreditsAvailable { get; }

        public DynamicChannelAdditionalCreditsEventArgs(ushort sourceCid, ushort previousAvailable, ushort additionalCredits, ushort creditsAvailable)
        {
            SourceCid = sourceCid;
            PreviousAvailable = previousAvailable;
            AdditionalCredits = additionalCredits;
            CreditsAvailable = creditsAvailable;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"SourceCid: {SourceCid}, Credits Available: {CreditsAvailable}";
        }
    }
}
