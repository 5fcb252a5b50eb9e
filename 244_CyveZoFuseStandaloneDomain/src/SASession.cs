/*
 * A LINQ to SQL mapped entity for one patient session, held as a TSession row, with one current
 * audiogram and a lazily built Children list of audiograms and storage items. On first access
 * Children is filled from the loader and snapshotted into the _Original lists; items added later
 * get this session's ID and a create date through the ItemAdded handler. Save checks that the
 * session belongs to a patient and has a LastModifiedDate, makes sure a saved audiogram exists,
 * and writes the session row. It then deletes originals no longer in Children and saves dirty
 * children, and deletes the whole session when Children ends up empty. Every property setter
 * raises PropertyChanged for itself and then for IsDirty, which asks the shared loader whether the
 * record has unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.StandaloneDomain.Data;
using CyveZo.Fuse.Hosts.Common;
using CyveZo.Fuse.StandaloneDomain;

namespace CyveZo.Fuse.StandaloneDomain
{
    /// <summary>
    /// The parameterless constructor is marked obsolete in favour of SAPatient.CreateSession. The
    /// internal constructor only stamps CreateDate.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "TSession")]
    public class SASession : ISAPatientItem, IStandAloneDataItem, IStandaloneRecord, INotifyPropertyChanged
    {
        /// <summary>
        /// All persistence calls go through the loader singleton: AddData, UpdateData, DeleteData,
        /// ReloadData, HasChanges and GetItems.
        /// </summary>
        SADataLoader saExt = SADataLoader.Instance;
        private int _ID;
        private global::System.Nullable<System.DateTime> _CreateDate;
        private global::System.Nullable<System.DateTime> _LastModifiedDate;
        private int _PatientID;
        private string _Name;
        private string _NotesSubject;
        private string _Notes;
        private int _AudiogramID;
        private SAAudiogram _Audiogram;
        /// <summary>
        /// Backing list for Children, built on first read of Children. It stays null until then, so
        /// code in this class reaches it only through the property.
        /// </summary>
        public ObservableList<ISASessionItem> _Children;
        private bool isExpanded;
        private bool isSelected;
        /// <summary>
        /// Snapshots of the audiograms and storage items taken when Children is built and after
        /// each Save. Save compares them with Children to find items the user removed.
        /// </summary>
        List<SAAudiogram> _OriginalAudiograms = new List<SAAudiogram>();
        List<SAStorageItem> _OriginalFittingStorages = new List<SAStorageItem>();

        [Obsolete("User SAPatient.CreateSession")]
        public SASession() { }
        internal SASession(DateTime createDate)
        {
            this.CreateDate = createDate;
        }


        /// <summary>
        /// The store generates the ID on insert and AutoSync copies it back. The private setter
        /// still raises PropertyChanged and IsDirty.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, Storage = "_ID")]
        public int ID
        {
            get
            {
                return this._ID;
            }
            private set
            {
                this._ID = value;
                this.OnPropertyChanged("ID");
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "CreateDate", DbType = "DateTime", Storage = "_CreateDate")]
        public global::System.Nullable<DateTime> CreateDate
        {
            get
            {
                return this._CreateDate;
            }
            set
            {
                this._CreateDate = value;
                this.OnPropertyChanged("CreateDate");
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "LastModifiedDate", DbType = "DateTime", Storage = "_LastModifiedDate")]
        public global::System.Nullable<System.DateTime> LastModifiedDate
        {
            get { return this._LastModifiedDate; }
            set
            {
                this._LastModifiedDate = value;
                this.OnPropertyChanged("LastModifiedDate");
            }
        }
        /// <summary>
        /// Patient property is used to identify which Patient, this session corresponds to.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "PatientID", DbType = "Int", Storage = "_PatientID")]
        public int PatientID
        {
            get
            {
                return this._PatientID;
            }
            internal set
            {
                this._PatientID = value;
                this.OnPropertyChanged("PatientID");
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "Name", DbType = "NVarChar(255)", Storage = "_Name")]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                this._Name = value;
                this.OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// UpdateCheck.Never keeps the NText columns out of LINQ to SQL's optimistic concurrency
        /// comparison.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "NotesSubject", DbType = "NText", Storage = "_NotesSubject", UpdateCheck = UpdateCheck.Never)]
        public string NotesSubject
        {
            get { return _NotesSubject; }
            set
            {
                _NotesSubject = value;
                OnPropertyChanged("NotesSubject");
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "Notes", DbType = "NText", Storage = "_Notes", UpdateCheck = UpdateCheck.Never)]
        public string Notes
        {
            get { return _Notes; }
            set
            {
                _Notes = value;
                OnPropertyChanged("Notes");
            }
        }
        /// <summary>
        /// Retrieves the Audiograms objects for Children collection
        /// </summary>
        public List<SAAudiogram> Audiograms
        {
            get
            {
                // Each read builds a new list from Children, so adding to or removing from the
                // returned list does not change the session.
                return Children.OfType<SAAudiogram>().ToList();
            }
        }
        /// <summary>
        /// Retrieves StorageItems objects from the Children collection
        /// </summary>
        public List<SAStorageItem> FittingStorages
        {
            get
            {
                // Like Audiograms, this returns a new filtered copy on every read.
                return Children.OfType<SAStorageItem>().ToList();
            }
        }
        /// <summary>
        /// AudiogramID property is used to identify which Audiogram, this session corresponds to.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "AudiogramID", DbType = "Int", Storage = "_AudiogramID")]
        public int AudiogramID
        {
            get
            {
                return this._AudiogramID;
            }
            // Ignores negative values and repeats of the current ID. A new ID immediately
            // re-queries the audiogram, which runs the Audiogram setter.
            private set
            {
                if (_AudiogramID == value || value < 0)
                    return;

                this._AudiogramID = value;
                GetAGbyID(_AudiogramID);
                OnPropertyChanged("AudiogramID");
            }
        }
        
        /// <summary>
        /// Queries SADataContext by the current _AudiogramID field. When a row matches, it assigns
        /// it through the Audiogram setter, which attaches it to Children; otherwise it returns
        /// null and leaves Audiogram unchanged.
        /// </summary>
        private SAAudiogram GetAGbyID(int ID)
        {
            List<SAAudiogram> ags = SADataContext.Instance.Audiograms.Where(a => a.ID == _AudiogramID).ToList();
            SAAudiogram ag = ags != null && ags.Count > 0 ? ags[0] : null;
            if (ag != null)
                Audiogram = ag;

            return ag;
        }
        /// <summary>
        /// Retrieves the SAAudiogram object of this session, loading it by AudiogramID when needed.
        /// </summary>
        public SAAudiogram Audiogram
        {
            get
            {
                // Lazy load: an audiogram that is not yet loaded but has a positive ID is fetched
                // from the data context on first read.
                if (_Audiogram == null && _AudiogramID > 0)
                    GetAGbyID(_AudiogramID);

                return _Audiogram;
            }
            set
            {
                if (_Audiogram != value)
                {
                    // Detaches the previous audiogram from Children. If there was none, the else
                    // branch removes any child audiogram with the same ID as the new value, so one
                    // audiogram is never listed twice.
                    if (_Audiogram != null && Children.Contains(_Audiogram))
                    {
                        Children.Remove(_Audiogram);
                    }
                    else if (value != null && Audiograms != null && Audiograms.Count > 0)
                    {
                        SAAudiogram oldAudiogram = Audiograms.Where(delegate(SAAudiogram a)
                        {
                            return a.ID == value.ID;
                        }).FirstOrDefault();
                        if (oldAudiogram != null)
                        {
                            Children.Remove(oldAudiogram);
                        }
                    }
                    _Audiogram = value;
                    if (_Audiogram != null)
                    {
                        // The new audiogram is tied back to this session and added to Children.
                        // Once Children is built, that addition also runs OnChildItemAdded.
                        _Audiogram.SetSessionID(this);
                        Children.Add(_Audiogram);
                        // When the IDs differ, the ID is synchronised through the AudiogramID
                        // setter, which re-queries the store by the new ID. Setting null instead
                        // clears _AudiogramID directly.
                        if (_AudiogramID != _Audiogram.ID)
                            this.AudiogramID = _Audiogram.ID;
                    }
                    else
                        _AudiogramID = 0;
                }
            }
        }
        /// <summary>
        /// Lazily built. _Children is assigned before Audiogram is read, because loading the
        /// audiogram goes through the Audiogram setter, which itself reads Children and adds the
        /// audiogram. The Contains check then stops a second copy from being added.
        /// </summary>
        public ObservableList<ISASessionItem> Children
        {
            get
            {
                if (_Children == null)
                {
                    _Children = new ObservableList<ISASessionItem>();
                    if (Audiogram != null && !_Children.Contains(Audiogram))
                        _Children.Add(Audiogram);
                    // Adds every remaining item the loader returns for this session, cast to
                    // ISASessionItem.
                    _Children.AddRange(this.saExt.GetItems(this).Cast<ISASessionItem>());

                    // Each loaded item's OnDeleted is routed to OnSessionItemDeleted, so a child
                    // that deletes itself can be dropped from Children.
                    foreach (ISASessionItem item in _Children)
                    {
                        item.OnDeleted += OnSessionItemDeleted;
                    }

                    // The ItemAdded handler is attached only after the initial fill. Loaded items
                    // therefore keep their stored SessionID and CreateDate and do not raise
                    // OnChildAdded.
                    _Children.ItemAdded += this.OnChildItemAdded;
                    // Records what was loaded, so Save can delete items that are later removed
                    // from Children.
                    _OriginalAudiograms.AddRange(_Children.OfType<SAAudiogram>());
                    _OriginalFittingStorages.AddRange(_Children.OfType<SAStorageItem>());
                }
                return _Children;
            }
        }

        public event EventHandler OnChildDeleted;
        public event EventHandler OnChildAdded;

        /// <summary>
        /// Reflects only the loader's change tracking for the session row itself, not whether any
        /// child item has changes.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return saExt.HasChanges((IStandaloneRecord)this);
            }
        }

        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                this.isExpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler OnDeleted;
        private void NotifyIsDirty()
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsDirty"));
        }
        /// <summary>
        /// Every setter, IsExpanded and IsSelected included, also raises a change for IsDirty, so
        /// bindings re-read it after any edit.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            this.NotifyIsDirty();
        }
        /// <summary>
        /// Runs for each item added to Children after it is built. It re-subscribes the delete
        /// handler, removing it first so a re-added item is not subscribed twice.
        /// </summary>
        private void OnChildItemAdded(object sender, DEventArgs e)
        {
            ISASessionItem item = e.Data as ISASessionItem;
            if (item != null)
            {
                item.OnDeleted -= OnSessionItemDeleted;
                item.OnDeleted += OnSessionItemDeleted;
            }
            // A missing create date becomes the current time, and the item takes this session's
            // current ID. That ID is 0 while the session is unsaved, and Save later corrects
            // storage items.
            if (item.CreateDate.HasValue == false) item.CreateDate = DateTime.Now;

            //When an item is added to the Children directly its IDs are not set so they are not copied to DB
            if (item is SAAudiogram)
                (item as SAAudiogram).SessionID = this.ID;
            if (item is SAStorageItem)
                (item as SAStorageItem).SessionID = this.ID;

            if (this.OnChildAdded != null)
                this.OnChildAdded(e.Data, null);
        }
        /// <summary>
        /// The item is removed from Children only when something has subscribed to OnChildDeleted;
        /// otherwise a deleted child stays in the list.
        /// </summary>
        private void OnSessionItemDeleted(object sender, EventArgs e)
        {
            if (OnChildDeleted != null)
            {
                Children.Remove(sender as ISASessionItem);
                OnChildDeleted(sender, null);
            }
        }
        #region Public Methods
        /// <summary>
        /// Creates a new Audiogram with the given time stamp and attaches it to this session
        /// </summary>
        /// <param name="createTimeStamp">The create and last modified date of the Audiogram</param>
        /// <returns></returns>
        public SAAudiogram CreateAudiogram(DateTime createTimeStamp, bool bSave = false)
        {
            // Builds an audiogram stamped with the given time as both create and last-modified
            // date, and makes it the session's current audiogram. With bSave true, it also saves
            // the audiogram immediately.
            SAAudiogram newAudiogram = new SAAudiogram(createTimeStamp, this);
            newAudiogram.LastModifiedDate = createTimeStamp;

            newAudiogram.SessionID = this.ID;

            // Assigning Audiogram adds the new audiogram to Children and may replace the previous
            // current audiogram there. SessionID is set again afterwards to this session's ID.
            this.Audiogram = newAudiogram;
            newAudiogram.SessionID = this.ID;

            if (bSave)
                newAudiogram.Save();

            return newAudiogram;
        }
        /// <summary>
        /// Creates a new Audiogram and attaches it to this session
        /// </summary>
        /// <returns></returns>
        public SAAudiogram CreateAudiogram(bool bSave = false)
        {
            DateTime now = DateTime.Now;
            // Uses the current local time as the create timestamp.
            return CreateAudiogram(now, bSave);
        }

        public SAAudiogram CreateAudiogram(SAAudiogram reference)
        {
            // The copy is created by the reference audiogram for this session and then becomes the
            // current audiogram, displacing the previous one from Children.
            SAAudiogram newAudiogram = reference.CreateCopy(this);
            this.Audiogram = newAudiogram;
            return newAudiogram;
        }
        public SAStorageItem CreateItem(HostObjectTypes type, DateTime createDate)
        {
            // Rejects a second item with the same type and exactly the same CreateDate, time
            // included. Two items of one type a second apart are both accepted.
            if (FittingStorages.Exists(i => i.StorageType == (int)type && i.CreateDate == createDate))
                throw new Exception("This session already contains a storage item with the specified create date and type");

            SAStorageItem newStorageItem = new SAStorageItem(createDate);
            newStorageItem.SessionID = this.ID;
            newStorageItem.StorageType = (int)type;
            // Adding to Children runs OnChildItemAdded, which repeats the SessionID assignment and
            // raises OnChildAdded.
            this.Children.Add(newStorageItem);
            return newStorageItem;
        }
        /// <summary>
        /// Retrieves storage item of a certain type based on the same create date as the reference
        /// </summary>
        /// <param name="reference"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public SAStorageItem GetGroupedItem(SAStorageItem reference, HostObjectTypes type)
        {
            // Returns null when there is no reference or it has no create date. Otherwise it
            // returns the first item of the requested type created on the same calendar day.
            if (reference == null || reference.CreateDate.HasValue == false)
                return null;

            return GetGroupedItems(reference.CreateDate.Value).FirstOrDefault(i => i.StorageType == (int)type);

        }

        /// <summary>
        /// Retrieves all storage items with a given create date
        /// </summary>
        /// <param name="createDate"></param>
        /// <returns></returns>
        public IEnumerable<SAStorageItem> GetGroupedItems(DateTime createDate)
        {
            // Compares calendar dates only. Items created at 09:00 and 17:45 on the same day group
            // together. An item whose CreateDate is null throws when the filter reaches it.
            return this.FittingStorages.Where(i => i.CreateDate.Value.Date == createDate.Date);
        }
        /// <summary>
        /// Saves the changes
        /// </summary>
        public void Save()
        {
            // Preconditions: the session must belong to a patient and have a LastModifiedDate, or
            // an exception is thrown before anything is written.
            if (PatientID == 0)
                throw new Exception("This session needs to be added to a Patient");
            if (LastModifiedDate.HasValue == false)
                throw new System.InvalidOperationException("Last Modified Date is Null");
            // Runs when the session has no saved audiogram. It creates a default one if needed,
            // saves it, copies its ID straight into the field without the re-querying setter, and
            // inserts the session. The audiogram is then told about the saved session.
            if (Audiogram == null || AudiogramID == 0)
            {
                if (Audiogram == null)
                    Audiogram = new SAAudiogram(DateTime.Now, this) { LastModifiedDate = DateTime.Now };
                if (Audiogram != null && AudiogramID == 0)
                    Audiogram.Save();
                if (Audiogram != null && Audiogram.ID > 0)
                    _AudiogramID = Audiogram.ID;
                
                saExt.AddData(this, true);
                
                if (Audiogram != null && ID > 0)
                    Audiogram.OnSessionSaved(this);    // So back pointer can be established
            }
            // Inserts the session if it has no store ID yet, so that ID can be pushed to the
            // storage items below.
            if (ID <= 0)
                saExt.AddData(this, true);
            
            // Storage items added before the session had an ID carry a stale SessionID. They are
            // repointed before the session row is updated.
            foreach (var item in FittingStorages.Where(i => i.SessionID != this.ID))
            {
                item.SessionID = this.ID;
            }
            if (saExt.HasChanges(this))
                saExt.UpdateData(this);

            //Delete items that have been removed by user
            foreach (var item in _OriginalAudiograms.Where(a => !Audiograms.Contains(a)))
            {
                // Items in the snapshot but no longer among the children were removed by the user,
                // so they are deleted from the store now.
                item.Delete();
            }
            foreach (var item in _OriginalFittingStorages.Where(i => !FittingStorages.Contains(i)))
            {
                item.Delete();
            }
            // The snapshots are cleared here and refilled at the end only if the session survives,
            // so the removal check is not repeated on the next Save.
            _OriginalAudiograms.Clear();
            _OriginalFittingStorages.Clear();

            // Only children whose own change tracking reports changes are written.
            foreach (var a in Audiograms.Where(a => a.IsDirty))
            {
                a.Save();
            }
            foreach (var i in FittingStorages.Where(i => i.IsDirty))
            {
                i.Save();
            }

            // A session left with no children is deleted entirely, and Delete raises OnDeleted.
            if (Children.Count() == 0)
                //Delete the Session, so the Patient's Persistance is less resources intensive
                Delete();
            else
            {
                _OriginalAudiograms.AddRange(Audiograms);
                _OriginalFittingStorages.AddRange(FittingStorages);
            }

            // Raises IsDirty so bindings pick up the saved state.
            this.NotifyIsDirty();
        }
        /// <summary>
        /// Deletes every child audiogram and storage item, then the session row, and then raises
        /// OnDeleted.
        /// </summary>
        public void Delete()
        {
            foreach (var a in Audiograms)
            {
                a.Delete();
            }
            if (Audiogram != null)
            {
                // Looks up the owning patient. If another of its sessions points at the same
                // AudiogramID, the current audiogram is given OnSessionDeleted.
                SAPatient patient = SADataContext.Instance.Patients.Where(p => p.ID == PatientID).FirstOrDefault();
                if (patient != null)
                {
                    bool bFound = false;
                    foreach (SASession aSession in patient.Sessions)
                    {
                        if (aSession.ID != this.ID && aSession.AudiogramID == this.AudiogramID)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (bFound)
                        Audiogram.OnSessionDeleted(this);
                }
            }
            foreach (var i in FittingStorages)
            {
                i.Delete();
            }
            saExt.DeleteData(this);
            if(OnDeleted !=null)
            {
                OnDeleted(this, null);
            }

        }
        public void Reload()
        {
            // Hands this session to the loader to re-read its stored values.
            saExt.ReloadData(this);
        }
        #endregion Public Methods
    }
}
