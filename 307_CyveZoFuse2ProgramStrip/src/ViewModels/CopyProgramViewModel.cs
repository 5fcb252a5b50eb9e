/*
 * Drives a timed progress value for a copy dialog and then asks the dialog to close. Initialize
 * registers the runtime strings and starts CopySelectedProgram. That method raises ProgressValue
 * in fixed steps with a short delay between each, so a bound view sees it climb to full. Only then
 * does it call RaiseRequestClose with no result or parameters.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public class CopyProgramViewModel : BaseViewModel
    {
        #region Constants
        /// <summary>
        /// Milliseconds waited between progress steps; with ten steps the whole run takes roughly
        /// 300 ms before the close request.
        /// </summary>
        private const int DELAY = 30;
        private const double ProgressStep_Standard = 10;
        private const double ProgressStep_StartCopy = 40;
        private const double ProgressStep_Refresh = 80;
        private const double ProgressStep_Max = 100;
        private const double ProgressStep_Done = 120;
        #endregion

        #region Private Fields
        private double _ProgressValue;
        #endregion

        #region Public Fields
        public double ProgressValue
        {
            get => _ProgressValue;
            set => SetProperty(ref _ProgressValue, value);
        }
        #endregion

        #region Constructors
        public CopyProgramViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IFittingAPIProgramsHandler programHandler,
            IFittingAPISessionPropertiesHandler sessionHandler)
            : base(stringService, cyvezoDialogService)
        {
        }
        #endregion

        #region Public Methods
        public override void Initialize()
        {
            base.Initialize();
            AddStrings(typeof(RunTimeStringIDs));

            CopySelectedProgram().Await();
        }
        #endregion

        #region Private Methods
        private async Task CopySelectedProgram()
        {
            // Counts 10, 20, ... 100, giving ten updates; adding 10 stays exact in double, so the
            // last value equals ProgressStep_Max and passes the bound.
            for (double currentProgress = ProgressStep_Standard; currentProgress <= ProgressStep_Max; currentProgress += ProgressStep_Standard)
            {
                ProgressValue = currentProgress;
                await Task.Delay(DELAY);
            }
            
            // Runs only after the loop ends, so the view has shown the final value of 100 before
            // the dialog is asked to close.
            await RaiseRequestClose((Prism.Services.Dialogs.IDialogResult)null, (object)null);
        }
        #endregion

        #region RunTime String Keys
        private class RunTimeStringIDs
        {
            public const string COPYING_PROGRAM = "6697";
        }
        #endregion
    }
}
