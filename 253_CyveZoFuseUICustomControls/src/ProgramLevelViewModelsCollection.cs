using CyveZo.Fuse.UI.Support.ViewModelSupport;
using CyveZo.Fuse.UI.Support.ViewModels;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// A collection of view models with per program scope
    /// </summary>
    /// <typeparam name="T"> A view model class</typeparam>
    public class ProgramLevelViewModelsCollection<T> where T : class
    {
        #region Local Readonly Fields

        /// <summary>
        /// This is a fixed-size array with one slot per program. It is never resized after
        /// construction.
        /// </summary>
        private readonly T[] _ProgramLevelViewModels;

        public readonly int NumberOfPrograms;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramLevelViewModelsCollection{T}" /> class.
        /// </summary>
        public ProgramLevelViewModelsCollection(int numberOfPrograms)
        {
            NumberOfPrograms = numberOfPrograms;
            // A negative numberOfPrograms throws here when the array is created.
            _ProgramLevelViewModels = new T[NumberOfPrograms];
        }

        #endregion

        #region Indexer

        /// <summary>
        /// Indexers the specified view model index.
        /// </summary>
        /// <value>
        /// The <see cref="T"/>.
        /// </value>
        /// <param name="index">The view model program index.</param>
        /// <returns></returns>
        public T this[int index]
        {
            get
            {
                // Reading outside the range 0 to NumberOfPrograms - 1 returns null instead of
                // throwing.
                if (index >= 0 && index < NumberOfPrograms)
                {
                    return _ProgramLevelViewModels[index];
                }

                return null;
            }

            set
            {
                // Writing outside that range is silently ignored.
                if (index >= 0 && index < NumberOfPrograms)
                {
                    _ProgramLevelViewModels[index] = value;
                }

                return;
            }
        }

        #endregion

        /// <summary>
        /// Entries that are a ViewModelBase or a ChartViewModelBase are disposed. Every slot is
        /// then set to null, so the collection can be filled again.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < NumberOfPrograms; i++)
            {
                if (_ProgramLevelViewModels[i] != null)
                {
                    // ViewModelBase is tested first, so an entry that is both types is disposed
                    // only once.
                    var viewModelBase = _ProgramLevelViewModels[i] as ViewModelBase;
                    if (viewModelBase != null)
                    {
                        viewModelBase.Dispose();
                        viewModelBase = null;
                    }
                    else
                    {
                        var viewModel = _ProgramLevelViewModels[i] as ChartViewModelBase;
                        if (viewModel != null)
                        {
                            viewModel.Dispose();
                            viewModel = null;
                        }
                    }
                    _ProgramLevelViewModels[i] = null;
                }
            }
        }
    }
}
