/*
 * View model that shows a consent on one page: it parses the consent package HTML, applies the
 * saved optional choices and exposes the resulting markup, plus commands that forward withdraw,
 * renew, close, optional-section and patient-detail actions to the control's data provider.
 * Construction order matters: the processor parses before the saved state is applied, and Document
 * is read only after both. The processor is kept for the object's lifetime so later
 * optional-section changes edit the same input elements and serialize their state.
 */
using AngleSharp.Dom;
using Prism.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.CloudCommonData.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.Controls.Consent
{
    internal class SinglePageConsent : NotifyPropertyChanged
    {
        private HTMLProcessor _HTMLProcessor;
        private string _Document;
        private ConsentControl _ConsentCntrl;
        private bool _AreOptionalFieldsSelected;
        /// <summary>
        /// Status change date of the first entry in the optional consents list, or null when there
        /// is none.
        /// </summary>
        private DateTimeOffset? _AnalyticsLastChangedDate;

        public ICommand WithdrawCommand { get; private set; }

        public ICommand RenewCommand { get; private set; }

        public ICommand ChangeOptionalSectionCommand { get; private set; }

        public ICommand CloseConsentCommand { get; private set; }

        public ICommand UpdateDetailsCommand { get; private set; }

        public DateTimeOffset? AnalyticsLastChangedDate
        {
            get { return _AnalyticsLastChangedDate; }
            set
            {
                _AnalyticsLastChangedDate = value;
                OnPropertyChanged("AnalyticsLastChangedDate");
            }
        }

        public string Document
        {
            get { return _Document; }
            set
            {
                _Document = value;
                OnPropertyChanged("Document");
            }
        }

        public bool AreOptionalFieldsSelected
        {
            get { return _AreOptionalFieldsSelected; }
            set
            {
                _AreOptionalFieldsSelected = value;
                OnPropertyChanged("AreOptionalFieldsSelected");
            }
        }

        /// <summary>
        /// True while UpdateDetails awaits the data provider.
        /// </summary>
        private bool _IsBusy;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public SinglePageConsent(ConsentControl consentCntrl)
        {
            _ConsentCntrl = consentCntrl;

            //Setup HTML processor
            _HTMLProcessor = new HTMLProcessor(consentCntrl.ConsentModel.Consent.ConsentPackage);
            _HTMLProcessor.Process();
            // Mandatory inputs become ticked, optional ones take their saved values, and all are
            // disabled.
            _HTMLProcessor.RetrieveDocumentState(consentCntrl.OptionalFields);
            Document = _HTMLProcessor.Document;

            AnalyticsLastChangedDate = consentCntrl.ConsentModel?.Consent?.OptionalConsentsList?.FirstOrDefault()?.StatusChangedDate;
            // TrueForAll returns true for an empty list, so a consent with no optional inputs
            // reports them as selected; the value is false when at least one optional input is
            // unticked.
            AreOptionalFieldsSelected = _HTMLProcessor.OptionalInputs?.TrueForAll(input => _HTMLProcessor.IsInputChecked(input)) ?? false;

            //Network actions
            WithdrawCommand = new DelegateCommand(() => Withdraw().Await(), CanWithdraw);

            RenewCommand = new DelegateCommand(() => Renew().Await(), CanRenew);

            CloseConsentCommand = new DelegateCommand(() => CloseConsent().Await());

            ChangeOptionalSectionCommand = new DelegateCommand<bool?>((p) => ChangeOptionalSection(p).Await(), CanChangeOptionalSection);

            UpdateDetailsCommand = new DelegateCommand(() => UpdateDetails().Await(), CanUpdateDetails);
        }

        private bool CanWithdraw()
        {
            // Withdrawal is allowed only for an accepted or renewed consent.
            return _ConsentCntrl?.ConsentModel?.Consent != null && (_ConsentCntrl.ConsentModel.Status == LegalConsentState.Accepted 
                || _ConsentCntrl.ConsentModel.Status == LegalConsentState.Renewed);
        }

        private Task Withdraw()
        {
            return _ConsentCntrl.DataProvider.WithdrawConsent();
        }

        private bool CanRenew()
        {
            // Renewal is allowed only once the consent has expired.
            return _ConsentCntrl?.ConsentModel?.Consent != null && _ConsentCntrl?.ConsentModel?.Status == LegalConsentState.Expired; 
        }

        private Task Renew()
        {
            return _ConsentCntrl.DataProvider.RenewConsent();
        }

        private bool CanChangeOptionalSection(bool? targetVal)
        {
            return true;
        }

        private async Task ChangeOptionalSection(bool? targetVal)
        {
            // A null argument does nothing.
            if (targetVal.HasValue)
            {
                _HTMLProcessor.OptionalInputs.ForEach(input => _HTMLProcessor.ChangeInputState(input, targetVal.Value, false));
                // All optional inputs take the same value, so false gives e.g.
                // "chk1=False,chk2=False", and this string is stored on the control before the
                // data provider is called.
                _ConsentCntrl.OptionalFields = _HTMLProcessor.StringifyOptionalInputs();
                await _ConsentCntrl.DataProvider.ChangeConsentOptionalSection(targetVal.Value);
            }
        }

        private bool CanUpdateDetails()
        {
            // An empty email is accepted; a non-empty one must pass the validator, and both first
            // and last name must be non-blank.
            return (string.IsNullOrEmpty(_ConsentCntrl.Email) || _ConsentCntrl.EmailValidator.IsValid(_ConsentCntrl.Email)) &&
                    !string.IsNullOrWhiteSpace(_ConsentCntrl.FirstName) &&
                    !string.IsNullOrWhiteSpace(_ConsentCntrl.LastName);
        }

        private async Task UpdateDetails()
        {
            IsBusy = true;
            // IsBusy stays true until the provider's task completes.
            await _ConsentCntrl.DataProvider.UpdatePatientDetails(_ConsentCntrl.Email, _ConsentCntrl.FirstName, _ConsentCntrl.LastName);
            IsBusy = false;
        }

        private Task CloseConsent()
        {
            return _ConsentCntrl.DataProvider.CloseConsent();
        }

    }
}
