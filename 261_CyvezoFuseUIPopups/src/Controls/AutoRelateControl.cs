/*
 * Declares a lookless WPF control for the auto-relate popup whose whole appearance comes from a
 * control template. It exposes fourteen Style slots and two DataTemplate slots as dependency
 * properties, so a theme or host XAML can style each border, button, check box and radio button
 * part on its own. The static constructor registers every property and points the default style
 * key at this type, so WPF looks up a style keyed by AutoRelateControl to supply the template. The
 * control holds no logic or state beyond these values.
 */
using CyveZo.Fuse.UI.GainGrid;
using Cyvezo.Fuse.UI.Popups.Models.AutoRelate;
using System.Windows;
using System.Windows.Controls;

namespace Cyvezo.Fuse.UI.Popups.Controls
{
    public class AutoRelateControl : Control
    {
        #region Properties
        /// <summary>
        /// Each field is assigned in the static constructor rather than inline. All are registered
        /// without metadata, so every property stays null until a style, setter or binding gives it
        /// a value.
        /// </summary>
        public static readonly DependencyProperty WindowContentsBorderStyleProperty;
        public static readonly DependencyProperty FromBorderStyleProperty;
        public static readonly DependencyProperty ToBorderStyleProperty;
        public static readonly DependencyProperty BothButtonStyleProperty;
        public static readonly DependencyProperty RightButtonStyleProperty;
        public static readonly DependencyProperty LeftButtonStyleProperty;
        public static readonly DependencyProperty CancelButtonStyleProperty;
        public static readonly DependencyProperty GainsCheckBoxStyleProperty;
        public static readonly DependencyProperty MPOCheckBoxStyleProperty;
        public static readonly DependencyProperty CompressionLimitModeCheckBoxStyleProperty;
        public static readonly DependencyProperty CompressionModeCheckBoxStyleProperty;
        public static readonly DependencyProperty FrequencyLoweringCheckBoxStyleProperty;
        public static readonly DependencyProperty FromRadioButtonStyleProperty;
        public static readonly DependencyProperty ToCheckBoxStyleProperty;
        /// <summary>
        /// Registered with typeof(DataTemplate), so only DataTemplate values are accepted here,
        /// unlike the Style-typed properties above; SetValue with any other type throws.
        /// </summary>
        public static readonly DependencyProperty FromTemplateProperty;
        public static readonly DependencyProperty ToTemplateProperty;

        #endregion Properties

        #region PublicProperties
        /// <summary>
        /// The CLR wrappers only forward to GetValue/SetValue. XAML and bindings call those
        /// directly, so any logic added inside a wrapper would be skipped; it belongs in property
        /// metadata instead.
        /// </summary>
        public Style WindowContentsBorderStyle
        {
            get { return (Style)GetValue(WindowContentsBorderStyleProperty); }
            set { SetValue(WindowContentsBorderStyleProperty, value); }
        }

        public Style FromBorderStyle
        {
            get { return (Style)GetValue(FromBorderStyleProperty); }
            set { SetValue(FromBorderStyleProperty, value); }
        }

        public Style ToBorderStyle
        {
            get { return (Style)GetValue(ToBorderStyleProperty); }
            set { SetValue(ToBorderStyleProperty, value); }
        }

        /// <summary>
        /// The four button styles are separate properties, so setting one leaves the others null
        /// and nothing is shared between them.
        /// </summary>
        public Style BothButtonStyle
        {
            get { return (Style)GetValue(BothButtonStyleProperty); }
            set { SetValue(BothButtonStyleProperty, value);}
        }

        public Style RightButtonStyle
        {
            get { return (Style)GetValue(RightButtonStyleProperty); }
            set { SetValue(RightButtonStyleProperty, value);}
        }
        
        public Style LeftButtonStyle
        {
            get { return (Style)GetValue(LeftButtonStyleProperty); }
            set { SetValue(LeftButtonStyleProperty, value);}
        }

        public Style CancelButtonStyle
        {
            get { return (Style)GetValue(CancelButtonStyleProperty); }
            set { SetValue(CancelButtonStyleProperty, value);}
        }

        /// <summary>
        /// Each check box part has its own Style property; the template decides which part binds to
        /// which, and an unset one stays null.
        /// </summary>
        public Style GainsCheckBoxStyle
        {
            get { return (Style)GetValue(GainsCheckBoxStyleProperty); }
            set { SetValue(GainsCheckBoxStyleProperty, value);}
        }

        public Style MPOCheckBoxStyle
        {
            get { return (Style)GetValue(MPOCheckBoxStyleProperty); }
            set { SetValue(MPOCheckBoxStyleProperty, value);}
        }

        public Style CompressionLimitModeCheckBoxStyle
        {
            get { return (Style)GetValue(CompressionLimitModeCheckBoxStyleProperty); }
            set { SetValue(CompressionLimitModeCheckBoxStyleProperty, value);}
        }

        public Style CompressionModeCheckBoxStyle
        {
            get { return (Style)GetValue(CompressionModeCheckBoxStyleProperty); }
            set { SetValue(CompressionModeCheckBoxStyleProperty, value);}
        }

        public Style FrequencyLoweringCheckBoxStyle
        {
            get { return (Style)GetValue(FrequencyLoweringCheckBoxStyleProperty); }
            set { SetValue(FrequencyLoweringCheckBoxStyleProperty, value);}
        }

        public Style FromRadioButtonStyle
        {
            get { return (Style)GetValue(FromRadioButtonStyleProperty); }
            set { SetValue(FromRadioButtonStyleProperty, value);}
        }

        public Style ToCheckBoxStyle
        {
            get { return (Style)GetValue(ToCheckBoxStyleProperty); }
            set { SetValue(ToCheckBoxStyleProperty, value);}
        }

        /// <summary>
        /// The cast holds because the registration rejects anything that is not a DataTemplate or
        /// null.
        /// </summary>
        public DataTemplate FromTemplate
        {
            get { return (DataTemplate)GetValue(FromTemplateProperty); }
            set { SetValue(FromTemplateProperty, value);}
        }

        public DataTemplate ToTemplate
        {
            get { return (DataTemplate)GetValue(ToTemplateProperty); }
            set { SetValue(ToTemplateProperty, value);}
        }

        #endregion PublicProperties

        /// <summary>
        /// Runs once, before the type is first used, so the property fields are set before any
        /// instance or XAML parser reads them.
        /// </summary>
        static AutoRelateControl()
        {
            // The name string passed to Register must match the wrapper property's name exactly,
            // because XAML and binding paths resolve the dependency property by that name.
            WindowContentsBorderStyleProperty = DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(AutoRelateControl));
            FromBorderStyleProperty = DependencyProperty.Register("FromBorderStyle", typeof(Style), typeof(AutoRelateControl));
            ToBorderStyleProperty = DependencyProperty.Register("ToBorderStyle", typeof(Style), typeof(AutoRelateControl));
            BothButtonStyleProperty = DependencyProperty.Register("BothButtonStyle", typeof(Style), typeof(AutoRelateControl));
            RightButtonStyleProperty = DependencyProperty.Register("RightButtonStyle", typeof(Style), typeof(AutoRelateControl));
            LeftButtonStyleProperty = DependencyProperty.Register("LeftButtonStyle", typeof(Style), typeof(AutoRelateControl));
            CancelButtonStyleProperty = DependencyProperty.Register("CancelButtonStyle", typeof(Style), typeof(AutoRelateControl));
            GainsCheckBoxStyleProperty = DependencyProperty.Register("GainsCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));
            MPOCheckBoxStyleProperty = DependencyProperty.Register("MPOCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));
            CompressionLimitModeCheckBoxStyleProperty = DependencyProperty.Register("CompressionLimitModeCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));
            CompressionModeCheckBoxStyleProperty = DependencyProperty.Register("CompressionModeCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));
            FrequencyLoweringCheckBoxStyleProperty = DependencyProperty.Register("FrequencyLoweringCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));
            FromRadioButtonStyleProperty = DependencyProperty.Register("FromRadioButtonStyle", typeof(Style), typeof(AutoRelateControl));
            ToCheckBoxStyleProperty = DependencyProperty.Register("ToCheckBoxStyle", typeof(Style), typeof(AutoRelateControl));
            FromTemplateProperty = DependencyProperty.Register("FromTemplate", typeof(DataTemplate), typeof(AutoRelateControl));
            ToTemplateProperty = DependencyProperty.Register("ToTemplate", typeof(DataTemplate), typeof(AutoRelateControl));
            // Overriding DefaultStyleKey makes WPF search theme resources for a style keyed by
            // typeof(AutoRelateControl). Without it the control would keep the base Control
            // default and show no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoRelateControl), new FrameworkPropertyMetadata(typeof(AutoRelateControl)));
        }
    }
}
