/*
 * Holds the bindable state of one menu item: its icon, main command and parameter, check and
 * submenu flags, and a command with its own parameter for each of the checked, unchecked, submenu
 * opened and submenu closed events. Every property is a plain stored field handed to SetProperty
 * with no validator. Nothing in this class runs a command or links IsChecked to IsCheckable, so
 * whatever binds to it decides when each command fires.
 */
using System.Windows.Input;

using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableMenuItemViewModel<T> : BindableHeaderedItemsControlViewModel<T>, IBindableMenuItemViewModel<T>
    {
        /// <summary>
        /// Typed object, so it can hold any content, such as an image or a string.
        /// </summary>
        private object _Icon;
        /// <summary>
        /// Each command has its own parameter field, so one command instance can be shared by
        /// several items and still receive a different parameter from each.
        /// </summary>
        private ICommand _CheckedCommand;
        private object _CheckedCommandParameter;
        private ICommand _Command;
        private object _CommandParameter;
        /// <summary>
        /// IsChecked is stored independently of IsCheckable; setting it true on an item whose
        /// IsCheckable is false is not refused here.
        /// </summary>
        private bool _IsChecked;
        private bool _IsCheckable;
        private bool _IsSubmenuOpen;
        private ICommand _SubmenuOpenedCommand;
        private object _SubmenuOpenedCommandParameter;
        private ICommand _SubmenuClosedCommand;
        private object _SubmenuClosedCommandParameter;
        private ICommand _UncheckedCommand;
        private object _UncheckedCommandParameter;

        public object Icon
        {
            get { return _Icon; }
            set { SetProperty(ref _Icon, value); }
        }

        public ICommand CheckedCommand
        {
            get { return _CheckedCommand; }
            set { SetProperty(ref _CheckedCommand, value); }
        }

        public object CheckedCommandParameter
        {
            get { return _CheckedCommandParameter; }
            set { SetProperty(ref _CheckedCommandParameter, value); }
        }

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

        public bool IsChecked
        {
            get { return _IsChecked; }
            set { SetProperty(ref _IsChecked, value); }
        }

        public bool IsCheckable
        {
            get { return _IsCheckable; }
            set { SetProperty(ref _IsCheckable, value); }
        }

        public bool IsSubmenuOpen
        {
            get { return _IsSubmenuOpen; }
            set { SetProperty(ref _IsSubmenuOpen, value); }
        }

        public ICommand SubmenuOpenedCommand
        {
            get { return _SubmenuOpenedCommand; }
            set { SetProperty(ref _SubmenuOpenedCommand, value); }
        }

        public object SubmenuOpenedCommandParameter
        {
            get { return _SubmenuOpenedCommandParameter; }
            set { SetProperty(ref _SubmenuOpenedCommandParameter, value); }
        }

        public ICommand SubmenuClosedCommand
        {
            get { return _SubmenuClosedCommand; }
            set { SetProperty(ref _SubmenuClosedCommand, value); }
        }

        public object SubmenuClosedCommandParameter
        {
            get { return _SubmenuClosedCommandParameter; }
            set { SetProperty(ref _SubmenuClosedCommandParameter, value); }
        }

        public ICommand UncheckedCommand
        {
            get { return _UncheckedCommand; }
            set { SetProperty(ref _UncheckedCommand, value); }
        }

        public object UncheckedCommandParameter
        {
            get { return _UncheckedCommandParameter; }
            set { SetProperty(ref _UncheckedCommandParameter, value); }
        }

        /// <summary>
        /// Sets no defaults: every command and parameter starts null and all three flags start
        /// false.
        /// </summary>
        protected internal BindableMenuItemViewModel() { }
    }
}
