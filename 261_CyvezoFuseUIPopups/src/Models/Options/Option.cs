/*
 * Represents one choice in a popup: a title and a result string fixed at construction, plus
 * checked and enabled flags held as WPF dependency properties so bindings can read, set and be
 * notified of them.
 */
using CyveZo.Fuse.Common;
using System;
using System.Windows;

namespace Cyvezo.Fuse.UI.Popups.Models.Options
{
    public class Option : DependencyObject
    {
        #region Public properties

        public string Result
        {
            get { return _Result; }
        }

        public ObjectName Title
        {
            get { return _Title; }
        }

        public Boolean IsChecked
        {
            get { return (Boolean)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public Boolean IsEnabled
        {
            get { return (Boolean)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        #endregion


        #region Constructor

        public Option(ObjectName title, Enum result)
        {
            _Title = title;
            // Only the enum value's name is kept, and a null result throws here before the option
            // exists.
            _Result = result.ToString();
        }

        #endregion


        #region DependencyProperty

        /// <summary>
        /// Both properties are registered against Option, so each instance starts unchecked and
        /// enabled until a binding or setter changes it.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(Boolean), typeof(Option), new PropertyMetadata(false));
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(Boolean), typeof(Option), new PropertyMetadata(true));

        #endregion


        #region Members

        private readonly String _Result;
        private readonly ObjectName _Title;

        #endregion
    }
}
