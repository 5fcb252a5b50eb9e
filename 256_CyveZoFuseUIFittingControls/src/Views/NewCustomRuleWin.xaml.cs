using System;
using System.Windows;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.FittingControls.ViewModels;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.UI.FittingControls.Views
{
    public partial class NewCustomRuleWin : RoundedDialog
    {
        private readonly ISession _Session;
        private readonly IStringServiceManager _StringServiceManager;
        public static readonly DependencyProperty NewCustomRuleViewModelProperty =
            DependencyProperty.Register("NewCustomRuleViewModel", typeof(NewCustomRuleViewModel), typeof(NewCustomRuleWin));

        /// <summary>
        /// Gets or sets the user custom rule view model
        /// </summary>
        /// <value>The custom rule view model.</value>
        public NewCustomRuleViewModel NewCustomRuleViewModel
        {
            get { return (NewCustomRuleViewModel)GetValue(NewCustomRuleViewModelProperty); }
            set { SetValue(NewCustomRuleViewModelProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewCustomRuleWin" /> class.
        /// </summary>
        public NewCustomRuleWin(ISession session, IStringServiceManager strManager)
        {
            // StringServiceManager cannot be null since it has a dependency for string manager
            if (strManager == null)
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            // Only strManager is checked, and the check runs before InitializeComponent, so a null
            // manager fails before any XAML loads. The session is passed on as given and may be
            // null.
            _StringServiceManager = strManager;
            _Session = session;
            InitializeComponent();
            // The view model gets the dialog's CloseCommand so it can close this window.
            NewCustomRuleViewModel = new NewCustomRuleViewModel(session, strManager, this.CloseCommand);
        }
    }
}
