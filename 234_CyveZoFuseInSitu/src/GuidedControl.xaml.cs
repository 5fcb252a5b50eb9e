using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using CyveZo.Fuse.Domain;


namespace CyveZo.Fuse.InSitu
{
	public class GuidedControl : UserControl, INotifyPropertyChanged, IComponentConnector
	{
		#region Fields

		private readonly GuidedControlViewModel _ViewModel;

		internal ProgressTimer Timer;

		private bool _contentLoaded;

		#endregion // Fields

		#region Constructors

		public GuidedControl()
		{
			_ViewModel = new GuidedControlViewModel(Session.Instance,
													Config.ConfigMan.Instance.StrServiceManager);

			this.InitializeComponent();
			SetObjectProviderInstance("ViewModel", _ViewModel);
			IsEnabledChanged += ControlIsEnabledChanged;

		}

		#endregion // Constructors

		#region Events

		public event EventHandler<ChangeEventArgs<Boolean>> IsKeyboardShortCutVisibleChanged;
		public event EventHandler<GuidedModeResponseEventArgs> UserResponse;
		public event EventHandler<ChangeEventArgs<Boolean>> IsActiveChanged;

		#endregion // Events

		#region DependencyProperties

		public Style ShowShortcutsCheckBoxStyle
		{
			get { return (Style)GetValue(ShowShortcutsCheckBoxStyleProperty); }
			set { SetValue(ShowShortcutsCheckBoxStyleProperty, value); }
		}

		public static readonly DependencyProperty ShowShortcutsCheckBoxStyleProperty =
			DependencyProperty.Register("ShowShortcutsCheckBoxStyle"
										, typeof(Style)
										, typeof(GuidedControl)
										, new FrameworkPropertyMetadata(null
																		, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange
																		, OnShowShortcutsCheckBoxStyleChanged));

		private static void OnShowShortcutsCheckBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (d as GuidedControl); if (control == null) return;
			var newStyle = (e.NewValue as Style); 
			control._ViewModel.ShowKeyShortCutCheckBoxStyle = newStyle;
		}



		public Style ComboBoxStyle
		{
			get { return (Style)GetValue(ComboBoxStyleProperty); }
			set { SetValue(ComboBoxStyleProperty, value); }
		}

		public static readonly DependencyProperty ComboBoxStyleProperty =
			DependencyProperty.Register("ComboBoxStyle"
										, typeof(Style)
										, typeof(GuidedControl)
										, new FrameworkPropertyMetadata(null
																		, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange
																		, OnComboBoxStyleChanged));

		private static void OnComboBoxStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (d as GuidedControl); if (control == null) return;
			var newStyle = (e.NewValue as Style); 
			control._ViewModel.ComboBoxStyle = newStyle;
		}



		#endregion // DependencyProperties

		#region CLR Properties

		public IInSituController Controller
		{
			get { return _ViewModel.Controller; }
			set { _ViewModel.Controller = value; }
		}

		public bool ShowKeyShortCut
		{
			get { return _ViewModel.ShowKeyShortCut; }
			set { _ViewModel.ShowKeyShortCut = value; }
		}

		#endregion // CLR Properties

		#region Private Methods

		private void SetObjectProviderInstance(string keyName, object objectInstance)
		{
			if (keyName == null)
			{ throw new ArgumentNullException("keyName"); }
			if (objectInstance == null)
			{ throw new ArgumentNullException("objectInstance"); }

			var objProv = TryFindResource(keyName) as ObjectDataProvider;
			if (objProv != null)
			{ objProv.ObjectInstance = objectInstance; }
		}


		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			if (DesignerProperties.GetIsInDesignMode(this) == false)
			{
				_ViewModel.ToneStarted += ViewModelToneStarted;
				_ViewModel.ToneStopped += ViewModelToneStopped;
				_ViewModel.UserResponse += ViewModelUserResponse;
				_ViewModel.ShortCutVisibleChanged += ViewModelShortCutVisibleChanged;
				_ViewModel.IsActiveChanged += ViewModelIsActiveChanged;
			}
		}

		#endregion // Private Methods

		#region Public Methods

		public void StartTone()
		{
			if (_ViewModel.Play.CanExecute(null) == false)
			{
				return;
			}

			_ViewModel.Play.Execute(null);
		}

		public void StopTone()
		{
			if (_ViewModel.Stop.CanExecute(null))
			{
				_ViewModel.Stop.Execute(null);
			}
		}

		public void Skip()
		{
			if (_ViewModel.Skip.CanExecute(null))
			{
				_ViewModel.Skip.Execute(null);
			}
		}

		public void Heard()
		{
			if (_ViewModel.Heard.CanExecute(null))
			{
				_ViewModel.Heard.Execute(null);
			}
		}

		public void Missed()
		{
			if (_ViewModel.Missed.CanExecute(null))
			{
				_ViewModel.Missed.Execute(null);
			}
		}

		private void OnUserResponse(GuidedModeResponseEventArgs e)
		{
			if (UserResponse != null)
			{
				UserResponse(this, e);
			}
		}

		private void OnIsActiveChanged(ChangeEventArgs<Boolean> e)
		{
			if (IsActiveChanged != null)
			{
				IsActiveChanged(this, e);
			}
		}

		private void OnKeyboardShortcutVisibleChange(ChangeEventArgs<Boolean> e)
		{
			if(IsKeyboardShortCutVisibleChanged != null)
			{
				IsKeyboardShortCutVisibleChanged(this, e);
			}
		}


		private void ControlIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue is bool && (bool) e.NewValue)
			{
				var brush = (TryFindResource("ConnectedSolidBrush") as Brush);
				if (brush == null)
				{
					brush = Brushes.Green;
				}

				_ViewModel.ToneFillBrush = brush;
			}
			else
			{
				_ViewModel.ToneFillBrush = Brushes.DarkGray;
			}
		}

		private void ViewModelShortCutVisibleChanged(object sender, ChangeEventArgs<Boolean> e)
		{
			OnKeyboardShortcutVisibleChange(e);
		}

		private void ViewModelUserResponse(object sender, GuidedModeResponseEventArgs e)
		{
			OnUserResponse(e);
		}

		private void ViewModelToneStopped(object sender, ToneEventArgs e)
		{
			Timer.Stop();
			Timer.Clear();
		}

		private void ViewModelToneStarted(object sender, ToneEventArgs e)
		{
			Timer.Start();
		}

		private void ViewModelIsActiveChanged(object sender, ChangeEventArgs<Boolean> e)
		{
			OnIsActiveChanged(e);
		}

		private void ToneButtonMouseDown(object sender, MouseButtonEventArgs e)
		{
			StartTone();
		}

		private void TimerCompleted(object sender, CompletedEventArgs e)
		{
			if(e.Status == CompletionStatus.Completed)
			{
				if(_ViewModel.Stop.CanExecute(null))
				{
					_ViewModel.Stop.Execute(null);

					Timer.Clear();
				}
			}
		}

		#endregion // Public Methods

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, eventArgs);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/CyveZo.Fuse.InSitu;component/controls/guidedmodepanel/guidedcontrol.xaml", System.UriKind.Relative);
			Application.LoadComponent(this, resourceLocater);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate _CreateDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				this.Timer = ((CyveZo.Fuse.InSitu.ProgressTimer)(target));
				return;
			}
			this._contentLoaded = true;
		}
	}
}
