using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.Satisfy.Controls
{
    /// <summary>
    /// Main control of the SatisfyMainControl.
    /// </summary>
    public class SatisfyMainControl : Control
    {
        static SatisfyMainControl()
        {
            // The default style is looked up by this type, so the theme must supply a style keyed
            // to SatisfyMainControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SatisfyMainControl), new FrameworkPropertyMetadata(typeof(SatisfyMainControl)));
        }

        #region Dependency Properties

        /// <summary>
        /// WindowContentsBorderStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty
            = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(SatisfyMainControl));
        /// <summary>
        /// Gets or sets the WindowContentsBorderStyle, which is the mind Border that encompasses several windows in AppViews in StartupNavigator.xaml and SatisfyMainWindow.xaml xaml.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            // No default is registered, so the value stays null until the template or a setter
            // assigns it.
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        /// <summary>
        /// ControlButtonsStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ControlButtonsStyleProperty
            = DependencyProperty.Register("ControlButtonsStyle", typeof(Style), typeof(SatisfyMainControl));
        /// <summary>
        /// Gets or sets the ControlButtonsStyle, which is the StackPanel that houses the next buttons at the bottom of the SatisfyMainWindow().
        /// </summary>
        public Style ControlButtonsStyle
        {
            // This is the StackPanel that holds the next buttons at the bottom of the main window.
            get { return (Style)GetValue(ControlButtonsStyleProperty); }
            set { SetValue(ControlButtonsStyleProperty, value); }
        }

        /// <summary>
        /// ControlPanelStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ControlPanelStyleProperty
            = DependencyProperty.Register("ControlPanelStyle", typeof(Style), typeof(SatisfyMainControl));
        /// <summary>
        /// Gets or sets the ControlPanelStyle, which controlsthe StackPanel housing the bottom UserControls in
        /// SatisfySettingsWindow.xaml.
        /// </summary>
        public Style ControlPanelStyle
        {
            // This is the panel that holds the bottom user controls in the settings window.
            get { return (Style)GetValue(ControlPanelStyleProperty); }
            set { SetValue(ControlPanelStyleProperty, value); }
        }

        /// <summary>
        /// InfoPopupStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty InfoPopupStyleProperty
            = DependencyProperty.Register("InfoPopupStyle", typeof(Style), typeof(SatisfyMainControl));
        /// <summary>
        /// Gets or sets the InfoPopupStyle, which is the popup window containing information for the user.
        /// </summary>
        public Style InfoPopupStyle
        {
            // This is the info popup. Its grid and text have separate styles below.
            get { return (Style)GetValue(InfoPopupStyleProperty); }
            set { SetValue(InfoPopupStyleProperty, value); }
        }

        /// <summary>
        /// InfoPopupGridStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty InfoPopupGridStyleProperty =
            DependencyProperty.Register("InfoPopupGridStyle", typeof(Style), typeof(SatisfyMainControl));
        /// <summary>
        /// Gets or sets the InfoPopupGridStyle, which is the grid that houses the info popup content.
        /// </summary>
        public Style InfoPopupGridStyle
        {
            // This is the grid inside the info popup, styled separately from the popup itself.
            get { return (Style)GetValue(InfoPopupGridStyleProperty); }
            set { SetValue(InfoPopupGridStyleProperty, value); }
        }

        /// <summary>
        /// InfoPopupTextStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty InfoPopupTextStyleProperty =
            DependencyProperty.Register("InfoPopupTextStyle", typeof(Style), typeof(SatisfyMainControl));
        /// <summary>
        /// Gets or sets the InfoPopupTextStyle, which is the text within the info popup.
        /// </summary>
        public Style InfoPopupTextStyle
        {
            // This is the text inside the info popup.
            get { return (Style)GetValue(InfoPopupTextStyleProperty); }
            set { SetValue(InfoPopupTextStyleProperty, value); }
        }

        /// <summary>
        /// BottomDockPanelStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty BottomDockPanelStyleProperty =
            DependencyProperty.Register("BottomDockPanelStyle", typeof(Style), typeof(SatisfyMainControl));
        /// <summary>
        /// Gets or sets the BottomDockPanelStyle, which is the dock panel that houses the window control buttons
        /// at the bottom of the SatisfyMainWindow().
        /// </summary>
        public Style BottomDockPanelStyle
        {
            // This is the dock panel that holds the window control buttons.
            get { return (Style)GetValue(BottomDockPanelStyleProperty); }
            set { SetValue(BottomDockPanelStyleProperty, value); }
        }

        /// <summary>
        /// SyncCheckBoxStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty SyncCheckBoxStyleProperty =
            DependencyProperty.Register("SyncCheckBoxStyle", typeof(Style), typeof(SatisfyMainControl));
        /// <summary>
        /// Gets or sets the SyncCheckBoxStyle, which controls the appearance of the SyncCheckBox content.
        /// </summary>
        public Style SyncCheckBoxStyle
        {
            // This controls how the sync check box content looks.
            get { return (Style)GetValue(SyncCheckBoxStyleProperty); }
            set { SetValue(SyncCheckBoxStyleProperty, value); }
        }

        /// <summary>
        /// UILinkButtonStyle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty UILinkButtonStyleProperty =
            DependencyProperty.Register("UILinkButtonStyle", typeof(Style), typeof(SatisfyMainControl));
        /// <summary>
        /// Gets or sets the UILinkButtonStyle.
        /// </summary>
        public Style UILinkButtonStyle
        {
            // This is the link button style. It has no default value.
            get { return (Style)GetValue(UILinkButtonStyleProperty); }
            set { SetValue(UILinkButtonStyleProperty, value); }
        }

        #endregion
    }
}
