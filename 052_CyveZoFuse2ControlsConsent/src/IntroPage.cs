/*
 * Wizard page that shows the consent document with paging hidden and lets the user agree or
 * reject; Initialize copies the HTML already prepared by the wizard's HTMLProcessor into the
 * bindable Document property before running the base initialization.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;

namespace CyveZo.Fuse2.Controls.Consent
{
    internal class IntroPage : WizardPageBase
    {
        private string _Document;
        public string Document
        {
            get { return _Document; }
            set
            {
                _Document = value;
                OnPropertyChanged("Document");
            }
        }

        public ICommand AgreeCommand { get; private set; }

        public ICommand RejectCommand { get; private set; }

        public IntroPage(Wizard wizard) : base(wizard)
        {
            AgreeCommand = new DelegateCommand(Accept);
            // Rejection goes through the Reject override below, which forwards to the data
            // provider's RejectConsent.
            RejectCommand = new DelegateCommand(() => Reject().Await());
        }

        public override void Initialize()
        {
            _Wizard.DisplayPaging = false;
            // The wizard's processor must already have been processed, since its Document reads
            // the parsed markup.
            Document = _Wizard.HTMLProcessor.Document;
            base.Initialize();
        }

        public override Task Reject()
        {
            return _Wizard.ConsentCntrl.DataProvider.RejectConsent();
        }

        public override void Dispose()
        {            
            base.Dispose();
        }
    }
}
