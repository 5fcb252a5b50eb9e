/*
 * Provides a templated text-entry control whose settings are dependency properties for XAML
 * binding and styling, and whose template is expected to supply a TextBox named PART_TextBox.
 * After the template is applied, the control takes the binding on that text box's Text and
 * replaces its validation rules, adding a required-field rule only when IsRequired is true at that
 * moment. Validation errors recorded on the control itself are reported back through
 * IDataErrorInfo, so bindings that check data errors see the first error message.
 */
namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using CyveZo.XPlatform.Common;

    #endregion

    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class TextControl : Control, IDataErrorInfo
    {
        #region Member Variables

        /// <summary>
        /// Text box found in the applied template; it stays null when the template has no TextBox
        /// named PART_TextBox, and then no validation rules are changed.
        /// </summary>
        private TextBox _Editor;

        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty LabelProperty;
        public static readonly DependencyProperty IsRequiredProperty;
        public static readonly DependencyProperty IsMultiLineProperty;
        public static readonly DependencyProperty IsReadOnlyProperty;
        public static readonly DependencyProperty MaxLengthProperty;
        public static readonly DependencyProperty OrientationProperty;
        public static readonly DependencyProperty WatermarkProperty;

        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ObjectName Label
        {
            get { return (ObjectName)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public Boolean IsRequired
        {
            get { return (Boolean)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }

        public Boolean IsMultiLine
        {
            get { return (Boolean)GetValue(IsMultiLineProperty); }
            set { SetValue(IsMultiLineProperty, value); }
        }

        public Boolean IsReadOnly
        {
            get { return (Boolean)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public Int32 MaxLength
        {
            get { return (Int32)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public Object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        #endregion

        #region Construction

        static TextControl()
        {
            // Binds two-way by default, so a binding on Text pushes edits back to its source
            // without an explicit Mode.
            TextProperty =
                DependencyProperty.Register("Text", typeof(String), typeof(TextControl),
                    new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            LabelProperty =
                DependencyProperty.Register("Label", typeof(ObjectName), typeof(TextControl),
                    new PropertyMetadata(new ObjectName(-1, String.Empty)));

            IsRequiredProperty =
                DependencyProperty.Register("IsRequired", typeof(Boolean), typeof(TextControl), new PropertyMetadata(false));

            IsMultiLineProperty =
                DependencyProperty.Register("IsMultiLine", typeof(Boolean), typeof(TextControl), new PropertyMetadata(false));

            IsReadOnlyProperty =
                DependencyProperty.Register("IsReadOnly", typeof(Boolean), typeof(TextControl), new PropertyMetadata(false));

            // Int32.MaxValue as the default leaves the length effectively unlimited until a value
            // is set.
            MaxLengthProperty =
                DependencyProperty.Register("MaxLength", typeof(Int32), typeof(TextControl), new PropertyMetadata(Int32.MaxValue));

            OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(TextControl), new
                PropertyMetadata(Orientation.Vertical));

            WatermarkProperty = DependencyProperty.Register("Watermark", typeof(Object), typeof(TextControl), new
                PropertyMetadata(null));

            // Makes WPF look up the default style keyed by the TextControl type instead of the
            // base Control's, so the template holding PART_TextBox has to come from such a style
            // or be set explicitly.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextControl), new FrameworkPropertyMetadata(typeof(TextControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as-cast yields null both when the part is absent and when it is not a TextBox.
            _Editor = this.Template.FindName("PART_TextBox", this) as TextBox;

            if (_Editor != null)
            {
                System.Windows.Data.Binding b = System.Windows.Data.BindingOperations.GetBinding(_Editor, TextBox.TextProperty);
                // Clearing first drops any rules the binding already carries, so the only rule
                // left is the one added below, if any.
                b.ValidationRules.Clear();

                // IsRequired is read only here; changing it later leaves the rules as they are
                // until the template is applied again.
                if (IsRequired)
                {
                    // UpdatedValue runs the rule after the source has been updated.
                    b.ValidationRules.Add(new ValidationRules.RequiredFieldValidation() { ValidationStep = ValidationStep.UpdatedValue });
                }
            }
        }

        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Error
        /// </summary>
        public string Error { get { return String.Empty; } }

        /// <summary>
        /// Indexer used by the WPF binding engine
        /// </summary>
        /// <param name="columnName">The property name that has a error</param>
        /// <returns>The error message assigned to the property, null if the property has no error</returns>
        public string this[string columnName]
        {
            get
            {
                // The column name is ignored, so every property gets the same answer: the first
                // error recorded on this control. With two errors, the first one's content is
                // returned; if that content is not a string, the as-cast gives null, which reads
                // as no error.
                if (Validation.GetHasError(this))
                {
                    var strError = Validation.GetErrors(this)[0].ErrorContent as string;

                    return strError;
                }

                return null;
            }
        }

        #endregion
    }
}
