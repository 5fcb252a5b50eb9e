/*
 * Hosts the saCtrl control, hands it brushes, styles and images looked up from this page's own
 * resources, and passes its JALLERIX launch request outward through this page's own LaunchJALLERIX
 * event. InitializePage first reloads the current patient from the shared SADomain singleton, when
 * there is one, and then loads one of two resource sets into the control.
 * ResetSAPatientExperiences clears the patient's selections on that same singleton, so any other
 * code holding SADomain.Instance sees the change.
 */
using System;
using CyveZo.Fuse.StandaloneDomain;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using CyveZo.Fuse.Domain;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse.UI.CustomControls
{
    public partial class SAContainerPage
    {
        #region Constructors

        public SAContainerPage()
        {
            // saCtrl is created while the XAML loads here, so the handler below can only be
            // attached after this call.
            InitializeComponent();

            //hook into the "LaunchJALLERIX event bubble in order to launch the JALLERIX
            saCtrl.SALaunchJALLERIX += new EventHandler(saCtrl_SALaunchJALLERIX);
        }

        #endregion Constructors

        #region Fields

        /// <summary>
        /// Captured once when the page is built; every patient read and write on this page goes
        /// through this shared instance.
        /// </summary>
        private SADomain _SADomain = SADomain.Instance;

        #endregion Fields

        #region Events

        // in SA, the Help (i) and Fit launch buttons send a "LaunchJALLERIX" message up the event
        // chain until it gets picked up by the main window.
        public event EventHandler LaunchJALLERIX;

        #endregion Events

        #region Methods

        /// <summary>
        /// Nothing happens to the patient when CurrentPatient is null, but the colors are loaded
        /// either way. The default of false picks the standard set.
        /// </summary>
        public void InitializePage(bool initAlternateColors = false)
        {
            if (_SADomain.CurrentPatient != null)
            {
                _SADomain.CurrentPatient.ReloadAll();
            }
            
            if (initAlternateColors)
                LoadAlternateColorsIntoControl();
            else
                LoadColorsIntoControl();            
        }

        /// <summary>
        /// The decision is left entirely to the hosted control.
        /// </summary>
        public bool SafeToClose()
        {
            return saCtrl.SafeToClose();
        }

        /// <summary>
        /// FindResource throws when a key cannot be found, so every key listed must resolve from
        /// this page. The "as" casts give null when a resource has the wrong type. The arguments
        /// are positional, so their order must match SetColorsAndStyles.
        /// </summary>
        private void LoadColorsIntoControl()
        {
            //get the resource references.  Do this here and pass them to the control
            //because the control may not have a resource useful for doing it.
            saCtrl.SetColorsAndStyles(FindResource("PrimaryBrandingBrush") as Brush,
                                      FindResource("DarkAccentSolidBrush") as Brush,
                                      FindResource("LightAccentSolidBrush") as Brush,
                                      FindResource("IsPressedBrush") as Brush,
                                      FindResource("SA_LightBackgroundStyle") as Style,
                                      FindResource("AccentBackgroundStyle") as Style,
                                      FindResource("SA_MenuTabItemStyle") as Style,
                                      FindResource("SA_InfoPanelStyle") as Style,
                                      FindResource("SA_UIExpanderStyle") as Style,
                                      FindResource("SA_ConfirmationBoxStyle") as Style,
                                      FindResource("SA_groupboxRightEarStyle") as Style,
                                      FindResource("SA_groupboxLeftEarStyle") as Style);

            // The same missing-image resource is passed for both of the last two image parameters.
            saCtrl.SetImages(FindResource("imgLogo") as ImageSource,
                             FindResource("imgSALaunchButton") as ImageSource,
                             FindResource("imgMissingHIImage") as ImageSource,
                             FindResource("imgMissingHIImage") as ImageSource);
        }

        /// <summary>
        /// Uses the same positional layout as LoadColorsIntoControl, but swaps in neutral brushes
        /// and general panel, info, expander and confirmation styles in place of several
        /// SA-specific ones.
        /// </summary>
        private void LoadAlternateColorsIntoControl()
        {
            //get the resource references.  Do this here and pass them to the control
            //because the control may not have a resource useful for doing it.
            saCtrl.SetColorsAndStyles(FindResource("PrimaryBrandingBrush") as Brush,
                                      FindResource("DarkFillBrush") as Brush,
                                      FindResource("DarkNeutralSolidBrush") as Brush,
                                      FindResource("IsPressedBrush") as Brush,
                                      FindResource("LightBackgroundPanelStyle") as Style,
                                      FindResource("DarkBackgroundPanelStyle") as Style,
                                      FindResource("SA_MenuTabItemStyle") as Style,
                                      FindResource("InfoPanelStyle") as Style,
                                      FindResource("ExpanderStyle") as Style,
                                      FindResource("ConfirmationBoxStyle") as Style,
                                      FindResource("SA_groupboxRightEarStyle") as Style,
                                      FindResource("SA_groupboxLeftEarStyle") as Style);

            // The last two images are passed as null here, rather than the missing-image resource
            // used in the standard set.
            saCtrl.SetImages(FindResource("imgLogo") as ImageSource,
                             FindResource("imgSolusLaunchButton") as ImageSource,
                             null,
                             null);
        }

        /// <summary>
        /// Does nothing when there is no current patient. The autofit "before" values are cleared
        /// as well as the current ones.
        /// </summary>
        public void ResetSAPatientExperiences()
        {
            if (_SADomain.CurrentPatient != null)
            {
                _SADomain.CurrentPatient.Lifestyle = null;
                _SADomain.CurrentPatient.HIExperience = null;
                _SADomain.CurrentPatient.CircuitType = null;
                _SADomain.CurrentPatient.HIExperienceBeforeAutofit = null;
                _SADomain.CurrentPatient.CircuitTypeBeforeAutofit = null;

                // The environments collection is emptied in place rather than set to null, so the
                // instance other code may hold stays valid.
                if (_SADomain.CurrentPatient.FrequentEnvironments != null)
                {
                    _SADomain.CurrentPatient.FrequentEnvironments.Clear();
                }
            }
        }

        /// <summary>
        /// Forwards the control's original sender and arguments. When nothing has subscribed to
        /// LaunchJALLERIX, the request is silently dropped.
        /// </summary>
        private void saCtrl_SALaunchJALLERIX(object sender, EventArgs e)
        {
            if (null != LaunchJALLERIX)
                LaunchJALLERIX(sender, e);
        }

        #endregion Methods

    }
}
