/*
 * Backs a dialog that lists the standalone-mode patients, lets the user narrow them by name, sort
 * them by first or last name, and export the chosen ones to an XML file. The patient list is read
 * lazily from the shared SADataContext table. Each filter or sort replaces the whole Patients
 * collection, so bindings get one change notification. The filter reapplies whichever sort is
 * active, and the two sort flags switch each other off. Saving asks for a file through a save
 * dialog, turns SelectedItems into an export data set and writes it as XML before closing the
 * window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using System.Collections.ObjectModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls.StandaloneModeControl
{
    using Microsoft.Win32;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.StandaloneDomain;
    using CyveZo.Fuse.StandaloneDomain.Data;
    using CyveZo.Fuse.UI.Support;
    using CyveZo.Fuse.StandaloneDomain.DataStorage;
    using System.Data.Linq;
    using System.Data;
    using CyveZo.Fuse.Support;
    using System.IO;

    #region SelectPatientVM
    public class SelectPatientVM : BaseViewModel, INotifyPropertyChanged
    {
        #region Data Members

        /// <summary>
        /// Keys passed to the string service, or to SADomain.GetUIString for ExportPatient, to
        /// fetch the dialog's localized texts.
        /// </summary>
        public const string _cancel                             = "2190";
        public const string _save                               = "2184";
        public const string ExportPatient                       = "8859";
        public const string _export                             = "8882";
        public const string _search                             = "918";
        public const string _selectAll                          = "8883";
        public const string _select2export                      = "8884";
        public const string _lastName                           = "3229";
        public const string _firstName                          = "3230";

        private IStringServiceManager _stringService = null;
        private ObservableCollection<SAPatient> _Patients;
        private string _SearchFilter = "";
        /// <summary>
        /// Sort state per column: null means not sorted by that column, true means descending and
        /// false means ascending. After either setter turns one on, the other is null.
        /// </summary>
        private bool? _bOrderByLastName;
        private bool? _bOrderByFirstName;
        private bool _bSelectAll = false;

        /// <summary>
        /// SaveFileDialog filter in the form description|pattern, so only .xml files are offered.
        /// </summary>
        const string _strFilter = "XML files (*.xml)|*.xml";
        /// <summary>
        /// Folder the save dialog opens in; it is kept for this view model's lifetime, so a second
        /// export starts where the last one was saved.
        /// </summary>
        string _initialDirectory = null;
        /// <summary>
        /// Read by SaveCommand's can-execute predicate, so the Save button is only enabled when
        /// this is true.
        /// </summary>
        private bool _EnableSave = false;

        #endregion

        #region Constructor
        public SelectPatientVM(IStringServiceManager stringService,DelegateCommand closecommand)
            :base(stringService,closecommand)
        {
            _stringService = stringService;
            CreateCommands();
            OnPropertyChanged("Patients");
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Each read goes to the shared SADataContext instance, so filtering queries run against
        /// the current table contents rather than the cached _Patients.
        /// </summary>
        public Table<SAPatient> PatientsTbl
        {
            get
            {
                var dataContext = SADataContext.Instance;
                return (dataContext.Patients);
            }
        }
        public ObservableCollection<SAPatient> Patients
        {
            get
            {
                // The first read copies the table into an observable collection. Later reads
                // return that same instance until the setter replaces it.
                if (_Patients ==null)
                {
                    _Patients = new ObservableCollection<SAPatient>(PatientsTbl);
                    OnPropertyChanged("Patients");
                }

                return _Patients;
            }

            set
            {
                // Reference comparison: any newly built collection, even with the same patients,
                // replaces the old one and raises a change.
                if (_Patients == value)
                    return;

                _Patients = value;
                OnPropertyChanged("Patients");
            }
        }
        /// <summary>
        /// Set from the view; PerformSave enumerates it and casts each item to SAPatient.
        /// </summary>
        public IList SelectedItems { get; set; }
        #region FilterProperty

        public string SearchFilter
        {
            get
            {
                return _SearchFilter;
            }
            set
            {
                if (_SearchFilter == value)
                    return;
                
                _SearchFilter = value;

                // Clearing the filter reloads the full table and returns before the sort below is
                // reached.
                if (string.IsNullOrEmpty(_SearchFilter))
                {
                    Patients = new ObservableCollection<SAPatient>(PatientsTbl);
                    return;
                 }
                 
                
                // Case-insensitive substring match on either name, skipping null names. For
                // example, the filter "an" matches both "Anna" and "Logan".
                var result = from p in PatientsTbl
                             where (p.FirstName != null && p.FirstName.ToUpper().Contains(_SearchFilter.ToUpper())) ||
                                   (p.LastName != null && p.LastName.ToUpper().Contains(_SearchFilter.ToUpper()))
                             select p;
                
                
                Patients = new ObservableCollection<SAPatient>(result);
                
                // Building a new collection drops any previous order, so the active sort is run
                // again on the filtered result.
                if (_bOrderByLastName.HasValue)
                {
                    OrderByLastNameMisc(_bOrderByLastName.Value);
                }
                else
                {
                    if (_bOrderByFirstName.HasValue)
                        OrderByFirstNameMisc(_bOrderByFirstName.Value);
                }
            }
        }

        #endregion

        #region OrderBy
        
        public bool? OrderByLastName
       {
            get
            {
                return _bOrderByLastName;
            }
            set
            {
                if (_bOrderByLastName == value)
                    return;
                if (_bOrderByLastName == null && value==null)
                    return;
                _bOrderByLastName = value;

                // Assigning null to OrderByFirstName goes through its setter, which clears it and
                // raises its change without sorting. The mutual reset therefore stops after one
                // step instead of looping.
                if (_bOrderByLastName.HasValue)
                {
                    OrderByFirstName = null;  //Since only 1 "Order" can be ON at the same time, turn off the other one
                    OrderByLastNameMisc(_bOrderByLastName.Value);
                }
                // Raised even when the value became null, so a bound toggle shows the cleared
                // state.
                OnPropertyChanged("OrderByLastName");
            }
        }

        public bool? OrderByFirstName
        {
            get
            {
                return _bOrderByFirstName;
            }
            set
            {
                if (_bOrderByFirstName == value)
                    return;
                if (_bOrderByFirstName== null && value==null)
                    return;
                _bOrderByFirstName = value;
                if (_bOrderByFirstName.HasValue)
                {
                    // Same mutual reset as in OrderByLastName: clearing last-name ordering does
                    // not re-sort, so the first-name sort below decides the order.
                    OrderByLastName = null;  //Since only 1 "Order" can be ON at the same time, turn off the other one
                    OrderByFirstNameMisc(_bOrderByFirstName.Value); 
                }
                OnPropertyChanged("OrderByFirstName");
            }
        }
        /// <summary>
        /// bFlag true sorts descending. For example, last names Adams and Brown come out as Brown,
        /// Adams; false gives Adams, Brown. The result replaces Patients through its setter.
        /// </summary>
        private void OrderByLastNameMisc(bool bFlag)
        {
            // Nothing to sort, so the current collection instance is kept.
            if ((Patients == null) || (Patients.Count == 0))
                return;
            if (bFlag)
            {
                Patients = new ObservableCollection<SAPatient>(Patients.OrderByDescending(p => p.LastName));
            }
            else
            {
                Patients = new ObservableCollection<SAPatient>(Patients.OrderBy(p => p.LastName));
            }

        }
        private void OrderByFirstNameMisc(bool bFlag)
        {
            if ((Patients == null) || (Patients.Count == 0))
                return;
            if (bFlag)
            {
                Patients = new ObservableCollection<SAPatient>(Patients.OrderByDescending(p => p.FirstName));
            }
            else
            {
                Patients = new ObservableCollection<SAPatient>(Patients.OrderBy(p => p.FirstName));
            }
        }
        #endregion

        /// <summary>
        /// Only stores the flag; it raises no change notification and does not touch SelectedItems.
        /// </summary>
        public bool IsSelectAll
        {
            get { return _bSelectAll; }
            set {
                if(_bSelectAll==value)
                    return;

                _bSelectAll = value;
            }
        }

        #region Commands

        public DelegateCommand SaveCommand { get; private set; }
        public  DelegateCommand CloseDialogCommand { get; private set; }

        void CreateCommands()
        {
            // The predicate reads the field at query time, so the command's enabled state follows
            // EnableSave whenever it is re-evaluated.
            SaveCommand = new DelegateCommand(o => PerformSave(), o => _EnableSave);
            CloseDialogCommand = new DelegateCommand(o => PerformCancel());
        }

        private string InitialDirectory
        {
            get
            {
                // With no folder chosen yet, the dialog starts in the user's Personal (Documents)
                // folder.
                if (string.IsNullOrWhiteSpace(_initialDirectory))
                {
                    _initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }

                return _initialDirectory;
            }

            set
            {
                _initialDirectory = value;
            }
        }
        
        public void PerformSave()
        {
            
           try
           {
                
             dsSADataUpdated exportedPatients;
             

                //Create a save file dialog
             Microsoft.Win32.SaveFileDialog fileDialog = new Microsoft.Win32.SaveFileDialog();
             fileDialog.InitialDirectory = InitialDirectory;
             fileDialog.Filter = _strFilter;
             fileDialog.Title = SADomain.GetUIString(ExportPatient);
             string filename = null;

             // ShowDialog returns a nullable bool. Anything but true, such as a cancel or a closed
             // dialog, returns here and leaves this window open with nothing written.
             if (fileDialog.ShowDialog() == true)
             {
                 filename = fileDialog.FileName;

                 if (!string.IsNullOrWhiteSpace(filename))
                 {
                     // The chosen file's folder becomes the starting folder for the next export.
                     string directoryName = Path.GetDirectoryName(filename);
                     if (!string.IsNullOrWhiteSpace(directoryName))
                     {
                         InitialDirectory = directoryName;
                     }
                 }
             }
             else 
             {
                 return; 
             }

             //Extract a list of selected patients from the GUI
             List<SAPatient> myPatientList;

             // Copies the view's selection into a typed list. A null SelectedItems throws here and
             // ends up in the catch below.
             myPatientList = new List<SAPatient>(SelectedItems.Count);

             foreach (SAPatient selected in SelectedItems)
             {
                 myPatientList.Add(selected);
             }

             // Builds the export data set from the chosen patients, which is then written to the
             // selected path.
             exportedPatients = StandAloneModeControl.ExportPatients(myPatientList);
               
              //Save the the list of the selected patients'data
             exportedPatients.WriteXml(filename);
             
           }
           catch (Exception ex)
           {
                // Any failure in choosing, building or writing is logged, and the method returns
                // without setting DialogResult or closing, so the user can retry.
                string message = "Error in SelectPatientVM::PerformSave" + Environment.NewLine;
                message = message + "Failed to export Patients " + Environment.NewLine + ex.ToString();
                Logger.LogData(message, false);
                return;
           }
                        
            // Only reached after the XML was written, so a true result means the export succeeded.
            DialogResult = true;
            CloseWindow(true);
        }

        public void PerformCancel()
        {
            // Cancel reports false and closes without exporting anything.
            DialogResult = false;
            CloseWindow(false);
        }
        
        #endregion

        #region Property
        public bool EnableSave
        {
            get { return _EnableSave; }
            set { _EnableSave = value; OnPropertyChanged("EnableSave"); }
        }

        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propName)
        {
            // The null check skips raising when no handler is attached, for example before the
            // view binds.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region IDialogCommand Members

        public bool DialogResult { get; set; }

        /// <summary>
        /// Each read asks the string service again, so the labels come from the service at the time
        /// they are bound.
        /// </summary>
        public ObjectName Cancel { get { return _stringService.GetString(_cancel); } }
        public ObjectName Save { get { return _stringService.GetString(_save); } }
        public ObjectName Export { get { return _stringService.GetString(_export); } }
        public ObjectName SelectAll { get { return _stringService.GetString(_selectAll); } }
        public ObjectName Select2Export { get { return _stringService.GetString(_select2export); } }
        public ObjectName Search { get { return _stringService.GetString(_search); } }
        public ObjectName FirstName { get { return _stringService.GetString(_firstName); } }
        public ObjectName LastName { get { return _stringService.GetString(_lastName); } }
        #endregion


        #endregion
    }
    #endregion
}
