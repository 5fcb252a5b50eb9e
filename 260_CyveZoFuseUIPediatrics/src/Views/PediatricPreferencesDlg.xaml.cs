/*
 * Dialog that edits the session's pediatric preferences through a PediatricPreferencesViewModel
 * built in the constructor and exposed as a dependency property. Closing is decided in
 * WindowClosing. When the view model asks for a save, it writes the session's pediatrics
 * preferences and then the user-level config preferences. Otherwise the close goes ahead if
 * IsOkayToClose allows it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;

namespace CyveZo.Fuse.UI.Pediatrics.Views
{
    /// <summary>
    /// Interaction logic for PediatricPreferencesDlg.xaml
    /// </summary>
    public partial class PediatricPreferencesDlg : RoundedDialog
    {
        #region Members

        public static readonly DependencyProperty ViewModelPediatricPreferencesProperty = DependencyProperty.Register("ViewModelPediatricPreferences", typeof(PediatricPreferencesViewModel), typeof(PediatricPreferencesDlg));
        private readonly IStringServiceManager _StringServiceManager;
        private readonly ISession _Session;
        #endregion

        #region Ctor

        public PediatricPreferencesDlg(ISession session, IStringServiceManager strManager)
        {
            // Both arguments are required; a null one throws ArgumentNullException before any
            // state is set.
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }
            if (session == null)
            {
                throw new ArgumentNullException("ISession", "session cannot be null");
                }
            this._Session = session;
            this._StringServiceManager = strManager;
            // The view model is assigned before InitializeComponent, so it is already in place
            // when the XAML content loads.
            this.ViewModelPediatricPreferences = new PediatricPreferencesViewModel(this._Session, this._StringServiceManager);
            this.InitializeComponent();

        }
        #endregion

        #region Properties

        public PediatricPreferencesViewModel ViewModelPediatricPreferences
        { 
            get { return (PediatricPreferencesViewModel)GetValue(ViewModelPediatricPreferencesProperty); }
            set { SetValue(ViewModelPediatricPreferencesProperty, value); }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Both checks return true, so as written WindowClosing never cancels on these paths.
        /// </summary>
        private bool IsOkayToSave()
        {
            return true;
        }
        private bool IsOkayToClose()
        {
            return true;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            if (ViewModelPediatricPreferences != null)
            {
                if (ViewModelPediatricPreferences.IsSaveRequested)
                {
                    // The request flag is cleared before saving, so a later close does not save a
                    // second time unless a new save is requested.
                    ViewModelPediatricPreferences.IsSaveRequested = false;
                    if (IsOkayToSave())
                    {
                        this._Session.PediatricsPreferences.SavePreferences();
                        ConfigMan.Instance.SavePreferences(SourcePreference.User);
                    }
                    else
                        e.Cancel = true;
                }
                else
                    e.Cancel = !IsOkayToClose();
            }
        }
        #endregion
    }
}
