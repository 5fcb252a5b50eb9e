/*
 * Builds the beeps frequency (theme) combo box from the MelodyPlayer.Themes feature of either ear
 * and picks the theme shown as selected. CreateBeepsFrequencySection stores both ears' theme
 * features in fields, passes them to CreateBeepsFrequencySectionCore and copies the returned
 * result onto the page. The core keeps the Theme3 option only in a non-binaural session where
 * bimodal fitting is preferred with a paired product, or where the single connected paired device
 * already has Theme3 set. Reading the devices can also switch the session's bimodal fitting
 * preference on.
 */
using CyveZo.Fuse2.BeepsVC.ViewModels.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse2.BeepsVC.ViewModels
{
    public partial class StandardBeepsLandingPageViewModel
    {
        // Allows creating the Beeps Frequency Section according to the connected devices.
        private void CreateBeepsFrequencySection()
        {
            // The fields are set first because the core reads _LeftBeepsFrequency through
            // RemoveNucleusBeepIfNeeded -> IsBimodalSetAsValue. This method copies the core's
            // result onto the page.
            _LeftBeepsFrequency = GetBeepsFrequency(_LeftFeatures);
            _RightBeepsFrequency = GetBeepsFrequency(_RightFeatures);
            var result = CreateBeepsFrequencySectionCore(_LeftBeepsFrequency, _RightBeepsFrequency, _Session, StringService);

            IsBeepsFrequencyEnabled = result.IsBeepsFrequencyEnabled;
            StandardBeepsFrequencyComboBoxOptions = result.ComboBoxOptions;
            // Assigning a non-null selection raises OnPropertyChanged, which writes the value to
            // each ear that has a theme feature and then synchronizes with the device.
            StandardBeepsFrequency = result.SelectedFrequency;
        }

        /// <summary>
        /// Everything the frequency combo box needs. When neither ear has a themes feature, the
        /// section is disabled, the option list is empty and nothing is selected.
        /// </summary>
        internal record BeepsFrequencySectionResult(
            bool IsBeepsFrequencyEnabled,
            ObservableCollection<FeatureValueViewModel> ComboBoxOptions,
            FeatureValueViewModel SelectedFrequency);

        internal BeepsFrequencySectionResult CreateBeepsFrequencySectionCore(
            IMelodyFeature leftBeepsFrequency,
            IMelodyFeature rightBeepsFrequency,
            IFittingAPISessionPropertiesHandler session,
            IStringServiceManager stringService)
        {
            if (leftBeepsFrequency == null && rightBeepsFrequency == null)
                return new BeepsFrequencySectionResult(false, new ObservableCollection<FeatureValueViewModel>(), null);

            // The left ear is used when both ears have the feature, and its current value later
            // decides the selection.
            var sideToUse = leftBeepsFrequency ?? rightBeepsFrequency;
            var frequency = sideToUse as Feature;
            // If the feature is not a Feature, the option list is empty and the section comes back
            // disabled.
            var values = frequency?.FeatureValues
                .Select(x => new FeatureValueViewModel(stringService, x, false))
                ?? Enumerable.Empty<FeatureValueViewModel>();
            var comboBoxOptions = new ObservableCollection<FeatureValueViewModel>(values);

            // With no options, the combo box stays disabled; the caller's features still let
            // writes reach the ears.
            if (comboBoxOptions.Count == 0)
                return new BeepsFrequencySectionResult(false, comboBoxOptions, null);

            var biModalThemeVM = comboBoxOptions.FirstOrDefault(x => x.FeatureValue.FeatureValueId == "Theme3");

            var isBinaural = session.IsBinaural;
            // The devices are only inspected in non-binaural sessions. In binaural sessions Theme3
            // is never offered, because ShouldEnableBimodalTheme also requires a non-binaural
            // session.
            var isBimodalThemeSetOnDevice = !isBinaural && IsBimodalThemeSetOnDevice(session);
            var showTheme3 = ShouldEnableBimodalTheme(isBimodalThemeSetOnDevice);
            // Throws when Theme3 has to be offered but the feature has no such value.
            ValidateBimodalThemePresence(showTheme3, biModalThemeVM);

            // True when a single-ear session has Theme3 set on a paired device but Theme3 is not
            // to be offered; RemoveNucleusBeepIfNeeded then leaves Theme3 in the list.
            bool IsBimodalThemeSetOnUnilateralDevice = (!showTheme3 && !isBinaural) && isBimodalThemeSetOnDevice;
            var nucleusBeepRemoved = RemoveNucleusBeepIfNeeded(comboBoxOptions, showTheme3, IsBimodalThemeSetOnUnilateralDevice);

            // Example: a binaural session where the left ear currently holds Theme3. Theme3 is
            // removed and reported as the current value, so the first remaining option is
            // selected. Otherwise the option whose id matches the device's current value is
            // selected, or null if none matches.
            var selectedFrequency = nucleusBeepRemoved
                ? comboBoxOptions.FirstOrDefault()
                : comboBoxOptions.FirstOrDefault(x => x.FeatureValue.FeatureValueId == (sideToUse?.FeatureValue as FeatureValue)?.FeatureValueId);

            return new BeepsFrequencySectionResult(true, comboBoxOptions, selectedFrequency);
        }

        internal void ValidateBimodalThemePresence(bool enableBimodalTheme, FeatureValueViewModel biModalThemeVM)
        {
            if (enableBimodalTheme && biModalThemeVM == null)
                throw new InvalidOperationException("Theme 3 is missing - Unable to set frequency");
        }

        /// <summary>
        /// Removes the Theme3 option when it is neither to be offered nor already set on a
        /// single-ear paired device. Returns true only if the ear read by IsBimodalSetAsValue
        /// currently holds Theme3, so the caller falls back to another option.
        /// </summary>
        internal bool RemoveNucleusBeepIfNeeded(
            ObservableCollection<FeatureValueViewModel> comboBoxOptions,
            bool enableBimodalTheme,
            bool isBimodalThemeSet)
        {
            if (comboBoxOptions == null || comboBoxOptions.Count == 0 || enableBimodalTheme || isBimodalThemeSet)
                return false;

            var nucleusBeepFeatureValueVM = comboBoxOptions.FirstOrDefault(x => x.FeatureValue.FeatureValueId == "Theme3");
            if (nucleusBeepFeatureValueVM == null)
                return false;

            var IsSideToUseSetToNucleusBeep = this.IsBimodalSetAsValue();
            comboBoxOptions.Remove(nucleusBeepFeatureValueVM);

            return IsSideToUseSetToNucleusBeep;
        }


        // Gets the Program Beeps Frequency on the side given in the parameter.
        private IMelodyFeature GetBeepsFrequency(List<IMelodyFeature> features)
        {
            // Returns null when the list is null or has no themes feature.
            return features?.FirstOrDefault(x => x.FeatureID == "MelodyPlayer.Themes");
        }

        /// <summary>
        /// Reads both ears' current theme values and reports whether an ear holding Theme3 belongs
        /// to a product with bimodal pairing enabled. It also writes to the session, so calling it
        /// can change what SessionPreferenceAndDeviceSupportBimodal returns afterwards.
        /// </summary>
        private bool IsBimodalThemeSetOnDevice(IFittingAPISessionPropertiesHandler session)
        {
            if (session == null)
                return false;

            bool isNucleusBeepSet = false;
            FeatureValue leftFeatureValue = _Features.GetHiFeatureValue(EarSide.Left, "MelodyPlayer.Themes") as FeatureValue;
            FeatureValue rightFeatureValue = _Features.GetHiFeatureValue(EarSide.Right, "MelodyPlayer.Themes") as FeatureValue;

            var isLeftSideNucleusBeepSet = leftFeatureValue?.FeatureValueId == "Theme3" &&
                session.LeftActiveProduct?.BimodalPairingEnabled == true;

            var isRightSideNucleusBeepSet = rightFeatureValue?.FeatureValueId == "Theme3" &&
                session.RightActiveProduct?.BimodalPairingEnabled == true;

            isNucleusBeepSet = isLeftSideNucleusBeepSet || isRightSideNucleusBeepSet;

            // If either product has the Nucleus Beep theme set, then we need to set the Bimodal Fitting to Enabled
            // to be aligned with the preferences set on the device.
            if (isNucleusBeepSet)
            {
                session.IsBimodalFittingEnabled = true;
            }

            return isNucleusBeepSet;
        }

        /// <summary>
        /// This function is used to determine if the bimodal nucleus beep should be enabled.
        /// </summary>
        private bool ShouldEnableBimodalTheme(bool isBimodalThemeOnDevice)
        {
            // Theme3 is offered only outside binaural sessions, either when the session prefers
            // bimodal fitting with a paired product or when the single connected paired device
            // already has it set.
            return (!_Session.IsBinaural &&
                (SessionPreferenceAndDeviceSupportBimodal() ||
                IsBimodalNucleusBeepSetOnConnectedDevice(isBimodalThemeOnDevice)));
        }

        private bool SessionPreferenceAndDeviceSupportBimodal()
        {
            return _Session.IsBimodalFittingEnabled &&
                   (_Session.RightActiveProduct?.BimodalPairingEnabled == true || _Session.LeftActiveProduct?.BimodalPairingEnabled == true);
        }

        protected virtual bool IsBimodalSetAsValue()
        {
            // Reads the left ear when it has a theme feature and the right ear otherwise. The
            // method is virtual, so a subclass can replace the device lookup.
            EarSide sideToUse = _LeftBeepsFrequency != null ? EarSide.Left : EarSide.Right;
            FeatureValue feature = _Features.GetHiFeatureValue(sideToUse, "MelodyPlayer.Themes") as FeatureValue;

            return (feature?.FeatureValueId ?? string.Empty) == "Theme3";
        }

        private bool IsBimodalNucleusBeepSetOnConnectedDevice(bool isBimodalThemeOnDevice)
        {
            if (_Session.IsBinaural)
                return false;

            // Exactly one active product must be present; with both or neither present the result
            // is false.
            if ((_Session.LeftActiveProduct is null) == (_Session.RightActiveProduct is null))
                return false;
            var connectedProductConnectedSide = _Session.LeftActiveProduct is not null ? _Session.LeftActiveProduct : _Session.RightActiveProduct;

            // An instrument that connection validation reports as fresh never counts as having
            // Theme3 set.
            if (_ConnectionValidation.GetIsFreshInstrument(connectedProductConnectedSide.EarSide, true))
                return false;

            // The product must have bimodal pairing enabled and be in the Connected state, and the
            // devices must report Theme3.
            return (connectedProductConnectedSide.BimodalPairingEnabled == true &&
                connectedProductConnectedSide.State == ActiveProductState.Connected)
                && isBimodalThemeOnDevice;
        }
    }
}
