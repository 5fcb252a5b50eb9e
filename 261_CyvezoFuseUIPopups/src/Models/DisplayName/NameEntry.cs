/*
 * Holds one editable display name within a set of names, validates it through IDataErrorInfo and
 * reports user edits through an optional command. Setting DisplayName passes the old and new
 * values to that command. AllNameEntries, a semicolon-separated list of all names, is set from
 * outside and re-notifies DisplayName without running the command, so bindings re-run the
 * duplicate check against the new list. The indexer computes the current error, stores it in
 * ValidationError and returns its text.
 */
using System;
using System.Windows;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.UI.GainGrid.Common;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using Cyvezo.Fuse.UI.Popups.Common;
using System.ComponentModel;

namespace Cyvezo.Fuse.UI.Popups.Models.DisplayName
{
    public class NameEntry : BaseNotifyViewModel, IDataErrorInfo, ICloneable
    {
        private const string DISPLAY_NAME = "DisplayName";
        private const string SPACE = " ";
        private const char SEMICOLON = ';';

        /// <summary>
        /// Optional: when null, edits still update the name but nothing is executed.
        /// </summary>
        private readonly DelegateCommand<DisplayNameChangedValues> _DisplayNameChangedCommand;
        /// <summary>
        /// True only while AllNameEntries re-applies DisplayName. It switches the setter to a plain
        /// notifying path, so that refresh is not reported as an edit.
        /// </summary>
        private bool IsDisplayNameCommandDisabled;

        private readonly ObjectName _Title;
        private readonly bool _IsMFISupported;
        private string _AllNameEntries;
        private string _DisplayName;
        private ValidationErrors _ValidationError;
        private bool _IsReadOnly;
        private bool _IsVisible;
        private int _MaxLength;

        public ObjectName Title
        {
            get
            {
                return _Title;
            }
        }

        public bool IsMFISupported
        {
            get
            {
                return _IsMFISupported;
            }
        }

        public string AllNameEntries
        {
            get
            {
                return _AllNameEntries;
            }
            set
            {
                _AllNameEntries = value;
                // The flag must be raised before the reassignment and cleared after it; if it were
                // left true, later edits would stop reaching the command.
                IsDisplayNameCommandDisabled = true;
                this.DisplayName = _DisplayName;
                IsDisplayNameCommandDisabled = false;
            }
        }

        public string DisplayName
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                if (!IsDisplayNameCommandDisabled)
                {
                    string oldDisplayName = _DisplayName;
                    // The old value is captured first so the command gets both values; the command
                    // is invoked after every set, even when the new value equals the old one.
                    INotify.ChangeProperty(ref _DisplayName, value);

                    ExecuteDisplayNameChangedCommand(new DisplayNameChangedValues(oldDisplayName, value));
                }
                else
                {
                    ChangeAndNotifyPropertyChanged(ref _DisplayName, value, () => DisplayName, true);
                }
            }
        }

       
        public ValidationErrors ValidationError
        {
            get { return _ValidationError; }
            set
            {
                ChangeAndNotifyPropertyChanged(ref _ValidationError, value, () => ValidationError, false);
            }
        }

        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set
            {
                ChangeAndNotifyPropertyChanged(ref _IsReadOnly, value, () => IsReadOnly, false);
            }
        }

        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                ChangeAndNotifyPropertyChanged(ref _IsVisible, value, () => IsVisible, false);
            }
        }

        public int MaxLength
        {
            get
            {
                return _MaxLength;
            }
            set
            {
                ChangeAndNotifyPropertyChanged(ref _MaxLength, value, () => MaxLength, false);
            }
        }

        public string this[string propertyName]
        {
            get
            {
                // Reading the indexer overwrites ValidationError for any property name asked
                // about, and names other than DisplayName reset it to None.
                ValidationError = GetValidationErrorOnDisplayName(propertyName);
                return ValidationError.ToString();
            }
        }

        public string Error
        {
            get
            {
                // No object-level error is reported; validation happens per property through the
                // indexer.
                return string.Empty;
            }
        }

        public NameEntry()
            : this(null, null, false)
        {
        }

        public NameEntry(ObjectName title, DelegateCommand<DisplayNameChangedValues> displayNameChangedCommand, bool isMFISupported)
        {
            this._Title = title;
            this._DisplayNameChangedCommand = displayNameChangedCommand;
            this._IsMFISupported = isMFISupported;
            // The length cap depends only on the flag passed in: 27 when isMFISupported is true,
            // otherwise 10.
            this.MaxLength = (this._IsMFISupported == true) ? 27 : 10;

            IsVisible = true;
       }

        private ValidationErrors GetValidationErrorOnDisplayName(string propertyName)
        {
            ValidationErrors error = ValidationErrors.None;

            // Later checks overwrite earlier ones, so Minimum beats Duplicate and Duplicate beats
            // Maximum. Example: a trimmed 2-character name listed twice reports Minimum.
            if (!string.IsNullOrEmpty(propertyName) && propertyName.Equals(DISPLAY_NAME) && DisplayName != null)
            {  
                // Lengths are measured after trimming, so "  Den  " counts as 3 and passes. A
                // trimmed length of 11 or more is Maximum and 2 or fewer is Minimum, which leaves
                // 3 to 10 as valid.
                if (IsMaximumError(DisplayName, 11))
                {
                    error = ValidationErrors.Maximum;
                }
                if (IsDuplicateError(AllNameEntries, DisplayName))
                {
                    error = ValidationErrors.Duplicate;
                }

                if (IsMinimumError(DisplayName, 2))
                {
                    error = ValidationErrors.Minimum;
                }
            }

            return error;
        }

        private bool IsMaximumError(string displayName, int max)
        {
            return (displayName.Trim().Length) >= max;
        }

        private bool IsMinimumError(string displayName, int min)
        {
            return (displayName.Trim().Length) <= min;
        }

        private bool IsDuplicateError(string allNames, string displayName)
        {
            // An empty list or an empty name never counts as a duplicate.
            if (string.IsNullOrEmpty(allNames) || string.IsNullOrEmpty(displayName))
            {
                return false;
            }
            else
            {
                string trimmedDisplayName = displayName.Trim();
                // Each part of the split is trimmed and compared exactly, case-sensitively. One
                // match is allowed and a second returns true. Example: "Car;Den; Car" with "Car"
                // counts two matches and is a duplicate.
                string[] allNameEntriesArray = AllNameEntries.Split(SEMICOLON);
                if (allNameEntriesArray != null)
                {
                    int nameCount = 0;
                    for (int i = 0; i < allNameEntriesArray.Length; i++)
                    {
                        if (allNameEntriesArray[i] != null && trimmedDisplayName.Equals(allNameEntriesArray[i].Trim()))
                        {
                            nameCount += 1;
                        }
                        if (nameCount > 1)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void ExecuteDisplayNameChangedCommand(DisplayNameChangedValues values)
        {
            // The command runs only when it is present and CanExecute accepts these values;
            // otherwise the edit is kept but not reported.
            if (_DisplayNameChangedCommand != null && _DisplayNameChangedCommand.CanExecute(values))
            {
                _DisplayNameChangedCommand.Execute(values);
            }
        }

        /// <summary>
        /// The copy shares the Title and command instances. The constructor recomputes MaxLength
        /// from IsMFISupported, and AllNameEntries is not copied. Setting DisplayName in the
        /// initializer goes through the public setter, so the shared command executes with a null
        /// old name.
        /// </summary>
        public object Clone()
        {
            NameEntry nEntry = new NameEntry(Title, this._DisplayNameChangedCommand, IsMFISupported)
            {
                DisplayName = this.DisplayName,
                IsReadOnly = this.IsReadOnly,
                IsVisible = this.IsVisible,
                ValidationError = this.ValidationError
            };
            return nEntry;
        }

        public override bool Equals(object obj)
        {
            NameEntry e = obj as NameEntry;

            if (e == null && this == null)
            {
                return true;
            }
            if (e == null || this == null)
            {
                return false;
            }

            // Two entries are equal when their Titles compare equal under == and their DisplayName
            // text matches; read-only, visibility and validation state are ignored.
            return (e.Title == this.Title && e.DisplayName == this.DisplayName);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
