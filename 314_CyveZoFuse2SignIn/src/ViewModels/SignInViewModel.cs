/*
 * Hosts the sign-in dialog shell and, on navigation, forwards to a child view named by a
 * DialogContext parameter, passing every other parameter along. When DialogContext is missing or
 * empty, it does nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.RemoteFineTuning.Models;
using System.Linq;

namespace CyveZo.Fuse2.SignIn.ViewModels
{
    public class SignInViewModel : BaseViewModel, INavigationAware
    {
        #region Fields

        private readonly IRegionManager _RegionManager;

        #endregion Fields

        #region Constructors

        public SignInViewModel(IRegionManager regionManager, IStringServiceManager stringServiceManager, ICyveZoDialogService cyveZoDialogService)
            : base(stringServiceManager, cyveZoDialogService)
        {
            _RegionManager = regionManager;
        }

        #endregion Constructors

        #region Methods

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public override Task OnDialogOpened(IDialogParameters parameters)
        {
            return base.OnDialogOpened(parameters);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // do nothing
        }

        /// <summary>
        /// Example: parameters DialogContext "X" and Mode "Save" navigate SignInSaveRegion to X,
        /// with only Mode passed on.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var parameters = navigationContext?.Parameters;

            var _DialogContent = string.Empty;

            // The view name is read as a string; when the parameter is absent, the check below
            // finds it null or empty and no navigation happens.
            parameters?.TryGetValue("DialogContext", out _DialogContent);

            if (!String.IsNullOrEmpty(_DialogContent))
            {
                var _dialogNavigationParameters = new NavigationParameters();

                if (parameters != null)
                {
                    // Every entry except DialogContext is copied, so the child view never sees the
                    // name it was navigated to.
                    var _leftParametersToBeTransferedToNextView =
                    from x in parameters where x.Key != "DialogContext" // "DialogContext" named parameter has been replaced with the actual dialog context view.
                    select new { key = x.Key, value = x.Value };

                    if (_leftParametersToBeTransferedToNextView != null)
                    {
                        _dialogNavigationParameters.FromParameters(_leftParametersToBeTransferedToNextView.Select(n => new KeyValuePair<string, object>(n.key, n.value)));
                    }
                }

                // The child view receives the new copied collection, not the original parameters.
                _RegionManager.RequestNavigate("SignInSaveRegion", _DialogContent, _dialogNavigationParameters);
            }
        }

        #endregion Methods
    }
}
