/*
 * Final wizard page: it shows the whole processed consent document and either submits or rejects
 * it. Accepting copies the serialized optional inputs onto the control, awaits SubmitConsent and
 * then runs the base Accept. Rejecting runs the base Reject and then awaits RejectConsent.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Controls.Consent
{
    internal class SummaryPage : WizardPageBase
    {
        private string _Document;
        private bool _IsBusy;

        public string Document
        {
            get => _Document;
            set
            {
                _Document = value;
                OnPropertyChanged(nameof(Document));
            }
        }

        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                _IsBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public System.Windows.Input.ICommand AgreeCommand { get; private set; }
        public System.Windows.Input.ICommand RejectCommand { get; private set; }

        public SummaryPage(Wizard wizard) : base (wizard)  
        {
            AgreeCommand = new Prism.Commands.DelegateCommand(() => AcceptAsync().Await(), CanAccept);
            RejectCommand = new Prism.Commands.DelegateCommand(() => Reject().Await());
        }

        public override void Initialize()
        {
            // Document is assigned before base.Initialize makes this page current, so it is
            // populated by the time the page is shown.
            Document = _Wizard.HTMLProcessor.Document; base.Initialize();
        }

        public override async Task Reject()
        {
            await base.Reject(); 
            await _Wizard.ConsentCntrl.DataProvider.RejectConsent();
        }

        private async Task AcceptAsync() 
        {
            IsBusy = true;
            _Wizard.ConsentCntrl.OptionalFields = _Wizard.HTMLProcessor.StringifyOptionalInputs();
            // If this task faults, base.Accept and the IsBusy reset below are skipped.
            await _Wizard.ConsentCntrl.DataProvider.SubmitConsent();
            base.Accept();
            IsBusy = false;
        }

        private bool CanAccept()
        {
            // Example: an empty email, names "A" and "B", and a status other than Accepted or
            // Rejected return true. A non-empty email that fails EmailValidator, or a
            // whitespace-only first name, returns false.
            if (string.IsNullOrEmpty(_Wizard.ConsentCntrl.Email) || _Wizard.ConsentCntrl.EmailValidator.IsValid(_Wizard.ConsentCntrl.Email))
                if (!string.IsNullOrWhiteSpace(_Wizard.ConsentCntrl.FirstName) && !string.IsNullOrWhiteSpace(_Wizard.ConsentCntrl.LastName))
                    if (_Wizard.ConsentCntrl.ConsentModel.Status != Fuse3.Shared.Common.LegalConsentState.Accepted)
                        return _Wizard.ConsentCntrl.ConsentModel.Status != Fuse3.Shared.Common.LegalConsentState.Rejected;
            return false;
        }
    }
}
