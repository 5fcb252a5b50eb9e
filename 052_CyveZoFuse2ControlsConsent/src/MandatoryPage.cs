/*
 * One wizard page per mandatory consent section, numbered from 1 by Wizard. On its first
 * Initialize it finds the mandatory input whose outer HTML occurs in the section and strips that
 * markup from the displayed Section. Agree, Reject and Back then set that input's state through
 * HTMLProcessor before moving. Agreeing advances to the next page, while rejecting goes to the
 * data provider without advancing.
 */
using CyveZo.XPlatform.Common;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Input;

namespace CyveZo.Fuse2.Controls.Consent
{
    internal class MandatoryPage : WizardPageBase
    {
        private AngleSharp.Dom.IElement _Element;
        private string _Section;

        public int Id { get; private set; }

        public string Section
        {
            get => _Section;
            set
            {
                _Section = value;
                OnPropertyChanged(nameof(Section));
            }
        }

        private const string PAGE = "page";

        public MandatoryPage(Wizard wizard, int id) : base(wizard)
        {
            Id = id;
            AgreeCommand = new Prism.Commands.DelegateCommand(() => this.Accept());
            RejectCommand = new Prism.Commands.DelegateCommand(() => Reject().Await(), CanReject);
            BackCommand = new Prism.Commands.DelegateCommand(() => this.Back(), () => CanGoBack());
        }

        public override void Initialize()
        {
            base.Initialize();
            _Wizard.DisplayPaging = true;
            // The _Element check makes the lookup run once. After the first match, the input's
            // markup is gone from Section, so a second search would not find it again.
            if (!(Section is null) && _Element is null)
            {
                _Element = _Wizard.HTMLProcessor.MandatoryInputs.FirstOrDefault(x => _Section.Contains(x.OuterHtml));
                if (!(_Element is null)) 
                    Section = Section.Replace(_Element.OuterHtml, string.Empty);
            }
        }

        public ICommand AgreeCommand { get; set; }
        public ICommand RejectCommand { get; set; }
        public ICommand BackCommand { get; set; }

        /// <summary>
        /// Example: with Id 2, five mandatory pages, an Agree text of "Agree" and an OutOf text of
        /// " of ", this gives "Agree (2 of 5)". The count is recomputed from the page list on every
        /// read.
        /// </summary>
        public string AgreeCommandText => string.Format(
            "{0} ({1}{2}{3})",
            _Wizard.ConsentCntrl.LocalizationProvider.Agree.StringValue,
            Id,
            _Wizard.ConsentCntrl.LocalizationProvider.OutOf.StringValue,
            _Wizard.MandatoryPages.Count
            );

        public override void Accept() { _Wizard.HTMLProcessor.ChangeInputState(_Element, true, false); base.Accept(); }
        /// <summary>
        /// Does not call base.Reject, so the page is not marked completed and no successor is
        /// initialized. The returned task is the provider's.
        /// </summary>
        public override Task Reject() { _Wizard.HTMLProcessor.ChangeInputState(_Element, false, false); return _Wizard.ConsentCntrl.DataProvider.RejectConsent(); }
        public override void Back() { _Wizard.HTMLProcessor.ChangeInputState(_Element, false, false); base.Back(); }

        /// <summary>
        /// Keeps Reject disabled once the consent status is Rejected.
        /// </summary>
        private bool CanReject() => _Wizard.ConsentCntrl.ConsentModel.Status != Fuse3.Shared.Common.LegalConsentState.Rejected;
    }
}
