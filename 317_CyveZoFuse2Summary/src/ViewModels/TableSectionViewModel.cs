using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// View model for table content
    /// </summary>
    public abstract class TableSectionViewModel : ReportSectionBase
    {
        /// <summary>
        /// Base class for report sections whose content is shown as a table of rows.
        /// </summary>
        private TableViewModel _TableViewModel;
        #region Public Properties

        /// <summary>
        /// Table View Model object
        /// </summary>
        public TableViewModel TableViewModel
        {
            get => _TableViewModel;
            set => SetProperty(ref _TableViewModel, value);
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stringService">String Service</param>
        /// <param name="cyvezoDialogService">Dialog Service</param>
        /// <param name="sectionReportType">Report Type</param>
        /// <param name="earSide">Ear Side</param>
        protected TableSectionViewModel(IStringServiceManager stringService,
                               ICyveZoDialogService cyvezoDialogService,
                               SummaryReportType sectionReportType,
                               EarSide earSide)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            // The strings are added in the constructor and removed in Dispose, so every instance
            // must be disposed to keep the string registrations balanced.
            AddStrings(typeof(RunTimeStringIDs));
            TableViewModel = new TableViewModel();
            
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Generates the table rows based on the data models
        /// </summary>
        protected abstract Task GenerateTableRows();

        /// <summary>
        /// Dispose of all the unmanaged items
        /// </summary>
        public override void Dispose()
        {
            RemoveStrings(typeof(RunTimeStringIDs));

            // Each row's value list is cleared before the row collection itself, which releases
            // the cell values that the rows hold.
            if (TableViewModel != null && TableViewModel.TableRows != null)
            {
                foreach (var tableRow in TableViewModel.TableRows)
                {
                    tableRow.Values?.Clear();                   
                }
                TableViewModel.TableRows.Clear();                
            }
            // After this the TableViewModel is null, so derived classes must not touch it once
            // disposed.
            TableViewModel = null;

            base.Dispose();
        }
        #endregion

        /// <summary>
        /// This class holds all the string ids for the dynamic created UI Elements
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string ON = "5302";
            public const string OFF = "5952";
            public const string Open = "10688";
            public const string Closed = "10689";

        }

    }
}
