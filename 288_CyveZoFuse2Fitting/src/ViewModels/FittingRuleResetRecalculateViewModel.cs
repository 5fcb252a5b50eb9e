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
    /// Asks whether to recalculate. Unlike the parameter prompt, the answer travels in the dialog
    /// result: Yes to recalculate, Cancel otherwise.
    /// </summary>
    public class FittingRuleResetRecalculateViewModel : BaseViewModel
    {
        #region Nested Type RunTimeStringIDs
        /// <summary>
        /// StringIDs for this viewModel's XAML
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string RecalculateMainMessagePartOne = "10304";
            public static readonly string RecalculateMainMessagePartTwo = "10305";
            public static readonly string RecalculateOptionsMessage = "6830";
            public static readonly string ResetGainAndMPO = "10306";
            public static readonly string ResetAllFinetuning = "10307";
            public static readonly string Recalculate = "10196";
            public static readonly string Cancel = "2190";
        }
        #endregion //RunTimeStringIDs

        #region Public Properties
        public ICommand RecalculateCommand { get; }
        public ICommand CloseCommand { get; }

        //Returns the Specific Context type.
        //So Instead of getting back a BaseDialogContext, Clients will get the context based on the type of VM.
        public FittingRuleResetRecalculateDialogContext Context { get { return DialogContext as FittingRuleResetRecalculateDialogContext; } }
        #endregion //Public Properties

        #region Constructors

        /// <summary> 
        /// Constructor
        /// </summary>
        public FittingRuleResetRecalculateViewModel() : this(null, null)
        {
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        public FittingRuleResetRecalculateViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService) :
            base(stringServiceManager, cyvezoDialogService)
        {
            RecalculateCommand = new DelegateCommand(() => Recalculate().Await());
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
            // The guard keeps repeated Initialize calls from registering the strings again while
            // the dialog is hidden but not disposed.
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
                // The flag is cleared before base.Dispose, so a second Dispose does nothing until
                // Initialize runs again.
                IsInitialized = false;
                base.Dispose();
            }
        }
        #endregion //IDisposable

        #region Private Methods

        private Task Recalculate()
        {
            // ButtonResult.Yes is the only result that asks the caller to recalculate.
            return RaiseRequestClose(new DialogResult(ButtonResult.Yes));
        }

        private Task Close()
        {
            // Cancel is returned explicitly rather than null, so the caller always receives a
            // result.
            return RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        #endregion //Private Methods
    }
}
