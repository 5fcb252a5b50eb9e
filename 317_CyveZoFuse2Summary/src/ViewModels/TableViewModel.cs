using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// Table View Model
    /// </summary>
    public class TableViewModel : BindableBase
    {
        #region Properties

        /// <summary>
        /// Based on the form data close the GAINS Features in the table UI (for Key features section)
        /// </summary>
        public bool IsGainsFeatures { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructors
        /// </summary>
        public TableViewModel()
        {
            // Rows start as an empty collection, so code that adds rows needs no null check until
            // Dispose clears the table.
            TableRows = new ObservableCollection<TableRowViewModel>();
        }

        #endregion
        private ObservableCollection<TableRowViewModel> _TableRows;

        /// <summary>
        /// The table row list
        /// </summary>
        public ObservableCollection<TableRowViewModel> TableRows
        {
            get => _TableRows;
            set => SetProperty(ref _TableRows, value);
        }

    }
}
