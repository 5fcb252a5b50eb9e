/*
 * Holds shortcut texts such as "Ctrl+S" and "F1" as plain strings; declaring them binds no key.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class InputGestureText
    {
        public const string CONNECT = "Ctrl+T";
        public const string DFS = "Ctrl+D";
        public const string MUTE_RIGHT = "Ctrl+R";
        public const string MUTE_LEFT = "Ctrl+L";
        public const string GAINS = "Ctrl+G";
        public const string BEEPS = "Ctrl+B";
        public const string SAVE = "Ctrl+S";
        public const string EXIT = "Alt+F4";
        public const string HELP = "F1";
    }
}
