/*
 * Carries one ear's product, audiogram, stimulus, fitting, connection and receiver details, as
 * assembled by PatientSessionService.
 */
using DRANOZA.Patients.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace DRANOZA.Fitting.PatientService
{
    public class SessionInfo : ISessionInfo
    {
        public Markets.Products.Product Product { get; set; }
        public EarSide Side { get; set; }
        public IAudiogram Audiogram { get; set; }
        public StimulusTypes StimulusType { get; set; }
        public FittingTypes FittingType { get; set; }
        public CrosBiCrosModes CrosBiCrosMode { get; set; }
        public bool IsFlexDevice { get; set; } = false;
        public byte[] ReceiverData { get; set; }
        public bool IsSideConnected { get; set; }
        public string SerialNumber { get; set; }
        /// <summary>
        /// A fitting counts as valid whenever a product is set, whatever the audiogram or
        /// connection state; the service relies on this both for HasFittingData and for deciding
        /// whether to populate receiver properties.
        /// </summary>
        public bool HasValidFitting()
        {
            return Product != null;
        }
    }
}
