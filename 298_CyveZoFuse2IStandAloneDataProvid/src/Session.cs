/*
 * Describes one fitting session of a patient, with its dates, notes and fitting storages, plus UI
 * state for a selectable, expandable list entry. Most properties raise change notifications
 * through SetProperty. IsSelected, SelectedIndex and IsExpanded write their fields directly and
 * keep one another consistent: deselecting collapses the entry and clears the index, choosing an
 * index collapses it, and expanding clears the index. HasAudiogram is computed from the dates and
 * raises no notification of its own.
 */
using CyveZo.Fuse2.IStandAloneDataProvider.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    public class Session : NotifyPropertyChanged
    {
        /// <summary>
        /// All three dates start at construction time, so a new session reports HasAudiogram as
        /// true.
        /// </summary>
        public Session()
        {
            CreateDate = DateTime.Now;
            LastModifiedDate = DateTime.Now;
            AudiogramCreateDate = DateTime.Now;
        }

        private DateTime? _CreateDate;
        private DateTime? _AudiogramCreateDate;
        private DateTime? _LastModifiedDate;
        private string _Name;
        private string _NotesSubject;
        private string _Notes;
        private bool _IsInEditMode;
        private bool _IsSaved;
        /// <summary>
        /// This can store multiple fitting storages.
        /// </summary>
        private List<FittingStorage> _FittingStorages;


        public long ID { get; set; }
        public long? PatientID { get; set; }
        public long? AudiogramID { get; set; }
        public DateTime? CreateDate { get { return _CreateDate; } set { SetProperty(ref _CreateDate, value); } }
        public DateTime? AudiogramCreateDate { get { return _AudiogramCreateDate; } set { SetProperty(ref _AudiogramCreateDate, value); } }
        public bool HasAudiogram
        {
            get
            {
                // An audiogram counts only if its date falls on the day the session was created or
                // last modified. For example, created on the 3rd, modified on the 5th and
                // audiogram on the 4th gives false. CreateDate and LastModifiedDate need values
                // whenever AudiogramCreateDate has one, since .Value is read without a check.
                return (AudiogramCreateDate.HasValue && (AudiogramCreateDate.Value.Date == CreateDate.Value.Date || AudiogramCreateDate.Value.Date == LastModifiedDate.Value.Date));
            }
        }
        public DateTime? LastModifiedDate { get { return _LastModifiedDate; } set { SetProperty(ref _LastModifiedDate, value); } }
        public string Name { get { return _Name; } set { SetProperty(ref _Name, value); } }
        public string NotesSubject { get { return _NotesSubject; } set { SetProperty(ref _NotesSubject, value); } }
        public string Notes { get { return _Notes; } set { SetProperty(ref _Notes, value); } }
        public bool IsInEditMode { get { return _IsInEditMode; } set { SetProperty(ref _IsInEditMode, value); } }
        public bool IsSaved { get { return _IsSaved; } set { SetProperty(ref _IsSaved, value); } }

        bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }

            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    // Deselecting resets the child state before the IsSelected notification, so
                    // listeners already see the entry collapsed and with no index.
                    if (!_IsSelected)
                    {
                        IsExpanded = false;
                        SelectedIndex = -1;
                    }
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        private int _SelectedIndex = -1;
        public int SelectedIndex
        {
            get
            {
                return _SelectedIndex;
            }
            set
            {
                // Setting the current non-negative index again toggles it off: index 2 set to 2
                // becomes -1, while -1 set again stays -1.
                if (_SelectedIndex == value && _SelectedIndex >= 0)
                    _SelectedIndex = -1;
                else
                    _SelectedIndex = value;
                // A real selection collapses the entry. The notification below fires even when the
                // value did not change.
                if (_SelectedIndex >= 0)
                {
                    IsExpanded = false;
                }
                this.OnPropertyChanged("SelectedIndex");
            }
        }

        bool _IsExpanded;
        public bool IsExpanded
        {
            get { return _IsExpanded; }

            set
            {
                if (_IsExpanded != value)
                {
                    _IsExpanded = value;
                    // Expanding drops any selection. SelectedIndex = -1 does not call back into
                    // IsExpanded, because that setter only touches IsExpanded for non-negative
                    // indexes.
                    if (_IsExpanded)
                    {
                        SelectedIndex = -1;
                    }
                    this.OnPropertyChanged("IsExpanded");
                }
            }
        }

        public List<FittingStorage> FittingStorages
        {
            get
            {
                // The list is created on first access, so the getter never returns null.
                if (_FittingStorages == null)
                    _FittingStorages = new List<FittingStorage>();
                return _FittingStorages;
            }
            set
            {
                // Assigning the held list to itself is a no-op; without this check, Clear would
                // empty the list before AddRange copied from it.
                if (ReferenceEquals(value, _FittingStorages))
                    return;
                // Items are copied into the held list rather than keeping the caller's list. Null
                // or empty input just leaves it empty.
                FittingStorages.Clear();
                if (value != null && value.Any())
                    FittingStorages.AddRange(value);
            }
        }
    }
}
