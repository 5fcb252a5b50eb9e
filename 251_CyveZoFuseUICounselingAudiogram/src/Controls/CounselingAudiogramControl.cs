/*
 * Defines a templated WPF control for the counseling audiogram screen. It exposes thirty-two Style
 * slots and one BitmapImage slot as dependency properties, so a XAML template or host can set and
 * bind them. A static constructor points the control at its default style by type. When WPF
 * applies that template, OnApplyTemplate looks up eleven named parts and caches them in properties
 * that only this class can set, for other code to use. Clear drops those cached references, which
 * stay null until the template is applied again; a part that is missing or of another type also
 * leaves its property null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using CyveZo.Fuse.UI.CustomControls;

namespace CyveZo.Fuse.UI.CounselingAudiogram.Controls
{
	/// <summary>
	/// Derives from Control and has no XAML of its own. Its whole look comes from the template
	/// found through the default style key, so the part properties below depend entirely on that
	/// template's element names.
	/// </summary>
	public class CounselingAudiogramControl : Control
	{
		/// <summary>
		/// Each registration passes no metadata, so every property defaults to null until the
		/// template, a style setter or a caller assigns it. The registered name string must match
		/// the wrapper property below, because XAML and bindings resolve the property by that
		/// string.
		/// </summary>
		public static readonly DependencyProperty WindowContentsBorderStyleProperty =
			DependencyProperty.Register("WindowContentsBorderStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty H2InactiveLabelStyleProperty =
			DependencyProperty.Register("H2InactiveLabelStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty AlrezaNormalExpanderStyleProperty =
			DependencyProperty.Register("AlrezaNormalExpanderStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty AlrezaExpanderStyleProperty =
			DependencyProperty.Register("AlrezaExpanderStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty AlrezaExpanderRightHeaderStyleProperty =
			DependencyProperty.Register("AlrezaExpanderRightHeaderStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty CheckedBoldToggleButtonStyleProperty =
			DependencyProperty.Register("CheckedBoldToggleButtonStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty RightRadioStyleProperty =
			DependencyProperty.Register("RightRadioStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty LeftRadioStyleProperty =
			DependencyProperty.Register("LeftRadioStyle", typeof(Style), typeof(CounselingAudiogramControl));

		/// <summary>
		/// Typed as Style like the other slots, so SetValue throws an ArgumentException for a value
		/// of any other type.
		/// </summary>
		public static readonly DependencyProperty DrawingToolIconBrushProperty =
			DependencyProperty.Register("DrawingToolIconBrush", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty WhiteBackgroundPanelStyleProperty =
			DependencyProperty.Register("WhiteBackgroundPanelStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty GrayBackgroundPanelStyleProperty =
			DependencyProperty.Register("GrayBackgroundPanelStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty WhiteGrayBackgroundPanelStyleProperty =
			DependencyProperty.Register("WhiteGrayBackgroundPanelStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty AudiogramTypeRadioButtonStyleProperty =
			DependencyProperty.Register("AudiogramTypeRadioButtonStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty TransparentBackgroundPanelStyleProperty =
			DependencyProperty.Register("TransparentBackgroundPanelStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty MainBorderStyleProperty =
			DependencyProperty.Register("MainBorderStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty ExpanderBorderStyleProperty =
			DependencyProperty.Register("ExpanderBorderStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty AudiogramGroupBoxStyleProperty =
			DependencyProperty.Register("AudiogramGroupBoxStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty PopupBorderStyleProperty =
			DependencyProperty.Register("PopupBorderStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty PopupStyleProperty =
			DependencyProperty.Register("PopupStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty SelectTextBlockStyleProperty =
			DependencyProperty.Register("SelectTextBlockStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty ComboBoxContainerStyleProperty =
			DependencyProperty.Register("ComboBoxContainerStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty ComboBoxContainerCaptionStyleProperty =
			DependencyProperty.Register("ComboBoxContainerCaptionStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty ComboBoxContainerCaptionBoldedStyleProperty =
			DependencyProperty.Register("ComboBoxContainerCaptionBoldedStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty BaseBorderStyleProperty =
			DependencyProperty.Register("BaseBorderStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty BorderWithLightBackgroundStyleProperty =
			DependencyProperty.Register("BorderWithLightBackgroundStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty DrawingViewBoxStyleProperty =
			DependencyProperty.Register("DrawingViewBoxStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty DrawingCanvasStyleProperty =
			DependencyProperty.Register("DrawingCanvasStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty BottomStackPanelStyleProperty =
			DependencyProperty.Register("BottomStackPanelStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty BottomButtonStyleProperty =
			DependencyProperty.Register("BottomButtonStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty PopupButtonStyleProperty =
			DependencyProperty.Register("PopupButtonStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty DrawingButtonStyleProperty =
			DependencyProperty.Register("DrawingButtonStyle", typeof(Style), typeof(CounselingAudiogramControl));

		public static readonly DependencyProperty ProgressBarStyleProperty =
			DependencyProperty.Register("ProgressBarStyle", typeof(Style), typeof(CounselingAudiogramControl));

		/// <summary>
		/// The only slot not typed as Style: it holds a BitmapImage. It has no wrapper property
		/// here, so it is read and set through this field, for example by a TemplateBinding or
		/// GetValue.
		/// </summary>
		public static readonly DependencyProperty ImgMPFStopProperty =
			DependencyProperty.Register("ImgMPFStop", typeof(BitmapImage), typeof(CounselingAudiogramControl));

		/// <summary>
		/// The wrappers only forward to GetValue and SetValue. XAML and bindings write through the
		/// property system directly, so any logic added to a setter here would be skipped for those
		/// writes.
		/// </summary>
		public Style WindowContentsBorderStyle
		{
			// The cast succeeds on null, which is the value until something assigns a Style.
			get => (Style)GetValue(WindowContentsBorderStyleProperty);
			set => SetValue(WindowContentsBorderStyleProperty, value);
		}

		public Style H2InactiveLabelStyle
		{
			get => (Style)GetValue(H2InactiveLabelStyleProperty);
			set => SetValue(H2InactiveLabelStyleProperty, value);
		}

		public Style AlrezaNormalExpanderStyle
		{
			get => (Style)GetValue(AlrezaNormalExpanderStyleProperty);
			set => SetValue(AlrezaNormalExpanderStyleProperty, value);
		}

		public Style AlrezaExpanderStyle
		{
			get => (Style)GetValue(AlrezaExpanderStyleProperty);
			set => SetValue(AlrezaExpanderStyleProperty, value);
		}

		public Style AlrezaExpanderRightHeaderStyle
		{
			get => (Style)GetValue(AlrezaExpanderRightHeaderStyleProperty);
			set => SetValue(AlrezaExpanderRightHeaderStyleProperty, value);
		}

		public Style CheckedBoldToggleButtonStyle
		{
			get => (Style)GetValue(CheckedBoldToggleButtonStyleProperty);
			set => SetValue(CheckedBoldToggleButtonStyleProperty, value);
		}

		public Style RightRadioStyle
		{
			get => (Style)GetValue(RightRadioStyleProperty);
			set => SetValue(RightRadioStyleProperty, value);
		}

		public Style LeftRadioStyle
		{
			get => (Style)GetValue(LeftRadioStyleProperty);
			set => SetValue(LeftRadioStyleProperty, value);
		}

		public Style DrawingToolIconBrush
		{
			get => (Style)GetValue(DrawingToolIconBrushProperty);
			set => SetValue(DrawingToolIconBrushProperty, value);
		}

		public Style WhiteBackgroundPanelStyle
		{
			get => (Style)GetValue(WhiteBackgroundPanelStyleProperty);
			set => SetValue(WhiteBackgroundPanelStyleProperty, value);
		}

		public Style GrayBackgroundPanelStyle
		{
			get => (Style)GetValue(GrayBackgroundPanelStyleProperty);
			set => SetValue(GrayBackgroundPanelStyleProperty, value);
		}

		public Style WhiteGrayBackgroundPanelStyle
		{
			get => (Style)GetValue(WhiteGrayBackgroundPanelStyleProperty);
			set => SetValue(WhiteGrayBackgroundPanelStyleProperty, value);
		}

		public Style AudiogramTypeRadioButtonStyle
		{
			get => (Style)GetValue(AudiogramTypeRadioButtonStyleProperty);
			set => SetValue(AudiogramTypeRadioButtonStyleProperty, value);
		}

		public Style TransparentBackgroundPanelStyle
		{
			get => (Style)GetValue(TransparentBackgroundPanelStyleProperty);
			set => SetValue(TransparentBackgroundPanelStyleProperty, value);
		}

		public Style MainBorderStyle
		{
			get => (Style)GetValue(MainBorderStyleProperty);
			set => SetValue(MainBorderStyleProperty, value);
		}

		public Style ExpanderBorderStyle
		{
			get => (Style)GetValue(ExpanderBorderStyleProperty);
			set => SetValue(ExpanderBorderStyleProperty, value);
		}

		public Style AudiogramGroupBoxStyle
		{
			get => (Style)GetValue(AudiogramGroupBoxStyleProperty);
			set => SetValue(AudiogramGroupBoxStyleProperty, value);
		}

		public Style PopupBorderStyle
		{
			get => (Style)GetValue(PopupBorderStyleProperty);
			set => SetValue(PopupBorderStyleProperty, value);
		}

		public Style PopupStyle
		{
			get => (Style)GetValue(PopupStyleProperty);
			set => SetValue(PopupStyleProperty, value);
		}

		public Style SelectTextBlockStyle
		{
			get => (Style)GetValue(SelectTextBlockStyleProperty);
			set => SetValue(SelectTextBlockStyleProperty, value);
		}

		public Style ComboBoxContainerStyle
		{
			get => (Style)GetValue(ComboBoxContainerStyleProperty);
			set => SetValue(ComboBoxContainerStyleProperty, value);
		}

		public Style ComboBoxContainerCaptionStyle
		{
			get => (Style)GetValue(ComboBoxContainerCaptionStyleProperty);
			set => SetValue(ComboBoxContainerCaptionStyleProperty, value);
		}

		public Style ComboBoxContainerCaptionBoldedStyle
		{
			get => (Style)GetValue(ComboBoxContainerCaptionBoldedStyleProperty);
			set => SetValue(ComboBoxContainerCaptionBoldedStyleProperty, value);
		}

		public Style BaseBorderStyle
		{
			get => (Style)GetValue(BaseBorderStyleProperty);
			set => SetValue(BaseBorderStyleProperty, value);
		}

		public Style BorderWithLightBackgroundStyle
		{
			get => (Style)GetValue(BorderWithLightBackgroundStyleProperty);
			set => SetValue(BorderWithLightBackgroundStyleProperty, value);
		}

		public Style DrawingViewBoxStyle
		{
			get => (Style)GetValue(DrawingViewBoxStyleProperty);
			set => SetValue(DrawingViewBoxStyleProperty, value);
		}

		public Style DrawingCanvasStyle
		{
			get => (Style)GetValue(DrawingCanvasStyleProperty);
			set => SetValue(DrawingCanvasStyleProperty, value);
		}

		public Style BottomStackPanelStyle
		{
			get => (Style)GetValue(BottomStackPanelStyleProperty);
			set => SetValue(BottomStackPanelStyleProperty, value);
		}

		public Style BottomButtonStyle
		{
			get => (Style)GetValue(BottomButtonStyleProperty);
			set => SetValue(BottomButtonStyleProperty, value);
		}

		public Style PopupButtonStyle
		{
			get => (Style)GetValue(PopupButtonStyleProperty);
			set => SetValue(PopupButtonStyleProperty, value);
		}

		public Style DrawingButtonStyle
		{
			get => (Style)GetValue(DrawingButtonStyleProperty);
			set => SetValue(DrawingButtonStyleProperty, value);
		}

		public Style ProgressBarStyle
		{
			get => (Style)GetValue(ProgressBarStyleProperty);
			set => SetValue(ProgressBarStyleProperty, value);
		}

		/// <summary>
		/// Template parts cached by OnApplyTemplate; the private setters mean only this class
		/// replaces them. Each is null before the template is applied, after Clear, or when the
		/// template lacks a matching named element of the right type.
		/// </summary>
		public AudiogramCtrl AudiogramCtrl { get; private set; }
		/// <summary>
		/// Same type as AudiogramCtrl; the two are told apart only by the template names looked up
		/// in OnApplyTemplate.
		/// </summary>
		public AudiogramCtrl SimulationChart { get; private set; }
		/// <summary>
		/// Left and right canvases and view boxes come in pairs, each found by its own template
		/// name.
		/// </summary>
		public DrawingCanvas RightDrawingCanvas { get; private set; }
		public DrawingCanvas LeftDrawingCanvas { get; private set; }
		/// <summary>
		/// The names ProgressBar, Popup and Expander match their type names; C# resolves each use
		/// as the property or the type by context, so these declarations compile as written.
		/// </summary>
		public ProgressBar ProgressBar { get; private set; }
		public Viewbox LeftDrawingViewBox { get; private set; }
		public Viewbox RightDrawingViewBox { get; private set; }
		public Border HLSimBorder { get; private set; }
		public Popup Popup { get; private set; }
		public Button PopupButton { get; private set; }
		public Expander Expander { get; private set; }

		/// <summary>
		/// Overrides the default style key so WPF resolves this control's style, and with it the
		/// template, from theme resources keyed by this type. Without it the control would take
		/// Control's default style, have no template, and every part property would stay null.
		/// </summary>
		static CounselingAudiogramControl() => DefaultStyleKeyProperty.OverrideMetadata(typeof(CounselingAudiogramControl),
			new FrameworkPropertyMetadata(typeof(CounselingAudiogramControl)));

		/// <summary>
		/// WPF calls this whenever a template is applied, which can happen more than once, for
		/// example after the Template property changes. Each run overwrites all eleven references
		/// with parts of the current template.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// GetTemplateChild returns null for an unknown name, and the as cast yields null for
			// an element of another type. A renamed or retyped part in XAML therefore shows up
			// only as a null property, never as an exception here.
			AudiogramCtrl = GetTemplateChild("audiogramChart") as AudiogramCtrl;
			SimulationChart = GetTemplateChild("simulationChart") as AudiogramCtrl;
			RightDrawingCanvas = GetTemplateChild("rightDrawingCanvas") as DrawingCanvas;
			LeftDrawingCanvas = GetTemplateChild("leftDrawingCanvas") as DrawingCanvas;
			ProgressBar = GetTemplateChild("progressBar") as ProgressBar;
			LeftDrawingViewBox = GetTemplateChild("leftDrawingViewBox") as Viewbox;
			RightDrawingViewBox = GetTemplateChild("rightDrawingViewBox") as Viewbox;
			HLSimBorder = GetTemplateChild("hlSimBorder") as Border;
			Popup = GetTemplateChild("popup") as Popup;
			PopupButton = GetTemplateChild("popupButton") as Button;
			// The lookup name is hlSimExpander, not the property name, so a template must use that
			// exact name for this part.
			Expander = GetTemplateChild("hlSimExpander") as Expander;

			base.OnApplyTemplate();
		}

		/// <summary>
		/// Drops only this control's references. The elements stay in the visual tree and the
		/// template is untouched, so the properties read null until OnApplyTemplate runs again,
		/// even while the parts are still on screen. Nothing here disposes or detaches them.
		/// </summary>
		public void Clear()
		{
			AudiogramCtrl = null;
			SimulationChart = null;
			RightDrawingCanvas = null;
			LeftDrawingCanvas = null;
			ProgressBar = null;
			LeftDrawingViewBox = null;
			RightDrawingViewBox = null;
			HLSimBorder = null;
			Popup = null;
			PopupButton = null;
			Expander = null;
		}
	}
}
