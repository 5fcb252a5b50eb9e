/*
 * Copies patient details from a patient view model into properties that the patient header of a
 * dispenser print binds to, and sets section, name and birth date visibility from the print data.
 * The constructor checks the print data and string service, copies the patient fields, takes the
 * date-of-birth title from the print data, then sets the visibilities. The patient view model must
 * be non-null, since its members are read directly.
 */
using System;
using System.Windows;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using CyveZo.Fuse.UI.Support.ViewModels;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// View model for Patient Info section of dispenser print.
    /// </summary>
    public class PatientInfoPrintSectionViewModel : PrintSectionViewModelBase
    {
        #region Public Properties

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public Visibility ShowPatientName { get; set; }
        /// <summary>
        /// HIExperience and CircuitType are set only from the patient view model's experience and
        /// circuit values during construction.
        /// </summary>
        public ObjectName HIExperience { get; private set; }
        public ObjectName CircuitType { get; private set; }
        public short Age { get; set; }
        public string ClientNumber { get; set; }
        public ObjectName PatientDOBTitle { get; set; }
        /// <summary>
        /// Nullable, so a patient without a recorded birth date carries null here.
        /// </summary>
        public DateTime? BirthDate { get; set; }
        public Visibility ShowBirthday { get; set; }

        #endregion

        #region Local Constant/Readonly Fields

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PatientInfoPrintSectionViewModel" /> class.
        /// </summary>
        /// <param name="printData">The print data.</param>
        /// <param name="strService">string service</param>
        /// <param name="patientViewModel">The patient view model.</param>
        /// <exception cref="System.ArgumentNullException">printData and strService cannot be null.</exception>
        public PatientInfoPrintSectionViewModel(DispenserPrintData printData, IStringServiceManager strService,
            PatientViewModel patientViewModel)
            : base(strService)
        {
            _Validator.VerifyParamsNonNull(printData, strService);

            // The patient fields and the visibilities touch separate properties, so swapping these
            // steps would not change the result.
            SetPatientDetails(patientViewModel);

            PatientDOBTitle = printData.PatientDOBTitle;

            SetVisibilities(printData);
        }

        #endregion

        #region Local Private Methods

        private void SetVisibilities(DispenserPrintData printData)
        {
            // A missing PatientDateOfBirth entry is treated like one with Show false, giving
            // Collapsed.
            ShowBirthday = printData.PatientDateOfBirth != null && printData.PatientDateOfBirth.Show ? Visibility.Visible : Visibility.Collapsed;
            // The whole section follows ShowPatientHeaderData alone, so name and birthday can be
            // Visible inside a collapsed section.
            SectionVisibility = printData.ShowPatientHeaderData ? Visibility.Visible : Visibility.Collapsed;
            // Same rule as the birthday: Visible only when the PatientName entry exists and is
            // marked Show.
            ShowPatientName = printData.PatientName != null && printData.PatientName.Show ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SetPatientDetails(PatientViewModel patientViewModel)
        {
            FirstName = patientViewModel.FirstName;
            MiddleName = patientViewModel.MiddleName;
            LastName = patientViewModel.LastName;
            Age = patientViewModel.Age;
            ClientNumber = patientViewModel.ClientNumber;
            BirthDate = patientViewModel.BirthDate;
            HIExperience = patientViewModel.PatientExperience;
            CircuitType = patientViewModel.PatientCircuit;
        }


        #endregion
    }
}
