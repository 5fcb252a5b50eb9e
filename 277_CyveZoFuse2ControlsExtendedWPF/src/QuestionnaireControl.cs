/*
 * Defines a lookless WPF control that exposes a questionnaire's item list, a details flag, a
 * title, a message and an ObjectName value as dependency properties for a template to bind to. The
 * static constructor registers every property before any instance exists, and the CLR properties
 * only forward to GetValue and SetValue.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using CyveZo.XPlatform.Common;
namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    public class QuestionnaireControl : Control
    {
        #region Fields

        public static readonly DependencyProperty QuestionAnswerListItemsProperty;
        public static readonly DependencyProperty ShowMessageDetailsProperty;
        public static readonly DependencyProperty TitleProperty;
        public static readonly DependencyProperty MessageProperty;
        public static readonly DependencyProperty PatientMessageStringProperty;

        #endregion

        #region Constructors

        /// <summary>
        /// Registration and the style-key override run once per type, before the first instance is
        /// created.
        /// </summary>
        static QuestionnaireControl()
        {
            QuestionAnswerListItemsProperty = DependencyProperty.Register("QuestionAnswerListItems", typeof(IEnumerable), typeof(QuestionnaireControl), new PropertyMetadata(null));
            // Defaults to false, so the unboxing cast in the getter never meets null.
            ShowMessageDetailsProperty = DependencyProperty.Register("ShowMessageDetails", typeof(bool), typeof(QuestionnaireControl), new PropertyMetadata(false));
            TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(QuestionnaireControl), new PropertyMetadata(null));
            MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(QuestionnaireControl), new PropertyMetadata(null));
            
            // Registered without metadata, so its default is whatever the default value of
            // ObjectName is.
            PatientMessageStringProperty = DependencyProperty.Register("PatientMessageString", typeof(ObjectName), typeof(QuestionnaireControl));

            // Without this override the control would look up the style keyed by Control, not a
            // style keyed by this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QuestionnaireControl), new FrameworkPropertyMetadata(typeof(QuestionnaireControl)));
        }

        #endregion

        #region Public Bindable Properties

        /// <summary>
        /// Bindings and styles set the dependency property directly and skip this wrapper, so logic
        /// added here would not run for them.
        /// </summary>
        public IEnumerable QuestionAnswerListItems
        {
            get { return (IEnumerable)GetValue(QuestionAnswerListItemsProperty); }
            set { SetValue(QuestionAnswerListItemsProperty, value); }
        }

        public bool ShowMessageDetails
        {
            get { return (bool)GetValue(ShowMessageDetailsProperty); }
            set { SetValue(ShowMessageDetailsProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public ObjectName PatientMessageString
        {
            get { return (ObjectName)GetValue(PatientMessageStringProperty); }
            set { SetValue(PatientMessageStringProperty, value); }
        }
        #endregion

    }
}
