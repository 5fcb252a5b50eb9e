/*
 * Holds one session info per ear side, keyed by side, together with flags about the kinds of
 * fitting data present and the current communication device id.
 */
using System.Collections.Generic;
using DRANOZA.Patients.Interfaces;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.PatientService
{
    public class PatientSession : IPatientSession
    {
        private Dictionary<EarSide, ISessionInfo> _SideSessionInfo = new();

        public ISessionInfo this[EarSide side]
        {
            // Reading a side that was never assigned throws KeyNotFoundException, because the
            // indexer reads the dictionary directly.
            get => _SideSessionInfo[side];
            set => _SideSessionInfo[side] = value;
        }

        public bool HasLegacyFittingData { get; set; }

        public bool HasCloudFitting { get; set; }

        public bool HasFittingData { get; set; }

        /// <summary>
        /// Yields the stored entries lazily in dictionary order; an empty session yields nothing.
        /// </summary>
        public IEnumerable<ISessionInfo> ToList()
        {
            foreach (var sessionInfo in _SideSessionInfo.Values)
            {
                yield return sessionInfo;
            }
        }

        public string CommunicationDeviceId { get; set; }
    }
}
