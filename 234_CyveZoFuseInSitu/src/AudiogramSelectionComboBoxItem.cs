using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// One audiogram choice of the threshold warning dialog: the name shown and the
    /// option it stands for.
    /// </summary>
    public class AudiogramSelectionComboBoxItem
    {
        public AudiogramSelectionComboBoxItem(ObjectName name, AudiogramSelectionOptions option)
        {
            Name = name;
            Option = option;
        }

        public ObjectName Name { get; private set; }

        public AudiogramSelectionOptions Option { get; private set; }

        public override string ToString()
        {
            return Name?.ToString();
        }
    }
}
