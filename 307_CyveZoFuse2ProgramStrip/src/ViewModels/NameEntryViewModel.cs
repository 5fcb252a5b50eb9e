/*
 * Holds one editable program name within a set of name entries and checks it against that set.
 * Each set of DisplayName calls the owner's callback, and the owner then calls Validate with all
 * entries. Validate runs the checks in a fixed order, stores the first failure in ValidationError
 * and loads the matching localized text into ErrorMsg. InitializeDisplayName sets the baseline
 * that IsModified compares against.
 */
using CyveZo.Fuse2.ProgramStrip.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public class NameEntryViewModel : BaseViewModel
    {
        #region Constants

        private const char SEMICOLON = ';';
        private const int ALLOWABLE_MIN_PROGRAM_NAME_LENGTH = 2;
        private const int ALLOWABLE_MAX_PROGRAM_NAME_LENGTH = 28;
        /// <summary>
        /// String IDs looked up through GetString when Validate fails; PROGRAM_MINIMUM_LENGTH
        /// serves both the blank case and the too-short case.
        /// </summary>
        private const string PROGRAM_MINIMUM_LENGTH = "8342";
        private const string PROGRAM_NAME_CANNOT_REPEAT = "8344";
        private const string PROGRAM_MAXIMUM_LENGTH = "9614";
        private const string PROGRAM_NAME_CANNOT_HAVE_LEADING_SPACES = "9896";
        public const string NAME_CAN_NOT_HAVE_SEMICOLON = "11091";
        #endregion

        #region Fields

        private readonly Action _DisplayNameChanged;

        private string _OriginalDisplayName;
        private string _DisplayName;
        private ValidationErrors _ValidationError;
        private bool _IsEnabled;
        private int _Index;
        private ObjectName _ErrorMsg;
        private int _MaxProgramNameLength;

        #endregion

        #region Properties

        public string DisplayName
        {
            get => _DisplayName;
            set
            {
                // The callback runs on every set, even when SetProperty finds the value unchanged,
                // so the owner can revalidate after each edit.
                SetProperty(ref _DisplayName, value);
                _DisplayNameChanged?.Invoke();
            }
        }

        /// <summary>
        /// True only when a baseline exists and differs by ordinal, case-sensitive comparison:
        /// original "Music" against current "music" gives true, and a null original always gives
        /// false.
        /// </summary>
        public bool IsModified => !(_OriginalDisplayName?.Equals(DisplayName) ?? true);

        public ValidationErrors ValidationError
        {
            get => _ValidationError;
            set
            {
                SetProperty(ref _ValidationError, value);
                // IsError is derived from the backing field, so its change must be raised here by
                // hand.
                RaisePropertyChanged(nameof(IsError));
            }
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            set => SetProperty(ref _IsEnabled, value);
        }

        public int Index
        {
            get => _Index;
            set => SetProperty(ref _Index, value);
        }

        public ObjectName ErrorMsg
        {
            get => _ErrorMsg; 
            set => SetProperty(ref _ErrorMsg, value); 
        }

        public bool IsError => !_ValidationError.Equals(ValidationErrors.None);

        public int MaxProgramNameLength { get => _MaxProgramNameLength; set => SetProperty(ref _MaxProgramNameLength, value); }
        #endregion

        #region Construction

        public NameEntryViewModel(string title, string displayName, Action displayNameChanged, IStringServiceManager stringService)
            : base(stringService, null)
        {
            Title = new ObjectName(-1, title);
            _DisplayNameChanged = displayNameChanged;

            InitializeDisplayName(displayName);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the backing field directly, so the change callback does not fire, while still
        /// raising DisplayName for the view; baseline and current name both take the new value, so
        /// IsModified becomes false.
        /// </summary>
        public void InitializeDisplayName(string displayName)
        {
            _OriginalDisplayName = displayName;
            _DisplayName = displayName;
            RaisePropertyChanged(nameof(DisplayName));
        }

        /// <summary>
        /// Only the first failing check is reported, so a name that is both duplicated and under
        /// three characters shows Duplicate. Leading spaces and semicolons reuse the Minimum error
        /// kind but carry their own messages.
        /// </summary>
        public void Validate(List<NameEntryViewModel> allNameEntries)
        {
            var validationError = ValidationErrors.None;
            string validationMsg = null;

            #region Perform Validation

            // Null, empty or all-whitespace names stop here, so the later checks can call methods
            // on DisplayName without a null check.
            if (string.IsNullOrWhiteSpace(DisplayName))
            {
                validationError = ValidationErrors.Null;
                validationMsg = PROGRAM_MINIMUM_LENGTH;
            }
            else if (IsMaximumError())
            {
                validationError = ValidationErrors.Maximum;
                validationMsg = PROGRAM_MAXIMUM_LENGTH;
            }
            else if (IsDuplicateError(allNameEntries))
            {
                validationError = ValidationErrors.Duplicate;
                validationMsg = PROGRAM_NAME_CANNOT_REPEAT;
            }
            else if (IsMinimumError())
            {
                validationError = ValidationErrors.Minimum;
                validationMsg = PROGRAM_MINIMUM_LENGTH;
            }
            else if (IsLeadingSpacesError())
            {
                validationError = ValidationErrors.Minimum;
                validationMsg = PROGRAM_NAME_CANNOT_HAVE_LEADING_SPACES;
            }
            else if (IsSemicolonError())
            {
                validationError = ValidationErrors.Minimum;
                validationMsg = NAME_CAN_NOT_HAVE_SEMICOLON;
            }

            #endregion Perform Validation

            ValidationError = validationError;
            ErrorMsg = IsError ? GetString(validationMsg) : null;
        }

        private bool IsLeadingSpacesError()
        {
            return !string.IsNullOrEmpty(DisplayName) && char.IsWhiteSpace(DisplayName[0]);
        }

        private bool IsMaximumError()
        {
            var byteArray = Encoding.UTF8.GetBytes(DisplayName);
            var byteArrayLength = byteArray.Length;
            var trimmedStringLength = DisplayName.Trim().Length;
            // As a side effect, a name of 58 or more UTF-8 bytes sets MaxProgramNameLength to its
            // trimmed length; otherwise it is reset to 28. Thirty ASCII letters make only 30
            // bytes, but the trimmed length 30 > 27, so the name fails with the cap at 28. Twenty
            // three-byte characters make 60 bytes and fail with the cap at 20.
            MaxProgramNameLength =  byteArrayLength >= 58 ? trimmedStringLength : ALLOWABLE_MAX_PROGRAM_NAME_LENGTH;
            return byteArrayLength >= 58 || trimmedStringLength > 27;
        }

        private bool IsMinimumError()
        {
            // A trimmed length of 2 or less fails, so "ab" and " ab " are too short and "abc"
            // passes.
            return (DisplayName?.Trim().Length ?? 0) <= ALLOWABLE_MIN_PROGRAM_NAME_LENGTH;
        }

        private bool IsDuplicateError(List<NameEntryViewModel> allNameEntries)
        {
            // An entry matches itself if it is in the list, so more than one match is needed. A
            // null list yields null, which does not compare as greater than one, so no error is
            // raised.
            return allNameEntries?.Where(e => e?.DisplayName?.Equals(DisplayName) == true).Count() > 1;
        }

        private bool IsSemicolonError()
        {
            return !string.IsNullOrEmpty(DisplayName) && DisplayName.Contains(SEMICOLON);
        }

        #endregion Methods
    }
}
