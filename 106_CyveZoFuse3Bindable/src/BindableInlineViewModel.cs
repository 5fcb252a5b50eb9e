/*
 * Adds an optional text decoration to the text element view model. Null means no decoration value
 * has been set, which is distinct from any concrete value.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableInlineViewModel : BindableTextElementViewModel, IBindableInlineViewModel
    {
        #region Fields

        private TextDecorations? _TextDecorations;

        #endregion

        #region Properties

        public TextDecorations? TextDecorations
        {
            get { return _TextDecorations; }
            set { SetProperty(ref _TextDecorations, value); }
        }

        #endregion
    }
}
