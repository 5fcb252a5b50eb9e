/*
 * Holds shared state for the current patient view. SetPatientId stores the requested id first and
 * then awaits PatientIdChanged, so listeners see the new id.
 */
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Web.PatientManager.Models;

public class PatientContext
{
    public bool IsExistingPatient { get; set; }

    public bool IsAudiogramModified { get; set; }

    public Audiograms Audiograms { get; set; }

    public ProfilePatient ProfilePatient { get; set; }

    public string RequestedPatientId { get; set; }

    public Func<IEnumerable<Audiogram>> GetAudiograms { get; set; }

    public async Task SetPatientId(string patientId)
    {
        RequestedPatientId = patientId;

        if (PatientIdChanged is not null)
        {
            // With several subscribers, only the Task of the last handler is awaited.
            await PatientIdChanged.Invoke();
        }
    }

    public event Func<Task> PatientIdChanged;
}
