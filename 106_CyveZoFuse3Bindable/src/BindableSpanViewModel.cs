/*
 * Inline view model that groups child inline view models in a replaceable ObservableCollection.
 * InsertSpacesBetweenInlines edits that collection in place and then calls RefreshInlines, which
 * raises a change for InlineCollection so bindings re-read it. InLinesToString flattens the runs
 * back into one string.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableSpanViewModel : BindableInlineViewModel
                                        , IBindableSpanViewModel
    {
        private ObservableCollection<IBindableInlineViewModel> _InlineCollection;

        public ObservableCollection<IBindableInlineViewModel> InlineCollection
        {
            get { return _InlineCollection; }
            set { SetProperty(ref _InlineCollection, value); }
        }

        public BindableSpanViewModel() : base()
        { }

        #region Private Methods
        private void OnInlineCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(InlineCollection));
        }
        #endregion //Private Methods


        #region Public Methods
        /// <summary>
        /// Re-reads Count on each pass and inserts a single-space run at every second index; each
        /// insertion pushes the original item one slot right, where the next pass skips it.
        /// Example: [A, B, C] becomes [A, ' ', B, ' ', C]. Empty or one-item collections stay
        /// unchanged, and calling it again adds further spaces.
        /// </summary>
        public void InsertSpacesBetweenInlines()
        {
            if (InlineCollection != null)
            {
                bool insert = false;
                for (int i = 0; i < InlineCollection.Count; i++)
                {
                    if (insert)
                    {
                        InlineCollection.Insert(i, new BindableRunViewModel() { Text = " " });
                    }
                    insert = !insert;
                }
                RefreshInlines();
            }
        }

        /// <summary>
        /// Concatenates only run inlines with non-null Text; other inline kinds are skipped, and a
        /// null collection yields an empty string.
        /// </summary>
        public string InLinesToString()
        {
            StringBuilder sb = new StringBuilder();
            if (InlineCollection != null)
            {
                foreach (IBindableInlineViewModel inline in InlineCollection)
                {
                    if (inline is IBindableRunViewModel run && run.Text != null)
                    {
                        sb.Append(run.Text.ToString());
                    }
                }
            }
            return sb.ToString();
        }

        public void SubscribeToEvents()
        {
        }

        public void UnsubscribeToEvents()
        {
        }

        public void RefreshInlines()
        {
            RaisePropertyChanged(nameof(InlineCollection));
        }
        #endregion //Public Methods

    }
}
