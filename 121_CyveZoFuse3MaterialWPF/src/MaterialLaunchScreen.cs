/*
 * Shows a borderless, transparent window that fades its Opacity in once after loading and fades it
 * out before closing. The Loaded handler builds a one-second storyboard, starts it and only then
 * hooks Closing. The first close request is cancelled and replaced by a fade-out. When the
 * fade-out completes it calls Close again, and the Closing handler then lets that call through.
 * Each finished fade raises its own event; the close event is raised only after Close has
 * returned.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse3.Material.WPF
{
	public class MaterialLaunchScreen : Window
	{
		Storyboard _LaunchAnimation = null;
		Storyboard _CloseAnimation = null;

		/// <summary>
		/// Set on the first Closing, so the second Closing, raised by the Close call after the
		/// fade-out, is not cancelled again and the window really closes.
		/// </summary>
		bool _IsFaded;

		public event EventHandler LaunchAnimationCompleted;
		public event EventHandler CloseAnimationCompleted;

		public static readonly DependencyProperty LaunchTemplateProperty = DependencyProperty.Register("LaunchTemplate", typeof(ControlTemplate), typeof(MaterialLaunchScreen), new PropertyMetadata(null));

		public ControlTemplate LaunchTemplate
		{
			get { return (ControlTemplate)GetValue(LaunchTemplateProperty); }
			set { SetValue(LaunchTemplateProperty, value); }
		}

		static MaterialLaunchScreen()
		{
			// WPF allows a transparent window only with WindowStyle None, so both defaults are
			// overridden together.
			AllowsTransparencyProperty.OverrideMetadata(typeof(MaterialLaunchScreen), new FrameworkPropertyMetadata(true));
			WindowStyleProperty.OverrideMetadata(typeof(MaterialLaunchScreen), new FrameworkPropertyMetadata(WindowStyle.None));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialLaunchScreen), new FrameworkPropertyMetadata(typeof(MaterialLaunchScreen)));
		}

		public MaterialLaunchScreen()
		{
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			Loaded += MaterialLaunchScreen_Loaded;
		}

		private void MaterialLaunchScreen_Loaded(object sender, RoutedEventArgs e)
		{
			Loaded -= MaterialLaunchScreen_Loaded;
			// Closing is hooked only here, so a window closed before it has loaded closes at once
			// without a fade.
			Closing += MaterialLaunchScreen_Closing;
			_LaunchAnimation = CreateStoryBoard(true);
			_LaunchAnimation.Completed += FadeInAnimation_Completed;
			_LaunchAnimation.Begin(this);
		}

		private void MaterialLaunchScreen_Closing(object sender, CancelEventArgs e)
		{
			if (!_IsFaded)
			{
				_IsFaded = true;
				e.Cancel = true;

				_CloseAnimation = CreateStoryBoard(false);
				_CloseAnimation.Completed += FadeOutAnimation_Completed;
				_CloseAnimation.Begin(this);
			}
			else
			{
				Closing -= MaterialLaunchScreen_Closing;
			}
		}

		void FadeInAnimation_Completed(object sender, EventArgs e)
		{
			_LaunchAnimation.Completed -= FadeInAnimation_Completed;
			if (null != LaunchAnimationCompleted)
			{
				LaunchAnimationCompleted(this, EventArgs.Empty);
			}
		}

		void FadeOutAnimation_Completed(object sender, EventArgs e)
		{
			_CloseAnimation.Completed -= FadeOutAnimation_Completed;
			Close();
			if (null != CloseAnimationCompleted)
			{
				CloseAnimationCompleted(this, EventArgs.Empty);
			}
		}

		Storyboard CreateStoryBoard(bool isOpen)
		{
			Duration duration = new Duration(new TimeSpan(0, 0, 1));
			Storyboard storyboard = new Storyboard();
			// The fade starts from the current Opacity, so a style setting 0 gives a 0 to 1
			// fade-in. A close from 1 goes to 0 over one second with cubic ease-in-out.
			double opacity = Opacity;
			double targetOpacity = (isOpen ? 1 : 0);
			Duration fadeDuration = duration;
			DoubleAnimation element = new DoubleAnimation(opacity, targetOpacity, fadeDuration)
			{
				EasingFunction = new CubicEase
				{
					EasingMode = EasingMode.EaseInOut
				}
			};
			Storyboard.SetTarget(element, this);
			Storyboard.SetTargetProperty(element, new PropertyPath(OpacityProperty));
			storyboard.Children.Add(element);
			return storyboard;
		}
	}
}
