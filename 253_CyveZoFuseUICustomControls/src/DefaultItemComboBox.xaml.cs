using CyveZo.Fuse.UI.CustomChartBase;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Defines the <see cref="DefaultItemComboBox" />
    /// </summary>
    public class DefaultItemComboBox : ComboBox
    {
        /// <summary>
        /// Defines the DefaultItemProperty
        /// </summary>
        public static readonly DependencyProperty DefaultItemProperty = DependencyProperty.Register("DefaultItem", typeof(object),
            typeof(DefaultItemComboBox), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets the DefaultItem
        /// </summary>
        public object DefaultItem
        {
            get
            {
                return this.GetValue(DefaultItemProperty);
            }
            set
            {
                this.SetValue(DefaultItemProperty, value);
            }
        }

        /// <summary>
        /// The OnPreviewKeyDown
        /// </summary>
        /// <param name="e">The e<see cref="KeyEventArgs"/></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            ComboBox cb = e.Source as ComboBox;
            if (null != cb)
            {
                int currentIndex = cb.SelectedIndex;
                // Right and Left step like Down and Up; any other key keeps the current index and
                // only re-checks the selected item.
                if (e.Key.ToString() == "Down" || e.Key.ToString() == "Right")
                {
                    currentIndex++;
                }
                else if (e.Key.ToString() == "Up" || e.Key.ToString() == "Left")
                {
                    currentIndex--;
                }


                // Moves the item view's current position to the index the key would reach; Down
                // from the last entry or Up from the first gives an out-of-range position, so
                // CurrentItem is null and the key passes through unchanged.
                cb.Items.MoveCurrentToPosition(currentIndex);
                object item = cb.Items.CurrentItem;
                if (null != item)
                {
                    // Every item must expose a readable bool IsVisible property; an item without
                    // one makes this throw.
                    object isVisProp = item.GetType().GetProperty("IsVisible").GetValue(item, null);
                    if (!(bool)isVisProp)
                    {
                        // Marking the key handled stops the selection from landing on a hidden
                        // entry; the entry past it is not tried.
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The PrepareContainerForItemOverride
        /// </summary>
        /// <param name="element">The element<see cref="DependencyObject"/></param>
        /// <param name="item">The item<see cref="object"/></param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            if (null == item)
                return;

            ComboBoxItem cbi = element as ComboBoxItem;
            if (null != cbi && null != this.DefaultItem)
            {
                // Matching is by ToString text, so two items with the same text are both shown
                // bold.
                if (cbi.Content.ToString().Equals(DefaultItem.ToString()))
                {
                    cbi.FontWeight = FontWeights.Bold;
                }
                else
                {
                    // Containers are reused, so the weight is reset rather than left from a
                    // previous item.
                    cbi.FontWeight = FontWeights.Normal;
                }
            }

        }
    }
}
