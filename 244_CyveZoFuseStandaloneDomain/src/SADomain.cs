/*
 * Holds the application-wide state of the standalone domain as a single instance: the translated
 * UI string sets, the list of patients, and the current patient. The patient list loads once from
 * SAPatient.GetPatients and then follows events. Inserted patients are added, added patients
 * become the current patient, and deleted patients are removed. Session and audiogram lookups
 * search the patients and their sessions in memory. Shrinking the database and closing the host
 * are passed on to static handlers that the host assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.StandaloneDomain.Data;
using CyveZo.Fuse.UI.Support;
using System.ComponentModel;
using CyveZo.Fuse.Config;

namespace CyveZo.Fuse.StandaloneDomain
{
    public class SADomain : INotifyPropertyChanged
    {
        #region Interface

        /// <summary>
        /// Callbacks assigned by the host. When they are not set, ShrinkDatabase and CloseHost do
        /// nothing.
        /// </summary>
        internal static EventHandler ShrinkInvoked;
        internal static EventHandler CloseInvoked;

        #endregion

        #region UI Strings

        private const string globalKey = "Global";
        /// <summary>
        /// Keyed by library. The constructor adds the Global set, so SAGlobalUIStrings can rely on
        /// it being there.
        /// </summary>
        private Dictionary<string, UIStrings> uiStrings = new Dictionary<string, UIStrings>();

        public Dictionary<string, UIStrings> UI_Strings
        {
            get { return uiStrings; }
        }

        public UIStrings SAGlobalUIStrings
        {
            get { return UI_Strings[globalKey]; }
        }

        /// <summary>
        /// The first registration for a key wins. Later calls with the same key are ignored, even
        /// when they pass a different constants class.
        /// </summary>
        public void AddStrings(string libraryKey, Type constantsClass)
        {
            if (!UI_Strings.ContainsKey(libraryKey))
            {
                var str = new UIStrings(ConfigMan.Instance.StrServiceManager);
                str.Add(constantsClass);
                UI_Strings.Add(libraryKey, str);
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Returns null and ObjectName values unchanged. Otherwise it looks the text up by its
        /// ToString and returns the ObjectName found, or the original text when the lookup returns
        /// null or throws.
        /// </summary>
        public static object TranslateString(object text)
        {
            if (text == null || text is ObjectName)
            {
                return text;
            }
            ObjectName str = null;
            try
            {
                str = ConfigMan.Instance.StrServiceManager.GetString(text.ToString());
            }
            catch //this is so design time doesn't blow up
            {
            }
            if (str != null)
            {
                return str;
            }
            return text;
        }

        /// <summary>
        /// Example: an ID with no translation comes back from TranslateString as the same string,
        /// which is not an ObjectName, so the result is an empty string.
        /// </summary>
        public static string GetUIString(string ID)
        {
            var strNm = SADomain.TranslateString(ID) as ObjectName;
            if (strNm != null)
            {
                return strNm.StringValue;
            }
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Created when the type is initialised, so the global strings and the PatientInserted
        /// subscription exist before the first use of Instance.
        /// </summary>
        private static SADomain instance = new SADomain();

        public static SADomain Instance
        {
            get { return SADomain.instance; }
        }

        private SADomain()
        {
            this.AddStrings(SADomain.globalKey, typeof(SAGlobalUIStrings));
            SAPatient.PatientInserted += this.OnPatientInserted;
        }

        public void ShrinkDatabase()
        {
            if (ShrinkInvoked != null)
            {
                ShrinkInvoked(this, null);
            }
        }

        public void CloseHost()
        {
            if (CloseInvoked != null)
            {
                CloseInvoked(this, null);
            }
        }

        #region Properties

        private SAPatient _CurrentPatient;
        private ObservableList<SAPatient> _PatientList;

        public SAPatient CurrentPatient
        {
            get { return _CurrentPatient; }
            set { _CurrentPatient = value; OnPropertyChanged("CurrentPatient"); }
        }

        public ObservableList<SAPatient> PatientList
        {
            get
            {
                if (_PatientList == null)
                {
                    // Loaded patients are subscribed to OnDeleted directly, and ItemAdded is
                    // attached after AddRange. Loading therefore leaves CurrentPatient unchanged;
                    // only later additions set it.
                    _PatientList = new ObservableList<SAPatient>();
                    _PatientList.AddRange(SAPatient.GetPatients());
                    _PatientList.ForEach(p => p.OnDeleted += this.OnPatientDeleted);
                    _PatientList.ItemAdded += this.OnPatientAdded;
                }
                return _PatientList;
            }
        }
        #endregion

        #region Methods

        public SAPatient GetPatient(int id)
        {
            return PatientList.FirstOrDefault(p => p.ID == id);
        }

        public SASession GetSession(int id)
        {
            // Returns the session from the first patient that owns one with this ID, or null when
            // no patient does.
            var patient = PatientList.FirstOrDefault(p => p.Sessions.Exists(s => s.ID == id));
            if (patient != null)
            {
                return patient.Sessions.Find(s => s.ID == id);
            }
            
            return null;
        }

        public IEnumerable<SASession> GetRecentSessions(int count)
        {
            // Patients are sorted by LastVisitDate descending and the first count are kept. Their
            // sessions are then sorted newest modified first and cut to count. For example, with
            // count 3 you get at most 3 sessions, drawn from 3 patients.
            return PatientList.OrderByDescending(p => p.LastVisitDate)
                .Take(count)
                .SelectMany(p => p.Sessions)
                .OrderByDescending(s => s.LastModifiedDate)
                .Take(count);
        }

        public SAAudiogram GetAudiogram(int id)
        {
            // Searches patients, then their sessions, then each session's audiograms. The first
            // match by ID is returned, or null when there is none.
            var patient = PatientList
                .FirstOrDefault(p => p.Sessions
                    .Exists(s => s.Audiograms
                        .FirstOrDefault(a => a.ID == id) != null));
            if (patient != null)
            {
                // The session is searched again because the patient search yields only the
                // patient.
                var session = patient.Sessions.Find(s => s.Audiograms
                        .FirstOrDefault(a => a.ID == id) != null);
                return session.Audiograms.First(a => a.ID == id);
            }
            return null;
        }

        public SAAudiogram GetAudiogramForStorageItem(SAStorageItem item)
        {
            return GetAudiogram(item.AudiogramID);
        }
        #endregion

        #region Event Handling

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnPatientInserted(object sender, EventArgs e)
        {
            SAPatient p = sender as SAPatient;
            // The Contains check keeps a patient from being added twice when the first load of
            // PatientList already read it from the store.
            if (p != null && !PatientList.Contains(p))
            {
                PatientList.Add(p);
            }
        }

        private void OnPatientAdded(object sender, DEventArgs e)
        {
            SAPatient p = e.Data as SAPatient;
            if (p != null)
            {
                p.OnDeleted += this.OnPatientDeleted;
                // Each patient added after the initial load becomes the current patient.
                this.CurrentPatient = p;
            }
        }

        private void OnPatientDeleted(object sender, EventArgs e)
        {
            // Keeps PatientList in step with a patient that deleted itself.
            PatientList.Remove(sender as SAPatient);
        }

        #endregion
    }
}
