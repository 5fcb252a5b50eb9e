/*
 * Extends the span view model with a command, its parameter and a navigation URI, each stored
 * through SetProperty. The class declares no constructor, so C# gives it a public parameterless
 * one, and all three properties start null.
 */
using System;
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableHyperlinkViewModel : BindableSpanViewModel, IBindableHyperlinkViewModel
    {
        #region Fields

        private ICommand _Command;
        private object _CommandParameter;

        private Uri _NavigateUri;

        #endregion

        #region Properties

        public ICommand Command
        {
            get { return _Command; }
            set { SetProperty(ref _Command, value); }
        }

        public object CommandParameter
        {
            get { return _CommandParameter; }
            set { SetProperty(ref _CommandParameter, value); }
        }

        public Uri NavigateUri
        {
            get { return _NavigateUri; }
            set { SetProperty(ref _NavigateUri, value); }
        }

        #endregion
    }
}
