/*
 * Shows a full-screen notice that cloud data does not match, with an error thumbnail and one
 * footer button that ends the current fitting context. Initialize builds the footer and the
 * information panel once. OnNavigatedTo must supply the IFuseContext before that button is
 * pressed, because the button's command calls RequestTermination on it.
 */
using Prism.Regions;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.Save.Views;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.Automation.Save;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse2.Save.ViewModels
{
    public class CloudDataMismatchedViewModel : FullScreenViewModel, ICloudDataMismatchedViewModel
    {

        #region private_members

        private IStatemachinePresentationFactory _PresentationFactory = null;
        private IFuseContext _Context = null;

        #endregion



        /// <summary>
        /// String-service keys; each is turned into display text through GetString rather than
        /// shown as it is.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string FullScreenTitle = "2184";
            public const string ReturnToFitting = "9304";
            public const string MismatchMessage = "9873";

        }

        #region BaseViewModel Props
        private IBindableContentControlViewModel<ILayoutViewModel> _CloudDataMismatchInformation;
        public IBindableContentControlViewModel<ILayoutViewModel> CloudDataMismatchInformation
        {
            get
            {
                return _CloudDataMismatchInformation;
            }
            set
            {
                SetProperty(ref _CloudDataMismatchInformation, value);
            }
        }


        #endregion


        public CloudDataMismatchedViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IFullScreenLayout screenLayout, IStatemachinePresentationFactory presentationFactory) : base(stringService, cyvezoDialogService, screenLayout)
        {
            _PresentationFactory = presentationFactory;

        }

        /// <summary>
        /// The IsInitialized guard means the footer and information panel are built only on the
        /// first call; later calls do nothing, so the texts are not rebuilt when the instance is
        /// reused.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                ScreenLayout.InitializePrimaryFooter(GetFooterItems(), -1);
                InitializeCloudDataMismatchInformation();
            }
        }

        #region INavigationAware Member

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A null navigation context keeps the previous context. Otherwise the "Context"
            // parameter replaces it, and a missing or non-IFuseContext value leaves the context
            // null.
            _Context = (navigationContext != null) ? navigationContext.Parameters["Context"] as IFuseContext: _Context;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for every navigation to the view
            // instead of creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        #endregion

        #region private_methods
        private void InitializeCloudDataMismatchInformation()
        {
            // The layout is filled in before it is wrapped, then assigned through the property so
            // SetProperty can notify the view of the new content.
            var info = _PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
            info.Title.Text = GetString(RuntimeStrings.MismatchMessage);
            info.Thumbnail.Content = ProgressStates.Error;

            CloudDataMismatchInformation = _PresentationFactory.CreateBindableContentControlViewModel<ILayoutViewModel>(info, true);

        }

        private IList<IBindableUIElementViewModel> GetFooterItems()
        {
            IList<IBindableUIElementViewModel> footerItems = new List<IBindableUIElementViewModel>();

            // The command wraps the async termination request. The same automation id tags both
            // the analytics command and the footer item.
            footerItems.Add(_PresentationFactory.CreateFooterItem(
                new AnalyticsDelegateCommand(() => { OnReturnToFittingRequested().Await(); }, CloudDataMismatchedAutomationIds.ReturnToFittingAction),
                GetString(RuntimeStrings.ReturnToFitting),
                null,
                null,
                CloudDataMismatchedAutomationIds.ReturnToFittingAction));

            return footerItems;
        }

        private Task OnReturnToFittingRequested()
        {
            // Needs the context from OnNavigatedTo; with none, this call fails with a
            // NullReferenceException.
            return _Context.RequestTermination();
        }

        #endregion

    }
}
