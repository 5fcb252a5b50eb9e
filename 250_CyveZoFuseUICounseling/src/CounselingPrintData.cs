/*
 * Builds the data bound to a counseling printout. The constructor fetches localized section
 * titles, then loads an XML settings file from the shared application data folder and fills each
 * print element. Each element takes a caption from the string manager and a show flag from the
 * file's Print/PrintPref section. Clinic details come from the session preferences, and the note
 * text comes from the session. Title and icon changes raise PropertyChanged, so bound views
 * refresh.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Linq;

namespace CyveZo.Fuse.UI.Counseling
{
    public class CounselingPrintData : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Root of the settings XML loaded in the constructor; InitializePrintData reads it only
        /// through Print/PrintPref.
        /// </summary>
        private XElement xRoot;

        #region strID
        /// <summary>
        /// String manager IDs for the section titles that the constructor fetches into the
        /// ObjectName properties below.
        /// </summary>
        private const string StrId_Print_NotesTitle = "3056";
        private const string StrId_Print_LastVisitTitle = "3078";
        private const string StrId_Print_DispenserTitle = "3085";
        private const string StrId_Print_PatientNotesTitle = "3126";
        private const string StrId_Print_BrandLogoTitle = "3142";
        #endregion

        #region Property
        public Viewbox AssetImage { get; set; }

        private string _IconPath;
        /// <summary>
        /// Each setter below raises PropertyChanged with a literal name, so renaming a property
        /// means updating its string too.
        /// </summary>
        public string IconPath
        {
            get { return _IconPath; }
            set
            {
                _IconPath = value;
                NotifyChange("IconPath");
            }
        }

        /// <summary>
        /// Set to 1 at the end of the constructor; nothing else here changes it.
        /// </summary>
        public int AssetGridColumnSpan { get; set; }

        private ObjectName _LastVisitTitle;
        public ObjectName LastVisitTitle
        {
            get { return _LastVisitTitle; }
            set
            {
                _LastVisitTitle = value;
                NotifyChange("LastVisitTitle");
            }
        }

        private ObjectName _DispenserTitle;
        public ObjectName DispenserTitle
        {
            get { return _DispenserTitle; }
            set
            {
                _DispenserTitle = value;
                NotifyChange("DispenserTitle");
            }
        }

        private ObjectName _PatientNotesTitle;
        public ObjectName PatientNotesTitle
        {
            get { return _PatientNotesTitle; }
            set
            {
                _PatientNotesTitle = value;
                NotifyChange("PatientNotesTitle");
            }
        }

        private ObjectName _BrandLogoTitle;
        public ObjectName BrandLogoTitle
        {
            get { return _BrandLogoTitle; }
            set
            {
                _BrandLogoTitle = value;
                NotifyChange("BrandLogoTitle");
            }
        }

        private ObjectName _NotesTitle;
        public ObjectName NotesTitle
        {
            get { return _NotesTitle; }
            set
            {
                _NotesTitle = value;
                NotifyChange("NotesTitle");
            }
        }
        #endregion

        /// <summary>
        /// String manager IDs for the caption of each print element, passed as the first argument
        /// when InitializePrintData builds it.
        /// </summary>
        private const string StrId_PrintTemplate_FittingDate = "3035";
        private const string StrId_PrintTemplate_FitterName = "3036";
        private const string StrId_PrintTemplate_PatientName = "3039";
        private const string StrId_PrintTemplate_PatientExperience = "3041";
        private const string StrId_PrintTemplate_PatientID = "3042";
        private const string StrId_PrintTemplate_ClinicLogo = "3044";
        private const string StrId_PrintTemplate_ClinicName = "3045";
        private const string StrId_PrintTemplate_ClinicInfo = "3046";
        private const string StrId_PrintTemplate_PatientNotes = "3056";
        private const string StrId_PrintTemplate_Notes = "3064";

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyChange(string propertyName)
        {
            // Copying the delegate to a local keeps it from becoming null between the check and
            // the call if the last handler unsubscribes in between.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Print data elements

        /// <summary>
        /// Fitting date
        /// </summary>
        public DatePrintData FittingDate { get; set; }

        /// <summary>
        /// Fitter name
        /// </summary>
        public TextPrintData FitterName { get; set; }


        public SimplePrintData PatientName { get; set; }



        public SimplePrintData PatientExperience { get; set; }


        public SimplePrintData ClientNumber { get; set; }

        /// <summary>
        /// Reads the current session patient on every get, so it raises no change notification of
        /// its own.
        /// </summary>
        public Patient PatientInfo
        {
            get { return Session.Instance.Patient; }
        }

        public bool ShowPatientHeaderData
        {
            // True when at least one of the three header elements exists and is marked to show. If
            // InitializePrintData failed before creating them, all three are null and the result
            // is false.
            get
            {
                return ((PatientName != null && PatientName.Show) ||
                       (PatientExperience != null && PatientExperience.Show) ||
                       (ClientNumber != null && ClientNumber.Show));
            }
        }

        /// <summary>
        /// Clinic logo
        /// </summary>
        public LogoPrintData ClinicLogo { get; set; }

        /// <summary>
        /// Clinic name
        /// </summary>
        public TextPrintData ClinicName { get; set; }

        /// <summary>
        /// Clinic info
        /// </summary>
        public TextPrintData ClinicInfo { get; set; }

        /// <summary>
        /// Notes
        /// </summary>
        public TextPrintData Notes { get; set; }

        /// <summary>
        /// Hearing instrument notes
        /// </summary>
        public TextPrintData PatientNotes { get; set; }

        #endregion

        #region Constructor
        private string APPCOMMONFOLDER = System.Windows.Forms.Application.CommonAppDataPath.Replace(System.Windows.Forms.Application.ProductVersion, string.Empty);
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// Constructor for CounselingPrintData which holds all necessary
        /// data for printing
        /// </summary>
        /// <param name="datafile">Data file with print settings</param>
        /// <param name="strManager">String service manager</param>
        public CounselingPrintData(string datafile, IStringServiceManager strManager)
        {
            // The manager is needed both for the titles here and later by InitializePrintData and
            // Clone, so a null is rejected before anything else runs.
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }
            _StringServiceManager = strManager;
            LastVisitTitle = strManager.GetString(StrId_Print_LastVisitTitle);
            DispenserTitle = strManager.GetString(StrId_Print_DispenserTitle);
            PatientNotesTitle = strManager.GetString(StrId_Print_PatientNotesTitle);
            BrandLogoTitle = strManager.GetString(StrId_Print_BrandLogoTitle);
            NotesTitle = strManager.GetString(StrId_Print_NotesTitle);

            // DataFile and xRoot must be set before InitializePrintData runs, because it reads
            // xRoot. A missing or malformed file throws from XElement.Load out of the constructor,
            // since nothing here catches it. Setting DataFile later does not reload the file.
            DataFile = datafile;
            xRoot = XElement.Load(Path.Combine(APPCOMMONFOLDER, DataFile));
            InitializePrintData();
            AssetGridColumnSpan = 1;
        }
        #endregion

        #region Data Functions

        // Clone function.
        object ICloneable.Clone()
        {
            // Runs the full constructor again, so the copy reloads the data file and rebuilds
            // every print element from the current session. Only the five titles are then replaced
            // with the results of Utils.Clone on this instance's titles. AssetImage, IconPath,
            // Explanations and ShowExplanation keep the values from the fresh construction.
            return (new CounselingPrintData(DataFile, _StringServiceManager)
            {
                BrandLogoTitle = (ObjectName)CyveZo.Fuse.Support.Utils.Clone(BrandLogoTitle),
                DispenserTitle = (ObjectName)CyveZo.Fuse.Support.Utils.Clone(DispenserTitle),
                LastVisitTitle = (ObjectName)CyveZo.Fuse.Support.Utils.Clone(LastVisitTitle),
                NotesTitle = (ObjectName)CyveZo.Fuse.Support.Utils.Clone(NotesTitle),
                PatientNotesTitle = (ObjectName)CyveZo.Fuse.Support.Utils.Clone(PatientNotesTitle),
            });
        }

        /// <summary>
        /// Load the data settings
        /// Involves fetching relevant information from the datafile loaded previously and
        /// initializing various print data elements
        /// </summary>
        private void InitializePrintData()
        {
            // Without the PrintPref section, the method returns early and every print data
            // property stays null.
            if (xRoot == null || xRoot.Element("Print") == null || xRoot.Element("Print").Element("PrintPref") == null)
            {
                Logger.LogData("Print preference data missing, settings will not be saved", false);
                return;
            }


            XElement xPrintRoot = xRoot.Element("Print").Element("PrintPref");
            try
            {
                // The direct cast requires the session preferences to be a List, because the
                // lookups below use List.Find. A failed cast is handled by the catch below.
                List<CyveZo.Fuse.DomainSupport.Preference> prefInfo = (List<CyveZo.Fuse.DomainSupport.Preference>)Session.Instance.Preferences;

                string logoFilePath = prefInfo.Find(p => p.ID == ClinicLogoConst).Value.ToString();

                string clinicPhone = prefInfo.Find(p => p.ID == "ClinicPhone").Value.ToString();
                string clinicAddress = prefInfo.Find(p => p.ID == ClinicAddressConst).Value.ToString();
                string clinicName = prefInfo.Find(p => p.ID == ClinicNameConst).Value.ToString();
                // The clinic info text is the address, a CRLF, then the phone, all on one
                // TextPrintData.
                string clientInfo = clinicAddress + "\r\n" + clinicPhone;

                // A flag that is absent or cannot be parsed becomes false. For example,
                // Patient="yes" fails bool.TryParse, returns null, and the element is hidden.
                Func<string, bool> parseBooleanAttribute = elementName => ParseBooleanAttributeValue(
                        xPrintRoot, elementName) ?? default(bool);

                // The fitting date is always the time of construction and is created with
                // IsEnabled false.
                FittingDate = new DatePrintData(_StringServiceManager.GetString(StrId_PrintTemplate_FittingDate),
                    parseBooleanAttribute(FittingDateConst), DateTime.Now) { IsEnabled = false };

                // Unlike the flags, the fitter's text reads the Value attribute directly. A
                // missing FitterName element or Value attribute throws here. Every element after
                // it is then left unassigned.
                FitterName = new TextPrintData(_StringServiceManager.GetString(StrId_PrintTemplate_FitterName),
                    parseBooleanAttribute(FitterNameConst),
                    xPrintRoot.Element(FitterNameConst).Attribute(Value).Value);

                PatientName = new SimplePrintData(_StringServiceManager.GetString(StrId_PrintTemplate_PatientName),
                    parseBooleanAttribute(PatientNameConst));

                PatientExperience = new SimplePrintData(_StringServiceManager.GetString(StrId_PrintTemplate_PatientExperience),
                    parseBooleanAttribute(PatientExperienceConst));

                // The client number's show flag comes from the PatientID element.
                ClientNumber = new SimplePrintData(_StringServiceManager.GetString(StrId_PrintTemplate_PatientID),
                    parseBooleanAttribute(PatientID));

                ClinicLogo = new LogoPrintData(_StringServiceManager.GetString(StrId_PrintTemplate_ClinicLogo),
                    parseBooleanAttribute(ClinicLogoConst), logoFilePath);

                ClinicName = new TextPrintData(_StringServiceManager.GetString(StrId_PrintTemplate_ClinicName),
                    parseBooleanAttribute(ClinicNameConst),
                    clinicName);

                ClinicInfo = new TextPrintData(_StringServiceManager.GetString(StrId_PrintTemplate_ClinicInfo),
                    parseBooleanAttribute(ClinicAddressConst),
                    clientInfo);

         
                // PatientNotes and Notes both take their text from Session.Instance.NotesContent
                // and differ only in caption and flag element.
                PatientNotes = new TextPrintData(_StringServiceManager.GetString(StrId_PrintTemplate_PatientNotes),
                    parseBooleanAttribute(HIPatientNotes),
                    Session.Instance.NotesContent);

                Notes = new TextPrintData(_StringServiceManager.GetString(StrId_PrintTemplate_Notes),
                    parseBooleanAttribute(NotesConst),
                    Session.Instance.NotesContent);
            }
            catch (Exception ex)
            {
                // Any failure inside the try is only logged, so the object is still constructed.
                // Elements assigned before the failure keep their values, and the rest stay null.
                Logger.LogData("Print Data Load error: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Returns the Patient attribute of the named child parsed as a bool. It returns null when
        /// the root, child or attribute is missing, or when the text is not "true" or "false" in
        /// any letter case.
        /// </summary>
        private static bool? ParseBooleanAttributeValue(XElement xPrintRoot, string elementName)
        {
            bool? namedElementValue = null;
            if (xPrintRoot != null)
            {
                var element = xPrintRoot.Element(elementName);
                if (element != null)
                {
                    var attribute = element.Attribute(strPatient);
                    if (attribute != null)
                    {
                        bool value;
                        if (bool.TryParse(attribute.Value, out value))
                        {
                            namedElementValue = value;
                        }
                    }
                }
            }

            return namedElementValue;
        }

        #region Constants

        /// <summary>
        /// Attribute name that holds the show flag on every PrintPref child.
        /// </summary>
        const string strPatient = "Patient";
        const string FittingDateConst = "FittingDate";
        const string FitterNameConst = "FitterName";
        const string PatientNameConst = "PatientName";
        const string PatientExperienceConst = "PatientExperience";
        const string PatientID = "PatientID";
        const string ClinicLogoConst = "ClinicLogo";
        const string ClinicNameConst = "ClinicName";
        const string ClinicAddressConst = "ClinicAddress";
        /// <summary>
        /// Attribute name that holds the fitter's text on the FitterName element.
        /// </summary>
        const string Value = "Value";
        const string HIPatientNotes = "HIPatientNotes";
        const string NotesConst = "Notes";

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Explanations
        /// </summary>
        private ObservableCollection<Explanation> _Explanations;

        /// <summary>
        /// Plain auto-property, so changing it raises no PropertyChanged.
        /// </summary>
        public bool ShowExplanation { get; set; }


        /// <summary>
        /// Explanations
        /// </summary>
        public ObservableCollection<Explanation> Explanations
        {
            // Replacing the collection raises no PropertyChanged. Only changes within an
            // ObservableCollection notify its own listeners.
            get { return _Explanations; }
            set { _Explanations = value; }
        }

        #endregion
        /// <summary>
        /// Relative to the shared application data folder. Clone passes it back to the constructor
        /// to reload the same settings.
        /// </summary>
        public string DataFile { get; set; }
    }
}
