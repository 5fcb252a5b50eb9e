/*
 * Pairs capability entries reported by the other side with locally held credential metadata and
 * picks one pair. GetCompatibleCertificates joins the two lists on key version and keeps pairs
 * whose fitting types match and whose credential key index lies in a window above the capability's
 * index. OrderCredentials sorts those pairs by preference, and MatchCredentials chains both stages
 * and takes the first result. Each stage is virtual and can be overridden on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication.Authentication.Security.Credentials;

namespace CyveZo.Ratatosk.Communication.Authentication.Security.Credentials
{
    public sealed class CredentialsSelection
    {
        public CredentialMetadata NlwCredentials { get; }
        public CapabilitiesResult HiCapabilities { get; }

        /// <summary>
        /// Both parts are required; a null for either throws before any property is set.
        /// </summary>
        public CredentialsSelection(CredentialMetadata nlwCredentials, CapabilitiesResult hiCapabilities)
        {
            NlwCredentials = nlwCredentials ?? throw new ArgumentNullException(nameof(nlwCredentials));
            HiCapabilities = hiCapabilities ?? throw new ArgumentNullException(nameof(hiCapabilities));
        }

        public override string ToString()
        {
            return $"NLW Credentials: [{NlwCredentials}], HI Capabilities: {HiCapabilities}";
        }
    }

    /// <summary>
    /// Select the NLW's highest priority certificate where the hearing instruments specifies key to be used
    /// </summary>
    public class CredentialsSelector
    {
        /// <summary>
        /// Select the NLW's highest priority certificate where the hearing instruments specifies key to be used
        /// </summary>
        /// <param name="hiCapabilities">HI provided Public Key Index</param>
        /// <param name="nlwCredentials"></param>
        public virtual CredentialsSelection MatchCredentials(IReadOnlyList<CapabilitiesResult> hiCapabilities, IReadOnlyList<CredentialMetadata> nlwCredentials)
        {
            if (hiCapabilities == null)
            {
                throw new ArgumentNullException(nameof(hiCapabilities));
            }
            if (nlwCredentials == null)
            {
                throw new ArgumentNullException(nameof(nlwCredentials));
            }

            var compatibleCredentials = GetCompatibleCertificates(hiCapabilities, nlwCredentials);
            var priorityOrderedCredentials = OrderCredentials(compatibleCredentials);
            // Both LINQ stages are lazy, so the join, filter and sort all run here. This returns
            // null when no pair survives, including when either input list is empty.
            return priorityOrderedCredentials.FirstOrDefault();
        }

        public virtual IEnumerable<CredentialsSelection> GetCompatibleCertificates(
            IReadOnlyList<CapabilitiesResult> hiCapabilities,
            IReadOnlyList<CredentialMetadata> nlwCredentials)
        {
            if (hiCapabilities == null)
            {
                throw new ArgumentNullException(nameof(hiCapabilities));
            }
            if (nlwCredentials == null)
            {
                throw new ArgumentNullException(nameof(nlwCredentials));
            }

            // Each credential is paired with every capability of the same key version, so several
            // capabilities sharing a version yield several selections. The window is inclusive on
            // both ends: a capability KeyIndex of 2 accepts credential indexes 2, 3, 4 and 5.
            return (nlwCredentials.Join(hiCapabilities, nlw => nlw.KeyVersion, hi => hi.KeyVersion, (nlw, hi) => new
                {
                    nlw,
                    hi
                })
                .Where(b =>
                    b.nlw.FittingType == (ushort) b.hi.FittingType &&
                    b.nlw.KeyIndex >= b.hi.KeyIndex &&
                    b.nlw.KeyIndex <= b.hi.KeyIndex + 3)
                .Select(b => new CredentialsSelection(b.nlw, b.hi)));
        }

        public virtual IEnumerable<CredentialsSelection> OrderCredentials(IEnumerable<CredentialsSelection> credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }

            // Credentials for each valid combination are ordered by:
            //   MIC mode priority;
            //   highest NLW key version;
            //   highest NLW key index;
            //   highest HI key index;
            return credentials
                .OrderBy(k => MicModePriority(k.HiCapabilities.MicMode))
                .ThenByDescending(k => k.NlwCredentials.KeyVersion)
                .ThenByDescending(k => k.NlwCredentials.KeyIndex)
                .ThenByDescending(k => k.HiCapabilities.KeyIndex);
        }

        /// <summary>
        /// A lower number means higher preference. An unlisted mode throws, but only once the
        /// ordered sequence is enumerated.
        /// </summary>
        internal static int MicModePriority(MicModeType micMode)
        {
            switch (micMode)
            {
                case MicModeType.Required:
                    return 0;
                case MicModeType.Optional:
                    return 1;
                case MicModeType.NoMic:
                    return 2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(micMode), micMode, null);
            }
        }

    }
}
