using System;
using CyveZo.Fuse3.Collections;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace CyveZo.Fuse.UI.Support.Interfaces
{
    /// @interface CyveZo#Fuse#UI#Support#ViewModelSupport#IBaseViewModel
    /// @brief Interface IBaseViewModel - provides abstract base methods and properties that are common
    /// availible in all viewmodels built with the ViewModelBase class.
    /// @date  3/21/2016
    public interface IBaseViewModel : IDisposable
    {
        #region Properties

        /// @property  IsInDesignMode
        /// @brief  Gets a value indicating whether this object is in design mode.
        /// @returns  true if this object is in design mode, false if not.
        /// @date  3/21/2016
        bool IsInDesignMode { get; }

        /// @property  StringService
        /// @brief  Gets the string service.
        /// @returns  The string service manger.
        IStringServiceManager StringService { get; }

        /// @property  Strings
        /// @brief  Gets the strings.
        /// @returns  The strings.
        BindableHash<ObjectName> Strings { get; }

        /// @property  CloseCommand
        /// @brief  Gets the close command.
        /// @returns  The ICommand for the close command.
        DelegateCommand CloseCommand { get; }
        #endregion

        #region Methods

        /// @fn  void AddStrings(Type constantClass);
        /// @brief  Adds a strings.
        /// @param  constantClass  The constant class.
        void AddStrings(Type constantClass);

        /// @fn  ObjectName GetString(string stringId);
        /// @brief  Gets the string as an ObjectName (not the physical string).
        /// @param  stringId  Identifier for the string.
        /// @returns  An ObjectName representing the string.
        ObjectName GetString(string stringId);

        /// @fn  string GetPhysicalString(string stringId);
        /// @brief  Gets the physical string.
        /// @param  stringId  Identifier for the string.
        /// @returns  The physical string.
        string GetPhysicalString(string stringId);

        /// @fn  void CloseWindow(object parameter = null);
        /// @brief  Fires the CloseCommand which hopefully closes the host window.
        /// @param  parameter  (optional) the window.
        /// @date  3/21/2016
        void CloseWindow(object parameter = null);

        /// @fn  void Dispose();
        /// @brief  Releases the resources held by the view model.
        new void Dispose();
        #endregion
    }
}
