/*
 * Holds the bindable state of a context menu on top of the generic menu base. That state is a
 * command and parameter for the opened moment and another pair for the closed moment, the two
 * placement offsets, the drop-shadow flag and the stay-open flag. Every setter goes through the
 * inherited SetProperty, the same path the base properties use. Outside the assembly, instances
 * come from BindableFactory, because the constructor is protected internal.
 */
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableContextMenuViewModel<T> : BindableMenuBaseViewModel<T>, IBindableContextMenuViewModel<T>
    {
        #region Fields

        /// <summary>
        /// Each command and the object handed to it are stored separately, so the parameter can be
        /// replaced without replacing the command.
        /// </summary>
        private ICommand _OpenedCommand;
        private object _OpenedCommandParameter;

        private ICommand _ClosedCommand;
        private object _ClosedCommandParameter;

        /// <summary>
        /// Offsets are stored as given, with no range check, and both start at 0 because the
        /// constructor sets nothing.
        /// </summary>
        private double _HorizontalOffset;
        private double _VerticalOffset;

        private bool _HasDropShadow;

        private bool _StaysOpen;

        #endregion

        #region Properties

        public ICommand OpenedCommand
        {
            get { return _OpenedCommand; }
            set { SetProperty(ref _OpenedCommand, value); }
        }

        public object OpenedCommandParameter
        {
            get { return _OpenedCommandParameter; }
            set { SetProperty(ref _OpenedCommandParameter, value); }
        }

        public ICommand ClosedCommand
        {
            get { return _ClosedCommand; }
            set { SetProperty(ref _ClosedCommand, value); }
        }

        public object ClosedCommandParameter
        {
            get { return _ClosedCommandParameter; }
            set { SetProperty(ref _ClosedCommandParameter, value); }
        }

        public double HorizontalOffset
        {
            get { return _HorizontalOffset; }
            set { SetProperty(ref _HorizontalOffset, value); }
        }

        public double VerticalOffset
        {
            get { return _VerticalOffset; }
            set { SetProperty(ref _VerticalOffset, value); }
        }

        public bool HasDropShadow
        {
            get { return _HasDropShadow; }
            set { SetProperty(ref _HasDropShadow, value); }
        }

        public bool StaysOpen
        {
            get { return _StaysOpen; }
            set { SetProperty(ref _StaysOpen, value); }
        }

        #endregion

        #region Constructors

        protected internal BindableContextMenuViewModel() { }

        #endregion

    }
}
