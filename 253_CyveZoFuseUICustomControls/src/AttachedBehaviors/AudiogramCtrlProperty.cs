/*
 * Attaches a Curves property to any WPF element so a set of UICurve objects can be bound onto an
 * AudiogramCtrl. Each change of the value is forwarded to that control's SetCurves. The getter and
 * setter do nothing when the target is null.
 */
using System.Windows;
using System.Collections.Generic;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls.AttachedBehaviors
{
    public static class AudiogramCtrlProperty
    {
        public static DependencyProperty CurvesProperty = DependencyProperty.RegisterAttached("Curves",
            typeof(IEnumerable<UICurve>), typeof(AudiogramCtrlProperty), new UIPropertyMetadata(null, OnCurvesChanged));

        public static void SetCurves(DependencyObject obj, IEnumerable<UICurve> curves)
        {
            if (obj != null)
            {
                obj.SetValue(CurvesProperty, curves);
            }
        }

        public static IEnumerable<UICurve> GetCurves(DependencyObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            return (IEnumerable<UICurve>)obj.GetValue(CurvesProperty);
        }

        private static void OnCurvesChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            AudiogramCtrl listView = source as AudiogramCtrl;

            // A null new value fails this type test, so clearing the property leaves the control's
            // previous curves in place; targets that are not an AudiogramCtrl are ignored.
            if (listView != null && e.NewValue is IEnumerable<UICurve>)
            {
                listView.SetCurves((IEnumerable<UICurve>)e.NewValue);
            }
        }
    }
}
