/*
 * Creates empty patients stamped with the current local time as both creation and last-visit date.
 */
namespace DRANOZA.Patients.StandAlone
{
    using DRANOZA.Patients.Interfaces;

    internal class PatientFactory : IPatientFactory
    {
        public IPatient CreatePatient()
        {
            return new Patient() { LastVisitDate = DateTime.Now, CreateDate = DateTime.Now };
        }
    }
}
