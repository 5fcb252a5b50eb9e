using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The patient's details a print shows (read by the patient info print section):
    /// a copy taken of the session's patient, its experience and circuit by their names.
    /// </summary>
    public class PatientViewModel
    {
        public PatientViewModel(Patient patient)
        {
            if (patient == null)
                throw new ArgumentNullException("patient", "A patient view model needs the patient.");

            FirstName = patient.FirstName;
            MiddleName = patient.MiddleName;
            LastName = patient.LastName;
            Age = patient.Age;
            ClientNumber = patient.ClientNumber;
            BirthDate = patient.BirthDate;
            PatientExperience = patient.HIExperience != null ? patient.HIExperience.Name : null;
            PatientCircuit = patient.CircuitType != null ? patient.CircuitType.Name : null;
        }

        public string FirstName { get; private set; }
        public string MiddleName { get; private set; }
        public string LastName { get; private set; }
        public short Age { get; private set; }
        public string ClientNumber { get; private set; }
        public DateTime? BirthDate { get; private set; }
        public ObjectName PatientExperience { get; private set; }
        public ObjectName PatientCircuit { get; private set; }
    }
}
