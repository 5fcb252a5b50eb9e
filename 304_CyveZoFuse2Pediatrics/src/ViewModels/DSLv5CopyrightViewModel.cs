using System.Windows.Input;

using Prism.Commands;
using Prism.Services.Dialogs;

using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class DSLv5CopyrightViewModel : BaseViewModel
    {
        #region Properties

        private ICommand _CloseCommand;
        public ICommand CloseCommand
        {
            get { return _CloseCommand; }
            private set { SetProperty(ref _CloseCommand, value); }
        }

        #endregion

        #region BaseViewModel Members

        /// <summary>
        /// This constructor is for manual use only, prior to initialization
        /// </summary>
        public DSLv5CopyrightViewModel()
            :this(null, null)
        {
        }

        /// <summary>
        /// This constructor is for automatic use, supporting automatic property injection
        /// </summary>
        public DSLv5CopyrightViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService)
            :base(stringServiceManager, cyvezoDialogService)
        {

        }

        /// <summary>
        /// The public interface for all ViewModel Initializers
        /// </summary>
        public override void Initialize()
        {
            // This guard makes repeated calls no-ops. The flag is set only after base setup,
            // strings and the command are all in place.
            if (!IsInitialized)
            {
                base.Initialize();
                AddStrings(typeof(RunTimeStringIDs));
                // The command's action is synchronous, so the task from Close is passed to Await
                // instead of being returned.
                CloseCommand = new DelegateCommand(() => Close().Await());                
                
                IsInitialized = true;
            }
        }

        public override void Dispose()
        {
            if (IsInitialized)
            {
                // The flag is cleared before base disposal, so Initialize can run its full setup
                // again afterwards.
                IsInitialized = false;
                base.Dispose();
            }
        }

        #endregion

        #region Private Methods

        private Task Close()
        {
            // Null is passed for both arguments; the command awaits the returned task.
            return RaiseRequestClose(null, null);
        }

        #endregion

        /// <summary>
        /// Each field holds a numeric string ID. Initialize passes the whole type to AddStrings
        /// rather than its fields one by one.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string DSLv5LegalCopyright = "6770";
            public static readonly string DSLv5Legal1 = "6771";
            public static readonly string DSLv5Legal2 = "6772";
            public static readonly string DSLv5Legal3 = "6773";
            public static readonly string DSLv5Legal4 = "6774";

            public static readonly string Close = "2874";
        }
    }
}
