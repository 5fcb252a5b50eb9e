/*
 * Text block view model whose content comes either from Text or from a collection of inline view
 * models, and which derives the inherited IsVisible flag from that content. The Text,
 * InlineCollection and IsVisibleWhenEmpty setters and RefreshInlines all end by calling
 * UpdateIsVisible, so visibility follows the latest content. Edits made inside the collection are
 * only picked up when RefreshInlines is called, as InsertSpacesBetweenInlines does.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableTextBlockViewModel : BindableFrameworkElementViewModel
                                            , IBindableTextBlockViewModel
    {
        private object _Text;
        private ObservableCollection<IBindableInlineViewModel> _InlineCollection;
        private FontWeight _FontWeight;
        private FontStyle _FontStyle;
        private TextAlignment _TextAlignment;
        private TextDecorations _TextDecorations;
        private TextTrimming _TextTrimming;
        private TextWrapping _TextWrapping;
        private bool _IsTextBoundToToolTip;
        private bool _IsVisibleWhenEmpty;

        /// <summary>
        /// Text is an object, so non-string content is allowed; visibility is recomputed after
        /// every assignment.
        /// </summary>
        public object Text
        {
            get { return _Text; }
            set
            {
                SetProperty(ref _Text, value);
                UpdateIsVisible();
            }
        }

        /// <summary>
        /// Also raises a change for Text and recomputes visibility, because a non-null collection
        /// takes precedence over Text in UpdateIsVisible.
        /// </summary>
        public ObservableCollection<IBindableInlineViewModel> InlineCollection
        {
            get { return _InlineCollection; }
            set
            {
                SetProperty(ref _InlineCollection, value);
                RaisePropertyChanged(nameof(Text));
                UpdateIsVisible();
            }
        }

        public FontWeight FontWeight
        {
            get { return _FontWeight; }
            set { SetProperty(ref _FontWeight, value); }
        }

        public FontStyle FontStyle
        {
            get { return _FontStyle; }
            set { SetProperty(ref _FontStyle, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return _TextAlignment; }
            set { SetProperty(ref _TextAlignment, value); }
        }

        public TextDecorations TextDecorations
        {
            get { return _TextDecorations; }
            set { SetProperty(ref _TextDecorations, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return _TextTrimming; }
            set { SetProperty(ref _TextTrimming, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return _TextWrapping; }
            set { SetProperty(ref _TextWrapping, value); }
        }

        public bool IsTextBoundToToolTip
        {
            get { return _IsTextBoundToToolTip; }
            set { SetProperty(ref _IsTextBoundToToolTip, value); }
        }

        public bool IsVisibleWhenEmpty
        {
            get { return _IsVisibleWhenEmpty; }
            set
            {
                SetProperty(ref _IsVisibleWhenEmpty, value);
                UpdateIsVisible();
            }
        }

        /// <summary>
        /// Assigning Text here runs its setter, so UpdateIsVisible already executes. With
        /// IsVisibleWhenEmpty false and no collection, the empty string makes IsVisible false from
        /// the start. The remaining defaults are set afterwards and do not affect visibility.
        /// </summary>
        public BindableTextBlockViewModel() : base()
        {
            Text = string.Empty;
            TextAlignment = TextAlignment.Left;
            TextDecorations = TextDecorations.None;
            TextTrimming = TextTrimming.None;
            TextWrapping = TextWrapping.Wrap;
            FontWeight = FontWeight.Medium;
            FontStyle = FontStyle.Normal;
        }

        #region Private Methods
        private void Text_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Text));
        }
        private void OnInlineCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(InlineCollection));
            UpdateIsVisible();
        }
        /// <summary>
        /// With IsVisibleWhenEmpty true the block is always visible. Otherwise a non-null
        /// collection decides alone: visible only with at least one item, even if Text holds
        /// content. Without a collection, a string Text is visible unless it is null or whitespace,
        /// so '   ' hides the block. Any other non-null object, such as the number 0, stays
        /// visible, and null hides it.
        /// </summary>
        private void UpdateIsVisible()
        {
            bool show = true;
            if (!IsVisibleWhenEmpty)
            {
                if (InlineCollection != null)
                {
                    show = InlineCollection.Count > 0;
                }
                else if (Text != null && Text is string)
                {
                    show = !string.IsNullOrWhiteSpace(Text.ToString());
                }
                else
                {
                    show = Text != null;
                }
            }
            IsVisible = show;
        }
        #endregion //Private Methods


        #region Public Methods
        /// <summary>
        /// Same alternating insertion as on spans: [A, B] becomes [A, ' ', B]. Afterwards
        /// RefreshInlines re-raises notifications and recomputes visibility.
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
        /// Joins only the Text of run inlines, skipping other inline kinds and null Text.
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

        /// <summary>
        /// Needed after in-place collection edits, because those bypass the InlineCollection
        /// setter. It raises changes for both Text and InlineCollection and recomputes IsVisible,
        /// which can flip when the item count goes from 0 to 1.
        /// </summary>
        public void RefreshInlines()
        {
            RaisePropertyChanged(nameof(Text));
            RaisePropertyChanged(nameof(InlineCollection));
            UpdateIsVisible();
        }
        #endregion //Public Methods

    }
}
