/*
 * Provides the same string and close-command plumbing on a DependencyObject, so subclasses can use
 * WPF dependency properties instead of PropertyChanged. Every type passed to AddStrings is also
 * recorded in StringIDTypes. On Dispose, each recorded string set is removed one at a time before
 * the whole table is cleared. Dispose is virtual so subclasses can add cleanup of their own.
 */
using System;
using CyveZo.Fuse3.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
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
    public class BaseViewModel : DependencyObject, IBaseViewModel, IDisposable
    {
        private readonly ViewModelString _ViewModelString;
        /// <summary>
        /// Keeps each type passed to AddStrings, in call order and duplicates included, so Dispose
        /// can remove them one by one.
        /// </summary>
        private List<Type> StringIDTypes;


        /// <summary>
        /// Determine whether the design mode or not.
        /// </summary>
        public bool IsInDesignMode => DesignerUtility.IsInDesignMode;

        public virtual IStringServiceManager StringService
        {
            get => _ViewModelString?.StringService;
            set
            {
                if (_ViewModelString == null || _ViewModelString.StringService == value)
                    return;
                _ViewModelString.StringService = value;
            }
        }

        public BindableHash<ObjectName> Strings => _ViewModelString?.Strings;

        public virtual DelegateCommand CloseCommand { get; set; }

        public BaseViewModel()
            : this(null)
        {
        }

        public BaseViewModel(IStringServiceManager stringService)
            : this(stringService, null)
        {
        }

        public BaseViewModel(IStringServiceManager stringService, DelegateCommand closeCommand)
        {
            CloseCommand = closeCommand;
            _ViewModelString = new ViewModelString(stringService);
            StringIDTypes = new List<Type>();
        }

        public void AddStrings(Type constantClass)
        {
            if (_ViewModelString != null)
            {
                _ViewModelString.AddStrings(constantClass);
                // The type is recorded only after the holder has registered it.
                StringIDTypes.Add(constantClass);
            }
        }

        public void RemoveStrings(Type constantClass)
        {
            // Public removal leaves the type in StringIDTypes, so Dispose will call RemoveStrings
            // for it again.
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
            return _ViewModelString == null ? string.Empty : _ViewModelString.GetPhysicalString(stringId);
        }

        /// <summary>
        /// Called only from Dispose: it removes each recorded type through the public overload,
        /// then empties the list so a second Dispose finds nothing to remove.
        /// </summary>
        private void RemoveStrings()
        {
            if (StringIDTypes != null)
            {
                foreach (Type Type in StringIDTypes)
                {
                    RemoveStrings(Type);
                }
                StringIDTypes.Clear();
            }
        }


        public void CloseWindow(object parameter = null)
        {
            if (CloseCommand != null && CloseCommand.CanExecute(parameter))
            {
                CloseCommand.Execute(parameter);
            }
        }

        public virtual void Dispose()
        {
            // Order: the command is cleared, then the recorded sets are removed, then the holder's
            // table is cleared; an override that skips base.Dispose leaves the strings registered.
            CloseCommand = null;
            RemoveStrings();
            ClearStrings();
        }
    }
}
