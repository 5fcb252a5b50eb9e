using System.ComponentModel;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// One remote-control name's text box (used by the BTP name view model): its
    /// text, the name it defaults to, its length limits and warning image; each change of the text tells
    /// TextChanged.
    /// </summary>
    public class RCTextBoxViewModel : INotifyPropertyChanged
    {
        public delegate void TextFieldUpdated(object sender);

        public TextFieldUpdated TextChanged;
        private string _TextBoxText;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool HasImage { get; set; }

        public int TextBoxMaxCharToShowWarning { get; set; }

        public int TextBoxMaxChar { get; set; }

        public object WarningImageSource { get; set; }

        public string DefaultDisplayName { get; set; }

        public string TextBoxText
        {
            get { return _TextBoxText; }
            set
            {
                if (_TextBoxText != value)
                {
                    _TextBoxText = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("TextBoxText"));
                    if (TextChanged != null)
                        TextChanged(this);
                }
            }
        }
    }
}
