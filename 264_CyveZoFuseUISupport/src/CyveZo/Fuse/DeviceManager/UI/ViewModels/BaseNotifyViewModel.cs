/*
 * Exposes localized strings and a close command to bound views, and raises PropertyChanged so WPF
 * bindings refresh. Every string operation is handed to one ViewModelString instance built in the
 * constructor. Property setters go through ChangeAndNotifyPropertyChanged, which passes the event,
 * the field and a lambda naming the property to INotify. RaisePropertyChanged covers changes that
 * no setter makes. Dispose drops the close command, clears the strings, then calls ClearResourses
 * so subclasses can release their own state.
 */
using System;
using CyveZo.Fuse3.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.Interfaces;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    /// <summary>
    /// ViewModel class of IBaseViewModel
    /// </summary>
    public class BaseNotifyViewModel : IBaseViewModel, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the string service and the table exposed as Strings; it is created in the
        /// three-argument constructor that the other two chain to.
        /// </summary>
        private readonly ViewModelString _ViewModelString;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Determine whether the design mode or not.
        /// </summary>
        public bool IsInDesignMode => DesignerUtility.IsInDesignMode;

        public virtual IStringServiceManager StringService
        {
            get => _ViewModelString?.StringService;
            set
            {
                // Returns early when the value equals the current manager, so reassigning the same
                // manager leaves the holder untouched.
                if (_ViewModelString == null || _ViewModelString.StringService == value)
                    return;
                _ViewModelString.StringService = value;
            }
        }

        public BindableHash<ObjectName> Strings => _ViewModelString?.Strings;

        public virtual DelegateCommand CloseCommand { get; set; }

        public BaseNotifyViewModel()
            : this(null)
        {
        }

        public BaseNotifyViewModel(IStringServiceManager stringService)
            : this(stringService, null)
        {
        }

        /// <summary>
        /// Both shorter constructors end here with null for the arguments they omit, so
        /// CloseCommand may be null; CloseWindow then does nothing.
        /// </summary>
        public BaseNotifyViewModel(IStringServiceManager stringService, DelegateCommand closeCommand)
        {
            CloseCommand = closeCommand;
            _ViewModelString = new ViewModelString(stringService);
        }

        public void AddStrings(Type constantClass)
        {
            _ViewModelString?.AddStrings(constantClass);
        }

        public void RemoveStrings(Type constantClass)
        {
            _ViewModelString?.RemoveStrings(constantClass);
        }

        public void ClearStrings()
        {
            _ViewModelString?.ClearStrings();
        }

        public ObjectName GetString(string stringId)
        {
            return _ViewModelString?.GetString(stringId);
        }

        public string GetPhysicalString(string stringId)
        {
            // Falls back to an empty string rather than null when there is no holder.
            return _ViewModelString == null ? string.Empty : _ViewModelString.GetPhysicalString(stringId);
        }

        public bool ChangeAndNotifyPropertyChanged<T>(ref T field, T value,
            Expression<Func<T>> memberExpression, bool isForced = false)
        {
            // Passes the current PropertyChanged delegate to INotify, which does the compare,
            // assign and raise; isForced and the bool result pass through unchanged.
            return INotify.ChangeAndNotifyPropertyChanged(PropertyChanged, ref field, value, memberExpression,
                isForced);
        }

        /// <summary>
        /// Tells listeners of a change that no one property setter makes.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void CloseWindow(object parameter = null)
        {
            // Runs the command only when one is set and CanExecute accepts the same parameter that
            // Execute will receive.
            if (CloseCommand != null && CloseCommand.CanExecute(parameter))
            {
                CloseCommand.Execute(parameter);
            }
        }

        public void Dispose()
        {
            // Clearing the command first means a CloseWindow call after Dispose does nothing;
            // ClearResourses runs last, after the strings are gone.
            CloseCommand = null;
            ClearStrings();
            ClearResourses();
        }

        /// <summary>
        /// Empty hook that subclasses override to free their own resources at the end of Dispose.
        /// </summary>
        protected virtual void ClearResourses()
        {
        }
    }
}
