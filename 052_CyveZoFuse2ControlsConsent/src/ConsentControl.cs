/*
 * Hosts a consent workflow: Load puts the control into Loading mode, asks the data provider to
 * download the consent, then reads ConsentModel and either shows a Wizard or a SinglePageConsent
 * built around this control, or switches to Faulted. Email, first name and last name are validated
 * through IDataErrorInfo using the localization provider's messages. Mode and the other inputs are
 * dependency properties, while Content is a plain property that raises PropertyChanged itself.
 * Dispose sets a flag that stops a pending Load from changing state and disposes the current
 * content.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyveZo.Fuse3.Shared.Common;
using Prism.Commands;

namespace CyveZo.Fuse2.Controls.Consent
{
    public class ConsentControl : Control, INotifyPropertyChanged, IDataErrorInfo, IDisposable
    {
        #region Properties and related stuff

        /// <summary>
        /// Backing field for Content. It holds whichever view Load created last.
        /// </summary>
        object _Content;
        public object Content
        {
            get
            {
                return _Content;
            }
            set
            {
                _Content = value;
                OnPropertyChanged();
            }
        }

        public static readonly DependencyProperty ModeProperty =
        DependencyProperty.Register("Mode", typeof(ConsentMode), typeof(ConsentControl));

        public ConsentMode Mode
        {
            get { return (ConsentMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// Wraps Load in a DelegateCommand. The async lambda starts Load, but the command does not
        /// wait for it to finish.
        /// </summary>
        public ICommand ReloadCommand { get; set; }

        /// <summary>
        /// Calls CloseConsent on the data provider. It does nothing while DataProvider is null.
        /// </summary>
        public ICommand CancelCommand { get; set; }

        public static readonly DependencyProperty DataProviderProperty = DependencyProperty.Register("DataProvider", typeof(IConsentDataProvider), typeof(ConsentControl), new PropertyMetadata(null));

        public IConsentDataProvider DataProvider
        {
            get
            {
                return (IConsentDataProvider)GetValue(DataProviderProperty);
            }
            set
            {
                SetValue(DataProviderProperty, value);
            }
        }

        public static readonly DependencyProperty LocalizationProviderProperty = DependencyProperty.Register("LocalizationProvider", typeof(IConsentLocalizationProvider), typeof(ConsentControl), new PropertyMetadata(null));

        public IConsentLocalizationProvider LocalizationProvider
        {
            get
            {
                return (IConsentLocalizationProvider)GetValue(LocalizationProviderProperty);
            }
            set
            {
                SetValue(LocalizationProviderProperty, value);
            }
        }

        public static readonly DependencyProperty ConsentModelProperty = DependencyProperty.Register("ConsentModel", typeof(ConsentResultModel), typeof(ConsentControl), new PropertyMetadata(null));

        public ConsentResultModel ConsentModel
        {
            get
            {
                return (ConsentResultModel)GetValue(ConsentModelProperty);
            }
            set
            {
                SetValue(ConsentModelProperty, value);
            }
        }

        /// <summary>
        /// The callback raises INotifyPropertyChanged for Email, so listeners also see changes made
        /// through SetValue or bindings. FirstName and LastName repeat this pattern.
        /// </summary>
        public static readonly DependencyProperty EmailProperty = DependencyProperty.Register("Email", typeof(string), typeof(ConsentControl), new PropertyMetadata { PropertyChangedCallback = (obj, e) => (obj as ConsentControl)?.OnPropertyChanged("Email") });

        public string Email
        {
            get
            {
                return (string)GetValue(EmailProperty);
            }
            set
            {
                SetValue(EmailProperty, value);
            }
        }

        public static readonly DependencyProperty FirstNameProperty = DependencyProperty.Register("FirstName", typeof(string), typeof(ConsentControl), new PropertyMetadata { PropertyChangedCallback = (obj, e) => (obj as ConsentControl)?.OnPropertyChanged("FirstName") });

        public string FirstName
        {
            get
            {
                return (string)GetValue(FirstNameProperty);
            }
            set
            {
                SetValue(FirstNameProperty, value);
            }
        }

        public static readonly DependencyProperty LastNameProperty = DependencyProperty.Register("LastName", typeof(string), typeof(ConsentControl), new PropertyMetadata { PropertyChangedCallback = (obj, e) => (obj as ConsentControl)?.OnPropertyChanged("LastName") });

        public string LastName
        {
            get
            {
                return (string)GetValue(LastNameProperty);
            }
            set
            {
                SetValue(LastNameProperty, value);
            }
        }

        public static readonly DependencyProperty OptionalFieldsProperty = DependencyProperty.Register("OptionalFields", typeof(string), typeof(ConsentControl), new PropertyMetadata(null));

        public string OptionalFields
        {
            get
            {
                return (string)GetValue(OptionalFieldsProperty);
            }
            set
            {
                SetValue(OptionalFieldsProperty, value);
            }
        }
        /// <summary>
        /// Defaults to true, so the consent document shows unless the host turns it off.
        /// </summary>
        public static readonly DependencyProperty IsConsentDocumentVisibleProperty = DependencyProperty.Register("IsConsentDocumentVisible", typeof(bool), typeof(ConsentControl), new PropertyMetadata(true));

        public bool IsConsentDocumentVisible
        {
            get
            {
                return (bool)GetValue(IsConsentDocumentVisibleProperty);
            }
            set
            {
                SetValue(IsConsentDocumentVisibleProperty, value);
            }
        }

        /// <summary>
        /// Created once in the constructor and shared by every Email check in the indexer.
        /// </summary>
        internal EmailAddressAttribute EmailValidator { get; private set; }

        #endregion

        #region Constructor

        static ConsentControl()
        {
            // Makes WPF look up the theme style keyed on ConsentControl instead of the base
            // Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConsentControl), new FrameworkPropertyMetadata(typeof(ConsentControl)));
        }

        public ConsentControl()
        {
            this.EmailValidator = new EmailAddressAttribute();

            this.ReloadCommand = new DelegateCommand(async () => await this.Load());
            this.CancelCommand = new DelegateCommand(() => this.DataProvider?.CloseConsent());
        }

        #endregion

        #region Overriding methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        #endregion


        // main interface functionality
        public async Task Load()
        {
            // Set before any awaiting, so the UI shows Loading even when DataProvider is null and
            // no download happens.
            this.Mode = ConsentMode.Loading;

            if (this.DataProvider != null)
            {
                try
                {
                    // ConfigureAwait(true) resumes on the captured context. The dependency
                    // properties set afterwards must be set on the control's own thread.
                    await this.DataProvider.DownloadConsent().ConfigureAwait(true);
                }
                catch (Exception)
                {
                    // Any exception from the download ends Load in Faulted. If the control was
                    // disposed meanwhile, Load returns without touching its state.
                    if (!_IsDisposed)
                    {
                        this.Mode = ConsentMode.Faulted;
                    }
                    return;
                }
            }

            // Stops a Load that was still running when Dispose was called from changing Mode or
            // Content.
            if (!_IsDisposed)
            {

                // ConsentModel is read only after the download. A missing model, consent or
                // package at any level ends in Faulted.
                if ((this.ConsentModel?.Consent?.ConsentPackage) != null)
                {
                    // A status not listed here leaves Content as it was, but Mode still becomes
                    // Consent.
                    switch (this.ConsentModel.Status)
                    {
                        case Fuse3.Shared.Common.LegalConsentState.Required:
                        case Fuse3.Shared.Common.LegalConsentState.Accepted:
                        case Fuse3.Shared.Common.LegalConsentState.UpdateRequired:
                        case Fuse3.Shared.Common.LegalConsentState.Rejected:
                            this.Content = new Wizard(this);
                            break;
                        case Fuse3.Shared.Common.LegalConsentState.Expired:
                        case Fuse3.Shared.Common.LegalConsentState.Renewed:
                        case Fuse3.Shared.Common.LegalConsentState.Withdrawn:
                            this.Content = new SinglePageConsent(this);
                            break;
                    }
                    this.Mode = ConsentMode.Consent;
                }
                else
                {
                    this.Mode = ConsentMode.Faulted;
                }
            }
        }

        #region error info

        public string Error
        {
            get
            {
                // Always null, so the control never reports an object-level error, only
                // per-property ones.
                return null;
            }
        }

        public string this[string columnName]
        {
            get
            {
                // An empty result means the property is valid. If LocalizationProvider is null,
                // the result becomes null, which WPF also treats as no error.
                string result = string.Empty;

                if (columnName == "Email")
                {
                    // An empty Email is accepted, and only a non-empty value that fails the
                    // validator is an error. For example, "abc" has no '@', so it gets EmailError.
                    if (!string.IsNullOrEmpty(this.Email) && !this.EmailValidator.IsValid(this.Email))
                    {
                        result = this.LocalizationProvider?.EmailError.StringValue;
                    }
                }

                if (columnName == "FirstName")
                {
                    // A name made only of spaces fails just like a null or empty one.
                    if (string.IsNullOrWhiteSpace(this.FirstName))
                    {
                        result = this.LocalizationProvider?.FirstNameError.StringValue;
                    }
                }

                if (columnName == "LastName")
                {
                    if (string.IsNullOrWhiteSpace(this.LastName))
                    {
                        result = this.LocalizationProvider?.LastNameError.StringValue;
                    }
                }

                return result;
            }
        }

        #endregion


        #region notify property changed

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name, so the Content setter raises "Content"
        /// without passing it.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region tear down

        private bool _IsDisposed;

        public void Dispose()
        {
            // The flag is set first, so a Load resuming after this point sees it. Content is
            // disposed only if it implements IDisposable. The download itself is not cancelled.
            this._IsDisposed = true;
            (this.Content as IDisposable)?.Dispose();
        }

        #endregion
    }
}
