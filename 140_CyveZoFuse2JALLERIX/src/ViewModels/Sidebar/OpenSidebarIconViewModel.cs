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
    /// Opens the sidebar.
    /// </summary>
    public class OpenSidebarIconViewModel : BaseViewModel
    {
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Gets or sets the command to open the sidebar.
        /// </summary>
        public ICommand OpenCommand { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenSidebarIconViewModel"/> class without services.
        /// </summary>
        public OpenSidebarIconViewModel()
            : this(null, null)
        {
        }
       
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenSidebarIconViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">The PRISM event aggregator.</param>
        /// <param name="stringService">The Cyvezo string service</param>
        [InjectionConstructor]
        public OpenSidebarIconViewModel(
            IEventAggregator eventAggregator,
            IStringServiceManager stringService) 
            : base(stringService)
        {
            _EventAggregator = eventAggregator;
            // Registers the string IDs declared in StringIDs below for this view model.
            this.AddStrings(typeof(StringIDs));
            // The handler is named Close but publishes OpenSidePanelEvent; the automation id marks
            // it as the expand action.
            this.OpenCommand = new AnalyticsDelegateCommand(this.Close, SidebarAutomationIds.ExpandAction);
        }

        /// <summary>
        /// Opens the sidebar.
        /// </summary>
        private void Close()
        {
            // With the parameterless constructor, _EventAggregator is null and running this
            // command throws.
            this._EventAggregator.GetEvent<OpenSidePanelEvent>().Publish(EventArgs.Empty);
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
            public const string OpenSidebar = "9609"; // Open sidebar
        }
    }
}
