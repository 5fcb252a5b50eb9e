/*
 * Dialog that shows one pediatric preference choice. It picks a control template from its XAML
 * resources by PediatricFitShowMode and hands it, with the session, string service, fitting mode
 * and an options flag, to a new PediatricPreferencesViewModel stored in a dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;

namespace CyveZo.Fuse.UI.Pediatrics.Views
{
    /// <summary>
    /// Interaction logic for PediatricsSinglePreferenceDialog.xaml
    /// </summary>
    public partial class PediatricsSinglePreferenceDialog : RoundedDialog
    {
        #region static fields

        /// <summary>
        /// Registered with no default metadata, so the property reads null until a constructor
        /// assigns the view model.
        /// </summary>
        public static readonly DependencyProperty ViewModelPediatricPreferencesProperty = DependencyProperty.Register("ViewModelPediatricPreferences", typeof(PediatricPreferencesViewModel), typeof(PediatricsSinglePreferenceDialog));

        #endregion static fields

        #region Properties
        /// <summary>
        /// Typed wrapper over the dependency property; the cast in get returns whatever view model
        /// was last stored through SetValue.
        /// </summary>
        public PediatricPreferencesViewModel ViewModelPediatricPreferences
        { 
            get { return (PediatricPreferencesViewModel)this.GetValue(ViewModelPediatricPreferencesProperty); }
            set { this.SetValue(ViewModelPediatricPreferencesProperty, value); }
        }

        #endregion

        #region constructors

        /// <summary>
        /// The parameterless constructor uses the global Session and a null string service, and
        /// opens in ModeRecommended mode.
        /// </summary>
        public PediatricsSinglePreferenceDialog() 
            : this(Session.Instance, null, ClientFittingMode.Adult, PediatricFitShowMode.ModeRecommended){}

        /// <summary>
        /// InitializeComponent must run first because FindResource searches the resources the XAML
        /// defines; a missing key throws, and a resource of another type gives a null template
        /// through the as cast.
        /// </summary>
        public PediatricsSinglePreferenceDialog(ISession session, IStringServiceManager strservice, ClientFittingMode clientFittingMode, PediatricFitShowMode mode)
        {
            this.InitializeComponent();

            // Only ModeChange passes true for the last argument. Every mode besides
            // the two named ones uses ChangeModeNoOptionsTemplate.
            if (mode == PediatricFitShowMode.ModeChange)
            {
                var template = this.FindResource("ChangeModeOptionsTemplate") as ControlTemplate;
                this.ViewModelPediatricPreferences = new PediatricPreferencesViewModel(session, strservice, clientFittingMode, template, true);
            }
            else if (mode == PediatricFitShowMode.ModeRecommended)
            {
                // ModeRecommended, which the parameterless constructor uses together with
                // ClientFittingMode.Adult, shows NoProductTemplate.
                var template = this.FindResource("NoProductTemplate") as ControlTemplate;
                this.ViewModelPediatricPreferences = new PediatricPreferencesViewModel(session, strservice, clientFittingMode, template, false);
            }
            else
            {
                var template = this.FindResource("ChangeModeNoOptionsTemplate") as ControlTemplate;
                this.ViewModelPediatricPreferences = new PediatricPreferencesViewModel(session, strservice, clientFittingMode, template, false);
            }
        }
        #endregion
    }
}
