/*
 * Backs a patient profile view with the patient taken from the fitting session. The constructor
 * stores the logger first, then builds a display name from the patient's first and last names,
 * sets a picture flag whose setter logs each change, and registers string IDs chosen by design
 * mode. Dispose clears the built name.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System.Windows;
using System;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Patient.ViewModels.Profile
{
    public class ProfilePatientViewModel : BaseViewModel
    {
        private const string SPACE = " ";
        private readonly IPreferenceService _PreferenceService;
        private readonly ICyveZoLogger _Logger;
        public IPatient Patient { get; private set; }
        public string PatientFullName { get; private set; }
        public string FullAddress { get; private set; }
        private bool _IsImageAvailable;

        /// <summary>
        /// The setter writes a log line on every assignment, even when the value is unchanged, so
        /// it needs _Logger to be assigned first.
        /// </summary>
        public bool IsImageAvailable
        {
            get { return _IsImageAvailable; }
            set
            {
                SetProperty(ref _IsImageAvailable, value);

                if (_IsImageAvailable)
                    _Logger.Log("Patient has picture.", Category.Info);
                else
                    _Logger.Log("Patient doesn`t have picture", Category.Info);
            }
        }

        /// <summary>
        /// The null is cast so that the call selects the base constructor overload taking a dialog
        /// service.
        /// </summary>
        public ProfilePatientViewModel(IStringServiceManager stringService,
            IPreferenceService preferenceService,
            IFittingAPISessionPropertiesHandler sessionProperties,
            ICyveZoLogger logger)
            : base(stringService, (ICyveZoDialogService)null)
        {
            _PreferenceService = preferenceService;
            // Must run before LoadPatient, which logs and sets IsImageAvailable, whose setter logs
            // too.
            _Logger = logger;
            LoadPatient(sessionProperties?.Patient);
            if (IsInDesignMode)
                AddStrings(typeof(DesignTimeStringIDs));
            else
                AddStrings(typeof(RunTimeStringIDs));
        }

        #region Event

        /// <summary>
        /// A null patient leaves Patient, PatientFullName and IsImageAvailable at their defaults
        /// and only logs.
        /// </summary>
        private void LoadPatient(IPatient patient)
        {
            if (patient != null)
            {
                Patient = patient;

                // PatientFullName starts as null, so if the first name is empty, += on the next
                // branch yields just the last name.
                if (!string.IsNullOrEmpty(Patient.FirstName))
                    PatientFullName = Patient.FirstName + SPACE;

                if (!string.IsNullOrEmpty(Patient.LastName))
                    PatientFullName += Patient.LastName;

                // Removes the trailing space left when only a first name exists, so "Ann" + " "
                // becomes "Ann". If both names are empty, the name stays null.
                PatientFullName = PatientFullName?.Trim();

                IsImageAvailable = Patient.Picture != null;
                _Logger.Log("Patient has loaded to Profile Patient View.", Category.Info);
            }
            else
            {
                _Logger.Log("No patient data", Category.Info);
            }
        }


        #endregion

        public override void Dispose()
        {
            base.Dispose();
            PatientFullName = null;
        }

        /// <summary>
        /// Design mode registers these key and ObjectName pairs instead of the runtime IDs.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> PatientNotesText = new Tuple<string, ObjectName>("PatientNotesText", new ObjectName(-1, "PatientNotesText"));
            public static readonly Tuple<string, ObjectName> ExperienceLevelText = new Tuple<string, ObjectName>("ExperienceLevelText", new ObjectName(-1, "ExperienceLevelText"));
            public static readonly Tuple<string, ObjectName> NextVisit = new Tuple<string, ObjectName>("NextVisit", new ObjectName(-1, "Next Visit"));
        }

        /// <summary>
        /// Runtime string IDs, registered through AddStrings outside design mode.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string PatientNotesText = "3236";
            public const string ExperienceLevelText = "3041";
            public const string PatientBirthday = "9558";
            public const string PatientAddress = "9559";
            public const string PatientPhoneNumber = "9560";
            public const string PatientEmail = "9561";
            public const string PatientNotes = "9562";
            public const string NextVisit = "3251";
        }
    }
}
