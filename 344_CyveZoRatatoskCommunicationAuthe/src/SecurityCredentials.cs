/*
 * Holds the result of a credentials query: a success flag, a raw status byte, and credential
 * metadata that the constructor copies into a new list, so a null sequence throws and later
 * changes to the source are not seen.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Communication.Authentication
{
    public class SecurityCredentials
    {
        public IReadOnlyList<CredentialMetadata> CredentialInfo { get; }

        public bool IsSuccess { get; }

        public byte Status { get; }

        public SecurityCredentials(
            IEnumerable<CredentialMetadata> credentialInfos,
            byte status,
            bool isSuccess)
        {
            CredentialInfo = credentialInfos.ToList();
            Status = status;
            IsSuccess = isSuccess;
        }
    }
}
