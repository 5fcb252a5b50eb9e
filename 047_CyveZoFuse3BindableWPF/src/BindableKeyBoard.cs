/*
 * Exposes the current WPF keyboard state through static helpers and the IBindableKeyBoard
 * interface, converting the Key and ModifierKeys values used here to WPF's types by numeric cast.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable.WPF
{
    public class BindableKeyBoard : BindableBaseViewModel, IBindableKeyBoard
    {
        public static ModifierKeys Modifiers => (ModifierKeys)System.Windows.Input.Keyboard.Modifiers;
        ModifierKeys IBindableKeyBoard.Modifiers => Modifiers;


        public BindableKeyBoard()
        {
        }

        /// <summary>
        /// The casts map by underlying value, so results are correct only while both enums share
        /// values. The explicit interface members forward to these statics.
        /// </summary>
        public static bool IsKeyDown(Key key) => System.Windows.Input.Keyboard.IsKeyDown((System.Windows.Input.Key)key);
        public static bool IsKeyToggled(Key key) => System.Windows.Input.Keyboard.IsKeyToggled((System.Windows.Input.Key)key);
        public static bool IsKeyUp(Key key) => System.Windows.Input.Keyboard.IsKeyUp((System.Windows.Input.Key)key);

        bool IBindableKeyBoard.IsKeyDown(Key key) => IsKeyDown(key);
        bool IBindableKeyBoard.IsKeyToggled(Key key) => IsKeyToggled(key);
        bool IBindableKeyBoard.IsKeyUp(Key key) => IsKeyUp(key);


    }
}
