/*
 * Adds a header object and its format string to the items-control view model, so a header can be
 * bound alongside the items. Both start null.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableHeaderedItemsControlViewModel<T> : BindableItemsControlViewModel<T>, IBindableHeaderedItemsControlViewModel<T>
    {
        #region Fields

        private object _Header;

        /// <summary>
        /// Kept as a plain string, and nothing here checks that it is a valid format pattern.
        /// </summary>
        private string _HeaderStringFormat;

        #endregion

        #region Properties

        public object Header
        {
            get { return _Header; }
            set { SetProperty(ref _Header, value); }
        }

        public string HeaderStringFormat
        {
            get { return _HeaderStringFormat; }
            set { SetProperty(ref _HeaderStringFormat, value); }
        }

        #endregion

        #region Constructors

        protected internal BindableHeaderedItemsControlViewModel() { }

        #endregion

    }
}
