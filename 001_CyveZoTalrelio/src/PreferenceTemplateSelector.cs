using CyveZo.Fuse.DomainSupport;
using System.Windows;
using System.Windows.Controls;
using Common = CyveZo.Fuse.Common;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// Returns a data template for a given type of preference
	/// </summary>
    public class PreferenceTemplateSelector : DataTemplateSelector
    {
        #region Properties	
		/// <summary>
		/// Gets or sets the default template to use when no matching template is found
		/// </summary>
		public DataTemplate DefaultEnumTemplate { get ; set ; }
        /// <summary>
        /// Gets or sets the default string template to use when no matching template is found
        /// </summary>
        public DataTemplate DefaultStringTemplate { get; set; }
        /// <summary>
        /// Gets or sets the default number template to use when no matching template is found
        /// </summary>
        public DataTemplate DefaultNumberTemplate { get; set; }
        /// <summary>
        /// Gets or sets the default bool template to use when no matching template is found
        /// </summary>
        public DataTemplate DefaultBoolTemplate { get; set; }
        /// <summary>
        /// Gets or sets the default hidden template to use when no matching template is found.
        /// This template hides the item.
        /// </summary>
        public DataTemplate DefaultHiddenTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template to use for the start screen preference with UI button
        /// </summary>
        public DataTemplate EnumWithButtonTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template to use for the target rule with FM options button
        /// </summary>
        public DataTemplate EnumWithOptionButtonTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template for start-up screen preferences
        /// </summary>
        public DataTemplate EnumRadioButtonTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template for start-up screen preferences -- extended
        /// </summary>
        public DataTemplate EnumRadioButtonExtendedTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template for desired maximum # of programs
        /// </summary>
        public DataTemplate EnumWithBoldLabelTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template for frequent environment
        /// </summary>
        public DataTemplate EnumFrequentEnvTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template for string multiline templates
        /// </summary>
        public DataTemplate StringMultiLineTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template for browsing a string template (single line)
        /// </summary>
        public DataTemplate StringBrowseTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template for multiline string templates
        /// </summary>
        public DataTemplate MultilineRestrictedLengthTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template for single line string templates with restricted length
        /// </summary>
        public DataTemplate SingleLineRestrictedLengthTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template for the UsePLTemplate
        /// </summary>
        public DataTemplate BoolUsePLTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template for the BoolEnableWebUpdatesTemplate
        /// </summary>
        public DataTemplate BoolEnableWebUpdatesTemplate { get; set; }
        /// <summary>
        /// Gets or sets the template for the BoolUsePinCodeTemplate
        /// </summary>
        public DataTemplate BoolUsePinCodeTemplate { get; set; }
		/// <summary>
		/// Gets or sets the template for PreferFitting selection
		/// </summary>
		public DataTemplate EnumPreferFittingTemplate { get; set; }
        #endregion

        /// <summary>
        /// The item must be a Preference; any other item gives a null pref and no template is
        /// returned.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var pref = item as Preference;
            if(pref == null)
            {
                return null;
            }
            // Each case casts to the matching subclass; if the object is not of that subclass, the
            // overload gets null and returns null, so no template is used.
            switch(pref.Type)
            {
                case Common.PreferenceDataType.BOOL:
                    return GetTemplate(pref as PreferenceBool);
                case Common.PreferenceDataType.ENUM:
                    return GetTemplate(pref as PreferenceEnum);
                case Common.PreferenceDataType.INT:
                    return GetTemplate(pref as PreferenceNumber);
                case Common.PreferenceDataType.STRING:
                    return GetTemplate(pref as PreferenceString);
                default:
                    // Unknown preference types get no template.
                    return null;
            }
        }
        private DataTemplate GetTemplate(PreferenceBool pref)
        {
            if(pref == null)
            {
                return null;
            }
            // IDs match by exact, case-sensitive string; an unlisted ID falls to the default bool
            // template.
            switch(pref.ID)
            {
                case "UsePLCode":
                    return BoolUsePLTemplate;
                case "EnableWebUpdates":
                    return BoolEnableWebUpdatesTemplate;
                case "UpdatesCheckOnSchedule":
                case "UpdatesDownloadAutomatically":
                    // These schedule flags stay in the model but are not shown.
                    return DefaultHiddenTemplate;
                case "UsePinCode":
                    return BoolUsePinCodeTemplate;
                default:
                    return DefaultBoolTemplate;
            }
        }
        private DataTemplate GetTemplate(PreferenceNumber pref)
        {
            if(pref == null)
            {
                return null;
            }
            switch(pref.ID)
            {
                case "PinCode":
                case "PLCode":
                    // Code values are kept out of the editor; they use the hidden template.
                    return DefaultHiddenTemplate;
                default:
                    return DefaultNumberTemplate;
            }
        }
        private DataTemplate GetTemplate(PreferenceEnum pref)
        {
            if(pref == null)
            {
                return null;
            }
            // Each ID listed here overrides the default enum template; keep them in line with the
            // preference IDs defined in the model.
            switch(pref.ID)
            {
                case "StartScrn_NewFitting":
                case "StartScrn_FineTune":
                    return EnumRadioButtonTemplate;          
                case "CommDevices":
                    return EnumWithButtonTemplate;
                case "TargetRule":
                    return EnumWithOptionButtonTemplate;
                case "UpdatesFrequency":
                    // The update frequency and PIN code period are not shown, like the other
                    // update and code settings.
                    return DefaultHiddenTemplate;
                case "PreferFitting":
                    return EnumPreferFittingTemplate;
                // The four program count preferences share the bold label template.
                case "P1":
                case "P2":
                case "P3":
                case "P4":
                    return EnumWithBoldLabelTemplate;
                case "FrequentEnvironments1":
                case "FrequentEnvironments2":
                case "FrequentEnvironments3":
                case "FrequentEnvironments4":
                    return EnumFrequentEnvTemplate;
				case "PinCodePeriod":
					return DefaultHiddenTemplate;
                default:
                        return DefaultEnumTemplate;
            }
        }
        private DataTemplate GetTemplate(PreferenceString pref)
        {
            if(pref == null)
            {
                return null;
            }
            // Clinic fields get length-limited or browse editors; any other string uses the plain
            // string template.
            switch(pref.ID)
            {
                // The address uses the multiline editor; name and phone use single-line editors.
                case "ClinicAddress":
                    return MultilineRestrictedLengthTemplate;
                case "ClinicName":
                case "ClinicPhone":
                    return SingleLineRestrictedLengthTemplate;
                case "ClinicLogo":
                    return StringBrowseTemplate;
                default:
                    return DefaultStringTemplate;
            }
        }
    }
}
