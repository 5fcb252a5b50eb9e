/*
 * Builds and owns the consent wizard's page chain from the consent package's HTML. The constructor
 * creates an HTMLProcessor over the package, runs Process, and adds an intro page, a numbered page
 * per mandatory section, a page per optional section and a summary. It then links the pages and
 * activates the first. Pages move CurrentPage by initializing their neighbours, and they read the
 * processor, the control and DisplayPaging from here.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System;

namespace CyveZo.Fuse2.Controls.Consent
{
    internal class Wizard : NotifyPropertyChanged, IDisposable
    {
        private ObservableCollection<IWizardPage> _Pages;
        private IWizardPage _CurrentPage;
        private bool _DisplayPaging;

        public ConsentControl ConsentCntrl { get; private set; }
        public HTMLProcessor HTMLProcessor { get; private set; }


        public ObservableCollection<IWizardPage> Pages
        {
            get => _Pages;
            set
            {
                _Pages = value;
                OnPropertyChanged(nameof(Pages));
            }
        }

        /// <summary>
        /// Rebuilt on every read; MandatoryPage uses its Count as the total in its Agree label.
        /// </summary>
        public List<MandatoryPage> MandatoryPages => _Pages.OfType<MandatoryPage>()?.ToList();

        public IWizardPage CurrentPage
        {
            get => _CurrentPage;
            set
            {
                _CurrentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        public bool DisplayPaging
        {
            get => _DisplayPaging;
            set
            {
                _DisplayPaging = value;
                OnPropertyChanged(nameof(DisplayPaging));
            }
        }

        public Wizard(ConsentControl consentCntrl)
        {
            ConsentCntrl = consentCntrl;
            HTMLProcessor = new HTMLProcessor(consentCntrl.ConsentModel.Consent.ConsentPackage);
            CreateResponsibilityChain();
        }

        private void CreateResponsibilityChain()
        {
            Pages = new ObservableCollection<IWizardPage>();
            HTMLProcessor.Process();

            Pages.Add(new IntroPage(this));
            int id = 0; 
            // Ids start at 1 because of the pre-increment. The optional pages below all receive
            // the final value: three mandatory and two optional sections give ids 1, 2, 3, then 3
            // and 3.
            HTMLProcessor.MandatorySections.ToList().ForEach(mandatorySection => Pages.Add(new MandatoryPage(this, ++id) { Section = mandatorySection.InnerHtml }));
            HTMLProcessor.OptionalSections.ToList().ForEach(optionalSection => Pages.Add(new OptionalPage(this, id) { Section = optionalSection.InnerHtml }));
            Pages.Add(new SummaryPage(this));

            // Links by list position, so the order in which pages were added is the navigation
            // order. The intro has no predecessor and the summary has no successor.
            for (int p = 0; p < Pages.Count; p++)
            {
                if (p > 0)
                    Pages[p].Predecessor = Pages[p - 1];
                if (p + 1 < Pages.Count)
                    Pages[p].Successor = Pages[p + 1];
            }
            
            CurrentPage = Pages.FirstOrDefault();
            // The intro page is always added, so CurrentPage is not null here.
            CurrentPage.Initialize();
        }

        public void Dispose() { HTMLProcessor?.Dispose(); Pages?.ToList()?.ForEach(p => p.Dispose()); }
    }
}
