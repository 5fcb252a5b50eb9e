/*
 * Button view model that adds a bindable command and its parameter to the generic content-control
 * view model.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableButtonViewModel<T> : BindableContentControlViewModel<T>, IBindableButtonViewModel<T>
    {
        // Constructors //

        protected internal BindableButtonViewModel() { }

        // End Constructors //



        // Public Properties //

        private ICommand _Command;
        public ICommand Command
        {
            get { return _Command; }
            set { SetProperty(ref _Command, value); }
        }

        /// <summary>
        /// The command and its parameter are stored independently, so either can be set alone; both
        /// stay null until they are assigned.
        /// </summary>
        private object _CommandParameter;
        public object CommandParameter
        {
            get { return _CommandParameter; }
            set { SetProperty(ref _CommandParameter, value); }
        }

        // End Public Properties //
    }
}
