/*
 * Defines the navigation contract for wizard pages and a base class that walks the chain Wizard
 * links together. Initialize marks a page active and makes it the wizard's CurrentPage. Accept and
 * the default Reject mark the page completed and initialize its successor. Back clears completion
 * and initializes the predecessor.
 */
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Controls.Consent
{
    interface IWizardPage : IDisposable
    {
        IWizardPage Successor { get; set; }
        IWizardPage Predecessor { get; set; }
        bool IsCompleted { get; }
        bool IsActive { get; }

        void Initialize();
        void Accept();

        Task Reject();

        void Back();
        bool CanGoBack();
    }

    abstract class WizardPageBase : NotifyPropertyChanged, IWizardPage
    {
        protected bool _IsCompleted;
        protected bool _IsActive;
        protected Wizard _Wizard;

        public bool IsCompleted
        {
            get => _IsCompleted;
            protected set
            {
                _IsCompleted = value;
                OnPropertyChanged(nameof(IsCompleted));
            }
        }

        public bool IsActive
        {
            get => _IsActive;
            protected set
            {
                _IsActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public IWizardPage Successor { get; set; }
        public IWizardPage Predecessor { get; set; }

        public WizardPageBase(Wizard wizard) => _Wizard = wizard;

        public virtual void Initialize() { IsActive = true; _Wizard.CurrentPage = this; }
        /// <summary>
        /// On the last page Successor is null, so the page becomes inactive but remains the
        /// wizard's CurrentPage.
        /// </summary>
        public virtual void Accept() { IsCompleted = true; IsActive = false; Successor?.Initialize(); }
        public virtual Task Reject() { IsCompleted = true; IsActive = false; Successor?.Initialize(); return Task.CompletedTask; }
        /// <summary>
        /// False only for the intro, the one page without a predecessor.
        /// </summary>
        public virtual bool CanGoBack() => Predecessor != null;
        public virtual void Back() { IsCompleted = false; IsActive = false; Predecessor?.Initialize(); }

        public virtual void Dispose() { }
    }
}
