using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.StandaloneDomain.Data;
using CyveZo.Fuse.StandaloneDomain.DataStorage;

namespace CyveZo.Fuse.StandaloneDomain
{
    /// <summary>
    /// Mapped row of TPatient (used by the domain's patient list,
    /// the Paradox migration, the stand-alone host and the patient screens). It is the session's patient (225's Patient)
    /// with the stand-alone record's columns; its sessions are read on first use, and Save writes the patient, then
    /// each of its sessions with their audiograms and storage items.
    /// </summary>
    [Table(Name = "TPatient")]
    public class SAPatient : Patient, ISAPatientItem
    {
        private readonly SADataLoader saExt = SADataLoader.Instance;
        private int _ID;
        private DateTime? _CreateDate;
        private DateTime? _LastModifiedDate;
        private DateTime? _LastVisitDate;
        private DateTime? _NextVisitDate;
        private string _PatientNumber;
        private string _PhoneHome;
        private string _PhoneWork;
        private string _InsuranceCompany;
        private string _InsuranceNumber;
        private string _Audiologist;
        private string _MedicalHistory;
        private List<SASession> _Sessions;
        private SASession _CurrentSession;
        private SAAudiogram _CurrentAudiogram;
        private SAStorageItem _CurrentStorageItem;
        private bool isExpanded;
        private bool isSelected;

        /// <summary>Raised when a new patient is first written to the database.</summary>
        public static event EventHandler PatientInserted;
        public event EventHandler OnDeleted;

        [Column(Name = "ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int ID
        {
            get { return _ID; }
            private set
            {
                _ID = value;
                PatientID = value;
                NotifyChange("ID");
            }
        }

        int ISAPatientItem.PatientID { get { return ID; } }

        [Column(Name = "CreateDate", DbType = "DateTime", Storage = "_CreateDate")]
        public DateTime? CreateDate
        {
            get { return _CreateDate; }
            set { _CreateDate = value; NotifyChange("CreateDate"); }
        }

        [Column(Name = "LastModifiedDate", DbType = "DateTime", Storage = "_LastModifiedDate")]
        public DateTime? LastModifiedDate
        {
            get { return _LastModifiedDate; }
            set { _LastModifiedDate = value; NotifyChange("LastModifiedDate"); }
        }

        [Column(Name = "LastVisitDate", DbType = "DateTime", Storage = "_LastVisitDate")]
        public DateTime? LastVisitDate
        {
            get { return _LastVisitDate; }
            set { _LastVisitDate = value; NotifyChange("LastVisitDate"); }
        }

        [Column(Name = "NextVisitDate", DbType = "DateTime", Storage = "_NextVisitDate")]
        public DateTime? NextVisitDate
        {
            get { return _NextVisitDate; }
            set { _NextVisitDate = value; NotifyChange("NextVisitDate"); }
        }

        [Column(Name = "PatientNumber", DbType = "NVarChar(50)", Storage = "_PatientNumber")]
        public string PatientNumber
        {
            get { return _PatientNumber; }
            set { _PatientNumber = value; NotifyChange("PatientNumber"); }
        }

        [Column(Name = "FirstName", DbType = "NVarChar(50)")]
        public new string FirstName
        {
            get { return base.FirstName; }
            set { base.FirstName = value; NotifyChange("FirstName"); }
        }

        [Column(Name = "MiddleName", DbType = "NVarChar(50)")]
        public new string MiddleName
        {
            get { return base.MiddleName; }
            set { base.MiddleName = value; NotifyChange("MiddleName"); }
        }

        [Column(Name = "LastName", DbType = "NVarChar(50)")]
        public new string LastName
        {
            get { return base.LastName; }
            set { base.LastName = value; NotifyChange("LastName"); }
        }

        [Column(Name = "Gender", DbType = "SmallInt")]
        public new short Gender
        {
            get { return base.Gender; }
            set { base.Gender = value; NotifyChange("Gender"); }
        }

        [Column(Name = "BirthDate", DbType = "DateTime")]
        public new DateTime? BirthDate
        {
            get { return base.BirthDate; }
            set { base.BirthDate = value; }
        }

        [Column(Name = "Address1", DbType = "NVarChar(255)")]
        public new string Address1
        {
            get { return base.Address1; }
            set { base.Address1 = value; NotifyChange("Address1"); }
        }

        [Column(Name = "Address2", DbType = "NVarChar(255)")]
        public new string Address2
        {
            get { return base.Address2; }
            set { base.Address2 = value; NotifyChange("Address2"); }
        }

        [Column(Name = "City", DbType = "NVarChar(50)")]
        public new string City
        {
            get { return base.City; }
            set { base.City = value; NotifyChange("City"); }
        }

        [Column(Name = "Province", DbType = "NVarChar(50)")]
        public new string Province
        {
            get { return base.Province; }
            set { base.Province = value; NotifyChange("Province"); }
        }

        [Column(Name = "PostalCode", DbType = "NVarChar(20)")]
        public new string PostalCode
        {
            get { return base.PostalCode; }
            set { base.PostalCode = value; NotifyChange("PostalCode"); }
        }

        [Column(Name = "PhoneHome", DbType = "NVarChar(50)", Storage = "_PhoneHome")]
        public string PhoneHome
        {
            get { return _PhoneHome; }
            set { _PhoneHome = value; NotifyChange("PhoneHome"); }
        }

        [Column(Name = "PhoneWork", DbType = "NVarChar(50)", Storage = "_PhoneWork")]
        public string PhoneWork
        {
            get { return _PhoneWork; }
            set { _PhoneWork = value; NotifyChange("PhoneWork"); }
        }

        [Column(Name = "InsuranceCompany", DbType = "NVarChar(100)", Storage = "_InsuranceCompany")]
        public string InsuranceCompany
        {
            get { return _InsuranceCompany; }
            set { _InsuranceCompany = value; NotifyChange("InsuranceCompany"); }
        }

        [Column(Name = "InsuranceNumber", DbType = "NVarChar(50)", Storage = "_InsuranceNumber")]
        public string InsuranceNumber
        {
            get { return _InsuranceNumber; }
            set { _InsuranceNumber = value; NotifyChange("InsuranceNumber"); }
        }

        [Column(Name = "Audiologist", DbType = "NVarChar(100)", Storage = "_Audiologist")]
        public string Audiologist
        {
            get { return _Audiologist; }
            set { _Audiologist = value; NotifyChange("Audiologist"); }
        }

        [Column(Name = "MedicalHistory", DbType = "NText", Storage = "_MedicalHistory", UpdateCheck = UpdateCheck.Never)]
        public string MedicalHistory
        {
            get { return _MedicalHistory; }
            set { _MedicalHistory = value; NotifyChange("MedicalHistory"); }
        }

        /// <summary>True for a patient being entered that is not yet stored.</summary>
        public bool IsNewPatient { get; set; }

        public bool IsDirty
        {
            get { return saExt.HasChanges(this); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; NotifyChange("IsExpanded"); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; NotifyChange("IsSelected"); }
        }

        /// <summary>The patient's sessions, oldest first, read from the database on first use.</summary>
        public List<SASession> Sessions
        {
            get
            {
                if (_Sessions == null)
                {
                    _Sessions = saExt.GetSessions(this).ToList();
                    _Sessions.ForEach(s => s.OnDeleted += OnSessionDeleted);
                }
                return _Sessions;
            }
        }

        public SASession CurrentSession
        {
            get { return _CurrentSession; }
            set { _CurrentSession = value; NotifyChange("CurrentSession"); }
        }

        public SAAudiogram CurrentAudiogram
        {
            get { return _CurrentAudiogram; }
            set { _CurrentAudiogram = value; NotifyChange("CurrentAudiogram"); }
        }

        public SAStorageItem CurrentStorageItem
        {
            get { return _CurrentStorageItem; }
            set { _CurrentStorageItem = value; NotifyChange("CurrentStorageItem"); }
        }

        public static IEnumerable<SAPatient> GetPatients()
        {
            return SADataLoader.Instance.GetPatients();
        }

        /// <summary>
        /// Starts a session of today for this patient and makes it the current one.
        /// </summary>
        public SASession CreateSession()
        {
            DateTime now = DateTime.Now;
            var session = new SASession(now) { LastModifiedDate = now, PatientID = ID };
            session.OnDeleted += OnSessionDeleted;
            Sessions.Add(session);
            CurrentSession = session;
            return session;
        }

        public SASession GetLatestSession()
        {
            return Sessions.Where(s => s.CreateDate.HasValue).OrderBy(s => s.CreateDate.Value).LastOrDefault();
        }

        /// <summary>The latest session created on the day of the date; null when there is none.</summary>
        public SASession GetLatestSession(DateTime date)
        {
            return Sessions.Where(s => s.CreateDate.HasValue && s.CreateDate.Value.Date == date.Date).OrderBy(s => s.CreateDate.Value).LastOrDefault();
        }

        public SAAudiogram GetLatestAudiogram()
        {
            return Sessions.SelectMany(s => s.Audiograms)
                .Where(a => a.CreateDate.HasValue)
                .OrderBy(a => a.CreateDate.Value)
                .LastOrDefault();
        }

        /// <summary>
        /// The patient's last stored item of the type, over all sessions.
        /// </summary>
        public SAStorageItem GetLatestItem(HostObjectTypes type)
        {
            return Sessions.SelectMany(s => s.FittingStorages)
                .Where(i => i.StorageType == (int)type && i.LastModifiedDate.HasValue)
                .OrderBy(i => i.LastModifiedDate.Value)
                .LastOrDefault();
        }

        /// <summary>
        /// Writes the patient (inserting a new one), then each session with its audiogram and storage items.
        /// </summary>
        public void Save()
        {
            Save(false);
        }

        /// <summary>As Save; keepDates (an imported patient) keeps the modified date the patient came with.</summary>
        public void Save(bool keepDates)
        {
            if (!CreateDate.HasValue)
                CreateDate = DateTime.Now;
            if (!keepDates || !LastModifiedDate.HasValue)
                LastModifiedDate = DateTime.Now;
            if (ID <= 0)
            {
                saExt.AddData(this, true);
                IsNewPatient = false;
                if (PatientInserted != null)
                    PatientInserted(this, EventArgs.Empty);
            }
            else if (saExt.HasChanges(this))
            {
                saExt.UpdateData(this);
            }

            foreach (SASession session in Sessions.ToList())
            {
                if (session.PatientID != ID)
                    session.PatientID = ID;
                session.Save();
            }
            NotifyChange("IsDirty");
        }

        /// <summary>Adds the patient, its sessions and their records to the export set.</summary>
        public void ConvertToDS(ref dsSADataUpdated ds)
        {
            ds.AddPatient(this);
        }

        /// <summary>A new patient from an export set's row, with its sessions and their records, not yet saved.</summary>
        public static SAPatient ConvertDStoSAPatient(dsSADataUpdated.TPatientRow row, dsSADataUpdated ds)
        {
            return ds.ReadPatient(row);
        }

        public void Delete()
        {
            foreach (SASession session in Sessions.ToList())
                session.Delete();
            saExt.DeleteData(this);
            if (OnDeleted != null)
                OnDeleted(this, EventArgs.Empty);
        }

        public void Reload()
        {
            saExt.ReloadData(this);
        }

        /// <summary>Drops the unsaved changes of the patient and of its sessions.</summary>
        public void ReloadAll()
        {
            Reload();
            Sessions.ForEach(s => s.Reload());
        }

        private void OnSessionDeleted(object sender, EventArgs e)
        {
            var session = sender as SASession;
            Sessions.Remove(session);
            if (CurrentSession == session)
                CurrentSession = null;
        }
    }
}
