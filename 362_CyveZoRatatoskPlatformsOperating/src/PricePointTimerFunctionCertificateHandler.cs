/*
 * Gives certificate access over a channel using the Classic protocol. One method puts a
 * price-point and timer certificate into the layout item named PricePointCertificate and writes
 * that item over the channel. The other reads the first fingerprint layout item from the product
 * and returns its bytes. Both look up their item in the blackboard's storage layout and throw
 * BlackboardException when it is missing.
 */
using CyveZo.C5.Dooku1.Hybrid.Shared;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System;
using System.Linq;
using CertificateLayoutItem = CyveZo.Ratatosk.NvramLayout.CertificateLayoutItem;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    public class PricePointTimerFunctionCertificateHandler : BlackboardComponent
    {
        public void WritePricePointCertificate(Channel channel, PricePointAndTimerCertificate certificate)
        {
            if (channel == null) throw new ArgumentNullException("channel");

            // Any other protocol is rejected before the layout is searched.
            if (channel.CurrentProtocol != Protocols.Classic)
                throw new NotSupportedException("Protocol " + channel.CurrentProtocol + " not supported");

            if (certificate == null) throw new ArgumentNullException("certificate", "PricePointAndTimerCertificate can not be null");

            var pricePointCertificate = this.Blackboard.StorageLayout.LayoutItems.Values.OfType<CertificateLayoutItem>().FirstOrDefault(li => li.DisplayName == "PricePointCertificate");
            if (pricePointCertificate == null) throw new BlackboardException("Could not find PricePointCertificate.");

            pricePointCertificate.Certificate = certificate;

            pricePointCertificate.Write(channel);
        }

        public Byte[] GetFingerPrint(Channel channel)
        {
            if (channel == null) throw new ArgumentNullException("channel");

            if (channel.CurrentProtocol != Protocols.Classic)
                throw new NotSupportedException("Protocol " + channel.CurrentProtocol + " not supported");

            var fingerprint = this.Blackboard.StorageLayout.LayoutItems.Values.OfType<FingerprintLayoutItem>().FirstOrDefault();
            if (fingerprint == null) throw new BlackboardException("Could not find Fingerprint.");

            // Read refreshes the item over the channel before its Fingerprint is returned.
            fingerprint.Read(channel);

            return fingerprint.Fingerprint;
        }
    }
}
