/*
 * Holds one ear-side choice for a WPF view as four dependency properties (ear side, its display
 * text, and enabled and checked flags), so bindings see changes without INotifyPropertyChanged.
 * Both constructors set every property through the CLR wrappers, which store local values with
 * SetValue.
 */
using CyveZo.Fuse.Common;
using System.Windows;

namespace CyveZo.Fuse.DeviceManager.UI.Models
{
    public class DFSSelection : DependencyObject
    {
        /// <summary>
        /// Registered without metadata, so no change callback or coercion runs; each getter below
        /// casts GetValue back to the registered type.
        /// </summary>
        public static readonly DependencyProperty EarSideProperty = DependencyProperty.Register(nameof(EarSide), typeof(EarSide), typeof(DFSSelection));
        public static readonly DependencyProperty EarSideTextProperty = DependencyProperty.Register(nameof(EarSideText), typeof(ObjectName), typeof(DFSSelection));
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(nameof(IsEnabled), typeof(bool), typeof(DFSSelection));
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(DFSSelection));
        public EarSide EarSide
        {
            get { return (EarSide)GetValue(EarSideProperty); }
            set { SetValue(EarSideProperty, value); }
        }
        public ObjectName EarSideText
        {
            get { return (ObjectName)GetValue(EarSideTextProperty); }
            set { SetValue(EarSideTextProperty, value); }
        }
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        /// <summary>
        /// Gives a parameterless constructor, as XAML instantiation needs, by chaining to the full
        /// one with NO_EARS, no text and both flags false.
        /// </summary>
        public DFSSelection() : this(EarSide.NO_EARS, null, false, false)
        { }
        public DFSSelection(EarSide earSide, ObjectName earSideText, bool isEnabled, bool isChecked)
        {
            EarSide = earSide;
            EarSideText = earSideText;
            IsEnabled = isEnabled;
            IsChecked = isChecked;
        }
    }
}
