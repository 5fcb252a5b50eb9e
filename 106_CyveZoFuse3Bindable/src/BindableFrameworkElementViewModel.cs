/*
 * Adds framework-level bindable state: tag, tooltip, the show-tooltip-when-disabled flag and two
 * alignments, which the constructor sets to Stretch. The Tag setter keeps a subscription to the
 * tag's own PropertyChanged event. Because of it, any property change inside a notifying tag is
 * re-raised as a change of Tag itself. The finalizer removes that subscription.
 */
using System.ComponentModel;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableFrameworkElementViewModel : BindableUIElementViewModel, IBindableFrameworkElementViewModel
    {
        #region Fields

        private object _Tag;

        private object _ToolTip;
        private bool _ToolTipServiceShowOnDisabled;

        private HorizontalAlignment _HorizontalAlignment;
        private VerticalAlignment _VerticalAlignment;

        #endregion

        #region Properties

        public object Tag
        {
            get { return _Tag; }
            set
            {
                // Unhook from the old tag before replacing it. Otherwise the previous tag would
                // keep raising Tag changes on this object.
                if (Tag is INotifyPropertyChanged notifyPropertyChanged)
                    notifyPropertyChanged.PropertyChanged -= Tag_PropertyChanged;

                SetProperty(ref _Tag, value);

                // Reads Tag again after the assignment, so the handler is attached to the value
                // actually stored. A null tag, or one without INotifyPropertyChanged, gets no
                // handler.
                if (Tag is INotifyPropertyChanged notifyPropertyChanged1)
                    notifyPropertyChanged1.PropertyChanged += Tag_PropertyChanged;
            }
        }

        public object ToolTip
        {
            get { return _ToolTip; }
            set { SetProperty(ref _ToolTip, value); }
        }

        public bool ToolTipServiceShowOnDisabled
        {
            get { return _ToolTipServiceShowOnDisabled; }
            set { SetProperty(ref _ToolTipServiceShowOnDisabled, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return _HorizontalAlignment; }
            set { SetProperty(ref _HorizontalAlignment, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return _VerticalAlignment; }
            set { SetProperty(ref _VerticalAlignment, value); }
        }

        #endregion

        #region Constructors

        protected internal BindableFrameworkElementViewModel()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
        }

        ~BindableFrameworkElementViewModel()
        {
            if (Tag is INotifyPropertyChanged notifyPropertyChanged)
                notifyPropertyChanged.PropertyChanged -= Tag_PropertyChanged;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Turns any inner change, whatever property name it carries, into a change of Tag.
        /// </summary>
        private void Tag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Tag));
        }

        #endregion

    }
}
