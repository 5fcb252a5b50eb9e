using System.Windows;

namespace CyveZo.Fuse.UI.Support.ViewModelSupport
{
    /// @class CyveZo#Fuse#UI#Support#ViewModelSupport#IResponseWindowDispatcher
    /// @brief  Defines an interface for showing a response text window modally and returning
    /// the user selection.
    /// @date  3/21/2016
    public interface IResponseWindowDispatcher
    {
        #region Public Methods

        /// @fn  TReturn Dispatch<TReturn, TWindow>(  ViewModelBase viewModel = null,  Window owner = null );
        /// @brief  Dispatches the given window and returns the users selection.
        /// @tparam  TReturn  Type of the return.
        /// @tparam  TWindow  Type of transfer window argument.
        /// @param  viewModel  The view model.
        /// @param  owner      The owning window.
        /// @returns  .
        TReturn Dispatch<TReturn, TWindow>(ViewModelBase viewModel= null, Window owner= null) where TWindow : IResponseWindow<TReturn>, new();
        #endregion
    }

    /// @interface CyveZo#Fuse#UI#Support#ViewModelSupport#IResponseWindow
    /// @brief Defines an interface for showing a response text window modally and returning
    /// the user selection.
    /// @tparam  T  Generic type parameter.
    /// @date  3/21/2016
    public interface IResponseWindow<T>
    {
        #region Methods

        /// @property  ViewModel
        /// @brief Gets or sets the view model to use for
        /// data binding the content in this window
        /// @returns  The view model.
        /// @date  3/21/2016
        ViewModelBase ViewModel { get; set; }

        /// @property  Owner
        /// @brief  Gets or sets the owner (should be the host UI window).
        /// @returns  The owner.
        Window Owner { get; set; }

        /// @fn  void SetDefaultResponse(T defaultResponse);
        /// @brief  Takes a viewmodel specific response, and sets the windows DialogResult
        /// property based on the user input.
        /// @param  defaultResponse  The default response.
        void SetDefaultResponse(T defaultResponse);

        /// @fn  T GetResponse();
        /// @brief  Returns the user response from this window, taking into account 'X' close.
        /// @returns  .
        T GetResponse();

        /// @fn  void Show();
        /// @brief  Shows this window.
        void Show();

        /// @fn  bool? ShowDialog();
        /// @brief  Shows the dialog.
        /// @returns true, false or null - indicating a result.
        bool? ShowDialog();
        #endregion
    }
}
