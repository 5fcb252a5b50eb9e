/*
 * Holds the data for a two-ear remote settings view as four dependency properties: a settings
 * model and a label for each of the right and left ear. It carries no logic of its own. All four
 * default to null, so a template bound to them must cope with nothing being set. The static
 * constructor makes WPF look up the default style keyed by this type, and that style supplies the
 * visual tree.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    public class RemoteSettingsControl : Control
    {
        /// <summary>
        /// Registered with null as the default and no change callback, so assigning a value only
        /// raises the usual dependency-property notifications for bindings.
        /// </summary>
        public static readonly DependencyProperty RightEarSettingsProperty =
            DependencyProperty.Register("RightEarSettings",
                typeof(IRemoteSettingModel), typeof(RemoteSettingsControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty LeftEarSettingsProperty =
            DependencyProperty.Register("LeftEarSettings",
                typeof(IRemoteSettingModel), typeof(RemoteSettingsControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty RightEarLabelProperty =
            DependencyProperty.Register("RightEarLabel",
                typeof(ObjectName), typeof(RemoteSettingsControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty LeftEarLabelProperty =
            DependencyProperty.Register("LeftEarLabel",
                typeof(ObjectName),typeof(RemoteSettingsControl),
                new PropertyMetadata(null));

        /// <summary>
        /// These CLR wrappers only call GetValue and SetValue. Bindings and styles go straight to
        /// the registered property and bypass these accessors, so logic placed here would not run
        /// for them.
        /// </summary>
        public IRemoteSettingModel RightEarSettings
        {
            get {return (IRemoteSettingModel)GetValue(RightEarSettingsProperty);}
            set {SetValue(RightEarSettingsProperty, value);}
        }

        public IRemoteSettingModel LeftEarSettings
        {
            get {return (IRemoteSettingModel)GetValue(LeftEarSettingsProperty);}
            set {SetValue(LeftEarSettingsProperty, value);}
        }

        public ObjectName RightEarLabel
        {
            get {return (ObjectName)GetValue(RightEarLabelProperty);}
            set {SetValue(RightEarLabelProperty, value);}
        }

        public ObjectName LeftEarLabel
        {
            get {return (ObjectName)GetValue(LeftEarLabelProperty);}
            set {SetValue(LeftEarLabelProperty, value);}
        }

        static RemoteSettingsControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RemoteSettingsControl), new FrameworkPropertyMetadata(typeof(RemoteSettingsControl)));
        }
    }
}
