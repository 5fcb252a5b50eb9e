/*
 * Parses the reply to the fitting-authentication certificate command. A reply of at least 10 bytes
 * from index gives a status at index, a certificate length byte at index + 8 and the certificate
 * from index + 10. A reply of exactly 2 bytes becomes an error response built by the private
 * constructor. ToString adds the certificate as hex only for successful replies.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Communication.Cpd.Stack;
using CyveZo.Ratatosk;

namespace CyveZo.Ratatosk.Communication.Cpd.Response
{
    [ExcludeFromCodeCoverage]
    public class FittingAuthCertificateResponse : FittingCommandResponseBase, IFittingAuthCertificateResponse
    {
        public IReadOnlyCollection<byte> EncryptedCertificate { get; }

        public FittingAuthCertificateResponse(byte status, IncomingPacketInfo packetInfo, IReadOnlyCollection<byte> encryptedCertificate) : base(JalvivikCommandOpcode.JalvivikGetFittingAuthCertificate, status, packetInfo)
        {
            EncryptedCertificate = encryptedCertificate ?? throw new System.ArgumentNullException(nameof(encryptedCertificate));
        }

        /// <summary>
        /// Used only for the 2-byte error reply; it passes the error code to the base instead of a
        /// status and leaves EncryptedCertificate null.
        /// </summary>
        private FittingAuthCertificateResponse(FittingAuthErrorCode errorCode, IncomingPacketInfo packetInfo) : base(JalvivikCommandOpcode.JalvivikGetFittingAuthCertificate, errorCode, packetInfo)
        {
        }

        public static FittingAuthCertificateResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            // Fewer than 10 bytes after index cannot hold the header, unless exactly 2 bytes
            // remain; that case is read as an error reply whose second byte is the error code.
            if (index < 0 || data.Length - index < 10)
            {
                if (data.Length - index == 2)
                {
                    return new FittingAuthCertificateResponse((FittingAuthErrorCode)data[index + 1], packetInfo);
                }
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            var status = data[index];
            // Example: with index 0 and a length byte of 16 at offset 8, bytes 10 to 25 are the
            // certificate; the bytes between the status and offset 8 are not read.
            var certificateStorage = data[index + 6 + 2];
            // A certificate that runs short of its length byte is rejected.
            if (data.Length - index - 10 <  certificateStorage) throw new ArgumentException("Invalid Certificate data", nameof(data));
            // Take stops at the length byte, so any bytes after the certificate are dropped.
            return new FittingAuthCertificateResponse(status, packetInfo, data.Skip(index+10).Take(certificateStorage).ToArray());
        }

        public override string ToString()
        {
            if (!IsSuccess)
            {
                return base.ToString();
            }
            return base.ToString() + ", EncryptedCertificate: " + EncryptedCertificate.ToHexString();
        }
    }
}
