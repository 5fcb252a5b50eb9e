/*
 * Holds one patient consent storage space per ear and moves its contents to and from a hearing
 * instrument. Reads replace the held space for a side with a freshly loaded one, SetConsentData
 * swaps one in directly, and writes push the held space back through
 * PatientConsentStorageReaderWriter.
 */
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.Common;
using DRANOZA.Fitting.DeviceStorage.PatientConsentSpace;
using System.Diagnostics.CodeAnalysis;
using DRANOZA.Fitting.DeviceStorage.PatientConsentSpace.Interfaces;
using DRANOZA.Fitting.DeviceAccess.PatientConsent.Interfaces;

namespace DRANOZA.Fitting.DeviceAccess.PatientConsent;

[SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "<Afventende>")]
[SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "<Pending>")]
[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "<Pending>")]
public class PatientConsentSpace : IPatientConsentSpace
{
    /// <summary>
    /// Only Left and Right are keys. The constructor fills both with empty spaces, so lookups work
    /// before any read, while any other side throws on lookup.
    /// </summary>
    private Dictionary<EarSide, IPatientConsentStorageSpace> _PatientConsentSpaces;
    private PatientConsentStorageReaderWriter _PatientConsentStorageReaderWriter;

    public PatientConsentSpace()
    {
        _PatientConsentSpaces = new Dictionary<EarSide, IPatientConsentStorageSpace>
            {
                { EarSide.Left,  new PatientConsentStorageSpace()},
                { EarSide.Right, new PatientConsentStorageSpace()}
            };

        _PatientConsentStorageReaderWriter = new PatientConsentStorageReaderWriter();
    }

    public IPatientConsentStorageSpace GetPatientConsentSpaceStorage(EarSide side) => _PatientConsentSpaces[side];

    public async Task<IDictionary<EarSide, IPatientConsentStorageSpace>> ReadConsentData(EarSide side, HearingInstrument hearingInstrument)
    {
        // Reading, setting and writing each act only when side.IsMonaural() holds. Otherwise the
        // held data is left unchanged.
        if (side.IsMonaural())
        {
            IPatientConsentStorageSpace patientConsentStorageSpace = new PatientConsentStorageSpace();
            await _PatientConsentStorageReaderWriter.ReadPatientConsentStorageSpace(hearingInstrument!, patientConsentStorageSpace);
            // The entry is replaced with a new object, so a space obtained earlier from
            // GetPatientConsentSpaceStorage does not see the newly read data. The returned
            // dictionary holds both sides, not just the one read.
            _PatientConsentSpaces[side] = patientConsentStorageSpace;
        }
       
        return _PatientConsentSpaces;
    }

    public void SetConsentData(EarSide side, IPatientConsentStorageSpace consentData)
    {
        if (side.IsMonaural())
        {
            _PatientConsentSpaces[side] = consentData;
        }
    }

    public async Task WriteConsentData(EarSide side, HearingInstrument hearingInstrument)
    {
        if (side.IsMonaural()) 
        {
            IPatientConsentStorageSpace? patientConsentStorageSpace = _PatientConsentSpaces[side];
            if (patientConsentStorageSpace is not null)
            {
                await _PatientConsentStorageReaderWriter.WritePatientConsentStorageSpace(hearingInstrument, patientConsentStorageSpace);
            }
        }        
    }
}
