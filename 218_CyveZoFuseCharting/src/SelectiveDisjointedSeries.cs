/*
 * Adds a selected-frequencies list to DisjointedSeries as a WPF dependency property and points the
 * control at its own default style. Both registrations run in the static constructor, so they
 * exist before any instance reads them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyveZo.Fuse.Charting
{
    public class SelectiveDisjointedSeries : DisjointedSeries
    {
        static SelectiveDisjointedSeries()
        {
            // The default value object is shared by every instance that has no local value, so it
            // is a frozen empty collection: modifying it throws instead of silently changing every
            // other series.
            SelectedFrequenciesProperty = DependencyProperty.Register(
                "SelectedFrequencies", typeof(DoubleCollection), typeof(SelectiveDisjointedSeries),
                new FrameworkPropertyMetadata(GetFrozenDoubleCollection()));

            // Keying the default style by this type lets a theme style for this class apply
            // instead of the base series style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SelectiveDisjointedSeries),
                new FrameworkPropertyMetadata(typeof(SelectiveDisjointedSeries)));
        }

        #region SelectedFrequenciesProperty

        public static readonly DependencyProperty SelectedFrequenciesProperty;

        public DoubleCollection SelectedFrequencies
        {
            get { return (DoubleCollection)GetValue(SelectedFrequenciesProperty); }
            set { SetValue(SelectedFrequenciesProperty, value); }
        }
        #endregion

        private static DoubleCollection GetFrozenDoubleCollection()
        {
            var ret = new DoubleCollection();
            ret.Freeze();
            return ret;
        }
    }
}
