/*
 * Lightweight patient entry for lists, holding name, picture, dates, selection state and
 * automation IDs, with most properties raising change notifications through SetProperty. FullName
 * and ToString build display text from the name parts. The constructor starts the three automation
 * IDs as empty strings rather than null.
 */
using CyveZo.Fuse2.IStandAloneDataProvider.Support;
using System;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    public class SimplePatient : NotifyPropertyChanged
    {
        public SimplePatient()
        {
            EditAutomationId = FitAutomationId = ExportAutomationId = string.Empty;
        }
        public long ID { get; set; }

        private byte[] _Picture;
        public byte[] Picture { get { return _Picture; } set { SetProperty(ref _Picture, value); } }

        private string _FirstName;
        public string FirstName { get { return _FirstName; } set { SetProperty(ref _FirstName, value); } }

        private string _LastName;
        public string LastName { get { return _LastName; } set { SetProperty(ref _LastName, value); } }
        public string FullName
        {
            get
            {
                // Last name comes first, then first name: Smith and Anna give "Smith Anna". A
                // blank part is left out, so a first name alone gives "Anna", while a last name
                // alone keeps a trailing space, as in "Smith ".
                string first = string.IsNullOrWhiteSpace(LastName) ? string.Empty : $"{LastName} ";
                string last = string.IsNullOrWhiteSpace(FirstName) ? string.Empty : $"{FirstName}";
                return $"{first}{last}";
            }
        }

        private DateTime? _SessionDate;
        public DateTime? SessionDate { get { return _SessionDate; } set { SetProperty(ref _SessionDate, value); } }

        private DateTime? _CreateDate;
        public DateTime? CreateDate { get { return _CreateDate; } set { SetProperty(ref _CreateDate, value); } }

        private bool _IsSelected;
        public bool IsSelected { get { return _IsSelected; } set { SetProperty(ref _IsSelected, value); } }

        private DateTime? _DateOfBirth;
        public DateTime? DateOfBirth { get { return _DateOfBirth; } set { SetProperty(ref _DateOfBirth, value); } }
        public override string ToString()
        {
            // A null SessionDate leaves nothing after "Last modified: ". A set date is formatted
            // with the current culture's default DateTime format.
            return $"{FullName} Last modified: {(SessionDate?.ToString())}";
        }

        private string _EditAutomationId;
        public string EditAutomationId { get { return _EditAutomationId; } set { SetProperty(ref _EditAutomationId, value); } }
        private string _FitAutomationId;
        public string FitAutomationId { get { return _FitAutomationId; } set { SetProperty(ref _FitAutomationId, value); } }
        private string _ExportAutomationId;
        public string ExportAutomationId { get { return _ExportAutomationId; } set { SetProperty(ref _ExportAutomationId, value); } }

        /// <summary>
        /// Like ID, HasSavedSession is a plain auto-property and raises no change notification.
        /// </summary>
        public bool HasSavedSession { get; set; }
    }
}
