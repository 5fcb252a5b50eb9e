/*
 * Declares a factory contract that produces new IPatient instances.
 */
using DRANOZA.Patients.Interfaces;

namespace DRANOZA.Patients.StandAlone
{
    public interface IPatientFactory
    {
        IPatient CreatePatient();
    }
}
