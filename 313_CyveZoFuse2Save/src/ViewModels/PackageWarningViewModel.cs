/*
 * Shows a full-screen warning that lists the remote fine-tuning restrictions of the current
 * session, and lets the user continue or go back to fitting. Initialize runs once: it sets up two
 * footer buttons and builds the information panel. The panel has a title, a warning thumbnail and
 * one text line per restriction flag set on the session. Continue raises the context's action with
 * no parameters, and Return to fitting asks the context to terminate. Both buttons depend on
 * _Context, which OnNavigatedTo supplies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.Save.ViewModels.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation.Save;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Shared.Common;
using Prism.Regions;

namespace CyveZo.Fuse2.Save.ViewModels
{
    public class PackageWarningViewModel : FullScreenViewModel, IPackageWarningViewModel
    {
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IStatemachinePresentationFactory _PresentationFactory;

        private IFuseContext _Context;
        private IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> _PackageWarningInformation;

        /// <summary>
        /// Set through SetProperty so the bound view gets change notification;
        /// InitializePackageWaringInformation assigns it once per initialization.
        /// </summary>
        public IBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>> PackageWarningInformation
        {
            get => _PackageWarningInformation;
            set => SetProperty(ref _PackageWarningInformation, value);
        }

        public PackageWarningViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IFullScreenLayout screenLayout,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IStatemachinePresentationFactory presentationFactory)
            : base(stringService,cyvezoDialogService,screenLayout)
        {
            _SessionHandler = sessionHandler;
            _PresentationFactory = presentationFactory;
        }

        public override void Initialize()
        {
            // Guard against repeated calls, which would otherwise set up the footer and rebuild
            // the panel again.
            if (!IsInitialized)
            {
                base.Initialize();

                ScreenLayout.InitializePrimaryFooter(GetFooterItems(), -1);

                InitializePackageWaringInformation();
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The cast yields null when the parameter is not an IFuseContext, and both footer
            // handlers then dereference _Context.
            _Context = navigationContext.Parameters["Context"] as IFuseContext;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        private void InitializePackageWaringInformation()
        {
            // Information layout supplies the Title and Thumbnail filled in just below.
            ILayoutContentViewModel<IObjectItemsViewModel> layoutContent = _PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Information);
            layoutContent.Title.Text = GetString(RuntimeStrings.PackageWarningTitle);
            layoutContent.Thumbnail.Content = ProgressStates.Warning;

            IObjectItemsViewModel restrictions = _PresentationFactory.CreateObjectItemsViewModel();
            restrictions.Spacing = MaterialAllSizes.Medium;
            // After this assignment, layoutContent.Content refers to restrictions, so each
            // AddContent below adds a line to that items view.
            layoutContent.Content = restrictions;

            // Order is important
            RftRestriction restriction = _SessionHandler.GetRemoteFineTuningRestriction();
            // RftRestriction is tested as flags. With None, the panel keeps only its title and
            // thumbnail. Otherwise each flag is checked independently in gain, TSG, DFS order.
            // Example: gain and DFS set gives two lines, gain first and then DFS.
            if (restriction != RftRestriction.None)
            {
                if (restriction.HasFlag(RftRestriction.GainChangedMoreThanSixdB))
                {
                    ITextViewModel restrictionMax = _PresentationFactory.CreateTextViewModel();
                    restrictionMax.Text = GetString(RuntimeStrings.WarningOnGain);
                    layoutContent.Content.AddContent(restrictionMax);
                }

                if (restriction.HasFlag(RftRestriction.TSGFeatureChanged))
                {
                    ITextViewModel restrictionTSG = _PresentationFactory.CreateTextViewModel();
                    restrictionTSG.Text = GetString(RuntimeStrings.WarningOnTSG);
                    layoutContent.Content.AddContent(restrictionTSG);
                }

                if (restriction.HasFlag(RftRestriction.DFSFeatureChanged))
                {
                    ITextViewModel restrictionDFS = _PresentationFactory.CreateTextViewModel();
                    restrictionDFS.Text = GetString(RuntimeStrings.WarningOnDFS);
                    layoutContent.Content.AddContent(restrictionDFS);
                }
            }

            // Wraps the finished layout for binding; assigning through the property notifies the
            // view.
            PackageWarningInformation = _PresentationFactory.CreateBindableContentControlViewModel(layoutContent);
        }

        private IList<IBindableUIElementViewModel> GetFooterItems()
        {
            IList<IBindableUIElementViewModel> footerItems = new List<IBindableUIElementViewModel>();

            // Footer buttons appear in list order: Return to fitting first, then Continue.
            footerItems.Add(_PresentationFactory.CreateFooterItem(new AnalyticsDelegateCommand(() => OnReturnToFittingRequested().Await(), PackageWarningAutomationIds.ReturnToFittingAction), GetString(RuntimeStrings.ReturnToFitting), automationId: PackageWarningAutomationIds.ReturnToFittingAction));
            footerItems.Add(_PresentationFactory.CreateFooterItem(new AnalyticsDelegateCommand(() => OnContinue().Await(), PackageWarningAutomationIds.ContinueAction), GetString(RuntimeStrings.Continue), automationId: PackageWarningAutomationIds.ContinueAction));

            return footerItems;
        }

        private Task OnContinue()
        {
            // Passes null rather than a parameter collection, so the context receives no flags
            // from this screen.
            return _Context.RaiseActionPerformed(null);
        }

        private Task OnReturnToFittingRequested()
        {
            // Ends the context's flow instead of moving it forward as OnContinue does.
            return _Context.RequestTermination();
        }

        /// <summary>
        /// Keys passed to GetString for the footer and panel texts.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Continue                = "9312";
            public const string ReturnToFitting         = "9304";
            public const string PackageWarningTitle     = "9315";
            public const string WarningOnGain           = "9318";
            public const string WarningOnTSG            = "9319";
            public const string WarningOnDFS            = "9320";
        }
    }
}
