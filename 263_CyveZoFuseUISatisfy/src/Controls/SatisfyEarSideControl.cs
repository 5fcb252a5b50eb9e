using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.Satisfy.Controls
{
    /// <summary>
    /// Main control of the SatisfyEarSideControl.
    /// </summary>
    public class SatisfyEarSideControl : Control
    {
        /// <summary>
        /// The default style is looked up by this type, so the theme must supply a style keyed to
        /// SatisfyEarSideControl.
        /// </summary>
        static SatisfyEarSideControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SatisfyEarSideControl), new FrameworkPropertyMetadata(typeof(SatisfyEarSideControl)));
        }

        #region Dependency Properties

        /// <summary>
        /// QuestionOuterEllipseStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty QuestionOuterEllipseStyleProperty
            = DependencyProperty.Register("QuestionOuterEllipseStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the QuestionOuterEllipseStyle, which is the outside circle of the on-screen help button.
        /// </summary>
        public Style QuestionOuterEllipseStyle
        {
            // Every style below is registered without default metadata, so it reads null until the
            // template or a setter assigns it.
            get { return (Style)GetValue(QuestionOuterEllipseStyleProperty); }
            set { SetValue(QuestionOuterEllipseStyleProperty, value); }
        }

        /// <summary>
        /// QuestionInnerEllipseStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty QuestionInnerEllipseStyleProperty
            = DependencyProperty.Register("QuestionInnerEllipseStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the QuestionInnerEllipseStyle, which is the inner circle of the on-screen help button.
        /// </summary>
        public Style QuestionInnerEllipseStyle
        {
            // The inner circle sits inside the outer circle set by QuestionOuterEllipseStyle.
            get { return (Style)GetValue(QuestionInnerEllipseStyleProperty); }
            set { SetValue(QuestionInnerEllipseStyleProperty, value); }
        }

        /// <summary>
        /// QuestionPathStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty QuestionPathStyleProperty =
             DependencyProperty.Register("QuestionPathStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the QuestionPathStyle, which is the question mark character of the OnScreenHelpButton.
        /// </summary>
        public Style QuestionPathStyle
        {
            // This draws the question mark on the help button.
            get { return (Style)GetValue(QuestionPathStyleProperty); }
            set { SetValue(QuestionPathStyleProperty, value); }
        }

        /// <summary>
        /// QuestionStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty QuestionStyleProperty =
            DependencyProperty.Register("QuestionStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the QuestionStyle, which is the OnScreenHelpButton as a whole (3 independent controls).
        /// </summary>
        public Style QuestionStyle
        {
            // This applies to the help button as a whole, not to one of its three parts.
            get { return (Style)GetValue(QuestionStyleProperty); }
            set { SetValue(QuestionStyleProperty, value); }
        }

        /// <summary>
        /// NoFeatureAvailableContentControlStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty NoFeatureAvailableContentControlStyleProperty
            = DependencyProperty.Register("NoFeatureAvailableContentControlStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the NoFeatureAvailableContentControlStyle, which is the DataTemplate
        /// associated with TextTemplatePreset.NoFeatureAvailable.
        /// </summary>
        public Style NoFeatureAvailableContentControlStyle
        {
            // This is the template for the no-feature-available text preset.
            get { return (Style)GetValue(NoFeatureAvailableContentControlStyleProperty); }
            set { SetValue(NoFeatureAvailableContentControlStyleProperty, value); }
        }

        /// <summary>
        /// HorizontalStackPanelStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty HorizontalStackPanelStyleProperty =
            DependencyProperty.Register("HorizontalStackPanelStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the HorizontalStackPanelStyle, which is controls the look and feel
        /// of the StackPanel when setting the OrientationPanel in LoadHorizontalStackPanel().
        /// </summary>
        public Style HorizontalStackPanelStyle
        {
            // This is applied to the horizontal StackPanel.
            get { return (Style)GetValue(HorizontalStackPanelStyleProperty); }
            set { SetValue(HorizontalStackPanelStyleProperty, value); }
        }

        /// <summary>
        /// BoldCenteredContentControlStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty BoldCenteredContentControlStyleProperty =
            DependencyProperty.Register("BoldCenteredContentControlStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the BoldCenteredContentControlStyle, which is the DataTemplate
        /// associated with TextTemplatePreset.BoldCentered.
        /// </summary>
        public Style BoldCenteredContentControlStyle
        {
            // This is the template for the bold centered text preset.
            get { return (Style)GetValue(BoldCenteredContentControlStyleProperty); }
            set { SetValue(BoldCenteredContentControlStyleProperty, value); }
        }

        /// <summary>
        /// NormalCenteredContentControlStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty NormalCenteredContentControlStyleProperty =
            DependencyProperty.Register("NormalCenteredContentControlStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the NormalCenteredContentControlStyle, which is the DataTemplate
        /// associated with TextTemplatePreset.NormalCentered.
        /// </summary>
        public Style NormalCenteredContentControlStyle
        {
            // This is the template for the normal centered text preset.
            get { return (Style)GetValue(NormalCenteredContentControlStyleProperty); }
            set { SetValue(NormalCenteredContentControlStyleProperty, value); }
        }

        /// <summary>
        /// InProgressContentControlStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty InProgressContentControlStyleProperty =
            DependencyProperty.Register("InProgressContentControlStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the InProgressContentControlStyle, which is the DataTemplate
        /// associated with TextTemplatePreset.InProgress.
        /// </summary>
        public Style InProgressContentControlStyle
        {
            // This is the template for the in-progress text preset.
            get { return (Style)GetValue(InProgressContentControlStyleProperty); }
            set { SetValue(InProgressContentControlStyleProperty, value); }
        }

        /// <summary>
        /// TurnOffSatisfyStackPanelStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty TurnOffSatisfyStackPanelStyleProperty =
            DependencyProperty.Register("TurnOffSatisfyStackPanelStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the TurnOffSatisfyStackPanelStyle, which is the DataTemplate
        /// associated with the entire TurnOffSatisfy group (StackPanel) when skin = SatisfySkinType.TurnOffSatisfy.
        /// </summary>
        public Style TurnOffSatisfyStackPanelStyle
        {
            // This only shows when the skin is the turn-off skin.
            get { return (Style)GetValue(TurnOffSatisfyStackPanelStyleProperty); }
            set { SetValue(TurnOffSatisfyStackPanelStyleProperty, value); }
        }

        /// <summary>
        /// RadioButtonsGridStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty RadioButtonsGridStyleProperty =
            DependencyProperty.Register("RadioButtonsGridStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the RadioButtonsGridStyle, which is the DataTemplate
        /// associated with the Grid which houses the On/Off RadioButton container.
        /// </summary>
        public Style RadioButtonsGridStyle
        {
            // This is the grid that holds the On/Off radio button container.
            get { return (Style)GetValue(RadioButtonsGridStyleProperty); }
            set { SetValue(RadioButtonsGridStyleProperty, value); }
        }

        /// <summary>
        /// RadioButtonContainerStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty RadioButtonContainerStyleProperty =
            DependencyProperty.Register("RadioButtonContainerStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the RadioButtonContainerStyle, which is the DataTemplate
        /// associated with the "On/Off" RadioButton container.
        /// </summary>
        public Style RadioButtonContainerStyle
        {
            // This is the container around the On/Off radio buttons.
            get { return (Style)GetValue(RadioButtonContainerStyleProperty); }
            set { SetValue(RadioButtonContainerStyleProperty, value); }
        }

        /// <summary>
        /// RadioButtonsStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty RadioButtonsStyleProperty =
            DependencyProperty.Register("RadioButtonsStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the RadioButtonsStyle, which is the DataTemplate
        /// associated with the "On/Off" RadioButtons.
        /// </summary>
        public Style RadioButtonsStyle
        {
            // This is applied to the On/Off radio buttons themselves.
            get { return (Style)GetValue(RadioButtonsStyleProperty); }
            set { SetValue(RadioButtonsStyleProperty, value); }
        }

        /// <summary>
        /// GroupBoxHeaderStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty GroupBoxHeaderStyleProperty =
            DependencyProperty.Register("GroupBoxHeaderStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the GroupBoxHeaderStyle.
        /// </summary>
        public Style GroupBoxHeaderStyle
        {
            // This is the group box header style. It has no default value.
            get { return (Style)GetValue(GroupBoxHeaderStyleProperty); }
            set { SetValue(GroupBoxHeaderStyleProperty, value); }
        }

        /// <summary>
        /// PreserveFineTunerCheckBoxStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty PreserveFineTunerCheckBoxStyleProperty =
            DependencyProperty.Register("PreserveFineTunerCheckBoxStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the PreserveFineTunerCheckBoxStyle, which is the DataTemplate
        /// associated with the PreserveFineTuner CheckBox.
        /// </summary>
        public Style PreserveFineTunerCheckBoxStyle
        {
            // This is applied to the preserve-fine-tuner check box.
            get { return (Style)GetValue(PreserveFineTunerCheckBoxStyleProperty); }
            set { SetValue(PreserveFineTunerCheckBoxStyleProperty, value); }
        }

        /// <summary>
        /// SetGainSettingsContentControlStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SetGainSettingsContentControlStyleProperty =
            DependencyProperty.Register("SetGainSettingsContentControlStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the SetGainSettingsContentControlStyle, which is the DataTemplate
        /// associated with the several fitting settings that are only captured/shown if skin is SatisfySkinType.SetGainSettingTab.
        /// </summary>
        public Style SetGainSettingsContentControlStyle
        {
            // These settings only show under the set-gain settings skin.
            get { return (Style)GetValue(SetGainSettingsContentControlStyleProperty); }
            set { SetValue(SetGainSettingsContentControlStyleProperty, value); }
        }

        /// <summary>
        /// DurationContentControlStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DurationContentControlStyleProperty =
            DependencyProperty.Register("DurationContentControlStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the DurationContentControlStyle, which is the DataTemplate
        /// associated with the "Duration" label.
        /// </summary>
        public Style DurationContentControlStyle
        {
            // This is the label beside the duration combo box.
            get { return (Style)GetValue(DurationContentControlStyleProperty); }
            set { SetValue(DurationContentControlStyleProperty, value); }
        }

        /// <summary>
        /// DurationComboBoxStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty DurationComboBoxStyleProperty =
            DependencyProperty.Register("DurationComboBoxStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the DurationComboBoxStyle, which is the DataTemplate
        /// associated with the setting values for the Duration Combobox.
        /// </summary>
        public Style DurationComboBoxStyle
        {
            // This is applied to the combo box that lists the duration options.
            get { return (Style)GetValue(DurationComboBoxStyleProperty); }
            set { SetValue(DurationComboBoxStyleProperty, value); }
        }

        /// <summary>
        /// AverageDailyWearContentControlStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty AverageDailyWearContentControlStyleProperty =
            DependencyProperty.Register("AverageDailyWearContentControlStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the AverageDailyWearContentControlStyle, which is the DataTemplate
        /// associated with the "Average Daily Wear" label.
        /// </summary>
        public Style AverageDailyWearContentControlStyle
        {
            // This is the label beside the average daily wear combo box.
            get { return (Style)GetValue(AverageDailyWearContentControlStyleProperty); }
            set { SetValue(AverageDailyWearContentControlStyleProperty, value); }
        }

        /// <summary>
        /// AverageDailyWearComboBoxStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty AverageDailyWearComboBoxStyleProperty =
            DependencyProperty.Register("AverageDailyWearComboBoxStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the AverageDailyWearComboBoxStyle, which is the DataTemplate
        /// associated with the setting values for the Average Daily Wear Combobox.
        /// </summary>
        public Style AverageDailyWearComboBoxStyle
        {
            // This is applied to the combo box that lists the daily wear options.
            get { return (Style)GetValue(AverageDailyWearComboBoxStyleProperty); }
            set { SetValue(AverageDailyWearComboBoxStyleProperty, value); }
        }

        /// <summary>
        /// MainSettingsLineStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty MainSettingsLineStyleProperty =
            DependencyProperty.Register("MainSettingsLineStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the MainSettingsLineStyle, which is the DataTemplate
        /// associated with the line UI separator at the bottom of each earside.
        /// </summary>
        public Style MainSettingsLineStyle
        {
            // This is the separator line at the bottom of each ear side.
            get { return (Style)GetValue(MainSettingsLineStyleProperty); }
            set { SetValue(MainSettingsLineStyleProperty, value); }
        }

        /// <summary>
        /// TurnOffComboboxStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty TurnOffComboboxStyleProperty =
            DependencyProperty.Register("TurnOffComboboxStyle", typeof(Style), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the TurnOffComboboxStyle, which is the DataTemplate
        /// associated with the setting values for the Turn Off combobox.
        /// </summary>
        public Style TurnOffComboboxStyle
        {
            // This is applied to the combo box that lists the turn-off options.
            get { return (Style)GetValue(TurnOffComboboxStyleProperty); }
            set { SetValue(TurnOffComboboxStyleProperty, value); }
        }

        /// <summary>
        /// QuestionImageProperty DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty QuestionImageProperty =
            DependencyProperty.Register("QuestionImage", typeof(ContentControl), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the QuestionImage, which is the image for the OnScreenHelpButton.
        /// </summary>
        public ContentControl QuestionImage
        {
            // This property holds a ContentControl rather than a Style, so the help image is
            // supplied as an element.
            get { return (ContentControl)GetValue(QuestionImageProperty); }
            set { SetValue(QuestionImageProperty, value); }
        }

        /// <summary>
        /// RightDirectionArrowImage DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty RightDirectionArrowImageProperty =
            DependencyProperty.Register("RightDirectionArrowImage", typeof(ContentControl), typeof(SatisfyEarSideControl));
        /// <summary>
        /// Gets or sets the RightDirectionArrowImage, which is the image associated with
        /// indicating a direction to the right for certain text blocks.
        /// </summary>
        public ContentControl RightDirectionArrowImage
        {
            // This arrow image is also a ContentControl. A single element instance can only have
            // one visual parent at a time.
            get { return (ContentControl)GetValue(RightDirectionArrowImageProperty); }
            set { SetValue(RightDirectionArrowImageProperty, value); }
        }

        #endregion
    }
}
