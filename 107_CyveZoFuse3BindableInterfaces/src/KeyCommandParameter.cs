/*
 * Key event data for a command: the key, the modifiers and the caller's parameter, all get-only,
 * so the parameterless constructor leaves them at their defaults.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public class KeyCommandParameter
    {
        public KeyCommandParameter()
        {
        }

        public KeyCommandParameter(Key key, ModifierKeys modifierKeys, object commandParameter)
        {
            Key = key;
            ModifierKeys = modifierKeys;
            CommandParameter = commandParameter;
        }

        public Key Key { get; }
        public ModifierKeys ModifierKeys { get; }
        public object CommandParameter { get; }
    }
}
