using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The credentials the dongle holds: status, count, then a key version and key index each.
    /// </summary>
    public class SupportedSecurityCredentialsResponse : CommandResponseBase
    {
        public SupportedSecurityCredentialsResponse(byte status, IEnumerable<CredentialInfo> credentialInfo, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.JalvivikGetSupportedSecurityCredentials, status, packetInfo)
        {
            CredentialInfo = (credentialInfo ?? Enumerable.Empty<CredentialInfo>()).ToArray();
        }

        public IReadOnlyList<CredentialInfo> CredentialInfo { get; }

        public static CommandResponseBase CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            var credentials = new List<CredentialInfo>();
            if (status == 0 && data.Length > index + 1)
            {
                var count = data[index + 1];
                for (var i = 0; i < count && index + 3 + i * 2 < data.Length; i++)
                {
                    credentials.Add(new CredentialInfo(data[index + 2 + i * 2], data[index + 3 + i * 2]));
                }
            }

            return new SupportedSecurityCredentialsResponse(status, credentials, packetInfo);
        }
    }
}
