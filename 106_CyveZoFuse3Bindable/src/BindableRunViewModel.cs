/*
 * Wraps a text run whose Text can be hidden and restored. IsVisible reports whether Text holds
 * something. Setting it false stashes Text in _CachedText and blanks it; setting it true puts the
 * stash back.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableRunViewModel : BindableInlineViewModel, IBindableRunViewModel
    {
        private object _CachedText;
        private object _Text;
        private object _Tag;

        public object Text
        {
            get
            {
                return _Text;
            }

            set
            {
                SetProperty(ref _Text, value);
            }
        }

        public object Tag
        {
            get
            {
                return _Tag;
            }

            set
            {
                SetProperty(ref _Tag, value);
            }
        }

        public bool IsVisible
        {
            get
            {
                return CheckIfObjectIsNullOrEmpty(Text);
            }

            set
            {
                if (value)
                {
                    if (CheckIfObjectIsNullOrEmpty(_CachedText))
                    {
                        Text = _CachedText;
                    }
                }
                else
                {
                    // Only a non-empty Text is cached, so hiding twice keeps the first stash
                    // instead of overwriting it with the blank.
                    if (CheckIfObjectIsNullOrEmpty(Text))
                    {
                        _CachedText = Text;
                    }

                    Text = string.Empty;
                }

                // Raised by hand because IsVisible has no field of its own; its value changes only
                // through Text.
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        public BindableRunViewModel()
        {
            Text = _CachedText = string.Empty;
        }

        /// <summary>
        /// Returns true when obj holds something: a non-empty string, or any non-string that is not
        /// null. For example, "" gives false and a boxed 0 gives true.
        /// </summary>
        private bool CheckIfObjectIsNullOrEmpty(object obj)
        {
            return obj is string ? !string.IsNullOrEmpty(obj.ToString()) : obj != null;
        }
    }
}
