/*
 * Shows a rounded dialog that asks the user how to connect, exposing its message, caption, image,
 * connect label and wired-only flag as dependency properties for the XAML to bind. Assigning
 * DisplayedActions builds button wrappers for the chosen options through ButtonBuilder and appends
 * them to the Buttons collection. OnClick expects the clicked Button's Tag to name a
 * MessageBoxButtonOptions value, stores it in SelectedAction and sets DialogResult. Callers read
 * SelectedAction after the dialog returns, since DialogResult alone only tells OK from everything
 * else.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for ConnectPromptWindow.xaml
    /// </summary>
    public partial class ConnectPromptWindow : RoundedDialog
    {
        private IStringServiceManager _StringService;
        /// <summary>
        /// The parameterless constructor takes the string service from the ConfigMan singleton and
        /// runs the checked constructor below.
        /// </summary>
        public ConnectPromptWindow() : this(ConfigMan.Instance.StrServiceManager)
        {
        }

        /// <summary>
        /// Readonly, so the collection instance never changes and bindings to Buttons keep seeing
        /// the same object while wrappers are appended.
        /// </summary>
        private readonly ObservableCollection<ButtonWrapper> _Buttons = new ObservableCollection<ButtonWrapper>();

        private MessageBoxButtonOptions _DisplayedActions;


        public ConnectPromptWindow(IStringServiceManager stringService)
        {
            // A null service is rejected before InitializeComponent, so no UI is built for the
            // dialog in that case.
            if (stringService == null)
            {
                throw new ArgumentNullException("stringService", "String Manager cannot be null");
            }

            _StringService = stringService;
            InitializeComponent();
        }

        public ObjectName Message
        {
            get { return (ObjectName)this.GetValue(MessageProperty); }
            set { base.SetValue(MessageProperty, value); }
        }

        public ControlTemplate Image
        {
            get { return (ControlTemplate)this.GetValue(ImageProperty); }
            set { base.SetValue(ImageProperty, value); }
        }

		/// <summary>
		/// Use the SelectedAction Enum to get the response from the dialog
		/// </summary>
		public MessageBoxButtonOptions SelectedAction { get; private set; }

        public ObservableCollection<ButtonWrapper> Buttons
        {
            get { return _Buttons; }
        }
		/// <summary>
		/// This property allows setting which buttons you want to display on the dialog box
		/// </summary>
		public MessageBoxButtonOptions DisplayedActions
		{
			get { return _DisplayedActions; }
			set
			{
				_DisplayedActions = value;
				// Each assignment calls AddButtonsToWindow, which appends without clearing, so
				// assigning twice leaves both sets of wrappers in Buttons.
				AddButtonsToWindow();
			}
		}

        public ObjectName Caption
        {
            get { return (ObjectName)this.GetValue(CaptionProperty); }
            set { base.SetValue(CaptionProperty, value); }
        }

        public ObjectName LabelConnect
        {
            // Read with as rather than a cast, so a stored value of another type yields null
            // instead of throwing.
            get { return this.GetValue(LabelConnectProperty) as ObjectName; }
            set { base.SetValue(LabelConnectProperty, value); }
        }

        public bool WiredDevicesOnly
        {
            get { return (bool)GetValue(WiredDevicesOnlyProperty); }
            set { base.SetValue(WiredDevicesOnlyProperty, value); }
        }

        /// <summary>
        /// Holds the string ID looked up through the string service for the default connect label.
        /// </summary>
        static class LocalStrings
        {
            public const string ConnectUsingHeader = "3779";
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
          "Message", typeof(ObjectName), typeof(ConnectPromptWindow), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
          "Image", typeof(ControlTemplate), typeof(ConnectPromptWindow), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
          "Caption", typeof(ObjectName), typeof(ConnectPromptWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// The default label is fetched once, when the type's static fields initialize, so
        /// ConfigMan's string service must be ready before ConnectPromptWindow is first used; every
        /// instance shares that one default object, and later string changes do not alter it.
        /// </summary>
        public static readonly DependencyProperty LabelConnectProperty = DependencyProperty.Register(
          "LabelConnect", typeof(ObjectName), typeof(ConnectPromptWindow), new PropertyMetadata(ConfigMan.Instance.StrServiceManager.GetString(LocalStrings.ConnectUsingHeader)));

        public static readonly DependencyProperty WiredDevicesOnlyProperty = DependencyProperty.Register(
          "WiredDevicesOnly", typeof(bool), typeof(ConnectPromptWindow), new UIPropertyMetadata(false));

        private void OnClick(object sender, RoutedEventArgs e)
        {
            // Clicks from anything but a Button, or from a Button without a Tag, are ignored and
            // leave SelectedAction unchanged.
            Button objButton = sender as Button;
            if (objButton == null)
            {
                return;
            }

            if (objButton.Tag == null)
            {
                return;
            }

            try
            {
                // Enum.Parse accepts the Tag text as a member name or numeric value of
                // MessageBoxButtonOptions; any other text raises ArgumentException.
                this.SelectedAction = (MessageBoxButtonOptions)
                    Enum.Parse(typeof(MessageBoxButtonOptions), objButton.Tag.ToString());

                // Only OK gives a true DialogResult; every other choice closes with false, so
                // callers must read SelectedAction to tell them apart.
                base.DialogResult = this.SelectedAction == MessageBoxButtonOptions.OK;
            }
            catch (ArgumentException ae)
            {
                // The parse failure is reported through ExceptionHandler and then rethrown, so
                // DialogResult is not set on that path.
                ExceptionHandler.HandleException(ae);
                throw;
            }
        }

        private void AddButtonsToWindow()
        {
            ButtonBuilder builder = new ButtonBuilder();
            // BuildButtons receives the current DisplayedActions and null; the returned wrappers
            // are added one at a time so the observable collection raises an add notification for
            // each.
            IList<ButtonWrapper> buttons = builder.BuildButtons(this.DisplayedActions, null);

            foreach (ButtonWrapper button in buttons)
            {
                Buttons.Add(button);
            }
        }

        private void messageBoxWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
