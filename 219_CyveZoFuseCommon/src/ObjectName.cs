using System.ComponentModel;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// A display string with the string ID it was read under (-1 when it is plain text); a new
    /// StringValue (a translation) is told to its listeners.
    /// </summary>
    public class ObjectName : INotifyPropertyChanged
    {
        public ObjectName()
        {
        }

        public ObjectName(long stringID, string stringValue)
        {
            StringID = stringID;
            StringValue = stringValue;
            OriginalString = stringValue;
        }

        public long StringID { get; set; }

        private string _StringValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public string StringValue
        {
            get { return _StringValue; }
            set
            {
                _StringValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StringValue)));
            }
        }

        /// <summary>
        /// The text as first read, before any translation.
        /// </summary>
        public string OriginalString { get; set; }

        /// <summary>
        /// The translation state of the string file's unit (translated, needs-review, ...).
        /// </summary>
        public string State { get; set; }

        public override string ToString()
        {
            return StringValue;
        }
    }
}
