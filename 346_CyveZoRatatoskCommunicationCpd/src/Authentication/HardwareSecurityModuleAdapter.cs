/*
 * Implements the hardware security module adapter by passing each fitting-auth request straight to
 * the HCI layer given at construction. Each request carries its key version, key index, fitting
 * type and challenge, and the layer's response is returned unchanged. Supported credentials are
 * the exception. That reply is turned into a SecurityCredentials object holding one metadata entry
 * per credential, together with the status as a byte and the success flag.
 */
using System;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Ratatosk.Communication.Cpd.Stack;
using CyveZo.Ratatosk.Communication.Authentication;

namespace CyveZo.Ratatosk.Communication.Cpd.Authentication
{
    /// <summary>
    /// Hardware security module implementation that forwards the requests to the HCI layer.
    /// </summary>
    public class HardwareSecurityModuleAdapter : IHardwareSecurityModuleAdapter
    {
        private readonly IJalvivikHciLayer _hciLayer;

        public HardwareSecurityModuleAdapter(IJalvivikHciLayer hciLayer)
        {
            // A null layer fails here at construction rather than on the first request.
            this._hciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));
        }

        public IFittingAuthKeysResponse GetFittingAuthKeys(
            ushort keyVersion,
            ushort keyIndex,
            ushort fittingType,
            byte[] hiChallenge)
        {
            return this._hciLayer.JalvivikGetFittingAuthKeys(keyVersion, keyIndex, fittingType, hiChallenge);
        }

        public IFittingAuthFromSessionTokenResponse GetFittingAuthKeysFromSessionToken(
            ushort keyVersion,
            ushort keyIndex,
            ushort fittingType,
            byte[] hiChallenge,
            byte[] tokenBaseKey)
        {
            return this._hciLayer.JalvivikGetFittingAuthKeysFromSessionToken(keyVersion, keyIndex, fittingType, hiChallenge, tokenBaseKey);
        }

        public IFittingAuthCertificateResponse GetFittingAuthCertificate(
            ushort keyVersion,
            ushort keyIndex,
            ushort fittingType,
            byte[] hiChallenge)
        {
            return this._hciLayer.JalvivikGetFittingAuthCertificate(keyVersion, keyIndex, fittingType, hiChallenge);
        }

        public SecurityCredentials GetSupportedCredentials()
        {
            // The layer must also implement IHciLayerEx; otherwise this cast throws
            // InvalidCastException.
            SupportedSecurityCredentialsResponse response = ((CyveZo.Nibelung.HCI.IHciLayerEx)this._hciLayer).JalvivikGetSupportedCredentials();
            var credentialList = response.CredentialInfo;
            var metaDataList = new System.Collections.Generic.List<CredentialMetadata>();
            // Credentials keep their order, and an empty credential list gives an empty metadata
            // list.
            foreach (var credential in credentialList)
                metaDataList.Add(CredentialsInfoConverter(credential));
            var ret = new SecurityCredentials(metaDataList, (byte)response.Status, response.IsSuccess);
            return ret;
        }

        internal CredentialMetadata CredentialsInfoConverter(CredentialInfo credentialInfo)
        {
            // Only key version, key index and fitting type are carried into the metadata.
            return new CredentialMetadata(credentialInfo.KeyVersion, credentialInfo.KeyIndex, credentialInfo.FittingType);
        }
    }
}
