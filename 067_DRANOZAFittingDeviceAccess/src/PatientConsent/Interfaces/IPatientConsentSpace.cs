/*
 * Interface for patient consent storage per ear: it reads consent from an instrument, sets it in
 * memory, writes it back, or returns the stored space.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;
using DRANOZA.Fitting.DeviceStorage.PatientConsentSpace.Interfaces;

namespace DRANOZA.Fitting.DeviceAccess.PatientConsent.Interfaces;

public interface IPatientConsentSpace
{
    /// <summary>
    /// The result is a dictionary keyed by ear, even though only one side is passed in.
    /// </summary>
    Task<IDictionary<EarSide, IPatientConsentStorageSpace>> ReadConsentData(EarSide side, HearingInstrument hearingInstrument);

    void SetConsentData(EarSide side, IPatientConsentStorageSpace consentData);

    Task WriteConsentData(EarSide side, HearingInstrument hearingInstrument);

    IPatientConsentStorageSpace GetPatientConsentSpaceStorage(EarSide side);
}
