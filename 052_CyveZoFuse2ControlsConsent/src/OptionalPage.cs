/*
 * One wizard page per optional consent section, placed between the mandatory pages and the
 * summary. Like MandatoryPage, it removes its matching optional input from the displayed section
 * on first Initialize and sets that input's state on Agree, Reject or Back. Unlike MandatoryPage,
 * it hides paging and treats Reject as an ordinary step forward.
 */
using AngleSharp.Dom;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;

namespace CyveZo.Fuse2.Controls.Consent
{
    internal class OptionalPage : WizardPageBase
    {
        private IElement _Element;
        private string _Section;
        private int _Id;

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

        public System.Windows.Input.ICommand AgreeCommand { get; set; }
        public System.Windows.Input.ICommand RejectCommand { get; set; }
        public System.Windows.Input.ICommand BackCommand { get; set; }

        public OptionalPage(Wizard wizard, int id) : base(wizard)
        {
            _Id = id;
            AgreeCommand = new Prism.Commands.DelegateCommand(() => Accept());
            RejectCommand = new Prism.Commands.DelegateCommand(() => Reject().Await());
            BackCommand = new Prism.Commands.DelegateCommand(() => Back(), () => CanGoBack());
        }

        public override void Initialize()
        {
            base.Initialize();
            // Turns off the paging that mandatory pages turn on, since each page sets the flag
            // when it becomes current.
            _Wizard.DisplayPaging = false;
            if (!(Section is null) && _Element is null)
            {
                _Element = _Wizard.HTMLProcessor.OptionalInputs.FirstOrDefault(x => _Section.Contains(x.OuterHtml));
                if (!(_Element is null))
                    Section = Section.Replace(_Element.OuterHtml, string.Empty);
            }
        }

        public override void Accept() { _Wizard.HTMLProcessor.ChangeInputState(_Element, true, false); base.Accept(); }
        /// <summary>
        /// Unchecks the input and then runs the base Reject, which marks the page completed and
        /// initializes the successor. Declining an optional section therefore moves on without
        /// calling the data provider.
        /// </summary>
        public override System.Threading.Tasks.Task Reject() { _Wizard.HTMLProcessor.ChangeInputState(_Element, false, false); return base.Reject(); }
        public override void Back() { _Wizard.HTMLProcessor.ChangeInputState(_Element, false, false); base.Back(); }

    }
}
