/*
 * A WPF dialog hosts a counseling audiogram control and builds its view model once the control's
 * template is applied. The constructor resolves a session and string service, falling back to
 * shared singletons when null, and stores them in static fields that TemplateApplied later reads.
 * TemplateApplied runs through TemplateAppliedCommand. When the source is the control, it wires
 * layout, help-popup and expander handlers, then creates the view model from services that wrap
 * the control's parts. Expanding the simulation panel widens the window and switches the aspect
 * ratio, and collapsing it reverses both. Window_Unloaded disposes the view model and unhooks the
 * handlers.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CounselingAudiogram.Controls;
using CyveZo.Fuse.UI.CounselingAudiogram.Models;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Services;
using CyveZo.Fuse.UI.CounselingAudiogram.ViewModels;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.Support;
using System;
using System.Windows;

namespace CyveZo.Fuse.UI.CounselingAudiogram.Views
{
	public partial class CounselingAudiogramDialog : RoundedDialog
	{
		#region Dependency Properties
		public static readonly DependencyProperty CounselingAudiogramViewModelProperty =
			DependencyProperty.Register("CounselingAudiogramViewModel", typeof(CounselingAudiogramViewModel),
			typeof(CounselingAudiogramDialog));

		public static readonly DependencyProperty TemplateAppliedCommandProperty =
			DependencyProperty.Register("TemplateAppliedCommand", typeof(DelegateCommand),
			typeof(CounselingAudiogramDialog));
		#endregion

		#region Private fields
		private CounselingAudiogramControl _Control = null;
		/// <summary>
		/// Static, so all dialog instances share it and each construction overwrites the value.
		/// </summary>
		static ISession _Session = null;

		private static IStringServiceManager _StringSvcMgr = null;
		#endregion

		#region Public Properties
		public CounselingAudiogramViewModel CounselingAudiogramViewModel
		{
			get { return (CounselingAudiogramViewModel)GetValue(CounselingAudiogramViewModelProperty); }
			set { SetValue(CounselingAudiogramViewModelProperty, value); }
		}

		public DelegateCommand TemplateAppliedCommand
		{
			get { return (DelegateCommand)GetValue(TemplateAppliedCommandProperty); }
			set { SetValue(TemplateAppliedCommandProperty, value); }
		}
		#endregion
		#region Constructor
		/// <summary>
		/// Passing nulls makes SetProperties fall back to Session.Instance and ConfigMan's
		/// StrServiceManager.
		/// </summary>
		public CounselingAudiogramDialog() : this(null, null, null)
		{
		}

		public CounselingAudiogramDialog(ISession session, IFrameWorkController frameworkController,
			IStringServiceManager strService)
		{
			InitializeComponent();
			InitialAspectRatio = CounselingToolConstants.NORMAL_RATIO;
			SetProperties(session, frameworkController, strService);
			TemplateAppliedCommand = new DelegateCommand(c => TemplateApplied(c));
		}

		/// <summary>
		/// Sets the properties
		/// </summary>
		/// <param name="session"></param>
		/// <param name="frameworkController"></param>
		/// <param name="stringService"></param>
		private void SetProperties(ISession session, IFrameWorkController frameworkController,
			IStringServiceManager stringService)
		{
			_Session = (session != null) ? session : Session.Instance;
			_StringSvcMgr = (stringService == null) ? ConfigMan.Instance.StrServiceManager : stringService;
		}

		/// <summary>
		/// Called when the dialog window is unloaded
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			TemplateAppliedCommand = null;

			if (CounselingAudiogramViewModel != null)
			{
				CounselingAudiogramViewModel.Dispose();
				CounselingAudiogramViewModel = null;
			}

			if (_Control != null)
			{
				// Removing a handler that was never added is a no-op for .NET events, so the popup
				// and expander handlers can be removed even if AddControlEvents skipped them.
				_Control.AudiogramCtrl.LayoutUpdated -= AudiogramCtrl_LayoutUpdated;
				_Control.PopupButton.Click -= openPopup_Click;
				_Control.Expander.Collapsed -= Hide_HLSim;
				_Control.Expander.Expanded -= Show_HLSim;
				_Control.Clear();
			}
		}

		void TemplateApplied(object eventArgs)
		{
			// check parameters
			if (eventArgs == null)
				return;

			// cast
			RoutedEventArgs args = eventArgs as RoutedEventArgs;

			if (args == null)
				return;

			// cast
			_Control = args.Source as CounselingAudiogramControl;

			// Any other source leaves no handlers wired, no view model created and DataContext
			// unchanged.
			if (_Control == null)
				return;

			AddControlEvents();

			// get the view model
			try
			{
				// The view model gets one service for the audiogram chart, one for both drawing
				// canvases and one that drives the shared player with the progress bar and
				// simulation chart.
				CounselingAudiogramViewModel = new CounselingAudiogramViewModel(_Session,
					new AudiogramControlService(_Control.AudiogramCtrl),
					new DrawingCanvasService(_Control.LeftDrawingCanvas, _Control.RightDrawingCanvas, EarSide.BOTH_EARS),
					new HLSimService(Library.HLSimPlayer.HLSimPlayer.Instance, _Control.ProgressBar, _Control.SimulationChart),
					_StringSvcMgr);
			}
			catch (ArgumentException e)
			{
				MessageBox.Show("Can`t open the CounselingAudiograms.xml. Exception message:\n" + e.Message);
				// Execution still continues to the DataContext assignment below, which then
				// receives whatever the property currently holds.
				base.Close(null);
			}
			DataContext = CounselingAudiogramViewModel;
		}

		/// <summary>
		/// Adds the event-codebehind
		/// </summary>
		private void AddControlEvents()
		{
			//event which keeps the drawing canvas in sync with the chart
			if (_Control.AudiogramCtrl != null)
			{
				_Control.AudiogramCtrl.LayoutUpdated += AudiogramCtrl_LayoutUpdated;
			}
			//opmen popup knapppen for hjælp
			if (_Control.PopupButton != null && _Control.Popup != null)
			{
				_Control.PopupButton.Click += openPopup_Click;
			}
			//viser HLSim når knappen bliver bedtrykt
			if (_Control.Expander != null)
			{
				_Control.Expander.Expanded += Show_HLSim;
				_Control.Expander.Collapsed += Hide_HLSim;
			}
		}


		private void AudiogramCtrl_LayoutUpdated(object sender, EventArgs e)
		{
			// change margin
			Thickness margin = _Control.AudiogramCtrl.ChartMargin;
			// Thickness is a struct, so only this copy changes and ChartMargin stays as it was.
			// For example, a chart left margin of 40 with a constant of 5 gives the canvases a
			// left margin of 45.
			margin.Left = margin.Left + CounselingToolConstants.DRAWINGCANVAS_LEFTMARGIN;
			margin.Bottom = margin.Bottom + CounselingToolConstants.DRAWINGCANVAS_BOTTOMMARGIN;
			// The same offset margin goes to the left view box and the right canvas, so both
			// overlays line up with the chart area.
			_Control.LeftDrawingViewBox.Margin = margin;
			_Control.RightDrawingCanvas.Margin = margin;
		}

		private void openPopup_Click(object sender, RoutedEventArgs e)
		{
			// Each click toggles the popup, so a second click closes it.
			_Control.Popup.IsOpen = !_Control.Popup.IsOpen;
		}

		private void Show_HLSim(object sender, RoutedEventArgs e)
		{
			// Aspect-ratio sizing is off while the ratio and widths change, and it is turned back
			// on afterwards.
			this.ChangeSizeWithAspectRatio = false;
			this.InitialAspectRatio = CounselingToolConstants.EXPANDED_RATIO;
			// Width grows before MinWidth so Width never drops below MinWidth. For example, 800
			// with a constant of 300 becomes 1100, and Hide_HLSim brings it back to 800.
			this.Width = this.Width + CounselingToolConstants.HLSIM_WIDTH;
			this.MinWidth = this.MinWidth + CounselingToolConstants.HLSIM_WIDTH;
			this.ChangeSizeWithAspectRatio = true;
		}
		private void Hide_HLSim(object sender, RoutedEventArgs e)
		{
			this.ChangeSizeWithAspectRatio = false;
			this.InitialAspectRatio = CounselingToolConstants.NORMAL_RATIO;
			// MinWidth shrinks before Width, which keeps Width at or above MinWidth throughout.
			this.MinWidth = this.MinWidth - CounselingToolConstants.HLSIM_WIDTH;
			this.Width = this.Width - CounselingToolConstants.HLSIM_WIDTH;
			this.ChangeSizeWithAspectRatio = true;
		}
		#endregion
	}
}
