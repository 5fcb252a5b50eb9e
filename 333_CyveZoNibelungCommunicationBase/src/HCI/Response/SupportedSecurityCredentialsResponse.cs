using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The credentials the dongle holds: status, count, then a key version, key index and fitting type each.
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
                for (var i = 0; i < count && index + 4 + i * 3 < data.Length; i++)
                {
                    credentials.Add(new CredentialInfo(data[index + 2 + i * 3], data[index + 3 + i * 3], data[index + 4 + i * 3]));
                }
            }

            return new SupportedSecurityCredentialsResponse(status, credentials, packetInfo);
        }
    }
}
