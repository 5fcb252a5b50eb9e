/*
 * Navigation node for the patient page that exposes localized captions and the current patient's
 * age, split into years and months. The captions are loaded once from the string service in the
 * constructor. The age fields are recomputed whenever the patient raises a property change or the
 * session reports a different patient, and each recompute notifies bindings. Release detaches both
 * handlers and drops the session reference.
 */
using system = System;
using common = CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.UI.FittingControls;
using VMDSupport = CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.UI.Support;
using Localization = System.Globalization;
using resource = System.Resources;
using reflecion = System.Reflection;
using System.ComponentModel;
using CyveZo.Fuse.Domain.Interfaces;
using Domain = CyveZo.Fuse.Domain;
using CyveZo.Fuse.UI;
using CyveZo.Fuse.UI.Counseling;
using System.Windows;

namespace CyveZo.Talrelio
{
    public class WinPatient : TalrelioNavObject
    {
        /// <summary>
        /// Property names passed to NotifyChange; they must match the property names for bindings
        /// to update.
        /// </summary>
        private const string IsMonthsVisibleProperty = "IsMonthsVisible";
        private const string IsYearsVisibleProperty = "IsYearsVisible";
        private const string YearsProperty = "Years";
        private const string MonthsProperty = "Months";

        private ISession _Session;
        private IConfigMan _ConfigMan;

        private int _Years;
        private int _Months;

        #region Properties

        public common.ObjectName Description { get; set; }

        public common.ObjectName BirthDateTitle { get; set; }

        public common.ObjectName ExperienceTitle { get; set; }

        public common.ObjectName AgeTitle { get; set; }

        public common.ObjectName YearsLabel { get; set; }

        public common.ObjectName MonthsLabel { get; set; }

        public common.ObjectName FrequentEnvironmentsTitle { get; set; }

        public common.ObjectName FrequentEnvironmentsDescription { get; set; }

        /// <summary>
        /// Plain auto-properties, so changes reach bindings only through the explicit notifications
        /// in SetPatientAgeProperties.
        /// </summary>
        public bool IsMonthsVisible { get; set; }

        public bool IsYearsVisible { get; set; }

        public int Years
        {
            get { return _Years; }
            set
            {
                _Years = value;
                NotifyChange(YearsProperty);
            }
        }
        public int Months
        {
            get { return _Months; }
            set
            {
                _Months = value;
                NotifyChange(MonthsProperty);
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// session.Patient must be non-null here, since the age is read and a handler attached
        /// before any null check.
        /// </summary>
        public WinPatient(ISession session, IConfigMan configMan)
            : base()
        {
            _Session = session;
            _ConfigMan = configMan;

            BirthDateTitle = _ConfigMan.StrServiceManager.GetString("3302");

            Description = _ConfigMan.StrServiceManager.GetString("3303");
            AgeTitle = _ConfigMan.StrServiceManager.GetString("923");

            YearsLabel = _ConfigMan.StrServiceManager.GetString("10128");
            MonthsLabel = _ConfigMan.StrServiceManager.GetString("10129");

            ExperienceTitle = _ConfigMan.StrServiceManager.GetString("924");

            FrequentEnvironmentsTitle = _ConfigMan.StrServiceManager.GetString("3629");
            FrequentEnvironmentsDescription = _ConfigMan.StrServiceManager.GetString("3633");

            // Ages are filled before the handlers are attached, so the first values come from the
            // patient present at construction.
            SetPatientAgeProperties();
            _Session.Patient.PropertyChanged += new PropertyChangedEventHandler(OnPatientPropertyChanged);
            _Session.PropertyChanged += new PropertyChangedEventHandler(Session_PropertyChanged);
        }

        void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Patient")
            {
                // Removing before adding keeps the handler attached at most once to the current
                // patient.
                _Session.Patient.PropertyChanged -= new PropertyChangedEventHandler(OnPatientPropertyChanged);
                _Session.Patient.PropertyChanged += new PropertyChangedEventHandler(OnPatientPropertyChanged);

                NotifyChange("Patient");
                SetPatientAgeProperties();
            }
        }

        /// <summary>
        /// Example: Age 2 and AgeInMonths 30 give Years 2 and Months 6, so both flags are true. Age
        /// 20 and AgeInMonths 245 give Months 5, but months stay hidden because Years is at least
        /// 18. An infant with Age 0 hides years.
        /// </summary>
        private void SetPatientAgeProperties()
        {
            Years = Patient.Age;
            Months = Patient.AgeInMonths % 12;
            IsMonthsVisible = Years < 18 && Months > 0;
            IsYearsVisible = Years >= 1;
            NotifyChange(IsMonthsVisibleProperty);
            NotifyChange(IsYearsVisibleProperty);

        }
        #endregion

        #region Port

        /// <summary>
        /// Reads and writes go straight to the session; no patient reference is kept here.
        /// </summary>
        public Domain.Patient Patient
        {
            get { return _Session.Patient; }
            set { _Session.Patient = value; }
        }

        private void OnPatientPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any patient property change, not only age, triggers a full recompute and a Patient
            // notification.
            NotifyChange("Patient");
            SetPatientAgeProperties();
        }

        #endregion
        protected override void ReleaseManagedResources()
        {
            base.ReleaseManagedResources();

            // Guards a second release, since _Session is cleared below.
            if (_Session != null)
            {
                if (_Session.Patient != null)
                {
                    _Session.Patient.PropertyChanged -= new PropertyChangedEventHandler(OnPatientPropertyChanged);
                }
                _Session.PropertyChanged -= new PropertyChangedEventHandler(Session_PropertyChanged);
                _Session = null;
            }
            Description = null;
            BirthDateTitle = null;
            ExperienceTitle = null;
            AgeTitle = null;
            FrequentEnvironmentsTitle = null;
            FrequentEnvironmentsDescription = null;
        }
    }
}
