using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.Fitting.ViewModels
{
    /// <summary>
    /// Confirmation shown before a session recalculation. The choice is not returned as a dialog
    /// result: the caller reads RecalculateOption from the context it passed in.
    /// </summary>
    public class FittingRuleParameterRecalculateViewModel : BaseViewModel
    {
        #region Nested Type RunTimeStringIDs
        /// <summary>
        /// StringIDs for this viewModel's XAML
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string RecalculateMessage = "10197";
            public static readonly string RecalculateYesOption = "3294";
            public static readonly string RecalculateNoOption = "3295";
            public static readonly string OK = "2197";
        }

        #endregion //RunTimeStringIDs

        #region Public Properties
        public ICommand CloseCommand { get; }

        //Returns the Specific Context type.
        //So Instead of getting back a BaseDialogContext, Clients will get the context based on the type of VM.
        public FittingRuleParameterRecalculateDialogContext Context
        {
            // The "as" cast gives null when the dialog was opened with another context type, so
            // callers must handle a null Context.
            get { return DialogContext as FittingRuleParameterRecalculateDialogContext; }
        } 
        #endregion //Public Properties

        #region Constructors

        /// <summary> 
        /// Constructor
        /// </summary>
        public FittingRuleParameterRecalculateViewModel() : this(null, null)
        {
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        public FittingRuleParameterRecalculateViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService) :
            base(stringServiceManager, cyvezoDialogService)
        {
            CloseCommand = new DelegateCommand(() => Close().Await());
        }

        #endregion //Constructors

        #region IDialog Aware
        /// <summary>
        /// When the dialog is initialized, the dialog service should call this method.
        /// Note, this method is called more than once, if the view  is hidden, but the view model and view
        /// are not disposed. I.e. if a dialog is closed, but not completely disposed. If another dialog is set
        /// as visible, the first one should still be able to receive the initialize() call.
        /// </summary>
        public override void Initialize()
        {
            // Initialize can run again for a hidden dialog that is shown again. The guard makes
            // the strings register only once per initialized period.
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(RunTimeStringIDs));
                IsInitialized = true;
            }
        }
        #endregion //IDialogAware

        #region IDisposable
        /// <summary>
        /// Called by the dialog service to Tell the ViewModel it is about to be disposed if the dialog window is closed.
        /// Note, this method is called more than once, if the window is hidden, but not disposed. I.e. if a window is
        /// deactivated, by virtue of another window view being in front of it, it should still be able to receive the
        /// Initialize() call after this call.
        /// Also the ViewModel should invoke the Dispose() method to perform subscription cleanup etc. of the ViewModel
        /// </summary>
        public override void Dispose()
        {
            if (IsInitialized)
            {
                // The flag is cleared before base.Dispose, so a repeated Dispose does nothing and
                // a later Initialize sets up again.
                IsInitialized = false;
                base.Dispose();
            }
        }
        #endregion //IDisposable

        #region Private Methods

        private Task Close()
        {
            // Closes with no result. The caller takes the user's choice from
            // Context.RecalculateOption, which the closing path leaves untouched.
            return RaiseRequestClose(null, null);
        }

        #endregion //Private Methods
    }
}
