/*
 * A LINQ to SQL mapped entity for one TFittingStorage row: a typed, timestamped binary value held
 * by a session and optionally tied to an audiogram. Every setter raises PropertyChanged for the
 * property and then for IsDirty, and IsDirty asks the shared SADataLoader whether the record has
 * unsaved changes. Save and Delete are internal, so writes are driven by the owning session.
 * DisplayString is cut to the length declared in its own column mapping, which is read once
 * through reflection and cached for all instances. FittingValueAsXML decompresses the stored bytes
 * for display.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.StandaloneDomain.Data;
using CyveZo.Fuse.Hosts.Common;
namespace CyveZo.Fuse.StandaloneDomain
{
    /// <summary>
    /// The parameterless constructor is marked obsolete in favour of SASession.CreateItem. The
    /// internal constructor only stamps CreateDate.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name="TFittingStorage")]
    public class SAStorageItem : ISASessionItem, IStandaloneRecord, ISAAudiogramItem, global::System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The loader singleton does all inserts, updates, deletes, reloads and change checks for
        /// this record.
        /// </summary>
        SADataLoader saExt = SADataLoader.Instance;
        private int _ID;
        private global::System.Nullable<System.DateTime> _CreateDate;
        private global::System.Nullable<System.DateTime> _LastModifiedDate;
        private int _SessionID;
        private int _StorageType;
        private int _AudiogramID;
        /// <summary>
        /// Static, so the limit read from the DisplayString mapping is shared by every instance. It
        /// stays 0 until the first DisplayString assignment.
        /// </summary>
        private static int DisplayStringMaximumLength;
        private string _DisplayString;
        private global::System.Data.Linq.Binary _FittingStorageValue;
        private bool isExpanded;
        private bool isSelected;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler OnDeleted;
        [Obsolete("Use SASession.CreateItem")]
        public SAStorageItem() { }
        internal SAStorageItem(DateTime createDate)
        {
            this.CreateDate = createDate;
        }

        /// <summary>
        /// Reads the ColumnAttribute DbType of the named property and parses the number in
        /// parentheses for NChar, NVarChar, Char and VarChar types. For "NVarChar(50)", "(" is at 8
        /// and ")" at 11, so Substring(9, 2) gives "50". Any other type, a missing attribute, or
        /// text with no parentheses yields 0. The property must exist on the object's type.
        /// </summary>
        public static int GetFieldLengthLimit(object obj, string field)
        {
            int maxLength = 0;
            if (obj != null && !string.IsNullOrEmpty(field))
            {
                object[] attrs = obj.GetType().GetProperty(field).GetCustomAttributes(typeof(ColumnAttribute), true);
                if (attrs.Length > 0)
                {
                    string colType = ((ColumnAttribute)attrs[0]).DbType;
                    {
                        if (colType.StartsWith("NChar") || colType.StartsWith("NVarChar") || colType.StartsWith("Char") || colType.StartsWith("VarChar"))
                        {
                            try
                            {
                                int start = colType.IndexOf("(");
                                int end = colType.IndexOf(")");
                                // A non-numeric size such as "max" fails TryParse and leaves
                                // maxLength 0. Missing parentheses make Substring throw, which the
                                // catch also turns into 0.
                                int.TryParse(colType.Substring(start + 1, end - start - 1), out maxLength);
                            }
                            catch
                            {
                                maxLength = 0;
                            }
                        }
                    }
                }
            }

            return maxLength;
        }
        /// <summary>
        /// Depends only on the loader's change tracking. SASession.Save uses it to decide which
        /// storage items to write.
        /// </summary>
        public bool IsDirty
        {
            get { return saExt.HasChanges((IStandaloneRecord)this); }
        }
        /// <summary>
        /// The store generates the ID on insert. Save treats any ID of 0 or below as not yet
        /// inserted.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, Storage = "_ID")]
        public int ID
        {
            get { return this._ID; }
            set
            {
                this._ID = value;
                this.OnPropertyChanged("ID");
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "CreateDate", DbType = "DateTime NOT NULL", Storage = "_CreateDate")]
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
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "LastModifiedDate", DbType = "DateTime NOT NULL", Storage = "_LastModifiedDate")]
        public global::System.Nullable<System.DateTime> LastModifiedDate
        {
            get { return this._LastModifiedDate; }
            set
            {
                this._LastModifiedDate = value;
                this.OnPropertyChanged("LastModifiedDate");
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "SessionID", DbType = "Int", Storage = "_SessionID")]
        public int SessionID
        {
            get
            {
                return this._SessionID;
            }
            // The internal setter lets the owning session repoint the item once the session has
            // its own store ID.
            internal set
            {
                this._SessionID = value;
                this.OnPropertyChanged("SessionID");
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "StorageType", DbType = "Int", Storage = "_StorageType")]
        public int StorageType
        {
            get
            {
                return this._StorageType;
            }
            set
            {
                this._StorageType = value;
                this.OnPropertyChanged("StorageType");
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "AudiogramID", DbType = "Int", Storage = "_AudiogramID")]
        public int AudiogramID
        {
            get
            {
                return this._AudiogramID;
            }
            set
            {
                this._AudiogramID = value;
                this.OnPropertyChanged("AudiogramID");
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "DisplayString", DbType = "NVarChar(50)", Storage = "_DisplayString")]
        public string DisplayString
        {
            get
            {
                return this._DisplayString;
            }
            set
            {
                // The limit is looked up lazily on the first assignment, giving 50 from this
                // property's mapping. A 60-character value is then stored as its first 50
                // characters, and null is stored unchanged.
                if (DisplayStringMaximumLength == 0)
                {
                    DisplayStringMaximumLength = GetFieldLengthLimit(this, "DisplayString");
                }
                if (value != null && value.Length > DisplayStringMaximumLength)
                {
                    this._DisplayString = value.Substring(0, DisplayStringMaximumLength);
                }
                else
                {
                    this._DisplayString = value;
                }
                this.OnPropertyChanged("DisplayString");
            }
        }
        /// <summary>
        /// UpdateCheck.Never keeps the binary column out of LINQ to SQL's optimistic concurrency
        /// comparison.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "FittingStorageValue", DbType = "Image", UpdateCheck = UpdateCheck.Never, Storage = "_FittingStorageValue")]
        public global::System.Data.Linq.Binary FittingStorageValue
        {
            get
            {
                return this._FittingStorageValue;
            }
            set
            {
                this._FittingStorageValue = value;
                this.OnPropertyChanged("FittingStorageValue");
            }
        }

        public string FittingValueAsXML
        {
            get
            {
                // A missing value yields an empty string. Otherwise the stored bytes are gunzipped
                // into an object, and its ToString result is returned.
                if (this.FittingStorageValue == null)
                    return string.Empty;

                return HostsCommon.GZipByteArrayToObject(this.FittingStorageValue.ToArray()).ToString();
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

        private void NotifyIsDirty()
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs("IsDirty"));
        }
        /// <summary>
        /// Every property change is followed by an IsDirty notification, IsExpanded and IsSelected
        /// included.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            this.NotifyIsDirty();
        }
        #region Public Methods
        internal void Save()
        {
            // Does nothing when the loader reports no changes. A dirty item without
            // LastModifiedDate throws before any write.
            if (this.IsDirty)
            {
                if (this.LastModifiedDate.HasValue == false)
                    throw new System.InvalidOperationException("Last Modified Date is Null");

                // An ID of 0 or below means the row was never inserted, so it is added. Otherwise
                // the existing row is updated.
                if (ID <= 0)
                    saExt.AddData(this, true);
                else
                {
                    saExt.UpdateData(this);
                }

                this.NotifyIsDirty();
            }
        }
        internal void Delete()
        {
            // Removes the row and then raises OnDeleted, which the owning session uses to drop the
            // item from Children.
            saExt.DeleteData(this);
            if(OnDeleted != null)
            {
                OnDeleted(this, null);
            }
        }
        public void Reload()
        {
            // Asks the loader to re-read this item's stored values.
            saExt.ReloadData(this);
        }
        #endregion Public Methods
    }
}
