/*
 * Keeps a text block's height within a span given in lines rather than pixels. MinimumLines and
 * MaximumLines are coerced dependency properties, and each change turns the line count into
 * MinHeight or MaxHeight through GetLineHeight. While the control is loaded, notifiers on font
 * family and font size recompute both heights, because the height of one line depends on the font.
 * The notifiers are created on Loaded and released on Unloaded, so a control that is loaded again
 * gets fresh ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.Controls.Support;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    public class ExtendedTextBlock : TextBlock
    {
        #region Public Properties
        public int MinimumLines
        {
            get { return (int)GetValue(MinimumLinesProperty); }
            set { SetValue(MinimumLinesProperty, value); }
        }

        public int MaximumLines
        {
            get { return (int)GetValue(MaximumLinesProperty); }
            set { SetValue(MaximumLinesProperty, value); }
        }
        #endregion Public Properties

        #region Dependency Properties
        /// <summary>
        /// Default 0 means no minimum height.
        /// </summary>
        public static readonly DependencyProperty MinimumLinesProperty =
            DependencyProperty.Register("MinimumLines", typeof(int), typeof(ExtendedTextBlock),
                new PropertyMetadata(0, OnMinimumLinesChanged, CoerceMinimumLines));

        /// <summary>
        /// Default int.MaxValue is the marker for no maximum height.
        /// </summary>
        public static readonly DependencyProperty MaximumLinesProperty =
            DependencyProperty.Register("MaximumLines", typeof(int), typeof(ExtendedTextBlock),
                new PropertyMetadata(int.MaxValue, OnMaximumLinesChanged, CoerceMaximumLines));

        private static void OnMinimumLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedTextBlock obj = d as ExtendedTextBlock;
            if (obj != null)
            {
                obj.MinimumLinesChanged();
            }
        }

        private static void OnMaximumLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedTextBlock obj = d as ExtendedTextBlock;
            if (obj != null)
            {
                obj.MaximumLinesChanged();
            }
        }

        /// <summary>
        /// Negative values become 0. A minimum above MaximumLines is rejected by returning the
        /// current MinimumLines. For example, with MaximumLines 5 and MinimumLines 2, setting 7
        /// leaves 2.
        /// </summary>
        private static object CoerceMinimumLines(DependencyObject d, object value)
        {
            int minimum = (int)value;
            if (minimum < 0)
            {
                minimum = 0;
            }

            ExtendedTextBlock obj = d as ExtendedTextBlock;
            if ((obj != null) && (minimum > obj.MaximumLines))
            {
                minimum = obj.MinimumLines;
            }

            return minimum;
        }

        /// <summary>
        /// Mirrors CoerceMinimumLines: negatives become 0, and a maximum below MinimumLines keeps
        /// the current MaximumLines. For example, with MinimumLines 3, setting 1 keeps the old
        /// maximum.
        /// </summary>
        private static object CoerceMaximumLines(DependencyObject d, object value)
        {
            int maximum = (int)value;
            if (maximum < 0)
            {
                maximum = 0;
            }

            ExtendedTextBlock obj = d as ExtendedTextBlock;
            if ((obj != null) && (maximum < obj.MinimumLines))
            {
                maximum = obj.MaximumLines;
            }

            return maximum;
        }
        #endregion Dependency Properties

        #region Construction / Destruction
        /// <summary>
        /// Points the default style key at this type, so a theme style keyed on ExtendedTextBlock
        /// is used instead of the TextBlock one.
        /// </summary>
        static ExtendedTextBlock()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedTextBlock),
                new FrameworkPropertyMetadata(typeof(ExtendedTextBlock)));
        }

        public ExtendedTextBlock()
        {
            this.Loaded += new RoutedEventHandler(ExtendedTextBlock_Loaded);
            this.Unloaded += new RoutedEventHandler(ExtendedTextBlock_Unloaded);

            // Applies the default heights at once. With the defaults, neither branch calls
            // GetLineHeight.
            RefreshMinimumAndMaximum();
        }
        #endregion Construction / Destruction

        #region Private Properties
        private PropertyChangeNotifier _FontFamilyPropertyChangeNotifier;
        private PropertyChangeNotifier _FontSizePropertyChangeNotifier;
        #endregion Private Properties

        #region Event Processing
        /// <summary>
        /// Watches font changes only while loaded, then recomputes, since the font may have changed
        /// while the control was detached.
        /// </summary>
        private void ExtendedTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            _FontFamilyPropertyChangeNotifier = new PropertyChangeNotifier(this, TextBlock.FontFamilyProperty);
            _FontFamilyPropertyChangeNotifier.ValueChanged += new EventHandler(FontFamilyChanged);


            _FontSizePropertyChangeNotifier = new PropertyChangeNotifier(this, TextBlock.FontSizeProperty);
            _FontSizePropertyChangeNotifier.ValueChanged += new EventHandler(FontSizeChanged);

            RefreshMinimumAndMaximum();
        }

        /// <summary>
        /// The null checks cover an Unloaded without a prior Loaded. Clearing the fields lets the
        /// next Loaded create new notifiers. A new delegate still unsubscribes, since delegates
        /// compare by target and method.
        /// </summary>
        private void ExtendedTextBlock_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_FontFamilyPropertyChangeNotifier != null)
            {
                _FontFamilyPropertyChangeNotifier.ValueChanged -= new EventHandler(FontFamilyChanged);
                _FontFamilyPropertyChangeNotifier.Dispose();
                _FontFamilyPropertyChangeNotifier = null;
            }

            if (_FontSizePropertyChangeNotifier != null)
            {
                _FontSizePropertyChangeNotifier.ValueChanged -= new EventHandler(FontSizeChanged);
                _FontSizePropertyChangeNotifier.Dispose();
                _FontSizePropertyChangeNotifier = null;
            }
        }

        private void MinimumLinesChanged()
        {
            // 0 maps to MinHeight 0. Otherwise the height is the line height times the count: a
            // line height of 16 with 3 lines gives 48.
            base.MinHeight = (MinimumLines != 0) ? this.GetLineHeight() * MinimumLines : 0;
        }

        private void MaximumLinesChanged()
        {
            // The int.MaxValue marker maps to an unlimited MaxHeight. Any other count multiplies
            // the line height, for example 16 × 4 = 64.
            base.MaxHeight = (MaximumLines != int.MaxValue) ? this.GetLineHeight() * MaximumLines : double.PositiveInfinity;
        }

        private void FontFamilyChanged(object sender, EventArgs e)
        {
            RefreshMinimumAndMaximum();
        }

        private void FontSizeChanged(object sender, EventArgs e)
        {
            RefreshMinimumAndMaximum();
        }

        /// <summary>
        /// Both heights scale with the same line height, so a font change must refresh both.
        /// </summary>
        private void RefreshMinimumAndMaximum()
        {
            MinimumLinesChanged();
            MaximumLinesChanged();
        }
        #endregion Event Processing
    }
}
