/*
 * Defines a WPF control that holds no template or logic of its own and exposes fifteen Style-typed
 * dependency properties: one for the outer border, one for navigation, and one each for the
 * connection, disconnect, progress, AutoREM, save and transfer sub-controls. Its static
 * constructor makes WPF look up the control's default style by this type. A template or style
 * applied to the control can bind to these properties to style its parts. Every value travels
 * through the dependency property system rather than through fields.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Controls;
using CyveZo.Fuse.UI.ExpressFit.ViewModels;

namespace CyveZo.Fuse.UI.ExpressFit.Controls
{
	/// <summary>
	/// Derives from Control rather than from a content or panel type, so its whole visual tree
	/// comes from the template that its default or explicit style supplies.
	/// </summary>
	public class ExpressFitControl : Control
	{
		#region Fields
		/// <summary>
		/// Each registration below gives only a name, a property type and an owner type, with no
		/// metadata. Each value therefore defaults to null and has no change callback and no
		/// validation. By convention the registered name matches the wrapper property's name, so
		/// XAML and bindings can find it.
		/// </summary>
		public static readonly DependencyProperty 
		WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(ExpressFitControl));

        public static readonly DependencyProperty
        NavigationStyleProperty = DependencyProperty.Register("NavigationStyle", typeof(Style), typeof(ExpressFitControl));

        public static readonly DependencyProperty
        ConnectionTypeControlStyleProperty = DependencyProperty.Register("ConnectionTypeControlStyle", typeof(Style), typeof(ExpressFitControl));
		
        public static readonly DependencyProperty
		ConnectionControlStyleProperty = DependencyProperty.Register("ConnectionControlStyle", typeof(Style), typeof(ExpressFitControl));

		public static readonly DependencyProperty
		ConnectionDFSControlStyleProperty = DependencyProperty.Register("ConnectionDFSControlStyle", typeof(Style), typeof(ExpressFitControl));

        public static readonly DependencyProperty
        ConnectionDirectionalityControlStyleProperty = DependencyProperty.Register("ConnectionDirectionalityControlStyle", typeof(Style), typeof(ExpressFitControl));

        public static readonly DependencyProperty
        ConnectionValidatePinCodeControlStyleProperty = DependencyProperty.Register("ConnectionValidatePinCodeControlStyle", typeof(Style), typeof(ExpressFitControl));
        
        public static readonly DependencyProperty
        ConnectionCompressionSelectionControlStyleProperty = DependencyProperty.Register("ConnectionCompressionSelectionControlStyle", typeof(Style), typeof(ExpressFitControl));

		public static readonly DependencyProperty
		ConnectionWarningControlStyleProperty = DependencyProperty.Register("ConnectionWarningControlStyle", typeof(Style), typeof(ExpressFitControl));

        public static readonly DependencyProperty
        ConnectionWirelessControlStyleProperty = DependencyProperty.Register("ConnectionWirelessControlStyle", typeof(Style), typeof(ExpressFitControl));

		public static readonly DependencyProperty
		DisconnectControlStyleProperty = DependencyProperty.Register("DisconnectControlStyle", typeof(Style), typeof(ExpressFitControl));

		public static readonly DependencyProperty 
		ProgressControlStyleProperty = DependencyProperty.Register("ProgressControlStyle", typeof(Style), typeof(ExpressFitControl));

		public static readonly DependencyProperty 
		AutoREMControlStyleProperty = DependencyProperty.Register("AutoREMControlStyle", typeof(Style), typeof(ExpressFitControl));

        public static readonly DependencyProperty
        SaveControlStyleProperty = DependencyProperty.Register("SaveControlStyle", typeof(Style), typeof(ExpressFitControl));

        public static readonly DependencyProperty
        TransferControlStyleProperty = DependencyProperty.Register("TransferControlStyle", typeof(Style), typeof(ExpressFitControl));


        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue. The WPF XAML loader, styles
        /// and bindings set the dependency property directly, so any extra logic placed in these
        /// accessors would be skipped on those paths.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        public Style NavigationStyle
        {
            get { return (Style)GetValue(NavigationStyleProperty); }
            set { SetValue(NavigationStyleProperty, value); }
        }

        public Style ConnectionTypeControlStyle
        {
            get { return (Style)GetValue(ConnectionTypeControlStyleProperty); }
            set { SetValue(ConnectionTypeControlStyleProperty, value); }
        }

        public Style ConnectionControlStyle
        {
            get { return (Style)GetValue(ConnectionControlStyleProperty); }
            set { SetValue(ConnectionControlStyleProperty, value); }
        }

        public Style ConnectionDFSControlStyle
        {
            get { return (Style)GetValue(ConnectionDFSControlStyleProperty); }
            set { SetValue(ConnectionDFSControlStyleProperty, value); }
        }

        public Style ConnectionDirectionalityControlStyle
        {
            get { return (Style)GetValue(ConnectionDirectionalityControlStyleProperty); }
            set { SetValue(ConnectionDirectionalityControlStyleProperty, value); }
        }

        public Style ConnectionValidatePinCodeControlStyle
        {
            get { return (Style)GetValue(ConnectionValidatePinCodeControlStyleProperty); }
            set { SetValue(ConnectionValidatePinCodeControlStyleProperty, value); }
        }

        public Style ConnectionCompressionSelectionControlStyle
        {
            get { return (Style)GetValue(ConnectionCompressionSelectionControlStyleProperty); }
            set { SetValue(ConnectionCompressionSelectionControlStyleProperty, value); }
        }

        public Style ConnectionWarningControlStyle
        {
            get { return (Style)GetValue(ConnectionWarningControlStyleProperty); }
            set { SetValue(ConnectionWarningControlStyleProperty, value); }
        }

        public Style ConnectionWirelessControlStyle
        {
            get { return (Style)GetValue(ConnectionWirelessControlStyleProperty); }
            set { SetValue(ConnectionWirelessControlStyleProperty, value); }
        }

        public Style DisconnectControlStyle
        {
            get { return (Style)GetValue(DisconnectControlStyleProperty); }
            set { SetValue(DisconnectControlStyleProperty, value); }
        }

        public Style ProgressControlStyle
        {
            get { return (Style)GetValue(ProgressControlStyleProperty); }
            set { SetValue(ProgressControlStyleProperty, value); }
        }

        public Style AutoREMControlStyle
        {
            get { return (Style)GetValue(AutoREMControlStyleProperty); }
            set { SetValue(AutoREMControlStyleProperty, value); }
        }

        public Style SaveControlStyle
        {
            get { return (Style)GetValue(SaveControlStyleProperty); }
            set { SetValue(SaveControlStyleProperty, value); }
        }

        public Style TransferControlStyle
        {
            get { return (Style)GetValue(TransferControlStyleProperty); }
            set { SetValue(TransferControlStyleProperty, value); }
        }

		#endregion

		#region Constructor

		/// <summary>
		/// Runs once per AppDomain, before the type is first used, so the metadata override is in
		/// place before any instance looks up its style.
		/// </summary>
		static ExpressFitControl()
		{
            // Overriding DefaultStyleKey's metadata with this type makes WPF search theme
            // resources for a style keyed by typeof(ExpressFitControl). Without it, the lookup
            // would not use this type's key and this control's template would not be applied by
            // default.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExpressFitControl), new FrameworkPropertyMetadata(typeof(ExpressFitControl)));
		}

		#endregion
	}
}
