namespace CyveZo.Fuse.InSitu
{
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.CustomWindows.DomainBase;
    using System.ComponentModel;
    using System.Windows;

    /// <summary>
    /// The window in which the user picks, per ear, the conventional or the in-situ audiogram to fit
    /// with (InSituManager.PromptToSelectCurves); its DialogResult is the view model's
    /// InsituWarningDialogResults.
    /// </summary>
    public partial class AudiogramSelectionDialog : RoundedDialog
    {
        public static readonly DependencyProperty AudiogramSelectionViewModelProperty =
            DependencyProperty.Register("AudiogramSelectionViewModel", typeof(AudiogramSelectionViewModel), typeof(AudiogramSelectionDialog));

        public AudiogramSelectionDialog(ISession session, IStringServiceManager strSvcMgr)
        {
            InitializeComponent();
            this.AudiogramSelectionViewModel = new AudiogramSelectionViewModel(session, strSvcMgr, null, this.CloseCommand);
        }

        public AudiogramSelectionViewModel AudiogramSelectionViewModel
        {
            get { return (AudiogramSelectionViewModel)this.GetValue(AudiogramSelectionViewModelProperty); }
            set { SetValue(AudiogramSelectionViewModelProperty, value); }
        }

        private void RoundedDialog_Closing(object sender, CancelEventArgs e)
        {
            this.AudiogramSelectionViewModel.Dispose();
            this.AudiogramSelectionViewModel = null;
        }
    }
}
