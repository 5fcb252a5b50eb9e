namespace CyveZo.Fuse2.JALLERIX.ViewModels.Sidebar
{
    using CyveZo.Fuse2.JALLERIX.Support;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.Automation.Sidebar;
    using CyveZo.Fuse3.Presentation.Commands;
    using System;
    using System.Windows.Input;
    using global::Prism.Events;
    using Unity;

    /// <summary>
    /// Closes the sidebar.
    /// </summary>
    public class CloseSidebarSectionViewModel : BaseViewModel
    {
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Gets or sets the command to close the current section in the sidebar.
        /// </summary>
        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseSidebarSectionViewModel"/> class without services.
        /// </summary>
        public CloseSidebarSectionViewModel()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseSidebarSectionViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">The PRISM event aggregator.</param>
        /// <param name="stringService">The Cyvezo string service</param>
        [InjectionConstructor]
        public CloseSidebarSectionViewModel(
            IEventAggregator eventAggregator, 
            IStringServiceManager stringService)
            : base(stringService)
        {
            _EventAggregator = eventAggregator;
            // Registers the string IDs declared in StringIDs below for this view model.
            this.AddStrings(typeof(StringIDs));
            // The automation id goes with the command, so the click can be traced as the collapse
            // action.
            this.CloseCommand = new AnalyticsDelegateCommand(this.Close, SidebarAutomationIds.CollapseAction);
        }

        /// <summary>
        /// Closes the sidebar.
        /// </summary>
        private void Close()
        {
            // With the parameterless constructor, _EventAggregator is null and running this
            // command throws.
            this._EventAggregator.GetEvent<CloseSidePanelEvent>().Publish(EventArgs.Empty);
        }

        /// <summary>
        /// Contains the string IDs.
        /// </summary>
        internal static class StringIDs
        {
            /// <summary>
            /// Text id is resolved through the string service; the trailing comment gives the
            /// intended text.
            /// </summary>
            public const string CloseSidebar = "9610"; // Close sidebar
        }
    }
}
