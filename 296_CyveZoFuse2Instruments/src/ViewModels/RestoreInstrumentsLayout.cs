/*
 * Full-screen layout for the restore screen. After construction, Initialize sets the header with a
 * close action and adds the restore content as one full-width section when it is given. It then
 * builds a footer with Close as the secondary button and restore as the primary button. The same
 * close command serves the header and the footer.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Cyvezo.Fuse2.Instruments.ViewModels.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace Cyvezo.Fuse2.Instruments.ViewModels
{
    public class RestoreInstrumentsLayout : FullScreenLayout, IRestoreInstrumentsLayout
    {
        private IStatemachinePresentationFactory _PresentationFactory;
        private IStringServiceManager _StringService;

        public ISectionedLayout MainContent { get; }

        public RestoreInstrumentsLayout(IStringServiceManager stringService,
            IMaterialHeaderViewModel headerViewModel,
            IFooterViewModel footerViewModel,
            IStatemachinePresentationFactory presentationFactory) :
            base(headerViewModel, footerViewModel)
        {
            _StringService = stringService;
            _PresentationFactory = presentationFactory;
            MainContent = new SectionedLayout();
        }

        public void Initialize(ICommand closeCommand,
            ICommand restoreCommand, IRestoreContentViewModel restoreContentViewModel)
        {
            InitializeHeader(_StringService.GetString(RunTimeStringIDs.Header), closeCommand,
                _StringService.GetString(RunTimeStringIDs.Close));

            // A null content view model leaves the main area empty; otherwise the content is
            // initialized before it is placed in the section.
            if (restoreContentViewModel != null)
            {
                restoreContentViewModel.Initialize();
                InitializeMainContent(restoreContentViewModel);
            }

            InitializePrimaryFooter(GetFooterItems(closeCommand, restoreCommand));
        }

        /// <summary>
        /// MainContent is created in the constructor and owned here, so it is disposed before the
        /// base layout.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            MainContent?.Dispose();
            base.Dispose(isDisposing);
        }

        private void InitializeMainContent(IRestoreContentViewModel restoreContentViewModel)
        {
            MainContent.AddSection(new SectionItem()
            {
                MaterialColumns = MaterialColumnConstants.FullMaterialColumns, Content = restoreContentViewModel
            });
        }

        /// <summary>
        /// Close comes first in the list and restore second. The restore button reuses the header
        /// text as its label.
        /// </summary>
        private IList<IBindableUIElementViewModel> GetFooterItems(ICommand closeCommand, ICommand restoreCommand)
        {
            var closeButton = _PresentationFactory.CreateFooterItem(closeCommand,
                _StringService.GetString(RunTimeStringIDs.Close), null, null, "",
                FooterButtonType.Secondary);
            var restoreButton = _PresentationFactory.CreateFooterItem(restoreCommand,
                _StringService.GetString(RunTimeStringIDs.Header), null, null, "", FooterButtonType.Primary);

            return new List<IBindableUIElementViewModel>() { closeButton, restoreButton };
        }

        /// <summary>
        /// IDs passed to the string service for the header and button labels.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string Header = "7511";
            public const string Title = "4052";
            public const string EarSide = "4053";
            public const string RightOnly = "2905";
            public const string LeftOnly = "2906";
            public const string Close = "8888";
            public const string ResettingTheDevice = "8916";
            public const string RestoreSuccessRight = "7543";
            public const string RestoreSuccessLeft = "7544";
            public const string RestoreError = "7789";
        }
    }
}
